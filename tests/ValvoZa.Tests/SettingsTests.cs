/*
 * Checks the settings page the way the pages drive it: SettingsPageSync with get or set and a JSON
 * body. It then reads settings.xml, the GeneralSettings singleton, the Scheduler's task list and
 * the message boxes. It also checks the checkbox event raised from the view, and a task list saved
 * to and loaded from its own file. Settings are shared across tests and are not reset, so the
 * tests first set the values they rely on.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Win32.TaskScheduler;
using Newtonsoft.Json.Linq;
using ValvoZa.DW.UserSettings;
using ValvoZa.DW.Utils.TaskScheduler;
using Xunit;

namespace ValvoZa.Tests
{
    public class SettingsTests : AppTest
    {
        private static JObject Get(string name)
        {
            // The get answers with the page's JSON, in which some entries hold their stored value
            // under a Value key.
            return JObject.Parse(Presenter.SettingsPageSync("get", name, ""));
        }

        private static void Set(string name, object data)
        {
            // The anonymous object becomes the JSON body the page would send.
            Presenter.SettingsPageSync("set", name, JObject.FromObject(data).ToString());
        }

        [Fact]
        public void SettingsRoundTripThroughSettingsXml()
        {
            Set("ScanAreas", new { IncludeSystemDevices = true, IncludeUnplugged = false, IncludeBrandedDriversOnly = true, DownloadFolder = "/tmp/drivers" });
            // MinimizeToTrayOnClose arrives as option text: Exit is stored as False here, and the
            // tray option's text turns the setting on, as checked at the end.
            Set("GeneralSettings", new { Language = "en", RunApplicationAtStartupAndStartScan = false, MinimizeToTrayOnClose = "Exit" });

            XElement file = XDocument.Load(Path.Combine(App.Folder, "settings.xml")).Root;
            Assert.Equal("False", file.Element("ScanAreas").Element("IncludeUnplugged").Value);
            Assert.Equal("/tmp/drivers", file.Element("ScanAreas").Element("DownloadFolder").Value);
            Assert.Equal("False", file.Element("GeneralSettings").Element("MinimizeToTrayOnClose").Value);

            JObject scanAreas = Get("ScanAreas");
            Assert.False((bool)scanAreas["IncludeUnplugged"]["Value"]);
            Assert.True((bool)scanAreas["IncludeSystemDevices"]["Value"]);
            // The get answers with the option text, which must no longer be the tray option.
            Assert.NotEqual("Minimize to system tray", (string)Get("GeneralSettings")["MinimizeToTrayOnClose"]);

            Set("GeneralSettings", new { Language = "en", RunApplicationAtStartupAndStartScan = false, MinimizeToTrayOnClose = "Minimize to system tray" });
            Assert.True(GeneralSettings.GetInstance().MinimizeToTrayOnClose.Value);
        }

        [Fact]
        public void WeeklyScheduleLandsInTheSchedulerWithItsDays()
        {
            Set("DaysOfTheWeek", new { Monday = true, Tuesday = false, Wednesday = true, Thursday = false, Friday = false, Saturday = false, Sunday = false });
            // The date is read day first: 5/1/2027 becomes 5 January 2027 and reads back as
            // 05/01/2027.
            Set("DateAndTime", new { Date = "5/1/2027", Time = "09:30 AM" });
            // Setting the type comes last because it writes the task from the days, date and time
            // already set. option3 gives the weekly trigger.
            Set("ScheduleType", new { Id = "option3" });

            TaskInfo task = Scheduler.Tasks.Single(scheduled => scheduled.Name == "ValvoZa_ScheduledScan");
            Assert.Equal(TaskTriggerType.Weekly, task.TriggerType);
            Assert.Equal(Scheduler.Days.MON | Scheduler.Days.WED, task.Days);
            Assert.Equal(new DateTime(2027, 1, 5, 9, 30, 0), task.Start);
            Assert.Equal("05/01/2027", (string)Get("DateAndTime")["Date"]["Value"]);
        }

        [Fact]
        public void RemovedTaskNeitherFiresNorComesBackFromItsFile()
        {
            string file = Path.Combine(App.Folder, "removed.bin");
            int fired = 0;
            // Counts only this task's activations, picked out by its -removed arguments.
            EventHandler<TaskInfoEventArgs> count = (sender, e) => fired += e.Args == "-removed" ? 1 : 0;
            TaskInfo.Activated += count;
            var tasks = new Tasks();
            // Due two seconds from now, so a task that was still armed would fire within the 2.5 s
            // sleep.
            tasks.Add(new TaskInfo("Removed", "/bin/true", "-removed", "", TaskTriggerType.Daily, DateTime.Now.AddSeconds(2), Scheduler.Days.None, TaskType.Internal));
            tasks.Save(file);

            // Removing and saving again must both stop the pending activation and leave the file
            // empty.
            tasks.Remove("Removed");
            tasks.Save(file);
            Thread.Sleep(2500);
            TaskInfo.Activated -= count;

            Assert.Equal(0, fired);
            Assert.Empty(Tasks.Load(file));
        }

        [Fact]
        public void ScheduleWithABadDateGivesItsMessage()
        {
            Set("DateAndTime", new { Date = "31/02/2027", Time = "09:30 AM" });
            // Clearing after the date is set ensures only the schedule step's message is counted.
            MessageBoxes.Clear();

            Set("ScheduleType", new { Id = "option2" });

            Assert.Contains(MessageBoxes.Texts, text => text.StartsWith("Bad Date - Time values where entered!"));
        }

        [Fact]
        public void GeneralCheckboxTogglesItsSettingIsEchoedAndShownOnLoad()
        {
            bool before = GeneralSettings.GetInstance().MinimizeToTrayOnStartup.Value;

            // Raises the view's OnSettingsClick with the checkbox name, as a click on the page
            // does; the null assignment only names the event for Moq.
            View.Raise(view => view.OnSettingsClick += null, "MinimizeToTrayOnStartup");

            Assert.Equal(!before, GeneralSettings.GetInstance().MinimizeToTrayOnStartup.Value);
            Assert.Equal(new object[] { "MinimizeToTrayOnStartup", !before }, App.Calls("SetSettingsCheckBox").Single().Arguments);

            // The page shows both stored values when it loads.
            App.Mark();
            Presenter.NavigateCompleted("/opt/valvoza/WebUI/en/settings.html");
            // On load both checkboxes are set, in this order.
            Assert.Equal(new[] { "StartScanWhenApplicationLaunches", "MinimizeToTrayOnStartup" }, App.Calls("SetSettingsCheckBox").Select(call => (string)call.Arguments[0]));
            // The value shown on load is the toggled one, which shows the toggle was stored.
            Assert.Equal(new object[] { "MinimizeToTrayOnStartup", !before }, App.Calls("SetSettingsCheckBox").Last().Arguments);
        }
    }
}
