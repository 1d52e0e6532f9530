// Stand-in for I2 Localization's I2.Loc.ScriptLocalization (not I2 Localization): the English text of a
// term from Resources/I2Languages (Term,English lines after a header line); the term itself when missing.
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
	public static class ScriptLocalization
	{
		static Dictionary<string, string> english;

		public static string Get(string term)
		{
			if (english == null)
			{
				english = new Dictionary<string, string>();
				TextAsset source = Resources.Load<TextAsset>("I2Languages");
				string[] lines = source == null ? new string[0] : source.text.Split('\n');
				for (int i = 1; i < lines.Length; i++)
				{
					int comma = lines[i].IndexOf(',');
					if (comma > 0)
						english[lines[i].Substring(0, comma)] = Unquote(lines[i].Substring(comma + 1).TrimEnd('\r'));
				}
			}
			return english.TryGetValue(term, out string text) ? text : term;
		}

		static string Unquote(string field)
		{
			if (field.Length >= 2 && field[0] == '"' && field[field.Length - 1] == '"')
				return field.Substring(1, field.Length - 2).Replace("\"\"", "\"");
			return field;
		}

		internal static void Clear()
		{
			english = null;
		}
	}
}
