// Stand-in for WT-ToolExport.exe, the suite's exporter that the add-in's WTGet starts from the
// install folder. The real one exports the tool assemblies the user picks in the suite; this one
// takes them from the bundle file ExportBundle.json that the user left in the install folder and
// writes them to ExportedTools.json in the add-in's default exchange folder. Exit code 0 on success.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WTToolExport
{
    public static class Program
    {
        public static int Main()
        {
            try
            {
                string installDir = Environment.CurrentDirectory;
                string appDataFile = Path.Combine(installDir, "AppData");
                string dataDir = File.Exists(appDataFile) ? File.ReadAllText(appDataFile) : installDir;
                var bundles = JToken.Parse(File.ReadAllText(Path.Combine(installDir, "ExportBundle.json")));
                File.WriteAllText(Path.Combine(dataDir, "Exchange", "ExportedTools.json"), bundles.ToString(Formatting.Indented));
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("WT-ToolExport: " + ex.Message);
                return 1;
            }
        }
    }
}
