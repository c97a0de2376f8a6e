/// <summary>
/// Overload items: the base derives the id, texts, power, sell price and an extra-damage fraction
/// from level, and the numbered subclasses only set level, rarity and a few flags. Each subclass
/// inherits from the one before it except _12, which inherits from _10 and so takes the same
/// inherited values as _11.
/// </summary>
public abstract class DEItem_Overload : DEItem
{
	
	
	
	#region Properties
	public override string itemTypeId
	{
		get
		{
			return "overload_" + level;
		}
	}

	public override string iconPath 
	{
		get
		{
			return "icon_overload@unitConcepts1Atlas";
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
			return Priralin.UIText.Get("item_overload_title", level.ToString());
		}
	}

    public override string descriptionText 
	{
		get
		{
			// Turns the fraction into a whole percent by multiplying by 100 and truncating with
			// the int cast: level 4 gives 0.2, shown as 20.
			return Priralin.UIText.Get("item_overload_descr", ((int)(extraDamagePercent*100)).ToString());
		}
	}

    public override int additionalPowerGiven 
    {
        get 
        {
            return level * 5;
        }
    }

	/// <summary>
	/// Fraction of extra damage, 0.05 per level, so 0.6 at level 12.
	/// </summary>
	public float extraDamagePercent 
	{
		get 
		{
			return 0.05f * level;
		}
	}

	public override DECurrencyAmount sellPrice
	{
		 get 
        { 
            // 3 gold per level with a 3f multiplier applied, e.g. level 4 starts from 12.
            return DECurrencyAmount.Create(DECurrencyType.Gold, level * 3) * 3f; 
        }
	}
	#endregion
}

public class DEItem_Overload_1 : DEItem_Overload
{
	
	
	
	#region Properties
	public override Rarity rarity { get { return Rarity.Epic; } }
	public override int level { get { return 1; } }
	#endregion
}

public class DEItem_Overload_2 : DEItem_Overload_1
{
	
	
	
	#region Properties
	public override Rarity rarity { get { return Rarity.Epic; } }
	public override int level { get { return 2; } }
	#endregion
}

public class DEItem_Overload_3 : DEItem_Overload_2
{
	
	
	
	#region Properties
	public override Rarity rarity { get { return Rarity.Epic; } }
	public override int level { get { return 3; } }
	#endregion
}

public class DEItem_Overload_4 : DEItem_Overload_3
{
	
	
	
	#region Properties
	public override Rarity rarity { get { return Rarity.Legendary; } }
	public override int level { get { return 4; } }
	#endregion
}

public class DEItem_Overload_5 : DEItem_Overload_4
{
	
	
	
	#region Properties
	/// <summary>
	/// Sets a SuperRare-named background while rarity is Notorious; levels 6 to 12 inherit this
	/// sprite.
	/// </summary>
	public override string customBackgroundSprite 
	{
		get 
		{
			return "item_background_superrare";
		}
	}
	
	
	public override Rarity rarity { get { return Rarity.Notorious; } }
	public override int level { get { return 5; } }
	#endregion
}

public class DEItem_Overload_6 : DEItem_Overload_5
{
	
	
	
	#region Properties
	public override Rarity rarity { get { return Rarity.Notorious; } }
	public override int level { get { return 6; } }
	#endregion
}

public class DEItem_Overload_7 : DEItem_Overload_6
{
	
	
	
	#region Properties

	
	/// <summary>
	/// True from level 7 and inherited through level 12; rarity is not set here, so Notorious comes
	/// from _6.
	/// </summary>
	public override bool forgeCombinationUsesPreviousLevelItems
	{
		get
		{
			return true;
		}
	}
	public override int level { get { return 7; } }
	#endregion
}

public class DEItem_Overload_8 : DEItem_Overload_7
{
	
	
	
	#region Properties
	public override int level { get { return 8; } }
	#endregion
}

public class DEItem_Overload_9 : DEItem_Overload_8
{
	
	
	
	#region Properties
	public override int level { get { return 9; } }
	#endregion
}

public class DEItem_Overload_10 : DEItem_Overload_9
{
	
	
	
	#region Properties
	public override int level { get { return 10; } }
	#endregion
}

public class DEItem_Overload_11 : DEItem_Overload_10
{
	
	
	
	#region Properties
	public override int level { get { return 11; } }
	#endregion
}

/// <summary>
/// Takes _10 as its parent, so every inherited value matches _11's.
/// </summary>
public class DEItem_Overload_12 : DEItem_Overload_10
{
	
	
	
	#region Properties
	public override int level { get { return 12; } }
	#endregion
}
