/// <summary>
/// Neighborhood watch items whose abstract base derives texts, power and a BadBlue sell price from
/// level, and refreshes a house's attack-range rendering when the item is equipped or unequipped.
/// The numbered subclasses each inherit from the previous one and override level, rarity and a
/// fixed itemTypeId. _4 raises the price formula for itself and every later level, and _30 follows
/// directly after _7.
/// </summary>
public abstract class DEItem_NeighborhoodWatch : DEItem
{
	
	
	
	#region Properties
	/// <summary>
	/// Every subclass shown overrides this, so Common applies only to a subclass that leaves rarity
	/// alone.
	/// </summary>
	public override Rarity rarity
	{
		get
		{
			return Rarity.Common;
		}
	}

    public override string iconPath
    {
        get
        {
            return "icon_neighborhoodwatch@unitConcepts1Atlas";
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
            return Priralin.UIText.Get("item_neighborhoodwatch_title", level.ToString());
        }
    }

    public override string descriptionText
    {
        get 
        {
            return Priralin.UIText.Get("item_neighborhoodwatch_descr", level.ToString());
        }
    }

    public override DECurrencyAmount sellPrice
    {
        get 
        {
            // 12500 per level, capped at 150000 by the clamp; e.g. level 3 gives 37500. Levels 4
            // and up use _4's formula instead.
            return DECurrencyAmount.Create(DECurrencyType.BadBlue, DEMath.Clamp(level * 12500, 0, 150000));
        }
    }
	#endregion

    /// <summary>
    /// Equip and unequip both just refresh the render, so the range display is recomputed on either
    /// change.
    /// </summary>
    public override void OnEquip(DEObject_Structure structure)
    {
        UpdateRender(structure);
    }

    public override void OnUnequip(DEObject_Structure structure)
    {
        UpdateRender(structure);
    }

    void UpdateRender(DEObject_Structure s)
    {
        // A null structure makes the refresh do nothing.
        if (s != null)
        {
            // Only house render objects get their attack-range display refreshed; any other render
            // object type is left untouched.
            if (s.renderObject is RenderObject_House)
            {
                (s.renderObject as RenderObject_House).UpdateAttackRangeRenderObject();
            }
        }
    }

    public override int additionalPowerGiven 
    {
        get 
        {
            // 10 per level, e.g. 300 for level 30.
            return 10 * level;
        }
    }
}

public class DEItem_NeighborhoodWatch_1 : DEItem_NeighborhoodWatch
{
	
	
	
	#region Properties
	public override int level {
		get
		{
			return 1;
		}
	}
	
	public override Rarity rarity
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
			return "neighborhoodwatch_1";
		}
	}
	#endregion
}

public class DEItem_NeighborhoodWatch_2 : DEItem_NeighborhoodWatch_1
{
	
	
	
	#region Properties
	public override int level {
		get
		{
			return 2;
		}
	}
	
	public override Rarity rarity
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
			return "neighborhoodwatch_2";
		}
	}
	#endregion
}

public class DEItem_NeighborhoodWatch_3 : DEItem_NeighborhoodWatch_2
{
	
	
	
	#region Properties
	public override int level {
		get
		{
			return 3;
		}
	}
	
	public override Rarity rarity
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
			return "neighborhoodwatch_3";
		}
	}
	#endregion
}

public class DEItem_NeighborhoodWatch_4 : DEItem_NeighborhoodWatch_3
{
	
	
	
	#region Properties
	public override int level {
		get
		{
			return 4;
		}
	}
	
	public override Rarity rarity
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
			return "neighborhoodwatch_4";
		}
	}
	
	public override DECurrencyAmount sellPrice
	{
		get 
		{
			// Doubles the per-level rate and raises the cap: level 4 gives 100000, level 7 gives
			// 175000, and level 30's 750000 is clamped to 230000.
			return DECurrencyAmount.Create(DECurrencyType.BadBlue, DEMath.Clamp(level * 25000, 0, 230000));
		}
	}
	#endregion
}

public class DEItem_NeighborhoodWatch_5 : DEItem_NeighborhoodWatch_4
{
	
	
	
	#region Properties
	public override int level {
		get
		{
			return 5;
		}
	}
	
	public override Rarity rarity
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
			return "neighborhoodwatch_5";
		}
	}
	#endregion
}

public class DEItem_NeighborhoodWatch_6 : DEItem_NeighborhoodWatch_5
{
	
	
	
	#region Properties
	public override int level {
		get
		{
			return 6;
		}
	}
	
	public override Rarity rarity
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
			return "neighborhoodwatch_6";
		}
	}
	#endregion
}

public class DEItem_NeighborhoodWatch_7 : DEItem_NeighborhoodWatch_6
{
	
	
	
	#region Properties
	public override int level {
		get
		{
			return 7;
		}
	}
	
	public override Rarity rarity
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
			return "neighborhoodwatch_7";
		}
	}
	
	/// <summary>
	/// Levels 7 and 30 both return false; _30 restates it even though it would inherit the same
	/// value.
	/// </summary>
	public override bool canBeDrawn { get { return false; } }
	#endregion
}

/// <summary>
/// Inherits from _7 directly and jumps the level from 7 to 30, so every level-based value uses 30
/// (power 300, price capped at 230000).
/// </summary>
public class DEItem_NeighborhoodWatch_30 : DEItem_NeighborhoodWatch_7
{
	
	
	
	#region Properties
	public override int level {
		get
		{
			return 30;
		}
	}
	
	public override Rarity rarity
	{
		get
		{
			return Rarity.Notorious;
		}
	}
	
	public override string itemTypeId
	{
		get
		{
			return "neighborhoodwatch_30";
		}
	}
	
	public override bool canBeDrawn { get { return false; } }
	#endregion
}
