/// <summary>
/// Hustler conversion items for levels 2 to 6, each subclassing the previous level, so any override
/// it does not replace is inherited. Levels 3 to 5 are removed from forge prerequisites, cannot be
/// drawn and have no forming recipe. Level 6 restores all three and uses the default recipe. Level
/// 5 multiplies the inherited sell price by ten, and level 6 keeps that.
/// </summary>
public class DEItem_ConvertDefendingUnits_Hustler_2 : DEItem_ConvertDefendingUnits_Hustler_1
{

	public override string itemTypeId {get{return "convert_hustler_2";}}
	public override Rarity rarity{get{return Rarity.Rare;}}

	public override int level { get { return 2; } }
}


public class DEItem_ConvertDefendingUnits_Hustler_3 : DEItem_ConvertDefendingUnits_Hustler_2
{

	public override string itemTypeId {get{return "convert_hustler_3";}}
	public override Rarity rarity{get{return Rarity.Rare;}}

	public override int level { get { return 3; } }

	public override bool removeFromForgePreReqs { get { return true; } }
	public override bool canBeDrawn { get { return false; } }
	public override Priralin.ImmutableList <DEItem> ItemsToFormThis ()
	{
		// This null recipe is inherited unchanged by levels 4 and 5.
		return null;
	}

}

public class DEItem_ConvertDefendingUnits_Hustler_4 : DEItem_ConvertDefendingUnits_Hustler_3
{

	public override string itemTypeId {get{return "convert_hustler_4";}}
	public override Rarity rarity{get{return Rarity.SuperRare;}}

	public override int level { get { return 4; } }
}

public class DEItem_ConvertDefendingUnits_Hustler_5 : DEItem_ConvertDefendingUnits_Hustler_4
{

	public override string itemTypeId {get{return "convert_hustler_5";}}
	public override Rarity rarity{get{return Rarity.SuperRare;}}

	public override int level { get { return 5; } }

	public override DECurrencyAmount sellPrice {get{return base.sellPrice * 10;}}
}

public class DEItem_ConvertDefendingUnits_Hustler_6 : DEItem_ConvertDefendingUnits_Hustler_5
{

	public override string itemTypeId {get{return "convert_hustler_6";}}
	public override Rarity rarity{get{return Rarity.Epic;}}

	public override int level { get { return 6; } }

	public override bool removeFromForgePreReqs { get { return false; } }
	public override bool canBeDrawn { get { return true; } }
	/// <summary>
	/// Returns the default recipe instead of the null inherited from level 3, so level 6 can be
	/// formed again.
	/// </summary>
	public override Priralin.ImmutableList <DEItem> ItemsToFormThis ()
	{
		return ItemsToFormThis_Default();
	}
}
