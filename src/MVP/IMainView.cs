/*
 * Describes the view half of a model-view-presenter split. Callers push figures, system details,
 * license text, button states and popup visibility into the view through Update, Show and Enable
 * methods and many set-only properties. The view raises events such as settings clicks,
 * update-flow clicks, quit and device detection back to listeners. Pages are addressed by path and
 * tab name, and script objects by domain and object name, with data passed as JSON strings.
 */
using System;
using ValvoZa.DW.Scanner;

namespace ValvoZa.DW.MVP
{
    public interface IMainView
    {
        #region Properties
        bool Visible { get; set; }
        #endregion

        #region Methods
        void UpdateErrorGroupValue(int groupId, int value);
        void UpdateErrorGroupProgress(int groupId, int progress);
        void UpdateSpeedMeterProgress(int progress);
        void UpdateTotalErrors(string value);
        void UpdateProgressSection(string status);
        void UpdateLastIssueFound(string issue);
        void UpdateSystemStatus(string status);
        void UpdateSystemLastScanTime(string time);
        void UpdateThreatsDetected(int value);
        void UpdateTotalIssuesCorrected(int value);
        void UpdateSummaryTotalIssues(int value);
        void UpdateSystemInformation(string OS, string OSArchitecture, string RAM, string CPU);
        void LoadHtmlPage(string htmlPath );
        void NavigateToTab(string tabName, string urlParams = null);
        /// <summary>
        /// The three progress bars take their state in different shapes: a string for the scan bar,
        /// an int for the download bar, and an int plus a length for the fix bar.
        /// </summary>
        void StartStopScanProgressBar(string state);
        void StartStopDownloadProgressBar(int state);
        void StartStopFixProgressBar(int state, int pLength);
        /// <summary>
        /// Unlike the other Update members, this one returns a string to the caller.
        /// </summary>
        string UpdateProgressColor(string value, string type);
        void EnableStartButton(bool state);
        void EnableStopButton(bool state);
        void EnablePauseButton(bool state);
        void EnableFixButton(bool state);
        void ShowFixButton(bool show);
        void ShowBigFixButton(bool show);
        void ShowBottomRegisterButton(bool show);
        void ShowStartButton(bool show);
        void ShowStopButton(bool show);
        void ShowPauseButton(bool show);
        void ShowResumeButton(bool show);
        void ShowArticle(bool show);
        void UpdateLicenseKeyInRegister(string key);
        void UpdateLicenseKeyInAbout(string key);
        void AddDisableclassTotable(bool[] disabledRows);
        void ShowPopupWait(bool show);
        void ShowPopupSubmitKey(bool show);
        void ShowPopupRegisterNow(bool show);
        void ShowPopupContinueRegistration(bool show);
        void ShowPopupErrorDetails(bool show);
        void UpdateTotalErrorsOnRegisterNow(int total);
        void PasteLicenseKeyFromClipboard(string key);

        void SetErrorDetailsBody(string value);

        void ClearErrorDetailsTable();

        /// <summary>
        /// Each row carries an int id, and CheckErrorInDetailsTable also takes an int id, so a
        /// caller that wants to change a row's check mark later keeps the id it passed here.
        /// </summary>
        void AddErrorToDetailsTable(bool isChecked, string value, string location, int id);

        void UpdateTotalErrorsSelectedDetails(int total);

        void UpdateTotalErrorsDetectedDetails(int total, int errorGroup);

        void AddSectionToDetailsTable(string name, string description);

        void CheckErrorInDetailsTable(int id, bool check);

        void CheckAllErrorsInDetailsTable();

        /// <summary>
        /// The click arrives as a string, and SetSettingsCheckBox takes a name string to set one
        /// check box's state.
        /// </summary>
        event Action<string> OnSettingsClick;
        void SetSettingsCheckBox(string name, bool value);
        /// <summary>
        /// These popup flags and counters are set-only, so the view's current values cannot be read
        /// back through this interface and the caller must track them itself.
        /// </summary>
        bool ShowCompleteScanPopup { set; }
        bool ShowFixErrorsPopup { set; }
        bool ShowZeroErrorPopup { set; }
        int TotalErrorsInFixErrorsPopup { set; }
        int ProgressInFixErrorsPopup { set; }
        event Action OnCompleteScanClicked;
        event Action OnQuitClicked;

        bool ShowUpdateWaitPopup { set; }
        bool ShowUpdatesAvailablePopup { set; }
        bool ShowUpdatesUptodatePopup { set; }
        bool ShowUpdateDownloadingPopup { set; }
        bool ShowUpdateDownloadCompletedPopup { set; }
        event Action CheckForUpdatesClick;
        event Action DownloadUpdatesClick;
        event Action InstallUpdatesClick;
        event Action UpdatePageClick;

        /// <summary>
        /// The product version is passed as a Version object, while license version and
        /// subscription type are plain strings.
        /// </summary>
        Version UpdateProductVersionInAbout { set; }
        string UpdateLicenseVersionInAbout { set; }
        string UpdateSubscriptionTypeInAbout { set; }
        bool ShowGetLicenseButton { set; }
        bool ShowAfterWaitFixAllPopup { set; }
        int AfterWaitFixAllPopup_TotalErrorsInTitle { set; }
        int AfterWaitFixAllPopup_TotalErrorsInContent { set; }
        int AfterWaitFixAllPopup_DamageLevel { set; }
        string AfterWaitFixAllPopup_SystemHealth { set; }
        event Action PopupAfterWaitFixAll;
        bool ShowPopupRegister { set; }
        string SetPopupRegisterLicense  { set; }
        event Action PopupRegisterPasteLicense;
        bool ShowPopupRegisterUpgradeToAV { set; }
        string SetPopupRegisterUpgradeToAVLicense {  set; }
        event Action PopupRegisterUpgradeToAVPasteLicense;

        bool HilightRegisterAntivirusErrorGroup { set; }

        void HideAllPopups();

        void Exit();
        void Minimize();

        bool ShowFixingProgress { set; }
        int FixingProgressTotalErrors { set; }
        void FixingProgressGroupStatus(int id, int state);

        bool ShowFixComplete { set; }
        bool ShowZeroErrorsScreen { set; }
        string UpdateZeroErrorsScreenScanTime { set; }
        /// <summary>
        /// Along with the Visible and SystemIsShuttingDown getters and UpdateProgressColor, this is
        /// one of the few members that hands a value back from the view.
        /// </summary>
        bool islicenceStatusValid();
        bool ShowLiveHelpNumber { set; }
        bool ShowRegisterNowNavigation { set; }
        /// <summary>
        /// force is true when the argument is omitted.
        /// </summary>
        void ShowWindowInFront(bool force = true);
        void SetDownloadProgressBar(int progress);
        bool SystemIsShuttingDown { get; set; }
        void InvokeObjectMethodOnIFrameDomain(string domain, string objectName, string method, string json);
        void InvokeObjectMethodOnDomain(string domain, string objectName, string method, string json);
        event Action<string> DeviceDetectedEvent;
        #endregion
    }
}
