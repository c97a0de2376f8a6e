/// <summary>
/// Mr M conversion items for levels 1 to 6, each subclassing the previous level. Level 1 sets the
/// object type id to create, the icon and a sell price in BadBlue scaled by level, and every later
/// level inherits these. Levels 3 and 4 leave forge prerequisites, cannot be drawn and have no
/// recipe. Levels 5 and 6 can be drawn and use the default recipe.
/// </summary>
public class DEItem_ConvertDefendingUnits_MrM_1 : DEItem_ConvertDefendingUnits
{
	protected override string objectTypeIdToCreate { get { return "wrecker"; } }

	public override string iconPath { get { return "jackhammer_icon@unitConceptsAtlas"; } }

	/// <summary>
	/// Because level is virtual, each subclass's own level feeds this formula: level 3 sells for
	/// 6000 * 3 = 18000 BadBlue, and level 6 for 36000.
	/// </summary>
	public override DECurrencyAmount sellPrice {get{return DECurrencyAmount.Create(DECurrencyType.BadBlue, 6000 * level);}}

	public override string itemTypeId {get{return "convert_mrm_1";}}
	public override Rarity rarity{get{return Rarity.SuperRare;}}

	public override int level { get { return 1; } }
}

public class DEItem_ConvertDefendingUnits_MrM_2 : DEItem_ConvertDefendingUnits_MrM_1
{

	public override string itemTypeId {get{return "convert_mrm_2";}}
	public override Rarity rarity{get{return Rarity.SuperRare;}}

	public override int level { get { return 2; } }
}

public class DEItem_ConvertDefendingUnits_MrM_3 : DEItem_ConvertDefendingUnits_MrM_2
{
	
	public override string itemTypeId {get{return "convert_mrm_3";}}
	public override Rarity rarity{get{return Rarity.Epic;}}
	
	public override int level { get { return 3; } }

	public override bool removeFromForgePreReqs { get { return true; } }
	public override bool canBeDrawn { get { return false; } }
	public override Priralin.ImmutableList <DEItem> ItemsToFormThis ()
	{
		// Level 4 inherits this null recipe, and level 5 replaces it with the default one.
		return null;
	}
}

public class DEItem_ConvertDefendingUnits_MrM_4 : DEItem_ConvertDefendingUnits_MrM_3
{

	public override string itemTypeId {get{return "convert_mrm_4";}}
	public override Rarity rarity{get{return Rarity.Epic;}}

	public override int level { get { return 4; } }
}

public class DEItem_ConvertDefendingUnits_MrM_5 : DEItem_ConvertDefendingUnits_MrM_4
{
	
	public override string itemTypeId {get{return "convert_mrm_5";}}
	public override Rarity rarity{get{return Rarity.Epic;}}
	
	public override int level { get { return 5; } }

	public override bool removeFromForgePreReqs { get { return false; } }
	public override bool canBeDrawn { get { return true; } }
	public override Priralin.ImmutableList <DEItem> ItemsToFormThis ()
	{
		return ItemsToFormThis_Default();
	}
}

public class DEItem_ConvertDefendingUnits_MrM_6 : DEItem_ConvertDefendingUnits_MrM_5
{
	
	public override string itemTypeId {get{return "convert_mrm_6";}}
	public override Rarity rarity{get{return Rarity.Epic;}}
	
	public override int level { get { return 6; } }
}
