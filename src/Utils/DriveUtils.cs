/*
 * Classifies drives using .NET drive information and WMI. GetValidDriveType maps a path's drive
 * type to Valid, Invalid or Skip. IsExternalDrive walks WMI disk, partition and logical disk
 * associations to decide whether a drive letter sits on an external or USB disk. GetDrivesRoots
 * lists the root folders of all drives of one type. Errors are logged or swallowed, so each method
 * returns a value instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;

namespace ValvoZa.DW.Utils
{
    public class DriveUtils
    {
        /// <summary>
        /// Result of GetValidDriveType: Valid for fixed-style drives, Invalid only for an unknown
        /// drive type, and Skip for empty paths, removable, network, optical or missing drives and
        /// for errors.
        /// </summary>
        public enum ValidDriveType
        {
            Valid,
            Invalid,
            Skip
        }

        public static ValidDriveType GetValidDriveType(string path)
        {
            if (String.IsNullOrEmpty(path))
                return ValidDriveType.Skip;

            try
            {
                // DriveInfo throws for a path that is not a drive name or root; the catch below
                // logs this and turns it into Skip.
                DriveInfo dInfo = new DriveInfo(path);
                switch (dInfo.DriveType)
                {
                    case DriveType.NoRootDirectory:
                    case DriveType.Removable:
                    case DriveType.Network:
                    case DriveType.CDRom:
                        return ValidDriveType.Skip;

                    case DriveType.Unknown:
                        return ValidDriveType.Invalid;

                    // Every remaining type, such as Fixed or Ram, counts as Valid.
                    default:
                        return ValidDriveType.Valid;
                }
            }
            catch (Exception ex)
            {
                Logger.Report_Error(ex, "DriveUtils\nGetValidDriveType");
            }
            return ValidDriveType.Skip;
        }

        public static bool IsExternalDrive(string driveLetter)
        {
            if (String.IsNullOrEmpty(driveLetter))
                return false;

            // remove last directory separator (e.g drive 'C:\') from drive letter  
            driveLetter = driveLetter.TrimEnd(new[] { '\\', '/' });

            try
            {
                // Each physical disk is walked through its partitions to the logical disks on
                // them. Once a logical disk's DeviceID matches the drive letter, the disk's own
                // MediaType and InterfaceType decide the answer.
                foreach (ManagementObject drive in new ManagementObjectSearcher("select DeviceID, MediaType, InterfaceType from Win32_DiskDrive").Get())
                {
                    if (drive != null)
                    {
                        // associate physical disks with partitions  
                        ManagementObjectCollection partitionCollection =
                            new ManagementObjectSearcher(String.Format(
                                "associators of {{Win32_DiskDrive.DeviceID='{0}'}} where AssocClass=Win32_DiskDriveToDiskPartition",
                                drive["DeviceID"])).Get();
                        foreach (ManagementObject partition in partitionCollection)
                        {
                            if (partition != null)
                            {
                                // associate partitions with logical disks (drive letter volumes)  
                                ManagementObjectCollection logicalCollection =
                                    new ManagementObjectSearcher(String.Format(
                                        "associators of {{Win32_DiskPartition.DeviceID='{0}'}} where AssocClass=Win32_LogicalDiskToPartition",
                                        partition["DeviceID"])).Get();
                                foreach (ManagementObject logical in logicalCollection)
                                {
                                    if (logical != null)
                                    {
                                        // finally find the logical disk entry to determine the volume name  
                                        ManagementObjectCollection volumeCollection =
                                            new ManagementObjectSearcher(String.Format(
                                            @"select DeviceID from Win32_LogicalDisk where Name = '{0}'",
                                            logical["Name"])).Get();

                                        foreach (ManagementObject volume in volumeCollection)
                                        {

                                            if (volume != null)
                                            {
                                                // The DeviceID comparison is case-insensitive, so an
                                                // input of c:\ trimmed to c: matches C:.
                                                if (driveLetter.ToLower().Equals(volume["DeviceID"].ToString().ToLower()))
                                                {
                                                    // A matching drive on a disk that is neither
                                                    // external media nor USB does not return false at
                                                    // once; the loops continue and fall through to
                                                    // false.
                                                    if (drive["MediaType"].ToString().ToLower().Contains("external") || drive["InterfaceType"].ToString().ToLower().Contains("usb"))
                                                        return true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            { }
            // Any WMI failure is swallowed and yields false, just like a drive letter that is
            // never matched.
            return false;
        }

        public static List<string> GetDrivesRoots(DriveType type)
        {
            List<string> result = new List<string>();
            try
            {
                DriveInfo[] drives = DriveInfo.GetDrives();
                foreach (DriveInfo drive in drives)
                {
                    if (drive.DriveType == type)
                    {
                        // RootDirectory.Name gives the root with its separator, for example C:\.
                        result.Add(drive.RootDirectory.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the error is logged and whatever roots were gathered so far are
                // returned, so the list may be empty but is never null.
                Logger.Report_Error(ex, "DriveUtils\nGetDrivesRoots");
            }

            return result;
        }
    }
}
