/*
 * Checks the static rules of DriversScanner directly: device class to category, which driver
 * counts as newer, and instance IDs from interface paths. It also checks the install helper
 * embedded in the assembly that holds AppUpdate. The helper is written to a folder and run as a
 * process. A /DumpConstants run writes DwHelper_dump.txt to the temp folder, and the tests read
 * that file back.
 */
using System.Diagnostics;
using System.IO;
using ValvoZa.DW.Scanner;
using ValvoZa.DW.Updates;
using Xunit;

namespace ValvoZa.Tests
{
    /// <summary>
    /// The scanner's rules that every scan rests on, and the install helper that AppUpdate carries.
    /// </summary>
    public class RuleTests : AppTest
    {
        [Fact]
        public void DeviceClassesMapToTheirCategories()
        {
            // Class names match regardless of case, and hdc and SCSIAdapter both map to disk
            // controllers. An unlisted class or null gives Unknown.
            Assert.Equal(DriverCategory.NetAdapter, DriversScanner.CategoryOf("Net"));
            Assert.Equal(DriverCategory.Hid, DriversScanner.CategoryOf("hidclass"));
            Assert.Equal(DriverCategory.HardDiskController, DriversScanner.CategoryOf("hdc"));
            Assert.Equal(DriverCategory.HardDiskController, DriversScanner.CategoryOf("SCSIAdapter"));
            Assert.Equal(DriverCategory.Unknown, DriversScanner.CategoryOf("Sensor"));
            Assert.Equal(DriverCategory.Unknown, DriversScanner.CategoryOf(null));
        }

        [Fact]
        public void NewerDriverIsFoundByVersionElseByDate()
        {
            Assert.True(DriversScanner.IsNewer("10.0.1.0", null, "9.2.0.0", null));
            Assert.False(DriversScanner.IsNewer("9.2.0.0", "2030-01-01", "9.2.0.0", "1-1-2000"));
            Assert.False(DriversScanner.IsNewer("1.0", null, "2.0", null));
            // When a version does not parse, the dates decide. 2024-03-18 is after 6-21-2020, so
            // it is newer; 2019 is not; and an unparsable date never counts as newer.
            Assert.True(DriversScanner.IsNewer("", "2024-03-18", "n/a", "6-21-2020"));
            Assert.False(DriversScanner.IsNewer("", "2019-03-18", "n/a", "6-21-2020"));
            Assert.False(DriversScanner.IsNewer("", "soon", "n/a", "6-21-2020"));
        }

        [Fact]
        public void InterfacePathNamesItsDeviceInstance()
        {
            // The \\?\ prefix and the trailing interface GUID are dropped, and each # becomes a
            // backslash.
            Assert.Equal(@"USB\VID_046D&PID_C52B\5&2a3e",
                DriversScanner.InstanceIdFromInterfacePath(@"\\?\USB#VID_046D&PID_C52B#5&2a3e#{a5dcbf10-6530-11d2-901f-00c04fb951ed}"));
        }

        private static string ExtractInstallHelper(string folder)
        {
            Directory.CreateDirectory(folder);
            string helper = Path.Combine(folder, "DWInstallHelper.exe");
            // File.Create makes or overwrites the file, so repeated extractions reuse the same
            // path.
            using (Stream resource = typeof(AppUpdate).Assembly.GetManifestResourceStream("ValvoZa.Resources.DWInstallHelper.exe"))
            using (FileStream file = File.Create(helper))
                resource.CopyTo(file);
            return helper;
        }

        /// <summary>
        /// Runs the helper and returns the dump that a /DumpConstants run writes.
        /// </summary>
        private static string RunInstallHelper(string arguments)
        {
            string dump = Path.Combine(Path.GetTempPath(), "DwHelper_dump.txt");
            // Deleting the dump first ensures the text read below came from this run.
            File.Delete(dump);

            // WaitForExit ensures the helper has finished writing its dump before it is read.
            using (Process run = Process.Start(ExtractInstallHelper(Path.GetTempPath()), arguments))
                run.WaitForExit();

            return File.ReadAllText(dump);
        }

        [Fact]
        public void EmbeddedInstallHelperDumpsItsConstants()
        {
            Assert.Contains("updateValvoZa;setupPath=", RunInstallHelper("/DumpConstants"));
        }

        [Fact]
        public void InstallHelperRunsASetupWhosePathHoldsASpace()
        {
            // A copy of the helper in a folder whose name holds a space serves as the setup path.
            // The dump check then shows that the space did not break the argument handling.
            string setup = ExtractInstallHelper(Path.Combine(Path.GetTempPath(), "setup folder"));

            Assert.Contains("updateValvoZa;setupPath=", RunInstallHelper("updateValvoZa;setupPath=" + setup + " /DumpConstants"));
        }
    }
}
