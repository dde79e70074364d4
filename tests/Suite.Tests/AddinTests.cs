/*
 * Drives the add-in the way its host does. Each test fills the process-wide tool library,
 * operation lists and active machine group, then either calls Init, WTPut or WTGet, or calls one
 * of the add-in's helpers directly. It then checks the registry, the makelist.tls in the exchange
 * folder, or the tool library. The static constructor points the install-folder lookup at the test
 * folder once. The instance constructor resets the shared statics before every test, so no test
 * sees another's tools, operations or AppData file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Cnc.Tool.Interop;
using Mastercam.Database;
using Mastercam.Database.Types;
using Mastercam.IO;
using Mastercam.Support;
using Microsoft.Win32;
using WTMastercamHook;
using WTMastercamHook.Mappings;
using Xunit;

namespace Suite.Tests
{
    /// <summary>
    /// The add-in as Mastercam calls it. The install folder is the test folder, which holds
    /// WT-ToolExport.exe and WTMakeList.exe; the tests play Mastercam's part.
    /// </summary>
    public class AddinTests
    {
        /// <summary>
        /// TrimEnd removes every trailing slash before one is added, so InstallDir ends in exactly
        /// one "/" and the paths built by concatenation in the exchange-path test match.
        /// </summary>
        private static readonly string InstallDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/";
        /// <summary>
        /// With no AppData file, this is where the exchange path leads, so WTPut writes
        /// makelist.tls here and the exporter writes ExportedTools.json here.
        /// </summary>
        private static readonly string ExchangeDir = Path.Combine(InstallDir, "Exchange");
        /// <summary>
        /// A new library for each test, installed as TlServices.ToolLibrary by the constructor so
        /// that the add-in's lookups reach it.
        /// </summary>
        private readonly ToolLibrary library = new ToolLibrary();

        /// <summary>
        /// Runs once per test run and sets the Path value of the App Paths entry under HKLM to the
        /// test folder, the folder the tests treat as the install folder.
        /// </summary>
        static AddinTests()
        {
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\WT-Mastercam-Interface-2023.exe", "Path", InstallDir);
            // The add-in appends a backslash to the install path: a link of that name in the folder.
            Process.Start("ln", $"-sfn . \"{InstallDir}\\\\\"").WaitForExit();
        }

        /// <summary>
        /// xUnit creates an instance for every test, so this runs before each one.
        /// </summary>
        public AddinTests()
        {
            // WTPut and the exporter write into this folder and do not create it themselves here.
            Directory.CreateDirectory(ExchangeDir);
            // Removes the AppData redirect that the exchange-path test leaves behind; File.Delete
            // does not throw when the file is absent.
            File.Delete(Path.Combine(InstallDir, "AppData"));
            TlServices.ToolLibrary = library;
            // OpData and Operation are matched by OpId, which AddOperation derives from the list
            // count, so both lists must be cleared together.
            SearchManager.Operations.Clear();
            SearchManager.OperationObjects.Clear();
            // Group ID 1 is AddOperation's default machine group, and its name becomes
            // ToolListsIdent in makelist.tls.
            GroupManager.ActiveMachineGroup = new MachineGroup() { ID = 1, Name = "Bracket" };
        }

        /// <summary>
        /// Returns the library slot of the new assembly; slots count from 1 in the order of adding,
        /// so the first call in a test returns 1.
        /// </summary>
        private int AddMillTool(string toolName, int toolNumber = 1)
        {
            var assembly = new TlAssembly() { Name = toolName, ToolNumber = toolNumber };
            assembly.SetMillTool(new TlTool() { Name = toolName });
            return library.Add(assembly);
        }

        /// <summary>
        /// Appends matching OpData and Operation entries whose OpId is the count plus one, so the
        /// nth call gets OpId n. With offset 0, D and H are both the tool number; otherwise D is
        /// offset and H is offset+1, e.g. 11 gives 11 and 12. The cycle time is in milliseconds.
        /// </summary>
        private static void AddOperation(int slot, int toolNumber, double cycleTime = 0, bool selected = true, ProductType productType = ProductType.Mill, int offset = 0, int machineGroup = 1)
        {
            int opId = SearchManager.Operations.Count + 1;
            SearchManager.Operations.Add(new OpData()
            {
                OpId = opId, MachineGroupID = machineGroup, ProductType = productType, ToolSlot = slot, ToolNumber = toolNumber, Selected = selected,
                ToolOffsetNumber = offset == 0 ? toolNumber : offset, ToolLengthOffsetNumber = offset == 0 ? toolNumber : offset + 1,
                NCIName = "/nc/Bracket.nci", ProgramNumber = 4711,
            });
            SearchManager.OperationObjects.Add(new Operation() { OpId = opId, CycleTime = cycleTime });
        }

        /// <summary>
        /// Runs WTPut; WTMakeList, which it starts, gets no display, so it ends at once instead of
        /// waiting for its licence message to be confirmed.
        /// </summary>
        private static List<string> RunWTPut()
        {
            string display = Environment.GetEnvironmentVariable("DISPLAY");
            Environment.SetEnvironmentVariable("DISPLAY", null);
            try
            {
                new Program().WTPut(0);
            }
            finally
            {
                // Restored in finally, so a failing WTPut does not leave DISPLAY unset for later
                // tests.
                Environment.SetEnvironmentVariable("DISPLAY", display);
            }
            var lines = File.ReadAllLines(Path.Combine(ExchangeDir, "makelist.tls")).ToList();
            // Keeps only the tool lines after the "Tools:" header; without that header IndexOf
            // gives -1 and Skip(0) returns the whole file.
            return lines.Skip(lines.IndexOf("Tools:") + 1).ToList();
        }

        [Fact]
        public void Init_saves_the_system_tolerance_in_the_registry_with_a_decimal_point()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // The de-DE culture writes 0.0025 as "0,0025", so the expected "0.0025" proves that
            // Init formats independently of the thread culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                SettingsManager.SystemTolerance = 0.0025;
                new Program().Init(0);
            }
            finally
            {
                // The culture is restored even on failure, because xUnit may run other tests on
                // this thread.
                Thread.CurrentThread.CurrentCulture = culture;
            }
            Assert.Equal("0.0025", Registry.GetValue(@"HKEY_CURRENT_USER\Software\Datos\WT-Mastercam-Interface", "MCSystemTolerance", null));
        }

        [Fact]
        public void WTPut_writes_the_selected_tools_to_makelist_tls()
        {
            // The #!4711! marker makes 4711 the ident. The second operation belongs to machine
            // group 2, not the active group 1, so it is left out.
            AddOperation(AddMillTool("#!4711! Shell mill D50"), 3, 60000);
            AddOperation(AddMillTool("Other part's tool 99"), 4, 1000, machineGroup: 2);

            // Fields as traced: ident 4711, T 3, D 3, H 3, and time 60, which is 60000 ms written
            // in seconds.
            Assert.Equal(new[] { "4711;;3;3;3;;60;" }, RunWTPut());
            string tls = File.ReadAllText(Path.Combine(ExchangeDir, "makelist.tls"));
            Assert.Contains("FileVersion:\"2.0\"", tls);
            Assert.Contains("ToolListsIdent:\"Bracket\"", tls);
            Assert.Contains("ToolListsNCP:\"4711\"", tls);
        }

        [Fact]
        public void WTPut_lists_selected_int_idents_grouped_by_ident_and_T_with_summed_times()
        {
            // One marked tool, ident 100, is used by three operations. The unselected drill and
            // the tool whose name has no digits produce no lines.
            int marked = AddMillTool("#!100! End mill");
            AddOperation(marked, 1, 60000, offset: 11);
            AddOperation(marked, 1, 30000, offset: 21);
            AddOperation(marked, 2, 1500);
            AddOperation(AddMillTool("Drill 200"), 3, 1000, selected: false);
            AddOperation(AddMillTool("No ident"), 4, 1000);

            // Both T1 operations merge: 60000+30000 ms gives 90, and D/H stay 11;12 from the first
            // one. T2 forms its own line with 1500 ms shown as 1.5.
            Assert.Equal(new[] { "100;;1;11;12;;90;", "100;;2;2;2;;1.5;" }, RunWTPut());
        }

        [Fact]
        public void GetToolAssemblyIdent_takes_the_marker_then_leading_then_trailing_digits()
        {
            // The marker wins over the leading 12 and the trailing 34. Without a marker, leading
            // digits come before trailing digits, and no digits or null give "".
            Assert.Equal("4711", Utils.GetToolAssemblyIdent("12 #!4711! Drill 34"));
            Assert.Equal("123456", Utils.GetToolAssemblyIdent("123456 Drill 78"));
            Assert.Equal("78", Utils.GetToolAssemblyIdent("Drill 78"));
            Assert.Equal("", Utils.GetToolAssemblyIdent("Drill"));
            Assert.Equal("", Utils.GetToolAssemblyIdent(null));
        }

        [Fact]
        public void GetAllTools_lists_mill_tools_then_lathe_tools_by_slot_or_3d_tool_number()
        {
            int mill = AddMillTool("Mill");
            int lathe = library.Add(new TlToolLathe() { Name = "Lathe" });
            library.Add(new TlToolAssembly() { Name = "3D", ToolNumber = 7 });
            AddOperation(mill, 7);
            AddOperation(lathe, 5, productType: ProductType.Lathe);
            // Slot 99 is empty, so this Lathe operation is expected to resolve to the 3D tool with
            // number 7, giving "3D/3".
            AddOperation(99, 7, productType: ProductType.Lathe);
            // The Router operation on the mill slot is expected twice: as "Mill/4" and, by its
            // number 7, as "3D/4".
            AddOperation(mill, 7, productType: ProductType.Router);
            AddOperation(lathe, 7, productType: ProductType.Lathe);

            var tools = SearchManager.GetOperationData().ToList().GetAllTools();

            // The order is mill tools first, then lathe tools, with 3D tools after the slot-found
            // lathe tools.
            Assert.Equal(new[] { "Mill/1", "Mill/4", "Lathe/2", "Lathe/5", "3D/3", "3D/4" }, tools.Select(x => x.ToolName + "/" + x.OpData.OpId));
            // Each entry must carry the same Operation instance that GetOperation returns for its
            // OpId.
            Assert.All(tools, x => Assert.Same(SearchManager.GetOperation(x.OpData.OpId), x.Operation));
        }

        [Fact]
        public void The_exchange_folder_is_Exchange_in_the_app_data_path()
        {
            Assert.True(Utils.GetExchangePath(out string exchangePath));
            // The path always ends in a backslash after "Exchange", joined to InstallDir with
            // another backslash.
            Assert.Equal(InstallDir + "\\Exchange\\", exchangePath);

            string dataDir = Path.Combine(Path.GetTempPath(), "wt-appdata/");
            Directory.CreateDirectory(Path.Combine(dataDir, "Exchange"));
            // An AppData file in the install folder redirects the data folder; the exporter reads
            // the same file.
            File.WriteAllText(Path.Combine(InstallDir, "AppData"), dataDir);
            Assert.True(Utils.GetExchangePath(out exchangePath));
            Assert.Equal(dataDir + "Exchange\\", exchangePath);
        }

        /// <summary>
        /// Two cut data steps per tool: rough (1000/100, quality C45) and finish (2000/200, quality
        /// 42CrMo4). FT_SP 1.25 is the tap pitch the import may take over.
        /// </summary>
        private static MCExhangeBundle Bundle(MCToolType type, string id, int tNumber) => new MCExhangeBundle()
        {
            ToolType = type,
            ToolDataContainer = new toolDataContainer()
            {
                ID = id, TNumber = tNumber, Design = "Design " + id, FT_SP = 1.25,
                translations = new Dictionary<string, string>() { { "AssemblyName", "#!" + id + "! Assembly" }, { "ToolName", "Tool " + id } },
            },
            CutDatas =
            {
                new cutDataContainer() { ID = id, RoughStep = true, SpindleSpeed = 1000, FeedRate = 100, MatDesc = "Steel", MatQuality = "C45" },
                new cutDataContainer() { ID = id, RoughStep = false, SpindleSpeed = 2000, FeedRate = 200, MatDesc = "Steel", MatQuality = "42CrMo4" },
            },
        };

        [Fact]
        public void WTGet_imports_the_exported_tool_assemblies_into_the_tool_library()
        {
            var bundles = new MCExhangeBundles() { Bundles = { Bundle(MCToolType.EndMill, "2001", 21) } };
            // WTGet runs WT-ToolExport, which copies this file from the install folder to
            // Exchange/ExportedTools.json, and then imports that file.
            File.WriteAllText(Path.Combine(InstallDir, "ExportBundle.json"), Newtonsoft.Json.JsonConvert.SerializeObject(bundles));

            new Program().WTGet(0);

            var assembly = library.Assemblies.Single();
            var tool = assembly.GetMillTool();
            // Assembly name and tool name come from the translations, the tool number from
            // TNumber, and the description from Design.
            Assert.Equal(("#!2001! Assembly", 21, "Design 2001"), (assembly.Name, assembly.ToolNumber, assembly.Description));
            Assert.Equal(("Tool 2001", "END_MILL", "FLAT", "LanriNor", true), (tool.Name, tool.ToolType, tool.StyleId, tool.Catalog, tool.Metric));
            // The rough step's values are expected because ImportMillingCutDataRoughStep is true
            // unless a test changes it.
            Assert.Equal((1000.0, 100.0), (tool.SpindleSpeed, tool.FeedRate));
            Assert.Equal(("Steel", "C45", TlMaterialISOValue.None), (tool.WorkMaterials.Single().Name, tool.WorkMaterials.Single().Description, tool.WorkMaterials.Single().ISOValue));
            var found = new TlAssembly();
            // The saved assembly takes slot 1 because the library starts empty.
            Assert.True(library.Find(1, ref found));
            Assert.Same(assembly, found);
        }

        [Fact]
        public void The_import_takes_the_selected_cut_data_step_and_the_tap_pitch_only_from_the_component()
        {
            var tap = Bundle(MCToolType.Tap, "3002", 32);
            tap.ImportPitchValueFromComponent = true;
            var bundles = new MCExhangeBundles() { Bundles = { Bundle(MCToolType.Drill, "3001", 31), tap, Bundle(MCToolType.Tap, "3003", 33) } };
            // The flag is static, so it is reset to true in finally and later imports see the
            // default.
            MCToolMappingBase.ImportMillingCutDataRoughStep = false;
            try
            {
                // Processes the bundles directly, without the exporter.
                MCToolGenerator.ProcessTools(bundles);
            }
            finally
            {
                MCToolMappingBase.ImportMillingCutDataRoughStep = true;
            }

            var tools = library.Assemblies.Select(x => x.GetMillTool()).ToList();
            Assert.Equal(new[] { "DRILL/GENERAL", "TAP/TAP", "TAP/TAP" }, tools.Select(x => x.ToolType + "/" + x.StyleId));
            // With the rough step off, every tool takes the finish step: 2000 and 42CrMo4.
            Assert.All(tools, x => Assert.Equal((2000.0, "42CrMo4"), (x.SpindleSpeed, x.WorkMaterials.Single().Description)));
            // Only the tap with ImportPitchValueFromComponent set takes FT_SP 1.25; the other tap
            // and the drill stay at 0.
            Assert.Equal(new[] { 0, 1.25, 0 }, tools.Select(x => x.ThreadPitch));
        }

        [Fact]
        public void The_host_reads_the_command_names_and_icons_from_the_resources()
        {
            Assert.Equal(("WTGet", "WTPut"), (WTMastercamHook.Resources.Resources.WTGet, WTMastercamHook.Resources.Resources.WTPut));
            // Large icons are 32 pixels wide and small ones 16.
            Assert.Equal(32, WTMastercamHook.Resources.Resources.ft_get_large.Width);
            Assert.Equal(16, WTMastercamHook.Resources.Resources.ft_put_small.Width);
            Assert.NotNull(WTMastercamHook.Resources.Resources.ft_get_small);
            Assert.NotNull(WTMastercamHook.Resources.Resources.ft_put_large);
            Assert.Equal(16, WTMastercamHook.Resources.Resources.LANRINOR.Width);
        }
    }
}
