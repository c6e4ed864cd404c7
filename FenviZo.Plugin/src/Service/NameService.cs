/*
 * Produces names that are not yet in the shared static sequence or overlapping name lists, which
 * callers fill in. Matching is exact and case-sensitive.
 */
using System.Collections.Generic;
using System.Linq;

namespace FenviZo.Plugin.Service
{
    public static class NameService
    {
        public static List<string> SequenceNames { get; set; } = new List<string>();
        public static List<string> OverlappingNames { get; set; } = new List<string>();
        private static bool Exist(string name, NameType type)
        {
            if (type == NameType.Overlapping)
                return OverlappingNames.Any(x => x.Equals(name));
            else
                return SequenceNames.Any(x => x.Equals(name));
        }

        public static string GetAvailableName(string name, NameType type)
        {
            // Numbers count up until the name is free: if "Seq" and "Seq_1" exist, "Seq" becomes
            // "Seq_1" and then "Seq_2". A suffix after the last '_' that is not a number gets a
            // new one, so "a_b" becomes "a_b_1".
            while (Exist(name, type))
            {
                int index = name.LastIndexOf('_');
                int num = 0;
                if (index > -1)
                {
                    if (int.TryParse(name.Substring(index + 1), out num))
                    {
                        name = $"{name.Substring(0, index)}_{++num}";
                    }
                    else
                    {
                        name = $"{name}_{++num}";
                    }
                }
                else
                {
                    name = $"{name}_{++num}";
                }
            }

            return name;
        }

    }
}
