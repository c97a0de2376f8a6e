/// <summary>
/// Defines six tiers of a bail-unit item that creates the "wrecker" object type. Each tier
/// subclasses the one below and overrides item id, rarity and level, inheriting icon, alignment and
/// sell price from tier 1. Sell price is BadBlue currency computed from the virtual level. Tiers 1
/// to 4 cannot be drawn; tier 5 switches drawing on and tier 6 inherits that.
/// </summary>
public class DEItem_BailUnit_MrMalicious_1 : DEItem_BailUnit {
	protected override string objectTypeIdToCreate {
		get { return "wrecker"; }
	}
	
	public override string iconPath {
		get { return "jackhammer_icon@unitConceptsAtlas"; }
	}
	
	public override bool isFullIcon {
		get { return true; }
	}
	
	public override DECurrencyAmount sellPrice {
		// level resolves to the concrete tier, so tier 2 sells for 250 BadBlue and tier 6 for 125
		// * 6 = 750.
		get { return DECurrencyAmount.Create(DECurrencyType.BadBlue, 125 * level); }
	}
	
	public override string itemTypeId {
		get { return "bailunit_mrm_1"; }
	}
	
	public override DEItem.Rarity rarity {
		get { return DEItem.Rarity.Common; }
	}
	
	public override int level {
		get { return 1; }
	}
	
	public override bool bottomAlignIcon {
		get { return true; }
	}
	
	public override bool canBeDrawn {
		get { return false; }
	}
}

public class DEItem_BailUnit_MrMalicious_2 : DEItem_BailUnit_MrMalicious_1 {
	public override string itemTypeId {
		get { return "bailunit_mrm_2"; }
	}
	
	public override DEItem.Rarity rarity {
		get { return DEItem.Rarity.Common; }
	}
	
	public override int level {
		get { return 2; }
	}
}


public class DEItem_BailUnit_MrMalicious_3 : DEItem_BailUnit_MrMalicious_2 {
	public override string itemTypeId {
		get { return "bailunit_mrm_3"; }
	}
	
	public override DEItem.Rarity rarity {
		get { return DEItem.Rarity.Common; }
	}
	
	public override int level {
		get { return 3; }
	}
}


public class DEItem_BailUnit_MrMalicious_4 : DEItem_BailUnit_MrMalicious_3 {
	public override string itemTypeId {
		get { return "bailunit_mrm_4"; }
	}
	
	public override DEItem.Rarity rarity {
		get { return DEItem.Rarity.Common; }
	}
	
	public override int level {
		get { return 4; }
	}
}


public class DEItem_BailUnit_MrMalicious_5 : DEItem_BailUnit_MrMalicious_4 {
	public override string itemTypeId {
		get { return "bailunit_mrm_5"; }
	}
	
	public override DEItem.Rarity rarity {
		get { return DEItem.Rarity.Common; }
	}
	
	public override int level {
		get { return 5; }
	}
	
	/// <summary>
	/// This is the only drawing override after tier 1. Tier 6 has no override of its own, so it
	/// stays drawable through inheritance.
	/// </summary>
	public override bool canBeDrawn {
		get { return true; }
	}
}


public class DEItem_BailUnit_MrMalicious_6 : DEItem_BailUnit_MrMalicious_5 {
	public override string itemTypeId {
		get { return "bailunit_mrm_6"; }
	}
	
	public override DEItem.Rarity rarity {
		get { return DEItem.Rarity.Common; }
	}
	
	public override int level {
		get { return 6; }
	}
}
