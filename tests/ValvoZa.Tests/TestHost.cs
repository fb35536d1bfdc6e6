using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Moq;
using Newtonsoft.Json.Linq;
using ValvoZa.DW.MVP;
using ValvoZa.DW.Scanner;
using ValvoZa.DW.UI.Pages;
using ValvoZa.DW.UI.Toasters;
using Xunit;

// The program keeps its pages and settings in static singletons, so the tests share one
// application and run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValvoZa.Tests
{
    /// <summary>
    /// Every test class derives from this, so the shared application exists before a test runs.
    /// </summary>
    public abstract class AppTest
    {
        protected AppTest()
        {
            App.Mark();
        }

        protected static Mock<IMainView> View { get { return App.View; } }
        protected static Presenter Presenter { get { return App.Presenter; } }
    }

    /// <summary>
    /// One application as Program starts it, on a mock main window, with the driver server's
    /// stand-in on a loopback port, a registry of its own, and a fresh settings.xml.
    /// </summary>
    internal static class App
    {
        public static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly Mock<IMainView> View = new Mock<IMainView>();
        public static readonly DriverServer.Server Server;
        public static readonly Presenter Presenter;

        static App()
        {
            // BackgroundWorker events come back through the thread's synchronization context; the
            // tests have no message loop, so they take the thread pool's.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            MessageBoxes.Start();

            string registry = Path.Combine(Folder, "registry");
            if (Directory.Exists(registry))
                Directory.Delete(registry, true);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
            // SystemInfo falls back to the registry for the processor where WMI is missing.
            using (RegistryKey cpu = Registry.LocalMachine.CreateSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0"))
                cpu.SetValue("ProcessorNameString", "Test CPU 3.0GHz");

            File.WriteAllText(Path.Combine(Folder, "settings.xml"), "<Settings><GeneralSettings><Language>en</Language></GeneralSettings></Settings>");
            foreach (string log in new[] { "feedback.log", "support.log", "schtasks.bin" })
                File.Delete(Path.Combine(Folder, log));

            Server = new DriverServer.Server("http://localhost:" + FreePort() + "/api/", Folder);
            Server.Start();
            DriversScanner.ServerUrl.Value = Server.Url;

            View.SetupAllProperties();
            ToastersManager.GetInstance().SetNotifyIcon(new NotifyIcon());
            Presenter = new Presenter(View.Object);
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static int _mark;

        /// <summary>
        /// Later look-ups see only what the view got after this point.
        /// </summary>
        public static void Mark()
        {
            _mark = View.Invocations.Count;
        }

        public static IEnumerable<IInvocation> Calls(string method)
        {
            return View.Invocations.ToArray().Skip(_mark).Where(call => call.Method.Name == method);
        }

        /// <summary>
        /// The models pushed to the pages since the mark, as (model, method, data).
        /// </summary>
        public static IEnumerable<Tuple<string, string, JToken>> Models()
        {
            return Calls("InvokeObjectMethodOnIFrameDomain").Concat(Calls("InvokeObjectMethodOnDomain")).Select(call => Tuple.Create(
                (string)call.Arguments[1], (string)call.Arguments[2],
                string.IsNullOrEmpty((string)call.Arguments[3]) ? null : JToken.Parse((string)call.Arguments[3])));
        }

        public static JToken LastModel(string model, string method = "set")
        {
            return Models().Where(m => m.Item1 == model && m.Item2 == method).Select(m => m.Item3).LastOrDefault();
        }

        /// <summary>
        /// Waits for a model pushed since the mark that satisfies the condition.
        /// </summary>
        public static JToken WaitForModel(string model, Func<JToken, bool> condition, string method = "set")
        {
            JToken found = null;
            Wait(() => (found = Models().Where(m => m.Item1 == model && m.Item2 == method).Select(m => m.Item3).LastOrDefault(condition)) != null,
                model + " never came");
            return found;
        }

        public static void Wait(Func<bool> condition, string failure, int timeout = 20000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeout);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, failure);
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Runs a full scan from the System Scan page and returns its summary.
        /// </summary>
        public static JToken Scan()
        {
            Mark();
            Presenter.SystemScanPageClicked(SystemScan.Buttons.Scan);
            return WaitForModel("ScanSummaryModel", summary => (int)summary["ScannerState"] == (int)ScannerStatus.ScanComplete);
        }

        /// <summary>
        /// A private field of the program's objects, for what the mock window cannot see.
        /// </summary>
        public static T Field<T>(object target, string name)
        {
            return (T)FindField(target, name).GetValue(target);
        }

        public static void SetField(object target, string name, object value)
        {
            FindField(target, name).SetValue(target, value);
        }

        private static FieldInfo FindField(object target, string name)
        {
            FieldInfo field = null;
            for (Type type = target.GetType(); field == null; type = type.BaseType)
                field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);

            return field;
        }
    }

    /// <summary>
    /// The program tells the user everything with MessageBox.Show; under Mono this closes each
    /// box as it opens and keeps its text.
    /// </summary>
    internal static class MessageBoxes
    {
        private static readonly List<string> Shown = new List<string>();

        public static void Start()
        {
            new Thread(CloseEachBox) { IsBackground = true }.Start();
        }

        public static void Clear()
        {
            lock (Shown)
                Shown.Clear();
        }

        public static string[] Texts
        {
            get
            {
                lock (Shown)
                    return Shown.ToArray();
            }
        }

        public static void WaitFor(string text)
        {
            App.Wait(() => Texts.Any(shown => shown.Contains(text)), "No message box said: " + text);
        }

        private static void CloseEachBox()
        {
            var closing = new HashSet<Form>();
            while (true)
            {
                Form[] forms;
                try
                {
                    forms = Application.OpenForms.Cast<Form>().ToArray();
                }
                catch (InvalidOperationException)
                {
                    continue;
                }

                foreach (Form box in forms.Where(form => form.GetType().FullName == "System.Windows.Forms.MessageBox+MessageBoxForm"))
                {
                    if (!box.IsHandleCreated || !closing.Add(box))
                        continue;

                    lock (Shown)
                        Shown.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box));
                    box.BeginInvoke(new Action(box.Close));
                }

                Thread.Sleep(20);
            }
        }
    }

    /// <summary>
    /// Lays devices in the registry as Windows keeps them: Enum\enumerator\device\instance, and
    /// the installed driver under Control\Class.
    /// </summary>
    internal static class DeviceTree
    {
        private const string EnumPath = @"SYSTEM\CurrentControlSet\Enum\";
        private const string ClassPath = @"SYSTEM\CurrentControlSet\Control\Class\";

        private static int _drivers;

        public static void Clear()
        {
            Registry.LocalMachine.DeleteSubKeyTree(@"SYSTEM\CurrentControlSet", false);
        }

        public static void Add(string instanceId, string deviceClass, string name, string hardwareId,
            string driverVersion = null, string provider = "Vendor", bool present = true)
        {
            using (RegistryKey device = Registry.LocalMachine.CreateSubKey(EnumPath + instanceId))
            {
                device.SetValue("HardwareID", new[] { hardwareId + "&REV_0001", hardwareId }, RegistryValueKind.MultiString);
                device.SetValue("Class", deviceClass);
                device.SetValue("DeviceDesc", "@oem1.inf,%desc%;" + name);
                if (present)
                    device.CreateSubKey("Control").Close();

                if (driverVersion == null)
                    return;

                string driver = @"{4d36e972-e325-11ce-bfc1-08002be10318}\" + (++_drivers).ToString("0000");
                device.SetValue("Driver", driver);
                using (RegistryKey driverKey = Registry.LocalMachine.CreateSubKey(ClassPath + driver))
                {
                    driverKey.SetValue("DriverVersion", driverVersion);
                    driverKey.SetValue("DriverDate", "6-21-2020");
                    driverKey.SetValue("ProviderName", provider);
                }
            }
        }

        /// <summary>
        /// An outdated network adapter, a USB receiver with no driver, a current sound card (all
        /// three in the stand-in's catalogue) and a system device.
        /// </summary>
        public static void LayStandardPC()
        {
            Clear();
            Add(@"PCI\VEN_8086&DEV_15B8\3&11583659&0&C8", "Net", "Intel(R) Ethernet Connection", @"PCI\VEN_8086&DEV_15B8", "12.15.22.6", "Intel");
            Add(@"USB\VID_046D&PID_C52B\5&2a3e", "USB", "USB Receiver", @"USB\VID_046D&PID_C52B");
            Add(@"HDAUDIO\FUNC_01&VEN_10EC&DEV_0269\4&1", "MEDIA", "Realtek High Definition Audio", @"HDAUDIO\FUNC_01&VEN_10EC&DEV_0269", "6.0.9273.1", "Realtek");
            Add(@"ACPI\PNP0C0C\2&daba3ff&1", "System", "ACPI Power Button", @"ACPI\PNP0C0C", "10.0.19041.1", "(Standard system devices)");
        }

        /// <summary>
        /// The scan areas as the settings page sends them.
        /// </summary>
        public static void SetScanAreas(bool systemDevices, bool unplugged, bool brandedOnly)
        {
            SettingsPage.Sync("set", "ScanAreas", new JObject(
                new JProperty("IncludeSystemDevices", systemDevices),
                new JProperty("IncludeUnplugged", unplugged),
                new JProperty("IncludeBrandedDriversOnly", brandedOnly),
                new JProperty("DownloadFolder", "")).ToString());
        }
    }
}
