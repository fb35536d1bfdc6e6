/*
 * Drives the scan page by turning the state of a shared driver scanner into JSON models and
 * pushing them into the view, one model per page section: system info, driver categories, scan
 * summary and progress. InitPage must run first: it stores the view, scanner, license and
 * presenter in static fields and subscribes to scanner and license events. From then on, every
 * scan or fix event redraws all sections through ChangeState, and progress events redraw only the
 * progress bar. Button and driver clicks from the page come back through PageClicked and the
 * driver click methods, which call the presenter, the registration flows or the updater.
 */
using ValvoZa.DW.MVP;
using ValvoZa.DW.Scanner;
using ValvoZa.DW.UI.Popups;
using ValvoZa.DW.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using ValvoZa.DW.Licensing;
using License = ValvoZa.DW.Licensing.License;
using System.Linq;
using Newtonsoft.Json;

namespace ValvoZa.DW.UI.Pages
{
    public class SystemScan
    {
        #region Constants

        /// <summary>
        /// Every call into the view uses this domain together with one of the model names and
        /// method names below.
        /// </summary>
        private const string Domain = "SystemScan";
        private const string SystemInfoModel = "SystemInfoModel";
        private const string ProgressModel = "ProgressModel";
        private const string DriversCategoryModel = "DriversCategoryModel";
        private const string ScanSummaryModel = "ScanSummaryModel";
        private const string SetMethod = "set";
        private const string DriverSelectMethod = "selectDriver";

        private const string StopProgressBar = "stopProgressBar";
        private const string StartProgressBar = "startProgressBar";
        #endregion

        #region Fields and Properties

        /// <summary>
        /// Read once, when the type is first used, and never refreshed. Because it is declared
        /// before DriversCategories, it is initialized first, so the category labels are translated
        /// into the language set at that moment.
        /// </summary>
        public static string AppLanguage = UserSettings.GeneralSettings.GetInstance().Language.Value.ToString();
        
        private static IMainView _view;
        private static DriversScanner _scanner;
        private static License _license;
        private static Presenter _presenter;
        /// <summary>
        /// The last progress percentage that was not int.MinValue. Full redraws (Load, ChangeState,
        /// license validation) replay it so the bar does not jump back to zero.
        /// </summary>
        private static int _lastProgressValue;

        /// <summary>
        /// Set by clicks and by the landing-page auto-selection, and cleared whenever a scan
        /// starts. DetermineWhatDriverToAutoselect gives it priority over everything except a
        /// driver being updated.
        /// </summary>
        public static Driver LastClickedDriver { get; set; }

        /// <summary>
        /// Raised by IgnoreDriverClicked after the view has been refreshed, unless the caller turns
        /// propagation off.
        /// </summary>
        public static event Action<Driver> DriverIgnored;

        /// <summary>
        /// Display labels for the categories, built once at type initialization. Categories not
        /// listed here fall back to their enum name wherever a label is built. Printers and
        /// PrintQueues share the same label.
        /// </summary>
        private static readonly Dictionary<DriverCategory, string> DriversCategories = new Dictionary
            <DriverCategory, string>()
        {
            { DriverCategory.Biometric, Language.translate.getLangString("Biometric Devices", AppLanguage) },
            { DriverCategory.Bluetooth, Language.translate.getLangString("Bluetooth Devices", AppLanguage) },
            { DriverCategory.CdRom, Language.translate.getLangString("DVD/CD-ROM Drives", AppLanguage) },
            { DriverCategory.Display, Language.translate.getLangString("Display Adapters", AppLanguage) },
            { DriverCategory.DiskDrives, Language.translate.getLangString("Disk Drives", AppLanguage) },
            { DriverCategory.Floppy, Language.translate.getLangString("Floppy Drive", AppLanguage) },
            { DriverCategory.FireWire, Language.translate.getLangString("Firewire Devices", AppLanguage) },
            { DriverCategory.HardDiskController, Language.translate.getLangString("Hard Disk Controllers", AppLanguage) },
            { DriverCategory.Hid, Language.translate.getLangString("Human Interface Devices", AppLanguage) },
            { DriverCategory.Imaging, Language.translate.getLangString("Imaging Devices", AppLanguage) },
            { DriverCategory.Infrared, Language.translate.getLangString("Infrared Devices", AppLanguage) },
            { DriverCategory.Keyboards, Language.translate.getLangString("Keyboards", AppLanguage) },
            { DriverCategory.Modem, Language.translate.getLangString("Modems", AppLanguage) },
            { DriverCategory.Multifunction, Language.translate.getLangString("Multifunction PCMCIA", AppLanguage) },
            { DriverCategory.Mouse, Language.translate.getLangString("Mice and other pointing devices", AppLanguage) },
            { DriverCategory.MemoryTechnologyDriver, Language.translate.getLangString("Memory Technology Drivers", AppLanguage) },
            { DriverCategory.NetAdapter, Language.translate.getLangString("Network Adapters", AppLanguage) },
            { DriverCategory.Pcmcia, Language.translate.getLangString("PCMCIA Devices", AppLanguage) },
            { DriverCategory.Ports, Language.translate.getLangString("Ports (COM &amp; LPT)", AppLanguage) },
            { DriverCategory.Printers, Language.translate.getLangString("Printers", AppLanguage) },
            { DriverCategory.SdHostAdapter, Language.translate.getLangString("SD Host Adapters", AppLanguage) },
            { DriverCategory.SoundVideoGameControllers, Language.translate.getLangString("Sound, video and game controllers", AppLanguage) },
            { DriverCategory.SmartCardReader, Language.translate.getLangString("Smart Card Readers", AppLanguage) },
            { DriverCategory.SystemDevices, Language.translate.getLangString("System Devices", AppLanguage) },
            { DriverCategory.TapeDrive, Language.translate.getLangString("Tape Drives", AppLanguage) },
            { DriverCategory.UsbDevices, Language.translate.getLangString("USB Devices", AppLanguage) },
            { DriverCategory.WinCEUsbDevices, Language.translate.getLangString("Windows CE USB Devices", AppLanguage) },
            { DriverCategory.WindowsPortableDevices, Language.translate.getLangString("Windows Portable Devices", AppLanguage) },
            { DriverCategory.Monitors, Language.translate.getLangString("Monitors", AppLanguage) },
            { DriverCategory.Processors, Language.translate.getLangString("Processors", AppLanguage) },
            { DriverCategory.PrintQueues, Language.translate.getLangString("Printers", AppLanguage) },
            { DriverCategory.Unknown, Language.translate.getLangString("Unknown Devices", AppLanguage) },
        };

        #endregion

        #region Initialization

        /// <summary>
        /// Every other member dereferences the static fields set here, so nothing else should be
        /// called before this. Errors are logged rather than thrown, which can leave the page only
        /// partly wired.
        /// </summary>
        public static void InitPage(IMainView view, DriversScanner scanner, License license, Presenter presenter)
        {
            try
            {
                _view = view;
                _scanner = scanner;
                _license = license;
                _presenter = presenter;
                _lastProgressValue = 0;
                // Seeds the cache from whatever the scanner already holds. With no detected
                // drivers this becomes the placeholder list of every category.
                _categoriesWithDrivers = CreateDriversCategoriesList();

                //Events
                _scanner.ScanStarted += (sender, e) => { LastClickedDriver = null; };
                // Handlers on one event run in the order they were added, so LastClickedDriver is
                // already cleared when ChangeState picks which driver to auto-select.
                _scanner.ScanStarted += (sender, e) => ChangeState(e);
                _scanner.ScanAborted += (sender, e) => ChangeState(e);
                _scanner.ScanCompleted += (sender, e) => ChangeState(e);
                _scanner.ScanProgressCallback += (sender, e) => SetScanProgress(e);
                _scanner.FixCompleted += (sender, e) => ChangeState(e);
                _scanner.FixStarted += (sender, e) => ChangeState(e);
                _scanner.FixAborted += (sender, e) => ChangeState(e);
                // An unlicensed result leaves the page as it is. A licensed one redraws only the
                // progress section, because that is where the registration flag is sent.
                _license.ValidateComplete += (isLicensed) =>
                {
                    if (!isLicensed)
                        return;

                    SetProgressSection(_lastProgressValue);
                };
            }
            catch (Exception ex)
            {
                Logger.Report_Error(ex, "SystemScan.InitPage");
            }
        }

        #endregion

        #region Public Methods

        public static bool IsInitialized
        {
            // Only the view is checked, on the assumption that InitPage sets all four fields
            // together.
            get { return _view != null; }
        }

        /// <summary>
        /// True only while a single-device scan is pending or running. Several members use it to
        /// freeze what the full-scan UI shows during such a scan.
        /// </summary>
        public static bool IsScanningUsbDevice
        {
            get
            {
                // After the single-device scan finishes, the status leaves Pending/Scanning and
                // the normal full-scan logic applies again.
                return _scanner.IsSingleDeviceScan && (_scanner.ScannerStatus == ScannerStatus.Pending ||
                _scanner.ScannerStatus == ScannerStatus.Scanning);
            }
        }

        /// <summary>
        /// The getter also refreshes the backing field. During a single-device scan it returns the
        /// cached list without rebuilding it. After a scan or fix has ended, it rebuilds the list
        /// from detected drivers. In any other state it returns the placeholder categories.
        /// </summary>
        public static List<DriverData> CategoriesWithDrivers
        {
            get
            {
                if (IsScanningUsbDevice)
                {
                    return _categoriesWithDrivers;
                }

                // Aborted is not in this set, so an aborted scan shows the placeholder categories
                // instead of the partial results.
                bool hasEnded = _scanner.ScannerStatus == ScannerStatus.ScanComplete ||
                    _scanner.ScannerStatus == ScannerStatus.FixComplete ||
                    _scanner.ScannerStatus == ScannerStatus.FixAborted;

                if (hasEnded)
                    _categoriesWithDrivers = CreateDriversCategoriesList();
                else
                    _categoriesWithDrivers = GetDefaultDriverCategories();

                return _categoriesWithDrivers;
            }
            set
            { _categoriesWithDrivers = value; }
        }

        /// <summary>
        /// Redraws every section from current scanner state. The order matters: the driver
        /// categories are sent before the auto-selection inside SetDriversCategorySection, and the
        /// progress bar is sent last using the remembered percentage.
        /// </summary>
        public static void Load()
        {
            try
            {
                SetSystemInfoSection();
                SetDriversCategorySection();
                SetScanSummarySection();
                SetProgressSection(_lastProgressValue);
            }
            catch (Exception ex)
            {
                Logger.Report_Error(ex, "SystemScan.Load");
            }
        }

        /// <summary>
        /// Handler for every scan and fix event. PageClicked also calls it with null after pause
        /// and resume. It hands the event to the presenter before the same full redraw that Load
        /// performs.
        /// </summary>
        public static void ChangeState(EventArgs e)
        {
            try
            {
                _presenter.EventContainsException(e, true);
                SetSystemInfoSection();
                SetDriversCategorySection();
                SetScanSummarySection();
                SetProgressSection(_lastProgressValue);
            }
            catch (Exception ex)
            {
                Logger.Report_Error(ex, "SystemScan.ChangeState");
            }
        }

        /// <summary>
        /// Ignored during a single-device scan, so the full-scan progress bar keeps its value.
        /// </summary>
        public static void SetScanProgress(ProgressChangedEventArgs e)
        {
            try
            {
                if (IsScanningUsbDevice)
                    return;

                SetProgressSection(e.ProgressPercentage);
                // int.MinValue is still sent to the view but is never stored, so later full
                // redraws replay the previous value instead.
                if (e.ProgressPercentage != int.MinValue) _lastProgressValue = e.ProgressPercentage;
            }
            catch (Exception ex)
            {
                Logger.Report_Error(ex, "SystemScan.SetScanProgress");
            }
        }

        /// <summary>
        /// Stop is 1, so the rest count up from there: Scan 2, Pause 3, Resume 4, UpdateDrivers 5,
        /// RegisterNow 6, Rescan 7.
        /// </summary>
        public enum Buttons { Stop = 1, Scan, Pause, Resume, UpdateDrivers, RegisterNow, Rescan };

        public static void PageClicked(Buttons button)
        {
            try
            {
                switch (button)
                {
                    case Buttons.Scan:
                        _presenter.StartButtonClicked();
                        break;

                    case Buttons.Pause:
                        _presenter.PauseButtonClicked();
                        // Pause and resume raise no scanner event here, so the page is redrawn
                        // directly.
                        ChangeState(null);
                        break;

                    case Buttons.Resume:
                        _presenter.ResumeButtonClicked();
                        ChangeState(null);
                        break;

                    case Buttons.Stop:
                        _presenter.StopButtonClicked();
                        break;

                    case Buttons.Rescan:
                        _presenter.StartButtonClicked();
                        break;

                    case Buttons.UpdateDrivers:
                    case Buttons.RegisterNow:
                        // Both buttons do nothing once the license is valid; otherwise they open
                        // the registration flow without a driver.
                        if (_license.Status != LicenseStatus.Valid)
                            RegisterFlow.Load(RegisterFlow.LoadOn.ScanCompleted, null);
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Report_Error(ex, "SystemScan.PageClicked");
            }
        }

        /// <summary>
        /// The category arrives as a numeric string that is converted to the enum. The dictionary
        /// indexer throws if the category has no entry, and nothing here catches it. An unknown
        /// name leaves LastClickedDriver null.
        /// </summary>
        public static void DriverSelectedClicked(string deviceName, string category)
        {
            LastClickedDriver = _scanner.DetectedDrivers[(DriverCategory)Convert.ToInt16(category)].Find(
                driver => driver.Name == deviceName);
        }

        public enum UpdateClickSource { Toaster2 = 0, Toaster3 = 1, Other = 2 }

        /// <summary>
        /// Finds the clicked driver, highlights it, and then either sends an unlicensed user to
        /// registration or starts the update. The click source only decides which registration path
        /// is used.
        /// </summary>
        public static void UpdateDriverClicked(string deviceName, string category, UpdateClickSource clickSource = UpdateClickSource.Other)
        {
            try
            {
                LastClickedDriver = _scanner.DetectedDrivers[(DriverCategory)Convert.ToInt16(category)].Find(driver => driver.Name == deviceName);

                // Selection happens before the license check, so the driver stays highlighted in
                // both branches.
                AutoSelectDriverInDriversView(LastClickedDriver);

                if (_license.Status != LicenseStatus.Valid)
                {

                    // Any open registration flow is hidden first, so only the flow chosen below is
                    // shown.
                    RegisterFlow.Hide();

                    if (clickSource == UpdateClickSource.Other || clickSource == UpdateClickSource.Toaster3)
                    {
                        _view.ShowWindowInFront(false);
                        RegisterNow.Load(RegisterNow.State.AskForRegistration, false);
                        // Concatenating the enum inserts its name, e.g. "Other" or "Toaster3",
                        // into the query string.
                        _presenter.OpenRegistrationPage(ImageTypeOnCart.DeviceImage, "&unique=true&actdesc=" + clickSource);
                    }
                    else
                    {
                        _view.ShowWindowInFront(true);
                        // Only Toaster2 reaches this branch; it opens the in-app registration flow
                        // for the clicked driver.
                        RegisterFlow.Load(RegisterFlow.LoadOn.ScanCompleted, LastClickedDriver);
                    }
                }
                else
                {
                    // If another update is running, the user is told so and nothing starts.
                    if (!IsDriverUpdateAllowed())
                        return;

                    _view.ShowWindowInFront(true);
                    UpdateDrivers.GetInstance().StartDriverUpdate(deviceName, category);
                }
            }
            catch (Exception ex)
            {
                Logger.Report_Error(ex, "SystemScan.UpdateDriverClicked");
            }
        }

        /// <summary>
        /// Unlike the other click handlers, this one uses Enum.Parse, which accepts either the enum
        /// name or its numeric string. It has no try/catch, so a bad category or a missing
        /// dictionary entry throws to the caller.
        /// </summary>
        public static void IgnoreDriverClicked(string deviceName, string category, bool allowEventPropagation = true)
        {
            var driverCategory = (DriverCategory)Enum.Parse(typeof(DriverCategory), category);
            var driver = _scanner.DetectedDrivers[driverCategory].Find(candidate => candidate.Name == deviceName);

            //we remove it from drivers list so we can auto select next driver afterwards
            _scanner.IgnoreDriver(driver);

            // Load redraws the categories without the ignored driver and auto-selects its own
            // pick. The call right after replaces that pick with the neighbour of the ignored
            // driver.
            Load();
            AutoSelectDriverInDriversView(GetNextUpdatableDriverAfter(driver));

            if (DriverIgnored != null)
                if (allowEventPropagation)
                    DriverIgnored.Invoke(driver);
        }

        /// <summary>
        /// Flattens all categories in dictionary order and keeps only selectable drivers plus the
        /// one being ignored, which serves as the anchor. It returns the nearest driver after it,
        /// or failing that the nearest before it. Example: [A missing, B installed, C ignored, D
        /// out of date] becomes [A, C, D]; C is at index 1, so D is returned. With [A, C] the
        /// result is A, and with only [C] it is null.
        /// </summary>
        private static Driver GetNextUpdatableDriverAfter(Driver driverToBeIgnored)
        {
            //put all detected drivers in a single list to treat them as one
            var list = new List<Driver>();

            foreach (var driversList in _scanner.DetectedDrivers)
                list.AddRange(driversList.Value);

            //remove installed and ignored drivers, since we can't select them
            list.RemoveAll(
                driver =>
                    driver != driverToBeIgnored && (driver.Ignore || driver.ScanState == DriverScanState.Installed));

            //find the index of the driver we want to auto-select
            int idxOfDriverToBeIgnored = list.FindIndex(driver => driver == driverToBeIgnored);

            //search forward for the next driver to be updated
            for (int i = idxOfDriverToBeIgnored + 1; i < list.Count; i++)
                if (list[i].ScanState != DriverScanState.Installed)
                    return list[i];

            //search backward for the previous driver to be updated
            for (int i = idxOfDriverToBeIgnored - 1; i >= 0; i--)
                if (list[i].ScanState != DriverScanState.Installed)
                    return list[i];

            // A null result is serialized as a JSON null and sent to the view as the selection.
            return null;
        }

        private static bool IsDriverUpdateAllowed()
        {
            // Only one driver update may run at a time. The message names the driver the updater
            // is currently working on.
            if (_scanner.ScannerStatus == ScannerStatus.DriverUpdateInProgress)
            {
                MessageBox.Show(
                    string.Format(Language.translate.getLangString("Driver Whiz is busy updating your {0} device.", AppLanguage) + Environment.NewLine +
                                  Language.translate.getLangString("Please wait for it to complete before performing a second update.", AppLanguage),
                        UpdateDrivers.GetInstance().DriverUnderUpdate.Name), "Driver Whiz");
                return false;
            }

            return true;
        }

        #endregion

        #region Private Methods

        private static List<DriverData> _categoriesWithDrivers;
        /// <summary>
        /// The scanner status last sent in the progress model. GetScannerState uses it to keep a
        /// state on screen that the scanner itself has moved past.
        /// </summary>
        private static ScannerStatus _previousScannerStatus;
        private static void SetSystemInfoSection()
        {
            // Both image fields get the same value: the system image path when it is non-empty,
            // otherwise the landing page image path.
            SystemInfo.FriendlySystemInfo.ImagePath = !string.IsNullOrEmpty(_scanner.SystemImagePath)
                ? _scanner.SystemImagePath
                : _scanner.LandingPageImagePath;

            SystemInfo.FriendlySystemInfo.LandingImagePath = !string.IsNullOrEmpty(_scanner.SystemImagePath)
                ? _scanner.SystemImagePath
                : _scanner.LandingPageImagePath;
            string systemInfoJson = JsonConvert.SerializeObject(SystemInfo.FriendlySystemInfo);
            _view.InvokeObjectMethodOnIFrameDomain(Domain, SystemInfoModel, SetMethod, systemInfoJson);
        }

        private static void SetDriversCategorySection()
        {
            // Reading CategoriesWithDrivers here also refreshes the cached list as a side effect.
            // IsSemBuild is true when any detected driver has a landing image path.
            string driversCategoriesJson = JsonConvert.SerializeObject(
                new DriverCategoriesData()
                {
                    DriverCategories = CategoriesWithDrivers,
                    IsSemBuild = GetLandingPageDriver() != null
                });

            _view.InvokeObjectMethodOnIFrameDomain(Domain, DriversCategoryModel, SetMethod, driversCategoriesJson);
            // The selection has to be sent after the category model, so that the driver it points
            // at is present in the view.
            AutoSelectDriverInDriversView(DetermineWhatDriverToAutoselect());
        }

        private static void SetScanSummarySection()
        {
            // Counts are computed before the status checks, but they are only used when no
            // placeholder is shown.
            ScanSummaryData scanSummaryData = GetDriversPerState();

            // A full scan still in progress shows "?" placeholders. A single-device scan falls
            // through and shows real counts.
            if (_scanner.ScannerStatus == ScannerStatus.Pending || _scanner.ScannerStatus == ScannerStatus.Scanning)
            {
                if (!_scanner.IsSingleDeviceScan)
                {
                    SetDefaultScanSummarySection();
                    return;
                }
            }

            if (_scanner.ScannerStatus == ScannerStatus.Aborted)
            {
                SetDefaultScanSummarySection();
                return;
            }

            var scanSummaryDataJson = JsonConvert.SerializeObject(scanSummaryData);
            _view.InvokeObjectMethodOnIFrameDomain(Domain, ScanSummaryModel, SetMethod, scanSummaryDataJson);
        }

        /// <summary>
        /// Builds the progress model from the counts and the effective scanner state, then records
        /// that state. The next GetScannerState call compares against it.
        /// </summary>
        private static void SetProgressSection(int progress)
        {
            ScanSummaryData scanSummaryData = GetDriversPerState();

            // The counts arrive as strings and are parsed back; e.g. Missing "3" and OutOfDate "2"
            // give 5 unfixed drivers.
            int unfixedDrivers = Convert.ToInt16(scanSummaryData.Missing) + Convert.ToInt16(scanSummaryData.OutOfDate);
            var scannerState = GetScannerState();

            var progressDataJson = JsonConvert.SerializeObject(
                new ProgressData()
                {
                    State = scannerState,
                    IsRegistered = _license.Status == LicenseStatus.Valid,
                    PpiOrSemType = GetLandingPageDriver() != null ? "SEM" : "PPI",
                    Drivers =
                        new ScannedDriversData()
                        {
                            Unfixed = unfixedDrivers.ToString(),
                            Fixed = scanSummaryData.UpToDate
                        },
                    Progress = progress
                });

            _view.InvokeObjectMethodOnIFrameDomain(Domain, ProgressModel, SetMethod, progressDataJson);
            // Recorded after sending, so it matches what the view is showing now.
            _previousScannerStatus = scannerState;
        }

        /// <summary>
        /// One entry per category that still has at least one driver not ignored. Each entry
        /// carries only those drivers and the lowest state among them. If the scanner has no
        /// detected drivers at all, the placeholder list is returned. If every driver is ignored,
        /// the result is an empty list.
        /// </summary>
        private static List<DriverData> CreateDriversCategoriesList()
        {
            var listOfData = new List<DriverData>();

            if (_scanner.DetectedDrivers != null && _scanner.DetectedDrivers.Count > 0)
            {
                foreach (var driversCategory in _scanner.DetectedDrivers)
                {
                    if (driversCategory.Value.FindAll(driver => !driver.Ignore).Count <= 0)
                        continue;

                    var driverData = new DriverData
                                     {
                                         Name = DriversCategories.ContainsKey(driversCategory.Key)
                                                    ? DriversCategories[driversCategory.Key]
                                                    : driversCategory.Key.ToString(),
                                         Category = driversCategory.Key,
                                         State = GetLowestStateFromList(driversCategory.Value),
                                         Drivers = driversCategory.Value.FindAll(driver => !driver.Ignore),
                                         CategoryName = driversCategory.Key.ToString()
                                     };

                    listOfData.Add(driverData);
                }
            }
            else
                listOfData = GetDefaultDriverCategories();

            return listOfData;
        }

        /// <summary>
        /// One empty entry per DriverCategory value, used when there are no scan results to show.
        /// Pending and Scanning each get their own state for the entry, and every other scanner
        /// status gets Failed.
        /// </summary>
        private static List<DriverData> GetDefaultDriverCategories()
        {
            DriverScanState defaultState;
            switch (_scanner.ScannerStatus)
            {
                case ScannerStatus.Pending:
                    defaultState = DriverScanState.ScanTimedOut;
                    break;
                case ScannerStatus.Scanning:
                    defaultState = DriverScanState.FixTimedOut;
                    break;
                default:
                    defaultState = DriverScanState.Failed;
                    break;
            }


            List<DriverData> listOfData = new List<DriverData>();
            Array driverCategories = Enum.GetValues(typeof(DriverCategory));

            foreach (DriverCategory category in driverCategories)
            {
                DriverData driverData = new DriverData()
                {
                    Name = DriversCategories.ContainsKey(category) ? DriversCategories[category] : category.ToString(),
                    Category = category,
                    State = defaultState,
                    Drivers = new List<Driver>(),
                    CategoryName = category.ToString()
                };

                listOfData.Add(driverData);
            }

            return listOfData;
        }

        /// <summary>
        /// Returns the state the progress section should show, which is not always the scanner's
        /// raw status. Before the first SetProgressSection call, _previousScannerStatus holds the
        /// enum's default value.
        /// </summary>
        private static ScannerStatus GetScannerState()
        {
            if (IsScanningUsbDevice)
            {
                // During a single-device scan, the state last shown is kept, so the full-scan
                // progress UI does not change.
                return _previousScannerStatus;
            }

            // A fix that was aborted stays reported as aborted, even after the scanner reports
            // FixComplete.
            if (_previousScannerStatus == ScannerStatus.FixAborted && _scanner.ScannerStatus == ScannerStatus.FixComplete)
            {
                return ScannerStatus.FixAborted;
            }

            return _scanner.ScannerStatus;
        }

        /// <summary>
        /// Enum.GetValues returns values in ascending numeric order, so the first state held by any
        /// non-ignored driver is the lowest-valued one in the category. Failed is returned only
        /// when no non-ignored driver matches any state.
        /// </summary>
        private static DriverScanState GetLowestStateFromList(List<Driver> category)
        {

            // While pending, every category shows the same fixed state, whatever its drivers hold.
            if (_scanner.ScannerStatus == ScannerStatus.Pending)
                return DriverScanState.ScanTimedOut;

            var values = Enum.GetValues(typeof(DriverScanState));

            foreach (DriverScanState state in values)
                if (category.FindAll(driver => !driver.Ignore).Find(driver => driver.ScanState == state) != null)
                    return state;

            return DriverScanState.Failed;
        }

        /// <summary>
        /// Priority order: the driver under update, then the last clicked driver, then a
        /// landing-page driver, then the first missing or out-of-date driver. Returns null if none
        /// of these exist.
        /// </summary>
        public static Driver DetermineWhatDriverToAutoselect()
        {
            //selection for driver that is under update
            var driverUnderUpdate = UpdateDrivers.GetInstance().DriverUnderUpdate;
            var firstOutOfDateOrMissingDriver = GetFirstOutOfDateOrMissingDriver();
            var landingPageDriver = GetLandingPageDriver();

            if (driverUnderUpdate != null)
                return driverUnderUpdate;

            if (LastClickedDriver != null)
                return LastClickedDriver;

            if (landingPageDriver != null)
            {
                // Choosing the landing-page driver also records it as clicked, so later redraws
                // keep it selected even if the priorities above would change.
                LastClickedDriver = landingPageDriver;
                //Set landingPage SystemImage in driver's ImagePath. If systemImagePath is not available, let ImagePath remain default image.
                if (!string.IsNullOrEmpty(_scanner.LandingPageImagePath))
                {
                    // This changes the shared Driver object itself, so the new image path shows up
                    // everywhere that driver is serialized.
                    landingPageDriver.ImagePath = _scanner.LandingPageImagePath;
                }

                return landingPageDriver;
            }

            return firstOutOfDateOrMissingDriver;
        }

        /// <summary>
        /// Searches categories in dictionary order and drivers in list order, skipping ignored
        /// drivers.
        /// </summary>
        private static Driver GetFirstOutOfDateOrMissingDriver()
        {
            if (_scanner.DetectedDrivers != null && _scanner.DetectedDrivers.Count > 0)
                foreach (var driversCategory in _scanner.DetectedDrivers)
                    foreach (var driver in driversCategory.Value)
                        if (!driver.Ignore)
                            if (driver.ScanState == DriverScanState.OutOfDate || driver.ScanState == DriverScanState.Missing)
                                return driver;

            return null;
        }

        /// <summary>
        /// Returns the first driver with a landing image path, ignored or not. The progress and
        /// category models use its presence as a flag.
        /// </summary>
        public static Driver GetLandingPageDriver()
        {
            if (_scanner.DetectedDrivers != null && _scanner.DetectedDrivers.Count > 0)
                foreach (var driversCategory in _scanner.DetectedDrivers)
                    foreach (var driver in driversCategory.Value)
                        if (!String.IsNullOrEmpty(driver.LandingImagePath))
                            return driver;

            return null;
        }

        private static void AutoSelectDriverInDriversView(Driver driver)
        {
            // The whole Driver is serialized. For a null driver this sends the JSON literal null.
            string driverJson = JsonConvert.SerializeObject(driver);
            _view.InvokeObjectMethodOnIFrameDomain(Domain, DriversCategoryModel, DriverSelectMethod, driverJson);
        }

        /// <summary>
        /// Shows "?" for all three counts but still sends the real scanner status.
        /// </summary>
        private static void SetDefaultScanSummarySection()
        {
            var scanSummaryDataJson = JsonConvert.SerializeObject(
                new ScanSummaryData()
                {
                    Missing = "?",
                    OutOfDate = "?",
                    UpToDate = "?",
                    ScannerState = _scanner.ScannerStatus
                });

            _view.InvokeObjectMethodOnIFrameDomain(Domain, ScanSummaryModel, SetMethod, scanSummaryDataJson);
        }

        /// <summary>
        /// Counts only non-ignored drivers in the Missing, OutOfDate and Installed states; any
        /// other state is not counted. Counts are returned as strings so that the placeholder path
        /// can send "?" in the same fields.
        /// </summary>
        public static ScanSummaryData GetDriversPerState()
        {
            int missing = 0, outOfDate = 0, upToDate = 0;

            if (_scanner.DetectedDrivers != null && _scanner.DetectedDrivers.Count > 0)
            {
                foreach (var driversCategory in _scanner.DetectedDrivers)
                {
                    foreach (var driver in driversCategory.Value)
                    {
                        if (!driver.Ignore)
                            switch (driver.ScanState)
                            {
                                case DriverScanState.Missing:
                                    missing++;
                                    break;
                                case DriverScanState.OutOfDate:
                                    outOfDate++;
                                    break;
                                case DriverScanState.Installed:
                                    upToDate++;
                                    break;
                            }
                    }
                }
            }

            return new ScanSummaryData()
            {
                Missing = missing.ToString(),
                OutOfDate = outOfDate.ToString(),
                UpToDate = upToDate.ToString(),
                ScannerState = GetScannerState()
            };
        }

        public static void StartProgressAnimation()
        {
            _view.InvokeObjectMethodOnIFrameDomain(Domain, ProgressModel, StartProgressBar, "");
        }

        public static void StopProgressAnimation()
        {
            _view.InvokeObjectMethodOnIFrameDomain(Domain, ProgressModel, StopProgressBar, "");
        }

        /// <summary>
        /// The JSON field names of this and the other nested data classes are what the view
        /// receives, so renaming a field changes the data the view gets.
        /// </summary>
        public class ScanSummaryData
        {
            public string Missing;
            public string OutOfDate;
            public string UpToDate;
            public ScannerStatus ScannerState;
        }

        public class SystemInformationData
        {
            public string SystemType;
            public string OsName;
            public string BitVersion;
            public string Ram;
            public string Processor;
            public string ImagePath;
            public string LandingImagePath;
        }

        public class ProgressData
        {
            public ScannerStatus State;
            public bool IsRegistered;
            public string PpiOrSemType;
            public ScannedDriversData Drivers;
            public int Progress;
        }

        public class ScannedDriversData
        {
            
            /// <summary>
            /// In the progress model this holds the up-to-date count, and Unfixed holds missing
            /// plus out-of-date.
            /// </summary>
            public string Fixed;
            public string Unfixed;
        }

        public class DriverCategoriesData
        {
            public List<DriverData> DriverCategories;
            public bool IsSemBuild;
        }

        public class DriverData
        {
            public DriverCategory Category;
            public string Name;
            /// <summary>
            /// Defaults to an empty list, so an entry serializes with an empty array rather than
            /// null.
            /// </summary>
            public List<Driver> Drivers = new List<Driver>();
            public DriverScanState State;
            public string CategoryName;
        }

        /// <summary>
        /// Stops the progress animation while the modal box is open and starts it again afterwards.
        /// The restart happens even if the animation was not running before.
        /// </summary>
        public static DialogResult ShowMessageBox(string message, string title, MessageBoxButtons messageBoxButtons)
        {
            StopProgressAnimation();
            var showMessageBoxResult = MessageBox.Show(message, title, messageBoxButtons);
            StartProgressAnimation();
            return showMessageBoxResult;
        }
        #endregion
    }
}
