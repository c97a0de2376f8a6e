/// <summary>
/// Defines six tiers of a bail-unit item that creates the "derHammer" object type. Each tier
/// subclasses the one below and overrides only its item id, rarity and level. Icon, sell price and
/// drawing settings are inherited from tier 1. Sell price reads the virtual level, so it grows with
/// the tier even though only tier 1 defines it. No later tier overrides canBeDrawn, so none of the
/// six can be drawn.
/// </summary>
public class DEItem_BailUnit_DerHammer_1 : DEItem_BailUnit {
	protected override string objectTypeIdToCreate {
		get { return "derHammer"; }
	}
	
	public override string iconPath {
		get { return "rioteer_icon@unitConceptsAtlas"; }
	}
	
	public override bool isFullIcon {
		get { return true; }
	}
	
	public override bool bottomAlignIcon {
		get { return true; }
	}
	
	public override DECurrencyAmount sellPrice {
		// level resolves to the concrete tier's override, so tier 3 sells for 20 * 3 = 60 Cash and
		// tier 6 for 120 Cash.
		get { return DECurrencyAmount.Create(DECurrencyType.Cash, 20 * level); }
	}
	
	public override string itemTypeId {
		get { return "bailunit_hammer_1"; }
	}
	
	public override DEItem.Rarity rarity {
		get { return DEItem.Rarity.Common; }
	}
	
	public override int level {
		get { return 1; }
	}
	
	public override bool canBeDrawn {
		// No later DerHammer tier overrides this, so false holds for every tier from 1 to 6.
		get { return false; }
	}
}

public class DEItem_BailUnit_DerHammer_2 : DEItem_BailUnit_DerHammer_1 {
	public override string itemTypeId {
		get { return "bailunit_hammer_2"; }
	}
	
	public override DEItem.Rarity rarity {
		get { return DEItem.Rarity.Common; }
	}
	
	public override int level {
		get { return 2; }
	}
}


public class DEItem_BailUnit_DerHammer_3 : DEItem_BailUnit_DerHammer_2 {
	public override string itemTypeId {
		get { return "bailunit_hammer_3"; }
	}
	
	public override DEItem.Rarity rarity {
		get { return DEItem.Rarity.Common; }
	}
	
	public override int level {
		get { return 3; }
	}
}


public class DEItem_BailUnit_DerHammer_4 : DEItem_BailUnit_DerHammer_3 {
	public override string itemTypeId {
		get { return "bailunit_hammer_4"; }
	}
	
	public override DEItem.Rarity rarity {
		get { return DEItem.Rarity.Common; }
	}
	
	public override int level {
		get { return 4; }
	}
}


public class DEItem_BailUnit_DerHammer_5 : DEItem_BailUnit_DerHammer_4 {
	public override string itemTypeId {
		get { return "bailunit_hammer_5"; }
	}
	
	public override DEItem.Rarity rarity {
		get { return DEItem.Rarity.Common; }
	}
	
	public override int level {
		get { return 5; }
	}
}


public class DEItem_BailUnit_DerHammer_6 : DEItem_BailUnit_DerHammer_5 {
	public override string itemTypeId {
		get { return "bailunit_hammer_6"; }
	}
	
	public override DEItem.Rarity rarity {
		get { return DEItem.Rarity.Common; }
	}
	
	public override int level {
		get { return 6; }
	}
}
