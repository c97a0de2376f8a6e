/*
 * Defines the alarm system item family as one class per level from 1 to 12, each deriving from the
 * previous one and overriding level, rarity or copCars only where they change. The description
 * pairs the number of cop cars with a cop car level taken from the item level and capped by the
 * cop car spreadsheet. From level 7 on, the forge recipe uses previous-level items.
 */
using UnityEngine;

/// <summary>
/// Represents an alarm system item
/// </summary>
public abstract class DEItem_AlarmSystem : DEItem
{
	protected DEItem_AlarmSystem()
	{
	}

	public override string itemTypeId { get { return "alarmsystem_" + level; } }

	public override string iconPath { get { return "icon_alarmsystem@unitConcepts1Atlas"; } }
	public override bool isFullIcon { get { return true; } }
	
	public abstract int copCars { get; }

	public override string bottomText { get { return Priralin.UIText.Get("level_n_abbreviated", level.ToString()); } }
	
	public override string titleText { get { return Priralin.UIText.Get("item_alarmsystem_title", level.ToString()); } }
	
	public override string descriptionText {
		get { return Priralin.UIText.Get("item_alarmsystem_descr", copCars.ToString(), copCarLevel.ToString()); }
	}
	
	public int copCarLevel
	{
		get
		{
			// A cop car object is built on each read only to get its spreadsheet's maxLevel; level
			// 12 with a maxLevel of 10 would give cop car level 10.
			DEObject_Vehicle_CopCar c = DEObjectFactory.Create<DEObject_Vehicle_CopCar>("copcar");
			return DEMath.Clamp(level, 1, c.spreadsheet.maxLevel);
		}
	}

	public override int additionalPowerGiven { get { return level * 50; } }
	public override float redrawProbability { get { return 0.9f; } }
	
	public override DECurrencyAmount sellPrice
	{
		// Level 4 gives 12 Gold before the result is multiplied by 3.
		get { return DECurrencyAmount.Create(DECurrencyType.Gold, level * 3) * 3; }
	}
}

public class DEItem_AlarmSystem_1 : DEItem_AlarmSystem
{
	public DEItem_AlarmSystem_1() {}
	
	public override DEItem.Rarity rarity { get { return DEItem.Rarity.Epic; } }
	public override int level { get { return 1; } }
	/// <summary>
	/// Levels 1 to 4 inherit one cop car; the count rises to 2 at level 5 and 3 at level 7, then by
	/// two per level from 8, reaching 13 at level 12.
	/// </summary>
	public override int copCars { get { return 1; } }
}

public class DEItem_AlarmSystem_2 : DEItem_AlarmSystem_1
{
	public DEItem_AlarmSystem_2() {}
	
	public override DEItem.Rarity rarity { get { return DEItem.Rarity.Epic; } }
	public override int level { get { return 2; } }
}

public class DEItem_AlarmSystem_3 : DEItem_AlarmSystem_2
{
	public DEItem_AlarmSystem_3() {}
	
	public override DEItem.Rarity rarity { get { return DEItem.Rarity.Legendary; } }
	public override int level { get { return 3; } }
}

public class DEItem_AlarmSystem_4 : DEItem_AlarmSystem_3
{
	public DEItem_AlarmSystem_4() {}
	
	public override DEItem.Rarity rarity { get { return DEItem.Rarity.Legendary; } }
	public override int level { get { return 4; } }
}

public class DEItem_AlarmSystem_5 : DEItem_AlarmSystem_4
{
	public DEItem_AlarmSystem_5() {}
	
	/// <summary>
	/// Levels 6 to 12 inherit this background.
	/// </summary>
	public override string customBackgroundSprite { get { return "item_background_superrare"; } }
	
	public override DEItem.Rarity rarity { get { return DEItem.Rarity.Notorious; } }
	public override int level { get { return 5; } }
	public override int copCars { get { return 2; } }
}

public class DEItem_AlarmSystem_6 : DEItem_AlarmSystem_5
{
	public DEItem_AlarmSystem_6() {}
	
	public override DEItem.Rarity rarity { get { return DEItem.Rarity.Notorious; } }
	public override int level { get { return 6; } }
}

public class DEItem_AlarmSystem_7 : DEItem_AlarmSystem_6
{
	public DEItem_AlarmSystem_7() {}

	public override int level { get { return 7; } }
	/// <summary>
	/// Levels 8 to 12 inherit this, so CreateDesirableItem walks from any of them back to
	/// AlarmSystem_6, the first base class without it.
	/// </summary>
	public override bool forgeCombinationUsesPreviousLevelItems { get { return true; } }
	public override int copCars { get { return 3; } }
}

public class DEItem_AlarmSystem_8 : DEItem_AlarmSystem_7
{
	public DEItem_AlarmSystem_8() {}
	
	public override int level { get { return 8; } }
	public override int copCars { get { return 5; } }
}

public class DEItem_AlarmSystem_9 : DEItem_AlarmSystem_8
{
	public DEItem_AlarmSystem_9() {}
	
	public override int level { get { return 9; } }
	public override int copCars { get { return 7; } }
}

public class DEItem_AlarmSystem_10 : DEItem_AlarmSystem_9
{
	public DEItem_AlarmSystem_10() {}
	
	public override int level { get { return 10; } }
	public override int copCars { get { return 9; } }
}

public class DEItem_AlarmSystem_11 : DEItem_AlarmSystem_10
{
	public DEItem_AlarmSystem_11() {}
	
	public override int level { get { return 11; } }
	public override int copCars { get { return 11; } }
}

public class DEItem_AlarmSystem_12 : DEItem_AlarmSystem_11
{
	public DEItem_AlarmSystem_12() {}
	
	public override int level { get { return 12; } }
	public override int copCars { get { return 13; } }
}
