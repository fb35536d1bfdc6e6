/*
 * Keeps its own lazily built registry exclusion list, with the same single "brmfile" entry as
 * Exclusions.RegistryExclusions, and tests whether a lower-cased string contains any entry.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValvoZa.DW.Utils
{
    public static class RegExclusions
    {
        private static List<string> def_exclusions;

        public static List<string> Exclusions
        {
            get
            {
                if (def_exclusions == null || def_exclusions.Count < 1)
                {
                    def_exclusions = new List<string>();
                    def_exclusions.Add("brmfile");
                }

                return def_exclusions;
            }
        }

        public static bool IsExclusion(string value)
        {
            // The value must not be null, because ToLower is called with no check first; an empty
            // string matches nothing.
            string lowerValue = value.ToLower();

            foreach (var exclusion in Exclusions)
            {
                if (lowerValue == exclusion || lowerValue.Contains(exclusion))
                    return true;
            }

            return false;
        }
    }
}
