/*
 * Tests that device events and launch scans end in the expected install or update toaster, checked
 * through the toaster currently shown by the toasters manager and its JSON payload. WaitForToaster
 * polls the manager's private visible-toaster field, and Offered reads the driver names out of
 * that toaster's payload. Each test lays out a device tree before raising events or starting a
 * scan.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using ValvoZa.DW.Scanner;
using ValvoZa.DW.Toasters;
using ValvoZa.DW.UI.Toasters;
using Xunit;

namespace ValvoZa.Tests
{
    public class ToasterTests : AppTest
    {
        private static BaseToaster WaitForToaster<T>(BaseToaster previous = null) where T : BaseToaster
        {
            BaseToaster toaster = null;
            // The assignment inside the lambda keeps the toaster seen on the last poll. Passing
            // previous makes the wait skip a toaster already checked, so a second toaster of the
            // same type must appear.
            App.Wait(() => (toaster = App.Field<BaseToaster>(ToastersManager.GetInstance(), "_currentVisibleToaster")) is T && toaster != previous, typeof(T).Name + " never showed");
            return toaster;
        }

        private static string[] Offered(BaseToaster toaster)
        {
            JToken model = JToken.Parse(App.Field<string>(toaster, "JsonData"));
            // An array payload yields each entry's Name; a single object yields a one-element
            // array.
            return (model is JArray ? model.Select(driver => (string)driver["Name"]) : new[] { (string)model["Name"] }).ToArray();
        }

        [Fact]
        public void EachPluggedUsbDeviceIsScannedAndOfferedInItsOwnInstallToaster()
        {
            DeviceTree.LayStandardPC();

            // Raise uses the "+= null" subscription to pick which event to fire; the string is the
            // plugged device's interface path.
            View.Raise(view => view.DeviceDetectedEvent += null, @"\\?\USB#VID_046D&PID_C52B#5&2a3e#{a5dcbf10-6530-11d2-901f-00c04fb951ed}");

            BaseToaster toaster = WaitForToaster<InstallAvailable>();
            Assert.Equal(new[] { "USB Receiver" }, Offered(toaster));
            Assert.True((bool)JToken.Parse(App.Field<string>(toaster, "JsonData"))["IsDetectedUSBDevice"]);

            // A second device that needs a driver gets its own toaster.
            DeviceTree.Add(@"USB\VID_0A12&PID_0001\6&1b2c", "Bluetooth", "Bluetooth Adapter", @"USB\VID_0A12&PID_0001");
            View.Raise(view => view.DeviceDetectedEvent += null, @"\\?\USB#VID_0A12&PID_0001#6&1b2c#{a5dcbf10-6530-11d2-901f-00c04fb951ed}");

            // Passing the first toaster forces a new toaster instead of accepting the one still
            // visible.
            Assert.Equal(new[] { "Bluetooth Adapter" }, Offered(WaitForToaster<InstallAvailable>(toaster)));
        }

        [Fact]
        public void DailyScanStaysHiddenAndOffersTheUpdatesNotDismissed()
        {
            DeviceTree.LayStandardPC();
            DeviceTree.Add(@"PCI\VEN_8086&DEV_15B8\3&11583659&0&D0", "Net", "Intel(R) Ethernet Connection #2", @"PCI\VEN_8086&DEV_15B8", "12.15.22.6", "Intel");
            DeviceTree.SetScanAreas(systemDevices: false, unplugged: true, brandedOnly: true);
            // Dismissing this driver must keep it out of the names offered below.
            Dismissed.Instance.Dismiss(new Driver { Category = DriverCategory.NetAdapter, Name = "Intel(R) Ethernet Connection #2" });
            App.SetField(Presenter, "_isMainPageLoaded", false);

            Presenter.StartScanOnLaunch(true);
            Presenter.NavigateCompleted("/opt/valvoza/WebUI/en/main.html");

            BaseToaster toaster = WaitForToaster<UpdatesAvailable>();
            // Names are sorted so the payload's order does not matter.
            Assert.Equal(new[] { "Intel(R) Ethernet Connection", "USB Receiver" }, Offered(toaster).OrderBy(name => name));
            // No ShowWindowInFront call means the daily scan kept the window hidden.
            Assert.Empty(App.Calls("ShowWindowInFront"));

            // A daily scan with nothing to offer ends the daily mode too.
            DeviceTree.Clear();
            DeviceTree.Add(@"HDAUDIO\FUNC_01&VEN_10EC&DEV_0269\4&1", "MEDIA", "Realtek High Definition Audio", @"HDAUDIO\FUNC_01&VEN_10EC&DEV_0269", "6.0.9273.1", "Realtek");
            Presenter.StartScanOnLaunch(true);

            // Polls the manager's flag until it clears after the second launch scan.
            App.Wait(() => !ToastersManager.GetInstance().IsDailySecretScan, "The next scan would still count as the daily one");
        }
    }
}
