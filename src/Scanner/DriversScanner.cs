/*
 * Lists every device instance under the registry's Enum key and reads each one's hardware ids,
 * setup class, names and installed driver details, filtering by the scan-area settings on a full
 * scan. It then sends all devices to the driver server in one request and marks each as missing,
 * out of date or installed against the returned catalogue. Scans and fixes both run on a
 * BackgroundWorker made by NewWorker, and _worker always holds the latest one, so Stop and
 * CancelFix act on whichever operation started last. Pause, Resume and Stop talk to the scan loop
 * only through _resumed and the worker's cancellation flag, and the completion handlers set the
 * final ScannerStatus and raise the matching event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Microsoft.Win32;
using Newtonsoft.Json;
using ValvoZa.DW.Helper;
using ValvoZa.DW.Settings;
using ValvoZa.DW.UserSettings;
using ValvoZa.DW.Utils;

namespace ValvoZa.DW.Scanner
{
    /// <summary>
    /// Reads the PC's devices and their drivers from the registry, asks the driver database server
    /// for the latest driver of each, and downloads and runs a driver package on request. Scans and
    /// fixes run on a background worker; their events come back on the thread that started them.
    /// </summary>
    public class DriversScanner
    {
        #region Constants

        /// <summary>
        /// Read under HKEY_LOCAL_MACHINE and nested three levels deep, as enumerator, device and
        /// instance.
        /// </summary>
        private const string EnumPath = @"SYSTEM\CurrentControlSet\Enum";
        /// <summary>
        /// A device's Driver value names a subkey under this key, which holds DriverVersion,
        /// DriverDate and ProviderName for the installed driver.
        /// </summary>
        private const string ClassPath = @"SYSTEM\CurrentControlSet\Control\Class";

        /// <summary>
        /// Installed driver dates are written M-d-yyyy in the registry; the server writes its own
        /// as yyyy-MM-dd.
        /// </summary>
        private static readonly string[] DateFormats = { "M-d-yyyy", "M/d/yyyy", "yyyy-MM-dd" };

        /// <summary>
        /// Device setup class names (the device's Class value) and the category each one shows in.
        /// </summary>
        private static readonly Dictionary<string, DriverCategory> Categories = new Dictionary<string, DriverCategory>(StringComparer.OrdinalIgnoreCase)
        {
            { "Biometric", DriverCategory.Biometric },
            { "Bluetooth", DriverCategory.Bluetooth },
            { "CDROM", DriverCategory.CdRom },
            { "Display", DriverCategory.Display },
            { "DiskDrive", DriverCategory.DiskDrives },
            { "fdc", DriverCategory.Floppy },
            { "FloppyDisk", DriverCategory.Floppy },
            { "1394", DriverCategory.FireWire },
            { "SCSIAdapter", DriverCategory.HardDiskController },
            { "hdc", DriverCategory.HardDiskController },
            { "HIDClass", DriverCategory.Hid },
            { "Image", DriverCategory.Imaging },
            { "Infrared", DriverCategory.Infrared },
            { "Keyboard", DriverCategory.Keyboards },
            { "Modem", DriverCategory.Modem },
            { "MultiFunction", DriverCategory.Multifunction },
            { "Mouse", DriverCategory.Mouse },
            { "MTD", DriverCategory.MemoryTechnologyDriver },
            { "Net", DriverCategory.NetAdapter },
            { "PCMCIA", DriverCategory.Pcmcia },
            { "Ports", DriverCategory.Ports },
            { "Printer", DriverCategory.Printers },
            { "SDHost", DriverCategory.SdHostAdapter },
            { "MEDIA", DriverCategory.SoundVideoGameControllers },
            { "SmartCardReader", DriverCategory.SmartCardReader },
            { "System", DriverCategory.SystemDevices },
            { "TapeDrive", DriverCategory.TapeDrive },
            { "USB", DriverCategory.UsbDevices },
            { "WCEUSBS", DriverCategory.WinCEUsbDevices },
            { "WPD", DriverCategory.WindowsPortableDevices },
            { "Monitor", DriverCategory.Monitors },
            { "Processor", DriverCategory.Processors },
            { "PrintQueue", DriverCategory.PrintQueues },
        };

        #endregion

        #region Fields and Properties

        /// <summary>
        /// Base URL of the driver database server (the maker's); the setting points the scanner at
        /// another one.
        /// </summary>
        public static PersistentValue ServerUrl = new PersistentValue("ServerUrl", "Scanner", "https://drivers.example/api/");

        /// <summary>
        /// Reset while paused; the scan waits on it between devices.
        /// </summary>
        private readonly ManualResetEvent _resumed = new ManualResetEvent(true);
        /// <summary>
        /// Replaced by each RunScan and FixDriver. Stop's and CancelFix's status checks keep them
        /// from using it before any operation has started.
        /// </summary>
        private BackgroundWorker _worker;
        /// <summary>
        /// Set by FixDriver and read only by OnFixCompleted, which records the fix result on this
        /// object.
        /// </summary>
        private Driver _driverUnderFix;

        /// <summary>
        /// Pending until the first scan. RunScan sets Scanning, Pause and Resume switch between
        /// Scanning and Paused, and the completion handlers set the end state.
        /// </summary>
        public ScannerStatus ScannerStatus { get; private set; }
        public bool IsSingleDeviceScan { get; private set; }
        /// <summary>
        /// Keyed by category, and a category with no drivers has no key at all. Start replaces the
        /// dictionary, while a single-device scan merges into the existing one.
        /// </summary>
        public Dictionary<DriverCategory, List<Driver>> DetectedDrivers { get; private set; }
        /// <summary>
        /// Both image paths are copied from the server reply after every successful scan, including
        /// single-device scans.
        /// </summary>
        public string SystemImagePath { get; private set; }
        public string LandingPageImagePath { get; private set; }

        public event EventHandler ScanStarted;
        public event EventHandler ScanAborted;
        public event EventHandler ScanCompleted;
        public event EventHandler FixStarted;
        public event EventHandler FixCompleted;
        public event EventHandler FixAborted;
        /// <summary>
        /// Every worker forwards its progress here. For a scan the value is the percentage of
        /// devices read, and for a fix it is the percentage of bytes downloaded.
        /// </summary>
        public event ProgressChangedEventHandler ScanProgressCallback;

        /// <summary>
        /// One catalogue driver from the server. Json.NET fills it by matching property names.
        /// </summary>
        private class CatalogEntry
        {
            public string Version { get; set; }
            public string Date { get; set; }
            public string Url { get; set; }
            public string Image { get; set; }
            public string LandingImage { get; set; }
        }

        /// <summary>
        /// The server's reply: the latest driver per matched hardware id.
        /// </summary>
        private class CatalogReply
        {
            public string SystemImage { get; set; }
            public string LandingPageImage { get; set; }
            /// <summary>
            /// Keyed by hardware id. AskServer rebuilds this dictionary with a case-insensitive
            /// comparer before Classify uses it.
            /// </summary>
            public Dictionary<string, CatalogEntry> Drivers { get; set; }
        }

        /// <summary>
        /// Carries the worker's output through DoWorkEventArgs.Result to OnScanCompleted.
        /// </summary>
        private class ScanResult
        {
            public List<Driver> Drivers;
            public CatalogReply Reply;
        }

        #endregion

        public DriversScanner()
        {
            ScannerStatus = ScannerStatus.Pending;
            // Starts empty, so pages can read it before any scan has run.
            DetectedDrivers = new Dictionary<DriverCategory, List<Driver>>();
        }

        #region Scan

        public void Start()
        {
            IsSingleDeviceScan = false;
            // A full scan discards all earlier results. ScanDevice, by contrast, keeps them and
            // merges into them.
            DetectedDrivers = new Dictionary<DriverCategory, List<Driver>>();
            RunScan(null);
        }

        /// <summary>
        /// Scans the one device behind a device interface path, such as a USB device that was just
        /// plugged in, and adds it to the detected drivers; only that device keeps
        /// IsDetectedUSBDevice.
        /// </summary>
        public void ScanDevice(string deviceUniqueId)
        {
            IsSingleDeviceScan = true;
            foreach (List<Driver> drivers in DetectedDrivers.Values)
                drivers.ForEach(driver => driver.IsDetectedUSBDevice = false);
            // A non-null argument makes DoScan read only this one device and skip the scan-area
            // filters.
            RunScan(InstanceIdFromInterfacePath(deviceUniqueId));
        }

        public void Stop()
        {
            if (ScannerStatus != ScannerStatus.Scanning && ScannerStatus != ScannerStatus.Paused)
                return;

            // CancelAsync only raises the worker's flag. Set then frees a paused worker blocked in
            // IsStopped so it can see the flag and return; without it a paused scan would never
            // end. The status turns Aborted later, in OnScanCompleted.
            _worker.CancelAsync();
            _resumed.Set();
        }

        public void Pause()
        {
            if (ScannerStatus != ScannerStatus.Scanning)
                return;

            // The status changes at once, but the worker halts only at its next IsStopped check.
            // The device being read, or the server request in progress, finishes first.
            ScannerStatus = ScannerStatus.Paused;
            _resumed.Reset();
        }

        public void Resume()
        {
            if (ScannerStatus != ScannerStatus.Paused)
                return;

            ScannerStatus = ScannerStatus.Scanning;
            // Setting the event releases the worker from its WaitOne in IsStopped.
            _resumed.Set();
        }

        public void IgnoreDriver(Driver driver)
        {
            driver.Ignore = true;
        }

        /// <summary>
        /// ScanStarted is raised before the worker runs, so its handlers see the scan's first state.
        /// </summary>
        private void RunScan(string instanceId)
        {
            ScannerStatus = ScannerStatus.Scanning;
            // Clears any pause left over from an earlier scan, so the new worker does not block at
            // its first check.
            _resumed.Set();
            _worker = NewWorker(DoScan, OnScanCompleted);
            Raise(ScanStarted, EventArgs.Empty);
            _worker.RunWorkerAsync(instanceId);
        }

        /// <summary>
        /// The argument is the instance id of a single device, or null for every device.
        /// </summary>
        private void DoScan(object sender, DoWorkEventArgs e)
        {
            var worker = (BackgroundWorker)sender;
            string instanceId = (string)e.Argument;
            // Instance ids are listed on the worker thread, so the registry walk does not hold up
            // the caller.
            List<string> instances = instanceId == null ? ReadInstanceIds() : new List<string> { instanceId };
            var drivers = new List<Driver>();

            for (int i = 0; i < instances.Count; i++)
            {
                if (IsStopped(worker, e))
                    return;

                // Scan areas are applied only on a full scan. A single plugged-in device is kept
                // whenever it has hardware ids.
                Driver driver = ReadDevice(instances[i], instanceId == null);
                if (driver != null)
                    drivers.Add(driver);

                // Integer division: with 250 instances, the first device reports 1*100/250 = 0 and
                // the last reports 100.
                worker.ReportProgress((i + 1) * 100 / instances.Count);
            }

            // Checked again after the loop and after the server call, so a Stop or Pause during
            // the request takes effect before classifying. An exception from AskServer ends the
            // work and reaches OnScanCompleted as e.Error.
            if (IsStopped(worker, e))
                return;

            CatalogReply reply = AskServer(drivers);
            if (IsStopped(worker, e))
                return;

            // Classification runs on the worker thread, so drivers arrive in Merge with their
            // ScanState already set.
            foreach (Driver driver in drivers)
                Classify(driver, reply.Drivers);

            e.Result = new ScanResult { Drivers = drivers, Reply = reply };
        }

        /// <summary>
        /// Waits while the scan is paused; true, with the work marked cancelled, once Stop was asked.
        /// </summary>
        private bool IsStopped(BackgroundWorker worker, DoWorkEventArgs e)
        {
            // Returns at once unless paused; while paused it blocks until Resume or Stop sets the
            // event. Setting e.Cancel makes RunWorkerCompleted report Cancelled.
            _resumed.WaitOne();
            e.Cancel = worker.CancellationPending;
            return e.Cancel;
        }

        /// <summary>
        /// A failed scan ends as Aborted and raises ScanCompleted, whose Error holds the failure.
        /// </summary>
        private void OnScanCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A cancelled scan raises only ScanAborted, not ScanCompleted, and leaves
            // DetectedDrivers as it was.
            if (e.Cancelled)
            {
                ScannerStatus = ScannerStatus.Aborted;
                Raise(ScanAborted, e);
                return;
            }

            // Result is read only when there is no error, because
            // RunWorkerCompletedEventArgs.Result throws when Error is set or the work was
            // cancelled.
            if (e.Error == null)
                Merge((ScanResult)e.Result);

            ScannerStatus = e.Error == null ? ScannerStatus.ScanComplete : ScannerStatus.Aborted;
            Raise(ScanCompleted, e);
        }

        private void Merge(ScanResult result)
        {
            foreach (Driver driver in result.Drivers)
            {
                // On a single-device scan, any earlier entry with the same DeviceId, in any
                // category, is removed first, so a rescanned device replaces its old entry instead
                // of appearing twice.
                if (IsSingleDeviceScan)
                {
                    driver.IsDetectedUSBDevice = true;
                    foreach (List<Driver> drivers in DetectedDrivers.Values)
                        drivers.RemoveAll(d => string.Equals(d.DeviceId, driver.DeviceId, StringComparison.OrdinalIgnoreCase));
                }

                List<Driver> category;
                // A category list is created the first time one of its drivers arrives.
                if (!DetectedDrivers.TryGetValue(driver.Category, out category))
                    DetectedDrivers[driver.Category] = category = new List<Driver>();

                category.Add(driver);
            }

            SystemImagePath = result.Reply.SystemImage;
            LandingPageImagePath = result.Reply.LandingPageImage;
        }

        #endregion

        #region Devices

        /// <summary>
        /// Instance ids of every device under Enum: enumerator\device\instance.
        /// </summary>
        private static List<string> ReadInstanceIds()
        {
            var instances = new List<string>();
            // A key that is missing or cannot be opened yields no names, so that branch adds no
            // instances.
            foreach (string enumerator in SubKeyNames(EnumPath))
                foreach (string device in SubKeyNames(EnumPath + "\\" + enumerator))
                    foreach (string instance in SubKeyNames(EnumPath + "\\" + enumerator + "\\" + device))
                        instances.Add(enumerator + "\\" + device + "\\" + instance);

            return instances;
        }

        private static string[] SubKeyNames(string path)
        {
            // A null key gives an empty array. Any key that did open is closed before its names
            // are returned.
            RegistryKeyEx key = Reg64Utils.OpenRegKey(RegistryHive.LocalMachine, path, false);
            if (key == null)
                return new string[0];

            string[] names = key.GetSubKeyNames();
            key.Close();
            return names;
        }

        /// <summary>
        /// Null for a device with no hardware id, and, with applyScanAreas, for a device the scan
        /// areas leave out.
        /// </summary>
        private static Driver ReadDevice(string instanceId, bool applyScanAreas)
        {
            RegistryKeyEx device = Reg64Utils.OpenRegKey(RegistryHive.LocalMachine, EnumPath + "\\" + instanceId, false);
            // The key can be gone if the device was removed between listing and reading; the
            // device is then skipped.
            if (device == null)
                return null;

            try
            {
                // HardwareID is a multi-string value. A value of any other type becomes null
                // through the cast, and the device is skipped.
                string[] hardwareIds = device.GetValue("HardwareID") as string[];
                if (hardwareIds == null || hardwareIds.Length == 0)
                    return null;

                string driverKey = device.GetValue("Driver") as string;
                // With no Driver value or Class key, the installed version stays null, which
                // Classify reports as Missing.
                RegistryKeyEx driverInfo = string.IsNullOrEmpty(driverKey) ? null : Reg64Utils.OpenRegKey(RegistryHive.LocalMachine, ClassPath + "\\" + driverKey, false);
                // The name prefers FriendlyName and falls back to DeviceDesc. A class missing from
                // Categories maps to Unknown.
                var driver = new Driver
                {
                    Name = Description(device.GetValue("FriendlyName")) ?? Description(device.GetValue("DeviceDesc")),
                    Category = CategoryOf(device.GetValue("Class") as string),
                    DeviceId = instanceId,
                    HardwareIds = hardwareIds.ToList(),
                    Manufacturer = Description(device.GetValue("Mfg")),
                };

                string provider = null;
                if (driverInfo != null)
                {
                    driver.InstalledVersion = driverInfo.GetValue("DriverVersion") as string;
                    driver.InstalledDate = driverInfo.GetValue("DriverDate") as string;
                    // The provider is read only for the branded-drivers filter in IsInScanAreas.
                    provider = driverInfo.GetValue("ProviderName") as string;
                    driverInfo.Close();
                }

                // The filter runs after the Class key is read because IncludeBrandedDriversOnly
                // needs the provider name.
                if (applyScanAreas && !IsInScanAreas(driver, device, provider))
                    return null;

                return driver;
            }
            finally
            {
                // Closes the device key on every return after it opened, including the filtered
                // and hardware-id returns.
                device.Close();
            }
        }

        /// <summary>
        /// System devices only with IncludeSystemDevices, unplugged devices (no Control subkey)
        /// only with IncludeUnplugged, and with IncludeBrandedDriversOnly no installed driver whose
        /// provider is Microsoft.
        /// </summary>
        private static bool IsInScanAreas(Driver driver, RegistryKeyEx device, string provider)
        {
            // The settings are fetched for each device, so a change made during a scan applies to
            // the devices read after it.
            ScanAreas scanAreas = ScanAreas.GetInstance();

            if (driver.Category == DriverCategory.SystemDevices && !scanAreas.IncludeSystemDevices.Value)
                return false;

            if (!scanAreas.IncludeUnplugged.Value)
            {
                // The subkey is opened only to test that it exists and is closed straight away.
                RegistryKeyEx control = device.OpenSubKey("Control");
                if (control == null)
                    return false;

                control.Close();
            }

            // A device with no provider always passes. The match is a case-insensitive substring
            // test, so any provider name containing Microsoft is left out.
            return !(scanAreas.IncludeBrandedDriversOnly.Value && provider != null &&
                provider.IndexOf("Microsoft", StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Device texts may be indirect strings such as "@oem1.inf,%desc%;Logitech USB Receiver";
        /// the text after the last ';' is the one to show.
        /// </summary>
        private static string Description(object value)
        {
            string text = value as string;
            // With no ';', LastIndexOf gives -1 and Substring(0) returns the whole text. A
            // non-string value gives null, which lets Name fall back to DeviceDesc.
            return text == null ? null : text.Substring(text.LastIndexOf(';') + 1);
        }

        internal static DriverCategory CategoryOf(string deviceClass)
        {
            DriverCategory category;
            // The lookup ignores case. A null or unlisted class gives Unknown.
            return deviceClass != null && Categories.TryGetValue(deviceClass, out category) ? category : DriverCategory.Unknown;
        }

        /// <summary>
        /// \\?\USB#VID_046D&amp;PID_C52B#5&amp;2a3e#{interface class guid} names the device
        /// instance USB\VID_046D&amp;PID_C52B\5&amp;2a3e.
        /// </summary>
        internal static string InstanceIdFromInterfacePath(string interfacePath)
        {
            // Trace: TrimStart drops the leading backslashes and '?'. Splitting on '#' gives four
            // parts, and joining the first three with '\' drops the interface class guid.
            string[] parts = interfacePath.TrimStart('\\', '?').Split('#');
            return string.Join("\\", parts, 0, parts.Length - 1);
        }

        #endregion

        #region Driver server

        /// <summary>
        /// One request for every device; the reply holds the latest driver per matched hardware id.
        /// </summary>
        private static CatalogReply AskServer(List<Driver> drivers)
        {
            // Only DeviceId and HardwareIds are sent for each device, along with the Logger's
            // UUID.
            string request = JsonConvert.SerializeObject(new
            {
                UUID = Logger.UUID,
                Devices = drivers.Select(driver => new { driver.DeviceId, driver.HardwareIds })
            });
            // Only WebException is wrapped by Post. Any exception here propagates out of DoScan
            // and reaches OnScanCompleted as e.Error.
            string response = Post("drivers", request);

            CatalogReply reply;
            try
            {
                reply = JsonConvert.DeserializeObject<CatalogReply>(response);
            }
            catch (JsonException ex)
            {
                throw new APIException("The driver server's reply is not valid.", ex);
            }

            // A JSON body of null, or a reply without Drivers, throws here, so Classify never gets
            // a null catalogue.
            if (reply == null || reply.Drivers == null)
                throw new APIException("The driver server's reply holds no drivers.");

            // Lets hardware ids match whatever case the server used. Two keys that differ only by
            // case make this constructor throw ArgumentException.
            reply.Drivers = new Dictionary<string, CatalogEntry>(reply.Drivers, StringComparer.OrdinalIgnoreCase);
            return reply;
        }

        /// <summary>
        /// No installed driver is Missing; a newer driver in the catalogue is OutOfDate; anything
        /// else is Installed. The first hardware id that the catalogue knows gives the latest driver.
        /// </summary>
        private static void Classify(Driver driver, Dictionary<string, CatalogEntry> catalog)
        {
            CatalogEntry latest = null;
            // TryGetValue sets latest to null on each miss, so if no id matches, latest ends up
            // null rather than holding an earlier value.
            foreach (string hardwareId in driver.HardwareIds)
                if (catalog.TryGetValue(hardwareId, out latest))
                    break;

            if (latest != null)
            {
                driver.LatestVersion = latest.Version;
                driver.LatestDate = latest.Date;
                driver.Url = latest.Url;
                driver.ImagePath = latest.Image;
                driver.LandingImagePath = latest.LandingImage;
            }

            // Missing wins even when the catalogue has a driver. A device with no catalogue entry,
            // or whose entry is not newer, is Installed.
            if (string.IsNullOrEmpty(driver.InstalledVersion))
                driver.ScanState = DriverScanState.Missing;
            else if (latest != null && IsNewer(latest.Version, latest.Date, driver.InstalledVersion, driver.InstalledDate))
                driver.ScanState = DriverScanState.OutOfDate;
            else
                driver.ScanState = DriverScanState.Installed;
        }

        /// <summary>
        /// Versions are compared when both parse, e.g. 10.0 is newer than 9.2; otherwise the dates.
        /// </summary>
        internal static bool IsNewer(string latestVersion, string latestDate, string installedVersion, string installedDate)
        {
            Version latest, installed;
            // Comparing Version objects looks at Major first, so 10.0 beats 9.2 where a string
            // comparison would not. A single number such as "10" fails Version.TryParse and falls
            // through to the dates. Once both versions parse, the dates are never looked at.
            if (Version.TryParse(latestVersion, out latest) && Version.TryParse(installedVersion, out installed))
                return latest > installed;

            DateTime latestDay, installedDay;
            // If either date fails every format, the result is false, so the device counts as
            // Installed.
            return DateTime.TryParseExact(latestDate, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out latestDay) &&
                DateTime.TryParseExact(installedDate, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out installedDay) &&
                latestDay > installedDay;
        }

        /// <summary>
        /// Sends JSON to an end point of the driver server and returns its reply.
        /// </summary>
        private static string Post(string endPoint, string json)
        {
            try
            {
                // The end point is appended without a separator, so ServerUrl must end with '/',
                // as the default does. Only WebException is turned into HTTPException.
                return new RestClient(ServerUrl.Value + endPoint) { Method = HttpVerb.POST, PostData = json }.MakeRequest();
            }
            catch (WebException ex)
            {
                throw new HTTPException("The driver server could not be reached: " + ex.Message, ex);
            }
        }

        public void DriverFeedback(Driver driver, DriverFeedbackType feedbackType, string comment)
        {
            // Runs on the calling thread and sends the whole Driver object. An HTTPException is
            // not caught here and reaches the caller.
            Post("feedback", JsonConvert.SerializeObject(new { UUID = Logger.UUID, Type = feedbackType.ToString(), Comment = comment, Driver = driver }));
        }

        /// <summary>
        /// True when the server took the question.
        /// </summary>
        public bool SendQuestion(string userName, string userEmail, string message, string driverName)
        {
            try
            {
                // Only HTTPException is caught and logged; any other exception reaches the caller.
                Post("support", JsonConvert.SerializeObject(new { UUID = Logger.UUID, UserName = userName, UserEmail = userEmail, Message = message, DriverName = driverName }));
                return true;
            }
            catch (HTTPException ex)
            {
                Logger.Report("DriversScanner.SendQuestion", ex.Message, false);
                return false;
            }
        }

        /// <summary>
        /// The server end points, for /DumpConstants.
        /// </summary>
        public static List<string> DumpTrackers()
        {
            // Built the same way as in Post, so the listed URLs match the ones actually requested.
            return new List<string>
            {
                "Drivers: " + ServerUrl.Value + "drivers",
                "Feedback: " + ServerUrl.Value + "feedback",
                "Support: " + ServerUrl.Value + "support",
            };
        }

        #endregion

        #region Fix

        /// <summary>
        /// Downloads the driver's package into the download folder and runs it.
        /// </summary>
        public void FixDriver(Driver driver)
        {
            // FixStarted is raised, and the status set, before the download starts, so CancelFix
            // works as soon as FixDriver returns.
            ScannerStatus = ScannerStatus.DriverUpdateInProgress;
            _driverUnderFix = driver;
            _worker = NewWorker(DoFix, OnFixCompleted);
            Raise(FixStarted, EventArgs.Empty);
            _worker.RunWorkerAsync(driver);
        }

        public void CancelFix()
        {
            // Cancellation is checked after each buffer read and once before the setup runs. Once
            // setup has started, the worker waits for it to exit and is not interrupted.
            if (ScannerStatus == ScannerStatus.DriverUpdateInProgress)
                _worker.CancelAsync();
        }

        private void DoFix(object sender, DoWorkEventArgs e)
        {
            var worker = (BackgroundWorker)sender;
            var driver = (Driver)e.Argument;
            string folder = ScanAreas.GetInstance().DownloadFolder.Value;
            // An empty setting falls back to the temp folder.
            if (string.IsNullOrEmpty(folder))
                folder = Path.GetTempPath();

            // LocalPath leaves out the query, so a URL path ending in /pkg/setup.exe gives
            // setup.exe. A null or malformed Url throws here, outside the try, and reaches
            // OnFixCompleted as an error.
            string package = Path.Combine(folder, Path.GetFileName(new Uri(driver.Url).LocalPath));
            try
            {
                Directory.CreateDirectory(folder);
                using (WebResponse response = WebRequest.Create(driver.Url).GetResponse())
                using (Stream input = response.GetResponseStream())
                using (FileStream output = File.Create(package))
                {
                    var buffer = new byte[81920];
                    long done = 0;
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // On cancel, the using blocks close the partly written package and leave
                        // it on disk.
                        if (worker.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }

                        output.Write(buffer, 0, read);
                        done += read;
                        // ContentLength is -1 when the server sends none, and then no progress is
                        // reported. Worked example: 40960 of 163840 bytes gives 25.
                        if (response.ContentLength > 0)
                            worker.ReportProgress((int)(done * 100 / response.ContentLength));
                    }
                }
            }
            catch (WebException ex)
            {
                // Download and write failures become HTTPException and FileIOException. Other
                // exception types pass through unchanged to e.Error.
                throw new HTTPException("The driver could not be downloaded: " + ex.Message, ex);
            }
            catch (IOException ex)
            {
                throw new FileIOException("The driver could not be saved: " + ex.Message, ex);
            }

            // Catches a cancel that came after the last read, before the package is started.
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            try
            {
                // Shell execute opens the file through its file association, so a package that is
                // not an executable runs with its registered handler.
                using (Process setup = Process.Start(new ProcessStartInfo(package) { UseShellExecute = true }))
                {
                    setup.WaitForExit();
                }
            }
            catch (Win32Exception ex)
            {
                throw new FileIOException("The driver package could not be run: " + ex.Message, ex);
            }
        }

        private void OnFixCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                // A cancelled fix raises only FixAborted and leaves the driver's ScanState
                // unchanged.
                _driverUnderFix.FixState = DriverFixState.Aborted;
                ScannerStatus = ScannerStatus.FixAborted;
                Raise(FixAborted, e);
                return;
            }

            if (e.Error == null)
            {
                _driverUnderFix.FixState = DriverFixState.Success;
                _driverUnderFix.ScanState = DriverScanState.Updated;
            }
            else
            {
                // On failure ScanState is left as it was, while FixState records the failure.
                _driverUnderFix.FixState = DriverFixState.Failed;
            }

            // Both success and failure end as FixComplete; handlers tell them apart by FixState or
            // e.Error.
            ScannerStatus = ScannerStatus.FixComplete;
            Raise(FixCompleted, e);
        }

        #endregion

        #region Helpers

        private BackgroundWorker NewWorker(DoWorkEventHandler work, RunWorkerCompletedEventHandler completed)
        {
            // A new worker is built for each operation, so handlers from an earlier scan or fix
            // never fire for a later one.
            var worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            worker.DoWork += work;
            worker.ProgressChanged += (sender, e) =>
            {
                if (ScanProgressCallback != null)
                    ScanProgressCallback(this, e);
            };
            worker.RunWorkerCompleted += completed;
            return worker;
        }

        private void Raise(EventHandler handler, EventArgs e)
        {
            // Takes the event's current value, so an event with no subscribers raises nothing.
            if (handler != null)
                handler(this, e);
        }

        #endregion
    }
}
