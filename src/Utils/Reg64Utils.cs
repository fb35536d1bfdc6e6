using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace ValvoZa.DW.Utils
{
    /// <summary>
    /// Opens registry keys in the 64-bit view on a 64-bit OS, so a 32-bit process sees the same
    /// keys as the system.
    /// </summary>
    public static class Reg64Utils
    {
        private static readonly Dictionary<string, RegistryHive> Hives = new Dictionary<string, RegistryHive>(StringComparer.OrdinalIgnoreCase)
        {
            { "HKEY_CLASSES_ROOT", RegistryHive.ClassesRoot },
            { "HKEY_CURRENT_USER", RegistryHive.CurrentUser },
            { "HKEY_LOCAL_MACHINE", RegistryHive.LocalMachine },
            { "HKEY_USERS", RegistryHive.Users },
            { "HKEY_CURRENT_CONFIG", RegistryHive.CurrentConfig },
        };

        /// <summary>
        /// Null when the key is absent. The wrapper's Name is the full path with the hive name,
        /// e.g. HKEY_LOCAL_MACHINE\Software\X.
        /// </summary>
        public static RegistryKeyEx OpenRegKey(RegistryHive hive, string path, bool writable)
        {
            RegistryView view = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Default;
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view))
            {
                RegistryKey key = baseKey.OpenSubKey(path, writable);
                return key == null ? null : new RegistryKeyEx(key, baseKey.Name + "\\" + path);
            }
        }

        /// <summary>
        /// name is a full key path as RegistryKeyEx.Name holds it; its first part names the hive.
        /// </summary>
        public static RegistryKeyEx OpenRegKey(string name, string subKey, bool writable)
        {
            string[] parts = name.Split(new[] { '\\' }, 2);
            string path = parts.Length > 1 ? parts[1] + "\\" + subKey : subKey;

            return OpenRegKey(Hives[parts[0]], path, writable);
        }
    }
}
