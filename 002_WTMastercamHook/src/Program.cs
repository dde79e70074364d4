/*
 * Mastercam add-in with two commands that exchange tool data with external programs through files.
 * WTGet runs the tool export program and hands the JSON it leaves in the exchange folder to
 * MCToolGenerator. WTPut turns the tools of the active machine group's selected operations into
 * semicolon lines for Utils, which writes the list file and runs the list program. Every path
 * returns NoErrors and reports problems only through message boxes.
 */
using System;
using System.IO;
using System.Linq;
using Mastercam.App.Types;
using Newtonsoft.Json;
using WTMastercamHook.Mappings;

namespace WTMastercamHook
{
    public class Program : Mastercam.App.NetHook3App
    {
        public override MCamReturn Init(int param)
        {
            Utils.SaveSystemToleranceInRegistry(Mastercam.IO.SettingsManager.SystemTolerance);
            return base.Init(param);
        }

        public MCamReturn WTGet(int param)
        {
            if (Mastercam.Support.GroupManager.GetActiveMachineGroup() == null)
            {
                Utils.OkMsgBox("No active machine group found.");
                return MCamReturn.NoErrors;
            }

            if (!Utils.InstallPathOK() || !Utils.GetExchangePath(out var exchangePath))
            {
                Utils.OkMsgBox("Installation Path / Exchange Path wrong configuration.");
                return MCamReturn.NoErrors;
            }

            // Removing the previous export means only a file written in this run is read. If the
            // export exits with 0 but writes nothing, ReadAllText throws and the catch reports it.
            string filenameOutputTools = Path.Combine(exchangePath, "ExportedTools.json");
            if (File.Exists(filenameOutputTools))
                File.Delete(filenameOutputTools);

            try
            {
                // Import happens only when the export program exits with code 0, and the exit code
                // itself is discarded.
                if (Utils.StartWTToolExport(out int _))
                {
                    MCToolGenerator.ProcessTools(JsonConvert.DeserializeObject<MCExhangeBundles>(File.ReadAllText(filenameOutputTools)));
                }
            }
            catch (System.Exception ex)
            {
                Utils.YesNoMsgBox(ex.ToString() + ex.Message + ex.StackTrace);
            }

            return MCamReturn.NoErrors;
        }

        public MCamReturn WTPut(int param)
        {
            var machineGroup = Mastercam.Support.GroupManager.GetActiveMachineGroup();
            if (machineGroup == null)
            {
                Utils.OkMsgBox("No active machine group found.");
                return MCamReturn.NoErrors;
            }

            var tools = Mastercam.Support.SearchManager.GetOperationData()
                .Where(x => x.MachineGroupID == machineGroup.ID)
                .ToList()
                .GetAllTools();

            // Operations that share an ident and a tool number become one line, with D and H taken
            // from the first and cycle times summed. For example, 1500 and 2750 give 4250/1000 =
            // 4.25, as in "42;;5;5;5;;4.25;". Names without a numeric ident are dropped, and a
            // missing operation counts as 0.
            var wtToolLinesForList = tools
                .Where(x => x.IsSelected)
                .Select(x => new
                {
                    Ident = Utils.GetToolAssemblyIdent(x.ToolName), 
                    Name = x.ToolName,
                    TNo = x.ToolNumber,
                    CycleTime = x.Operation?.CalcCycleTime() ?? 0.0,
                    D = x.OpData.ToolOffsetNumber, 
                    H = x.OpData.ToolLengthOffsetNumber,
                })
                .Where(x => int.TryParse(x.Ident, out _))
                .GroupBy(x => new { x.Ident, x.TNo })
                .Select(g =>
                {
                    var firstInGroup = g.First();
                    var tmSum = g.Sum(x => x.CycleTime);
                    return $"{firstInGroup.Ident};;{firstInGroup.TNo};{firstInGroup.D};{firstInGroup.H};;{Math.Round(tmSum / 1000, 2)};";
                })
                .ToList();
            
            if (wtToolLinesForList.Any())
            {
                // The NC name and program number come from the first bundle of the whole list, and
                // every bundle there belongs to the active machine group.
                string ncFileName = tools[0].OpData.NCIName;
                string ncProgram = tools[0].OpData.ProgramNumber.ToString();
                Utils.CreateWTToolList(wtToolLinesForList, ncFileName, machineGroup.Name, ncProgram);
            }
            else
                Utils.OkMsgBox("No tool list created: No operation is selected or no LanriNor tool assembly was found in operations.");

            return MCamReturn.NoErrors;
            
        }

    }
}
