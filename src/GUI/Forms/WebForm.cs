/*
 * Hosts the whole interface as an HTML page in a borderless, scroll-free WebBrowser and exposes
 * this form to the page's script as ObjectForScripting. Page script calls the public methods here
 * (clicks, mouse drag, key submission, settings sync), and nearly all of them forward to the
 * presenter created in the constructor. The presenter drives the view back through the IMainView
 * members, which become script calls through InvokeScriptMethod, mostly via SetElementValue,
 * SetElementProperty, StartSprite and ShowPopup. WndProc also feeds in window messages from other
 * instances, session-end queries and USB device arrivals, which become presenter calls, the
 * SystemIsShuttingDown flag and DeviceDetectedEvent.
 */
using System;
using System.Text;
using ValvoZa.DW.MVP;
using static ValvoZa.DW.UI.Pages.Update;
using ValvoZa.DW.Utils;
using System.Runtime.InteropServices;
using ValvoZa.DW.Utils.Helpers;
using static ValvoZa.DW.UI.Popups.UpdateDrivers;
using ValvoZa.DW.Scanner;
using static ValvoZa.DW.UI.Pages.SystemScan;
using Newtonsoft.Json;
using static ValvoZa.DW.UI.Pages.Overview;
using static ValvoZa.DW.UI.Popups.RegisterFlow;
using static ValvoZa.DW.UI.Pages.Main;
using System.Windows.Forms;
using static ValvoZa.DW.UI.Pages.AboutPage;
using System.Linq;

namespace ValvoZa.DW.GUI.Forms
{
    [ComVisible(true)]
    public partial class WebForm : Form, IMainView
    {
        /// <summary>
        /// Class GUID placed in the notification filter built by RegisterUsbDeviceNotification, so
        /// only device interfaces of this class produce WM_DEVICECHANGE arrivals here.
        /// </summary>
        private static readonly Guid GuidDevinterfaceUSBDevice =
            new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED");    // USB devices

        /// <summary>
        /// Win32 registration for device-interface broadcasts; the returned handle is kept in
        /// notificationHandle so UnregisterUsbDeviceNotification can release it.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr recipient,
            IntPtr notificationFilter, int flags);

        /// <summary>
        /// Counterpart of RegisterDeviceNotification; it takes the handle that call returned.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool UnregisterDeviceNotification(IntPtr handle);

        /// <summary>
        /// Compared with WParam of a WM_DEVICECHANGE message in WndProc.
        /// </summary>
        public const int DbtDeviceArrival = 0x8000; // System detected a new device        
        /// <summary>
        /// No case in WndProc's switch matches this value, so removal messages go to the default
        /// branch.
        /// </summary>
        public const int DbtDeviceRemoveComplete = 0x8004; // Device is gone      
        public const int WmDeviceChange = 0x0219; // Device change event        
        /// <summary>
        /// Placed in DeviceType of the filter so Windows treats it as a device-interface filter
        /// matched by ClassGuid.
        /// </summary>
        private const int DbtDevtypDeviceInterface = 5; // Class of devices.

        /// <summary>
        /// Assigned once in the constructor; nearly every event receiver and several view methods
        /// go through it.
        /// </summary>
        private IPresenter _presenter;

        /// <summary>
        /// Static, so a second registration overwrites the first handle and only the latest one can
        /// be unregistered.
        /// </summary>
        private static IntPtr notificationHandle;

        public IPresenter Presenter { get { return this._presenter; } }

        /// <summary>
        /// Display names for error groups 1 to 5, read at index groupId - 1 by
        /// UpdateTotalErrorsDetectedDetails.
        /// </summary>
        private string[] errorGroups = new string[] { "System Errors", "DLL and Active X Errors", "Startup Errors", "Malware", "Junk Files" };        

        /// <summary>
        /// Sets up the browser host, starts loading the main page, creates the presenter and wires
        /// the close, key and device hooks; the form ends the constructor hidden.
        /// </summary>
        public WebForm()
        {
            // Initialize...
            this.InitializeComponent();
            // Reading Handle forces the window handle to exist, so the device notification is tied
            // to this form's WndProc from the start.
            RegisterUsbDeviceNotification(this.Handle);
            // Repeats the designer setting so the window has no frame; moving it is left to the
            // BrowserMouse* drag handlers.
            this.FormBorderStyle = FormBorderStyle.None;
            // Reduces flicker while the form is repainted during drag moves.
            this.DoubleBuffered = true;

            // Update javascript
            this.webBrowser1.WebBrowserShortcutsEnabled = false;
            // Browser shortcuts and the context menu are off, so Copy, Paste and Select All work
            // only through CheckShortcutKey.
            this.webBrowser1.IsWebBrowserContextMenuEnabled = false;

            // Script errors in the page are not shown as dialogs; OnJavaScriptError is the route
            // for the page to report them.
            webBrowser1.ScriptErrorsSuppressed = true;
            // Exposes this form to page script (window.external), which needs the ComVisible
            // attribute on the class; every public method here is therefore callable from the
            // HTML.
            webBrowser1.ObjectForScripting = this;

            // Navigate only starts loading; DocumentCompleted arrives later through the message
            // loop, so the handler subscribed and the presenter created below are in place before
            // it runs.
            webBrowser1.Navigate(new Uri(UIPages.MainContainer));
            webBrowser1.DocumentCompleted += this.webBrowser1_DocumentCompleted;

            // The presenter receives this view and from then on pushes updates back through the
            // IMainView members.
            this._presenter = new Presenter(this);

            // PreviewKeyDown from the browser control is the only place Copy, Paste, Select All
            // and Delete are handled.
            webBrowser1.PreviewKeyDown += new PreviewKeyDownEventHandler(CheckShortcutKey);

            // Showing and then hiding leaves the form hidden; it appears later through
            // ShowWindowInFront or IMainView.Visible.
            this.Visible = true;
            this.Visible = false;

            // Every close request passes through this handler, including the one made by Exit.
            this.FormClosing += WebForm_FormClosing;
            // Starts false so a user close is cancelled; only WM_QUERYENDSESSION in WndProc sets
            // it.
            SystemIsShuttingDown = false;
        }

        /// <summary>
        /// Decides whether a close really happens: only during a session end is it allowed,
        /// otherwise it is cancelled and treated as the app's own close button.
        /// </summary>
        void WebForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (SystemIsShuttingDown)
            {
                e.Cancel = false;

                // Stops the scanner before the process exits so it does not keep running after the
                // session ends.
                this._presenter.KillScanner();
                Application.Exit();
            }
            else
            {
                // The window stays open; the presenter decides what closing means, for example a
                // popup shown instead.
                e.Cancel = true;

                // Handled exactly as a CloseApplication click from the page, so both paths share
                // one presenter flow.
                this._presenter.MainPageClicked(ValvoZa.DW.UI.Pages.Main.Buttons.CloseApplication);
            }
        }


        /// <summary>
        /// Fires once per frame as well as for the top document; only the top document's completion
        /// is passed to the presenter.
        /// </summary>
        public void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            WebBrowser browser = (WebBrowser)sender;
            // Skips completions that arrive while the browser as a whole is still loading, such as
            // a frame finishing first.
            if (browser.ReadyState != WebBrowserReadyState.Complete) return;

            //Check if the code was run for the main page of the html document
            if (e.Url.AbsolutePath != browser.Url.AbsolutePath)
                return;

            // Hands the path of the loaded page to the presenter, which can then fill it with data
            // through the view members.
            this._presenter.NavigateCompleted(e.Url.AbsolutePath);
        }



        /// <summary>
        /// Brings the hidden or minimized window up; it can be called from any thread because the
        /// work is queued to the UI thread with BeginInvoke.
        /// </summary>
        public void ShowWindowInFront(bool force = true)
        {
            // With no handle yet, BeginInvoke cannot be used, so the call does nothing.
            if (this.IsHandleCreated)
                this.BeginInvoke(new Action(() =>
                {
                    this.Visible = true;
                    this.Activate();
                    this.Focus();
                    this.Show();
                    this.WindowState = FormWindowState.Normal;
                    // When force is false, only the normal Activate and Focus steps are tried.
                    if (force)
                        WindowFocus.ForceWindowToForeground(this.Handle);
                }));
        }

        #region Overview Page

        #region Update Element
        /// <summary>
        /// Writes the count into the element for that group; groupId 2 targets "resultsErrGroup2".
        /// </summary>
        public void UpdateErrorGroupValue(int groupId, int value)
        {
            this.SetElementValue("resultsErrGroup" + groupId, value.ToString());
        }

        /// <summary>
        /// The selector gets a "#" prefix because setSprite takes a CSS selector rather than a bare
        /// id.
        /// </summary>
        public void UpdateErrorGroupProgress(int groupId, int progress)
        {
            StartSprite("#resultsSprite" + groupId, progress, "down");
        }

        public void UpdateSpeedMeterProgress(int progress)
        {
            StartSprite("#speedMeter", progress, "left");
        }

        public void UpdateTotalErrors(string value)
        {
            this.SetElementValue("buttonsTotalErrors", value);
        }

        /// <summary>
        /// Unlike most view members this returns a value, namely what the page's OverviewPageSync
        /// script returns, or null if the call fails.
        /// </summary>
        public string UpdateProgressColor(string value, string type)
        {
            return this.SetProgressBarColor(value, type);
        }

        public void UpdateProgressSection(string status)
        {
            this.SetElementValue("progressInfo", status);
        }

        public void UpdateLastIssueFound(string issue)
        {
            this.SetElementValue("progressInfoLastIssueFound", issue);
        }

        public void UpdateSystemStatus(string status)
        {
            this.SetElementValue("summaryStatus", status);
        }

        public void UpdateSystemLastScanTime(string time)
        {
            this.SetElementValue("summaryLastScanTime", time);
        }

        public void UpdateThreatsDetected(int value)
        {
            this.SetElementValue("summaryThreats", value.ToString());
        }

        public void UpdateTotalIssuesCorrected(int value)
        {
            this.SetElementValue("summaryCorrected", value.ToString());
        }

        public void UpdateSummaryTotalIssues(int value)
        {
            this.SetElementValue("summaryErrors", value.ToString());
        }
        #endregion Update Element

        #region Buttons Enable
        /// <summary>
        /// The value is script source, so it is quoted inside the C# string; state false yields
        /// 'button start disabled'.
        /// </summary>
        public void EnableStartButton(bool state)
        {
            this.SetElementProperty("buttonsStart", "className", "'button start" + (state ? "" : " disabled") + "'");
        }

        public void EnableStopButton(bool state)
        {
            this.SetElementProperty("buttonsStop", "className", "'button stop" + (state ? "" : " disabled") + "'");
        }

        public void EnablePauseButton(bool state)
        {
            this.SetElementProperty("buttonsPause", "className", "'button pause" + (state ? "" : " disabled") + "'");
        }

        /// <summary>
        /// Works on elements by class name rather than id, through SetElementPropertyByClassName.
        /// </summary>
        public void ShowArticle(bool state)
        {
            this.SetElementPropertyByClassName("home", "display", state ? ("block") : ("hide"));
        }

        public void EnableFixButton(bool state)
        {
            this.SetElementProperty("buttonFix", "className", "'button pause" + (state ? "" : " disabled") + "'");
        }

        /// <summary>
        /// Shows or hides the fix button and the element under it together, and shifts aside_nav
        /// down 43px while they are visible.
        /// </summary>
        public void ShowFixButton(bool show)
        {
            this.SetElementProperty("buttonFix", "style.display", show ? "''" : "'none'");
            this.SetElementProperty("underfillingbutton", "style.display", show ? "''" : "'none'");
            this.SetElementProperty("aside_nav", "style.marginTop", show ? "'43px'" : "'0px'");
        }

        

        public void ShowBottomRegisterButton(bool show)
        {
            this.SetElementProperty("bottom_register_button", "style.display", show ? "''" : "'none'");
        }

        public void ShowStartButton(bool show)
        {
            this.SetElementProperty("buttonsStart", "style.display", show ? "''" : "'none'");
        }

        public void ShowPauseButton(bool show)
        {
            this.SetElementProperty("buttonsPause", "style.display", show ? "''" : "'none'");
        }

        public void ShowResumeButton(bool show)
        {
            this.SetElementProperty("buttonsResume", "style.display", show ? "''" : "'none'");
        }

        public void ShowStopButton(bool show)
        {
            this.SetElementProperty("buttonsStop", "style.display", show ? "''" : "'none'");
        }

        public void ShowBigFixButton(bool state)
        {
            this.SetElementProperty("bigButtonFix", "style.display", state ? "''" : "'none'");
        }

        /// <summary>
        /// Passes the state string straight to the page, where changeScanProgressBarStatus
        /// interprets it.
        /// </summary>
        public void StartStopScanProgressBar(string state)
        {
            this.InvokeScriptMethod("changeScanProgressBarStatus", new object[] { state });
        }

        public void StartStopDownloadProgressBar(int state)
        {
            this.StartStopProgressBar("progressBar2", state);
        }

        public void StartStopFixProgressBar(int state, int pLength)
        {
            this.StartStopProgressBarReparing("progressBar3", state, pLength);
        }

        /// <summary>
        /// Shared by the download bar; the repair bar uses the variant below, which also sends a
        /// length.
        /// </summary>
        private void StartStopProgressBar(string id, int state)
        {
            this.InvokeScriptMethod("StartStopProgressBar", new object[] { id , state });
        }

        private void StartStopProgressBarReparing(string id, int state, int pLength)
        {
            this.InvokeScriptMethod("StartStopProgressBarReparing", new object[] { id, state, pLength });
        }
        #endregion Buttons Enable

        #endregion Overview Page

        #region MVP_IMainView implementation

        #region Functions
        /// <summary>
        /// Close raises FormClosing, so unless SystemIsShuttingDown is set the close is cancelled
        /// and sent to the presenter as a CloseApplication click.
        /// </summary>
        public void Exit()
        {
            this.Close();
        }

        public void Minimize()
        {
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
        }

        /// <summary>
        /// Replaces the whole hosted page; DocumentCompleted then reports it to the presenter
        /// again.
        /// </summary>
        public void LoadHtmlPage(String path)
        {
            this.webBrowser1.Navigate(path);
        }

        /// <summary>
        /// Controls the dimming layer behind popups; ShowPopup decides which popups use it.
        /// </summary>
        private void ShowPopupShadow(bool show)
        {
            this.SetElementProperty("popupShadow", "style.display", show ? "''" : "'none'");
        }

        public void ShowPopupWait(bool show)
        {
            this.ShowPopup("popupWait", show);
        }

        public void ShowPopupSubmitKey(bool show)
        {
            this.ShowPopup("popupRegister", show);
        }

        public void ShowPopupRegisterNow(bool show)
        {
            this.ShowPopup("popupRegister0", show);
        }

        public void ShowPopupContinueRegistration(bool show)
        {
            this.ShowPopup("popupRegister1", show);
        }

        public void ShowPopupErrorDetails(bool show)
        {
            this.ShowPopup("popupErrorDetails", show);
        }

        public void ClearErrorDetailsTable()
        {
            this.InvokeScriptMethod("clearErrorDetailsTable", null);
        }

        public void SetErrorDetailsBody(string value)
        {
            this.InvokeScriptMethod("detailsTableAddBody", new object[] { value });
        }

        /// <summary>
        /// The location is wrapped at 50 characters by WordWrap before it reaches the table; the id
        /// goes as a string.
        /// </summary>
        public void AddErrorToDetailsTable(bool isChecked, string value, string location, int id)
        {
            this.InvokeScriptMethod("detailsTableAddRow", new object[]
                {
                    isChecked, 
                    value, 
                    WordWrap(location, 50), 
                    id.ToString()
                });
        }

        public void UpdateTotalErrorsSelectedDetails(int total)
        {
            // Inserted as HTML, so a total of 3 shows "3 Items selected for repair".
            this.SetElementValue("totalErrorSelectedDetails", total.ToString() + " Items selected for repair");
        }

        /// <summary>
        /// Valid groups are 1 to 5; group 3 gives "Startup Errors&amp;nbsp;&lt;span&gt;7  issues
        /// detected. View full details below&lt;/span&gt;" for total 7.
        /// </summary>
        public void UpdateTotalErrorsDetectedDetails(int total, int errorGroup)
        {
            // Out-of-range groups throw instead of indexing past errorGroups.
            if (errorGroup < 1 || errorGroup > 5)
            {
                throw new Exception("Unknown Error Group was passed to 'UpdateTotalErrorsDetectedDetails' method!");
            }

            this.SetElementValue("totalErrorsDetectedDetails", errorGroups[errorGroup - 1] + 
                "&nbsp;<span>" + total.ToString() + "  issues detected. View full details below</span>");
        }

        public void AddSectionToDetailsTable(string name, string description)
        {
            this.InvokeScriptMethod("detailsTableAddSection", new object[] { name, description });
        }

        public void CheckErrorInDetailsTable(int id, bool check)
        {
            // The value is script source: true checks the box and '' is falsy, which clears it.
            this.SetElementProperty("errorCheckBox" + id, "checked", check ? "true" : "''"); 
        }

        public void CheckAllErrorsInDetailsTable()
        {
            this.InvokeScriptMethod("checkAllErrorsInDetailsTable", null);
        }

        public void CheckThreatInDetailsTable(int id, bool check)
        {
            this.SetElementProperty("threatDetailsCheckBox" + id, "checked", check ? "true" : "''"); 
        }

        public void UpdateSystemInformation(string OS, string OSArchitecture, string RAM, string CPU)
        {
            // Built as HTML with a heading and line breaks, since SetElementValue sets inner HTML.
            this.SetElementValue("systemInfo", "<h3>System Information</h3>" 
                + OS + "<br />" + OSArchitecture + "<br />" + RAM + "<br />" + CPU);
        }

        /// <summary>
        /// The same total goes to three elements, each padded with non-breaking spaces.
        /// </summary>
        public void UpdateTotalErrorsOnRegisterNow(int total)
        {
            this.SetElementValue("registerNowTotalErrors1", "&nbsp;" + total.ToString() + "&nbsp;");
            this.SetElementValue("registerNowTotalErrors2", "&nbsp;" + total.ToString() + "&nbsp;");
            this.SetElementValue("registerNowTotalErrors3", "&nbsp;" + total.ToString() + "&nbsp;");
        }

        /// <summary>
        /// ToScriptString turns the key into a quoted, escaped script literal, so quotes in the key
        /// cannot break the script expression.
        /// </summary>
        public void PasteLicenseKeyFromClipboard(string key)
        {
            this.SetElementProperty("licenseKeyRegister", "value", ToScriptString(key));
        }

        public void UpdateLicenseKeyInRegister(string key)
        {
            this.SetElementProperty("licenseKeyRegister", "value", ToScriptString(key));
        }

        public void UpdateLicenseKeyInAbout(string key)
        {
            this.SetElementProperty("licenseKeyAbout", "value", ToScriptString(key));
        }
        
        /// <summary>
        /// urlParams may be null and is passed to navigateToTab as it is.
        /// </summary>
        public void NavigateToTab(string tabName, string urlParams = null)
        {
            this.InvokeScriptMethod("navigateToTab", new object[] { tabName, urlParams });
        }
        #endregion Function

        #region Components

        /// <summary>
        /// Write-only view properties in this region map one value to one element or popup; reading
        /// them is not possible.
        /// </summary>
        public bool ThreatDetailsShow
        {
            set
            {
                this.ShowPopup("popupThreatDetails", value);
            }
        }

        public uint ThreatDetailsTotalTitle
        {
            set
            {
                this.SetElementValue("threatDetailsTotalTitle", value.ToString());
            }
        }

        public uint ThreatDetailsTotalSubtitle
        {
            set
            {
                this.SetElementValue("threatDetailsTotalSubtitle", value.ToString());
            }
        }

        /// <summary>
        /// Formatted with DateTime.ToString, so the text follows the current culture's default
        /// format.
        /// </summary>
        public DateTime ThreatDetailsStartTime
        {
            set
            {
                this.SetElementValue("threatDetailsTime", value.ToString());
            }
        }

        /// <summary>
        /// TimeSpan.ToString gives the constant format, for example "00:05:30".
        /// </summary>
        public TimeSpan ThreatDetailsDuration
        {
            set
            {
                this.SetElementValue("threatDetailsDuration", value.ToString());
            }
        }

        public string ThreatDetailsRunType
        {
            set
            {
                this.SetElementValue("threatDetailsRunType", value.ToString());
            }
        }

        public string ThreatDetailsScanType
        {
            set
            {
                this.SetElementValue("threatDetailsScanType", value.ToString());
            }
        }

        public string ThreatDetailsDefVersion
        {
            set
            {
                this.SetElementValue("threatDetailsDefVersion", value.ToString());
            }
        }

        public uint ThreatDetailsProcess
        {
            set
            {
                this.SetElementValue("threatDetailsProc", value.ToString());
            }
        }

        public uint ThreatDetailsFiles
        {
            set
            {
                this.SetElementValue("threatDetailsFiles", value.ToString());
            }
        }

        public uint ThreatDetailsRegistry
        {
            set
            {
                this.SetElementValue("threatDetailsRegs", value.ToString());
            }
        }

        public uint ThreatDetailsCookies
        {
            set
            {
                this.SetElementValue("threatDetailsCookies", value.ToString());
            }
        }

        public uint ThreatDetailsProcessTraces
        {
            set
            {
                this.SetElementValue("threatDetailsProcTraces", value.ToString());
            }
        }

        public uint ThreatDetailsFilesTraces
        {
            set
            {
                this.SetElementValue("threatDetailsFilesTraces", value.ToString());
            }
        }

        public uint ThreatDetailsRegistryTraces
        {
            set
            {
                this.SetElementValue("threatDetailsRegsTraces", value.ToString());
            }
        }

        public uint ThreatDetailsCookiesTraces
        {
            set
            {
                this.SetElementValue("threatDetailsCookiesTraces", value.ToString());
            }
        }

        /// <summary>
        /// Row data goes to the page script in this order, which must match the parameter order of
        /// threatDetailsTableAddRow.
        /// </summary>
        public void ThreatDetailsAddThreat(bool isChecked, string recommendedAction, string riskName, int id,
            string riskCategory, int riskTraces, string riskLevelDescription, int riskLevel)
        {
            this.InvokeScriptMethod("threatDetailsTableAddRow", new object[] 
            { 
                isChecked,
                recommendedAction,
                riskName,
                id,
                riskCategory,
                riskTraces,
                riskLevelDescription,
                riskLevel
            });
        }

        public void ThreatDetailsClearTable()
        {
            this.InvokeScriptMethod("clearThreatDetailsTable", null);
        }
        #endregion Components

        #region Settings

        /// <summary>
        /// Raised by ElementClicked with the suffix of a settings_General_ id; with no subscriber
        /// the click is ignored.
        /// </summary>
        public event Action<string> OnSettingsClick;

        /// <summary>
        /// name is the same suffix ElementClicked strips; "AutoStart" targets
        /// "settings_General_AutoStart". 'true' is a truthy string literal, '' clears the box.
        /// </summary>
        public void SetSettingsCheckBox(string name, bool value)
        {
            this.SetElementProperty("settings_General_" + name, "checked", value ? "'true'" : "''" );
        }

        #endregion Settings

        #region Popups

        #region OnClose Popups

        public bool ShowCompleteScanPopup
        {
            set
            {
                this.ShowPopup("popupOnClose_CompleteScan", value);
            }
        }

        public bool ShowFixErrorsPopup
        {
            set
            {
                this.ShowPopup("popupOnClose_FixErrors", value);
            }
        }

        public bool ShowZeroErrorPopup
        {
            set
            {
                this.ShowPopup("popupOnClose_ZeroError", value);
            }
        }

        /// <summary>
        /// ShowPopup calls this first, so showing one popup hides any other.
        /// </summary>
        public void HideAllPopups()
        {
            this.InvokeScriptMethod("HideAllPopups", null);
        }

        /// <summary>
        /// Besides writing the count, picks the health text and colour: 0 shows "Excellent" in
        /// green, any other value, negative ones included, shows "Poor" in red.
        /// </summary>
        public int TotalErrorsInFixErrorsPopup
        {
            set
            {
                this.SetElementValue("popupOnClose_TotalErrors", value.ToString());

                if (value == 0)
                {
                    this.SetElementValue("popupOnClose_systemHealth", "Excellent");
                    this.SetElementProperty("popupOnClose_TotalErrors", "style.color", "'#008000 !important'");
                    this.SetElementProperty("popupOnClose_systemHealth", "style.color", "'#008000 !important'");
                }
                else
                {
                    this.SetElementValue("popupOnClose_systemHealth", "Poor");
                    this.SetElementProperty("popupOnClose_TotalErrors", "style.color", "'#c62828 !important'");
                    this.SetElementProperty("popupOnClose_systemHealth", "style.color", "'#c62828 !important'");
                }
            }
        }

        /// <summary>
        /// Uses the sprite animation with downward direction, like the error-group gauges.
        /// </summary>
        public int ProgressInFixErrorsPopup
        {
            set
            {
                this.StartSprite("#popupOnClose_FixErrorsSprite", value, "down");
            }
        }

        #endregion OnClose Popups

        #region Complete Scan Popup

        public event Action OnCompleteScanClicked;

        public event Action OnQuitClicked;

        #endregion Complete Scan Popup

        #region Updates Popup

        /// <summary>
        /// Each of these popup properties goes through ShowPopup, which hides all other popups
        /// before changing this one.
        /// </summary>
        public bool ShowUpdateWaitPopup
        {
            set
            {
                this.ShowPopup("popupUpdates_Wait", value);
            }
        }

        public bool ShowUpdatesAvailablePopup
        {
            set
            {
                this.ShowPopup("popupUpdates_Available", value);
            }
        }
        
        public bool ShowUpdatesUptodatePopup
        {
            set
            {
                this.ShowPopup("popupUpdates_Uptodate", value);
            }
        }

        public bool ShowUpdateDownloadingPopup
        {
            set
            {
                this.ShowPopup("popupUpdates_Downloading", value);
            }
        }

        public bool ShowUpdateDownloadCompletedPopup
        {
            set
            {
                this.ShowPopup("popupUpdates_DownloadCompleted", value);
            }
        }

        //-------------Events--------------//

        public event Action CheckForUpdatesClick;

        public event Action DownloadUpdatesClick;

        public event Action InstallUpdatesClick;

        public event Action UpdatePageClick;

        //--------------------------------//

        #endregion Updates Popup

        #region RegisterFlow Popup

        public bool ShowPopupRegister
        {
            set
            {
                this.ShowPopup("popupRegister", value);
            }
        }

        public string SetPopupRegisterLicense
        {
            set
            {
                // Same quoting as the license key setters above, aimed at the register popup's own
                // field.
                this.SetElementProperty("licenseKeyRegister1", "value", ToScriptString(value));
            }
        }

        /// <summary>
        /// Raised from PasteLicenseKeyClicked when the page asks to paste a key.
        /// </summary>
        public event Action PopupRegisterPasteLicense;

        public bool ShowPopupRegisterUpgradeToAV
        {
            set
            {
                this.ShowPopup("popupRegister_upgradeToAV", value);
            }
        }

        public string SetPopupRegisterUpgradeToAVLicense
        {
            set
            {
                this.SetElementProperty("licenseKeyRegister2", "value", ToScriptString(value));
            }
        }

        public event Action PopupRegisterUpgradeToAVPasteLicense;

        /// <summary>
        /// The bool is passed to the page as a script argument, not as quoted text.
        /// </summary>
        public bool HilightRegisterAntivirusErrorGroup
        {
            set
            {
                this.InvokeScriptMethod("HilightRegisterAntivirusErrorGroup", new object[] { value });
            }
        }

        public void ClearFixDetailsTable()
        {
            this.InvokeScriptMethod("clearFixDetailsTable", null);
        }

        /// <summary>
        /// Mirrors AddErrorToDetailsTable for the fix results table, with the same 50-character
        /// wrap of the location.
        /// </summary>
        public void AddFixToDetailsTable(bool isFixed, string value, string location, int id)
        {
            this.InvokeScriptMethod("fixDetailsTableAddRow", new object[]
                {
                    isFixed, 
                    value, 
                    WordWrap(location, 50), 
                    id.ToString()
                });
        }

        public bool ShowFixingProgress
        {
            set
            {
                this.ShowPopup("fixErrorsWaiting", value);
            }
        }

        public bool ShowPopupFixDetails
        {
            set
            {
                this.ShowPopup("popupFixDetails", value);
            }
        }

        /// <summary>
        /// Shows or hides the resultsSprite gauge of one section; section 1 targets
        /// "resultsSprite1".
        /// </summary>
        public void ShowDamageLevel(int section, bool show)
        {
            this.SetElementProperty("resultsSprite" + section, "style.display", show ? "''" : "'none'");
        }

        public string UpdatePopupFixTitle
        {
            set
            {
                this.SetElementValue("totalFixedProblemsDetails", value);
            }
        }

        public void AddSectionToFixDetailsTable(string name, string description)
        {
            this.InvokeScriptMethod("fixDetailsTableAddSection", new object[] { name, description });
        }

        /// <summary>
        /// Called from page script; whatever the presenter returns goes back to the script as the
        /// call's result.
        /// </summary>
        public string SettingsSync(string syncType, string objectName, string objectJson)
        {
            return this._presenter.SettingsPageSync(syncType, objectName, objectJson);
        }

        public bool ShowZeroErrorsScreen
        {
            set
            {
                this.ShowPopup("zeroErrorsScreen", value);
            }
        }

        public string UpdateZeroErrorsScreenScanTime
        {
            set
            {
                this.SetElementValue("zeroErrorsScreenTime", value);
            }
        }

        public bool ShowFixComplete
        {
            set
            {
                this.ShowPopup("fixErrorsComplete", value);
            }
        }

        public int FixingProgressTotalErrors
        {
            set
            {
                // The count is followed by a non-breaking space entity inside the inner HTML.
                this.SetElementValue("fixErrorsWaitingTotalErrors", value.ToString() + "&nbsp");
            }
        }

        /// <summary>
        /// Maps state 0 (current), 1 (done) and 2 (skipped) to status classes on the group row; any
        /// other state leaves the row unchanged.
        /// </summary>
        public void FixingProgressGroupStatus(int id, int state)
        {
            if (state == 0) // Current
            {
                this.SetElementProperty("fixErrorsWaitingGroup" + id.ToString(), "className", "'level status_img_1'");
            }
            else if (state == 1) // Done
            {
                this.SetElementProperty("fixErrorsWaitingGroup" + id.ToString(), "className", "'level status_img'");
            }
            else if (state == 2) // Skiped
            {
                this.SetElementProperty("fixErrorsWaitingGroup" + id.ToString(), "className", "'level status_skipped'");
            }
        }

        /// <summary>
        /// Called from page script to find out whether the presenter's license is active.
        /// </summary>
        public bool islicenceStatusValid()
        {
            // Only Valid counts as valid; every other status returns false.
            Licensing.LicenseStatus licenseStatus = this._presenter.getLicense().Status;

            if (licenseStatus != Licensing.LicenseStatus.Valid)
            {
                return false;
            }

            return true;
        }
        #endregion RegisterFlow Popup

        #region AfterWaitFixAll Popup

        /// <summary>
        /// Show or hide the Popup_AfterWaitFixAll
        /// </summary>
        public bool ShowAfterWaitFixAllPopup
        {
            set
            {
                this.ShowPopup("popupAfterWait", value);
            }
        }

        /// <summary>
        /// Written into the title as text; 12 becomes "12 ERRORS FOUND!".
        /// </summary>
        public int AfterWaitFixAllPopup_TotalErrorsInTitle
        {
            set
            {
                this.SetElementValue("popupAfterWait_TotalErrorCount1", value.ToString() + " ERRORS FOUND!");
            }
        }

        public int AfterWaitFixAllPopup_TotalErrorsInContent
        {
            set
            {
                this.SetElementValue("popupAfterWait_TotalErrorCount2", value.ToString());
            }
        }

        public string AfterWaitFixAllPopup_SystemHealth
        {
            set
            {
                this.SetElementValue("popupAfterWait_SystemHealth", value.ToString());
            }
        }

        /// <summary>
        /// The damage gauge in this popup is a sprite, so its value is a progress level rather than
        /// text.
        /// </summary>
        public int AfterWaitFixAllPopup_DamageLevel
        {
            set
            {
                this.StartSprite("#popupAfterWait_DamageLevel", value, "down");
            }
        }

        public event Action PopupAfterWaitFixAll;
        #endregion AfterWaitFixAll Popup

        /// <summary>
        /// Runs a jQuery snippet through the page's eval, showing or hiding every element with the
        /// liveHelp class at once.
        /// </summary>
        public bool ShowLiveHelpNumber
        {
            set
            {
                if(value == true)
                {
                    this.InvokeScriptMethod("eval",new object[]{"$('.liveHelp').show();"});
                }
                else
                {
                    this.InvokeScriptMethod("eval",new object[]{"$('.liveHelp').hide();"});
                }
            }
        }

        #endregion Popups

        #region RegisterNow Navigation

        /// <summary>
        /// Besides the two buttons, switches aside_nav between the aside_nav and aside_nav_4rows
        /// classes so the side menu layout follows the extra entry.
        /// </summary>
        public bool ShowRegisterNowNavigation
        {
            set
            {
                this.SetElementProperty("register_now_nav", "style.display", value ? "''" : "'none'");
                this.SetElementProperty("bottom_register_buttontohide", "style.display", value ? "''" : "'none'");
                this.SetElementProperty("aside_nav", "className", value ? "'aside_nav'" : "'aside_nav_4rows'");
            }
        }

        public void SetDownloadProgressBar(int progress)
        {
            this.InvokeScriptMethod("SetDownloadProgressBar", new object[] { progress });
        }

        #endregion RegisterNow Navigation

        #region About Page

        public Version UpdateProductVersionInAbout
        {
            set
            {
                this.SetElementValue("aboutPage_ProductVersion", value.ToString());
            }
        }

        public string UpdateLicenseVersionInAbout
        {
            set
            {
                this.SetElementValue("aboutLicenseVersion", value.ToString());
            }
        }

        public string UpdateSubscriptionTypeInAbout
        {
            set
            {
                this.SetElementValue("aboutSubscription", value.ToString());
            }
        }

        public bool ShowGetLicenseButton
        {
            set
            {
                this.SetElementProperty("aboutGetLicenseButton", "style.display", value ? "''" : "'none'");
            }
        }

        #endregion About Page

        #region Form Property
        /// <summary>
        /// Set only in WndProc on WM_QUERYENDSESSION; FormClosing reads it to let the close go
        /// through.
        /// </summary>
        public bool SystemIsShuttingDown { get; set; }

        /// <summary>
        /// Explicit interface member so the presenter's Visible reads and writes the form's own
        /// Visible.
        /// </summary>
        bool IMainView.Visible
        {
            get { return base.Visible; }
            set { base.Visible = value; }
        }
        #endregion Form Property

        #region Web Handlers
        /// <summary>
        /// Both handlers only relay to page script, which locates the object by domain and calls
        /// the method with the JSON text.
        /// </summary>
        public void InvokeObjectMethodOnIFrameDomain(string domain, string objectName, string method, string json)
        {
            this.InvokeScriptMethod("callObjectMethodInIframeDomain", new object[] { domain, objectName, method, json });
        }

        public void InvokeObjectMethodOnDomain(string domain, string objectName, string method, string json)
        {
            this.InvokeScriptMethod("callObjectMethodOnDomain", new object[] { domain, objectName, method, json });
        }

        #endregion Web Handlers

        #endregion MVP_IMainView implementation


        /// <summary>
        /// Raised from WndProc on a device arrival with the device path read from the broadcast
        /// structure.
        /// </summary>
        public event Action<string> DeviceDetectedEvent;
        private Action ScheduledSCanEvent;
       
        #region BrowserMouseMove events
        /// <summary>
        /// Drag state shared by the four mouse handlers below: set on left-button down, cleared on
        /// up or when the pointer leaves.
        /// </summary>
        bool _dragMouse = false;
        int _mouseX = 0;
        int _mouseY = 0;
        /// <summary>
        /// Page script reports mouse-down in client coordinates; only button 1 starts a drag, and
        /// the press point becomes the anchor.
        /// </summary>
        public void BrowserMouseDown(int X, int Y, int button)
        {
            if (button == 1)
            {
                _dragMouse = true;
                _mouseX = X;
                _mouseY = Y;
            }
        }

        public void BrowserMouseUp(int X, int Y)
        {
            _dragMouse = false;
        }

        public void BrowserMouseOut(int X, int Y)
        {
            _dragMouse = false;
        }

        /// <summary>
        /// Moves the window by how far the pointer drifted from the anchor; with anchor (100,20)
        /// and move at (110,25) the form shifts 10 right and 5 down. The anchor is not updated,
        /// because after the move the pointer sits at the same client point again.
        /// </summary>
        public void BrowserMouseMove(int X, int Y)
        {
            if (_dragMouse)
            {
                this.Location = new System.Drawing.Point(
                    this.Location.X + X - this._mouseX,
                    this.Location.Y + Y - this._mouseY
                    );
            }
        }

        #endregion BrowserMouseMove events

        #region Event receivers
        /// <summary>
        /// Dispatches page clicks by element id; a null id, or an id matching no branch, is
        /// ignored.
        /// </summary>
        public void ElementClicked(string text, string id, string className, string parentClassName)
        {
            if (id != null)
            {

                // Update Page Section
                if (id == "nav_update")
                {
                    // Events are checked for null so a click with no subscriber does nothing
                    // instead of throwing.
                    if (this.CheckForUpdatesClick != null)
                    {
                        this.CheckForUpdatesClick();
                    }
                }
                else if (id == "register_now_nav")
                {
                    this._presenter.RegisterNowButtonClicked();
                }

                // Settings Page Section
                else if (id.Contains("settings_General_"))
                {
                    // Contains rather than StartsWith is used, and Replace drops every copy of the
                    // prefix, so "settings_General_AutoStart" sends "AutoStart".
                    if (this.OnSettingsClick != null)
                        this.OnSettingsClick(id.Replace("settings_General_", ""));
                }

                else if (id == "cancelUpdate")
                {
                    if (this.UpdatePageClick != null)
                        this.UpdatePageClick();
                }
                else if (id == "bottom_register_button")
                {
                    this._presenter.RegisterNowButtonClicked();
                }
                else if(id == "scanAreasStartScan")
                {
                    this._presenter.StartButtonClicked();
                }
            }
        }

        /// <summary>
        /// The methods in this region are called by page script through ObjectForScripting and
        /// forward arguments to the presenter unchanged.
        /// </summary>
        public void SubmitActivationKey(string key)
        {
            this._presenter.SubmitActivationKeyClicked(key);
        }


        public void SendQuestionForm(string userName, string userEmail, string messageText, string driverName,bool isSpecificMessage)
        {
            this._presenter.SendQuestionForm(userName, userEmail, messageText, driverName, isSpecificMessage);
        }

        public void MainPageNavigateRequest(ValvoZa.DW.UI.Pages.Main.Pages page)
        {
            this._presenter.MainPageNavigateRequest(page);
        }

        public void MainPageClicked(ValvoZa.DW.UI.Pages.Main.Buttons button)
        {
            this._presenter.MainPageClicked(button);
        }

        public void UpdatePageClicked(ValvoZa.DW.UI.Pages.Update.Buttons button)
        {
            this._presenter.UpdatePageClicked(button);
        }

        public void OverviewPageClicked(ValvoZa.DW.UI.Pages.Overview.Buttons button)
        {
            this._presenter.OverviewPageClicked(button);
        }

        public void RegisterFlowPopupClicked(ValvoZa.DW.UI.Popups.RegisterFlow.Buttons button)
        {
            this._presenter.RegisterFlowPopupClicked(button);
        }
        
        public void SystemScanPageClicked(ValvoZa.DW.UI.Pages.SystemScan.Buttons button)
        {
            this._presenter.SystemScanPageClicked(button);
        }

        public void DriverSelectedClicked(string deviceName, string category)
        {
            this._presenter.DriverSelectedClicked(deviceName, category);
        }

        public void AboutPageClicked(ValvoZa.DW.UI.Pages.AboutPage.Buttons button)
        {
            this._presenter.AboutPageClicked(button);
        }

        public void UpdateDriverClicked(string name, string category)
        {
            this._presenter.UpdateDriverClicked(name, category);
        }

        public void IgnoreDriverClicked(string name, string category)
        {
            this._presenter.IgnoreDriverClicked(name, category);
        }

        public void DriverFeedback(string name, string category, DriverFeedbackType feedbackType, string comment)
        {
            this._presenter.DriverFeedback(name, category, feedbackType, comment);
        }

        public void UpdateDriverPopupClicked(ValvoZa.DW.UI.Popups.UpdateDrivers.Buttons button)
        {
            // Forwards to the presenter's UpdateDriverClicked overload that takes a popup button,
            // not the name and category one.
            this._presenter.UpdateDriverClicked(button);
        }

        public void ActivationLightboxClicked()
        {
            this._presenter.ActivationLightboxClicked(); 
        }

        public void PasteLicenseKeyClicked()
        {
            if (this.PopupRegisterPasteLicense != null)
                this.PopupRegisterPasteLicense();
        }

        public void ShowMessageBox(string message,string title)
        {
            this._presenter.ShowMessageBox(message,title);
        }

        public event Action<string> ShowBalloonTip;



        /// <summary>
        /// With ScriptErrorsSuppressed set, this call from the page is how script errors reach the
        /// presenter.
        /// </summary>
        public void OnJavaScriptError(string error)
        {
            this._presenter.NotifyJSError(error);
        }
        #endregion Event receivers

        #region Helpers
        private delegate void EmptyDelegate();

        /// <summary>
        /// Every script call into the page goes through here; it runs on the UI thread, and any
        /// failure is logged and swallowed, so callers never see an exception.
        /// </summary>
        private void InvokeScriptMethod(String name, Object[] args)
        {
            EmptyDelegate responseAction = delegate() { this.webBrowser1.Document.InvokeScript(name, args); };
            
            try
            {
                // The browser document must be used on the UI thread, so calls from worker threads
                // are marshalled with Invoke, which blocks until the script returns.
                if (this.InvokeRequired)
                {
                    this.Invoke(responseAction);
                }
                else responseAction();
            }
            catch (Exception e)
            {
                Logger.Report_Error(e, "WebForm \nInvokeScriptMethod");
            }
        }

        /// <summary>
        /// Unlike InvokeScriptMethod it does not marshal to the UI thread. A script result of null
        /// makes ToString throw, which is caught, so the caller gets null.
        /// </summary>
        private string InvokeScriptMethodWithReturnValue(String name, Object[] args)
        {
            try
            {
                return this.webBrowser1.Document.InvokeScript(name, args).ToString();

            }
            catch (Exception e)
            {
                Logger.Report_Error(e, "WebForm \nInvokeScriptMethod");
            }
            return null;

        }

        #region jsFunctions

        public void EnableZeroError()
        {
        }

        public void OnCompleteLoading(string path)
        {
            this._presenter.NavigateCompleted(path);
        }

        /// <summary>
        /// selectedTab is not consulted; the answer comes from the presenter alone.
        /// </summary>
        public bool checkIsScannerOrFixedStatus(string selectedTab)
        {
            return _presenter.IsAllowedNavigationToPage();          
        }

        

        public void AddDisableclassTotable(bool[] disabledRows)
        {
            // disabledRows must have at least four elements; only the first four are sent, and a
            // shorter array throws.
            this.InvokeScriptMethod("addDisableclassToDisableArea", new object[] { 
                disabledRows[0],
                disabledRows[1],
                disabledRows[2],
                disabledRows[3]
            });
        }
        #endregion jsFunctions

        #region Js Helper
        /// <summary>
        /// progress is sent twice, as two separate arguments to setSprite, followed by the
        /// direction text such as "down" or "left".
        /// </summary>
        private void StartSprite(string spriteId, int progress, string direction)
        {
            this.InvokeScriptMethod("setSprite", new object[]
            {
                spriteId,
                progress,
                progress,
                direction
            });
        }

        private void SetElementValue(string id, string value)
        {
            // value is inserted as inner HTML, which is why callers pass markup such as "&nbsp;"
            // and spans.
            this.InvokeScriptMethod("SetElementInnerHtml", new object[] { id, value });
        }

        /// <summary>
        /// value is evaluated as script source, which is why callers pass quoted literals such as
        /// "'none'" or "''" and run free text through ToScriptString.
        /// </summary>
        private void SetElementProperty(string id, string property, string value)
        {
            this.InvokeScriptMethod("SetElementProperty", new object[] { id, property, value });
        }

        /// <summary>
        /// Produces a single-quoted, escaped script literal: ab'c becomes 'ab\'c', so it can be
        /// used as a value for SetElementProperty.
        /// </summary>
        private static string ToScriptString(string value)
        {
            return JsonConvert.ToString(value, '\'');
        }

        private void SetElementPropertyByClassName(string id, string property, string value)
        {
            this.InvokeScriptMethod("SetElementPropertyByClassName", new object[] { id, property, value });
        }

        private string SetProgressBarColor(string id, string type)
        {
            return this.InvokeScriptMethodWithReturnValue("OverviewPageSync", new object[] { id, type });
        }

        /// <summary>
        /// Always hides every popup first, so at most one is visible afterwards; this happens even
        /// when the call only hides id.
        /// </summary>
        private void ShowPopup(string id, bool visible)
        {
            this.HideAllPopups();

            // The details tables and fix screens listed here are shown without the dimming shadow;
            // every other popup toggles the shadow with itself.
            if (id != "popupErrorDetails"
            && id != "popupThreatDetails"
            && id != "popupFixDetails"
            && id != "zeroErrorsScreen"
            && id != "fixErrorsComplete"
            && id != "fixErrorsWaiting")
            {
                this.ShowPopupShadow(visible);
            }

            // Display '' restores the stylesheet's display value; 'none' hides the element.
            this.SetElementProperty(id, "style.display", visible ? "''" : "'none'");
        }
        #endregion Js Helper

        /// <summary>
        /// Splits text at CRLF, then breaks each line into pieces of at most width characters at
        /// whitespace; every piece, the last too, ends with CRLF. "abc def ghi" at width 5 gives
        /// "abc\r\ndef\r\nghi\r\n".
        /// </summary>
        public static String WordWrap(String text, int width)
        {
            int pos, next;
            StringBuilder sb = new StringBuilder();
            String newLine = "\r\n";
            // Width below 1 returns the text unchanged; an empty string yields an empty result
            // because the loop never runs.
            if (width < 1) return text;
            for (pos = 0; pos < text.Length; pos = next)
            {
                int eol = text.IndexOf(newLine, pos);
                // With no further CRLF, the rest of the text is the last line and the loop ends
                // after it.
                if (eol == -1) next = eol = text.Length;
                else next = eol + newLine.Length;
                // An empty line, such as two CRLFs in a row, outputs just a line break.
                if (eol > pos)
                {
                    do
                    {
                        int len = eol - pos;
                        // Only lines longer than width are cut; BreakLine picks the cut point, or
                        // width itself for a word with no space.
                        if (len > width) len = BreakLine(text, pos, width);
                        sb.Append(text, pos, len);
                        sb.Append(newLine);
                        // Whitespace after a cut is skipped so the next piece does not start with
                        // a blank; "abcdefgh" at width 3 gives abc, def and gh.
                        pos += len;
                        while (pos < eol && char.IsWhiteSpace(text[pos])) pos++;
                    } while (eol > pos);
                }
                else sb.Append(newLine);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns how many characters of text from pos to keep on a line of at most max. It finds
        /// the last whitespace within the first max characters and trims whitespace before it; for
        /// "abc def" with max 5 it returns 3.
        /// </summary>
        static int BreakLine(string text, int pos, int max)
        {
            
            // Callers only use this when more than max characters remain on the line, so text[pos
            // + max - 1] is in range.
            int i = max - 1;
            while (i >= 0 && !char.IsWhiteSpace(text[pos + i]))
                i--;
            // No whitespace in range: the word is cut hard at max.
            if (i < 0)
                return max;
            while (i >= 0 && char.IsWhiteSpace(text[pos + i]))
                i--;
            return i + 1;
        }

        //Overrided method to receive messages from another windows apps or from HW device notification
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            //Message coming from another instance of the Host
            if (m.Msg == AppMutex.SingleInstance.WM_SHOWFIRSTINSTANCE)
            {
                // Another instance of the app sent this message; the existing window is brought to
                // the front instead.
                this.ShowWindowInFront();
            }
            else if (m.Msg == AppMutex.SingleInstance.WM_SCHEDULEDSCAN)
            {
                // The two scan messages differ only in the flag passed to StartScanOnLaunch: false
                // here, true for WM_DAILYSECRETSCAN.
                _presenter.StartScanOnLaunch(false);
            }
            else if (m.Msg == AppMutex.SingleInstance.WM_DAILYSECRETSCAN)
            {
                _presenter.StartScanOnLaunch(true);
            }
            
            //receive message when the system is shutting down
            const int WmQueryEndSession = 0x11;

            // Windows sends this before ending the session; setting the flag lets the FormClosing
            // that follows actually close the app.
            if(m.Msg == WmQueryEndSession)
            {
                SystemIsShuttingDown = true;
            }

            // Only arrivals with a structure pointer are handled; every other WParam falls to the
            // default branch.
            if (m.Msg == WmDeviceChange)
            {
                // The WParam value identifies what is occurring.
                switch ((int)m.WParam)
                {
                    //A new device has been added
                    case DbtDeviceArrival:
                        if (m.LParam != IntPtr.Zero)
                        {
                            // The LParam contains a pointer to a structure that contains information about the device.
                            var devBroadcastHeader = (DEV_BROADCAST_DEVICEINTERFACE)Marshal.PtrToStructure(m.LParam,
                               typeof(DEV_BROADCAST_DEVICEINTERFACE));


                            if(DeviceDetectedEvent != null)
                            {
                                // The device's Name is the only value passed on to subscribers.
                                DeviceDetectedEvent(GetDeviceUniqueId(devBroadcastHeader));
                            }
                        }
                        break;

                    default:
                        break;
                }
            }
            // Every message, handled or not, still reaches the base form so normal window
            // behaviour continues.
            base.WndProc(ref m);
        }

        /// <summary>
        /// Performs clipboard and selection commands on the page document, since the browser's own
        /// shortcuts are turned off.
        /// </summary>
        private void CheckShortcutKey(object sender, PreviewKeyDownEventArgs e)
        {
            //Copy, Paste, Select all from the transparent keyboard and
            //in the Register form.
            
            if (e.Modifiers == Keys.Control)
            {
                // Modifiers must be exactly Control, so Ctrl+Shift+C and similar combinations are
                // ignored.
                if (e.KeyCode == Keys.C)
                {
                    webBrowser1.Document.ExecCommand("Copy", false, null);
                }
                else if (e.KeyCode == Keys.V)
                {
                    webBrowser1.Document.ExecCommand("Paste", false, null);
                }
                else if (e.KeyCode == Keys.A)
                {
                    webBrowser1.Document.ExecCommand("SelectAll", false, null);
                }
            }
            // Delete is checked on its own, whatever modifiers are held, and lets page script
            // clear the selected text area.
            if(e.KeyValue == (int)Keys.Delete)
            {
                this.InvokeScriptMethod("emptySelectedTextArea", null);
            }
        }
        #endregion Helpers


        /// <summary>
        /// Builds a device-interface filter for the USB class GUID, copies it to unmanaged memory
        /// and registers the window for arrival broadcasts.
        /// </summary>
        public static void RegisterUsbDeviceNotification(IntPtr windowHandle)
        {
            DEV_BROADCAST_DEVICEINTERFACE devBroadcastDeviceInterface = new DEV_BROADCAST_DEVICEINTERFACE
            {
                DeviceType = DbtDevtypDeviceInterface,
                Reserved = 0,
                ClassGuid = GuidDevinterfaceUSBDevice,
                Name = ""
            };

            // Size must hold the marshalled size of the whole structure, including the fixed
            // 255-character name buffer.
            devBroadcastDeviceInterface.Size = Marshal.SizeOf(devBroadcastDeviceInterface);
            IntPtr devBroadcastDeviceInterfaceBuffer = Marshal.AllocHGlobal(devBroadcastDeviceInterface.Size);
            Marshal.StructureToPtr(devBroadcastDeviceInterface, devBroadcastDeviceInterfaceBuffer, true);
           
            // Flags 0 means the recipient is a window handle, so notifications arrive as
            // WM_DEVICECHANGE in WndProc.
            notificationHandle = RegisterDeviceNotification(windowHandle, devBroadcastDeviceInterfaceBuffer,
                0);
            // The buffer is freed right after the call; only the returned handle is kept.
            Marshal.FreeHGlobal(devBroadcastDeviceInterfaceBuffer);
        }

        /// <summary>
        /// Call this method when finished with the notification and before closing the form
        /// </summary>
        public static void UnregisterUsbDeviceNotification()
        {
            // Releases the handle stored by the last registration.
            UnregisterDeviceNotification(notificationHandle);
        }

        private string GetDeviceUniqueId(DEV_BROADCAST_DEVICEINTERFACE dvi)
        {
            return dvi.Name;
        }


        /// <summary>
        /// Managed layout of the Win32 device-interface broadcast structure, used for the
        /// registration filter and to read arrival messages; field order must match the native one.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public int Size;
            public int DeviceType;
            public int Reserved;
            public Guid ClassGuid;
            /// <summary>
            /// The name is marshalled as an inline 255-character buffer, which is what
            /// Marshal.SizeOf counts in Size.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
            public string Name;
        }
    }
}
