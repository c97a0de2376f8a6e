/*
 * Defines the air patrol item family as a chain of classes, one per level from 1 to 12, each
 * deriving from the level below and overriding level. Inherited getters such as the id, price and
 * texts therefore scale with the most derived level. Level 1 forges from a fixed four-item recipe,
 * while level 2 and above forge from previous-level cards and cannot be drawn. Equipping any level
 * on a lab collects the lab's BadBlue and then empties it.
 */
using UnityEngine;
using Priralin;
using System.Collections.Generic;

/// <summary>
/// Represents an airpatrol item
/// </summary>
public abstract class DEItem_AirPatrol : DEItem
{
	protected DEItem_AirPatrol()
	{
	}
	
	/// <summary>
	/// Every concrete class below descends from AirPatrol_1, which replaces this Common value with
	/// Epic; higher levels switch to Legendary at 2 and to Notorious at 6.
	/// </summary>
	public override DEItem.Rarity rarity { get { return DEItem.Rarity.Common; } }

	public override string iconPath { get { return "chopper_icon@unitConceptsAtlas"; } }
	public override bool isFullIcon { get { return true; } }
		
	public override bool bottomAlignIcon { get { return true; } }
	public override string bottomText { get { return UIText.Get("level_n_abbreviated", level.ToString()); } }
	public override string titleText { get { return UIText.Get("item_airpatrol_title", level.ToString()); } }
	public override string descriptionText { get { return UIText.Get("item_airpatrol_descr", level.ToString()); } }
	public override int additionalPowerGiven { get { return 50 * level; } }
	
	public override DECurrencyAmount sellPrice 
	{
		// Price grows by 37500 per level and is capped at 230000: level 6 gives 225000, while
		// level 7 would give 262500 and is clamped to 230000, as are all higher levels.
		get { return DECurrencyAmount.Create(DECurrencyType.BadBlue, DEMath.Clamp(level * 37500, 0, 230000)); }
	}
	
	public override void OnEquip(DEObject_Structure structure)
	{
		DEObject_Lab lab = structure as DEObject_Lab;
		if (lab != null)
		{
			// Collection runs first so the stored BadBlue is gathered before the lab is depleted
			// to zero percent.
			lab.ProcessCollectMessage(DECurrencyType.BadBlue);
			lab.DepleteToPercentage(0);
		}
	}
}

/// <summary>
/// Represents an airpatrol item
/// </summary>
public class DEItem_AirPatrol_1 : DEItem_AirPatrol
{
	public DEItem_AirPatrol_1()
	{
	}
	
	public override int level { get { return 1; } }
	public override DEItem.Rarity rarity { get { return DEItem.Rarity.Epic; } }
	/// <summary>
	/// Because level is virtual, subclasses inherit this getter and still get their own id, for
	/// example airpatrol_7 at level 7.
	/// </summary>
	public override string itemTypeId { get { return "airpatrol_" + level; } }
	protected override int numberOfCardsToForgeThis { get { return 4; } }

	public override ImmutableList<DEItem> ItemsToFormThis()
	{
		// Fixed recipe of four different items, matching numberOfCardsToForgeThis.
		List<DEItem> items = new List<DEItem>();
		items.Add(new DEItem_Fortify_9());
		items.Add(new DEItem_Bully());
		items.Add(new DEItem_BuilderDefense_6());
		items.Add(new DEItem_CelebrityHost_10());
		return new ImmutableList<DEItem>(items);
	}
}

/// <summary>
/// Represents an airpatrol item
/// </summary>
public class DEItem_AirPatrol_2 : DEItem_AirPatrol_1
{
	public DEItem_AirPatrol_2()
	{
	}
	
	public override int level { get { return 2; } }
	/// <summary>
	/// Turns drawing off for level 2 and, through inheritance, for every higher level.
	/// </summary>
	public override bool canBeDrawn { get { return false; } }
	public override DEItem.Rarity rarity { get { return DEItem.Rarity.Legendary; } }
	/// <summary>
	/// From here up, ItemsToFormThis delegates to the previous-level algorithm with
	/// forgeCombinationUsesItemCount cards: four at levels 2 and 3, and three from level 4 on.
	/// CreateDesirableItem walks back to AirPatrol_1 when it picks one of these.
	/// </summary>
	public override bool forgeCombinationUsesPreviousLevelItems { get { return true; } }
	public override int forgeCombinationUsesItemCount { get { return 4; } }
	public override ImmutableList<DEItem> ItemsToFormThis() { return ItemsToFormThis_PreviousLevelCardsAlgorithm(); }
}

/// <summary>
/// Represents an airpatrol item
/// </summary>
public class DEItem_AirPatrol_3 : DEItem_AirPatrol_2
{
	public DEItem_AirPatrol_3()
	{
	}

	public override int forgeCombinationUsesItemCount { get { return 4; } }
	
	public override int level { get { return 3; } }
}

/// <summary>
/// Represents an airpatrol item
/// </summary>
public class DEItem_AirPatrol_4 : DEItem_AirPatrol_3
{
	public DEItem_AirPatrol_4()
	{
	}

	public override int forgeCombinationUsesItemCount { get { return 3; } }
	public override int level { get { return 4; } }
}

/// <summary>
/// Represents an airpatrol item
/// </summary>
public class DEItem_AirPatrol_5 : DEItem_AirPatrol_4
{
	public DEItem_AirPatrol_5()
	{
	}
	
	public override int level { get { return 5; } }
}

/// <summary>
/// Represents an airpatrol item
/// </summary>
public class DEItem_AirPatrol_6 : DEItem_AirPatrol_5
{
	public DEItem_AirPatrol_6()
	{
	}
	
	public override int level { get { return 6; } }
	/// <summary>
	/// Levels 7 through 12 inherit Notorious from here.
	/// </summary>
	public override DEItem.Rarity rarity { get { return DEItem.Rarity.Notorious; } }
}

/// <summary>
/// Represents an airpatrol item
/// </summary>
public class DEItem_AirPatrol_7 : DEItem_AirPatrol_6
{
	public DEItem_AirPatrol_7()
	{
	}
	
	public override int level { get { return 7; } }
}

/// <summary>
/// Represents an airpatrol item
/// </summary>
public class DEItem_AirPatrol_8 : DEItem_AirPatrol_7
{
	public DEItem_AirPatrol_8()
	{
	}
	
	public override int level { get { return 8; } }
}

/// <summary>
/// Represents an airpatrol item
/// </summary>
public class DEItem_AirPatrol_9 : DEItem_AirPatrol_8
{
	public DEItem_AirPatrol_9()
	{
	}
	
	public override int level { get { return 9; } }
}

/// <summary>
/// Represents an airpatrol item
/// </summary>
public class DEItem_AirPatrol_10 : DEItem_AirPatrol_9
{
	public DEItem_AirPatrol_10()
	{
	}
	
	public override int level { get { return 10; } }
}

/// <summary>
/// Represents an airpatrol item
/// </summary>
public class DEItem_AirPatrol_11 : DEItem_AirPatrol_10
{
	public DEItem_AirPatrol_11()
	{
	}
	
	public override int level { get { return 11; } }
}

/// <summary>
/// Represents an airpatrol item
/// </summary>
public class DEItem_AirPatrol_12 : DEItem_AirPatrol_11
{
	public DEItem_AirPatrol_12()
	{
	}
	
	public override int level { get { return 12; } }
}
