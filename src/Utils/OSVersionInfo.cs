/*
 * Reports the running OS as a small enum, an architecture string, the installed RAM and a quoted
 * text fragment built from them. The enum comes from Environment.OSVersion's major and minor
 * numbers alone, so it follows the version Windows reports to the process. OperatingSystemInfo
 * joins the enum name, the architecture and the raw version into one piece.
 */
using System;
using Microsoft.VisualBasic.Devices;

namespace ValvoZa.DW.Utils
{
    /// <summary>
    /// The operating system as Environment reports it, without WMI.
    /// </summary>
    public static class OSVersionInfo
    {
        public enum WindowsVersion
        {
            WinXP,
            WinVista,
            Win7,
            Win8,
            Win81,
            Win10,
            Unknown
        }

        public static WindowsVersion OperatingSystem
        {
            get
            {
                if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                    return WindowsVersion.Unknown;

                Version version = Environment.OSVersion.Version;
                // 5.1 and 5.2 both map to WinXP, while 5.0 falls through to Unknown.
                if (version.Major == 5 && version.Minor >= 1)
                    return WindowsVersion.WinXP;
                if (version.Major == 6)
                {
                    switch (version.Minor)
                    {
                        case 0: return WindowsVersion.WinVista;
                        case 1: return WindowsVersion.Win7;
                        case 2: return WindowsVersion.Win8;
                        case 3: return WindowsVersion.Win81;
                    }
                }
                // Any 10.x, e.g. 10.0.19045, maps to Win10; 6.x with minor 4 or above, like every
                // other major, falls through to Unknown.
                if (version.Major == 10)
                    return WindowsVersion.Win10;

                return WindowsVersion.Unknown;
            }
        }

        public static string OSArchitecture
        {
            get { return Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit"; }
        }

        /// <summary>
        /// Physical memory in bytes.
        /// </summary>
        public static ulong TotalRAM
        {
            // A new ComputerInfo is made on each read; e.g. 8 GiB reads as 8589934592.
            get { return new ComputerInfo().TotalPhysicalMemory; }
        }

        /// <summary>
        /// The "OS" piece of SystemInfo.ChosenInfo, in the same quoted style as its other pieces.
        /// </summary>
        public static string OperatingSystemInfo
        {
            get
            {
                // Doubled braces are literal braces in string.Format and the enum prints by name,
                // e.g. "OS" : { "Caption" : "Win10", "OSArchitecture" : "64-bit", "Version" :
                // "10.0.19045.0" }.
                return string.Format("\"OS\" : {{ \"Caption\" : \"{0}\", \"OSArchitecture\" : \"{1}\", \"Version\" : \"{2}\" }}",
                    OperatingSystem, OSArchitecture, Environment.OSVersion.Version);
            }
        }
    }
}
