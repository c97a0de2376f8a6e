using System;
using System.Collections.Generic;
using Priralin;

/// <summary>
/// Represents unique combinations to make an item in the Forge.  This is useful for things like V cards that have
/// "forgeCombinationUsesPreviousLevelItems" enabled, items that don't have that option but cost, say, 10 C cards, don't
/// work right.
/// 
/// This class is the "Service Provider Interface" - it retrieves an immutable list of DEItems used to forge an object.
/// </summary>
public static class DEItemForgeCustomCombinations
{
	static Dictionary<string, ImmutableList<DEItem>> _combos = null;
 	
	static Dictionary<string, ImmutableList<DEItem>> combos {
 		get {
 			if (_combos == null)
 				_combos = Load();
 			return _combos;
 		}
 	}
 
 	public static ImmutableList<DEItem> GetCombinationFor(string itemTypeId)
 	{
 		if (itemTypeId != null && combos.ContainsKey(itemTypeId))
 			return combos[itemTypeId];
		return null;
 	}
 
 	static Dictionary<string, ImmutableList<DEItem>> Load()
 	{
		Dictionary<string, ImmutableList<DEItem>> d = new Dictionary<string, ImmutableList<DEItem>>();
		Spreadsheet sheet = Spreadsheet.FromResourceName("CustomItemForgeCombinations");
		if (sheet != null)
		{
			int i = 0;
			while (sheet.ContainsKey(i.ToString(), "itemTypeId"))
			{
				string itemTypeId = sheet.GetString(i.ToString(), "itemTypeId");
				if (itemTypeId == null || itemTypeId.Length < 1)
				{
					DEDebug.LogErrorWithStackTrace("DEItemForgeCustomCombinations - invalid id at row " + i);
				}
				else
				{
					List<DEItem> items = new List<DEItem>();
					string combo = sheet.GetString(i.ToString(), "combination");
					if (combo != null)
					{
						string[] comboItems = combo.Split(',');
				
						for (int j = 0; j < comboItems.Length; j++)
						{
							DEItem item = DEItem.FromItemTypeId(comboItems[j].Trim());
							if (item != null)
								items.Add(item);
						}
					}
					
					if (d.ContainsKey(itemTypeId))
						DEDebug.LogErrorWithStackTrace("DEItemForgeCustomCombinations spreadsheet contains duplicate id: " + itemTypeId);
					else
						d.Add(itemTypeId, new ImmutableList<DEItem>(items));
				}
				i++;
			}
		}
		else
		{
			DEDebug.LogErrorWithStackTrace("Error loading custom item forge combinations!");
			return null;
		}
		return d;
 	}
}
