using System.Collections.Generic;

namespace ValvoZa.DW.Scanner
{
    /// <summary>
    /// One detected device and its driver, as the pages and toasters receive it in JSON.
    /// </summary>
    public class Driver
    {
        public string Name { get; set; }
        public DriverCategory Category { get; set; }
        /// <summary>
        /// The device instance id, e.g. USB\VID_046D&amp;PID_C52B\5&amp;2a3e.
        /// </summary>
        public string DeviceId { get; set; }
        public List<string> HardwareIds { get; set; }
        public string Manufacturer { get; set; }
        public string InstalledVersion { get; set; }
        public string InstalledDate { get; set; }
        public string LatestVersion { get; set; }
        public string LatestDate { get; set; }
        public string Url { get; set; }
        public string ImagePath { get; set; }
        public string LandingImagePath { get; set; }
        public DriverScanState ScanState { get; set; }
        public DriverFixState FixState { get; set; }
        public bool Ignore { get; set; }
        public bool IsDetectedUSBDevice { get; set; }
    }
}
