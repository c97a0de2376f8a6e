/*
 * Defines twelve levels of a builder-defense item. The abstract base supplies texts, icon,
 * background and a gold sell price derived from level. Each tier subclasses the previous one,
 * overriding rarity, id, level, power bonus, drawing or how the item is formed. The description
 * builds a builder unit at the item's level and quotes its spreadsheet damage and hitpoints. From
 * tier 6, id and power are computed from level, so tiers 8 to 12 override only level.
 */
using Priralin;

public abstract class DEItem_BuilderDefense : DEItem {
	protected DEItem_BuilderDefense() {}
	
	public override string titleText { get { return Priralin.UIText.Get("item_builder_defense_title", level.ToString()); } }
	
	public override string descriptionText {
		get {
			// A new builder is created through the factory on every read. Its level is set before
			// the spreadsheet is read, so the quoted damage and hitpoints belong to this item's
			// level.
			DEObject_Unit_NPC_Builder loader = DEObjectFactory.Create<DEObject_Unit_NPC_Builder>("builder");
			loader.level = level;
			return Priralin.UIText.Get("item_builder_defense_descr", loader.spreadsheet.damagePerAttack.ToString(), loader.spreadsheet.maxHitpoints.ToString());
		}
	}
	
	public override string bottomText { get { return Priralin.UIText.Get("level_n_abbreviated", level.ToString()); } }
	public override string iconPath { get { return "icon_builder@unitConcepts1Atlas"; } }
	public override bool isFullIcon { get { return true; } }	
	public override string customBackgroundSprite { get { return "item_background_supergreen"; } }
	
	public override DECurrencyAmount sellPrice {
		get {
			// Level 2 sells for 6 Gold. Tier 3 and above wrap this value in a larger multiplier.
			return DECurrencyAmount.Create(DECurrencyType.Gold, level * 3);
		}
	}
}


public class DEItem_BuilderDefense_1 : DEItem_BuilderDefense {
	public override Rarity rarity { get { return Rarity.SuperRare; } }
	public override string itemTypeId { get { return "builder_defense_1"; } }
	public override int level { get { return 1; } }
	/// <summary>
	/// Power is fixed per tier through tier 5: 10, 15, 20, 25, 27. From tier 6 it becomes a
	/// formula.
	/// </summary>
	public override int additionalPowerGiven { get { return 10; } }
}

public class DEItem_BuilderDefense_2 : DEItem_BuilderDefense_1 {
	public override Rarity rarity { get { return Rarity.SuperRare; } }
	public override string itemTypeId { get { return "builder_defense_2"; } }
	public override int level { get { return 2; } }
	public override int additionalPowerGiven { get { return 15; } }
	/// <summary>
	/// Tier 2 returns null as its formation list. Tier 1 keeps DEItem's version, and tier 3
	/// replaces this one.
	/// </summary>
	public override ImmutableList<DEItem> ItemsToFormThis() { return null; } 
}

public class DEItem_BuilderDefense_3 : DEItem_BuilderDefense_2 {
	public override Rarity rarity { get { return Rarity.Epic; } }
	public override string itemTypeId { get { return "builder_defense_3"; } }
	public override int level { get { return 3; } }
	public override int additionalPowerGiven { get { return 20; } }
	/// <summary>
	/// Calls the base formula, then multiplies by 3 and 5. Level 3 gives 9 Gold times 15; tiers 4
	/// to 12 inherit this, so level 12 gives 36 Gold times 15.
	/// </summary>
	public override DECurrencyAmount sellPrice { get { return base.sellPrice * 3 * 5; } }
	/// <summary>
	/// Tiers 3 to 6 use the default formation list. Tier 7 swaps in the previous-level-cards
	/// algorithm.
	/// </summary>
	public override ImmutableList<DEItem> ItemsToFormThis() { return ItemsToFormThis_Default(); }
}

public class DEItem_BuilderDefense_4 : DEItem_BuilderDefense_3 {
	public override Rarity rarity { get { return Rarity.Legendary; } }
	public override string itemTypeId { get { return "builder_defense_4"; } }
	public override int level { get { return 4; } }
	public override int additionalPowerGiven { get { return 25; } }
}

public class DEItem_BuilderDefense_5 : DEItem_BuilderDefense_4 {
	public override Rarity rarity { get { return Rarity.Legendary; } }
	public override string itemTypeId { get { return "builder_defense_5"; } }
	public override int level { get { return 5; } }
	public override int additionalPowerGiven { get { return 27; } }
	/// <summary>
	/// Tier 5 and every later tier are undrawable. Tier 6 restates the same value.
	/// </summary>
	public override bool canBeDrawn { get { return false; } }
}

public class DEItem_BuilderDefense_6 : DEItem_BuilderDefense_5 {
	public override Rarity rarity { get { return Rarity.Legendary; } }
	/// <summary>
	/// The id comes from level, so tiers 7 to 12 inherit it and produce "builder_defense_7" through
	/// "builder_defense_12".
	/// </summary>
	public override string itemTypeId { get { return "builder_defense_" + level; } }
	public override int level { get { return 6; } }
	/// <summary>
	/// Level 6 gives 30 power. Inherited by later tiers, level 12 gives 60.
	/// </summary>
	public override int additionalPowerGiven { get { return 5 * level; } }
	public override bool canBeDrawn { get { return false; } }
}

public class DEItem_BuilderDefense_7 : DEItem_BuilderDefense_6 {
	/// <summary>
	/// Notorious applies to tiers 7 through 12, since none of them override rarity again.
	/// </summary>
	public override Rarity rarity { get { return Rarity.Notorious; } }
	public override int level { get { return 7; } }
	public override bool forgeCombinationUsesPreviousLevelItems { get { return true; } }
	/// <summary>
	/// Tiers 7 to 12 form from previous-level items and build their formation list with the
	/// previous-level-cards algorithm.
	/// </summary>
	public override ImmutableList<DEItem> ItemsToFormThis() { return ItemsToFormThis_PreviousLevelCardsAlgorithm(); }
}


public class DEItem_BuilderDefense_8 : DEItem_BuilderDefense_7 {
	/// <summary>
	/// Tiers 8 to 12 change only level. Id, power, price and description follow from it.
	/// </summary>
	public override int level { get { return 8; } }
}

public class DEItem_BuilderDefense_9 : DEItem_BuilderDefense_8 {
	public override int level { get { return 9; } }
}

public class DEItem_BuilderDefense_10 : DEItem_BuilderDefense_9 {
	public override int level { get { return 10; } }
}

public class DEItem_BuilderDefense_11 : DEItem_BuilderDefense_10 {
	public override int level { get { return 11; } }
}

public class DEItem_BuilderDefense_12 : DEItem_BuilderDefense_11 {
	public override int level { get { return 12; } }
}
