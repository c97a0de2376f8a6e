/// <summary>
/// Defines six tiers of a bail-unit item that creates the "medic" object type. Each tier subclasses
/// the one below and overrides item id, rarity and level, inheriting icon, alignment and sell price
/// from tier 1. Sell price is BadBlue currency derived from the virtual level. Tiers 1 to 4 cannot
/// be drawn; tier 5 turns drawing on and tier 6 keeps it by inheritance.
/// </summary>
public class DEItem_BailUnit_Nurse_1 : DEItem_BailUnit {
	protected override string objectTypeIdToCreate {
		get { return "medic"; }
	}
	
	public override string iconPath {
		get { return "nurse_icon@unitConceptsAtlas"; }
	}
	
	public override bool isFullIcon {
		get { return true; }
	}
	
	public override bool bottomAlignIcon {
		get { return true; }
	}
	
	public override DECurrencyAmount sellPrice {
		// level resolves to the concrete tier's value, so tier 4 sells for 25 * 4 = 100 BadBlue
		// and tier 6 for 150.
		get { return DECurrencyAmount.Create(DECurrencyType.BadBlue, 25 * level); }
	}
	
	public override string itemTypeId {
		get { return "bailunit_nurse_1"; }
	}
	
	public override DEItem.Rarity rarity {
		get { return DEItem.Rarity.Common; }
	}
	
	public override int level {
		get { return 1; }
	}
	
	public override bool canBeDrawn {
		get { return false; }
	}
}

public class DEItem_BailUnit_Nurse_2 : DEItem_BailUnit_Nurse_1 {
	public override string itemTypeId {
		get { return "bailunit_nurse_2"; }
	}
	
	public override DEItem.Rarity rarity {
		get { return DEItem.Rarity.Common; }
	}
	
	public override int level {
		get { return 2; }
	}
}


public class DEItem_BailUnit_Nurse_3 : DEItem_BailUnit_Nurse_2 {
	public override string itemTypeId {
		get { return "bailunit_nurse_3"; }
	}
	
	public override DEItem.Rarity rarity {
		get { return DEItem.Rarity.Common; }
	}
	
	public override int level {
		get { return 3; }
	}
}


public class DEItem_BailUnit_Nurse_4 : DEItem_BailUnit_Nurse_3 {
	public override string itemTypeId {
		get { return "bailunit_nurse_4"; }
	}
	
	public override DEItem.Rarity rarity {
		get { return DEItem.Rarity.Common; }
	}
	
	public override int level {
		get { return 4; }
	}
}


public class DEItem_BailUnit_Nurse_5 : DEItem_BailUnit_Nurse_4 {
	public override string itemTypeId {
		get { return "bailunit_nurse_5"; }
	}
	
	public override DEItem.Rarity rarity {
		get { return DEItem.Rarity.Common; }
	}
	
	public override int level {
		get { return 5; }
	}
	
	/// <summary>
	/// This is the only drawing override after tier 1. Tier 6 does not override it, so it also
	/// stays drawable.
	/// </summary>
	public override bool canBeDrawn {
		get { return true; }
	}
}


public class DEItem_BailUnit_Nurse_6 : DEItem_BailUnit_Nurse_5 {
	public override string itemTypeId {
		get { return "bailunit_nurse_6"; }
	}
	
	public override DEItem.Rarity rarity {
		get { return DEItem.Rarity.Common; }
	}
	
	public override int level {
		get { return 6; }
	}
}
