/// <summary>
/// Defines six tiers of a bail-unit item that creates the "sniper" object type. Each tier
/// subclasses the one below and changes only item id, rarity and level. Icon, alignment, sell price
/// and drawing come from tier 1. Sell price is Cash computed from the virtual level. No later tier
/// overrides canBeDrawn, so all six tiers stay undrawable.
/// </summary>
public class DEItem_BailUnit_Sniper_1 : DEItem_BailUnit {
	protected override string objectTypeIdToCreate {
		get { return "sniper"; }
	}
	
	public override string iconPath {
		get { return "sniper_icon@unitConceptsAtlas"; }
	}
	
	public override bool isFullIcon {
		get { return true; }
	}
	
	public override bool bottomAlignIcon {
		get { return true; }
	}
	
	public override DECurrencyAmount sellPrice {
		// level resolves to the concrete tier's override, so tier 5 sells for 50 * 5 = 250 Cash
		// and tier 6 for 300.
		get { return DECurrencyAmount.Create(DECurrencyType.Cash, 50 * level); }
	}
	
	public override string itemTypeId {
		get { return "bailunit_sniper_1"; }
	}
	
	public override DEItem.Rarity rarity {
		get { return DEItem.Rarity.Common; }
	}
	
	public override int level {
		get { return 1; }
	}
	
	public override bool canBeDrawn {
		// Tiers 2 to 6 leave this untouched, so the false value holds for every sniper tier.
		get { return false; }
	}
}

public class DEItem_BailUnit_Sniper_2 : DEItem_BailUnit_Sniper_1 {
	public override string itemTypeId {
		get { return "bailunit_sniper_2"; }
	}
	
	public override DEItem.Rarity rarity {
		get { return DEItem.Rarity.Common; }
	}
	
	public override int level {
		get { return 2; }
	}
}


public class DEItem_BailUnit_Sniper_3 : DEItem_BailUnit_Sniper_2 {
	public override string itemTypeId {
		get { return "bailunit_sniper_3"; }
	}
	
	public override DEItem.Rarity rarity {
		get { return DEItem.Rarity.Common; }
	}
	
	public override int level {
		get { return 3; }
	}
}


public class DEItem_BailUnit_Sniper_4 : DEItem_BailUnit_Sniper_3 {
	public override string itemTypeId {
		get { return "bailunit_sniper_4"; }
	}
	
	public override DEItem.Rarity rarity {
		get { return DEItem.Rarity.Common; }
	}
	
	public override int level {
		get { return 4; }
	}
}


public class DEItem_BailUnit_Sniper_5 : DEItem_BailUnit_Sniper_4 {
	public override string itemTypeId {
		get { return "bailunit_sniper_5"; }
	}
	
	public override DEItem.Rarity rarity {
		get { return DEItem.Rarity.Common; }
	}
	
	public override int level {
		get { return 5; }
	}
}


public class DEItem_BailUnit_Sniper_6 : DEItem_BailUnit_Sniper_5 {
	public override string itemTypeId {
		get { return "bailunit_sniper_6"; }
	}
	
	public override DEItem.Rarity rarity {
		get { return DEItem.Rarity.Common; }
	}
	
	public override int level {
		get { return 6; }
	}
}
