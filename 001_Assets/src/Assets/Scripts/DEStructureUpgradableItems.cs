/*
 * Tracks the level of each upgradable item on a structure and answers questions about its next
 * upgrade by reading per-level columns from the owner's spreadsheet. The constructor finds how
 * many items exist by probing "upgradableItem_N_titleId" in column "LVL1", and starts every item
 * at level 0. Lookups for the next upgrade read column "LVL" + (current level + 1), so an item at
 * level 0 reads "LVL1". ToData and FromData save and restore the levels keyed by item index.
 * FinishUpgrade raises a level only when CanUpgradeToNextLevel allows it, and
 * GiveAllowedFreeUpgrades applies that to every item whose next upgrade costs nothing.
 */
using System;
using System.Collections.Generic;

public class DEStructureUpgradableItems
{
    // Indexes of the upgradable items by what they upgrade (the guard tower's gun is its item 0).
    public enum PackIndex { GuardGun = 0 }

    private DEObject_Structure owner;
    /// <summary>
    /// One level per item; the list position is the item index used in the spreadsheet keys.
    /// </summary>
    private List<int> itemLevels = null;

    public DEStructureUpgradableItems(DEObject_Structure owner)
    {
        this.owner = owner;

        int propertyCount = 0;
        // Probing stops at the first missing index, so items after a gap are not counted. For
        // example, if keys for items 0 and 1 exist but not 2, there are 2 items.
        while(rawSpreadsheet.ContainsKey("upgradableItem_" + propertyCount + "_titleId", "LVL1"))
        {
            propertyCount++;
        }

        itemLevels = new List<int>();
        for (int i = 0; i < propertyCount; i++)
        {
            itemLevels.Add(0);
        }
    }

    /// <summary>
    /// Read through the owner on every access, so the owner must be set and have a spreadsheet.
    /// </summary>
    Priralin.Spreadsheet rawSpreadsheet { get { return owner.spreadsheet.rawSpreadsheet; } }

    public DEObjectData ToData()
    {
        var res = new DEObjectData();

        for (int i = 0; i < itemLevels.Count; i++)
        {
            // Keys are the item index as a decimal string ("0", "1", ...), which is exactly what
            // FromData probes for.
            res.SetInt(i.ToString(), itemLevels[i]);
        }

        return res;
    }

    public int Count()
    {
        return itemLevels.Count;
    }

    public static DEStructureUpgradableItems FromData(DEObjectData data, DEObject_Structure structure)
    {
        // Constructing first sizes the list from the spreadsheet; saved levels then overwrite it
        // until the first index missing from the data.
        var res = new DEStructureUpgradableItems(structure);

        int itemIndex = 0;
        while (data.ContainsKey(itemIndex.ToString()))
        {
            // Saved data can hold more items than the spreadsheet now lists; the list is padded
            // with zeros, logging an error for each added entry.
            while (res.itemLevels.Count < itemIndex + 1)
            {
                DEDebug.LogError("Added item level. Added a new item to structure? (Deprecate this to warning or is this a real problem?)");
                res.itemLevels.Add(0);
            }

            res.itemLevels[itemIndex] = data.GetInt(itemIndex.ToString());

            itemIndex++;
        }

        return res;
    }

    public int GetCurrentLevel(int itemIndex)
    {
        // An out-of-range index reads as level 0, so the lookups below use column "LVL1" for it.
        if (0 > itemIndex || itemIndex >= itemLevels.Count)
        {
            return 0;
        }

        return itemLevels[itemIndex];
    }

    public string GetItemTitleId(int itemIndex)
    {
        return rawSpreadsheet.GetString("upgradableItem_" + itemIndex + "_titleId", "LVL1");
    }

    public DECurrencyAmount GetNextUpgradeCost(int itemIndex)
    {
        // For example, an item at level 2 reads its cost from column "LVL3".
        string s = rawSpreadsheet.GetString("upgradableItem_" + itemIndex + "_cost", "LVL" + (GetCurrentLevel(itemIndex) + 1));
        var currencyAmount = DECurrencyAmount.FromString(s);

        if (currencyAmount == null)
        {
            DEDebug.LogError("GetNextUpgradeCost - cost is null");
            return null;
        }

        return currencyAmount;
    }
    
    public TimeSpan GetNextUpgradeTime(int itemIndex)
    {
        return rawSpreadsheet.GetTimeSpan("upgradableItem_" + itemIndex + "_upgradeTime", "LVL" + (GetCurrentLevel(itemIndex) + 1));
    }

    public int GetRequiredStructureLevelForNextUpgrade(int itemIndex)
    {
        return rawSpreadsheet.GetInt("upgradableItem_" + itemIndex + "_requiredStructureLevel", "LVL" + (GetCurrentLevel(itemIndex) + 1));
    }

    public bool HasNextLevel(int itemIndex)
    {
        // A next level exists when the upgradeTime key is present in the next column; the cost and
        // required-level keys are not checked here.
        return rawSpreadsheet.ContainsKey("upgradableItem_" + itemIndex + "_upgradeTime", "LVL" + (GetCurrentLevel(itemIndex) + 1));
    }

    public bool CanUpgradeToNextLevel(int itemIndex)
    {
        if(!HasNextLevel(itemIndex))
        {
            return false;
        }

        // The structure's own level must reach the level the spreadsheet requires for this item's
        // next upgrade.
        if(GetRequiredStructureLevelForNextUpgrade(itemIndex) > owner.level)
        {
            return false;
        }

        return true;
    }

    public int CountProperties(int itemIndex)
    {
        int propertyCount = 0;
        // Properties of an item are counted the same way as items: probe "_pN_titleId" in "LVL1"
        // until the first gap.
        while (rawSpreadsheet.ContainsKey("upgradableItem_" + itemIndex + "_p" + propertyCount + "_titleId", "LVL1"))
        {
            propertyCount++;
        }

        return propertyCount;
    }

    public string GetPropertyTitleId(int itemIndex, int propertyIndex)
    {
        return rawSpreadsheet.GetString("upgradableItem_" + itemIndex + "_p" + propertyIndex + "_titleId", "LVL1");
    }

    public int GetPropertyIntValue(int itemIndex, int propertyIndex, bool forNextLevel = false)
    {
        // With forNextLevel false this reads the current level's column, so an item at level 0
        // reads column "LVL0".
        return rawSpreadsheet.GetInt("upgradableItem_" + itemIndex + "_p" + propertyIndex + "_intValue", "LVL" + (GetCurrentLevel(itemIndex) + (forNextLevel ? 1 : 0)));
    }
    
    public DECurrencyAmount GetPropertyCurrencyValue(int itemIndex, int propertyIndex, bool forNextLevel)
    {
        // Reads the same "_intValue" key as GetPropertyIntValue but parses it as a currency
        // amount.
        string propertyString = rawSpreadsheet.GetString("upgradableItem_" + itemIndex + "_p" + propertyIndex + "_intValue", "LVL" + (GetCurrentLevel(itemIndex) + (forNextLevel ? 1 : 0)));
        return DECurrencyAmount.FromString(propertyString);
    }

    public bool FinishUpgrade(int itemIndex)
    {
        if(CanUpgradeToNextLevel(itemIndex))
        {
            itemLevels[itemIndex]++;
            return true;
        }

        DEDebug.LogError("Cannot complete upgrade! Item is not upgradable");
        return false;
    }

    public void GiveAllowedFreeUpgrades()
    {
        // Each item is visited once, so one call raises any item by at most one level.
        for (int itemIndex = 0; itemIndex < this.Count(); itemIndex++)
        {
            if (CanUpgradeToNextLevel(itemIndex))
            {
                int requiredStructureLevel = GetRequiredStructureLevelForNextUpgrade(itemIndex);
                var cost = GetNextUpgradeCost(itemIndex);
                // Only upgrades whose cost amount is exactly zero are applied without payment.
                if (this.owner.level >= requiredStructureLevel && cost.amount == 0)
                {
                    FinishUpgrade(itemIndex);
                }
            }
        }
    }
}
