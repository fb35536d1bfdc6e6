/*
 * Holds the tracker addresses the application reports events to and exposes them as static
 * properties. Each event constant joins a fixed address with the affiliate code. Each *Tracker
 * getter then appends, on every read, a parameter string from Logger and the build version, while
 * the four *Link getters return their constants unchanged. The strings are rebuilt on each read,
 * so a change to Logger's values or to BuildVersion shows up in the next URL fetched. BuildVersion
 * comes from the executing assembly's version when the type is initialized, and it is a writable
 * static field.
 */
using System;
using ValvoZa.DW.Utils;

namespace ValvoZa.DW.Trackers
{
    /// <summary>
    /// A struct used only as a holder of constants and static members; it declares no instance
    /// fields, so an instance carries nothing.
    /// </summary>
    public struct Links
    {
        #region Tracking definitions
        //!Important, for new tracking, please manage the mannual hitting process.
        //Tracking Definitions
        //Register: 8393
        //Download: 8903
        //Product Page : 9249
        //Support Page : 8893
        //Log URL : 8913
        //Report URL : 8883
        //Scan Start : 8843
        //Scan Completed : 8853
        //Repair Start : 9039
        //Repair Abort/Quit App : 9049
        //Incomplete Scan : 9059
        //Details : 9069
        //First Scan Launch : 9079
        //Registration Complete : 8433
        //Microsoft Certification : 9369
        //EULA : 9083
        //Privacy Policy : 9089
        //Uninstaller : 9263

        private const string Register = "https://tracking.example/leads/tracker-action.jsp?leadTrackerId=8393&affCode=" + AffiliateId;
        private const string Download = "https://tracking.example/leads/tracker-action.jsp?leadTrackerId=8903&affCode=" + AffiliateId;
        private const string ProductPage = "https://tracking.example/leads/tracker-action.jsp?leadTrackerId=9249&affCode=" + AffiliateId;
        private const string SupportPage = "https://tracking.example/leads/tracker-action.jsp?leadTrackerId=8893&affCode=" + AffiliateId;
        /// <summary>
        /// LogUrl through FirstScanLaunch all carry unique=true before the affiliate code; the
        /// constants declared before and after that run do not.
        /// </summary>
        private const string LogUrl = "https://tracking.example/leads/tracker-action.jsp?leadTrackerId=8913&unique=true&affCode=" + AffiliateId;
        /// <summary>
        /// Uses a different endpoint path from the other trackers and sends a lead definition id
        /// alongside the tracker id.
        /// </summary>
        private const string ReportUrl = "https://tracking.example/leads/driversproduct/system_install.jsp?leadDefinitionId=1723&leadTrackerId=8883&unique=true&affCode=" + AffiliateId;

        private const string ScanStart = "https://tracking.example/leads/tracker-action.jsp?leadTrackerId=8843&unique=true&affCode=" + AffiliateId;
        private const string ScanCompleted = "https://tracking.example/leads/tracker-action.jsp?leadTrackerId=8853&unique=true&affCode=" + AffiliateId;

        private const string Repair = "https://tracking.example/leads/tracker-action.jsp?leadTrackerId=9039&unique=true&affCode=" + AffiliateId;

        private const string Quit = "https://tracking.example/leads/tracker-action.jsp?leadTrackerId=9049&unique=true&affCode=" + AffiliateId;
        private const string IncompleteScan = "https://tracking.example/leads/tracker-action.jsp?leadTrackerId=9059&unique=true&affCode=" + AffiliateId;
        private const string Details = "https://tracking.example/leads/tracker-action.jsp?leadTrackerId=9069&unique=true&affCode=" + AffiliateId;
        private const string FirstScanLaunch = "https://tracking.example/leads/tracker-action.jsp?leadTrackerId=9079&unique=true&affCode=" + AffiliateId;

        /// <summary>
        /// Unlike every other constant here, this uses the tracker-hit endpoint with a trackerId
        /// parameter and carries no affiliate code.
        /// </summary>
        private const string RegComplete = "https://tracking.example/leads/tracker-hit.jsp?trackerId=8433";
        private const string MicrosoftUrl = "https://tracking.example/leads/tracker-action.jsp?leadTrackerId=9369&affCode=" + AffiliateId;
        private const string EulaUrl = "https://tracking.example/leads/tracker-action.jsp?leadTrackerId=9083&affCode=" + AffiliateId;
        private const string PrivacyUrl = "https://tracking.example/leads/tracker-action.jsp?leadTrackerId=9089&affCode=" + AffiliateId;
        private const string UninstallUrl = "https://tracking.example/leads/tracker-action.jsp?leadTrackerId=9263&affCode=" + AffiliateId;

        #endregion Tracking definitions

        /// <summary>
        /// The constants above can use this before its declaration because const values are
        /// resolved at compile time. Changing it changes every tracker and link constant except
        /// RegComplete.
        /// </summary>
        public const string AffiliateId = "YOUR_AFFILIATE_ID";

        // Should be the same as JenkinsBuildNumber in build.xml
        public const string JenkinsBuildNumber = "15";

        // Should be the same as Installer
        public static string BuildVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();


        // Base URL for all submitted tracking logs 
        public const string BaseLogUrl = "https://tracking.example";
        /// <summary>
        /// Every tracker getter joins the event constant, a Logger parameter string and the build
        /// version. Register, LogUrl and ReportUrl use the UUID form. ProductPage and SupportPage
        /// use the support/product form. Download, the scan, repair, quit, details and first-launch
        /// trackers, and RegCompleted use the action-description form.
        /// </summary>
        public static string RegisterTracker { get { return (Register + Logger.UUIDAndClickIdWithParamName + "&buildVersion=" + BuildVersion); } }
        public static string DownloadTracker { get { return (Download + Logger.ActDescAndClickIdWithParamName + "&buildVersion=" + BuildVersion); } }
        public static string ProductPageTracker { get { return (ProductPage + Logger.UUIDAndClickIdWithParamNameForSupportandProduct + "&buildVersion=" + BuildVersion); } }
        public static string SupportPageTracker { get { return (SupportPage + Logger.UUIDAndClickIdWithParamNameForSupportandProduct + "&buildVersion=" + BuildVersion); } }
        public static string LogUrlTracker { get { return (LogUrl + Logger.UUIDAndClickIdWithParamName + "&buildVersion=" + BuildVersion); } }
        public static string ReportUrlTracker { get { return (ReportUrl + Logger.UUIDAndClickIdWithParamName + "&buildVersion=" + BuildVersion); } }
        public static string ScanStartTracker { get { return (ScanStart + Logger.ActDescAndClickIdWithParamName + "&buildVersion=" + BuildVersion); } }
        public static string RepairTracker { get { return (Repair + Logger.ActDescAndClickIdWithParamName + "&buildVersion=" + BuildVersion); } }
        public static string QuitTracker { get { return (Quit + Logger.ActDescAndClickIdWithParamName + "&buildVersion=" + BuildVersion); } }
        public static string ScanCompletedTracker { get { return (ScanCompleted + Logger.ActDescAndClickIdWithParamName + "&buildVersion=" + BuildVersion); } }
        public static string IncompleteScanTracker { get { return (IncompleteScan + Logger.ActDescAndClickIdWithParamName + "&buildVersion=" + BuildVersion); } }
        public static string DetailsTracker { get { return (Details + Logger.ActDescAndClickIdWithParamName + "&buildVersion=" + BuildVersion); } }
        public static string FirstScanLaunchTracker { get { return (FirstScanLaunch + Logger.ActDescAndClickIdWithParamName + "&buildVersion=" + BuildVersion); } }
        /// <summary>
        /// RegComplete gets the same action-description suffix and build version as the scan
        /// trackers, appended straight after its trackerId parameter.
        /// </summary>
        public static string RegCompletedTracker { get { return (RegComplete + Logger.ActDescAndClickIdWithParamName + "&buildVersion=" + BuildVersion); } }
        /// <summary>
        /// The link getters add no Logger parameters and no build version.
        /// </summary>
        public static string MicrosoftLink { get { return MicrosoftUrl; } }
        public static string EulaLink { get { return EulaUrl; } }
        public static string PrivacyLink { get { return PrivacyUrl; } }
        public static string UninstallLink { get { return UninstallUrl; } }

    }

}
