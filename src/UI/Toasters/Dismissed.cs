/*
 * Remembers which drivers the user dismissed, persisted in the DismissedDrivers setting as keys
 * joined by '|'. The single instance reads the setting once, on first access. Each key is the
 * driver's Category followed directly by its Name. Dismiss adds a new key and immediately writes
 * the whole list back through Dispose, while IsDismissed only checks the in-memory list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValvoZa.DW.UserSettings;
using ValvoZa.DW.Scanner;

namespace ValvoZa.DW.UI.Toasters
{
    public class Dismissed : IDismiss, IDisposable
    {
        #region Singleton

        private static Dismissed _this;

        private Dismissed()
        {
            string dismissedDrivers = GeneralSettings.GetInstance().DismissedDrivers.Value;

            if (!String.IsNullOrEmpty(dismissedDrivers))
            {
                // Empty segments are kept, so "a||b" also adds an empty key.
                string[] dismissed = dismissedDrivers.Split('|');

                foreach (string s in dismissed)
                {
                    _dismissed.Add(s);
                }
            }
        }

        public static Dismissed Instance
        {
            get
            {
                if (_this == null)
                {
                    _this = new Dismissed();
                }

                return _this;
            }
        }

        #endregion

        /// <summary>
        /// Field initializers run before the constructor body, so this list exists when the
        /// constructor adds the saved keys.
        /// </summary>
        List<string> _dismissed = new List<string>();

        public bool IsDismissed(Driver driver)
        {
            try
            {
                // Category's string form and Name are joined with no separator, e.g. category C
                // and name N give "CN". A null driver throws, is logged, and yields false.
                return _dismissed.Contains(driver.Category + driver.Name);
            }
            catch (Exception e)
            {
                Utils.Logger.Report_Error(e, "Dismissed.IsDismissed");
            }

            return false;
        }

        public void Dismiss(Driver driver)
        {
            try
            {
                if (!_dismissed.Contains(driver.Category + driver.Name))
                {
                    _dismissed.Add(driver.Category + driver.Name);
                    // Dispose here only saves the setting; the instance stays usable. Saving
                    // happens only when a new key was added, so repeated dismissals write nothing.
                    Dispose();
                }
            }
            catch (Exception e)
            {
                Utils.Logger.Report_Error(e, "Dismissed.Dismiss");
            }
        }

        public void Dispose()
        {
            GeneralSettings.GetInstance().DismissedDrivers.Value = String.Join("|", _dismissed.ToArray());
        }
    }
}
