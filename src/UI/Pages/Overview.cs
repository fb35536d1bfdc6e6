/*
 * Fills the overview tab from the last scan and the machine's system information, and hands the
 * tab's two buttons to the presenter. InitPage keeps the view, scanner and presenter in static
 * fields that Load and PageClicked read; the license argument is not stored. Load gathers the
 * counts from SystemScan and the scanner, picks a status sentence, translates it into AppLanguage
 * and pushes everything to the view, logging any failure instead of throwing.
 */
using System;
using System.Linq;
using ValvoZa.DW.Language;
using ValvoZa.DW.MVP;
using ValvoZa.DW.Scanner;
using ValvoZa.DW.Utils;
using License = ValvoZa.DW.Licensing.License;

namespace ValvoZa.DW.UI.Pages
{
    /// <summary>
    /// The overview tab: the last scan's numbers and the system information. InitPage must run
    /// before Load or PageClicked.
    /// </summary>
    public class Overview
    {
        /// <summary>
        /// Read once when the type initialises, so a later change of the Language setting is not
        /// seen here unless this public field is reassigned.
        /// </summary>
        public static string AppLanguage = UserSettings.GeneralSettings.GetInstance().Language.Value.ToString();

        private static IMainView _view;
        private static DriversScanner _scanner;
        private static Presenter _presenter;

        public enum Buttons
        {
            StartScan,
            RegisterNow
        }

        public static void InitPage(IMainView view, DriversScanner scanner, License license, Presenter presenter)
        {
            _view = view;
            _scanner = scanner;
            _presenter = presenter;
        }

        public static bool IsInitialized
        {
            get { return _view != null; }
        }

        public static void Load()
        {
            try
            {
                SystemScan.ScanSummaryData summary = SystemScan.GetDriversPerState();
                // The summary's counts are strings, so they are parsed; e.g. Missing "2" and
                // OutOfDate "3" give 5 issues, and a null string converts to 0.
                int issues = Convert.ToInt32(summary.Missing) + Convert.ToInt32(summary.OutOfDate);
                // Counts, across every category, only drivers not ignored whose scan state is
                // Updated; e.g. categories holding 2 and 1 such drivers give 3.
                int corrected = _scanner.DetectedDrivers.Values.Sum(drivers => drivers.Count(driver => !driver.Ignore && driver.ScanState == DriverScanState.Updated));

                // A Pending scanner wins over the issue count, so a scan that never ran reads as
                // not scanned whatever the summary holds. The English sentence is also the key for
                // the translation lookup.
                string status = _scanner.ScannerStatus == ScannerStatus.Pending ? "Your drivers have not been scanned yet."
                    : issues > 0 ? "Some of your drivers need to be updated." : "Your drivers are up to date.";
                _view.UpdateSystemStatus(translate.getLangString(status, AppLanguage));
                _view.UpdateSummaryTotalIssues(issues);
                _view.UpdateTotalIssuesCorrected(corrected);

                SystemScan.SystemInformationData info = SystemInfo.FriendlySystemInfo;
                _view.UpdateSystemInformation(info.OsName, info.BitVersion, info.Ram, info.Processor);
            }
            catch (Exception ex)
            {
                // Any failure is only logged under this tag; the view updates after the failing
                // step are skipped, so the tab keeps what it showed before.
                Logger.Report_Error(ex, "Overview.Load");
            }
        }

        public static void PageClicked(Buttons button)
        {
            switch (button)
            {
                case Buttons.StartScan:
                    // The scan is followed on the System Scan tab.
                    _view.NavigateToTab(Tabs.SystemScan);
                    _presenter.StartButtonClicked();
                    break;
                case Buttons.RegisterNow:
                    _presenter.RegisterNowButtonClicked();
                    break;
            }
        }
    }
}
