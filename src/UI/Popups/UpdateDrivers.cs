/*
 * Follows a single driver update in a popup. StartDriverUpdate looks the driver up in the
 * scanner's results, starts the fix and pushes a first model at 0%. The scanner's progress events
 * then push the current percentage, and completion or abort pushes 100% and clears the driver.
 * InitPage must run once before any update: it stores the view and scanner and subscribes to the
 * scanner's events, and a second call would add the handlers again. Each push serializes the
 * driver, the scanner status and the percentage for the page's UpdateDriversModel.
 */
using System;
using System.ComponentModel;
using ValvoZa.DW.MVP;
using ValvoZa.DW.Scanner;
using Newtonsoft.Json;

namespace ValvoZa.DW.UI.Popups
{
    /// <summary>
    /// The popup that follows one driver update; one update runs at a time. InitPage must run
    /// before StartDriverUpdate or PageClicked.
    /// </summary>
    public class UpdateDrivers
    {
        private const string Domain = "Popups";
        private const string UpdateDriversModel = "UpdateDriversModel";
        private const string SetMethod = "set";
        private const string HideMethod = "hide";

        /// <summary>
        /// Singleton instance that the event handlers route to; created on the first GetInstance
        /// call.
        /// </summary>
        private static UpdateDrivers _this;
        private static IMainView _view;
        private static DriversScanner _scanner;

        public enum Buttons
        {
            Cancel,
            Close
        }

        private class ViewModel
        {
            public Driver Driver;
            public ScannerStatus State;
            public int Progress;
        }

        private UpdateDrivers() { }

        public static UpdateDrivers GetInstance()
        {
            if (_this == null)
                _this = new UpdateDrivers();

            return _this;
        }

        public static void InitPage(IMainView view, DriversScanner scanner)
        {
            _view = view;
            _scanner = scanner;

            // The handlers call GetInstance when each event fires rather than capturing an
            // instance.
            _scanner.ScanProgressCallback += (sender, e) => GetInstance().OnFixProgress(e);
            _scanner.FixCompleted += (sender, e) => GetInstance().OnFixEnded();
            _scanner.FixAborted += (sender, e) => GetInstance().OnFixEnded();
        }

        public static bool IsInitialized
        {
            get { return _view != null; }
        }

        /// <summary>
        /// Null when no update runs.
        /// </summary>
        public Driver DriverUnderUpdate { get; private set; }

        /// <summary>
        /// The driver is found by name within the category number, as on the System Scan page.
        /// </summary>
        public void StartDriverUpdate(string name, string category)
        {
            // category is a DriverCategory number as text, e.g. "3" becomes (DriverCategory)3;
            // Find returns the first driver with that name, or null when none matches.
            DriverUnderUpdate = _scanner.DetectedDrivers[(DriverCategory)Convert.ToInt16(category)].Find(driver => driver.Name == name);
            _scanner.FixDriver(DriverUnderUpdate);
            // The first push shows the popup at 0% with the driver and the status the scanner
            // reports right after FixDriver.
            Push(0);
        }

        public void PageClicked(Buttons button)
        {
            switch (button)
            {
                case Buttons.Cancel:
                    // Only asks the scanner to cancel; the final model comes from the FixAborted
                    // handler.
                    _scanner.CancelFix();
                    break;
                case Buttons.Close:
                    _view.InvokeObjectMethodOnDomain(Domain, UpdateDriversModel, HideMethod, "");
                    break;
            }
        }

        private void OnFixProgress(ProgressChangedEventArgs e)
        {
            // Progress arriving while no driver is under update is dropped, so the popup is fed
            // only during its own fix.
            if (DriverUnderUpdate != null)
                Push(e.ProgressPercentage);
        }

        private void OnFixEnded()
        {
            // Pushes 100 before clearing the driver, so the last model still names it; after an
            // abort too, the model shows 100 and State carries the status the scanner then
            // reports.
            Push(100);
            DriverUnderUpdate = null;
        }

        private void Push(int progress)
        {
            _view.InvokeObjectMethodOnDomain(Domain, UpdateDriversModel, SetMethod,
                JsonConvert.SerializeObject(new ViewModel { Driver = DriverUnderUpdate, State = _scanner.ScannerStatus, Progress = progress }));
        }
    }
}
