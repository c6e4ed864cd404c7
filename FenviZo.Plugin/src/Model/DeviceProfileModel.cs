/*
 * Holds a product name, a list of sequence names, a list of sequence durations and a list of
 * overlapping names; each list starts empty, not null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace FenviZo.Plugin.Model
{
    public class DeviceProfileModel
    {
        public string ProductName { get; set; } = string.Empty;
        public List<string> SequenceNames { get; set; } = new List<string>();
        public List<int> SequenceDurations { get; set; } = new List<int>();
        public List<string> OverlappingNames { get; set; } = new List<string>();
    }
}
