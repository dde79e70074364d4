/*
 * Builds tool list header values from configured templates and the variables of an import file's
 * data section. ReadData gathers NAME=value lines up to [DATAEND] with upper-cased names, and can
 * fold a numbered suffix taken from PROGNAME. SetToolListFromData passes each configured template
 * through ReplaceWithVarValue, then ReplaceWithSubValue, then RemoveQuotes. ReplaceVar and
 * ReplaceSub are the Regex evaluators for the first two steps, and ReplaceVar reads the static
 * VariableData field, not the dictionary argument.
 */
namespace WTMakeList
{
	using System;
	using System.Collections.Generic;
	using System.Text.RegularExpressions;
	using Microsoft.VisualBasic;

	public partial class modmain
	{
		/// <summary>
		/// Reads data section of .tls files and returns key value pairs with string keys/strings value pairs to expand with the tools data array later
		/// </summary>
		/// <param name="lines"></param>
		/// <returns>Dictionary(Of String, String)</returns>
		private static Dictionary<string,string> ReadData(string[] lines)
		{
            string[] line_DataSetting = null;
            string varName = null;
            string varValue = null;
            var data = new Dictionary<string, string>();
            var data_res = new Dictionary<string, string>();
            string VarNameTrimmed = "";

			// Every line of the array before [DATAEND] that holds '=' becomes a variable, whether
			// or not it follows [DATA].
			foreach (string line in lines)
			{
				if (line.ToUpperInvariant().Contains("[DATAEND]"))
				{
					break;
				}

				if (line.Contains("="))
				{
					// At most two parts, so A=x=y yields name A and value x=y.
					line_DataSetting = line.Split(new char[] { '=' }, 2);
					varName = line_DataSetting[0].Trim().ToUpperInvariant(); // Var Name
					varValue = line_DataSetting[1].Trim(); // Var Value

					try
					{
						data.Add(varName, varValue);
					}
					catch (ArgumentException)
					{
						// A repeated name keeps its first value; the clash is only reported.
						MsgBox(string.Format(GetMessageSafe(1, GetResMessage("datatwiceintls")), varName));
					}
				}
			}

			int CurrentRevolver = -1;
			string CurrentRevolverSuffix = ""; //Default Suffix
			string ProgName = "";
			Match ProgNameSuffixMatch = null;
			// Group 1 is the whole trailing _digits suffix and group 2 only its last digit, e.g.
			// _12 and 2 for KD82_12.
			Regex MultiDrillFinder = new Regex("(_([0-9])+?)$");

			// revolver multiplyier splitter
			if (data.TryGetValue("PROGNAME", out ProgName))
			{
				ProgNameSuffixMatch = MultiDrillFinder.Match(ProgName);
				if (ProgNameSuffixMatch.Success)
				{
					int.TryParse(ProgNameSuffixMatch.Result("$2"), out CurrentRevolver);
					CurrentRevolverSuffix = ProgNameSuffixMatch.Result("$1");
					if (CFG_RemoveProgNumber)
					{
						// With RemoveProgNumber set, KD82_1 becomes KD82.
						data["PROGNAME"] = data["PROGNAME"].Substring(0, data["PROGNAME"].Length - CurrentRevolverSuffix.Length);
					}
				}
			}
			// When ProgName ends with the pattern _[0-9]+, variables ending with the same suffix
			// are used without the suffix, unless a variable without suffix already exists
			// Example:
			// *DATA
			// Progname=KD82_1
			// TAxis_1=4
			// TAxis_2=3
			// yields:
			// TAXIS=4
			// TAXIS_2=3
			if (CurrentRevolver > -1)
			{
				foreach (var item in data.Keys)
				{
					if (item.EndsWith(CurrentRevolverSuffix))
					{
						VarNameTrimmed = item.Substring(0, item.Length - CurrentRevolverSuffix.Length);

						// A suffixed name is dropped when its plain form exists; that plain entry
						// is copied by the else branch instead.
						if (!data.ContainsKey(VarNameTrimmed))
						{
							data_res.Add(VarNameTrimmed, data[item]);
						}
					}
					else
					{
						data_res.Add(item, data[item]);
					}
				}
			}
			else
			{
				return data;
			}

			return data_res;
		}

		private static void SetToolListFromData(Dictionary<string,string> VariableData)
		{
			// An empty template leaves the value read from the header lines. The order matters
			// because SUB only matches the quoted literals that the variable step produces, and
			// RemoveQuotes then joins them: [PROGNAME] & "-A" with PROGNAME=KD82 becomes "KD82" &
			// "-A", then KD82-A.
			if (!string.IsNullOrEmpty(CFG_MatNorm))
			{
				MaterialNorm = ReplaceWithVarValue(CFG_MatNorm, VariableData);
				MaterialNorm = ReplaceWithSubValue(MaterialNorm, VariableData);
				MaterialNorm = RemoveQuotes(MaterialNorm);
			}

			if (!string.IsNullOrEmpty(CFG_MatNormValue))
			{
				MaterialNormValue = ReplaceWithVarValue(CFG_MatNormValue, VariableData);
				MaterialNormValue = ReplaceWithSubValue(MaterialNormValue, VariableData);
				MaterialNormValue = RemoveQuotes(MaterialNormValue);
			}

			if (!string.IsNullOrEmpty(CFG_TLDescr))
			{
				ToolListsDescript = ReplaceWithVarValue(CFG_TLDescr, VariableData);
				ToolListsDescript = ReplaceWithSubValue(ToolListsDescript, VariableData);
				ToolListsDescript = RemoveQuotes(ToolListsDescript);
			}

			if (!string.IsNullOrEmpty(CFG_TLIdent))
			{
				L_ID = ReplaceWithVarValue(CFG_TLIdent, VariableData);
				L_ID = ReplaceWithSubValue(L_ID, VariableData);
				L_ID = RemoveQuotes(L_ID);
			}

			if (!string.IsNullOrEmpty(CFG_TLNCP))
			{
				ToolListsNCP = ReplaceWithVarValue(CFG_TLNCP, VariableData);
				ToolListsNCP = ReplaceWithSubValue(ToolListsNCP, VariableData);
				ToolListsNCP = RemoveQuotes(ToolListsNCP);
			}

			if (!string.IsNullOrEmpty(CFG_TLOrder))
			{
				ToolListsOrder = ReplaceWithVarValue(CFG_TLOrder, VariableData);
				ToolListsOrder = ReplaceWithSubValue(ToolListsOrder, VariableData);
				ToolListsOrder = RemoveQuotes(ToolListsOrder);
			}
		}

		// Helper function to translate variables Like -[Varname]- into strings (or .tls file And the toollist form)
		private static string ReplaceWithVarValue(string str, Dictionary<string,string> VariableData)
		{
			// Any bracketed text, even empty brackets, is taken as a variable name.
			var aRegex = new Regex(@"\[(?<VarName>([^\]])*)\]");
			return aRegex.Replace(str, ReplaceVar);
		}

		// Helper function for replace method operations
		public static string ReplaceVar(Match m)
		{
			string retVal = ""; // Init String

			// Names are upper-cased to match ReadData keys; a missing name leaves retVal null,
			// which AddQuotes turns into an empty quoted literal.
			if (!VariableData.TryGetValue(m.Result("${VarName}").ToUpperInvariant(), out retVal))
			{
				MsgBox(string.Format(GetMessageSafe(2, GetResMessage("datanotfoundintls")), m.Result("${VarName}")));
			}

			return AddQuotes(retVal);
		}

		//Helper function to translate the sub into a string replacement
		private static string ReplaceWithSubValue(string str, Dictionary<string,string> VariableData)
		{
			var SubRegex = new Regex(@"(SUB\(\""(.+?)\"",(.+?),(.+?)\))");
			return SubRegex.Replace(str, ReplaceSub);
		}

		//Helper funciton for sub operation
		public static string ReplaceSub(Match CurrMatch)
		{
			string OrigString = "";
			string StartPosStr = "";
			int StartPos = 0;
			string EndPosOrCharStr = "";
			int EndPos = 0;
			var Sections = new List<string>();
			try
			{
				OrigString = CurrMatch.Result("$2").Trim();
				StartPosStr = CurrMatch.Result("$3").Trim();
				EndPosOrCharStr = CurrMatch.Result("$4").Trim();

				if (!int.TryParse(StartPosStr,out StartPos) & StartPos < 0)
				{
					throw new Exception();
				}

				// A quoted single character selects split mode: the text is cut at that character
				// and the 1-based StartPos-th piece is returned, e.g. SUB("A-B-C",2,'-') gives B.
				if (EndPosOrCharStr.StartsWith("'") & EndPosOrCharStr.EndsWith("'"))
				{
					EndPosOrCharStr = EndPosOrCharStr.Substring(1, EndPosOrCharStr.Length - 2);

					Sections.AddRange(OrigString.Split(new char[] { EndPosOrCharStr[0] }));

					return AddQuotes(Sections[StartPos - 1]);
				}
				else
				{
					// Otherwise the third argument is a length, cut back at the end of the text:
					// SUB("KD82",3,10) gives 82.
					int.TryParse(EndPosOrCharStr, out EndPos);

					if ((StartPos - 1 + EndPos) > OrigString.Length)
					{
						EndPos = OrigString.Length - StartPos + 1;
					}

					return AddQuotes(OrigString.Substring(StartPos - 1, EndPos));
				}
			}
			catch
			{
				// Any failure, such as a piece index out of range, reports the SUB text and
				// replaces it with an empty string.
				MsgBox(string.Format(GetMessageSafe(3, GetResMessage("errorinsubfunction")), CurrMatch.Value));
			}

			return "";
		}
	}
}
