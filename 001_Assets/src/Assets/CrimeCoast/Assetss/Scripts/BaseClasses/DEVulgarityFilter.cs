using System;
using System.Collections.Generic;

/// <summary>
/// Masks listed words in chat text and refuses names that contain one. The words come from the
/// resource "_vulgarities" (Spreadsheets/_vulgarities.txt, one word a line), loaded with the text
/// spreadsheets at boot; a word is found inside other text whatever its letter case.
/// </summary>
public static class DEVulgarityFilter
{
	private static List<string> words = new List<string>();

	public static void Load()
	{
		List<string> loaded = new List<string>();
		string list = Priralin.Spreadsheet.loadStringFromResource("_vulgarities");
		if (list == null)
		{
			DEDebug.LogError("DEVulgarityFilter - unable to load _vulgarities");
		}
		else
		{
			string[] lines = list.Split('\n');
			for (int i = 0; i < lines.Length; i++)
			{
				string word = lines[i].Trim().ToLowerInvariant();
				if (word.Length > 0)
				{
					loaded.Add(word);
				}
			}
		}
		words = loaded;
	}

	public static bool HasVulgarity(string text)
	{
		if (text == null)
		{
			return false;
		}
		string lower = text.ToLowerInvariant();
		for (int i = 0; i < words.Count; i++)
		{
			if (lower.Contains(words[i]))
			{
				return true;
			}
		}
		return false;
	}

	public static string Filter(string text)
	{
		if (text == null)
		{
			return null;
		}
		char[] result = text.ToCharArray();
		string lower = text.ToLowerInvariant();
		for (int i = 0; i < words.Count; i++)
		{
			for (int at = lower.IndexOf(words[i], StringComparison.Ordinal); at >= 0; at = lower.IndexOf(words[i], at + 1, StringComparison.Ordinal))
			{
				for (int c = at; c < at + words[i].Length; c++)
				{
					result[c] = '*';
				}
			}
		}
		return new string(result);
	}
}
