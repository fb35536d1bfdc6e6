/*
 * Declares the presenter the view calls into: handlers for scan control, licensing and
 * registration, updates, drivers, pages and popups, plus exit calls and IDisposable for cleanup.
 * Page and popup clicks arrive as Buttons enums declared on the UI types, so one method serves
 * each page or popup. ImageTypeOnCart is the argument type of OpenRegistrationPage, and
 * UIUpdateType lists scan and fix state changes.
 */
using System;

namespace ValvoZa.DW.MVP
{
    public interface IPresenter : IDisposable
    {
        #region Properties
        bool IsLaunchedOnBoot { get; set; }
        #endregion


        #region Methods
        void StartButtonClicked();
        void StopButtonClicked();
        void PauseButtonClicked();
        void ResumeButtonClicked();
        bool IsAllowedNavigationToPage();
        void NavigateCompleted(string htmlPage);
        void GetActivationKeyClicked();
        void RegisterButtonClicked();
        void RegisterNowButtonClicked();
        void SubmitActivationKeyClicked(string key);
        void MinimizeApplicationClicked();
        void CloseApplicationClicked();
        void NotifyJSError(string error);
        void OpenSupportFile();
        void ExitScanner();
        void KillScanner();
        ValvoZa.DW.Licensing.License getLicense();
        /// <summary>
        /// Takes a sync type, an object name and that object's JSON, and returns a string result.
        /// </summary>
        string SettingsPageSync(string syncType, string objectName, string objectJson);

        void DisableScanOnLaunch();

        void OnCheckForUpdatesClick();

        void SendQuestionForm(string userName, string userEmail, string messageText, string driverName, bool isSpecificMessage);
        void UpdatePageClicked(ValvoZa.DW.UI.Pages.Update.Buttons button);
        void OverviewPageClicked(ValvoZa.DW.UI.Pages.Overview.Buttons button);
        void RegisterFlowPopupClicked(ValvoZa.DW.UI.Popups.RegisterFlow.Buttons button);
        void SystemScanPageClicked(ValvoZa.DW.UI.Pages.SystemScan.Buttons button);
        void DriverSelectedClicked(string deviceName, string category);
        void UpdateDriverClicked(string name, string category);
        /// <summary>
        /// Overload of the method above, keyed by a button of the UpdateDrivers popup instead of a
        /// driver name and category.
        /// </summary>
        void UpdateDriverClicked(ValvoZa.DW.UI.Popups.UpdateDrivers.Buttons button);
        void AboutPageClicked(ValvoZa.DW.UI.Pages.AboutPage.Buttons button);
        void StartScanOnLaunch(bool isDailySecretScan);
        void MainPageClicked(ValvoZa.DW.UI.Pages.Main.Buttons button);
        void QuitAppClicked();
        void MainPageNavigateRequest(ValvoZa.DW.UI.Pages.Main.Pages page);
        bool EventContainsException(EventArgs e, bool notifyUser);
        /// <summary>
        /// additionalParams defaults to an empty string, not null.
        /// </summary>
        void OpenRegistrationPage(ImageTypeOnCart imageTypeOnCart, string additionalParams = "");
        void IgnoreDriverClicked(string name, string category);
        void DriverFeedback(string name, string category, Scanner.DriverFeedbackType feedbackType, string comment);
        void ShowMessageBox(string message, string title);
        void ActivationLightboxClicked();
        #endregion
    }

    public enum ImageTypeOnCart
    {
        SystemImage,
        LandingPageSystemImage,
        LandingPageDeviceImage,
        DeviceImage
    }

    /// <summary>
    /// Declared without an access modifier, so it is internal to the assembly, unlike the public
    /// ImageTypeOnCart.
    /// </summary>
    enum UIUpdateType
    {
        ScanStopped,
        ScanCompleted,
        FixStopped,
        FixCompleted,
        ScanStarted,
        ScanResumed,
        ScanPaused,
    }
}
