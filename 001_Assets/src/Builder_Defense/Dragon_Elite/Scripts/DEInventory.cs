/*
 * Items are held in a private list in insertion order, and each added or restored item gets its
 * inventory back-reference set, which removal clears. Single-item lookups scan linearly and return
 * the first match. Copies and subsets are new lists over the same item objects. Forging checks and
 * removes requisites through one shared matching routine, and the inventory serializes as data
 * keyed "0", "1", ... in list order.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// A list of items: the player's items in the game state, or the items equipped on a structure (owner).
/// </summary>
public class DEInventory
{
	public DEObject_Structure owner;

	private List<DEItem> items = new List<DEItem>();

	public int Count()
	{
		return items.Count;
	}

	public DEItem GetByIndex(int index)
	{
		return items[index];
	}

	public List<DEItem> GetItemList()
	{
		// A copy, so callers may add or remove entries without changing the inventory; the items
		// themselves are shared.
		return new List<DEItem>(items);
	}

	public List<DEItem> GetSubset(Func<DEItem, bool> criteria)
	{
		List<DEItem> subset = new List<DEItem>();
		for (int i = 0; i < items.Count; i++)
		{
			if (criteria(items[i]))
			{
				subset.Add(items[i]);
			}
		}
		return subset;
	}

	public void AddItem(DEItem item)
	{
		if (item == null)
		{
			DEDebug.LogError("DEInventory.AddItem - item is null");
			return;
		}
		// An id of zero or below, or one already taken, becomes one above the current highest.
		// With ids 3 and 7 present, the new item gets 8, and gaps are not reused.
		if (item.inventoryId <= 0 || GetByInventoryId(item.inventoryId) != null)
		{
			long maxId = 0;
			for (int i = 0; i < items.Count; i++)
			{
				maxId = Math.Max(maxId, items[i].inventoryId);
			}
			item.inventoryId = maxId + 1;
		}
		item.inventory = this;
		items.Add(item);
	}

	public bool RemoveItem(DEItem item)
	{
		if (item != null && items.Remove(item))
		{
			item.inventory = null;
			return true;
		}
		return false;
	}

	public DEItem GetByInventoryId(long inventoryId)
	{
		for (int i = 0; i < items.Count; i++)
		{
			if (items[i].inventoryId == inventoryId)
			{
				return items[i];
			}
		}
		return null;
	}

	public DEItem GetItemByTypeId(string itemTypeId)
	{
		for (int i = 0; i < items.Count; i++)
		{
			if (items[i].itemTypeId == itemTypeId)
			{
				return items[i];
			}
		}
		return null;
	}

	public int CountItemsOfTypeId(string itemTypeId)
	{
		int count = 0;
		for (int i = 0; i < items.Count; i++)
		{
			if (items[i].itemTypeId == itemTypeId)
			{
				count++;
			}
		}
		return count;
	}

	public T GetFirstItemOfType<T>() where T : DEItem
	{
		for (int i = 0; i < items.Count; i++)
		{
			T item = items[i] as T;
			if (item != null)
			{
				return item;
			}
		}
		return null;
	}

	/// <summary>
	/// Tests the runtime type, so items of any subclass of T are counted too.
	/// </summary>
	public int CountItemsOfType<T>() where T : DEItem
	{
		int count = 0;
		for (int i = 0; i < items.Count; i++)
		{
			if (items[i] is T)
			{
				count++;
			}
		}
		return count;
	}

	public bool ContainsItemOfType<T>() where T : DEItem
	{
		return GetFirstItemOfType<T>() != null;
	}

	/// <summary>
	/// True when this inventory holds every item (by type, counting duplicates) the item is forged from.
	/// </summary>
	public bool CanForgeItem(DEItem item)
	{
		return FindForgeRequisites(item) != null;
	}

	/// <summary>
	/// On success the requisites are removed first, then a new item of the given type id is created
	/// and added through AddItem. On failure nothing changes and forgeError is
	/// "missing_requisites".
	/// </summary>
	public DEItem ForgeItem(DEItem item, out string forgeError)
	{
		List<DEItem> requisites = FindForgeRequisites(item);
		if (requisites == null)
		{
			forgeError = "missing_requisites";
			return null;
		}
		for (int i = 0; i < requisites.Count; i++)
		{
			RemoveItem(requisites[i]);
		}
		DEItem forged = DEItem.FromItemTypeId(item.itemTypeId);
		AddItem(forged);
		forgeError = null;
		return forged;
	}

	/// <summary>
	/// Matches each requisite to a distinct held item of the same type id, the first unused one in
	/// list order. found.Contains keeps one item from filling two slots, so a recipe needing two of
	/// one type fails with only one held. A null item, an empty recipe or any unmatched requisite
	/// gives null.
	/// </summary>
	private List<DEItem> FindForgeRequisites(DEItem item)
	{
		Priralin.ImmutableList<DEItem> requisites = item != null ? item.ItemsToFormThis() : null;
		if (requisites == null || requisites.Count == 0)
		{
			return null;
		}
		List<DEItem> found = new List<DEItem>();
		for (int i = 0; i < requisites.Count; i++)
		{
			DEItem match = null;
			for (int j = 0; j < items.Count && match == null; j++)
			{
				if (items[j].itemTypeId == requisites[i].itemTypeId && !found.Contains(items[j]))
				{
					match = items[j];
				}
			}
			if (match == null)
			{
				return null;
			}
			found.Add(match);
		}
		return found;
	}

	public DEObjectData ToData()
	{
		DEObjectData data = new DEObjectData();
		for (int i = 0; i < items.Count; i++)
		{
			data.SetData(i.ToString(), items[i].ToData());
		}
		return data;
	}

	public static DEInventory FromData(DEObjectData data)
	{
		DEInventory inventory = new DEInventory();
		// Stops at the first missing key, so a gap drops all later entries. Items that fail to
		// restore are skipped, and restored items keep their stored ids without the AddItem
		// checks.
		for (int i = 0; data != null && data.ContainsKey(i.ToString()); i++)
		{
			DEItem item = DEItem.FromData(data.GetData(i.ToString()));
			if (item != null)
			{
				item.inventory = inventory;
				inventory.items.Add(item);
			}
		}
		return inventory;
	}

	public static List<DEItem> GetAllEquippedItems(DEGameState gameState)
	{
		List<DEItem> result = new List<DEItem>();
		// Collects the equipped items of every structure, in object order; a null game state gives
		// an empty list.
		for (int i = 0; gameState != null && i < gameState.ObjectCount(); i++)
		{
			DEObject_Structure structure = gameState.GetObjectByIndex(i) as DEObject_Structure;
			if (structure != null && structure.equippedItems != null)
			{
				result.AddRange(structure.equippedItems.items);
			}
		}
		return result;
	}

	public static Dictionary<string, int> ComputeItemQuantities(List<DEItem> items)
	{
		Dictionary<string, int> quantities = new Dictionary<string, int>();
		for (int i = 0; items != null && i < items.Count; i++)
		{
			int count;
			// TryGetValue leaves count at 0 for a new type id, so its first item stores 1.
			quantities.TryGetValue(items[i].itemTypeId, out count);
			quantities[items[i].itemTypeId] = count + 1;
		}
		return quantities;
	}
}
