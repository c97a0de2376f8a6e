/// <summary>
/// Overcrowded prison items: the base turns level into a prisoner bonus of level * 2, which drives
/// the description text and the power value, and provides a static helper that scans an equipped
/// inventory for the best such bonus. Subclasses chain from level 1 to 16. Each overrides level
/// and, mostly, rarity and a fixed itemTypeId, until _10 switches to an id built from level.
/// canBeDrawn is turned off at _2 and back on at _3, which the later levels inherit.
/// </summary>
public abstract class DEItem_OvercrowdedPrison : DEItem
{
	
	
	
	#region Properties
	
	public override string titleText 
	{
		get
		{
			return Priralin.UIText.Get("item_overcrowdedprison_title", level.ToString());
		}
	}
	
	public override string descriptionText 
	{
		get
		{
			// Shows the prisoner count rather than the level: level 4 reads 8.
			return Priralin.UIText.Get("item_overcrowdedprison_descr", additionalPrisoners.ToString());
		}
	}

    public override string bottomText
    {
        get
        {
            return Priralin.UIText.Get("level_n_abbreviated", level.ToString());
        }
    }
    
    public override string iconPath
    {
        get
        {
            return "icon_overcrowdedprison@unitConcepts1Atlas";
        }
    }

    public override bool isFullIcon
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Two prisoners per level; read by the description, the power value and CalcAdditionalInmates.
    /// </summary>
    public int additionalPrisoners
    {
        get
        {
            return level * 2;
        }
    }

    public override int additionalPowerGiven
    {
        get
        {
            // Twice the prisoner bonus, so 4 per level: level 5 gives 20.
            return additionalPrisoners * 2;
        }
    }

    public override DECurrencyAmount sellPrice
    {
        get 
        { 
            // 3 gold per level with no multiplier, e.g. 48 at level 16; no subclass overrides it.
            return DECurrencyAmount.Create(DECurrencyType.Gold, level * 3); 
        }
    }
	#endregion

    /// <summary>
    /// Returns the largest prisoner bonus among the equipped overcrowded prison items, not their
    /// sum. It returns 0 when the inventory is null, empty or holds none of them. Items at levels 3
    /// and 5 give max(6, 10) = 10.
    /// </summary>
    public static int CalcAdditionalInmates(DEInventory equippedItems)
    {
        int result = 0;
        // The null check sits in the loop condition, so a null inventory ends the loop before
        // Count() is called.
        for(int i=0;equippedItems!=null && i<equippedItems.Count();i++)
        {
            // The as cast yields null for any other item type, and the next check skips those.
            DEItem_OvercrowdedPrison item = equippedItems.GetByIndex(i) as DEItem_OvercrowdedPrison;
            if(item!=null)
            {
                // Strict comparison keeps the first of equal bonuses; the result is the same
                // either way.
                if(result < item.additionalPrisoners)
                {
                    result = item.additionalPrisoners;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// 1.0 for all levels; no subclass overrides it.
    /// </summary>
    public override float goldRedrawProbability
    {
        get { return 1.0f; }
    }
}

public class DEItem_OvercrowdedPrison_1 : DEItem_OvercrowdedPrison
{
	
	
	
	#region Properties
	public override DEItem.Rarity rarity
	{
		get
		{
			return Rarity.Common;
		}
	}
	
	public override string itemTypeId 
	{
		get
		{
			// Fixed ids for levels 1 to 9 use the "overcrowded_prison_" prefix; _10 builds the
			// same form from level.
			return "overcrowded_prison_1";
		}
	}
	
	public override int level
	{
		get
		{
			return 1;
		}
	}
	#endregion
}

public class DEItem_OvercrowdedPrison_2 : DEItem_OvercrowdedPrison_1
{
	
	
	
	#region Properties
	public override DEItem.Rarity rarity
	{
		get
		{
			return Rarity.Rare;
		}
	}
	
	public override string itemTypeId 
	{
		get
		{
			return "overcrowded_prison_2";
		}
	}
	
	public override int level
	{
		get
		{
			return 2;
		}
	}
	
	/// <summary>
	/// False at level 2 only; _3 overrides it back to true for itself and later levels.
	/// </summary>
	public override bool canBeDrawn
        {
            get
            {
                return false;
            }
        }
        #endregion
}

public class DEItem_OvercrowdedPrison_3 : DEItem_OvercrowdedPrison_2
{
	
	
	
	#region Properties
	public override DEItem.Rarity rarity
	{
		get
		{
			return Rarity.SuperRare;
		}
	}
	
	public override string itemTypeId 
	{
		get
		{
			return "overcrowded_prison_3";
		}
	}
	
	public override int level
	{
		get
		{
			return 3;
		}
	}
	
	public override bool canBeDrawn
		{
			get
			{
				return true;
			}
		}
	#endregion
}

public class DEItem_OvercrowdedPrison_4 : DEItem_OvercrowdedPrison_3
{
	
	
	
	#region Properties
	public override DEItem.Rarity rarity
	{
		get
		{
			return Rarity.SuperRare;
		}
	}
	
	public override string itemTypeId 
	{
		get
		{
			return "overcrowded_prison_4";
		}
	}
	
	public override int level
	{
		get
		{
			return 4;
		}
	}
	#endregion
}

public class DEItem_OvercrowdedPrison_5 : DEItem_OvercrowdedPrison_4
{
	
	
	
	#region Properties
	public override DEItem.Rarity rarity
	{
		get
		{
			return Rarity.SuperRare;
		}
	}
	
	public override string itemTypeId 
	{
		get
		{
			return "overcrowded_prison_5";
		}
	}
	
	public override int level
	{
		get
		{
			return 5;
		}
	}
	#endregion
}

public class DEItem_OvercrowdedPrison_6 : DEItem_OvercrowdedPrison_5
{
	
	
	
	#region Properties
	public override DEItem.Rarity rarity
	{
		get
		{
			return Rarity.Epic;
		}
	}
	
	public override string itemTypeId 
	{
		get
		{
			return "overcrowded_prison_6";
		}
	}
	
	public override int level
	{
		get
		{
			return 6;
		}
	}
	#endregion
}

public class DEItem_OvercrowdedPrison_7 : DEItem_OvercrowdedPrison_6
{
	
	
	
	#region Properties
	public override DEItem.Rarity rarity
	{
		get
		{
			return Rarity.Epic;
		}
	}
	
	public override string itemTypeId 
	{
		get
		{
			return "overcrowded_prison_7";
		}
	}
	
	public override int level
	{
		get
		{
			return 7;
		}
	}
	#endregion
}

public class DEItem_OvercrowdedPrison_8 : DEItem_OvercrowdedPrison_7
{
	
	
	
	#region Properties
	public override DEItem.Rarity rarity
	{
		get
		{
			return Rarity.Epic;
		}
	}
	
	public override string itemTypeId 
	{
		get
		{
			return "overcrowded_prison_8";
		}
	}
	
	public override int level
	{
		get
		{
			return 8;
		}
	}
	#endregion
}

public class DEItem_OvercrowdedPrison_9 : DEItem_OvercrowdedPrison_8
{
	
	
	
	#region Properties
	public override DEItem.Rarity rarity
	{
		get
		{
			return Rarity.Legendary;
		}
	}
	
	public override string itemTypeId 
	{
		get
		{
			return "overcrowded_prison_9";
		}
	}
	
	public override int level
	{
		get
		{
			return 9;
		}
	}
	#endregion
}

public class DEItem_OvercrowdedPrison_10 : DEItem_OvercrowdedPrison_9
{
	
	
	
	#region Properties
	public override DEItem.Rarity rarity
	{
		get
		{
			return Rarity.Legendary;
		}
	}
	
	public override string itemTypeId 
	{
		get
		{
			// Built from level, giving "overcrowded_prison_10" here and matching ids for _11 to
			// _16, which inherit this getter and override level.
			return "overcrowded_prison_" + level;
		}
	}
	
	public override int level
	{
		get
		{
			return 10;
		}
	}
	#endregion
}

public class DEItem_OvercrowdedPrison_11 : DEItem_OvercrowdedPrison_10
{
	
	
	
	#region Properties
	/// <summary>
	/// Notorious from level 11, inherited through level 16.
	/// </summary>
	public override DEItem.Rarity rarity
	{
		get
		{
			return Rarity.Notorious;
		}
	}
	
	public override int level
	{
		get
		{
			return 11;
		}
	}
	
	/// <summary>
	/// True from level 11 and inherited through level 16.
	/// </summary>
	public override bool forgeCombinationUsesPreviousLevelItems
	{
		get
		{
			return true;
		}
	}
	#endregion
}

public class DEItem_OvercrowdedPrison_12 : DEItem_OvercrowdedPrison_11
{
	
	
	
	#region Properties
	public override int level
	{
		get
		{
			return 12;
		}
	}
	#endregion
}

public class DEItem_OvercrowdedPrison_13 : DEItem_OvercrowdedPrison_12
{
	
	
	
	#region Properties
	public override int level
	{
		get
		{
			return 13;
		}
	}
	#endregion
}

public class DEItem_OvercrowdedPrison_14 : DEItem_OvercrowdedPrison_13
{
	
	
	
	#region Properties
	public override int level
	{
		get
		{
			return 14;
		}
	}
	#endregion
}

public class DEItem_OvercrowdedPrison_15 : DEItem_OvercrowdedPrison_14
{
	
	
	
	#region Properties
	public override int level
	{
		get
		{
			return 15;
		}
	}
	#endregion
}

/// <summary>
/// Highest level: 32 prisoners, 64 power, 48 gold.
/// </summary>
public class DEItem_OvercrowdedPrison_16 : DEItem_OvercrowdedPrison_15
{
	
	
	
	#region Properties
	public override int level
	{
		get
		{
			return 16;
		}
	}
	#endregion
}
