/*
 * Holds fixed lists of shell file types, system executables and libraries, registry names and
 * folders, and tests a string against the registry or folder list. The two List properties build a
 * one-entry list lazily and rebuild it whenever it is null or empty. Both Is methods lower-case
 * the input and report a match when it contains any entry, so entries must be stored in lower
 * case.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace ValvoZa.DW.Utils
{
    public class Exclusions
    {
        private static string[] defaultShellExe = new string[]
        { 
             "exefile",
            "comfile",
            "batfile",
            "piffile",
            "htafile",
            "htfile"
        };
        private static string[] systemExcludedItems = new string[]
        {
            "rundll32.exe",
            "svchost",
            "run32.dll",
            "rundll32",
            "PrintBrmUI.exe",
            "fxscover.exe",
            "sdclt.exe",
            "wpnpinst.exe",
            "shell32.dll",
            "MsiExec",
            "mscoree.dll",
            "ole32.dll",
            "ole2.dll",
            "regedit.exe",
            "explorer",
            "iexplore.exe"
        };

        private static List<string> def_exclusions;
        private static List<string> folder_exclusions;

        /// <summary>
        /// Returns the shared static array itself, so a change made through it is seen by every
        /// later caller.
        /// </summary>
        public static string[] SystemExcludedItems
        {
            get
            {
                return systemExcludedItems;
            }
        }

        public static string[] DefaultExe_Shell_Open_Command
        {
            get
            {
                return defaultShellExe;
            }
        }

        public static List<string> RegistryExclusions
        {
            get
            {
                // An emptied list is rebuilt with its default entry, so this never returns an
                // empty list.
                if (def_exclusions == null || def_exclusions.Count < 1)
                {
                    def_exclusions = new List<string>();
                    def_exclusions.Add("brmfile");
                }

                return def_exclusions;
            }
        }

        public static List<string> FolderExclusions
        {
            get
            {
                if (folder_exclusions == null || folder_exclusions.Count < 1)
                {
                    folder_exclusions = new List<string>();
                    // Stored lower-cased so it can match the lower-cased input in
                    // IsExclusion_Folder.
                    folder_exclusions.Add(@"C:\Windows\system32\".ToLower());
                }

                return folder_exclusions;
            }
        }

        public static bool IsExclusion_Registry(string value)
        {
            // Null or empty input is never treated as excluded.
            if (string.IsNullOrEmpty(value))
                return false;

            string lowerValue = value.ToLower();

            foreach (var exclusion in Exclusions.RegistryExclusions)
            {
                // A match anywhere counts: "Brmfile\shell" lower-cases to "brmfile\shell" and is
                // excluded.
                if (lowerValue == exclusion || lowerValue.Contains(exclusion))
                    return true;
            }

            return false;
        }

        public static bool IsExclusion_Folder(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            string lowerValue = value.ToLower();

            foreach (var exclusion in Exclusions.FolderExclusions)
            {
                // Any path under the folder matches, since C:\Windows\System32\drivers\x.sys
                // lower-cases to a string containing c:\windows\system32\.
                if (lowerValue == exclusion || lowerValue.Contains(exclusion))
                    return true;
            }

            return false;
        }
    }
}
