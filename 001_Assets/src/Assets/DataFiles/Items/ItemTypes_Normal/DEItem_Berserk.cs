/*
 * Describes a berserk item in sixteen levels. An abstract base derives id, localized texts, gold
 * sell price, power bonus and availability from the virtual level and berserkInterval. Each tier
 * subclasses the one below. Tiers 1 to 4 set rarity, background, drawing, forge rules and the
 * interval formula between them. Tiers 5 to 16 override only level, so their values follow from
 * the inherited formulas.
 */
using System;

public abstract class DEItem_Berserk : DEItem {
	protected DEItem_Berserk() {}
	
	public override string itemTypeId {
		// Built from level, so no tier needs its own id; tier 7 yields "berserk_7".
		get { return "berserk_" + level.ToString(); }
	}
	
	public override string iconPath { get { return "icon_berserk@unitConcepts1Atlas"; } }
	public override bool isFullIcon { get { return true; } }
	public override string bottomText { get { return Priralin.UIText.Get("level_n_abbreviated", level.ToString()); } }
	public override string titleText { get { return Priralin.UIText.Get("item_berserk_title", level.ToString()); } }
	/// <summary>
	/// The interval is shown with two decimals; level 2 displays "20.83".
	/// </summary>
	public override string descriptionText { get { return Priralin.UIText.Get("item_berserk_descr", berserkInterval.ToString("0.00")); } }
	/// <summary>
	/// Stays 0 unless a tier overrides it. Tier 1 fixes it at 25, and tier 2 supplies a formula
	/// that every higher tier inherits.
	/// </summary>
	public virtual float berserkInterval { get { return 0; } }
	
	public override DECurrencyAmount sellPrice {
		// Creates level * 3 Gold, then applies DECurrencyAmount's * operator with 3. Level 4
		// creates 12 Gold before that factor.
		get { return DECurrencyAmount.Create(DECurrencyType.Gold, level * 3) * 3; }
	}
	
	public override int additionalPowerGiven {
		// Grows by 5 per level: level 1 gives 5 and level 16 gives 80.
		get { return level * 5; }
	}
	
	public override bool isAvailable {
		get {
			// A new mansion is constructed on every read only to reach its spreadsheet. The item
			// is available once that spreadsheet's maxLevel is at least 13.
			DEObject_Mansion mansion = new DEObject_Mansion();
			return mansion.spreadsheet.maxLevel >= 13;
		}
	}
}


public class DEItem_Berserk_1 : DEItem_Berserk {
	
	public override string customBackgroundSprite { get { return "item_background_superrare"; } }
	public override DEItem.Rarity rarity { get { return Rarity.SuperRare; } }
	public override int level { get { return 1; } }
	public override bool canBeDrawn { get { return false; } }
	/// <summary>
	/// Tier 1's fixed 25 is the same value the tier-2 formula gives at level 1, since 1.2 to the
	/// power 0 is 1.
	/// </summary>
	public override float berserkInterval { get { return 25; } }
}

public class DEItem_Berserk_2 : DEItem_Berserk_1 {
	public override string customBackgroundSprite { get { return "item_background_legendary"; } }
	public override DEItem.Rarity rarity { get { return Rarity.Epic; } }
	public override int level { get { return 2; } }
	/// <summary>
	/// From tier 2 upward, forging combines previous-level items. Tier 2 needs 4 of them; tier 3
	/// lowers this to 3, and later tiers inherit 3.
	/// </summary>
	public override bool forgeCombinationUsesPreviousLevelItems { get { return true; } }
	public override int  forgeCombinationUsesItemCount { get { return 4;} }
	/// <summary>
	/// Only tier 2 is drawable. Tier 3 sets false again, and tiers 4 to 16 inherit that.
	/// </summary>
	public override bool canBeDrawn { get { return true; } }
	/// <summary>
	/// The interval is divided by 1.2 for each level above 1: level 2 gives 20.83, level 3 gives
	/// 17.36, level 16 gives about 1.62.
	/// </summary>
	public override float berserkInterval { get { return 25 / (float) Math.Pow(1.2f, level - 1); } }
}

public class DEItem_Berserk_3 : DEItem_Berserk_2 {
	public override int level { get { return 3; } }
	public override bool forgeCombinationUsesPreviousLevelItems { get { return true; } }
	public override int  forgeCombinationUsesItemCount { get { return 3;} }
	public override bool canBeDrawn { get { return false; } }
}

public class DEItem_Berserk_4 : DEItem_Berserk_3 {
	/// <summary>
	/// Legendary applies from tier 4 through tier 16 by inheritance. The legendary background
	/// sprite already starts at tier 2.
	/// </summary>
	public override DEItem.Rarity rarity { get { return Rarity.Legendary; } }
	public override int level { get { return 4; } }
}

public class DEItem_Berserk_5 : DEItem_Berserk_4 {
	/// <summary>
	/// Tiers 5 to 16 change only level. Id, texts, interval, price and power all recompute from it.
	/// </summary>
	public override int level { get { return 5; } }
}

public class DEItem_Berserk_6 : DEItem_Berserk_5 {
	public override int level { get { return 6; } }
}

public class DEItem_Berserk_7 : DEItem_Berserk_6 {
	public override int level { get { return 7; } }
}

public class DEItem_Berserk_8 : DEItem_Berserk_7 {
	public override int level { get { return 8; } }
}

public class DEItem_Berserk_9 : DEItem_Berserk_8 {
	public override int level { get { return 9; } }
}

public class DEItem_Berserk_10 : DEItem_Berserk_9 {
	public override int level { get { return 10; } }
}

public class DEItem_Berserk_11 : DEItem_Berserk_10 {
	public override int level { get { return 11; } }
}

public class DEItem_Berserk_12 : DEItem_Berserk_11 {
	public override int level { get { return 12; } }
}

public class DEItem_Berserk_13 : DEItem_Berserk_12 {
	public override int level { get { return 13; } }
}

public class DEItem_Berserk_14 : DEItem_Berserk_13 {
	public override int level { get { return 14; } }
}

public class DEItem_Berserk_15 : DEItem_Berserk_14 {
	public override int level { get { return 15; } }
}

public class DEItem_Berserk_16 : DEItem_Berserk_15 {
	public override int level { get { return 16; } }
}
