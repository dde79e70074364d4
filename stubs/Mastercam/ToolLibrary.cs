// Stand-in for Mastercam's tool library API (Cnc.Tool.Interop): an in-memory tool library with
// only the members the add-in calls. Saved assemblies get a slot and are then found by Find and
// Get3dTools.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cnc.Tool.Interop
{
    public class TlObject
    {
        public Guid ID { get; private set; }
        public string Name { get; set; }
        public string Description { get; set; }

        public void SetID(Guid id) => ID = id;
    }

    public enum TlMaterialISOValue
    {
        None,
        P,
        M,
        K,
        N,
        S,
        H,
    }

    public class TlWorkMaterial : TlObject
    {
        public double Density { get; set; }
        public TlMaterialISOValue ISOValue { get; set; }
    }

    /// <summary>A milling tool, the part of an assembly that cuts.</summary>
    public class TlTool : TlObject
    {
        public string ToolType { get; set; }
        public string StyleId { get; set; }
        public string Catalog { get; set; }
        public bool Metric { get; set; }
        public double SpindleSpeed { get; set; }
        public double FeedRate { get; set; }
        public double ThreadPitch { get; set; }
        public List<TlWorkMaterial> WorkMaterials { get; } = new List<TlWorkMaterial>();
    }

    /// <summary>A milling tool assembly with its tool number.</summary>
    public class TlAssembly : TlObject
    {
        private TlTool _millTool;

        public int ToolNumber { get; set; }

        public TlTool GetMillTool() => _millTool;

        public void SetMillTool(TlTool tool) => _millTool = tool;
    }

    public class TlToolLathe : TlObject
    {
    }

    /// <summary>A 3D (turning) tool assembly with its tool number.</summary>
    public class TlToolAssembly : TlObject
    {
        public int ToolNumber { get; set; }
    }

    public interface IToolSystem
    {
        bool Find(int slot, ref TlAssembly assembly);
        bool Find(int slot, ref TlToolLathe tool);
        List<TlToolAssembly> Get3dTools();
        bool IsToolNumberUsed(int toolNumber);
        int Save(TlAssembly assembly);
    }

    /// <summary>
    /// The open part's tool library. Slots are numbered from 1 in the order tools are added.
    /// </summary>
    public class ToolLibrary : IToolSystem
    {
        private readonly Dictionary<int, TlObject> _slots = new Dictionary<int, TlObject>();

        public IEnumerable<TlAssembly> Assemblies => _slots.Values.OfType<TlAssembly>();

        public int Add(TlObject tool)
        {
            int slot = _slots.Count + 1;
            _slots[slot] = tool;
            return slot;
        }

        public bool Find(int slot, ref TlAssembly assembly) => Find<TlAssembly>(slot, ref assembly);

        public bool Find(int slot, ref TlToolLathe tool) => Find<TlToolLathe>(slot, ref tool);

        private bool Find<T>(int slot, ref T tool) where T : TlObject
        {
            if (!_slots.TryGetValue(slot, out var found) || !(found is T typed))
                return false;
            tool = typed;
            return true;
        }

        public List<TlToolAssembly> Get3dTools() => _slots.Values.OfType<TlToolAssembly>().ToList();

        public bool IsToolNumberUsed(int toolNumber) => Assemblies.Any(x => x.ToolNumber == toolNumber);

        public int Save(TlAssembly assembly) => Add(assembly);
    }

    public static class TlServices
    {
        public static ToolLibrary ToolLibrary { get; set; } = new ToolLibrary();

        public static IToolSystem GetIToolSystem() => ToolLibrary;
    }
}
