/// <summary>
/// Defines a cannon-accelerator item in fourteen levels. The abstract base derives id, localized
/// texts, gold sell price, power bonus and availability from the virtual level and
/// speedupPercentage. Each tier subclasses the one below. Tiers 1 to 4 set rarity, background,
/// drawing, forge rules and the speedup formula between them, while tiers 5 to 14 override only
/// level. Availability needs a freshly built mansion's spreadsheet maxLevel of at least 13.
/// </summary>
public abstract class DEItem_CannonAccelerator : DEItem {
	protected DEItem_CannonAccelerator() {}
	
	public override string itemTypeId {
		// Built from level, so no tier overrides it; tier 9 yields "cannonaccelerator_9".
		get { return "cannonaccelerator_" + level.ToString(); }
	}
	
	public override string iconPath { get { return "icon_cannonaccelerator@unitConcepts1Atlas"; } }
	public override bool isFullIcon { get { return true; } }
	public override string bottomText { get { return Priralin.UIText.Get("level_n_abbreviated", level.ToString()); } }
	public override string titleText { get { return Priralin.UIText.Get("item_cannonaccelerator_title", level.ToString()); } }
	/// <summary>
	/// The speedup is stored as a fraction and shown multiplied by 100 with two decimals, so 0.05
	/// displays as "5.00".
	/// </summary>
	public override string descriptionText { get { return Priralin.UIText.Get("item_cannonaccelerator_descr", (speedupPercentage * 100).ToString("0.00")); } }
	/// <summary>
	/// Stays 0 unless a tier overrides it. Tier 1 sets a constant, and tier 2 sets the formula
	/// every higher tier inherits.
	/// </summary>
	public virtual float speedupPercentage { get { return 0; } }
	
	public override DECurrencyAmount sellPrice {
		// Creates level * 3 Gold and applies DECurrencyAmount's * operator with 3. Level 14
		// creates 42 Gold before that factor.
		get { return DECurrencyAmount.Create(DECurrencyType.Gold, level * 3) * 3; }
	}
	
	public override int additionalPowerGiven {
		// Grows by 5 per level: level 1 gives 5 and level 14 gives 70.
		get { return level * 5; }
	}
	
	public override bool isAvailable { 
		get {
			// A new mansion is built on every read only to reach its spreadsheet maxLevel.
			DEObject_Mansion mansion = new DEObject_Mansion();
			return mansion.spreadsheet.maxLevel >= 13;
		}
	}
}


public class DEItem_CannonAccelerator_1 : DEItem_CannonAccelerator {
	public override string customBackgroundSprite { get { return "item_background_superrare"; } }
	public override DEItem.Rarity rarity { get { return Rarity.SuperRare; } }
	public override int level { get { return 1; } }
	public override bool canBeDrawn { get { return false; } }
	/// <summary>
	/// .25f / 10 gives 0.025, displayed as "2.50". The tier-2 formula would give 0 at level 1.
	/// </summary>
	public override float speedupPercentage { get { return .25f / 10; } }
}

public class DEItem_CannonAccelerator_2 : DEItem_CannonAccelerator_1 {
	public override string customBackgroundSprite { get { return "item_background_legendary"; } }
	public override DEItem.Rarity rarity { get { return Rarity.Epic; } }
	public override int level { get { return 2; } }
	/// <summary>
	/// From tier 2 upward, forging uses previous-level items. Tier 2 needs 4 of them, and tier 3
	/// onward needs 3.
	/// </summary>
	public override bool forgeCombinationUsesPreviousLevelItems { get { return true; } }
	public override int  forgeCombinationUsesItemCount { get { return 4;} }
	/// <summary>
	/// Only tier 2 is drawable. Tier 3 turns drawing off, and tiers 4 to 14 inherit that.
	/// </summary>
	public override bool canBeDrawn { get { return true; } }
	/// <summary>
	/// Rises by 0.05 per level above 1: level 2 gives 0.05, level 3 gives 0.10, level 14 gives
	/// 0.65, displayed as "65.00".
	/// </summary>
	public override float speedupPercentage { get { return (level - 1) * 0.05f; } }
}

public class DEItem_CannonAccelerator_3 : DEItem_CannonAccelerator_2 {
	public override int level { get { return 3; } }
	public override bool forgeCombinationUsesPreviousLevelItems { get { return true; } }
	public override int  forgeCombinationUsesItemCount { get { return 3;} }
	public override bool canBeDrawn { get { return false; } }
}

public class DEItem_CannonAccelerator_4 : DEItem_CannonAccelerator_3 {
	/// <summary>
	/// Legendary covers tiers 4 through 14 by inheritance. The legendary background already starts
	/// at tier 2.
	/// </summary>
	public override DEItem.Rarity rarity { get { return Rarity.Legendary; } }
	public override int level { get { return 4; } }
}

public class DEItem_CannonAccelerator_5 : DEItem_CannonAccelerator_4 {
	/// <summary>
	/// Tiers 5 to 14 change only level. Speedup, price, power and texts all recompute from it.
	/// </summary>
	public override int level { get { return 5; } }
}

public class DEItem_CannonAccelerator_6 : DEItem_CannonAccelerator_5 {
	public override int level { get { return 6; } }
}

public class DEItem_CannonAccelerator_7 : DEItem_CannonAccelerator_6 {
	public override int level { get { return 7; } }
}

public class DEItem_CannonAccelerator_8 : DEItem_CannonAccelerator_7 {
	public override int level { get { return 8; } }
}

public class DEItem_CannonAccelerator_9 : DEItem_CannonAccelerator_8 {
	public override int level { get { return 9; } }
}

public class DEItem_CannonAccelerator_10 : DEItem_CannonAccelerator_9 {
	public override int level { get { return 10; } }
}

public class DEItem_CannonAccelerator_11 : DEItem_CannonAccelerator_10 {
	public override int level { get { return 11; } }
}

public class DEItem_CannonAccelerator_12 : DEItem_CannonAccelerator_11 {
	public override int level { get { return 12; } }
}

public class DEItem_CannonAccelerator_13 : DEItem_CannonAccelerator_12 {
	public override int level { get { return 13; } }
}

public class DEItem_CannonAccelerator_14 : DEItem_CannonAccelerator_13 {
	public override int level { get { return 14; } }
}
