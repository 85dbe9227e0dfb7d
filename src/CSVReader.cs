/*
 * Parses CSV text into one dictionary per data row, keyed by the header row's column names. Each
 * cell becomes an int, else a float, else a string. Doubled quotes are swapped for a marker before
 * splitting so that quote trimming can't remove them, and the marker is turned back into quotes
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

public class CSVReader
{
	/// <summary>
	/// Matches a comma only when an even number of quotes follows it, so commas inside quoted cells
	/// don't split the row.
	/// </summary>
	private static string SPLIT_RE = @",(?=(?:[^""]*""[^""]*"")*(?![^""]*""))";
	private static string LINE_SPLIT_RE = @"\r\n|\n\r|\n|\r";
	private static char[] TRIM_CHARS = {'\"'};

	public static List<Dictionary<string, object> > Read(string text) {
		var list = new List<Dictionary<string, object> >();

        // Example: the cell "say ""hi""" becomes "say [quote]hi[quote]", and trimming then
        // restoring gives say "hi". Lines are split only after this, so a newline inside a quoted
        // cell still ends the row.
        text = text.Replace("\"\"\"", "[quote]\"");
        text = text.Replace("\"\"", "[quote]");
        
        string[] lines = Regex.Split (text, LINE_SPLIT_RE);
		
		if(lines.Length <= 1) return list;
		
		var header = Regex.Split(lines[0], SPLIT_RE);
		for(var i=1; i < lines.Length; i++) {
			
			var values = Regex.Split(lines[i], SPLIT_RE);
			// Skips blank lines, such as the empty line after a trailing newline, and any row
			// whose first cell is empty.
			if(values.Length == 0 || values[0] == "") continue;
			
			var entry = new Dictionary<string, object>();
			// Cells beyond the header are dropped. If two header names are the same, the later
			// cell overwrites the earlier one.
			for(var j=0; j < header.Length && j < values.Length; j++ ) {
				string value = values[j];
                value = value.TrimStart(TRIM_CHARS).TrimEnd(TRIM_CHARS).Replace("\\", "");

                if (value == "[quote]")
                {
                    value = "";
                }
                value = value.Replace("[quote]", "\"");

                object finalvalue = value;
				int n;
				float f;
				// int is tried first, so "007" becomes 7. "1,000" fails as an int and becomes
				// 1000f because the float parse allows thousands separators.
				if(int.TryParse(value, out n)) {
					finalvalue = n;
				} else if (float.TryParse (value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out f)) {
					finalvalue = f;
				}
				entry[header[j]] = finalvalue;
			}
			list.Add (entry);
		}
		return list;
	}
}
