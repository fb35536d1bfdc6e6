/*
 * Looks up the UID, ClickID and SubSource values under Software\<product name>, trying HKLM first
 * and HKCU only when that key cannot be opened. A non-empty registry value is copied into the
 * matching GeneralSettings entry and returned. Otherwise the stored setting is used, and failing
 * that a built-in default. Any exception goes to Notifier.DebugError, and the default is returned.
 */
using System;
using Microsoft.Win32;
using ValvoZa.DW.UserSettings;

namespace ValvoZa.DW.Utils
{
    public class RegistryWorker
    {
        /// <summary>
        /// Taken from the assembly's product name at type initialization, so the key path follows
        /// that name.
        /// </summary>
        private static string AppName = System.Windows.Forms.Application.ProductName;

        private static string test_UUID = "Test-vfj9tb-tevjg-jkh87dh";
        private static string test_ClickID = "752108711";
        private static string test_subSource = "-1";

        public static string GetUID()
        {
            try
            {
                string res = "";
                GeneralSettings gs = GeneralSettings.GetInstance();

                RegistryKeyEx key = Reg64Utils.OpenRegKey(RegistryHive.LocalMachine, @"Software\" + AppName, false);
                // HKCU is tried only when the HKLM key is null; if the HKLM key exists but lacks
                // the value, HKCU is not consulted.
                if (key == null)
                {
                    key = Reg64Utils.OpenRegKey(RegistryHive.CurrentUser, @"Software\" + AppName, false);
                }

                if (key != null)
                {
                    // A missing or non-string value gives null, which the empty checks below treat
                    // like "".
                    res = key.GetValue("UID") as string;
                    key.Close();
                    if (!string.IsNullOrEmpty(res))
                    {
                        // Braces are stripped as for the -UID= argument, so "{AB-12}" is saved and
                        // returned as "AB-12".
                        res = res.Replace("{", "").Replace("}", "");
                        gs.UUID.Value = res;
                    }
                }

                if (string.IsNullOrEmpty(res))
                {
                    res = gs.UUID.Value;
                }

                if (string.IsNullOrEmpty(res))
                {
                    return test_UUID;
                }

                return res;
            }
            catch (Exception ex)
            {
                Notifier.DebugError(ex);
            }

            return test_UUID;
        }

        public static string GetClickID()
        {
            try
            {
                string res = "";
                GeneralSettings gs = GeneralSettings.GetInstance();

                RegistryKeyEx key = Reg64Utils.OpenRegKey(RegistryHive.LocalMachine, @"Software\" + AppName, false);
                if (key == null)
                {
                    key = Reg64Utils.OpenRegKey(RegistryHive.CurrentUser, @"Software\" + AppName, false);
                }

                if (key != null)
                {
                    res = key.GetValue("ClickID") as string;
                    key.Close();
                    if (!string.IsNullOrEmpty(res))
                    {
                        // Unlike the UID, the ClickID is stored exactly as read.
                        gs.ClickID.Value = res;
                    }
                }

                if (string.IsNullOrEmpty(res))
                {
                    res = gs.ClickID.Value;
                }

                if (string.IsNullOrEmpty(res))
                {
                    return test_ClickID;
                }

                return res;
            }
            catch (Exception ex)
            {
                Notifier.DebugError(ex);
            }

            return test_ClickID;
        }

        public static string GetSubSource()
        {
            try
            {
                string res = "";
                GeneralSettings gs = GeneralSettings.GetInstance();

                RegistryKeyEx key = Reg64Utils.OpenRegKey(RegistryHive.LocalMachine, @"Software\" + AppName, false);
                if (key == null)
                {
                    key = Reg64Utils.OpenRegKey(RegistryHive.CurrentUser, @"Software\" + AppName, false);
                }

                if (key != null)
                {
                    res = key.GetValue("SubSource") as string;
                    key.Close();
                    if ((res != null) && (res != ""))
                    {
                        gs.SubSource.Value = res;
                    }
                }

                if ((res == null) || (res == ""))
                {
                    res = gs.SubSource.Value;
                }

                if ((res == null) || (res == ""))
                {
                    // An empty SubSource returns "", while an exception returns test_subSource, so
                    // the two cases give different results.
                    return "";
                }

                return res;
            }
            catch (Exception ex)
            {
                Notifier.DebugError(ex);
            }

            return test_subSource;
        }
    }
}
