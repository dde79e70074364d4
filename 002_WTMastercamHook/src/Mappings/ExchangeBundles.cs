// WT-Mastercam tool import: the data that WT-ToolExport writes into ExportedTools.json

using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WTMastercamHook.Mappings
{
    /// <summary>
    /// Mastercam tool types an exported tool assembly can become.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MCToolType
    {
        EndMill,
        FaceMill,
        FormMill,
        SlotMill,
        Drill,
        Tap,
    }

    /// <summary>
    /// All tool assemblies of one export.
    /// </summary>
    public class MCExhangeBundles
    {
        public List<MCExhangeBundle> Bundles { get; set; } = new List<MCExhangeBundle>();
    }

    /// <summary>
    /// One exported tool assembly with its cut data.
    /// </summary>
    public class MCExhangeBundle
    {
        public MCToolType ToolType { get; set; }
        public toolDataContainer ToolDataContainer { get; set; }
        public List<cutDataContainer> CutDatas { get; set; } = new List<cutDataContainer>();
        public bool ImportPitchValueFromComponent { get; set; }
    }

    public class toolDataContainer
    {
        public string ID { get; set; }
        public Dictionary<string, string> translations { get; set; } = new Dictionary<string, string>();
        public string Design { get; set; }
        public int TNumber { get; set; }
        public bool NonMetric { get; set; }
        /// <summary>Thread pitch from the tool setup, used by taps when ImportPitchValueFromComponent is set.</summary>
        public double FT_SP { get; set; }
    }

    /// <summary>
    /// Cut data of one assembly (by ID) for the roughing or finishing step in one work material.
    /// </summary>
    public class cutDataContainer
    {
        public string ID { get; set; }
        public bool RoughStep { get; set; }
        public double SpindleSpeed { get; set; }
        public double FeedRate { get; set; }
        public string MatDesc { get; set; }
        public string MatQuality { get; set; }
    }
}
