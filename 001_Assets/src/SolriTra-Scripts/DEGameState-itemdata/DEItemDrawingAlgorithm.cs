/*
 * Builds random items in two ways: a weighted draw over a fixed table of item families that yields
 * a "desirable" forge item, and a rarity roll that maps one random number onto cumulative
 * thresholds. For each weighted entry, CreateDesirableItem gathers the town's equipped and
 * inventory items and keeps only one item family. It then finds how many the player holds at each
 * owned level and picks a catalogue level from that. DrawRarity parses a four-value threshold
 * string and falls back to a second string when the first cannot be parsed.
 */
using System;
using System.Globalization;
using UnityEngine;
using System.Collections.Generic;
using Priralin;
using Win81Compatibility;

/// <summary>
/// Represents different algorithms for creating random items
/// </summary>
public abstract class DEItemDrawingAlgorithm
{
	// Default rarity probabilities, used in case the spreadsheet values can't be read.
	public const string defaultIronProbabilities = "0.900, 0.970, 0.995, 0.999";
	/// <summary>
	/// Thresholds are cumulative and are compared in order by DrawRarity; with these silver values
	/// a roll of 0.5 misses 0.200 but is under 0.900, so it yields Rare.
	/// </summary>
	public const string defaultSilverProbabilities = "0.200, 0.900, 0.990, 0.995";
	/// <summary>
	/// The two leading zeros mean no roll in [0,1) can be below them, so these values never give
	/// Common or Rare; a roll under 0.400 gives SuperRare.
	/// </summary>
	public const string defaultGoldProbabilities = "0.000, 0.000, 0.400, 0.900";
	
	// Keep this constructor protected!
	protected DEItemDrawingAlgorithm()
	{
	}
	
	// used for algorithms that draw a most desirable item to put in the forge
	private static List<DEItem> GetAllItems(DEGameState gameState)
	{
		// Collects every non-null item equipped on a structure, plus each inventory entry, into
		// one new list; the caller filters and sorts it, so the order here does not matter.
		if (gameState == null)
		{
			DEDebug.LogError("GetAllItems - gameState == null");
			return null;
		}
		List<DEItem> itemsInTown = new List<DEItem>();
		
		for (int i = 0; i < gameState.ObjectCount(); i++)
		{
			DEObject_Structure structure = gameState.GetObjectByIndex(i) as DEObject_Structure;
			if (structure == null)
				continue;
			
			for (int j = 0; structure.equippedItems != null && j < structure.equippedItems.Count(); j++)
			{
				DEItem item = structure.equippedItems.GetByIndex(j);
				if (item != null)
					itemsInTown.Add(item);
			}
		}
		
		for (int k = 0; k < gameState.inventory.Count(); k++)
			itemsInTown.Add(gameState.inventory.GetByIndex(k));

		return itemsInTown;
	}
	
	private static DEItem CreateDesirableItem<T>(DEGameState gameState, int itemCountOwnedToOfferNextLevel, bool forceEpic, bool forceCreation) where T : DEItem
	{
		List<DEItem> itemsInTown = GetAllItems(gameState);
		List<DEItem> allItems = DEItem.CreateOneOfEachType();
		
		// remove all items that don't match generic type parameter T
		for (int i = 0; i < itemsInTown.Count; i++)
		{
			// Removing while walking forward needs the i-- so the element that shifted into slot i
			// is still checked.
			if (!(itemsInTown[i] is T))
			{
				itemsInTown.RemoveAt(i);
				i--;
			}
		}
		
		// remove all items from the allItems list that don't match generic type parameter T
		for (int i = 0; i < allItems.Count; i++)
		{
			if (!(allItems[i] is T))
			{
				allItems.RemoveAt(i);
				i--;
			}
		}

		// by now allItems and itemsInTown should only contain items of type T
		
		allItems.Sort((DEItem a, DEItem b) => (a != null && b != null) ? a.level.CompareTo(b.level) : 0);
		// Both lists are sorted by ascending level so the scans below can walk owned items from
		// the top level down and take the first catalogue entry at or above a target level.
		itemsInTown.Sort((DEItem a, DEItem b) => (a != null && b != null) ? a.level.CompareTo(b.level) : 0);
		
		int countInARow = 0;
		int previousLevel = 0;
		// Walks owned items from the highest level down, counting a run of equal levels; when the
		// run reaches itemCountOwnedToOfferNextLevel, the target becomes that level plus one. With
		// a threshold of 4 and owned levels 1,2,2,2,2,3, level 3 counts 1, then level 2 reaches 4,
		// so the target is 3. If no run reaches the threshold, the target ends as the lowest owned
		// level, or 0 when nothing of this family is owned.
		for (int j = itemsInTown.Count - 1; j >= 0; j--)
		{
			if (itemsInTown[j].level != previousLevel)
			{
				previousLevel = itemsInTown[j].level;
				countInARow = 0;
			}
			
			countInARow += 1;
			if (countInARow >= itemCountOwnedToOfferNextLevel)
			{
				previousLevel += 1;
				break;
			}
		}
		
		// With forceEpic, the target is raised to the level of the lowest-level catalogue item
		// whose rarity compares at or above Epic, so the pick below is not below that level.
		if (forceEpic)
		{
			for (int k = 0; k < allItems.Count; k++)
			{
				if (allItems[k].rarity >= DEItem.Rarity.Epic)
				{
					if (previousLevel < allItems[k].level)
						previousLevel = allItems[k].level;
					break;
				}
			}
		}

		DEItem forge_item = null;
		// Takes the lowest catalogue item at or above the target level; when the target is beyond
		// every catalogue level, forceCreation selects the highest-level item, and otherwise null
		// is returned.
		for (int l = 0; l < allItems.Count; l++)
		{
			if (allItems[l].level >= previousLevel)
			{
				forge_item = allItems[l];
				break;
			}
		}
		
		if (forge_item == null && forceCreation)
			forge_item = allItems[allItems.Count - 1];
		
		// This algorithm is if the item in question uses the "forgeCombinationUsesPreviousLevelItems" field, common to all three types of
		// items that craft using the previous CARDS.  This just recurses from level 2 to level 1 in the event that level 2 is not available,
		// for instance.
		if (forge_item != null && forge_item.forgeCombinationUsesPreviousLevelItems == true)
		{
			DEDebug.Log("Locating base class with forgeCombinationUsesPreviousLevelItems=false for " + forge_item.GetType().ToString());
			// Climbs the class hierarchy while the picked item forges from previous-level cards,
			// instantiating each base type in turn; for AirPatrol_2 this stops at AirPatrol_1,
			// which has its own fixed recipe.
			while (forge_item != null && forge_item.forgeCombinationUsesPreviousLevelItems == true)
			{
				Type t = forge_item.GetType().GetBaseType();
				forge_item = MWActivator.CreateInstance(t) as DEItem;
			}
		}

		return forge_item;
	}
	
	public static DEItem CreateRandomDesirableItem(DEGameState gameState)
	{
			// Each entry pairs a factory with a weight; entries of one family differ by the
			// ownership threshold passed to CreateDesirableItem, so Fortify appears three times
			// with thresholds 30, 20 and 15, each with weight 1.
			List<Pair<Func<DEItem>, float>> allItems = new List<Pair<Func<DEItem>, float>>();
			allItems.Add(new Pair<Func<DEItem>, float>(() => CreateDesirableItem<DEItem_Fortify>(gameState, 30, true, true), 1f));
			allItems.Add(new Pair<Func<DEItem>, float>(() => CreateDesirableItem<DEItem_Fortify>(gameState, 20, true, true), 1f));
			allItems.Add(new Pair<Func<DEItem>, float>(() => CreateDesirableItem<DEItem_Fortify>(gameState, 15, true, true), 1f));
			allItems.Add(new Pair<Func<DEItem>, float>(() => CreateDesirableItem<DEItem_AirPatrol>(gameState, 4, true, true), 1f));
			allItems.Add(new Pair<Func<DEItem>, float>(() => CreateDesirableItem<DEItem_InsideAgent>(gameState, 1, true, false), 0.15f));
			allItems.Add(new Pair<Func<DEItem>, float>(() => CreateDesirableItem<DEItem_Counterintelligence>(gameState, 1, true, false), 0.15f));
			allItems.Add(new Pair<Func<DEItem>, float>(() => CreateDesirableItem<DEItem_Key_Gold>(gameState, 1, true, true), 1f));
			allItems.Add(new Pair<Func<DEItem>, float>(() => CreateDesirableItem<DEItem_MassSquatting>(gameState, 8, true, true), 0.5f));
			allItems.Add(new Pair<Func<DEItem>, float>(() => CreateDesirableItem<DEItem_MassSquatting>(gameState, 10, true, true), 0.5f));
			allItems.Add(new Pair<Func<DEItem>, float>(() => CreateDesirableItem<DEItem_NeighborhoodWatch>(gameState, 8, true, true), 0.5f));
			allItems.Add(new Pair<Func<DEItem>, float>(() => CreateDesirableItem<DEItem_NeighborhoodWatch>(gameState, 10, true, true), 0.5f));
			allItems.Add(new Pair<Func<DEItem>, float>(() => CreateDesirableItem<DEItem_AlarmSystem>(gameState, 8, true, true), 0.5f));
			allItems.Add(new Pair<Func<DEItem>, float>(() => CreateDesirableItem<DEItem_AlarmSystem>(gameState, 10, true, true), 0.5f));
			allItems.Add(new Pair<Func<DEItem>, float>(() => CreateDesirableItem<DEItem_CorruptCashier>(gameState, 6, true, true), 0.25f));
			allItems.Add(new Pair<Func<DEItem>, float>(() => CreateDesirableItem<DEItem_Overload_1>(gameState, 8, true, true), 0.15f));
			allItems.Add(new Pair<Func<DEItem>, float>(() => CreateDesirableItem<DEItem_MortarAccelerator>(gameState, 4, true, true), 0.30f));
			allItems.Add(new Pair<Func<DEItem>, float>(() => CreateDesirableItem<DEItem_Chemist>(gameState, 4, true, true), 0.30f));

			AddIfAvailable<DEItem_Gold_1250>(allItems, 0.5f);
			AddIfAvailable<DEItem_BadBlue_150000>(allItems, 0.5f);
			AddIfAvailable<DEItem_BadBlue_200000>(allItems, 0.5f);
			AddIfAvailable<DEItem_AirPatrol_2>(allItems, 0.5f);
			AddIfAvailable<DEItem_Hellfire_2>(allItems, 0.5f);
			AddIfAvailable<DEItem_Contamination_2>(allItems, 0.5f);
			AddIfAvailable<DEItem_GuardTowerAccelerator_2>(allItems, 0.5f);
			AddIfAvailable<DEItem_CannonAccelerator_2>(allItems, 0.5f);
			AddIfAvailable<DEItem_Berserk_2>(allItems, 0.25f);
			AddIfAvailable<DEItem_ExtraStaff_2>(allItems, 0.5f);
			AddIfAvailable<DEItem_Overtime_2>(allItems, 0.5f);


			double totalWeight = 0;
			for (int i = 0; i < allItems.Count; i++)
				totalWeight += allItems[i].second;

			while (true)
			{
				double weightSoFar = 0;
				// chosenWeight falls in [0, totalWeight) and the first entry whose running sum
				// exceeds it is chosen; with weights 1, 0.15 and 0.5, a pick of 1.1 lands on the
				// second entry. A null result does not stop the scan, so later entries are tried
				// in list order, and if all of them return null a new number is drawn.
				double chosenWeight = DE.random.NextDouble() * totalWeight;
				for (int i = 0; i < allItems.Count; i++)
				{
					weightSoFar += allItems[i].second;
					if (chosenWeight < weightSoFar)
					{
						DEItem item = allItems[i].first();
						if (item != null)
							return item;
					}
				}
			}
	}
	
	// helper function for CreateRandomDesirableItem
	private static void AddIfAvailable<T>(List<Pair<Func<DEItem>, float>> allItems, float weight) where T : DEItem, new()
	{
		// A throwaway instance is built once to read isAvailable while the table is filled; the
		// stored factory then creates a fresh instance on each pick.
		if (new T().isAvailable)
			allItems.Add(new Pair<Func<DEItem>, float>(() => new T(), weight));
	}
	
	private static float[] ProbabilityStringToArray(string s)
	{
		if (s == null || s.Length == 0)
		{
			DEDebug.LogError("Invalid probability string: " + s);
			return null;
		}
		
		// Exactly four entries are required; NumberStyles.Float allows the spaces after each
		// comma, and the invariant culture keeps the dot as the decimal separator in any locale.
		string[] fourSubStrings = s.Split(',');
		if (fourSubStrings.Length != 4)
		{
			DEDebug.LogError("Invalid probability string: " + s);
			return null;
		}
		
		float[] results = new float[fourSubStrings.Length];
		for (int i = 0; i < fourSubStrings.Length; i++)
		{
			if (!float.TryParse(fourSubStrings[i], NumberStyles.Float, CultureInfo.InvariantCulture, out results[i]))
			{
				DEDebug.LogError("Invalid probability string: " + s);
				return null;
			}
		}
		return results;
	}
	
	/// <summary>
	/// Compare the "random" value against the given probabilities; returning a rarity to use
	/// </summary>
	/// <param name="random">A random value [0-1) randomly chosen by the engine, e.g. the Next* methods of the DE.random instance member.</param>
	/// <param name="rarityString">Four comma-separated cumulative probabilities</param>
	/// <param name="defaultRarityString">Probabilities used if rarityString is invalid</param>
	public static DEItem.Rarity DrawRarity(float random, string rarityString, string defaultRarityString)
	{
		float[] probabilities = ProbabilityStringToArray(rarityString);
		if (probabilities == null)
			probabilities = ProbabilityStringToArray(defaultRarityString);
		
		// Checks run from the lowest tier up, so each threshold acts as an upper bound; with the
		// iron defaults a roll of 0.98 fails 0.900 and 0.970 but is under 0.995, giving SuperRare,
		// and any roll at or above the fourth value gives Legendary.
		if (random < probabilities[0]) return DEItem.Rarity.Common;
		if (random < probabilities[1]) return DEItem.Rarity.Rare;
		if (random < probabilities[2]) return DEItem.Rarity.SuperRare;
		if (random < probabilities[3]) return DEItem.Rarity.Epic;
		return DEItem.Rarity.Legendary;
	}
}
