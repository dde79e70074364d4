// Stand-in for the Mastercam host (NET-Hook API): a plain in-memory host with only the members the
// add-in calls. The example or a test plays Mastercam's part: it sets the tolerance, the active
// machine group and the operations before calling the add-in.
using System.Collections.Generic;
using System.Linq;
using Mastercam.App.Types;
using Mastercam.Database;
using Mastercam.Database.Types;

namespace Mastercam.App.Types
{
    public enum MCamReturn
    {
        NoErrors = 0,
        ErrorOccurred = 1,
    }
}

namespace Mastercam.App
{
    /// <summary>
    /// Base of an add-in; the host calls Init once after loading it.
    /// </summary>
    public abstract class NetHook3App
    {
        public virtual MCamReturn Init(int param) => MCamReturn.NoErrors;
    }
}

namespace Mastercam.IO
{
    public static class SettingsManager
    {
        public static double SystemTolerance { get; set; } = 0.00025;
    }
}

namespace Mastercam.Database
{
    public class MachineGroup
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }

    public class Operation
    {
        public int OpId { get; set; }

        /// <summary>Cycle time of the operation in milliseconds, as the host computed it.</summary>
        public double CycleTime { get; set; }

        public double CalcCycleTime() => CycleTime;
    }
}

namespace Mastercam.Database.Types
{
    public enum ProductType
    {
        Mill,
        Lathe,
        Router,
    }

    public class OpData
    {
        public int OpId { get; set; }
        public int MachineGroupID { get; set; }
        public ProductType ProductType { get; set; }
        public int ToolSlot { get; set; }
        public int ToolNumber { get; set; }
        public int ToolOffsetNumber { get; set; }
        public int ToolLengthOffsetNumber { get; set; }
        public bool Selected { get; set; }
        public string NCIName { get; set; }
        public int ProgramNumber { get; set; }
    }
}

namespace Mastercam.Support
{
    public static class GroupManager
    {
        public static MachineGroup ActiveMachineGroup { get; set; }

        public static MachineGroup GetActiveMachineGroup() => ActiveMachineGroup;
    }

    /// <summary>
    /// The operations of the open part, each with its data and its operation object.
    /// </summary>
    public static class SearchManager
    {
        public static List<OpData> Operations { get; } = new List<OpData>();
        public static List<Operation> OperationObjects { get; } = new List<Operation>();

        public static OpData[] GetOperationData() => Operations.ToArray();

        public static Operation GetOperation(int opId) => OperationObjects.FirstOrDefault(x => x.OpId == opId);
    }
}
