using System;
using ValvoZa.DW.Scheduling;
using ValvoZa.DW.UserSettings;
using ValvoZa.DW.Utils;

namespace ValvoZa.DW.UI.Pages
{
    /// <summary>
    /// The settings tab reads and writes the settings objects as JSON through Sync.
    /// </summary>
    public class SettingsPage
    {
        /// <summary>
        /// Loads every settings group, so each stands in settings.xml with its defaults.
        /// </summary>
        public static void InitializeSettings()
        {
            GeneralSettings.GetInstance();
            ScanAreas.GetInstance();
            ScheduleType.GetInstance();
            DateAndTime.GetInstance();
            DaysOfTheWeek.GetInstance();
        }

        /// <summary>
        /// syncType "get" returns the object's JSON; "set" applies the JSON first. The page sends
        /// ScheduleType after DaysOfTheWeek and DateAndTime, so that one applies the schedule.
        /// </summary>
        public static string Sync(string syncType, string objectName, string objectJson)
        {
            try
            {
                bool set = syncType == "set";

                switch (objectName)
                {
                    case "GeneralSettings":
                        GeneralSettings generalSettings = GeneralSettings.GetInstance();
                        if (set)
                        {
                            generalSettings.parseJSON(objectJson);
                            ScanScheduler.GetInstance().OnStartup(generalSettings.RunApplicationAtStartupAndStartScan.Value);
                        }
                        return generalSettings.toJSON();

                    case "ScanAreas":
                        if (set)
                            ScanAreas.GetInstance().parseJSON(objectJson);
                        return ScanAreas.GetInstance().toJSON();

                    case "ScheduleType":
                        if (set)
                        {
                            ScheduleType.GetInstance().parseJSON(objectJson);
                            ScanScheduler.GetInstance().Apply(ScheduleType.GetInstance(), DateAndTime.GetInstance(), DaysOfTheWeek.GetInstance());
                        }
                        return ScheduleType.GetInstance().toJSON();

                    case "DateAndTime":
                        if (set)
                            DateAndTime.GetInstance().parseJSON(objectJson);
                        return DateAndTime.GetInstance().toJSON();

                    case "DaysOfTheWeek":
                        if (set)
                            DaysOfTheWeek.GetInstance().parseJSON(objectJson);
                        return DaysOfTheWeek.GetInstance().toJSON();
                }
            }
            catch (Exception ex)
            {
                Logger.Report_Error(ex, "SettingsPage.Sync");
            }

            return "";
        }
    }
}
