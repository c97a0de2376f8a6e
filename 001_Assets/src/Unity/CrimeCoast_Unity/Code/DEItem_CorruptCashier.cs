/*
 * Corrupt cashier items for levels 1 to 12, built on an abstract base that derives every shown
 * value from the virtual level. Each level class subclasses the previous one, so later levels
 * inherit rarity, the tenfold sell price from level 3, the not-drawable flag from level 5 and the
 * previous-level forge rule from level 7. Equipping one on a shop collects the shop's cash and
 * then empties it.
 */
using Priralin;
public abstract class DEItem_CorruptCashier : DEItem
{
	protected DEItem_CorruptCashier()
	{
	}


	public override Rarity rarity{get{return Rarity.Common;}}

	public override string iconPath {get{return "icon_corruptcashier@unitConcepts1Atlas";}}
	public override bool isFullIcon {get{return true;}}
	public override string bottomText {get{return UIText.Get("level_n_abbreviated", level.ToString());}}

	public override string titleText { get { return UIText.Get("item_corruptcashier_title", level.ToString()); } }

	/// <summary>
	/// The percentage is truncated toward zero by the int cast rather than rounded; at level 1,
	/// 0.05 * 100 shows as 5.
	/// </summary>
	public override string descriptionText { get { return UIText.Get("item_corruptcashier_descr", ((int)(additionalProductionPerHour * 100)).ToString()); } }

	/// <summary>
	/// The id is built from the virtual level, so every level gets its id from this one getter, for
	/// example corruptcashier_7 for level 7.
	/// </summary>
	public override string itemTypeId {get{return "corruptcashier_" + level;}}


	public override int additionalPowerGiven { get { return 5 * level; } }

	public float additionalProductionPerHour { get { return 0.05F * level; } }

    /// <summary>
    /// Levels 1 to 12 never reach the 200000 cap: level 1 gives 0.05 * 240000 = 12000 Cash, and
    /// level 12 gives 144000.
    /// </summary>
    public override DECurrencyAmount sellPrice { get { return DECurrencyAmount.Create(DECurrencyType.Cash, DEMath.Clamp((int)(additionalProductionPerHour * 240000), 0, 200000)); } }
	public override void OnEquip (DEObject_Structure structure)
	{
		// Only shops are affected, and any other structure is left as it is. The collect call runs
		// before the stock is depleted to zero percent.
		DEObject_Shop shop = structure as DEObject_Shop;
		if (shop != null)
		{
			shop.ProcessCollectMessage(DECurrencyType.Cash);
			shop.DepleteToPercentage(0F);
		}
	}}

public class DEItem_CorruptCashier_1 : DEItem_CorruptCashier
{
	public override int level { get { return 1; } }
	public override Rarity rarity{get{return Rarity.SuperRare;}}
}

public class DEItem_CorruptCashier_2 : DEItem_CorruptCashier_1
{
	public override int level { get { return 2; } }
	public override Rarity rarity{get{return Rarity.SuperRare;}}
}

public class DEItem_CorruptCashier_3 : DEItem_CorruptCashier_2
{
	public override int level { get { return 3; } }
	public override Rarity rarity{get{return Rarity.Epic;}}

	/// <summary>
	/// The clamp applies before the tenfold multiplier, so level 3 sells for 36000 * 10 = 360000
	/// Cash and the inheriting level 12 for 1440000.
	/// </summary>
	public override DECurrencyAmount sellPrice { get { return DECurrencyAmount.Create(DECurrencyType.Cash, DEMath.Clamp((int)(additionalProductionPerHour * 240000), 0, 200000)) * 10.0F; } }
}
public class DEItem_CorruptCashier_4 : DEItem_CorruptCashier_3
{
	public override int level { get { return 4; } }
	public override Rarity rarity{get{return Rarity.Legendary;}}
}
public class DEItem_CorruptCashier_5 : DEItem_CorruptCashier_4
{
	public override int level { get { return 5; } }
	public override Rarity rarity{get{return Rarity.Legendary;}}
	public override bool canBeDrawn {get{return false;}}
}
public class DEItem_CorruptCashier_6 : DEItem_CorruptCashier_5
{
	public override int level { get { return 6; } }
	public override Rarity rarity{get{return Rarity.Legendary;}}
	public override bool canBeDrawn {get{return false;}}
}
public class DEItem_CorruptCashier_7 : DEItem_CorruptCashier_6
{
	public override int level { get { return 7; } }
	/// <summary>
	/// Set here and inherited by levels 8 to 12, which also keep the Notorious rarity.
	/// </summary>
	public override bool forgeCombinationUsesPreviousLevelItems { get { return true; } }
	public override Rarity rarity{get{return Rarity.Notorious;}}
}
public class DEItem_CorruptCashier_8 : DEItem_CorruptCashier_7
{
	public override int level { get { return 8; } }
}
public class DEItem_CorruptCashier_9 : DEItem_CorruptCashier_8
{
	public override int level { get { return 9; } }
}
public class DEItem_CorruptCashier_10 : DEItem_CorruptCashier_9
{
	public override int level { get { return 10; } }
}
public class DEItem_CorruptCashier_11 : DEItem_CorruptCashier_10
{
	public override int level { get { return 11; } }
}
public class DEItem_CorruptCashier_12 : DEItem_CorruptCashier_11
{
	public override int level { get { return 12; } }
}
