/*
 * Runs WTMakeList's startup steps inside the test process. The constructor sets modmain's statics,
 * loads the language, initializes the database, empties its tables, seeds one user and tools 101
 * to 103, checks the user's rights, reads the column sizes, sets MainForm and writes a quiet cfg.
 * Tests then import .tls text through modmain.import and read the ToolLists and ToolList rows
 * back. A WinForms timer closes any modal message box so the import does not block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GalviDex.Base;
using GalviDex.Platform;
using WTMakeList;
using Xunit;

namespace Suite.Tests
{
    /// <summary>
    /// WTMakeList as Main joins it, from behind the licence check on: its resource file, language,
    /// database, user and rights, column sizes and MainForm, then the import of a .tls file.
    /// </summary>
    public class MakeListTests
    {
        /// <summary>
        /// GetCfgSettings reads this file; WriteCfg rewrites it for each test.
        /// </summary>
        private static readonly string CfgFile = Path.Combine(WTIO.ApplicationDataRootDirectory, "WT-MakeList.cfg");
        /// <summary>
        /// The same temporary file is overwritten by every import.
        /// </summary>
        private readonly string tlsFile = Path.Combine(Path.GetTempPath(), "wt-makelist-test.tls");

        /// <summary>
        /// Invokes a private, static, parameterless modmain method by name and returns its boxed
        /// result.
        /// </summary>
        private static object Call(string method) =>
            typeof(modmain).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

        /// <summary>
        /// Used only after the constructor's InitializeSynchronous call.
        /// </summary>
        private static WTDataProvider DB => WTApplication.WTDP;

        public MakeListTests()
        {
            // The tests import FileVersion 2.0 and 2.4, neither above this value.
            modmain.SuppTLSVersion = new Version(2, 4, 0);
            // New collections, so messages and data variables from the previous test do not carry
            // over.
            modmain.Messages = new List<string>();
            modmain.VariableData = new Dictionary<string, string>();
            modmain.ResFilePath = Path.Combine(WTIO.ApplicationRootDirectory, "WT-MakeList.res");
            modmain.GetLanguage();
            modmain.InitializeSynchronous(modmain.WTML_APP_ID, modmain.WTML_APP_ID, true);

            // Every test starts from empty list, tool, material, machine and user tables.
            foreach (string table in new[] { "ToolList", "ToolLists", "Tools", "Machines", "Materials", "MatClasses", "AppUsers", "AppUserRoleLinks", "UserRoleRights" })
                DB.ExecuteNonQuery("DELETE FROM " + table + ";");
            // Named after the current OS user so the user checks find it. Lists_ND is the right
            // the last test removes.
            AddUser(1, Environment.UserName, "Lists_W", "Lists_ND");
            // Only 101 to 103 exist, so tool 999 in the missing-tool test is rejected.
            foreach (int tool in new[] { 101, 102, 103 })
                DB.ExecuteNonQuery("INSERT INTO Tools (Nr, Name) VALUES (@Nr, @Name);", new[] { "@Nr", "@Name" }, new object[] { tool, "Tool " + tool });

            Assert.True((bool)Call("WTUserExists"));
            Assert.True((bool)Call("WTUserHasBasicRights"));
            // Maps header column names to their sizes; import cuts header values to these, e.g.
            // Ident to 50.
            modmain.ToolListsColumnSizes = (Dictionary<string, int>)Call("GetToolListsDBInfo");
            // MainForm is a private static field, so it is set through reflection.
            typeof(modmain).GetField("MainForm", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new MainForm(modmain.WTLang));
            WriteCfg();
        }

        /// <summary>
        /// The user's id also serves as its role id, so each user has one role, and each right
        /// becomes one row for that role.
        /// </summary>
        private static void AddUser(int id, string name, params string[] rights)
        {
            DB.ExecuteNonQuery("INSERT INTO AppUsers (AppUserId, Name) VALUES (@Id, @Name); INSERT INTO AppUserRoleLinks (AppUserId, UserRoleId) VALUES (@Id, @Id);",
                new[] { "@Id", "@Name" }, new object[] { id, name });
            foreach (string right in rights)
                DB.ExecuteNonQuery("INSERT INTO UserRoleRights (UserRoleId, RightName) VALUES (@Id, @Right);", new[] { "@Id", "@Right" }, new object[] { id, right });
        }

        /// <summary>
        /// Writes WT-MakeList.cfg with every setting, quiet and keeping the file unless given.
        /// </summary>
        private static void WriteCfg(params string[] settings)
        {
            var all = new Dictionary<string, string>()
            {
                { "QuietMode", "True" }, { "DeleteFile", "False" }, { "ExecCmd", "" }, { "RemoveProgNumber", "False" }, { "T-Prefix", "" },
                { "ToolListsIdent", "" }, { "ToolListsDescript", "" }, { "ToolListsNCP", "" }, { "ToolListsOrder", "" },
                { "MaterialNorm", "" }, { "MaterialNormValue", "" },
            };
            // Each setting is split at its first '=' and overrides the default, so a value may
            // itself contain '='. A setting without '=' makes Substring throw.
            foreach (string setting in settings)
                all[setting.Substring(0, setting.IndexOf('='))] = setting.Substring(setting.IndexOf('=') + 1);
            // The first line starts with "*"; GetCfgSettings then reloads the new values.
            File.WriteAllLines(CfgFile, new[] { "* WT-MakeList settings" }.Concat(all.Select(x => x.Key + "=" + x.Value)));
            modmain.GetCfgSettings();
        }

        /// <summary>
        /// Imports the lines as a .tls file; message boxes are closed as they open and their texts
        /// returned.
        /// </summary>
        private List<string> Import(params string[] lines)
        {
            File.WriteAllLines(tlsFile, lines);
            var messages = new List<string>();
            using (var timer = new Timer() { Interval = 50 })
            {
                // The tick runs on the UI thread inside the modal dialog's own message loop, so it
                // can close the box that import is waiting on.
                timer.Tick += (sender, e) =>
                {
                    // ToList copies the list first, because closing a form changes
                    // Application.OpenForms.
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(x => x.Modal).ToList())
                    {
                        // Uses the private msgbox_text field when the form type has one, otherwise
                        // the form's title.
                        messages.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form) ?? form.Text);
                        form.Close();
                    }
                };
                timer.Start();
                modmain.import(tlsFile);
            }
            return messages;
        }

        private static DataTable Rows(string sql) => DB.FillDataTable(sql);

        /// <summary>
        /// Each row becomes "ToolNr T D H Pos Revolver OperatingTime", ordered by position.
        /// </summary>
        private static string[] Tools(string ident) =>
            Rows("SELECT ToolList.ToolNr, ToolList.T, ToolList.D, ToolList.H, ToolList.Pos, ToolList.Revolver, ToolList.OperatingTime FROM ToolList "
                + "INNER JOIN ToolLists ON ToolLists.Nr = ToolList.ToolListNr WHERE ToolLists.Ident='" + ident + "' ORDER BY ToolList.Pos;")
            .Rows.Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray)).ToArray();

        /// <summary>
        /// The same shape WTPut writes, with the tool lines of the grouping test.
        /// </summary>
        private static readonly string[] AddinList =
        {
            "*------- LanriNor MakeList File --------",
            "FileVersion:\"2.0\"",
            "ToolListsIdent:\"Bracket\"",
            "ToolListsDescript:\"Bracket part\"",
            "ToolListsNCP:\"4711\"",
            "Tools:",
            "101;;1;11;12;;90;",
            "102;;2;2;2;;1.5;",
        };

        [Fact]
        public void Import_of_the_addins_tool_list_creates_the_list_with_its_tools()
        {
            // No message box appeared during the import.
            Assert.Empty(Import(AddinList));

            var list = Rows("SELECT Ident, Descript, NCP FROM ToolLists;").Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { "Bracket", "Bracket part", "4711" }, list.ItemArray);
            // 90 seconds are stored as 00:01:30 and 1.5 seconds as 00:00:01.5000000. Positions
            // follow file order.
            Assert.Equal(new[] { "101 1 11 12 1 0 00:01:30", "102 2 2 2 2 0 00:00:01.5000000" }, Tools("Bracket"));
            // The file stays because the cfg has DeleteFile=False.
            Assert.True(File.Exists(tlsFile));
        }

        [Fact]
        public void Reimport_updates_listed_tools_and_appends_new_ones_after_the_last_position()
        {
            Import(AddinList);
            // Same ident, so the existing list is updated: 101 changes in place and 103 is new.
            Import("FileVersion:\"2.0\"", "ToolListsIdent:\"Bracket\"", "Tools:", "101;;1;21;22;;30;", "103;;3;3;3;;5;");

            Assert.Equal(1, Rows("SELECT Nr FROM ToolLists;").Rows.Count);
            // 101 keeps position 1 with D 21, H 22 and 30 s; 102 is untouched; 103 goes after the
            // last position, to 3.
            Assert.Equal(new[] { "101 1 21 22 1 0 00:00:30", "102 2 2 2 2 0 00:00:01.5000000", "103 3 3 3 3 0 00:00:05" }, Tools("Bracket"));
        }

        [Fact]
        public void Data_variables_fill_the_list_header_with_the_revolver_suffix_and_SUB()
        {
            // SUB with two numbers is expected to take characters 1 to 4 ("KD82"); with a
            // separator, the second part ("778" of A-778-X).
            WriteCfg("ToolListsIdent=[PROGNAME]", "ToolListsDescript=SUB([PROGNAME],1,4) & \" axis \" & [TAXIS]", "ToolListsOrder=SUB([ORDER],2,'-')");
            // The 2.4 tool line carries revolver 1, and the expected "axis 4" is TAXIS_1, the
            // value with that revolver's suffix.
            Import("FileVersion:\"2.4\"", "[DATA]", "PROGNAME=KD82_1", "TAXIS_1=4", "TAXIS_2=3", "ORDER=A-778-X", "[DATAEND]", "Tools:",
                "101;;5;1;;;2;;;1;60;7;8;Rem;How");

            Assert.Equal(new object[] { "KD82_1", "KD82 axis 4", "778" }, Rows("SELECT Ident, Descript, \"order\" FROM ToolLists;").Rows[0].ItemArray);
            Assert.Equal(new object[] { 5, 1, 1, 7, 8, "Rem", "How" },
                Rows("SELECT T, Revolver, D, Station, Orientation, Rem, How FROM ToolList;").Rows[0].ItemArray);
        }

        [Fact]
        public void A_machine_with_TRelation_takes_the_tool_ident_as_T_number()
        {
            // Machine 3 relates T to the ident but has tool lists disabled.
            DB.ExecuteNonQuery("INSERT INTO Machines (Nr, Name, TRelation, DisableToolLists) VALUES (1, 'Ident machine', true, 0), (2, 'T machine', false, 0), (3, 'Off', true, 1);");
            // Arguments are machine, T and ident. Machine 1 relates them, so the ident 101 is
            // returned.
            Assert.Equal("101", modmain.TNrORidentNr("1", "5", "101"));
            Assert.Equal("5", modmain.TNrORidentNr("2", "5", "101"));
            // With an empty T, the ident is used even on a machine without the relation.
            Assert.Equal("101", modmain.TNrORidentNr("2", "", "101"));
            Assert.Equal("5", modmain.TNrORidentNr("3", "5", "101"));
            Assert.Equal("5", modmain.TNrORidentNr("", "5", "101"));
            // With neither machine nor T, the ident is used.
            Assert.Equal("101", modmain.TNrORidentNr(null, null, "101"));
        }

        [Fact]
        public void Header_values_are_cut_to_the_column_sizes()
        {
            Assert.Equal(new[] { 50, 100, 50, 50, 50 }, new[] { "Ident", "Descript", "NCP", "Who", "Order" }.Select(x => modmain.ToolListsColumnSizes[x]));
            // A 60-character ident is cut to the 50 of its column.
            Import("FileVersion:\"2.0\"", "ToolListsIdent:\"" + new string('L', 60) + "\"", "Tools:");

            Assert.Equal(new string('L', 50), Rows("SELECT Ident FROM ToolLists;").Rows[0][0]);
        }

        [Fact]
        public void A_tool_that_is_not_in_the_database_is_reported_and_not_imported()
        {
            var messages = Import("FileVersion:\"2.0\"", "ToolListsIdent:\"Bracket\"", "Tools:", "101;;1;1;1;;1;", "999;;2;2;2;;1;");

            Assert.Equal(new[] { "101 1 1 1 1 0 00:00:01" }, Tools("Bracket"));
            // Exactly one message box, and its text names the missing tool.
            Assert.Contains("999", Assert.Single(messages));
        }

        [Fact]
        public void ExecCmd_runs_after_the_import_with_the_list_number()
        {
            string script = Path.Combine(Path.GetTempPath(), "wt-execcmd.sh"), output = script + ".out";
            File.Delete(output);
            File.WriteAllText(script, "#!/bin/sh\necho \"$1\" > " + output + "\n");
            System.Diagnostics.Process.Start("chmod", "+x " + script).WaitForExit();
            // The path is quoted in ExecCmd; the script writes its first argument to the output
            // file.
            WriteCfg("ExecCmd=\"" + script + "\"");
            Import(AddinList);

            // The command runs apart from the import, so the output is polled for up to 100×100
            // ms, i.e. 10 s.
            for (int i = 0; i < 100 && !File.Exists(output); i++)
                System.Threading.Thread.Sleep(100);
            Assert.Equal(Rows("SELECT Nr FROM ToolLists;").Rows[0][0].ToString(), File.ReadAllText(output).Trim());
        }

        [Fact]
        public void DeleteFile_removes_the_imported_file()
        {
            WriteCfg("DeleteFile=True");
            Import(AddinList);

            Assert.False(File.Exists(tlsFile));
            // The tools were still imported before the file was removed.
            Assert.Equal(2, Tools("Bracket").Length);
        }

        [Fact]
        public void OK_stores_the_material_and_machine_shown_in_the_form()
        {
            DB.ExecuteNonQuery("INSERT INTO MatClasses (Nr, DMC) VALUES (3, 'ST'); INSERT INTO Materials (Nr, MatClassNr, Description, Quality, DIN) VALUES (7, 3, 'Steel', 'C45', '1.0503');");
            // Norm DIN with value 1.0503 leads to material 7 and its class 3.
            WriteCfg("MaterialNorm=DIN", "MaterialNormValue=1.0503");
            Import("FileVersion:\"2.0\"", "ToolListsIdent:\"Bracket\"", "MachineNr:\"4\"", "Tools:");

            // The machine number comes from the MachineNr header; material and class come from the
            // cfg norm.
            Assert.Equal(new object[] { 4, 7, 3 }, Rows("SELECT MachineNr, MaterialNr, MatClassNr FROM ToolLists;").Rows[0].ItemArray);
            Assert.Equal("1.0503", modmain.GetMatValue(7, "NORMVALUE"));
            // Looks the material up by its class code ST.
            Assert.Equal(7, modmain.GetMat("ST", "NR"));
        }

        [Fact]
        public void A_user_with_write_right_only_may_not_create_a_list()
        {
            DB.ExecuteNonQuery("DELETE FROM UserRoleRights WHERE RightName='Lists_ND';");
            // The user is reloaded after the right is removed, so the check sees only Lists_W.
            modmain.CurrentWTUser = GalviDex.Platform.WTEntities.AppUser.GetUserByName(DB, Environment.UserName);
            var messages = new List<string>();
            using (var timer = new Timer() { Interval = 50 })
            {
                timer.Tick += (sender, e) => Application.OpenForms.Cast<Form>().Where(x => x.Modal).ToList().ForEach(x => { messages.Add(x.Text); x.Close(); });
                timer.Start();
                // Refuses and shows exactly one modal message, which the timer closes.
                Assert.False(modmain.WTUserCanCreateToolList());
            }
            Assert.Single(messages);
            // Lists_W alone still counts as basic rights.
            Assert.True((bool)Call("WTUserHasBasicRights"));
        }
    }
}
