/*
 * Wraps values in double quotes and strips them again, joining quoted pieces separated by & into
 * one literal; SetToolListFromData runs these after variable and SUB substitution.
 */
namespace WTMakeList
{
	using System;
	using System.Text.RegularExpressions;
	using Microsoft.VisualBasic;

	public partial class modmain
	{
		private static string AddQuotes(string str)
		{
			return '"' + str + '"';
		}

		private static string RemoveQuotes(string str)
		{
			// removes concatenations like " & " between quoted parts
			var Quotesregex = new Regex(@"\""(\s*?)&(\s*?)\""");
			string result = Quotesregex.Replace(str, ReplaceConcat);
			// At most one quote is cut from each end.
			if (result.StartsWith("\""))
			{
				result = result.Substring(1, result.Length - 1);
			}

			if (result.EndsWith("\""))
			{
				result = result.Substring(0, result.Length - 1);
			}

			return result;
		}

		public static string ReplaceConcat(Match CurrMatch)
		{
			return "";
		}
	}
}
