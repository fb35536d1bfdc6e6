/*
 * Runs driver scans end to end against the local driver server, with devices written into the test
 * registry by DeviceTree. It checks the counts, the failure path, which devices the scan areas let
 * in, pausing, resuming and stopping, ignoring a driver, and the overview page. Scans start from
 * the System Scan page through the shared Presenter. Results are read from the models pushed to
 * the mock view since the last App.Mark. The private scanner is reached by reflection to hook its
 * events.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using ValvoZa.DW.Scanner;
using ValvoZa.DW.UI.Pages;
using Xunit;

namespace ValvoZa.Tests
{
    public class ScanTests : AppTest
    {
        /// <summary>
        /// The Presenter receives categories as the enum's number in text.
        /// </summary>
        private static readonly string NetAdapter = ((int)DriverCategory.NetAdapter).ToString();

        private static DriversScanner Scanner
        {
            // Read by reflection from the Presenter's private field on each access.
            get { return App.Field<DriversScanner>(Presenter, "_scanner"); }
        }

        private static int State(string model = "ProgressModel")
        {
            // Takes the newest set push of the model since the mark. If there was none, LastModel
            // returns null and the indexer throws.
            return (int)App.LastModel(model)["State"];
        }

        [Fact]
        public void FullScanCountsEachDeviceStateAgainstTheServer()
        {
            DeviceTree.LayStandardPC();
            // With system devices left out, the three other devices of the standard PC are
            // scanned, one in each state.
            DeviceTree.SetScanAreas(systemDevices: false, unplugged: true, brandedOnly: true);

            JToken summary = App.Scan();

            Assert.True(SystemScan.IsInitialized);
            Assert.Equal("1", (string)summary["Missing"]);
            Assert.Equal("1", (string)summary["OutOfDate"]);
            Assert.Equal("1", (string)summary["UpToDate"]);
        }

        [Fact]
        public void ScanWithTheServerDownEndsInTheConnectionMessage()
        {
            DeviceTree.LayStandardPC();
            Exception error = null;
            // The completed event's args carry the worker's error, so the test can check its type.
            EventHandler keepError = (sender, e) => error = ((RunWorkerCompletedEventArgs)e).Error;
            Scanner.ScanCompleted += keepError;
            // The port was just freed and nothing is expected to listen on it, so the server
            // requests fail.
            DriversScanner.ServerUrl.Value = "http://localhost:" + App.FreePort() + "/api/";
            MessageBoxes.Clear();
            try
            {
                Presenter.SystemScanPageClicked(SystemScan.Buttons.Scan);
                App.Wait(() => error != null, "The scan did not fail");
            }
            finally
            {
                // The test server URL and the handler are restored even if the wait fails, since
                // the scanner is shared.
                DriversScanner.ServerUrl.Value = App.Server.Url;
                Scanner.ScanCompleted -= keepError;
            }

            Assert.IsType<HTTPException>(error);
            Assert.Contains(MessageBoxes.Texts, text => text.Contains("make sure your internet connection is working"));
        }

        [Fact]
        public void ScanAreasDecideWhichDevicesAreScanned()
        {
            DeviceTree.Clear();
            DeviceTree.Add(@"ACPI\PNP0A08\0", "System", "PCI Express Root Complex", @"ACPI\PNP0A08", "1.0.0.0");
            // present is false, so no Control subkey is written and the device counts as
            // unplugged.
            DeviceTree.Add(@"USB\VID_0781&PID_5581\4C53", "DiskDrive", "SanDisk Ultra", @"USB\VID_0781&PID_5581", "1.0.0.0", present: false);
            DeviceTree.Add(@"HID\VID_045E&PID_0745\7&1", "HIDClass", "HID Keyboard Device", @"HID\VID_045E&PID_0745", "10.0.0.1", "Microsoft");

            // With these areas, none of the three devices may be scanned.
            DeviceTree.SetScanAreas(systemDevices: false, unplugged: false, brandedOnly: true);
            App.Scan();
            Assert.Empty(ScannedNames());

            // Opening every area brings all three devices back. They are compared after sorting,
            // so scan order does not matter.
            DeviceTree.SetScanAreas(systemDevices: true, unplugged: true, brandedOnly: false);
            App.Scan();
            Assert.Equal(new[] { "HID Keyboard Device", "PCI Express Root Complex", "SanDisk Ultra" }, ScannedNames().OrderBy(name => name));
        }

        private static string[] ScannedNames()
        {
            // Flattens the last pushed categories into their drivers' names.
            return App.LastModel("DriversCategoryModel")["DriverCategories"]
                .SelectMany(category => category["Drivers"]).Select(driver => (string)driver["Name"]).ToArray();
        }

        [Fact]
        public void PauseResumeAndStopFollowTheScanner()
        {
            DeviceTree.LayStandardPC();
            // Paused as soon as it starts, so the scan waits before its first device.
            EventHandler pauseAtStart = (sender, e) => Presenter.SystemScanPageClicked(SystemScan.Buttons.Pause);
            Scanner.ScanStarted += pauseAtStart;
            Presenter.SystemScanPageClicked(SystemScan.Buttons.Scan);

            // Navigation is refused while a scan is running or paused.
            Assert.False(Presenter.IsAllowedNavigationToPage());
            // A second Scan click on the paused scan must neither restart nor resume it. After 300
            // ms the state is still Paused and no finished summary exists.
            Presenter.SystemScanPageClicked(SystemScan.Buttons.Scan);
            Thread.Sleep(300);
            Assert.Equal((int)ScannerStatus.Paused, State());
            Assert.DoesNotContain(App.Models(), model => model.Item1 == "ScanSummaryModel" && (int)model.Item3["ScannerState"] == (int)ScannerStatus.ScanComplete);

            // Resume pushes Scanning at once, and then the scan runs to completion.
            Presenter.SystemScanPageClicked(SystemScan.Buttons.Resume);
            Assert.Equal((int)ScannerStatus.Scanning, State());
            App.WaitForModel("ScanSummaryModel", summary => (int)summary["ScannerState"] == (int)ScannerStatus.ScanComplete);

            bool aborted = false;
            Scanner.ScanAborted += (sender, e) => aborted = true;
            App.Mark();
            Presenter.SystemScanPageClicked(SystemScan.Buttons.Scan);
            // The pause hook is removed only after Scan was clicked, so this scan may already be
            // paused when Stop arrives. Stop has to end it as Aborted either way.
            Scanner.ScanStarted -= pauseAtStart;
            Presenter.SystemScanPageClicked(SystemScan.Buttons.Stop);

            App.WaitForModel("ProgressModel", progress => (int)progress["State"] == (int)ScannerStatus.Aborted);
            Assert.True(aborted);
            Assert.True(Presenter.IsAllowedNavigationToPage());
        }

        [Fact]
        public void IgnoringADriverDropsItFromTheCountsAndSelectsTheNext()
        {
            DeviceTree.LayStandardPC();
            DeviceTree.SetScanAreas(systemDevices: false, unplugged: true, brandedOnly: true);
            App.Scan();
            App.Mark();

            // Ignoring the outdated adapter drops OutOfDate from 1 to 0 and leaves Missing at 1.
            Presenter.IgnoreDriverClicked("Intel(R) Ethernet Connection", NetAdapter);

            JToken summary = App.LastModel("ScanSummaryModel");
            Assert.Equal("0", (string)summary["OutOfDate"]);
            Assert.Equal("1", (string)summary["Missing"]);
            // The selectDriver push names the next driver, the receiver with no driver.
            Assert.Equal("USB Receiver", (string)App.LastModel("DriversCategoryModel", "selectDriver")["Name"]);
        }

        [Fact]
        public void OverviewShowsTheLastScansNumbers()
        {
            DeviceTree.LayStandardPC();
            DeviceTree.SetScanAreas(systemDevices: false, unplugged: true, brandedOnly: true);
            App.Scan();
            App.Mark();

            Presenter.NavigateCompleted("/opt/valvoza/WebUI/en/overview.html");

            // Two issues, the outdated adapter and the missing receiver, and none corrected yet.
            Assert.Equal(2, (int)App.Calls("UpdateSummaryTotalIssues").Single().Arguments[0]);
            Assert.Equal(0, (int)App.Calls("UpdateTotalIssuesCorrected").Single().Arguments[0]);
            Assert.Equal("Some of your drivers need to be updated.", (string)App.Calls("UpdateSystemStatus").Single().Arguments[0]);
            // The fourth argument is the processor name that App wrote into the test registry.
            Assert.Equal("Test CPU 3.0GHz", (string)App.Calls("UpdateSystemInformation").Single().Arguments[3]);
        }
    }
}
