/*
 * Parses tab-separated text into a sheet addressed by row title and column title: the first line
 * gives column titles and the first cell of each later line is its row title. FromResourceName is
 * the only path from text to a sheet and needs loadStringFromResource assigned first; parse
 * problems go to reportError. Every typed getter reads through GetString, which yields the default
 * for a missing or empty cell, then parses and reports failures. Merge and MergeWith overlay
 * another sheet's cells onto a copy or onto this one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;

namespace Priralin
{
	public class Spreadsheet {

		//--------------------------------------------------------------
		// PUBLIC FUNCTIONS
		//--------------------------------------------------------------

		public delegate void ReportErrorFunc(string error);
		public delegate string StringFromResourcePathFunc(string resourcePath);

		/// <summary>
		/// Defaults to a no-op, so error reports are dropped until a caller assigns a handler.
		/// </summary>
		public static ReportErrorFunc reportError = delegate (string s) { return; };
		/// <summary>
		/// Must be assigned before FromResourceName, which returns null while this is null.
		/// </summary>
		public static StringFromResourcePathFunc loadStringFromResource = null;

		private static char columnSeparator = '\t';
		private static char lineSeparator = '\n';

		/// <summary>
		/// Maps a row title's hash code to a map from column title hash code to cell text; the
		/// titles themselves are not kept, so lookups hash the requested title the same way.
		/// </summary>
		private Dictionary<int, Dictionary<int, string>> rows;

		private Spreadsheet(Dictionary<int, Dictionary<int, string>> rows) {
			this.rows = rows;
		}


		//--------------------------------------------------------------
		// INSTANCE Functions
		//--------------------------------------------------------------
		
		public Spreadsheet Merge(Spreadsheet other) {
			// Copies each row dictionary so that merging into the result leaves this sheet
			// unchanged; the cell strings themselves are shared.
			Dictionary<int, Dictionary<int, string>> newData = new Dictionary<int, Dictionary<int, string>>();
			foreach (KeyValuePair<int, Dictionary<int, string>> rowKvp in rows) {
				newData.Add(rowKvp.Key, new Dictionary<int, string>());
				foreach (KeyValuePair<int, string> kvp in rowKvp.Value) {
					newData[rowKvp.Key].Add (kvp.Key, kvp.Value);
				}
			}
			Spreadsheet res = new Spreadsheet (newData);
			res.MergeWith (other);
			return res;
		}

		/// <summary>
		/// Overlays other onto this sheet in place: rows it lacks are added, and a cell present in
		/// both takes other's value. Passing null or this sheet itself does nothing.
		/// </summary>
		public void MergeWith(Spreadsheet other) {
			if (other == null || other.rows == null || other == this) {
				return;
			}
			foreach (KeyValuePair<int, Dictionary<int, string>> rowKvp in other.rows) {
				if (!rows.ContainsKey(rowKvp.Key)) {
					rows.Add(rowKvp.Key, new Dictionary<int, string>());
				}
				foreach (KeyValuePair<int, string> colKvp in rowKvp.Value) {
					rows[rowKvp.Key][colKvp.Key] = colKvp.Value;
				}
			}
		}

		private static Spreadsheet FromString(string data) {
			if (reportError == null || loadStringFromResource == null) {
				reportError("");
				loadStringFromResource("");
			}
			
			if (data != null) {
				Dictionary<int, Dictionary<int, string>> data_ = new Dictionary<int, Dictionary<int, string>>();
				// The text is split on newline and each piece has its carriage returns stripped,
				// so LF and CRLF text parse the same way.
				string[] lines = data.Split(lineSeparator);
				for (int i = 0; i < lines.Length; i++) {
					string l = lines[i];
					l = l.Replace("\r", string.Empty);
					l = l.Replace("\n", string.Empty);
					lines[i] = l;
				}
				// The first line supplies the column titles; its column 0 sits above the row
				// titles and is never stored as a cell.
				string[] columnTitles = lines[0].Split(columnSeparator);
				for (int i = 1; i < lines.Length; i++) {
					string[] columns = lines[i].Split(columnSeparator);
					string rowTitle = columns[0];
					// A line with an empty first cell, such as a trailing blank line, is skipped.
					if (rowTitle == null || rowTitle.Length == 0) 
						continue;
					// When a row title repeats, the first occurrence is kept and each later one is
					// reported and skipped.
					if (data_.ContainsKey(rowTitle.GetHashCode())) {
						reportError("Duplicated row title in spreadsheet: " + rowTitle);
						continue;
					}
					Dictionary<int, string> colelms = new Dictionary<int, string> ();
					data_.Add(rowTitle.GetHashCode(), colelms);

					// Cells beyond the shorter of this line and the title line are ignored; for
					// example, with 5 titles and a 3-cell line, only columns 1 and 2 are stored.
					for (int j = 1; j < columns.Length && j < columnTitles.Length; j++) {
						string colTitle = columnTitles[j].Replace("\r", string.Empty);
						string colData = columns[j].Replace("\r", string.Empty);
						if (colTitle == null || colTitle.Length == 0) {
							reportError("Empty column title in spreadsheet. Column Index="+j
							            +"  rows[0]="+lines[0]+"\n rows[i]="+lines[i]);
							continue;
						}
						if (colelms.ContainsKey(colTitle.GetHashCode())) {
							reportError("Duplicated column title in spreadsheet: " + colTitle);
							continue;
						}
						
						colelms.Add(colTitle.GetHashCode(), colData);
					}
				}
				return new Spreadsheet(data_);
			} else {
				return null;
			}
		}

		public static Spreadsheet FromResourceName(string resourceName) {
			if (loadStringFromResource != null) {
				return FromString (loadStringFromResource (resourceName));
			} 
			return null;
		}

		public string GetString(string row, string col) {
			return GetString(row, col, null);
		}

		public string GetString (string row, string col, string defaultValue) {
			if (row == null || row.Length == 0 || col == null || col.Length == 0)
				return defaultValue;
			// Uses the same string hash codes as parsing, so identical title text reaches the same
			// cell.
			int rowKey = row.GetHashCode ();
			int colKey = col.GetHashCode ();
			if (rows.ContainsKey(rowKey)) {
				Dictionary<int, string> colselms = rows[rowKey];
				if (colselms != null && colselms.ContainsKey(colKey)) {
					string val = colselms [colKey];
					// An empty stored cell falls through to defaultValue, so ContainsKey also
					// reports it as absent.
					if (val != null && val.Length > 0)
						return val;
				}
			} 
			return defaultValue;
		}

		public Color GetColor (string row, string col) {
			return GetColor(row, col, Color.white);
		}

		public Color GetColor (string row, string col, Color defaultColor) {
			string val = GetString (row, col, null);
			
			return UIColorCoding.ParseColorString (val, defaultColor);
		}

		public bool ContainsKey(string row, string col) {
			return (GetString (row, col, null) != null);
		}
		
		public int GetInt(string row, string col) {
			return GetInt(row, col, 0);
		}

		public int GetInt(string row, string col, int defaultValue) {
			string strVal = GetString (row, col);
			if (strVal != null) {
				int retVal;
				if (int.TryParse(strVal, out retVal))
					return retVal;
				else {
					// A lone dash counts as a blank placeholder: it yields the default without an
					// error report.
					if (strVal != "-")
						reportError("Failed parsing integer from spreadsheet "+ strVal);
				}
			}
			return defaultValue;
		}

		public DateTime GetDate(string row, string col) {
			return GetDate(row, col,  DateTime.Now);
		}

		public DateTime GetDate(string row, string col, DateTime defaultValue) {
			string strVal = GetString (row, col);
            if (strVal != null) {
                // Only the compact yyyyMMdd form is accepted, read with the invariant culture
                // after every space is removed.
                string[] formats = { "yyyyMMdd" };
                strVal = strVal.Replace(" ", string.Empty);
                DateTime retVal;
				if (DateTime.TryParseExact(strVal, formats, System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.None, out retVal))
					return retVal;
				else
					reportError("Failed parsing date time from spreadsheet: "+ strVal);
			}
			return defaultValue;
		}

		public TimeSpan GetTimeSpan(string row, string col) {
			// The default is TimeSpan.MinValue rather than zero, so a missing cell can be told
			// apart from a real zero-length span.
			return GetTimeSpan(row, col,  TimeSpan.MinValue);
		}

		public TimeSpan GetTimeSpan(string row, string col, TimeSpan defaultValue) {
			string strVal = GetString (row, col);
			if (strVal != null) {
				TimeSpan retVal;
				if (TimeSpan.TryParse(strVal, out retVal))
					return retVal;
				else
					reportError("Failed parsing time span from spreadsheet: "+ strVal);
			}
			return defaultValue;
		}

		public float GetFloat(string row, string col) {
			return GetFloat(row, col, 0);
		}

		public float GetFloat(string row, string col, float defaultValue) {
			string strVal = GetString (row, col);
			if (strVal != null) {
				float retVal;
				// With the invariant culture, '.' is the decimal point and ',' a thousands
				// separator, so "1,234.5" gives 1234.5 whatever the device locale.
				if (float.TryParse(strVal, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out retVal))
					return retVal;
				else
					reportError("Failed parsing floating point number from spreadsheet "+ strVal);
			}
			return defaultValue;
		}

		public bool GetBool(string row, string col) {
			return GetBool(row, col, false);
		}
		
		public bool GetBool(string row, string col, bool defaultValue) {
			string strVal = GetString (row, col);
			if (strVal != null) {
				bool retVal;
				if (bool.TryParse(strVal, out retVal))
					return retVal;
				else {
					// This is the fallback once bool.TryParse fails: substrings are matched
					// without regard to case, with yes/true checked before no/false, so "Yes
					// please" gives true.
					strVal = strVal.ToLower();
					if (strVal.Contains("yes") || strVal.Contains("true")) {
						return true;
					} else if (strVal.Contains("no") || strVal.Contains("false")) {
						return false;
					}
					else
						reportError("Failed parsing boolean value from spreadsheet "+ strVal);
				}
			}
			return defaultValue;
		} 

	}
}
