/*
 * Detects which browser the current user has chosen for http links by reading the per-user
 * UserChoice association from the registry. The Progid value is matched against three known
 * identifiers. For Internet Explorer, a second read under the local machine key decides between
 * versions below 9 and 9 or later. A missing key or value, or an unrecognized Progid, gives
 * Unknown. An exception is logged and returns the initial InternetExplorer7Or8.
 */
using System;
using Microsoft.Win32;

namespace ValvoZa.DW.UI.Popups
{
    public static class BrowserInformation
    {
        public enum BrowserApplication
        {
            InternetExplorer7Or8 = 0,
            InternetExplorer9Plus = 1,
            Firefox = 2,
            Chrome = 3,
            Unknown = 4
        }


        public static BrowserApplication GetBrowserType()
        {
            // This initial value is returned only when an exception is caught, including one
            // thrown by IsIEVersionLessThan9.
            BrowserApplication browserType = BrowserApplication.InternetExplorer7Or8;
            try
            {
                // read browser association to http links
                using (RegistryKey userChoiceKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\Shell\\Associations\\UrlAssociations\\http\\UserChoice"))
                {
                    if (userChoiceKey == null)
                    {
                        browserType = BrowserApplication.Unknown;
                        return browserType;
                    }
                    object progIdValue = userChoiceKey.GetValue("Progid");
                    if (progIdValue == null)
                    {
                        browserType = BrowserApplication.Unknown;
                        return browserType;
                    }

                    // get type of browser
                    switch (progIdValue.ToString())
                    {
                        case "IE.HTTP":
                            // Any exception from the version check skips the assignment, so the
                            // caught path returns InternetExplorer7Or8.
                            browserType = IsIEVersionLessThan9() ? BrowserApplication.InternetExplorer7Or8 : BrowserApplication.InternetExplorer9Plus;
                            break;
                        case "FirefoxURL":
                            browserType = BrowserApplication.Firefox;
                            break;
                        case "ChromeHTML":
                            browserType = BrowserApplication.Chrome;
                            break;
                        default:
                            browserType = BrowserApplication.Unknown;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.Logger.Report_Error(ex, "UpdateDrivers.GetBrowserType");
            }
            return browserType;
        }

        /// <summary>
        /// Throws when the key is absent, when Version is not a string, or when it cannot be
        /// parsed. For example, a null value makes new Version throw ArgumentNullException.
        /// GetBrowserType catches all of these.
        /// </summary>
        private static bool IsIEVersionLessThan9()
        {
            string version;
            using (RegistryKey ieKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Internet Explorer"))
                version = (string)ieKey.GetValue("Version");
            Version ieVersion = new Version(version);
            // Versions compare component by component, so 8.0.7601 is below 9.0 and 9.0.8112 is
            // not.
            return ieVersion < new Version("9.0");
        }


    }

}
