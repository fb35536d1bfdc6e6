/*
 * Checks how the program starts and stops, using the shared Presenter and mock view from AppTest.
 * It calls Program's private command-line parser and Main by reflection, and reads the task list
 * left by the first launch. It fakes a page load to drive the scan-on-launch path, and presses the
 * close button under both tray settings. Each test reads only what reached the view since
 * App.Mark. A test puts back the shared settings it changes, because every test uses the same
 * application.
 */
using System.Linq;
using System.Reflection;
using ValvoZa.DW;
using ValvoZa.DW.MVP;
using ValvoZa.DW.Scanner;
using ValvoZa.DW.UI.Pages;
using ValvoZa.DW.UserSettings;
using ValvoZa.DW.Utils.TaskScheduler;
using Microsoft.Win32.TaskScheduler;
using Xunit;

namespace ValvoZa.Tests
{
    public class LaunchTests : AppTest
    {
        /// <summary>
        /// Page address handed to NavigateCompleted to signal that the main page has finished
        /// loading.
        /// </summary>
        private const string MainPage = "/opt/valvoza/WebUI/en/main.html";

        [Fact]
        public void CommandLineSetsTheLaunchFlagsAndStoresTheInstallIds()
        {
            MethodInfo parse = typeof(Program).GetMethod("ProcessCommandLineArgs", BindingFlags.NonPublic | BindingFlags.Static);

            // Invoke takes the string array as the method's single argument, hence the object[]
            // around it. The braces around the UID are stripped on storing: {AB-12} becomes AB-12,
            // as checked below.
            var args = (Program.CommandLineArgs)parse.Invoke(null, new object[] { new[] { "-silent", "-boot", "-scheduled", "-dailyScan", "-UID={AB-12}", "-ClickID=77", "-SubSource=9" } });

            Assert.True(args.SilentMode && args.IsLaunchOnBoot && args.IsScheduled && args.IsDailyScan);
            Assert.False(args.IsUninstall);
            GeneralSettings settings = GeneralSettings.GetInstance();
            Assert.Equal("AB-12", settings.UUID.Value);
            Assert.Equal("77", settings.ClickID.Value);
            Assert.Equal("9", settings.SubSource.Value);
        }

        [Fact]
        public void MainStopsOffWindowsWithItsMessage()
        {
            MessageBoxes.Clear();

            // Main gets an empty argument list. The test expects the recorded message boxes to
            // hold exactly this one text, so Main must show no other box before it stops.
            typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new string[0] });

            Assert.Equal(new[] { "This application runs on WindowsXP or higher." }, MessageBoxes.Texts);
        }

        [Fact]
        public void FirstLaunchSchedulesTheHiddenDailyScanOnce()
        {
            // No launch step runs in this test: the task must already exist from the Presenter
            // built once for all tests. Single also fails if the task was added more than once.
            TaskInfo daily = Scheduler.Tasks.Single(task => task.Name == "ValvoZa_DailyScan");

            Assert.Equal("-dailyScan", daily.Args);
            Assert.Equal(TaskTriggerType.Daily, daily.TriggerType);
            Assert.False(GeneralSettings.GetInstance().FirstLaunchAfterInstall.Value);
        }

        [Fact]
        public void LaunchScanWaitsForTheMainPageAndSilentLaunchStaysHidden()
        {
            DeviceTree.LayStandardPC();
            GeneralSettings.GetInstance().StartScanWhenApplicationLaunches.Value = true;
            // Clearing the private flag makes the Presenter behave as if the main page had not
            // loaded yet, so StartScanOnLaunch has to defer the scan.
            App.SetField(Presenter, "_isMainPageLoaded", false);

            Presenter.StartScanOnLaunch(false);
            // Nothing may reach the pages until NavigateCompleted on the main page releases the
            // deferred scan.
            Assert.Empty(App.Models());
            Presenter.NavigateCompleted(MainPage);

            App.WaitForModel("ScanSummaryModel", summary => (int)summary["ScannerState"] == (int)ScannerStatus.ScanComplete);
            Assert.Equal(Tabs.SystemScan, App.Calls("NavigateToTab").First().Arguments[0]);
            Assert.Single(App.Calls("ShowWindowInFront"));

            // Mark drops the earlier view calls, so the silent half below is judged only on its
            // own calls.
            App.Mark();
            App.SetField(Presenter, "_isMainPageLoaded", false);
            // With scan on launch disabled, the same page load must neither bring the window
            // forward nor push a progress model.
            Presenter.DisableScanOnLaunch();
            Presenter.NavigateCompleted(MainPage);

            Assert.Empty(App.Calls("ShowWindowInFront"));
            Assert.DoesNotContain(App.Models(), model => model.Item1 == "ProgressModel");
        }

        [Fact]
        public void CloseHidesToTheTrayOrQuits()
        {
            GeneralSettings settings = GeneralSettings.GetInstance();
            settings.MinimizeToTrayOnClose.Value = true;
            View.Object.Visible = true;

            Presenter.MainPageClicked(Main.Buttons.CloseApplication);

            Assert.False(View.Object.Visible);
            Assert.Empty(App.Calls("Exit"));

            settings.MinimizeToTrayOnClose.Value = false;
            Presenter.MainPageClicked(Main.Buttons.CloseApplication);

            Assert.True(View.Object.SystemIsShuttingDown);
            Assert.Single(App.Calls("Exit"));
            // The shutdown flag and the tray setting are restored by hand, since later tests share
            // this view and these settings.
            View.Object.SystemIsShuttingDown = false;
            settings.MinimizeToTrayOnClose.Value = true;
        }
    }
}
