/*
 * Connects the main view's events to the licence singleton, a new drivers scanner, the updater and
 * the static page classes, and forwards page clicks to those classes. Launches work through flags.
 * StartScanOnLaunch or DisableScanOnLaunch set them, and when the main container page has loaded,
 * NavigateCompleted reads them in OnMainPageLoaded. That step decides whether the window comes
 * forward and starts any scan that was put off. Scanner state gates both navigation and new scans:
 * while a scan runs, is paused or is updating a driver, no second scan starts and the view is told
 * not to navigate.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ValvoZa.DW.Language;
using ValvoZa.DW.Licensing;
using ValvoZa.DW.Scanner;
using ValvoZa.DW.Scheduling;
using ValvoZa.DW.Settings;
using ValvoZa.DW.Trackers;
using ValvoZa.DW.UI.Pages;
using ValvoZa.DW.UI.Popups;
using ValvoZa.DW.UI.Toasters;
using ValvoZa.DW.Updates;
using ValvoZa.DW.UserSettings;
using ValvoZa.DW.Utils;
using License = ValvoZa.DW.Licensing.License;

namespace ValvoZa.DW.MVP
{
    /// <summary>
    /// Joins the main window to the licence, the scanner, the updater and the page classes.
    /// </summary>
    public class Presenter : IPresenter
    {
        #region Fields and Properties

        /// <summary>
        /// The language, read once when the type is first used, as in the page classes.
        /// </summary>
        public static string AppLanguage = GeneralSettings.GetInstance().Language.Value.ToString();

        private readonly IMainView _view;
        private readonly License _license;
        private readonly DriversScanner _scanner;
        private readonly AppUpdate _updater;

        /// <summary>
        /// Set once the main container page has loaded; StartScanOnLaunch uses it to choose between
        /// starting the scan now and putting it off through _isScanOnLaunchPending.
        /// </summary>
        private bool _isMainPageLoaded;
        private bool _isScanOnLaunchPending;
        /// <summary>
        /// These two flags only keep the window hidden in OnMainPageLoaded; StartScanOnLaunch
        /// clears the silent flag.
        /// </summary>
        private bool _isSilentLaunch;
        private bool _isDailyScanLaunch;

        /// <summary>
        /// Set from outside; it hides the window only when MinimizeToTrayOnStartup is also on.
        /// </summary>
        public bool IsLaunchedOnBoot { get; set; }

        #endregion

        #region Initialization

        public Presenter(IMainView view)
        {
            _view = view;
            _license = License.GetInstance();
            _scanner = new DriversScanner();
            _updater = new AppUpdate();

            // Each page's InitPage is called only while the page reports it is not initialized,
            // while Feedback is initialized again by every Presenter.
            if (!SystemScan.IsInitialized)
                SystemScan.InitPage(_view, _scanner, _license, this);
            if (!Overview.IsInitialized)
                Overview.InitPage(_view, _scanner, _license, this);
            if (!AboutPage.IsInitialized)
                AboutPage.InitPage(_view, _license, this);
            if (!Update.IsInitialized)
                Update.InitPage(_view, _updater);
            if (!RegisterFlow.IsInitialized)
                RegisterFlow.InitPage(_view, _scanner, this);
            if (!RegisterNow.IsInitialized)
                RegisterNow.InitPage(_view);
            if (!UpdateDrivers.IsInitialized)
                UpdateDrivers.InitPage(_view, _scanner);
            Feedback.InitPage(_view, _scanner, this, _license);
            ToastersManager.GetInstance().Init(_scanner, _view);

            Optimization.SetIE8EmulationMode();

            _view.CheckForUpdatesClick += OnCheckForUpdatesClick;
            _view.OnSettingsClick += OnSettingsClick;
            // A click the view reports for the update page is handled as that page's Cancel
            // button.
            _view.UpdatePageClick += () => UpdatePageClicked(Update.Buttons.Cancel);
            // Paste puts the clipboard text into the register popup's licence field.
            _view.PopupRegisterPasteLicense += () => _view.SetPopupRegisterLicense = Clipboard.GetText();
            _view.DeviceDetectedEvent += OnDeviceDetected;

            _scanner.ScanStarted += OnScanStarted;
            _scanner.ScanCompleted += OnScanCompleted;
            // An aborted scan is only reported to the tracker; nothing is shown to the user here.
            _scanner.ScanAborted += (sender, e) => Logger.Report_Custom("IncompleteScan", Links.IncompleteScanTracker);
            // The register-now link stays visible exactly while the latest validation answer was
            // not Valid.
            _license.ValidateComplete += isValid => _view.ShowRegisterNowNavigation = !isValid;

            GeneralSettings generalSettings = GeneralSettings.GetInstance();
            if (generalSettings.FirstLaunchAfterInstall.Value)
            {
                // The install report runs on its own thread so the constructor does not wait for
                // it.
                new Thread(() => Logger.Report_Install("install")).Start();
                // The stored key is checked on a background thread, so Status may still be Invalid
                // here even for a registered key.
                if (_license.Status != LicenseStatus.Valid)
                    ScanScheduler.GetInstance().DailyTask(DateAndTime.GetInstance(), true);

                // Cleared at once, so the install report and the daily task are set up on the
                // first launch only.
                generalSettings.FirstLaunchAfterInstall.Value = false;
            }
        }

        public void Dispose()
        {
            // Stops any scan and also cancels a driver fix in progress.
            KillScanner();
        }

        #endregion

        #region Launch and navigation

        /// <summary>
        /// htmlPage is a URL path (DocumentCompleted) or a page's location.pathname; only the file
        /// name is compared, since UIPages builds its paths with backslashes.
        /// </summary>
        public void NavigateCompleted(string htmlPage)
        {
            // Only the part after the last '/' or '\' is compared; for example "a/b/page.html" and
            // "a\b\page.html" both give "page.html".
            string page = FileName(htmlPage);

            if (page == FileName(UIPages.MainContainer))
                OnMainPageLoaded();
            else if (page == FileName(UIPages.SystemScan))
                SystemScan.Load();
            else if (page == FileName(UIPages.Overview))
                Overview.Load();
            else if (page == FileName(UIPages.About))
                AboutPage.GetInstance().Load();
            else if (page == FileName(UIPages.Settings))
            {
                // The settings checkboxes are refreshed from the stored values each time the
                // settings page loads.
                _view.SetSettingsCheckBox("StartScanWhenApplicationLaunches", GeneralSettings.GetInstance().StartScanWhenApplicationLaunches.Value);
                _view.SetSettingsCheckBox("MinimizeToTrayOnStartup", GeneralSettings.GetInstance().MinimizeToTrayOnStartup.Value);
            }
        }

        private void OnMainPageLoaded()
        {
            _isMainPageLoaded = true;
            GeneralSettings generalSettings = GeneralSettings.GetInstance();

            // The tab, the register link and the lightbox are set before the window may be shown,
            // and a deferred scan starts last.
            _view.NavigateToTab(Tabs.SystemScan);
            _view.ShowRegisterNowNavigation = _license.Status != LicenseStatus.Valid;
            if (generalSettings.ShowActivateLightbox.Value)
                _view.ShowPopupRegisterNow(true);

            // Example: a boot launch with MinimizeToTrayOnStartup on stays in the tray, and so
            // does any daily-scan or silent launch; otherwise the window comes to the front.
            bool stayHidden = _isSilentLaunch || _isDailyScanLaunch || (IsLaunchedOnBoot && generalSettings.MinimizeToTrayOnStartup.Value);
            if (!stayHidden)
                _view.ShowWindowInFront();

            if (_isScanOnLaunchPending)
            {
                // The flag is cleared first, so a later load of the main page does not start the
                // scan again.
                _isScanOnLaunchPending = false;
                StartButtonClicked();
            }
        }

        /// <summary>
        /// A scan is due for a daily scan or when the user asked for one at every launch; it runs
        /// once the main page has loaded.
        /// </summary>
        public void StartScanOnLaunch(bool isDailySecretScan)
        {
            // A call here cancels an earlier silent launch, so the window is shown once the page
            // loads unless this is a daily scan.
            _isSilentLaunch = false;
            _isDailyScanLaunch = isDailySecretScan;
            ToastersManager.GetInstance().IsDailySecretScan = isDailySecretScan;

            // A daily scan runs even when the user has turned off scanning at launch.
            if (!isDailySecretScan && !GeneralSettings.GetInstance().StartScanWhenApplicationLaunches.Value)
                return;

            // Before the main page has loaded the view cannot show a scan, so the start waits for
            // OnMainPageLoaded.
            if (_isMainPageLoaded)
                StartButtonClicked();
            else
                _isScanOnLaunchPending = true;
        }

        /// <summary>
        /// A silent launch: no scan, and the window stays in the tray.
        /// </summary>
        public void DisableScanOnLaunch()
        {
            _isSilentLaunch = true;
            // This cancels a scan that is still waiting for the page; a scan already started is
            // left running.
            _isScanOnLaunchPending = false;
        }

        public void MainPageNavigateRequest(Main.Pages page)
        {
            // Any other Main.Pages value is ignored.
            switch (page)
            {
                case Main.Pages.SystemScan:
                    _view.NavigateToTab(Tabs.SystemScan);
                    break;
                case Main.Pages.Overview:
                    _view.NavigateToTab(Tabs.Overview);
                    break;
                case Main.Pages.Settings:
                    _view.NavigateToTab(Tabs.Settings);
                    break;
                case Main.Pages.About:
                    _view.NavigateToTab(Tabs.About);
                    break;
            }
        }

        public bool IsAllowedNavigationToPage()
        {
            // Navigation is refused while a scan runs, is paused or a driver update is in
            // progress.
            return !IsScannerBusy();
        }

        private bool IsScannerBusy()
        {
            return _scanner.ScannerStatus == ScannerStatus.Scanning ||
                _scanner.ScannerStatus == ScannerStatus.Paused ||
                _scanner.ScannerStatus == ScannerStatus.DriverUpdateInProgress;
        }

        private static string FileName(string path)
        {
            // With no separator LastIndexOfAny returns -1, so the whole string comes back.
            return path.Substring(path.LastIndexOfAny(new[] { '/', '\\' }) + 1);
        }

        #endregion

        #region Scanner

        public void StartButtonClicked()
        {
            // A start while the scanner is busy does nothing, so launch and user clicks cannot run
            // two scans.
            if (!IsScannerBusy())
                _scanner.Start();
        }

        public void StopButtonClicked()
        {
            _scanner.Stop();
        }

        public void PauseButtonClicked()
        {
            _scanner.Pause();
        }

        public void ResumeButtonClicked()
        {
            _scanner.Resume();
        }

        public void ExitScanner()
        {
            _scanner.Stop();
        }

        public void KillScanner()
        {
            // Unlike ExitScanner and StopButtonClicked, this also cancels a driver fix in
            // progress.
            _scanner.Stop();
            _scanner.CancelFix();
        }

        private void OnScanStarted(object sender, EventArgs e)
        {
            Logger.ScanStart();

            GeneralSettings generalSettings = GeneralSettings.GetInstance();
            // The first scan start after install is reported once, then the flag is cleared.
            if (generalSettings.FirstScanStartAfterInstall.Value)
            {
                Logger.Report_Custom("FirstScanLaunch", Links.FirstScanLaunchTracker);
                generalSettings.FirstScanStartAfterInstall.Value = false;
            }
        }

        private void OnScanCompleted(object sender, EventArgs e)
        {
            // A failed scan is told to the user by the System Scan page.
            if (EventContainsException(e, false))
                return;

            // Only a scan that ends without an error marks the first scan as completed.
            Logger.ScanEnd();
            GeneralSettings.GetInstance().FirstScanCompleted.Value = true;
        }

        /// <summary>
        /// A USB device was plugged in: tell the user, and look for its driver when the scanner is
        /// free.
        /// </summary>
        private void OnDeviceDetected(string deviceUniqueId)
        {
            // The balloon always shows, but the device is scanned only when the scanner is free; a
            // device plugged in during a scan is not queued here.
            ToastersManager.GetInstance().ShowBalloon(deviceUniqueId);

            if (!IsScannerBusy())
                _scanner.ScanDevice(deviceUniqueId);
        }

        /// <summary>
        /// True when e carries an error; with notifyUser, the error is reported, which tells the
        /// user.
        /// </summary>
        public bool EventContainsException(EventArgs e, bool notifyUser)
        {
            AsyncCompletedEventArgs completed = e as AsyncCompletedEventArgs;
            // Only AsyncCompletedEventArgs can carry an error; any other EventArgs, or one with no
            // Error, gives false.
            if (completed == null || completed.Error == null)
                return false;

            if (notifyUser)
                Logger.Report_Error(completed.Error, "Presenter.EventContainsException");

            return true;
        }

        #endregion

        #region Registration

        public ValvoZa.DW.Licensing.License getLicense()
        {
            return _license;
        }

        public void RegisterNowButtonClicked()
        {
            // The register page is switched to its ask state before the browser opens.
            RegisterNow.Load(RegisterNow.State.AskForRegistration, true);
            OpenRegistrationPage(ImageTypeOnCart.SystemImage);
        }

        public void GetActivationKeyClicked()
        {
            OpenRegistrationPage(ImageTypeOnCart.SystemImage);
        }

        public void RegisterButtonClicked()
        {
            _view.ShowPopupRegister = true;
        }

        public void ActivationLightboxClicked()
        {
            // The lightbox is turned off for later launches before the register popup opens.
            GeneralSettings.GetInstance().ShowActivateLightbox.Value = false;
            _view.ShowPopupRegister = true;
        }

        /// <summary>
        /// The key is checked with the licence server; only its answer registers the user.
        /// </summary>
        public void SubmitActivationKeyClicked(string key)
        {
            // An empty or whitespace-only key is refused without calling the server; other keys
            // are trimmed before sending.
            if (string.IsNullOrWhiteSpace(key))
            {
                ShowMessageBox(translate.getLangString("Please enter your activation key.", AppLanguage), Application.ProductName);
                return;
            }

            // The wait popup stays up until the callback, which runs on the validation thread
            // after the licence's own ValidateComplete handler.
            _view.ShowPopupWait(true);
            _license.Validate(key.Trim(), true, isValid =>
            {
                _view.ShowPopupWait(false);

                if (isValid)
                {
                    // Registered-user settings are applied only after the server has answered
                    // Valid.
                    GeneralSettings.ApplyRegisteredUserSettings();
                    _view.HideAllPopups();
                    _view.ShowRegisterNowNavigation = false;
                    Logger.Report_Custom("RegCompleted", Links.RegCompletedTracker);
                }
                else
                {
                    ShowMessageBox(translate.getLangString("The activation key is not valid. Please check it and try again.", AppLanguage), Application.ProductName);
                }
            });
        }

        /// <summary>
        /// Opens the registration page with the image of the given type and additionalParams
        /// appended.
        /// </summary>
        public void OpenRegistrationPage(ImageTypeOnCart imageTypeOnCart, string additionalParams = "")
        {
            // The image stays null for an unknown type or when no driver has been clicked, and an
            // empty value is sent.
            string image = null;
            switch (imageTypeOnCart)
            {
                case ImageTypeOnCart.SystemImage:
                    image = _scanner.SystemImagePath;
                    break;
                case ImageTypeOnCart.LandingPageSystemImage:
                    image = _scanner.LandingPageImagePath;
                    break;
                case ImageTypeOnCart.LandingPageDeviceImage:
                    if (SystemScan.LastClickedDriver != null)
                        image = SystemScan.LastClickedDriver.LandingImagePath;
                    break;
                case ImageTypeOnCart.DeviceImage:
                    if (SystemScan.LastClickedDriver != null)
                        image = SystemScan.LastClickedDriver.ImagePath;
                    break;
            }

            // additionalParams is appended unescaped, so callers must pass it already escaped and
            // starting with '&'.
            OpenUrlInBrowser(Links.RegisterTracker + "&image=" + Uri.EscapeDataString(image ?? "") + additionalParams);
        }

        #endregion

        #region Window

        public void MainPageClicked(Main.Buttons button)
        {
            switch (button)
            {
                case Main.Buttons.MinimizeApplication:
                    MinimizeApplicationClicked();
                    break;
                case Main.Buttons.CloseApplication:
                    CloseApplicationClicked();
                    break;
                case Main.Buttons.Help:
                    OpenSupportFile();
                    break;
            }
        }

        public void MinimizeApplicationClicked()
        {
            _view.Minimize();
        }

        public void CloseApplicationClicked()
        {
            // With MinimizeToTrayOnClose on, closing only hides the window, and the app keeps
            // running.
            if (GeneralSettings.GetInstance().MinimizeToTrayOnClose.Value)
                _view.Visible = false;
            else
                QuitAppClicked();
        }

        /// <summary>
        /// The view lets the close through once SystemIsShuttingDown is set.
        /// </summary>
        public void QuitAppClicked()
        {
            // The scanner is stopped and the shutdown flag is set before Exit, so the view lets
            // the close through instead of stopping it.
            Logger.Report_Custom("Quit", Links.QuitTracker);
            _scanner.Stop();
            _view.SystemIsShuttingDown = true;
            _view.Exit();
        }

        /// <summary>
        /// name is a GeneralSettings bool, e.g. MinimizeToTrayOnStartup; a click toggles it.
        /// </summary>
        private void OnSettingsClick(string name)
        {
            // GetField finds public fields only; an unknown name, or a field that is not a
            // PersistentBool, leaves the setting unchanged.
            FieldInfo field = typeof(GeneralSettings).GetField(name);
            PersistentBool setting = field == null ? null : field.GetValue(GeneralSettings.GetInstance()) as PersistentBool;
            if (setting == null)
                return;

            setting.Value = !setting.Value;
            // This setting also tells the scan scheduler its new value.
            if (name == "RunApplicationAtStartupAndStartScan")
                ScanScheduler.GetInstance().OnStartup(setting.Value);

            // The checkbox is set from the stored value after the toggle, so the page shows what
            // was saved.
            _view.SetSettingsCheckBox(name, setting.Value);
        }

        public void OnCheckForUpdatesClick()
        {
            // The window comes forward first, so the update page is visible when it loads.
            _view.ShowWindowInFront();
            Update.GetInstance().Load();
        }

        public void OpenSupportFile()
        {
            try
            {
                // Failures to open the file are reported, not thrown to the caller.
                Process.Start(UIPages.SupportFile);
            }
            catch (Exception ex)
            {
                Logger.Report_Error(ex, "Presenter.OpenSupportFile");
            }
        }

        public void OpenProductPage()
        {
            OpenUrlInBrowser(Links.ProductPageTracker);
        }

        public static void OpenUrlInBrowser(string url)
        {
            try
            {
                // The URL opens through the shell's default handler; a failure is reported and
                // swallowed.
                Process.Start(url);
            }
            catch (Exception ex)
            {
                Logger.Report_Error(ex, "Presenter.OpenUrlInBrowser");
            }
        }

        public void ShowMessageBox(string message, string title)
        {
            // Every message box from the presenter is shown through SystemScan with only an OK
            // button.
            SystemScan.ShowMessageBox(message, title, MessageBoxButtons.OK);
        }

        public void NotifyJSError(string error)
        {
            Logger.Report("JavaScript", error, false);
        }

        #endregion

        #region Pages

        public string SettingsPageSync(string syncType, string objectName, string objectJson)
        {
            return SettingsPage.Sync(syncType, objectName, objectJson);
        }

        public void UpdatePageClicked(Update.Buttons button)
        {
            Update.GetInstance().PageClicked(button);
        }

        public void OverviewPageClicked(Overview.Buttons button)
        {
            Overview.PageClicked(button);
        }

        public void RegisterFlowPopupClicked(RegisterFlow.Buttons button)
        {
            RegisterFlow.PageClicked(button);
        }

        public void SystemScanPageClicked(SystemScan.Buttons button)
        {
            SystemScan.PageClicked(button);
        }

        public void AboutPageClicked(AboutPage.Buttons button)
        {
            AboutPage.GetInstance().PageClicked(button);
        }

        public void DriverSelectedClicked(string deviceName, string category)
        {
            SystemScan.DriverSelectedClicked(deviceName, category);
        }

        public void UpdateDriverClicked(string name, string category)
        {
            SystemScan.UpdateDriverClicked(name, category);
        }

        public void UpdateDriverClicked(UpdateDrivers.Buttons button)
        {
            UpdateDrivers.GetInstance().PageClicked(button);
        }

        public void IgnoreDriverClicked(string name, string category)
        {
            SystemScan.IgnoreDriverClicked(name, category);
        }

        /// <summary>
        /// The feedback goes to the driver server, then the popup thanks the user.
        /// </summary>
        public void DriverFeedback(string name, string category, DriverFeedbackType feedbackType, string comment)
        {
            try
            {
                Feedback.DriverFeedback(name, category, feedbackType, comment);
                // InstallSucceeded gets the success thanks, and any other type gets the
                // failed-install thanks. If sending throws, no thanks popup appears.
                Feedback.Load(feedbackType == DriverFeedbackType.InstallSucceeded ? Feedback.States.SuccesfullInstallThanks : Feedback.States.FailedInstallThanks);
            }
            catch (Exception ex)
            {
                Logger.Report_Error(ex, "Presenter.DriverFeedback");
            }
        }

        public void SendQuestionForm(string userName, string userEmail, string messageText, string driverName, bool isSpecificMessage)
        {
            // Name, e-mail and message are all required; the driver name is sent only for a
            // message about a specific driver.
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(userEmail) || string.IsNullOrEmpty(messageText))
            {
                ShowMessageBox(translate.getLangString("Please fill in your name, your e-mail address and your message.", AppLanguage), Application.ProductName);
                return;
            }

            bool sent = _scanner.SendQuestion(userName, userEmail, messageText, isSpecificMessage ? driverName : "");
            ShowMessageBox(translate.getLangString(sent ? "Your message has been sent. Thank you." : "Your message could not be sent. Please try again later.", AppLanguage), Application.ProductName);
        }

        #endregion
    }
}
