using Cnc.Tool.Interop;
using Mastercam.Database;
using Mastercam.Database.Types;
using Mastercam.Support;
using System.Collections.Generic;
using System.Linq;

namespace WTMastercamHook
{
    /// <summary>
    /// Tool and operation data bundle
    /// </summary>
    public class MCToolOperationBundle
    {
        /// <summary>
        /// One entry per operation and its tool, so a tool used by several operations appears once
        /// per operation.
        /// </summary>
        public int ToolSlot { get; set; }
        public int ToolNumber { get; set; }
        public string ToolName { get; set; }

        public OpData OpData { get; set; }
        public Operation Operation { get; set; }

        public bool IsSelected { get; set; }

        // Bundles of the same operation are equal, so a Union keeps one entry per operation.
        public override bool Equals(object obj) => obj is MCToolOperationBundle other && Equals(other.OpData, OpData);
        public override int GetHashCode() => OpData?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// Implements extension methods with the syntax "opData.GetMillTools()" for collections of Mastercam operation data.
    /// </summary>
    /// <remarks>
    /// Whenever new type of tool operations are needed, another extesion method should be added below.
    /// </remarks>
    public static class MCExtensions
    {
        /// <summary>
        ///  Gets all of the mill tools included in the specified operations
        /// </summary>
        public static List<MCToolOperationBundle> GetMillTools(this IReadOnlyCollection<OpData> opData)
        {
            var toolSystem = Cnc.Tool.Interop.TlServices.GetIToolSystem();
            // One instance is filled by Find and read by the following Select for the same
            // element. This relies on LINQ passing each element through Where and Select before
            // the next one. A buffering step between them, such as OrderBy, would give every entry
            // the last tool's name.
            var toolAssembly = new Cnc.Tool.Interop.TlAssembly();
            return opData
                .Where(entry => entry.ProductType != ProductType.Lathe)
                .Where(entry => toolSystem.Find(entry.ToolSlot, ref toolAssembly))
                .Select(entry => new MCToolOperationBundle()
                {
                    ToolSlot = entry.ToolSlot,
                    ToolName = toolAssembly.GetMillTool().Name,
                    ToolNumber = entry.ToolNumber,
                    OpData = entry,
                    Operation = SearchManager.GetOperation(entry.OpId),
                    IsSelected = entry.Selected
                })
                .ToList();
        }

        /// <summary>
        ///  Gets all of the lathe tools included in the specified operations
        /// </summary>
        public static List<MCToolOperationBundle> GetLatheTools(this IReadOnlyCollection<OpData> opData)
        {
            var toolSystem = Cnc.Tool.Interop.TlServices.GetIToolSystem();

            // Operations whose slot holds no lathe tool are matched by tool number against the 3D
            // assemblies. A null list gives no match.
            List<Cnc.Tool.Interop.TlToolAssembly> _3dTools = toolSystem.Get3dTools();
            bool TryToolNumberMatchInMillToolAssembly(int toolNumber, ref Cnc.Tool.Interop.TlToolAssembly assembly) =>
                (assembly = _3dTools?.FirstOrDefault(x => x.ToolNumber == toolNumber)) != null;

            var _2dTool = new Cnc.Tool.Interop.TlToolLathe();
            // Shared instances as in GetMillTools, with the same ordering rule.
            var _3dTool = new Cnc.Tool.Interop.TlToolAssembly();
            // Union compares bundles by operation, so an operation found both ways keeps its slot
            // match.
            return opData
                .Where(entry => entry.ProductType != ProductType.Mill)
                .Where(entry => toolSystem.Find(entry.ToolSlot, ref _2dTool))
                .Select(entry => new MCToolOperationBundle()
                {
                    ToolSlot = entry.ToolSlot,
                    ToolName = _2dTool.Name,
                    ToolNumber = entry.ToolNumber,
                    OpData = entry,
                    Operation = SearchManager.GetOperation(entry.OpId),
                    IsSelected = entry.Selected
                })
                .Union(
                    opData
                        .Where(entry => entry.ProductType != ProductType.Mill)
                        .Where(entry => TryToolNumberMatchInMillToolAssembly(entry.ToolNumber, ref _3dTool))
                        .Select(entry => new MCToolOperationBundle()
                        {
                            ToolSlot = entry.ToolSlot,
                            ToolName = _3dTool.Name,
                            ToolNumber = entry.ToolNumber,
                            OpData = entry,
                            Operation = SearchManager.GetOperation(entry.OpId),
                            IsSelected = entry.Selected
                        })
                )
                .ToList();
        }

        /// <summary>
        ///  Gets all of the tools included in the specified operations
        /// </summary>
        public static List<MCToolOperationBundle> GetAllTools(this IReadOnlyCollection<OpData> opData)
        {
            // The mill list comes first, then the lathe list. Operations of any other product type
            // pass both filters and can appear in both lists.
            var allTools = new List<MCToolOperationBundle>();
            allTools.AddRange(MCExtensions.GetMillTools(opData));
            allTools.AddRange(MCExtensions.GetLatheTools(opData));
            return allTools;
        }
    }
}
