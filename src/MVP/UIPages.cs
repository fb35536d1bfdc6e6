/*
 * Builds absolute paths to the localized pages, help file and toaster page of the HTML-based UI,
 * and holds the tab ids and settings-tab query suffixes. The paths are computed once, in the
 * static constructor, from the executable's folder, a fixed "WebUI" folder and the language read
 * from Presenter.AppLanguage. A language change after that first access does not change these
 * paths.
 */
using System;
using ValvoZa.DW.UserSettings;

namespace ValvoZa.DW.MVP
{
    public static class Tabs
    {
        /// <summary>
        /// Navigation ids are public static fields that are not readonly, so any code can reassign
        /// them at runtime.
        /// </summary>
        public static string SystemScan = "nav_sys_scan";
        public static string Overview   = "nav_overview";
        public static string Settings   = "nav_settings";
        public static string About      = "abouttab";
    }

    public static class UIPages
    {
        public static string AppFolderPath;
        public static string GuiFolderName;
        public static string SystemScan;
        public static string Settings;
        public static string About;
        public static string SupportFile;
        public static string TrayNotification;
        public static string Overview;
        public static string MainContainer;
        public static string UpdateFromWeb;

        /// <summary>
        /// Runs on first access to any UIPages member. For example, with startup folder C:\App and
        /// language "en", Settings becomes C:\App\WebUI\en\settings.html. UpdateFromWeb is the only
        /// path that goes one folder deeper, under toasters.
        /// </summary>
        static UIPages()
        {
            AppFolderPath = System.Windows.Forms.Application.StartupPath;
            GuiFolderName = "WebUI";
            String lang = Presenter.AppLanguage;
            Settings            = AppFolderPath + "\\" + GuiFolderName + "\\" + lang + "\\settings.html";
            About               = AppFolderPath + "\\" + GuiFolderName + "\\" + lang + "\\about.html";
            SupportFile         = AppFolderPath + "\\" + GuiFolderName + "\\" + lang + "\\support.chm";
            TrayNotification    = AppFolderPath + "\\" + GuiFolderName + "\\" + lang + "\\notification1.html";
            Overview            = AppFolderPath + "\\" + GuiFolderName + "\\" + lang + "\\overview.html";
            SystemScan          = AppFolderPath + "\\" + GuiFolderName + "\\" + lang + "\\system_scan.html";
            MainContainer       = AppFolderPath + "\\" + GuiFolderName + "\\" + lang + "\\main.html";
            UpdateFromWeb       = AppFolderPath + "\\" + GuiFolderName + "\\" + lang + "\\toasters\\updatefromweb.html";
        }

        /// <summary>
        /// Each value is a query-string suffix of the form ?param1=dataTabN, with N naming one of
        /// the three settings tabs.
        /// </summary>
        public static class SettingsTabs
        {
            public static string ScanAreas  = "?param1=dataTab1";
            public static string Scheduler  = "?param1=dataTab2";
            public static string General    = "?param1=dataTab3";
        }
    }
}
