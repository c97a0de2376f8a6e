/// <summary>
/// Mortar accelerator items: an abstract base computes every displayed text, power, sell price and
/// speedup from level, and each numbered subclass derives from the previous one and overrides
/// level, often rarity, and occasionally the speedup rate or price. Because SpeedupPercentage is
/// virtual and read by descriptionText, a rate set at one level flows into the description of that
/// level and all later ones. For example, _8 inherits _7's 0.2 rate, giving 8 * 0.2 = 1.6, shown as
/// 160%.
/// </summary>
public abstract class DEItem_MortarAccelerator : DEItem
{
	
	
	
	#region Properties
	public override string itemTypeId
	{
		get
		{
			// Built from level, e.g. level 5 gives "mortaraccelerator_5"; no subclass overrides
			// it.
			return "mortaraccelerator_" + level;
		}
	}
    
    public override string iconPath
    {
        get 
        {
            return "icon_mortaraccelerator@unitConcepts1Atlas";
        }
    }

    public override bool isFullIcon
    {
        get 
        {
            return true;
        }
    }

    public override string bottomText
    {
        get 
        {
            return Priralin.UIText.Get("level_n_abbreviated", level.ToString());
        }
    }

    public override string titleText
    {
        get 
        {
            return Priralin.UIText.Get("item_mortaraccelerator_title", level.ToString());
        }
    }

    public override string descriptionText
    {
        get 
        {
            // Turns the fractional speedup into a whole percent by multiplying by 100 and casting
            // to int, which truncates: level 2 at the base rate gives 0.3, printed as "30%".
            return Priralin.UIText.Get("item_mortaraccelerator_descr", (int)(SpeedupPercentage() * 100f) + "%");
        }
    }

    public override int additionalPowerGiven
    {
        get 
        {
            // Power grows by 10 per level, e.g. 60 at level 6.
            return level * 10;
        }
    }

	public override DECurrencyAmount sellPrice 
	{ 
		get
		{
			// Gold at 4 per level for levels 1 and 2; _3 replaces this with a scaled amount that
			// all higher levels inherit.
			return DECurrencyAmount.Create(DECurrencyType.Gold, level * 4); 
		}
	}
	#endregion
	
	
	
	#region Methods
	
	
	/// <summary>
	/// Returns a fraction, not a percent: 0.15 per level here, with overrides at levels 7, 9, 11
	/// and 13 that later levels inherit, so level 12 uses 0.3 per level (3.6) and level 18 uses
	/// 0.35 per level (6.3).
	/// </summary>
	public virtual float SpeedupPercentage()
	{
		return level * 0.15f;
	}
	#endregion

    /// <summary>
    /// Fixed at 1.0 for every level; no subclass overrides it.
    /// </summary>
    public override float goldRedrawProbability
    {
        get { return 1.0f; }
    }
}

public class DEItem_MortarAccelerator_1 : DEItem_MortarAccelerator
{
	
	
	
	
	#region Properties
	public override Rarity rarity
	{
		get
		{
			return Rarity.Rare;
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

public class DEItem_MortarAccelerator_2 : DEItem_MortarAccelerator_1
{
	
	
	
	
	#region Properties
	public override Rarity rarity
	{
		get
		{
			return Rarity.SuperRare;
		}
	}
	
	public override int level
	{
		get
		{
			return 2;
		}
	}
	#endregion
}

public class DEItem_MortarAccelerator_3 : DEItem_MortarAccelerator_2
{
	
	
	
	
	#region Properties
	public override Rarity rarity
	{
		get
		{
			return Rarity.Epic;
		}
	}
	
	public override int level
	{
		get
		{
			return 3;
		}
	}

	public override DECurrencyAmount sellPrice 
	{ 
		get
		{
			// Same 4-per-level gold base with a 2f multiplier applied, so level 3 starts from 12
			// and level 4 from 16 before the multiplier.
			return DECurrencyAmount.Create(DECurrencyType.Gold, level * 4) * 2f; 
		}
	}
	#endregion
}

public class DEItem_MortarAccelerator_4 : DEItem_MortarAccelerator_3
{
	
	
	
	
	#region Properties
	public override Rarity rarity
	{
		get
		{
			return Rarity.Legendary;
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

public class DEItem_MortarAccelerator_5 : DEItem_MortarAccelerator_4
{
	
	
	
	
	#region Properties
	public override Rarity rarity
	{
		get
		{
			return Rarity.Legendary;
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

public class DEItem_MortarAccelerator_6 : DEItem_MortarAccelerator_5
{
	
	
	
	
	#region Properties
	public override Rarity rarity
	{
		get
		{
			return Rarity.Legendary;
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

public class DEItem_MortarAccelerator_7 : DEItem_MortarAccelerator_6
{
	
	
	
	
	#region Properties
	public override Rarity rarity
	{
		get
		{
			return Rarity.Legendary;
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
	
	
	
	#region Methods
	/// <summary>
	/// Raises the per-level rate to 0.2 for levels 7 and 8: level 7 yields 1.4, shown as 140%.
	/// </summary>
	public override float SpeedupPercentage()
	{
		return level * 0.2f;
	}
	#endregion
}

public class DEItem_MortarAccelerator_8 : DEItem_MortarAccelerator_7
{
	
	
	
	
	#region Properties
	public override Rarity rarity
	{
		get
		{
			return Rarity.Legendary;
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

public class DEItem_MortarAccelerator_9 : DEItem_MortarAccelerator_8
{
	
	
	
	
	#region Properties
	public override Rarity rarity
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
			return 9;
		}
	}
	#endregion
	
	
	
	#region Methods
	public override float SpeedupPercentage()
	{
		return level * 0.25f;
	}
	#endregion
}

public class DEItem_MortarAccelerator_10 : DEItem_MortarAccelerator_9
{
	
	
	
	
	#region Properties
	public override Rarity rarity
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
			return 10;
		}
	}
	#endregion
}

public class DEItem_MortarAccelerator_11 : DEItem_MortarAccelerator_10
{
	
	
	
	
	#region Properties
	public override Rarity rarity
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
	#endregion
	
	
	
	#region Methods
	public override float SpeedupPercentage()
	{
		return level * 0.3f;
	}
	#endregion
}

public class DEItem_MortarAccelerator_12 : DEItem_MortarAccelerator_11
{
	
	
	
	
	#region Properties
	public override Rarity rarity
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
			return 12;
		}
	}
	#endregion
}

/// <summary>
/// Sets no rarity, so this class and levels 14 to 18 keep Notorious from _12.
/// </summary>
public class DEItem_MortarAccelerator_13 : DEItem_MortarAccelerator_12
{
	
	
	
	
	#region Properties
	public override int level
	{
		get
		{
			return 13;
		}
	}
	
	/// <summary>
	/// True from level 13 and inherited through level 18.
	/// </summary>
	public override bool forgeCombinationUsesPreviousLevelItems
	{
		get
		{
			return true;
		}
	}
	#endregion
	
	
	
	#region Methods
	public override float SpeedupPercentage()
	{
		// Highest rate, 0.35 per level, used by levels 13 to 18: level 14 gives 4.9.
		return level * 0.35f;
	}
	#endregion
}

public class DEItem_MortarAccelerator_14 : DEItem_MortarAccelerator_13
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

public class DEItem_MortarAccelerator_15 : DEItem_MortarAccelerator_14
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

public class DEItem_MortarAccelerator_16 : DEItem_MortarAccelerator_15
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

public class DEItem_MortarAccelerator_17 : DEItem_MortarAccelerator_16
{
	
	
	
	
	#region Properties
	public override int level
	{
		get
		{
			return 17;
		}
	}
	#endregion
}

public class DEItem_MortarAccelerator_18 : DEItem_MortarAccelerator_17
{
	
	
	
	
	#region Properties
	public override int level
	{
		get
		{
			return 18;
		}
	}
	#endregion
}
