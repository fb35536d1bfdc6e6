/*
 * Holds the application's general preferences as one lazily created shared instance. Each field
 * wraps a persisted value keyed by a name and a section, and the constructor supplies the
 * defaults. parseJSON and toJSON exchange three of these settings as JSON: language, run at
 * startup and close behaviour. The close behaviour is written as a translated label rather than a
 * boolean. ApplyRegisteredUserSettings pushes fixed values into this object and into the
 * scheduling singletons, then has the scan scheduler apply them.
 */
using System;
using System.Linq;
using ValvoZa.DW.Language;
using ValvoZa.DW.Scheduling;
using ValvoZa.DW.Settings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ValvoZa.DW.UserSettings
{
    public class GeneralSettings
    {
        public PersistentBool MinimizeToTrayOnClose;
        public PersistentBool RunApplicationAtStartupAndStartScan;
        public PersistentBool MinimizeToTrayOnStartup;

        public PersistentBool StartScanWhenApplicationLaunches;
        public PersistentValue Language;
        public PersistentBool FirstScanCompleted;
        public PersistentBool FirstLaunchAfterInstall;
        public PersistentValue RegistrationDate;
        public PersistentValue LastAutoPopupTime;
        public PersistentValue UUID;
        public PersistentBool FirstScanStartAfterInstall;
        public PersistentValue DismissedDrivers;
        public PersistentValue ClickID;
        public PersistentValue SubSource;

        public PersistentValue RegistrationKey;
        public PersistentBool ShowActivateLightbox;
        public PersistentBool ShowRegistrationCart;
        public PersistentValue BuildDate;

        #region Singleton
        /// <summary>
        /// Prevent from instantiating
        /// </summary>
        private GeneralSettings()
        {            
            MinimizeToTrayOnClose = new PersistentBool("MinimizeToTrayOnClose", "GeneralSettings", true);
            RunApplicationAtStartupAndStartScan = new PersistentBool("RunApplicationAtStartupAndStartScan", "GeneralSettings", false);
            MinimizeToTrayOnStartup = new PersistentBool("MinimizeToTrayOnStartup", "GeneralSettings", true);
           
            StartScanWhenApplicationLaunches = new PersistentBool("StartScanWhenApplicationLaunches", "GeneralSettings", true);
            Language = new PersistentValue("Language", "GeneralSettings", null);
            FirstScanCompleted = new PersistentBool("FirstScanCompleted", "GeneralSettings", false);
            FirstLaunchAfterInstall = new PersistentBool("FirstLaunchAfterInstall", "GeneralSettings", true);
            RegistrationDate = new PersistentValue("RegistrationDate", "GeneralSettings", null);
            LastAutoPopupTime = new PersistentValue("LastAutoPopupTime", "GeneralSettings", null);
            UUID = new PersistentValue("UUID", "GeneralSettings", null);
            FirstScanStartAfterInstall = new PersistentBool("FirstScanStartAfterInstall", "GeneralSettings", true);
            DismissedDrivers = new PersistentValue("DismissedDrivers", "GeneralSettings", null);
            ClickID = new PersistentValue("ClickID", "GeneralSettings", null);
            SubSource = new PersistentValue("SubSource", "GeneralSettings", null);
            
            // Unlike the other fields, this one is stored under the name LicenseKey in the
            // LicenseInformation section, so the field name does not match its stored key.
            RegistrationKey = new PersistentValue("LicenseKey", "LicenseInformation", null);
            ShowActivateLightbox = new PersistentBool("ShowActivateLightbox", "GeneralSettings", false);
            ShowRegistrationCart = new PersistentBool("ShowRegistrationCart", "GeneralSettings", true);
            // The default is the current date formatted at construction, so an unset value reads
            // as the day the singleton was first created.
            BuildDate = new PersistentValue("BuildDate", "GeneralSettings", DateTime.Now.ToString("yyyy MMMM dd"));
        }

        /// <summary>
        /// The singleton instance for the GeneralSettings
        /// </summary>
        private static GeneralSettings _this;

        /// <summary>
        /// Retrieve the singleton instance of the GeneralSettings
        /// </summary>
        public static GeneralSettings GetInstance()
        {
            // The instance is created on the first call and reused afterwards, so every caller
            // shares the same persisted fields.
            if (_this != null) return _this;
            return _this = new GeneralSettings();
        }
        #endregion

        public void parseJSON(string json)
        {
            JObject obj = (JObject)JsonConvert.DeserializeObject(json);
            // The previous language is read before Language is overwritten below, because the
            // incoming close-action label was produced by toJSON in that previous language.
            string prevLang = GeneralSettings.GetInstance().Language.Value.ToString();
            this.Language.Value = obj["Language"].ToString().Trim();
            RunApplicationAtStartupAndStartScan.Value = (bool)obj["RunApplicationAtStartupAndStartScan"];
            // The close behaviour arrives as a translated label. It becomes true only when it
            // equals the previous language's translation of Minimize to system tray, so any other
            // label, including Exit Driver Restore, yields false.
            MinimizeToTrayOnClose.Value = obj["MinimizeToTrayOnClose"].ToString().Trim() == translate.getLangString("Minimize to system tray", prevLang);
        }

        public string toJSON()
        {
            string translateTo = GeneralSettings.GetInstance().Language.Value.ToString();
            string closeAction;
            // Writes the label for the chosen close action in the current language instead of a
            // boolean; parseJSON reverses this by comparing against the same translated string.
            if (MinimizeToTrayOnClose.Value) closeAction = translate.getLangString("Minimize to system tray", translateTo); else closeAction = translate.getLangString("Exit Driver Restore", translateTo);
            JObject obj = new JObject(
                new JProperty("Language", this.Language.Value),
                new JProperty("RunApplicationAtStartupAndStartScan", RunApplicationAtStartupAndStartScan.Value),
                new JProperty("MinimizeToTrayOnClose", closeAction)
                );
            return obj.ToString();
        }

        #region Apply Settings
        public static void ApplyRegisteredUserSettings()
        {
            // Records the current local time, in the default string format, as the registration
            // moment.
            GeneralSettings.GetInstance().RegistrationDate.Value = DateTime.Now.ToString();
            GeneralSettings.GetInstance().RunApplicationAtStartupAndStartScan.Value = false;
            // Startup behaviour is switched off both in the stored setting and in the scheduler
            // itself.
            ScanScheduler.GetInstance().OnStartup(false);

            ScheduleType.GetInstance().Id.Value = "option3";

            // All days are cleared first, so that after the Set call below only today's day is
            // selected; on a Wednesday, for example, only Wednesday remains true.
            DaysOfTheWeek.GetInstance().Monday.Value = false;
            DaysOfTheWeek.GetInstance().Tuesday.Value = false;
            DaysOfTheWeek.GetInstance().Wednesday.Value = false;
            DaysOfTheWeek.GetInstance().Thursday.Value = false;
            DaysOfTheWeek.GetInstance().Friday.Value = false;
            DaysOfTheWeek.GetInstance().Saturday.Value = false;
            DaysOfTheWeek.GetInstance().Sunday.Value = false;

            // DayOfWeek.ToString yields the English day name, such as Wednesday, which is passed
            // to Set as the key.
            DaysOfTheWeek.GetInstance().Set(DateTime.Now.DayOfWeek.ToString(), true);

            // Applies the schedule type, time and days just configured, then calls DailyTask with
            // the same time object.
            ScanScheduler.GetInstance().Apply(ScheduleType.GetInstance(), DateAndTime.GetInstance(), DaysOfTheWeek.GetInstance());
            ScanScheduler.GetInstance().DailyTask(DateAndTime.GetInstance(), false);
        }
        #endregion
    }

}
