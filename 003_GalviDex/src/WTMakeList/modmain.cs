/*
 * Imports tool list files into the platform database from a Windows Forms application. Main checks
 * the resource file, loads messages, initialises the platform, checks the license and user rights,
 * reads ToolLists column sizes and hands over to MainForm. GetCfgSettings fills QuietMode,
 * ExecCmd, the prefix, the encoding, the delete flag and the CFG_ templates that
 * SetToolListFromData later applies. import reads a file line by line: a FILEVERSION line, header
 * key="value" lines, an optional data section, then a TOOLS line after which every line is a
 * semicolon-separated tool row written to ToolList. Static fields carry state between these steps,
 * so the column sizes must be loaded before import runs.
 */
namespace WTMakeList
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Runtime.CompilerServices;
	using System.Text;
	using System.Windows.Forms;
	using GalviDex.Base;
	using GalviDex.Base.UI.Components;
	using GalviDex.Platform;
	using GalviDex.Platform.WTEntities;
	using Microsoft.VisualBasic;
	using Microsoft.VisualBasic.CompilerServices;

	public partial class modmain : WTApplication
	{
		// ***********************  Constants   ********************
		public const string WTML_APP_ID = "WTML";

		public static string ImpPfad, ImpFile;
		public static string L_ID, T_ID, Prefix, MachineNR, MachineName, DATOSMaterialCode;
		public static string ToolListsDescript, ToolListsWho, ToolListsNCP, ToolListsOrder, MaterialNorm, MaterialNormValue;
		public static int? MaterialClassNr, MaterialNr;
		// First String = Variable Name (Just Variable Name and no $ sign and nop quotes or brakets), 2. we store here the values from variables
		public static Dictionary<string, string> VariableData;
		private static string CFG_TLIdent = "";
		private static string CFG_TLDescr = "";
		private static string CFG_TLNCP = "";
		private static string CFG_TLOrder = "";
		private static string CFG_MatNorm = "";
		private static string CFG_MatNormValue = "";
		/// <summary>
		/// Holds "True" or "False" once GetCfgSettings has read any setting line, and stays empty
		/// without one, in which case import keeps the file.
		/// </summary>
		private static string CFG_DeleteFile = "";
		private static bool CFG_RemoveProgNumber = false;
		public static QuietModes QuietMode;
		public static string ExecCmd; // executable cmd to be run after a successful import
		public static string EncodingSetting;
		public static string MsgTitle;
		public static Version SuppTLSVersion; // supported toollist schema version
		public static List<string> Messages; // language file lines
		private static MainForm MainForm;
		public static GalviDex.Platform.WTEntities.AppUser CurrentWTUser;

		public static string ResFilePath;
		/// <summary>
		/// Maximum lengths of ToolLists columns keyed Ident, Descript, NCP, Who and Order; import
		/// cuts header values to these.
		/// </summary>
		public static Dictionary<string, int> ToolListsColumnSizes;

		[STAThread]
		public static void Main(string[] args)
		{
			try
			{
				// Import files whose major version differs, or whose minor version is above 4, are
				// rejected in import.
				SuppTLSVersion = new Version(2, 4, 0);

				Application.EnableVisualStyles();
				Messages = new List<string>();
				VariableData = new Dictionary<string, string>();
				MsgTitle = $"WT-MakeList {Assembly.GetExecutingAssembly().GetName().Version.ToString(3)}";
				ResFilePath = Path.Combine(WTIO.ApplicationRootDirectory, "WT-MakeList.res");
				// The resource file supplies every GetResMessage text, so it must exist before
				// GetLanguage and any later message.
				if (!ResourceFileExists())
				{
					Environment.Exit(2);
				}

				GetLanguage();
				InitializeSynchronous(WTML_APP_ID, WTML_APP_ID, true);

				if (!IsLicenseValid())
				{
					MsgBox(GetMessageSafe(4, GetResMessage("lic_error")));
					Environment.Exit(2);
				}

				// WTUserExists runs first and sets CurrentWTUser, which the rights check then
				// reads.
				if (!WTUserExists() || !WTUserHasBasicRights())
				{
					Environment.Exit(2);
				}

				ToolListsColumnSizes = GetToolListsDBInfo();
				MainForm = new MainForm(WTLang);
				MainForm.Form1Init();
				Environment.ExitCode = 0; // exit success
			}
			catch (Exception ex)
			{
				// Any exception during start-up ends with exit code 2.
				WTAppExceptionHandler AppExceptionHandler = new WTAppExceptionHandler("An error has occured:");
				AppExceptionHandler.ProcessException(ex);
				Environment.ExitCode = 2;
			}
		}

		/// <summary>
		/// Reads the column sizes of the ToolLists table.
		/// </summary>
		/// <returns>Dictionary(Of System.String, System.Int32) with the keys: Ident, Descript, NCP, Who and Order</returns>
		private static Dictionary<string, int> GetToolListsDBInfo()
		{
			Dictionary<string, int> dict = new Dictionary<string, int>();
			List<string> DBFields = new List<string>();
			DBFields.Add("Ident");
			DBFields.Add("Descript");
			DBFields.Add("NCP");
			DBFields.Add("Who");
			DBFields.Add("Order");
			foreach (string Field in DBFields)
			{
				// The dictionary keys are the column names themselves, which import looks up when
				// cutting header values.
				dict.Add(Field, new FieldProperties(WTDP, "ToolLists", Field).ColumnSize);
			}

			return dict;
		}

		private static bool WTUserExists()
		{
			// The user name comes from the platform's temporary settings; when found, the user is
			// also published to WTTechApplication.appUser.
			CurrentWTUser = GalviDex.Platform.WTEntities.AppUser.GetUserByName(WTDP, TempSettings.GetInstance().UserName);

			if (CurrentWTUser == null)
			{
				MsgBox(string.Format(GetMessageSafe(20, GetResMessage("wtusernotfound")), TempSettings.GetInstance().UserName));
			}
			else
			{
				WTTechApplication.appUser = CurrentWTUser;
			}

			return CurrentWTUser != null;
		}

		private static bool WTUserHasBasicRights()
		{
			if (WTUserHasNoToolListWNDRights())
			{
				MsgBox(string.Format(GetMessageSafe(21, GetResMessage("wtuserhasnorights")), CurrentWTUser.Name));
				return false;
			}

			return true;
		}

		private static bool WTUserHasNoToolListWNDRights()
		{
			// True only when the user has neither Lists_W nor Lists_ND.
			return !CurrentWTUser.GetRight("Lists_W") & !CurrentWTUser.GetRight("Lists_ND");
		}

		private static bool WTUserHasToolListRights(string Listname)
		{
			// An existing list needs no further right; only when the ident is unknown is the
			// create right checked, which may show a message. An empty ident counts as unknown.
			return GetToolListsNrByIdent(Listname, out _) || WTUserCanCreateToolList();
		}

		public static bool GetToolListsNrByIdent(string Listname, out int nr)
		{
            nr = 0;
            if (string.IsNullOrEmpty(Listname))
            {
                return false;
            }

            // Single quotes are doubled so the ident stays one SQL string literal, e.g. AB'C
            // becomes AB''C; nr is 0 when no row or a null Nr comes back.
            int? sqlValue = WTApplication.WTDP.GetScalar<int?>("SELECT Nr FROM ToolLists WHERE (ToolLists.Ident='" + Listname.Replace("'", "''") + "');");
            nr = sqlValue ?? 0;
            return sqlValue.HasValue;
        }

        internal static bool WTUserCanCreateToolList()
		{
			if (WTUserHasOnlyToolListWRights())
			{
				MsgBox(string.Format(GetMessageSafe(22, GetResMessage("wtuserhasnocreateright")), CurrentWTUser.Name));
				return false;
			}

			return true;
		}

		private static bool WTUserHasOnlyToolListWRights()
		{
			// Lists_W without Lists_ND is treated as write-only: such a user may fill existing
			// lists but not create one.
			return CurrentWTUser.GetRight("Lists_W") & !CurrentWTUser.GetRight("Lists_ND");
		}

		private static bool IsLicenseValid()
		{
			// Only a Professional license passes.
			return GalviDex.Base.WTRegistryProtection.GetInstance().GetLicense() == GalviDex.Base.WTKeyLicense.Professional;
		}

		private static bool ResourceFileExists()
		{
			if (File.Exists(ResFilePath))
			{
				return true;
			}

			MsgBox("File '" + ResFilePath + "' is missing. Stopping WTMakeList.");
			return false;
		}

		public static void MsgBox(string st)
		{
			// Every message uses the application title built in Main and an information icon.
			MessageBox.Show(st, MsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>
		/// Replacement for the GetMessage To ensure That a computation of string always returns something If there Is no response.
		/// </summary>
		/// <param name="msgId">id of message</param>
		/// <param name="resMsg">resource message containing the default value if no message could be found</param>
		/// <returns>a string containing the searched message</returns>
		public static string GetMessageSafe(int msgId, string resMsg)
		{
			return WTLang.GetMsgSafe(msgId, resMsg);
		}

		public static string comma2point(string s)
		{
			string result = "", c;
			short i = 0;

			// Walks the string one character at a time with 1-based VB positions, replacing every
			// comma, so "1,5" becomes "1.5".
			for (i = 1; i <= Strings.Len(s); i++)
			{
				c = s.Substring(i - 1, 1);
				if (c == ",")
				{
					c = @".";
				}

				result = result + c;
			}

			return result;
		}

		private static int GetStartToolpos(int ToolListNr)
		{
			int result;
			// MAX(Pos) is NULL for a list without tools, which gives position 1; otherwise new
			// tools follow the highest existing position, e.g. a maximum of 7 gives 8.
			using (var table = WTDP.FillDataTable("SELECT MAX(Pos) AS MaxPos FROM ToolList WHERE (ToolListNr=" + ToolListNr.ToString() + ");"))
			{
				if (table.Rows[0].Field<object>("MaxPos") != null)
				{
					result = table.Rows[0].Field<short>("MaxPos") + 1; // first tool position for the tools to be imported
					// A maximum of -1 would give 0, which is also raised to 1.
					if (result == 0)
					{
						result = 1;
					}
				}
				else
				{
					result = 1;
				}
			}

			return result;
		}

		/// <summary>
		/// Cuts data to maxLength characters if it is longer.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="maxLength"></param>
		/// <returns>string</returns>
		public static string CheckLength(string data, int maxLength)
		{
			var result = data;
			// Null or empty input is returned unchanged; e.g. ABCDEFG with maxLength 4 becomes
			// ABCD.
			if (!string.IsNullOrEmpty(data) && data.Length > maxLength)
			{
				result = data.Substring(0, maxLength);
			}

			return result;
		}

		/// <summary>
		/// Imported data don not hold any ID field so keys have to be detected with an Insert or Update functions.
		/// </summary>
		/// <param name="ImpFile"></param>
		public static void import(string ImpFile)
		{
			if (string.IsNullOrEmpty(ImpFile) || !File.Exists(ImpFile)) { return; }

            Version FileVersion = new Version();
            string T5;
            string T6 = null;
            string T7 = null;
            string T8 = null;
            string TA = null;
            string TB = null;
            string TD = null;
            string TC = null;
            string TF = null;
            string TJ = null;
            string TK = null;
            string TL = null;
            string TM = null;

            var FehlendeTools = new List<string>();
            int ToolListNr = 0;

            // Header values are reset for each import; L_ID, QuietMode and VariableData keep
            // whatever they held.
            ToolListsDescript = "";
            DATOSMaterialCode = "";
            MachineName = "";
            MachineNR = "";
            ToolListsWho = "";
            ToolListsNCP = "";
            ToolListsOrder = "";
            MaterialNorm = "";
            MaterialNormValue = "";
            MaterialClassNr = null;
            MaterialNr = null;
            int StartToolPos = 0;
            bool InImportSection = false;

            Encoding Enc;
            // An unknown or missing Encoding setting falls back to the system default code page.
            try
            {
                Enc = Encoding.GetEncoding(EncodingSetting);
            }
            catch
            {
                Enc = Encoding.Default;
            }

            string[] lines = File.ReadAllLines(ImpFile, Enc);
            foreach (string buffer in lines)
            {
                // Lines starting with * or # are skipped everywhere, including among tool rows.
                if (buffer.StartsWith("*") || buffer.StartsWith("#"))
                {
                    continue;
                } // comments are allowed in import files

                // first analyze file version
                if (buffer.ToUpperInvariant().Contains("FILEVERSION"))
                {
                    // The value must be quoted, e.g. FileVersion="2.4"; new Version throws on text
                    // it cannot parse.
                    FileVersion = new Version(GetTAG(buffer, 2));
                }
                else
                {
                    // Accepted are 2.0 to 2.4: 2.5 fails the minor test and 3.0 the major one.
                    // Version() starts at 0.0, so any other significant line before FILEVERSION
                    // also stops the program.
                    if (FileVersion.Minor > SuppTLSVersion.Minor | FileVersion.Major != SuppTLSVersion.Major)
                    {
                        MsgBox(GetMessageSafe(7, GetResMessage("fileversion")) + $"{FileVersion}" + GetMessageSafe(8, GetResMessage("tls_notsupported")));
                        Environment.Exit(2);
                        break;
                    }

                    if (!InImportSection)
                    {
                        // GetTAG mode 1 gives the text before the first '=' (or ':'), or a whole
                        // [..] header; keys are compared upper-cased.
                        switch (GetTAG(buffer, 1).ToUpper())
                        {
                            case "[DATA]":
                                // ReadData rescans the file from its first line rather than from
                                // this marker.
                                VariableData = ReadData(lines);
                                break;

                            case "TOOLLISTSIDENT": // Identification
                                // Header values are read with GetTAG mode 2, so they must be in
                                // double quotes, and are cut to the ToolLists column sizes.
                                L_ID = CheckLength(GetTAG(buffer, 2), ToolListsColumnSizes["Ident"]);
                                break;

                            case "TOOLLISTSDESCRIPT":
                                ToolListsDescript = CheckLength(GetTAG(buffer, 2), ToolListsColumnSizes["Descript"]);
                                break;

                            case "DATOSMATERIALCODE":
                                DATOSMaterialCode = GetTAG(buffer, 2);
                                break;

                            case "MACHINENAME":
                                MachineName = GetTAG(buffer, 2);
                                break;

                            case "MACHINENR":
                                // A non-numeric machine number becomes empty, which later makes
                                // TNrORidentNr skip the machine lookup.
                                MachineNR = int.TryParse(GetTAG(buffer, 2), out int result) ? result.ToString() : string.Empty;
                                break;

                            case "TOOLLISTSWHO":
                                ToolListsWho = CheckLength(GetTAG(buffer, 2), ToolListsColumnSizes["Who"]);
                                break;

                            case "TOOLLISTSNCP":
                                ToolListsNCP = CheckLength(GetTAG(buffer, 2), ToolListsColumnSizes["NCP"]);
                                break;

                            case "TOOLLISTSORDER":
                                ToolListsOrder = CheckLength(GetTAG(buffer, 2), ToolListsColumnSizes["Order"]);
                                break;

                            case "MATERIALNORM":
                                MaterialNorm = GetTAG(buffer, 2);
                                break;

                            case "MATERIALNORMVALUE":
                                MaterialNormValue = GetTAG(buffer, 2);
                                break;

                            case "QUIETMODE":
                                QuietMode = StringToQuietMode(GetTAG(buffer, 2));
                                break;

                            case "TOOLS":
                                // Configured templates now overwrite the matching header values,
                                // then the user's right to the resulting list ident is checked.
                                SetToolListFromData(VariableData);
                                if (!WTUserHasToolListRights(L_ID)) { Environment.Exit(2); }
                                MainForm.PopulateControls();
                                // QuietMode False always shows the dialog; any other mode shows it
                                // only when no ident is known, and otherwise confirms through the
                                // OK handler without user input. Cancel ends the program before
                                // any tool row is written and before the file is deleted.
                                if (QuietMode == QuietModes.False)
                                {
                                    if (MainForm.ShowDialog() == DialogResult.Cancel)
                                    {
                                        // stop on cancel which means no files are deleted and no import is happening
                                        Environment.Exit(Environment.ExitCode);
                                    }
                                }
                                else if (string.IsNullOrEmpty(L_ID))
                                {
                                    if (MainForm.ShowDialog() == DialogResult.Cancel)
                                    {
                                        Environment.Exit(Environment.ExitCode);
                                    }
                                }
                                else
                                {
                                    MainForm.btnOK_Click(MainForm.btnOK, new EventArgs());
                                }

                                // The list number is looked up by ident after the dialog step; it
                                // stays 0 if no list with that ident exists.
                                GetToolListsNrByIdent(L_ID, out ToolListNr);
                                StartToolPos = GetStartToolpos(ToolListNr);
                                InImportSection = true;
                                // continue keeps the TOOLS line itself out of the tool-row
                                // handling below.
                                continue;
                        }
                    }

                    // now is the data import section
                    if (InImportSection)
                    {
                        var TLT = new ToolListToolExt(WTDP, 0L);

                        // Field 1 is the tool ident; a leading configured prefix is removed, e.g.
                        // prefix T turns T123 into 123, and with no prefix nothing is cut.
                        T_ID = Strings.Trim(GetTool(buffer, 1));
                        if (Strings.Left(T_ID, Strings.Len(Prefix)) == Prefix)
                        {
                            T_ID = Strings.Mid(T_ID, Strings.Len(Prefix) + 1);
                        }

                        // Field 3 is the T number; field 2 is not read.
                        T8 = GetTool(buffer, 3);
                        // From 2.3 on, each row carries three D and three H values, so the field
                        // numbers below shift with the version, and field 15 (How) exists from
                        // 2.4.
                        if (FileVersion.Major == 2 & FileVersion.Minor >= 3) // Fileversion 2.3 above
                        {
                            T5 = GetTool(buffer, 4);
                            T6 = GetTool(buffer, 5);
                            T7 = GetTool(buffer, 6);
                            TA = GetTool(buffer, 7);
                            TB = GetTool(buffer, 8);
                            TD = GetTool(buffer, 9);
                            TF = GetTool(buffer, 10);
                            // An empty revolver field counts as revolver 0.
                            if (TF.Length == 0)
                            {
                                TF = "0";
                            }

                            TC = GetTool(buffer, 11);
                            TJ = GetTool(buffer, 12);
                            TK = GetTool(buffer, 13);
                            TL = GetTool(buffer, 14);
                            if (FileVersion.Minor >= 4)
                            {
                                TM = GetTool(buffer, 15); // How since 2.4
                            }
                        }
                        else
                        {
                            // Before 2.3 only one D and one H value are present; D2, D3, H2, H3
                            // and How are not read here.
                            T5 = GetTool(buffer, 4);
                            TA = GetTool(buffer, 5);
                            TF = GetTool(buffer, 6);
                            if (TF.Length == 0)
                            {
                                TF = "0";
                            }

                            TC = GetTool(buffer, 7);
                            TJ = GetTool(buffer, 8);
                            TK = GetTool(buffer, 9);
                            TL = GetTool(buffer, 10);
                        }

                        // Blank rows and rows without a tool ident are skipped.
                        if (!string.IsNullOrEmpty(Strings.Trim(buffer)) && !string.IsNullOrEmpty(T_ID))
                        {
                            // first check if there is a valid tool inside the database
                            bool existingTool = int.TryParse(T_ID, out int ToolNr);
                            // The ident must be a numeric Tools.Nr that exists; anything else is
                            // collected as a missing tool and reported at the end.
                            if (!existingTool || (existingTool && WTDP.FillDataTable("SELECT Tools.Nr FROM Tools where Tools.Nr = " + ToolNr + ";").IsEmpty()))
                            {
                                FehlendeTools.Add($@"       {T_ID}" + ControlChars.Cr);
                            }
                            else
                            {
                                // T comes from TNrORidentNr: either the row's T number or the tool
                                // number itself, depending on the machine.
                                int tntr = Convert.ToInt32(TNrORidentNr(MachineNR, T8, ToolNr.ToString()));
                                int revolver = Convert.ToInt32(TF);
                                // A row for the same list, tool, T and revolver is reloaded and
                                // updated; otherwise a new row is appended at the next free
                                // position, so re-importing a file updates rows instead of
                                // duplicating them.
                                var ToolListDuplicatesCheck = WTDP.FillDataTable("SELECT ToolList.Nr FROM ToolList where ToolList.TooLListNr = " + ToolListNr + " and ToolList.ToolNr = " + ToolNr + " and ToolList.T = " + tntr + " and ToolList.Revolver = " + revolver + ";");
                                if (!ToolListDuplicatesCheck.IsEmpty())
                                {
                                    TLT.Nr = ToolListDuplicatesCheck.Rows[0].Field<int>("Nr");
                                    TLT.FillData(false);
                                }
                                else
                                {
                                    TLT = new ToolListToolExt(WTDP, 0L);
                                    TLT.ToolNr = ToolNr;
                                    TLT.T = tntr;
                                    if (Strings.Len(TF) > 0)
                                    {
                                        TLT.Revolver = Convert.ToInt32(TF);
                                    }
                                    TLT.Pos = StartToolPos;
                                    StartToolPos++;
                                    TLT.ToolListNr = ToolListNr;
                                }

                                // Numeric fields are only assigned when they parse, so an empty
                                // field keeps an updated row's stored value; remark and How are
                                // always overwritten.
                                if (int.TryParse(T5, out int result))
                                {
                                    TLT.D = result;
                                }
                                if (int.TryParse(T6, out result))
                                {
                                    TLT.D2 = result;
                                }
                                if (int.TryParse(T7, out result))
                                {
                                    TLT.D3 = result;
                                }
                                if (int.TryParse(TA, out result))
                                {
                                    TLT.H = result;
                                }
                                if (int.TryParse(TB, out result))
                                {
                                    TLT.H2 = result;
                                }
                                if (int.TryParse(TD, out result))
                                {
                                    TLT.H3 = result;
                                }
                                // Operating time is given in seconds and parsed with the current
                                // culture's number format.
                                if (float.TryParse(TC, out float result2))
                                {
                                    TLT.OperatingTime = TimeSpan.FromSeconds(result2);
                                }

                                if (int.TryParse(TJ, out result))
                                {
                                    TLT.Station = result;
                                }
                                if (int.TryParse(TK, out result))
                                {
                                    TLT.Orientation = result;
                                }
                                TLT.Rem = TL;
                                TLT.How = TM;
                                TLT.DBUpdateOrInsert();
                            }
                        }
                    }
                }
            }

            // One missing tool and several use different message texts; each entry is an indented
            // ident ending in a carriage return.
            if (FehlendeTools.Count > 0)
            {
                if (FehlendeTools.Count == 1)
                {
                    MsgBox(GetMessageSafe(9, GetResMessage("toolassembly")) + ControlChars.Cr + string.Join("", FehlendeTools.ToArray()) + GetMessageSafe(10, GetResMessage("ta_inexistent")));
                }
                else
                {
                    MsgBox(GetMessageSafe(17, GetResMessage("tools")) + ControlChars.Cr + string.Join("", FehlendeTools.ToArray()) + GetMessageSafe(18, GetResMessage("t's_notimported")));
                }
            }

            // works like shell but not as blocking
            if (!string.IsNullOrEmpty(ExecCmd) && File.Exists(ExecCmd))
            {
                // The command gets the list number as its only argument and is started without
                // waiting for it; the number is passed as 0 when no list was found.
                var StartInfo = new ProcessStartInfo(ExecCmd, ToolListNr.ToString());
                StartInfo.CreateNoWindow = true;
                StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                Process.Start(StartInfo);
            }

            try
            {
                // The import file is deleted unless DeleteFile=False was configured; a failed
                // delete ends the program with code 2.
                if (CFG_DeleteFile.Equals("True", StringComparison.InvariantCultureIgnoreCase)) { File.Delete(ImpFile); }
            }
            catch (Exception)
            {
                MsgBox(ImpFile + "\r\n" + GetMessageSafe(19, GetResMessage("tlsnotdeleted")));
                Environment.Exit(2);
            }
        }

        private static string GetTAG(string buf, short mode)
        {
            string result;
            int p1 = 0, p2 = 0;

            // Header lines such as [DATA] are returned whole for every mode.
            if (buf.StartsWith("[") & buf.EndsWith("]")) // a header is returned as is
            {
                return buf;
            }

            // '=' takes precedence: if the line holds any '=', its first one is the separator,
            // even when a ':' comes earlier.
            if (Strings.InStr(1, buf, "=", Microsoft.VisualBasic.CompareMethod.Text) > 0)
            {
                p1 = Strings.InStr(1, buf, "=", Microsoft.VisualBasic.CompareMethod.Text);
            }
            else
            {
                p1 = Strings.InStr(1, buf, ":", Microsoft.VisualBasic.CompareMethod.Text);
            }

            if (p1 > 0) // tag was detected
            {
                // Mode 3 returns everything after the separator unchanged, mode 2 the text between
                // the first two double quotes after it, and any other mode the key before it.
                if (mode == 3)
                {
                    result = Strings.Mid(buf, p1 + 1);
                }
                else if (mode == 2)
                {
                    string st = Strings.Mid(buf, p1 + 1);
                    // Example: for st = "ABC" the quotes are at 1 and 5, giving Mid(st, 2, 3) =
                    // ABC. The second search starts at position 2, so the opening quote has to
                    // follow the separator directly; an unquoted or empty value gives an empty
                    // result.
                    int i = Strings.InStr(1, st, "\"", Microsoft.VisualBasic.CompareMethod.Text);
                    p2 = Strings.InStr(2, st, "\"", Microsoft.VisualBasic.CompareMethod.Text);
                    p2 = p2 - i - 1;
                    i = i + 1;
                    if (p2 < 1)
                    {
                        result = "";
                    }
                    else
                    {
                        result = Strings.Mid(st, i, p2);
                    }
                }
                else
                {
                    result = Strings.Left(buf, p1 - 1);
                }
            }
            else
            {
                // Lines without '=' or ':' give an empty string.
                result = "";
            }

            return result;
        }

        private static string GetTool(string buf, short count)
        {
            int p0 = 0;
            int p, i;
            short n = 0;

            // Counting semicolons first lets a request past the last field return an empty string.
            for (i = 1; i <= buf.Length; i++)
            {
                if (Strings.Mid(buf, i, 1) == ";")
                {
                    n++;
                }
            }

            if (n < count - 1)
            {
                return "";
            }

            p = 0;
            // The appended ';' terminates the last field, so e.g. "12;A;5" with count 3 scans to
            // the semicolons at 3, 5 and 7 and returns 5.
            buf = buf + ";";
            for (i = 1; i <= count; i++)
            {
                p0 = p + 1;
                p = Strings.InStr(p + 1, buf, ";", Microsoft.VisualBasic.CompareMethod.Text); // from semicolon to semicolon

                if (p == 0)
                {
                    i = count;
                }
            }

            if (p > 0)
            {
                return Strings.Mid(buf, p0, p - p0);
            }

            if (count != 1)
            {
                return "";
            }

            return buf;
        }

        public static void GetCfgSettings()
        {
            int cfgFileNr = 0;
            string CfgFilePath, buffer;
            string tmp = null;

            // The configuration file is read from the application data root, while the resource
            // file comes from the application root directory.
            CfgFilePath = Path.Combine(WTIO.ApplicationDataRootDirectory, "WT-MakeList.cfg");

            // QuietMode and ExecCmd are reset first; the other settings keep their values when the
            // file or a line for them is missing.
            QuietMode = QuietModes.False;
            ExecCmd = "";
            cfgFileNr = FileSystem.FreeFile();
            // Dir returns an empty string when the file is absent, so no settings are read then.
            if (Strings.Len(FileSystem.Dir(CfgFilePath)) > 0 & !string.IsNullOrEmpty(CfgFilePath))
            {
                FileSystem.FileOpen(cfgFileNr, CfgFilePath, OpenMode.Input, OpenAccess.Read, OpenShare.Shared);
                while (!FileSystem.EOF(cfgFileNr))
                {
                    buffer = FileSystem.LineInput(cfgFileNr).Trim();
                    if (buffer.StartsWith("*") || buffer.StartsWith("#")) { continue; } // allow comments
                    if (string.IsNullOrEmpty(buffer)) { continue; } // allow empty lines


                    // Each line is tested against every setting name as a case-insensitive
                    // substring anywhere in the line, value included, and GetTAG mode 3 takes the
                    // raw text after '=' or ':'.
                    GetSetting(buffer, "T-Prefix", ref Prefix);


                    if (GetSetting(buffer, "QuietMode", ref tmp))
                    {
                        QuietMode = StringToQuietMode(tmp);
                    }

                    // execute command after successful tool list imports
                    if (GetSetting(buffer, "ExecCmd", ref ExecCmd))
                    {
                        // Quotes are stripped so a quoted path can be tested and started; a
                        // missing file only warns and the command is kept, though import then
                        // skips it.
                        ExecCmd = ExecCmd.Replace("\"", string.Empty).Trim();
                        if (!string.IsNullOrEmpty(ExecCmd) && !File.Exists(ExecCmd))
                        {
                            MsgBox(string.Format(GetMessageSafe(23, GetResMessage("execcmdfilenotfound")), ExecCmd));
                        }
                    }

                    GetSetting(buffer, "ToolListsIdent", ref CFG_TLIdent);
                    GetSetting(buffer, "ToolListsDescript", ref CFG_TLDescr);
                    GetSetting(buffer, "ToolListsNCP", ref CFG_TLNCP);
                    GetSetting(buffer, "ToolListsOrder", ref CFG_TLOrder);
                    if (buffer.IndexOf("RemoveProgNumber", StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        // bool.TryParse accepts True or False in any case; anything else sets
                        // false.
                        bool.TryParse((GetTAG(buffer, 3) ?? "").Trim().ToUpper(), out CFG_RemoveProgNumber);
                    }

                    // MaterialNorm is also a substring of MaterialNormValue, so it is only tried
                    // when the longer name did not match.
                    if (!GetSetting(buffer, "MaterialNormValue", ref CFG_MatNormValue)) { GetSetting(buffer, "MaterialNorm", ref CFG_MatNorm); }
                    GetSetting(buffer, "Encoding", ref EncodingSetting);
                    GetSetting(buffer, "DeleteFile", ref CFG_DeleteFile);
                    // Runs for every setting line, so any value other than False, including an
                    // empty one, becomes True.
                    CFG_DeleteFile = CFG_DeleteFile.Equals("False", StringComparison.InvariantCultureIgnoreCase) ? "False" : "True";
                }
                FileSystem.FileClose(cfgFileNr);
            }
        }

        public static QuietModes StringToQuietMode(string qm)
        {
            QuietModes result = QuietModes.False;

            try
            {
                // Names are matched ignoring case; null or an unknown name falls back to False.
                result = (QuietModes)Enum.Parse(typeof(QuietModes), qm, true);
            }
            catch (Exception)
            {
            }

            return result;
        }

        public static bool GetSetting(string buffer, string find, ref string settingValue)
        {
            // When the name is not found, the ref value is left untouched and false is returned.
            if (buffer.IndexOf(find, StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                settingValue = (GetTAG(buffer, 3) ?? "").Trim();
                return true;
            }

            return false;
        }

        public static void GetLanguage()
        {
            int fileID = FileSystem.FreeFile();
            FileSystem.FileOpen(fileID, ResFilePath, OpenMode.Input, OpenAccess.Read, OpenShare.Shared);
            while (!FileSystem.EOF(fileID))
            {
                string buffer = FileSystem.LineInput(fileID);
                // Literal backslash-n sequences in the resource file become real line breaks.
                Messages.Add(Strings.Replace(buffer, "\\n", Environment.NewLine, 1, -1, Microsoft.VisualBasic.CompareMethod.Binary)); // replace all occurrences of \n
            }
            FileSystem.FileClose(fileID);
        }

        public static string GetResMessage(string key)
        {
            foreach (string message in Messages)
            {
                // Lines have the form key|text, and the stored key must be lower case while the
                // requested key may be in any case: lic_error matches a line lic_error|... and
                // returns the text after the bar. The first matching line wins.
                if (Strings.Left(message, Strings.Len(key) + 1) == Strings.LCase(key) + "|")

                    return Strings.Mid(message, Strings.Len(key) + 2);
            }

            // An unknown key is reported and the key itself is returned, so callers always get a
            // string.
            MsgBox("Error retrieving string " + key + ".");
            return key;
        }

        public static object GetMatValue(int? normValue, string what)
        {
            object result = null;
            // The application setting MaterialField1 is used as the column name for NORMVALUE.
            string NormColumnn = AppSettings.GetInstance(null).MaterialField1;


            if (normValue.HasValue)
            {
                DataTable DT = WTDP.FillDataTable("SELECT materials.* FROM materials WHERE (Materials.Nr=" + normValue + ");");
                if (DT.IsEmpty())
                {
                    return null;
                }

                // what is compared upper-cased; an unknown selector leaves the result null.
                switch (Strings.UCase(what) ?? "")
                {
                    case "NORMVALUE":
                        result = DT.Rows[0].Field<object>(NormColumnn);

                        break;

                    case "DESCRIPTION":
                        result = DT.Rows[0].Field<object>("Description");

                        break;

                    case "QUALITY":
                        result = DT.Rows[0].Field<object>("Quality");

                        break;

                    case "NR":
                        result = DT.Rows[0].Field<object>("Nr");

                        break;
                }
            }
            else
            {
                return null;
            }

            // Database nulls are returned as null as well, so callers see one empty case.
            if (result is null || Information.IsDBNull(result))
            {
                return null;
            }

            return result;
        }

        public static object GetMatValueFromNormValue(string norm, string normValue, string what)
        {
            object result = null;

            // Runs when either argument is non-empty; norm is inserted as the column name and
            // normValue as the compared text with quotes doubled. Only the first matching material
            // row is used.
            if (!string.IsNullOrEmpty(norm) | !string.IsNullOrEmpty(normValue))
            {
                DataTable matTable = WTDP.FillDataTable("SELECT Materials.MatClassNr, Materials.Nr, Materials.Description, Materials.Quality " + "FROM Materials " + "WHERE ((Materials." + norm + " )='" + (normValue ?? "").Replace("'", "''") + "');");
                if (matTable.IsEmpty())
                {
                    return null;
                }

                switch (Strings.UCase(what) ?? "")
                {
                    case "DESCRIPTION":
                        result = matTable.Rows[0].Field<object>("Description");

                        break;

                    case "QUALITY":
                        result = matTable.Rows[0].Field<object>("Quality");

                        break;

                    case "NR":
                        result = matTable.Rows[0].Field<object>("Nr");

                        break;

                    case "MATCLASSNR":
                        result = matTable.Rows[0].Field<object>("MatClassNr");

                        break;
                }
            }
            else
            {
                return null;
            }

            if (result is null || Information.IsDBNull(result))
            {
                return null;
            }

            return result;
        }

        public static object GetMat(string dmc, string what)
        {
            object result = null;

            string NormColumnn = AppSettings.GetInstance(null).MaterialField1;


            if (!string.IsNullOrEmpty(dmc))
            {
                // Materials are found through their class's DMC code; when the class has several
                // materials, only the first returned row is read.
                DataTable matTable = WTDP.FillDataTable("SELECT Materials.MatClassNr, Materials.Nr, Materials.Description, Materials.Quality, Materials." + NormColumnn + " FROM MatClasses INNER JOIN Materials ON MatClasses.Nr = Materials.MatClassNr WHERE (((MatClasses.DMC)='" + dmc.Replace("'", "''") + "'));");
                if (matTable.IsEmpty())
                {
                    return null;
                }

                switch (Strings.UCase(what) ?? "")
                {
                    case "NORM":
                        // NORM returns the column name itself, not a value, but still only when
                        // the class has materials.
                        result = NormColumnn;
                        break;

                    case "NORMVALUE":
                        result = matTable.Rows[0].Field<object>(NormColumnn);

                        break;

                    case "DESCRIPTION":
                        result = matTable.Rows[0].Field<object>("Description");

                        break;

                    case "QUALITY":
                        result = matTable.Rows[0].Field<object>("Quality");

                        break;

                    case "NR":
                        result = matTable.Rows[0].Field<object>("Nr");

                        break;

                    case "MATCLASSNR":
                        result = matTable.Rows[0].Field<object>("MatClassNr");

                        break;
                }
            }
            else
            {
                return null;
            }

            if (result is null || Information.IsDBNull(result))
            {
                return null;
            }

            return result;
        }

        public static string TNrORidentNr(string mnr, string toolTNr, string toolIdentNr)
        {
            // Without a machine number, the T number is used when present, otherwise the tool
            // ident.
            if (string.IsNullOrEmpty(mnr))
            {
                if (string.IsNullOrEmpty(toolTNr))
                {
                    return toolIdentNr;
                }
                else
                {
                    return toolTNr;
                }
            }
            else // only proceed to check if we have the machine number
            {
                // Only machines with tool lists enabled count; mnr is inserted directly into the
                // SQL, and import passes only an integer or an empty string.
                DataTable mntr = WTDP.FillDataTable("SELECT machines.TRelation FROM machines WHERE (machines.DisableToolLists = 0) AND (machines.nr = " + mnr + ");");
                if (!mntr.IsEmpty())
                {
                    bool TRelation = mntr.Rows[0].Field<bool>("TRelation");
                    // A machine with TRelation set always uses the tool ident; otherwise the T
                    // number wins when present. E.g. TRelation false, T 12 and ident 57 give 12.
                    if (TRelation | string.IsNullOrEmpty(toolTNr))
                    {
                        return toolIdentNr;
                    }

                    return toolTNr;
                }
            }

            // An unknown or disabled machine falls back to the rule used without a machine number.
            if (string.IsNullOrEmpty(toolTNr))
            {
                return toolIdentNr;
            }

            return toolTNr;
        }
    }
}
