/*
 * Wraps rows of the "Henchmen" spreadsheet, keyed by the henchman id as a string, into objects
 * that read names, cost, bonuses and unlock rules on demand. The spreadsheet is loaded once and
 * shared by every instance. DEHenchmen builds its list by probing ids from 0 upward, so each
 * henchman's id equals its list index. Unlock checks compare a henchman's required level and
 * destruction threshold with the player's best destruction on that level.
 */
using System.Collections.Generic;

public class DEHenchman
{
	private int _id;
	private string _sId;
	/// <summary>
	/// float.MinValue marks the multiplier as not yet computed, so the first read fills it in.
	/// </summary>
	private float _cashProductionBonusMultiplier = float.MinValue;
	
	/// <summary>
	/// Shared by all henchmen; if loading fails it stays null and the next access tries again.
	/// </summary>
	private static Priralin.Spreadsheet _spreadsheet = null;
	
	public DEHenchman(int id)
	{
		_id = id;
		_sId = id.ToString();
	}

	#region Spreadsheet Accessors

	public static Priralin.Spreadsheet spreadsheet
	{
		get
		{
			if ( _spreadsheet == null )
			{
				_spreadsheet = SpreadsheetCache.GetByName("Henchmen");
				if ( _spreadsheet == null )
				{
					DEDebug.LogError( "Unable to load henchmen spreadsheet!" );
				}
			}
			return _spreadsheet;
		}
	}

	public int id
	{
		get
		{
			return _id;
		}
	}
	
	public string iconSpriteId
	{
		get
		{
			// Sprite and text ids are built from the row's baseName with a fixed prefix and
			// suffix.
			return "henchman_" + spreadsheet.GetString("baseName", _sId) + "_icon";
		}
	}

	public string nameTextId
	{
		get
		{
			return "henchman_" + spreadsheet.GetString("baseName", _sId) + "_name";
		}
	}

	public string descriptionTextId
	{
		get
		{
			return "henchman_" + spreadsheet.GetString("baseName", _sId) + "_description";
		}
	}

	public DECurrencyAmount cost
	{
		get
		{
			return DECurrencyAmount.FromString(spreadsheet.GetString("cost", _sId));
		}
	}

	public int displayOrder
	{
		get
		{
			return spreadsheet.GetInt("display_order", _sId, 0);
		}
	}

	public float cashProductionBonusMultiplier
	{
		get
		{
			if (_cashProductionBonusMultiplier == float.MinValue)
			{
				// Turns a percentage into a multiplier: a bonus of 25 gives 1 + 25/100 = 1.25, and
				// 0 gives 1.0. Only this bonus is cached; the other two reread the sheet on every
				// call.
				_cashProductionBonusMultiplier = 1.0f + (spreadsheet.GetFloat("cash_production_bonus", _sId) / 100.0f);
			}
			return _cashProductionBonusMultiplier; 
		}
	}

	public float badBlueProductionBonusMultiplier
	{
		get
		{
			return 1.0f + (spreadsheet.GetFloat("badblue_production_bonus", _sId) / 100.0f);
		}
	}

	public float goldProductionBonusMultiplier
	{
		get
		{
			return 1.0f + (spreadsheet.GetFloat("gold_production_bonus", _sId) / 100.0f);
		}
	}

	public int unlockOnLevel
	{
		get
		{
			// -1 means no level unlock, and UnlockConditionMet rejects it through its >= 0 check.
			return spreadsheet.GetInt("unlock_on_level", _sId, -1);
		}
	}
	
	public float unlockOnLevelDestruction
	{
		get
		{
			return spreadsheet.GetFloat("unlock_on_level_destruction", _sId, -1.0f);
		}
	}
	
	public bool UnlocksObjectTypeId(string objectTypeId)
	{
		return spreadsheet.GetBool("unlock_" + objectTypeId, _sId, false);
	}

	public string[] objectsUnlocked
	{
		get
		{
			List<string> returnValue = new List<string>();
			// Creates one object from each registered creator to read its type id; creators whose
			// result is not a DEObject are skipped.
			foreach (KeyValuePair<int, DEObjectFactory.ObjectCreator> pair in DEObjectFactory.creators)
			{
				DEObject obj = pair.Value() as DEObject;
				if (obj != null && UnlocksObjectTypeId(obj.objectTypeId))
				{
					returnValue.Add(obj.objectTypeId);
				}
			}
			return returnValue.ToArray();
		}
	}

	public bool UnlockConditionMet(DEGameState gameState)
	{
		if (gameState.unlockAllHenchmen)
		{
			return true;
		}

		// Bounds and null checks come before indexing. Unlocks once the best destruction on the
		// required level reaches the threshold.
		if (unlockOnLevel >= 0 && gameState.gameStats != null && gameState.gameStats.singlePlayerLevelInfo != null && unlockOnLevel < gameState.gameStats.singlePlayerLevelInfo.Length && gameState.gameStats.singlePlayerLevelInfo[unlockOnLevel] != null && 
			gameState.gameStats.singlePlayerLevelInfo[unlockOnLevel].bestDestruction >= unlockOnLevelDestruction)
		{
			return true;
		}
		return false;
	}
	#endregion
}

public static class DEHenchmen
{
	private static List<DEHenchman> _allHenchmen = null;
	
	private static List<DEHenchman> henchmen
	{
		get
		{
			if (_allHenchmen == null)
			{
				_allHenchmen = new List<DEHenchman>();
				// Stops at the first id with no baseName, so any row after a gap is never loaded.
				for (int i = 0; DEHenchman.spreadsheet.ContainsKey("baseName", i.ToString()); i ++)
				{
					_allHenchmen.Add(new DEHenchman(i));
				}
			}
			return _allHenchmen;
		}
	}
	
	public static int count
	{
		get
		{
			return henchmen.Count;
		}
	}
	
	public static int CountUnlocked(DEGameState gameState) 
	{
		int returnValue = 0;
		for (int i = 0; i < count; i ++)
		{
			if (henchmen[i].UnlockConditionMet(gameState))
			{
				returnValue ++;
			}
		}
		return returnValue;
	}

	public static DEHenchman Get(int index)
	{
		if (index >= 0 && index < henchmen.Count)
		{
			return henchmen[index];
		}
		// An out-of-range index is logged and gives null.
		DEDebug.LogError.Invoke( "Invalid henchman index: " + index );
		return null;
	}

	/// <summary>
	/// True only when this level and destruction would newly unlock the henchman: the level
	/// matches, the threshold is met, and it is not already unlocked. A negative index reaches Get,
	/// which returns null, so the result is false.
	/// </summary>
	public static bool WillHenchmanBeUnlocked(DEGameState homeTown, int henchmanIndex, int levelIndex, float levelDestruction)
	{
		if (henchmanIndex < count)
		{
			DEHenchman henchman = Get(henchmanIndex);
			if (henchman != null &&
			    henchman.unlockOnLevel == levelIndex &&
			    henchman.unlockOnLevelDestruction <= levelDestruction &&
			    !henchman.UnlockConditionMet(homeTown))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the first qualifying henchman in id order, even if several would unlock.
	/// </summary>
	public static DEHenchman GetUnlockedHenchman(DEGameState homeTown, int levelIndex, float levelDestruction)
	{
		for (int i = 0; i < count; i ++)
		{
			if (WillHenchmanBeUnlocked(homeTown, i, levelIndex, levelDestruction))
			{
				return Get(i);
			}
		}
		return null;
	}

	public static List<DEHenchman> GetSortedByDisplayOrder()
	{
		// Sorts a copy so the cached list keeps its id order. List.Sort is not stable, so equal
		// displayOrder values can come out in any order.
		List<DEHenchman> returnValue = new List<DEHenchman>();
		for (int i = 0; i < henchmen.Count; i ++)
		{
			returnValue.Add(henchmen[i]);
		}
		returnValue.Sort(delegate(DEHenchman a, DEHenchman b) { return a.displayOrder.CompareTo(b.displayOrder); });
		return returnValue;
	}
}
