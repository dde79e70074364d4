/*
 * Prepares registry, folders and a Mastercam session, then drives the add-in's entry points in
 * order and prints what each leaves behind: the tolerance in the user registry after Init,
 * makelist.tls in the Exchange folder after WTPut, and the library's assemblies after WTGet.
 */
using System;
using System.Diagnostics;
using System.IO;
using Cnc.Tool.Interop;
using Mastercam.Database;
using Mastercam.Database.Types;
using Mastercam.IO;
using Mastercam.Support;
using Microsoft.Win32;

namespace AddinExample
{
    /// <summary>
    /// Plays Mastercam's part for the add-in: registers the install folder (this program's folder,
    /// which holds WTMakeList.exe, WT-ToolExport.exe and the user's ExportBundle.json), sets up a
    /// machine group with two milling operations, then calls Init, WTPut and WTGet.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // The trailing slash is trimmed so that appending one gives exactly one.
            string installDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\WT-Mastercam-Interface-2023.exe", "Path", installDir + "/");
            // The add-in appends a backslash to the install path; under Mono a link of that name in
            // the folder lets its programs start there.
            Process.Start("ln", $"-sfn . \"{installDir}/\\\\\"").WaitForExit();
            // WTPut's makelist.tls is read from this folder afterwards.
            Directory.CreateDirectory(Path.Combine(installDir, "Exchange"));

            SettingsManager.SystemTolerance = 0.0025;
            GroupManager.ActiveMachineGroup = new MachineGroup() { ID = 1, Name = "Bracket" };
            var library = TlServices.ToolLibrary;
            var shellMill = new TlAssembly() { Name = "#!1001! Shell mill D50", ToolNumber = 1 };
            shellMill.SetMillTool(new TlTool() { Name = "1001 Shell mill D50" });
            // Add returns the library slot that the operations refer to as ToolSlot.
            int shellMillSlot = library.Add(shellMill);
            var drill = new TlAssembly() { Name = "Drill D8.5", ToolNumber = 2 };
            drill.SetMillTool(new TlTool() { Name = "Drill D8.5 1002" });
            int drillSlot = library.Add(drill);
            // Operations 1 and 2 share the shell mill, tool number 1; operation 3 uses the drill,
            // tool number 2.
            AddOperation(1, shellMillSlot, 1, 60000);
            AddOperation(2, shellMillSlot, 1, 30000);
            AddOperation(3, drillSlot, 2, 12000);

            var addin = new WTMastercamHook.Program();
            addin.Init(0);
            Console.WriteLine("MCSystemTolerance: " + Registry.GetValue(@"HKEY_CURRENT_USER\Software\Datos\WT-Mastercam-Interface", "MCSystemTolerance", null));

            addin.WTPut(0);
            Console.WriteLine("makelist.tls:");
            Console.WriteLine(File.ReadAllText(Path.Combine(installDir, "Exchange", "makelist.tls")));

            addin.WTGet(0);
            Console.WriteLine("Tools in the tool library:");
            foreach (var assembly in library.Assemblies)
            {
                var tool = assembly.GetMillTool();
                // Prints the fields MCToolMapping sets: type and style, spindle speed, feed rate,
                // thread pitch and the number of work materials.
                Console.WriteLine($"T{assembly.ToolNumber} {assembly.Name}: {tool.Name}, {tool.ToolType}/{tool.StyleId}, S{tool.SpindleSpeed} F{tool.FeedRate}, pitch {tool.ThreadPitch}, materials {tool.WorkMaterials.Count}");
            }
        }

        private static void AddOperation(int opId, int slot, int toolNumber, double cycleTime)
        {
            // MachineGroupID 1 matches the active machine group set in Main, and all offset
            // numbers equal the tool number.
            SearchManager.Operations.Add(new OpData()
            {
                OpId = opId, MachineGroupID = 1, ProductType = ProductType.Mill, ToolSlot = slot, ToolNumber = toolNumber,
                ToolOffsetNumber = toolNumber, ToolLengthOffsetNumber = toolNumber, Selected = true, NCIName = @"C:\NC\Bracket.nci", ProgramNumber = 4711,
            });
            // The cycle time lives on a separate Operation object linked by the same OpId.
            SearchManager.OperationObjects.Add(new Operation() { OpId = opId, CycleTime = cycleTime });
        }
    }
}
