// WT-Mastercam tool import: the mapping of an exported assembly onto a Mastercam mill tool

using Cnc.Tool.Interop;
using System.Linq;

namespace WTMastercamHook.Mappings
{
    public static class MCToolGenerator
    {
        /// <summary>
        /// Imports each bundle through the mapping of its tool type. A failing assembly is skipped
        /// with a warning by ExportWTTool2MC.
        /// </summary>
        public static void ProcessTools(MCExhangeBundles bundles)
        {
            foreach (var bundle in bundles.Bundles)
                new MCToolMapping(bundle.ToolType).ExportWTTool2MC(bundles, bundle);
        }
    }

    /// <summary>
    /// Maps an exported assembly onto a Mastercam mill tool of the given type.
    /// </summary>
    public class MCToolMapping : MCToolMappingBase
    {
        private TlAssembly assembly;
        private TlTool tool;
        private cutDataContainer cutData;

        public MCToolMapping(MCToolType toolType)
        {
            MCToolType = toolType;
        }

        public override bool IsMill => true;

        public override MCToolType MCToolType { get; }

        public override string StyleId
        {
            get
            {
                switch (MCToolType)
                {
                    case MCToolType.FaceMill: return "FACE MILL";
                    case MCToolType.FormMill: return "FORM_MILL";
                    case MCToolType.SlotMill: return "T-SLOT";
                    case MCToolType.Drill: return "GENERAL";
                    case MCToolType.Tap: return "TAP";
                    default: return "FLAT";
                }
            }
        }

        public override string ToolType
        {
            get
            {
                switch (MCToolType)
                {
                    case MCToolType.FaceMill: return "FACE_MILL";
                    case MCToolType.FormMill: return "FORM_MILL";
                    case MCToolType.SlotMill: return "SLOT_MILL";
                    case MCToolType.Drill: return "DRILL";
                    case MCToolType.Tap: return "TAP";
                    default: return "END_MILL";
                }
            }
        }

        protected override TlObject AddToolAssembly()
        {
            tool = new TlTool()
            {
                Name = toolName,
                Description = assemblyDescr,
                Catalog = catalog,
                Metric = isMetric,
                StyleId = StyleId,
                ToolType = ToolType,
            };
            if (MCToolType == MCToolType.Tap && ImportPitchValueFromComponent)
                tool.ThreadPitch = toolData.FT_SP;

            assembly = new TlAssembly()
            {
                Name = assemblyName,
                Description = assemblyDescr,
                ToolNumber = toolSystem.IsToolNumberUsed(assemblyToolNr) ? AskToolNumber(assemblyToolNr) : assemblyToolNr,
            };
            assembly.SetMillTool(tool);
            return assembly;
        }

        /// <summary>
        /// Asks for another number when the exported one is already used in the tool library. Kept
        /// in its own method, so only this path loads the WPF dialog.
        /// </summary>
        private static int AskToolNumber(int tNo)
        {
            var inputBox = new ToolNumberInputBox(tNo);
            inputBox.ShowDialog();
            return inputBox.TNo;
        }

        protected override void AddCutData(string ToolIdentNr)
        {
            cutData = cutDatas?.FirstOrDefault(x => x.ID == ToolIdentNr && x.RoughStep == ImportMillingCutDataRoughStep);
            if (cutData == null)
                return;
            tool.SpindleSpeed = cutData.SpindleSpeed;
            tool.FeedRate = cutData.FeedRate;
        }

        protected override void SetToolMaterial()
        {
            if (cutData != null)
                tool.WorkMaterials.Add(CreateWorkMaterial(cutData.MatDesc, cutData.MatQuality));
        }

        protected override void SaveToool()
        {
            toolSystem.Save(assembly);
        }
    }
}
