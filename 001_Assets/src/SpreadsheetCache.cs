using System.Collections.Generic;
using Priralin;

/// <summary>
/// Spreadsheets by name, each loaded once (through Spreadsheet.loadStringFromResource, i.e. the downloaded
/// bundle or Resources/Spreadsheets) and then shared. Reset drops them, e.g. after new spreadsheets arrived.
/// </summary>
public static class SpreadsheetCache
{
	private static readonly Dictionary<string, Spreadsheet> sheets = new Dictionary<string, Spreadsheet>();

	public static Spreadsheet GetByName(string name)
	{
		if (name == null)
		{
			return null;
		}
		Spreadsheet sheet;
		if (!sheets.TryGetValue(name, out sheet))
		{
			sheet = Spreadsheet.FromResourceName(name);
			if (sheet != null)
			{
				sheets[name] = sheet;
			}
		}
		return sheet;
	}

	public static void Reset()
	{
		sheets.Clear();
	}
}
