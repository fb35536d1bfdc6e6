/*
 * Reads hardware and operating-system details from WMI into cached static strings shaped like JSON
 * fragments, and builds a short human-readable summary from them. The static constructor queries
 * the system, CPU, baseboard, OS and RAM classes up front. AssembleFriendlySystemInfo then filters
 * the OS, RAM and CPU strings and picks out caption, architecture, capacity and name values. BIOS,
 * disk, video and network strings are queried only when their property is first read. Vendor,
 * model and version come from separate WMI queries, and chassis type plus battery presence decide
 * IsLaptop.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;

using static ValvoZa.DW.UI.Pages.SystemScan;
using System.Text;

namespace ValvoZa.DW.Utils
{
    public class SystemInfo
    {
        #region Enums

        /// <summary>
        /// Numbered from 1 so that each member matches an integer code in the Win32_SystemEnclosure
        /// ChassisTypes array; Other is 1 and SealedCasePc is 24, which is why
        /// GetCurrentChassisType accepts only values 1 to 24.
        /// </summary>
        private enum ChassisTypes
        {
            Other = 0x1,
            Unknown,
            Desktop,
            LowProfileDesktop,
            PizzaBox,
            MiniTower,
            Tower,
            Portable,
            Laptop,
            Notebook,
            Handheld,
            DockingStation,
            AllInOne,
            SubNotebook,
            SpaceSaving,
            LunchBox,
            MainSystemChassis,
            ExpansionChassis,
            SubChassis,
            BusExpansionChassis,
            PeripheralChassis,
            StorageChassis,
            RackMountChassis,
            SealedCasePc
        }

        #endregion Enums

        #region Variables

        /// <summary>
        /// Cached WMI results shared by the properties below. An empty string counts as not yet
        /// read, so a query that yields nothing is run again on every access.
        /// </summary>
        static string cpu, bios, mb, vc, hdd, mac, os, ram, system;
        /// <summary>
        /// Set only by AssembleFriendlySystemInfo; it stays null if that method throws before
        /// assigning it.
        /// </summary>
        static SystemInformationData _systemInfo;
        /// <summary>
        /// Filled together by GetVendorModelAndVersion, which resets all three to empty before
        /// querying, so reading any one of them while it is empty refreshes all three.
        /// </summary>
        private static string _vendorName;
        private static string _modelName;
        private static string _systemVersion;
        #endregion Variables

        #region Properties

        /// <summary>
        /// Each lazy property here returns the cached string and calls the matching query only when
        /// the cache is null or empty.
        /// </summary>
        public static string CPU
        {
            get
            {
                if (string.IsNullOrEmpty(cpu))
                    cpu = CPU_ID();
                return cpu;
            }
        }

        public static string System
        {
            get
            {
                if (string.IsNullOrEmpty(system))
                    system = System_ID();
                return system;
            }
        }

        public static string BIOS
        {
            get
            {
                if (String.IsNullOrEmpty(bios))
                    bios = BIOS_ID();
                return bios;
            }
        }

        public static string MotherBoard
        {
            get
            {
                if (String.IsNullOrEmpty(mb))
                    mb = MotherBoard_ID();
                return mb;
            }
        }

        public static string VideoCard
        {
            get
            {
                if (String.IsNullOrEmpty(vc))
                    vc = VideoCard_ID();
                return vc;
            }
        }

        public static string HDD
        {
            get
            {
                if (String.IsNullOrEmpty(hdd))
                    hdd = HDD_ID();
                return hdd;
            }
        }

        public static string MAC
        {
            get
            {
                if (String.IsNullOrEmpty(mac))
                    mac = MAC_ID();
                return mac;
            }
        }

        public static string RAM
        {
            get
            {
                if (String.IsNullOrEmpty(ram))
                    ram = RAM_ID();
                return ram;
            }
        }

        public static string OS
        {
            get
            {
                if (String.IsNullOrEmpty(os))
                    os = OS_ID();
                return os;
            }
        }

        /// <summary>
        /// Returns whatever the static constructor assembled; it is never recomputed, so it
        /// reflects the values found at first use of the class.
        /// </summary>
        public static SystemInformationData FriendlySystemInfo { get { return _systemInfo; } }

        public static string VendorName
        {
            get
            {
                if (string.IsNullOrEmpty(_vendorName))
                {
                    GetVendorModelAndVersion();
                }

                return _vendorName;
            }
        }

        public static string ModelName
        {
            get
            {
                if (string.IsNullOrEmpty(_modelName))
                {
                    GetVendorModelAndVersion();
                }

                return _modelName;
            }
        }

        public static string SystemVersion
        {
            get
            {
                if (string.IsNullOrEmpty(_systemVersion))
                {
                    GetVendorModelAndVersion();
                }

                return _systemVersion;
            }
        }

        #endregion Properties

        /// <summary>
        /// Chassis codes 8, 9, 10 and 14 (Portable, Laptop, Notebook, SubNotebook) count as a
        /// laptop. Any other chassis still counts when Win32_Battery reports at least one instance.
        /// The chassis query runs first even when a battery would decide the result.
        /// </summary>
        public static bool IsLaptop()
        {
            ChassisTypes chassis = GetCurrentChassisType();
            return (chassis == ChassisTypes.Portable || chassis == ChassisTypes.Laptop || chassis == ChassisTypes.Notebook || chassis == ChassisTypes.SubNotebook || SystemHasBattery());
        }

        /// <summary>
        /// Runs once before first use of any static member. Collect must come first because the
        /// friendly summary reads the OS, RAM and CPU caches that it fills.
        /// </summary>
        static SystemInfo()
        {
            Collect();
            AssembleFriendlySystemInfo();
        }

        #region Methods

        /// <summary>
        /// Re-queries and overwrites five caches unconditionally, unlike the lazy getters; the
        /// BIOS, HDD, video card and MAC caches are left as they are.
        /// </summary>
        public static void Collect()
        {
            system = System_ID();
            cpu = CPU_ID();
            mb = MotherBoard_ID();
            os = OS_ID();
            ram = RAM_ID();
        }

        /// <summary>
        /// Every ID method below asks getInfo to use the property names themselves as captions,
        /// then collapses space runs; the label argument becomes the outer key, for example "CPU".
        /// </summary>
        private static string CPU_ID()
        {
            return RemoveSpaces(getInfo("Win32_Processor", new string[] { "Caption", "Name", "ProcessorID", "Manufacturer" }, "CPU", true));
        }

        private static string BIOS_ID()
        {
            return RemoveSpaces(getInfo("Win32_BIOS", new string[] { "Manufacturer", "SMBIOSBIOSVersion", "SerialNumber", "Version", "ReleaseDate", "IdentificationCode" }, "BIOS", true));
        }

        private static string HDD_ID()
        {
            return RemoveSpaces(getInfo("Win32_DiskDrive", new string[] { "Caption", "Model", "Manufacturer", "Signature", "DeviceID", "Size" }, "HDD", true));
        }

        private static string System_ID()
        {
            return RemoveSpaces(getInfo("Win32_ComputerSystem", new string[] { "Name", "Model", "Manufacturer", "OEMStringArray" }, "System", true));
        }

        private static string RAM_ID()
        {
            return RemoveSpaces(getInfo("Win32_PhysicalMemory", new string[] { "Caption", "Capacity", "Speed" }, "RAM", true));
        }

        private static string MotherBoard_ID()
        {
            return RemoveSpaces(getInfo("Win32_BaseBoard", new string[] { "Name", "Model", "Manufacturer", "Product", "SerialNumber", "OtherIdentifyingInfo" }, "MainBoard", true));
        }

        private static string VideoCard_ID()
        {
            return RemoveSpaces(getInfo("Win32_VideoController", new string[] { "Name", "VideoProcessor", "DeviceID", "DriverVersion", "AdapterRAM" }, "VideoCard", true));
        }

        private static string MAC_ID()
        {
            return RemoveSpaces(getInfo("Win32_NetworkAdapterConfiguration", new string[] { "Caption", "MACAddress" }, "MAC", true));
        }

        private static string OS_ID()
        {
            return RemoveSpaces(getInfo("Win32_OperatingSystem", new string[] { "Caption", "OSArchitecture", "OSLanguage", "Version", "ServicePackMajorVersion", "ServicePackMinorVersion", "BuildType", "CountryCode", "CurrentTimeZone", "Locale", "WindowsDirectory" }, "OS", true));
        }

        /// <summary>
        /// Returns the first non-empty value of wmiProperty across the class instances. When
        /// wmiMustBeTrue is given, only instances whose value for that property prints as "true" in
        /// any letter case are considered. A null property on an instance throws and is swallowed,
        /// so the loop moves to the next instance; the result is "" when nothing qualifies or the
        /// class query fails.
        /// </summary>
        private static string getID(string wmiClass, string wmiProperty, string wmiMustBeTrue = null)
        {
            try
            {
                ManagementClass mcSystemInformation = new ManagementClass(wmiClass);
                foreach (ManagementObject mo in mcSystemInformation.GetInstances())
                {
                    try
                    {
                        if (string.IsNullOrEmpty(wmiMustBeTrue))
                        {
                            var data = mo[wmiProperty].ToString();
                            if (!string.IsNullOrEmpty(data))
                                return data;
                        }
                        else
                        {
                            if (mo[wmiMustBeTrue].ToString().ToLower() == "true")
                            {
                                var data = mo[wmiProperty].ToString();
                                if (!string.IsNullOrEmpty(data))
                                    return data;
                            }
                        }
                    }
                    catch { }
                }
            }
            catch { }

            return "";
        }

        /// <summary>
        /// Return info about spec. Example : root\\CIMV2 Win32_Processor.
        /// </summary>
        /// <param name="wmiClass">Example: Win32_Processor, Win32_BIOS, Win32_DiskDrive, Win32_ComputerSystem, Win32_PhysicalMemory, Win32_BaseBoard, Win32_VideoController, Win32_NetworkAdapterConfiguration</param>
        private static string getInfo(string wmiClass, string[] wmiProperty, string wmiName, bool addCaptions = false)
        {
            // Passing the property array as its own captions makes every property appear under its
            // own name; without captions the overload below appends nothing for any property.
            if (addCaptions)
                return getInfo(wmiClass, wmiProperty, wmiProperty, wmiName);
            return getInfo(wmiClass, wmiProperty, null, wmiName);
        }

        /// <summary>
        /// Return info about spec. Example : root\\CIMV2 Win32_Processor.
        /// </summary>
        /// <param name="wmiClass">Example: Win32_Processor, Win32_BIOS, Win32_DiskDrive, Win32_ComputerSystem, Win32_PhysicalMemory, Win32_BaseBoard, Win32_VideoController, Win32_NetworkAdapterConfiguration</param>
        private static string getInfo(string wmiClass, string[] wmiProperties, string[] captions, string wmiName)
        {
            // Builds a JSON-like fragment: each WMI instance becomes { "Caption" : "value", ... },
            // string-array properties are written as a quoted list in brackets, and the instances
            // are joined with commas under the wmiName key.
            if (string.IsNullOrEmpty(wmiClass))
                return "";

            if (string.IsNullOrEmpty(wmiName))
                wmiName = "Unknown";

            if (wmiProperties == null || wmiProperties.Length < 1)
                return "";

            // A caption array of the wrong length is dropped rather than indexed past its end,
            // which leaves every property without a caption.
            if (captions != null && captions.Length != wmiProperties.Length)
                captions = null;

            var retList = new StringBuilder();
            // Starts at -1 and is raised once per finished instance, so after the loop 0 means
            // exactly one instance and the result is a bare object, while two or more instances
            // are wrapped in [ ]. For one CPU the result looks like "CPU" : { "Name" : "X", ... };
            // for two RAM modules it looks like "RAM" : [ { ... }, { ... } ].
            var numOfEntries = -1;
            try
            {
                ManagementClass mcSystemInformation = new ManagementClass(wmiClass);
                foreach (ManagementObject mo in mcSystemInformation.GetInstances())
                {
                    var entry = new StringBuilder();
                    for (int i = 0; i < wmiProperties.Length; i++)
                    {
                        try
                        {
                            // A property whose value is null makes GetType throw; the catch below
                            // skips just that property, so absent values are left out of the
                            // entry.
                            if (mo[wmiProperties[i]].GetType() == typeof(string[]))
                            {
                                if (captions != null)
                                {
                                    // This is array
                                    var data = (string[])mo[wmiProperties[i]];
                                    if (!string.IsNullOrEmpty(captions[i]))
                                    {
                                        var multiple = new StringBuilder();
                                        foreach (var single in data)
                                        {
                                            if (!string.IsNullOrEmpty(single))
                                                multiple.Append("\"" + single + "\", ");
                                        }
                                        // Drops the trailing ", " left by the last element; if no
                                        // element was non-empty, this throws and the inner catch
                                        // omits the whole property.
                                        multiple.Remove(multiple.Length - 2, 2);
                                        entry.Append("\"" + captions[i] + "\" : [" + multiple.ToString().Trim() + "], ");
                                    }
                                }
                            }

                            else
                            {
                                // This is "regular" item
                                var data = mo[wmiProperties[i]].ToString();
                                if (!string.IsNullOrEmpty(data) && captions != null && !string.IsNullOrEmpty(captions[i]))
                                {
                                    entry.Append("\"" + captions[i] + "\" : \"" + data.Trim() + "\", ");
                                }
                            }
                        }
                        catch
                        { }
                    }
                    // Trims the separator after the last pair. An instance that produced no pairs
                    // makes this throw into the outer catch, which ends the loop and keeps only
                    // the instances already appended.
                    entry.Remove(entry.Length - 2, 2);
                    numOfEntries++;
                    retList.Append("{ " + entry.ToString() + " }, ");
                }
                // Applies the same trailing-separator trim to the instance list. With zero
                // instances it throws, the catch swallows it, the counter is still -1, and the
                // result is the key followed by empty brackets.
                retList.Remove(retList.Length - 2, 2);
            }
            catch { }

            if (numOfEntries == 0)
                return "\"" + wmiName + "\" : " + retList.ToString();
            else
                return "\"" + wmiName + "\" : [ " + retList.ToString() + " ]";
        }

        /// <summary>
        /// Each piece is already a "Key" : value fragment, so joining them with commas inside
        /// braces gives a single JSON-like object; the OS part comes from OSVersionInfo rather than
        /// the WMI OS cache.
        /// </summary>
        public static string ChosenInfo
        {
            get
            {
                StringBuilder info = new StringBuilder();

                info.Append(System + ", ");
                info.Append(CPU + ", ");
                info.Append(MotherBoard + ", ");
                info.Append(RAM + ", ");
                info.Append(OSVersionInfo.OperatingSystemInfo);

                return "{ " + info.ToString() + " }";
            }
        }

        /// <summary>
        /// Reading this triggers the lazy BIOS, HDD, video card and MAC queries if they have not
        /// run yet; each fragment goes on its own line.
        /// </summary>
        public static string TotalSystemInfo
        {
            get
            {
                StringBuilder info = new StringBuilder();

                info.AppendLine(CPU);
                info.AppendLine(MotherBoard);
                info.AppendLine(BIOS);
                info.AppendLine(OS);
                info.AppendLine(RAM);
                info.AppendLine(HDD);
                info.AppendLine(VideoCard);
                info.AppendLine(MAC);

                return info.ToString();
            }
        }

        /// <summary>
        /// Collapses each run of spaces into one space. A space is kept only when the previously
        /// kept character is not a space, so "a   b" becomes "a b". A single leading or trailing
        /// space survives, and tabs are not touched.
        /// </summary>
        private static string RemoveSpaces(string text)
        {
            if (string.IsNullOrEmpty(text)) return "";

            var newText = new StringBuilder();

            try
            {
                newText.Append(text[0]);
                char prev = text[0];
                for (int i = 1; i < text.Length; i++)
                {
                    if (text[i] != ' ' || prev != ' ')
                    {
                        prev = text[i];
                        newText.Append(text[i]);
                    }
                }
            }
            catch (Exception err) { Logger.Report_Error(err, "SystemInfo\nRemoveSpaces", text); }

            return newText.ToString();
        }

        private static void AssembleFriendlySystemInfo()
        {
            // Defaults used when no matching items are found: the text fields stay empty and the
            // RAM total starts from 0.
            string osName = "";
            string arch = "";
            string ramSize = "0";
            string processor = "";

            // ApplyFilters strips quotes, braces, brackets, colons and the OS/RAM/CPU tokens, so
            // splitting on commas yields items like " Caption  X" and " Architecture  64-bit".
            // Removing "OS" is why OSArchitecture is matched as "Architecture "; the same removal
            // also deletes those tokens wherever they occur inside values.
            var OSInfo = ApplyFilters(SystemInfo.OS).Split(',');
            var RAMInfo = ApplyFilters(SystemInfo.RAM).Split(',');
            var CPUInfo = ApplyFilters(SystemInfo.CPU).Split(',');

            try
            {
                for (int i = 0; i < OSInfo.Length; i++)
                {
                    // After filtering, each key in an item is preceded by a space, so " Caption "
                    // finds the caption item. Values from all matching items are concatenated, and
                    // any leftover spaces are kept.
                    if (OSInfo[i].Contains(" Caption "))
                        osName += OSInfo[i].Replace(" Caption ", "");

                    else if (OSInfo[i].Contains("Architecture "))
                        arch += OSInfo[i].Replace("Architecture ", "");
                }
                for (int i = 0; i < RAMInfo.Length; i++)
                {
                    if (RAMInfo[i].Contains("Capacity "))
                    {
                        var r = Convert.ToDouble(ramSize) + Convert.ToDouble(RAMInfo[i].Replace("Capacity ", "")) / Math.Pow(1024, 2);
                        ramSize = r.ToString();
                    }
                }
                for (int i = 0; i < CPUInfo.Length; i++)
                {
                    // Every item containing "Name " contributes, so several processor instances
                    // are concatenated into one string.
                    if (CPUInfo[i].Contains("Name "))
                        processor += CPUInfo[i].Replace("Name ", "");
                }
                ramSize += " MB RAM";
                arch += " System";

                // Each field is cut to its first 38 characters; shorter values are kept as they
                // are.
                int maxLength = 38;
                osName = maxLength < osName.Length ? osName.Substring(0, maxLength) : osName;
                ramSize = maxLength < ramSize.Length ? ramSize.Substring(0, maxLength) : ramSize;
                processor = maxLength < processor.Length ? processor.Substring(0, maxLength) : processor;
                arch = maxLength < arch.Length ? arch.Substring(0, maxLength) : arch;

                // When WMI yielded neither a processor nor an OS name, all four fields are rebuilt
                // from the registry's first CentralProcessor key and from OSVersionInfo. A missing
                // key or value throws into the catch, which leaves _systemInfo unassigned.
                if (processor == "" && osName == "")
                {
                    RegistryKey registryKey = Registry.LocalMachine;
                    registryKey = registryKey.OpenSubKey("HARDWARE\\DESCRIPTION\\System\\CentralProcessor\\0");
                    object processorName = registryKey.GetValue("ProcessorNameString");
                    registryKey.Close();
                    processor = processorName.ToString();
                    // TotalRAM is divided by 1024² in integer arithmetic, so the megabyte count is
                    // truncated.
                    ramSize = Convert.ToString(OSVersionInfo.TotalRAM / (ulong)Math.Pow(1024, 2)) + " MB RAM";
                    osName = "Microsoft Windows " + OSVersionInfo.OperatingSystem.ToString().Replace("Win", "");
                    arch = OSVersionInfo.OSArchitecture + " System";
                }

                _systemInfo = new SystemInformationData();
                _systemInfo.OsName = osName;
                _systemInfo.Processor = processor;
                _systemInfo.Ram = ramSize;
                _systemInfo.BitVersion = arch;
                _systemInfo.ImagePath = "";
                // Arguments are evaluated left to right, so reading VendorName runs
                // GetVendorModelAndVersion and fills all three values before ModelName and
                // SystemVersion are read.
                _systemInfo.SystemType = GetFormattedVendorModelAndVersion(VendorName, ModelName, SystemVersion);
            }
            catch (Exception ex)
            {
                Logger.Report_Error(ex, "SystemInfo\nGetSystemDetails");
            }
        }

        /// <summary>
        /// Turns the cached baseboard fragment back into key/value pairs by stripping quotes,
        /// braces and the MainBoard label, then splitting on commas and colons; items that do not
        /// split into exactly two parts are ignored. It returns Manufacturer, Name and Product in
        /// that order, each followed by a space. A repeated key, as with two baseboard instances,
        /// makes Add throw, and the result stays empty.
        /// </summary>
        private static string GetMotherboardFriendlyName()
        {
            string response = "";
            try
            {
                var items = MotherBoard.Replace("\"", "").Replace("{", "").Replace("}", "").Replace("MainBoard : ", "").Split(',').GetEnumerator();
                var values = new Dictionary<string, string>();

                while (items.MoveNext())
                {
                    if (items.Current != null)
                    {
                        string[] data = items.Current.ToString().Split(':');
                        if (data.Length == 2)
                        {
                            values.Add(data[0].Trim(), data[1].Trim());
                        }
                    }
                }

                var keysToLook = new List<string>();
                keysToLook.Add("Manufacturer");
                keysToLook.Add("Name");
                keysToLook.Add("Product");
                foreach (var key in keysToLook)
                {
                    if (values.ContainsKey(key))
                    {
                        response += string.Format("{0} ", values[key]);
                    }
                }
            }
            catch { }
            return response;
        }

        /// <summary>
        /// Removes each token everywhere in the string, in the listed order, including inside
        /// values.
        /// </summary>
        private static string ApplyFilters(string inputString)
        {
            string[] filters = { "\"", "OS", "RAM", "CPU", ":", "{", "}", "[", "]" };
            foreach (string filter in filters)
                inputString = inputString.Replace(filter, "");

            return inputString;
        }

        /// <summary>
        /// Reads the ChassisTypes array of each enclosure and returns the first code from 1 to 24,
        /// the range the enum covers. An enclosure with no code in that range gives Unknown; a WMI
        /// or cast failure is logged and also gives Unknown.
        /// </summary>
        private static ChassisTypes GetCurrentChassisType()
        {
            try
            {
                var wmiChassis = new ManagementClass("Win32_SystemEnclosure");
                foreach (ManagementBaseObject currentContainer in wmiChassis.GetInstances())
                {
                    var currentManagementObject = (ManagementObject)currentContainer;
                    foreach (int currentChassisType in (ushort[])currentManagementObject["ChassisTypes"])
                    {
                        if (currentChassisType > 0 && currentChassisType < 25)
                        {
                            return (ChassisTypes)currentChassisType;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                Logger.Report_Error(err, "SystemType.GetCurrentChassisType");
            }

            return ChassisTypes.Unknown;
        }

        /// <summary>
        /// Takes only the first instance of each class: vendor and version from
        /// Win32_ComputerSystemProduct, and model from Win32_ComputerSystem. Null values become
        /// empty strings, and a failure partway through leaves the later fields empty.
        /// </summary>
        private static void GetVendorModelAndVersion()
        {
            _vendorName = "";
            _modelName = "";
            _systemVersion = "";

            try
            {
                var wmiClass = new ManagementClass("Win32_ComputerSystemProduct");
                foreach (ManagementBaseObject mo in wmiClass.GetInstances())
                {
                    var data = (ManagementObject)mo;
                    _vendorName = (string)data["Vendor"] ?? "";
                    _systemVersion = (string)data["Version"] ?? "";
                    break;
                }

                wmiClass = new ManagementClass("Win32_ComputerSystem");
                foreach (ManagementBaseObject mo in wmiClass.GetInstances())
                {
                    var obj = (ManagementObject)mo;
                    _modelName = (string)obj["Model"] ?? "";
                    break;
                }
                
            }
            catch (Exception err)
            {
                Logger.Report_Error(err, "SystemInfo.GetVendorAndVersion");
            }
        }

        /// <summary>
        /// Picks the longest combination whose lengths add up to less than 33, not counting the
        /// separating spaces. For example, a 10-character vendor, 15-character model and
        /// 10-character version total 35, so only "vendor model" (25) is returned. The vendor alone
        /// is returned whatever its length.
        /// </summary>
        private static string GetFormattedVendorModelAndVersion(string vendor, string model, string version)
        {
            if (vendor.Length + model.Length + version.Length < 33)
                return string.Format("{0} {1} {2}", vendor, model, version);
            else if (vendor.Length + model.Length < 33)
                return string.Format("{0} {1}", vendor, model);
            else
                return string.Format("{0}", vendor);
        }

        /// <summary>
        /// Returns true when Win32_Battery has any instance; a query failure is logged and counts
        /// as no battery.
        /// </summary>
        private static bool SystemHasBattery()
        {
            try
            {
                var wmiClass = new ManagementClass("Win32_Battery");
                ManagementObjectCollection moc = wmiClass.GetInstances();
                return moc.Count > 0;
            }
            catch (Exception err)
            {
                Logger.Report_Error(err, "SystemType.SystemHasBattery");
            }
            return false;
        }
        #endregion Methods
    }
}
