// WT-Mastercam tool import

using Cnc.Tool.Interop;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WTMastercamHook.Mappings
{
    public static class Extensions
    {
        // Example of accessing key from translation dictionary -> tool.ToolName()
        public static string AssemblyName(this toolDataContainer tool) => tool.translations["AssemblyName"];
        public static string ToolName(this toolDataContainer tool) => tool.translations["ToolName"];
    }

    /// <summary>
    /// Base of the per-type tool mappings. ExportWTTool2MC keeps the current bundle in the
    /// protected fields and then runs AddToolAssembly, AddCutData, SetToolMaterial and SaveToool in
    /// that order. The fields therefore hold only the last imported bundle.
    /// </summary>
    public abstract class MCToolMappingBase
    {
        protected MCToolMappingBase() { }

        protected MCExhangeBundles bundles = null;
        protected MCExhangeBundle exchangeBundle = null;
        protected IToolSystem toolSystem = null;
        protected toolDataContainer toolData = null;
        protected List<cutDataContainer> cutDatas = null;

        /// <summary>
        /// Static, so shared by all mapping instances.
        /// </summary>
        public static bool ImportMillingCutDataRoughStep = true;  // false: FinishStep true: RoughStep

        public static bool ImportPitchValueFromComponent = false; // false: Value 2-89/1-500 should be on selectbox, true: Value 2-89/1-500 come from tool setup (FT_SP)

        public abstract bool IsMill { get; }

        public abstract MCToolType MCToolType { get; }

        /// <summary>
        /// Create a MC tool.
        /// </summary>
        /// <param name="bundles"></param>
        /// <param name="bundle"></param>
        /// <returns></returns>
        public TlObject ExportWTTool2MC(MCExhangeBundles bundles, MCExhangeBundle bundle)
        {
            try
            {
                this.bundles = bundles;
                // The fields are set before the steps run, because the derived steps and the
                // properties below read them.
                toolSystem = TlServices.GetIToolSystem();

                exchangeBundle = bundle;
                toolData = bundle.ToolDataContainer;
                cutDatas = bundle.CutDatas;
                // Overwrites the static flag for every later import, not just for this bundle.
                ImportPitchValueFromComponent = bundle.ImportPitchValueFromComponent;

                var tool = AddToolAssembly();

                // Cut data is keyed by the assembly ID.
                AddCutData(toolData.ID);
                SetToolMaterial();

                SaveToool();

                return tool;
            }
            catch(Exception ex)
            {
                // Any failure skips this assembly and returns null. Steps that already ran are not
                // undone here.
                Utils.Warn(string.Format("Tool assembly {0} cannot be imported.\n{1}", bundle.ToolDataContainer.ID, ex.Message));
                return null;
            }
        }

        /// <summary>
        ///  Add tool to tool table
        /// </summary>
        /// <returns></returns>
        protected abstract TlObject AddToolAssembly();

        /// <summary>
        /// Add cut data
        /// </summary>
        /// <param name="ToolIdentNr"></param>
        protected abstract void AddCutData(string ToolIdentNr);

        /// <summary>
        /// Create a work material and add it to tool
        /// </summary>
        protected abstract void SetToolMaterial();

        /// <summary>
        /// Add tool to tool table
        /// </summary>
        protected abstract void SaveToool();


        protected TlWorkMaterial CreateWorkMaterial(string MatDesc, string MatQuality)
        {
            var material = new TlWorkMaterial()
            { 
                Density = 0 
            };

            material.Name = MatDesc;
            material.Description = MatQuality;
            // A new ID on every call, so two calls with the same names give two separate
            // materials.
            material.SetID(Guid.NewGuid());
            material.ISOValue = TlMaterialISOValue.None;      
            return material;
        }


        public string catalog     => "LanriNor";
        /// <summary>
        /// These read toolData and are valid only once ExportWTTool2MC has set it.
        /// </summary>
        public string assemblyName => toolData.AssemblyName();
        public string toolName => toolData.ToolName();
        public string assemblyDescr => toolData.Design;
        public int assemblyToolNr => toolData.TNumber;
        public bool isMetric => !toolData.NonMetric;

        /// <summary>
        /// Mastercam style ID property:
        /// 
        /// Tool styles:
        ///  - "FLAT"
        ///  - "BALL"
        ///  - "BULLNOSE"
        ///  - "CENTER_CUT256"
        ///  - "CENTER_CUT270"
        ///  - "CENTER_CUT296"
        ///  - "CENTER_CUT311"
        ///  - "CHAM_MILL"
        ///  - "CHAM_MILL_HIGH_LONG"
        ///  - "CHAM_MILL_LONG"
        ///  - "DOVETAIL"
        ///  - "FACE MILL"
        ///  - "FORM_MILL"
        ///  - "GRINDING_WHEEL"
        ///  - "KEYSEAT_CUTTER"
        ///  - "SHELL_MILL" 
        ///  - "SHELL_MILL_SHORT"
        ///  - "SPHEROID"
        ///  - "THD_MIL (Threadmill 60deg)
        ///  - "T-SLOT"
        ///  
        ///  Boring/Counterbore styles:
        /// - "BORING"
        /// - "COUNTERBORE"
        /// - "FORM_MILL"     -> from_mill
        /// - "GENERAL"
        /// - "SPOT_DRILL"
        /// - "CENTERDRILL"
        /// - "FLAT_DRILL"
        /// - "REAM"
        /// - "REAM_REVERSE"
        /// - "RFC_BALL"      -> square_end_mill
        /// - "RFC_BULLNOSE"  -> bull_nose_mill 
        /// - "RFC_FLAT"      -> square_end_mill
        /// - "TAP"
        /// - "TAP_REVERSE"
        /// 
        /// Horizontal Boring Bar styles:
        /// - "PLAIN_HORIZ"   -> chamfer_mill
        /// - "REVERSE"       -> chamfer_mill
        /// - "PLAIN_HORIZ_VERT_SHANK" -> chamfer_mill
        /// - "REVERSE_VERT_SHANK" -> chamfer_mill
        /// </summary>
        public abstract string StyleId { get; }

        /// <summary>
        /// Mastercam tool type property ("END_MILL", "FACE_MILL", "FORM_MILL", "SLOT_MILL", "DRILL", "TAP").
        /// </summary>
        public abstract string ToolType { get; }

    }
    

}
