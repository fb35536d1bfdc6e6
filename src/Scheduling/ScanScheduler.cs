/*
 * Registers and removes Windows Task Scheduler tasks that relaunch this executable with a
 * command-line flag. There are three tasks: a user-configured scan (once, daily or weekly), a
 * hidden daily scan, and an autorun at logon. Each task has a fixed name, and Apply and DailyTask
 * delete their task by that name before creating it again. Dates arrive as day/month/year strings,
 * which are zero-padded and parsed with the invariant culture in 12-hour form. On a parse failure
 * a translated message box is shown and no task is created.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using ValvoZa.DW.Language;
using ValvoZa.DW.UserSettings;
using ValvoZa.DW.Utils.TaskScheduler;
using Microsoft.Win32.TaskScheduler;

namespace ValvoZa.DW.Scheduling
{
    public class ScanScheduler
    {
        private ScanScheduler() { }
        /// <summary>
        /// Created on the first GetInstance call and returned on every later call.
        /// </summary>
        private static ScanScheduler _this = null;
        /// <summary>
        /// These task names are the keys used both to create and to remove each task.
        /// </summary>
        private const string ScheduledScanTask = "ValvoZa_ScheduledScan";
        private const string TaskAutorun  = "ValvoZa_AutorunOnStartup";
        private const string DailyHiddenScan = "ValvoZa_DailyScan";

        /// <summary>
        /// The language is read once, at type initialization, and used for every translated string
        /// in this class.
        /// </summary>
        public static string AppLanguage = GeneralSettings.GetInstance().Language.Value.ToString();

        public static ScanScheduler GetInstance()
        {
            if (_this != null)
            {
                return _this;
            }
            else
            {
                return _this = new ScanScheduler();
            }
        }

        /// <summary>
        /// Used only in the text of the error message; the parsing uses the local format strings
        /// instead.
        /// </summary>
        private const string Format = "dd/mm/yyyy hh:mm";
        /// <summary>
        /// The schedule kind is chosen by type.Id.Value. option1 runs once, option2 runs daily,
        /// option3 runs weekly on the given days, and option4 removes all three tasks.
        /// </summary>
        public void Apply(ScheduleType type, DateAndTime datetime, UserSettings.DaysOfTheWeek days)
        {
            string format = "dd/MM/yyyy hh:mm tt";
            // The old task is removed before validation, so a bad date, an unknown id or option4
            // all leave no scheduled scan behind.
            Scheduler.RemoveTask(ScheduledScanTask);

            DateTime value = DateTime.Now;
            // Day and month are padded to two digits to match dd/MM, so "3/7/2024" becomes
            // "03/07/2024". The padded string is written back into the caller's settings object.
            String[] dateParts = datetime.Date.Value.Split('/');
            if (dateParts.Length == 3)
            {
                if (dateParts[0].Length < 2) dateParts[0] = "0" + dateParts[0];
                if (dateParts[1].Length < 2) dateParts[1] = "0" + dateParts[1];
                datetime.Date.Value = dateParts[0] + "/" + dateParts[1] + "/" + dateParts[2];
            }
            // The time must look like "09:30 PM". Combined with the date, "03/07/2024 09:30 PM"
            // parses to 3 July 2024 at 21:30.
            string date = datetime.Date.Value + " " + datetime.Time.Value;
            if (!DateTime.TryParseExact(date, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
            {
                MessageBox.Show(translate.getLangString("Bad Date - Time values where entered!", AppLanguage) + Environment.NewLine + translate.getLangString("Please make sure they follow this format: ", AppLanguage) + Format, "Driver Restore");
                return;
            }

            Trigger trigger = null;

            switch (type.Id.Value)
            {
                case "option1":
                    trigger = new TimeTrigger();
                    trigger.StartBoundary = value;
                    trigger.Enabled = true;

                    Scheduler.CreateTask(ScheduledScanTask, Application.ExecutablePath, "-scheduled", translate.getLangString("Driver Whiz scheduled scan", AppLanguage), trigger, TaskType.Both, true);
                    break;
                case "option2":
                    trigger = new DailyTrigger { DaysInterval = 1 };
                    trigger.StartBoundary = value;

                    Scheduler.CreateTask(ScheduledScanTask, Application.ExecutablePath, "-scheduled", translate.getLangString("Driver Whiz scheduled daily scan", AppLanguage), trigger, TaskType.Both, true);
                    break;
                case "option3":
                    // The value from GetFlags is cast numerically, so its bits must match the
                    // library's DaysOfTheWeek values (Sunday = 1, Monday = 2, Tuesday = 4 and so
                    // on).
                    trigger = new WeeklyTrigger
                    {
                        DaysOfWeek = (Microsoft.Win32.TaskScheduler.DaysOfTheWeek)days.GetFlags(),
                        WeeksInterval = 1
                    };
                    trigger.StartBoundary = value;

                    Scheduler.CreateTask(ScheduledScanTask, Application.ExecutablePath, "-scheduled", translate.getLangString("Driver Whiz scheduled weekly scan", AppLanguage), trigger, TaskType.Both, true);
                    break;
                // This removes the autorun and hidden daily tasks too, not only the scheduled
                // scan.
                case "option4":
                    RemoveAll();
                    break;
                // An unknown id returns here, after the scheduled task has already been deleted.
                default:
                    return;
            }
        }

        /// <summary>
        /// The hidden daily task is always deleted first and is recreated only when add is true. It
        /// uses the same date padding and parsing as Apply and launches the executable with
        /// "-dailyScan".
        /// </summary>
        public void DailyTask(DateAndTime datetime, bool add)
        {
            Scheduler.RemoveTask(DailyHiddenScan);
            if (!add) return;

            string format = "dd/MM/yyyy hh:mm tt";
            DateTime value = DateTime.Now;

            String[] dateParts = datetime.Date.Value.Split('/');
            if (dateParts.Length == 3)
            {
                if (dateParts[0].Length < 2) dateParts[0] = "0" + dateParts[0];
                if (dateParts[1].Length < 2) dateParts[1] = "0" + dateParts[1];
                datetime.Date.Value = dateParts[0] + "/" + dateParts[1] + "/" + dateParts[2];
            }

            string date = datetime.Date.Value + " " + datetime.Time.Value;
            if (!DateTime.TryParseExact(date, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
            {
                MessageBox.Show(translate.getLangString("Bad Date - Time values where entered!", AppLanguage) + Environment.NewLine + translate.getLangString("Please make sure they follow this format: ", AppLanguage) + Format, "Driver Restore");
                return;
            }

            Trigger trigger = new DailyTrigger { DaysInterval = 1 };
            trigger.StartBoundary = value;

            Scheduler.CreateTask(DailyHiddenScan, Application.ExecutablePath, "-dailyScan", translate.getLangString("Driver Whiz scheduled daily scan", AppLanguage), trigger, TaskType.Both, true);
        }

        /// <summary>
        /// The logon task starts the executable with "-boot" 30 seconds after the user signs in.
        /// Passing false deletes the task by name.
        /// </summary>
        public void OnStartup(bool add)
        {
            if (add)
            {
                LogonTrigger trigger = new LogonTrigger();
                trigger.Delay = new TimeSpan(0, 0, 30);
                Scheduler.CreateTask(TaskAutorun, Application.ExecutablePath, "-boot", translate.getLangString("Launches Driver Whiz after Windows Boot", AppLanguage), trigger, TaskType.External, true);
            }
            else
            {
                Scheduler.RemoveTask(TaskAutorun);
            }
        }

        public void RemoveAll()
        {
            Scheduler.RemoveTask(TaskAutorun);
            Scheduler.RemoveTask(ScheduledScanTask);
            Scheduler.RemoveTask(DailyHiddenScan);
        }
    }
}
