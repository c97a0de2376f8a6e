/*
 * Counterintelligence items for levels 1 to 13, whose effect, power, text and sell price all come
 * from the virtual level in the abstract base. The share of turned inmates killed grows by
 * maxKilledInmates / maxLevel per level and is clamped to at most 1. Each level class subclasses
 * the previous one, so overrides carry down the chain. These include the tripled sell price from
 * level 6, the level-based id from level 10 and the forge rule from level 11.
 */
using System;
using Priralin;

public abstract class DEItem_Counterintelligence : DEItem
{
	/// <summary>
	/// The share reached at maxLevel, which gives a step of 0.8 / 10 = 0.08 per level.
	/// </summary>
	private const float maxKilledInmates = 0.8F;
	private const float maxLevel = 10F;

	protected DEItem_Counterintelligence()
	{
	}

	public override string titleText { get { return UIText.Get("item_counterintelligence_title", level.ToString()); } }

	/// <summary>
	/// Math.Ceiling rounds the percentage up to a whole number before it is shown.
	/// </summary>
	public override string descriptionText { get { return UIText.Get("item_counterintelligence_descr", ((int)Math.Ceiling((double)(percentageOfTurnedInmatesKilled * 100F))).ToString()); } }
	public override string bottomText {get{return UIText.Get("level_n_abbreviated", level.ToString());}}

	public override string iconPath {get{return "icon_counterintelligence@UI1Atlas";}}
	public override bool isFullIcon {get{return true;}}
	public override string customBackgroundSprite {get{return "item_background_greystars";}}
	public override int additionalPowerGiven { get { return level * 5; } }
	/// <summary>
	/// Level 10 reaches 0.8, and the higher levels keep rising past it. Level 13 would give 13 *
	/// 0.08 = 1.04, so Clamp01 caps it at 1.
	/// </summary>
	public float percentageOfTurnedInmatesKilled { get { return DEMath.Clamp01((float)level * (maxKilledInmates / maxLevel)); } }

	/// <summary>
	/// Level 1 sells for 60000 Cash and level 5 for 300000.
	/// </summary>
	public override DECurrencyAmount sellPrice { get { return DECurrencyAmount.Create(DECurrencyType.Cash, level * 60000); } }
}

public class DEItem_Counterintelligence_1 : DEItem_Counterintelligence
{
	public override Rarity rarity{get{return Rarity.Rare;}}
	public override string itemTypeId {get{return "counterintelligence_1";}}
	public override int level { get { return 1; } }
}

public class DEItem_Counterintelligence_2 : DEItem_Counterintelligence_1
{
	public override Rarity rarity{get{return Rarity.Rare;}}
	public override string itemTypeId {get{return "counterintelligence_2";}}
	public override int level { get { return 2; } }
}

public class DEItem_Counterintelligence_3 : DEItem_Counterintelligence_2
{
	public override Rarity rarity{get{return Rarity.SuperRare;}}
	public override string itemTypeId {get{return "counterintelligence_3";}}
	public override int level { get { return 3; } }
}

public class DEItem_Counterintelligence_4 : DEItem_Counterintelligence_3
{
	public override Rarity rarity{get{return Rarity.SuperRare;}}
	public override string itemTypeId {get{return "counterintelligence_4";}}
	public override int level { get { return 4; } }
}

public class DEItem_Counterintelligence_5 : DEItem_Counterintelligence_4
{
	public override Rarity rarity{get{return Rarity.SuperRare;}}
	public override string itemTypeId {get{return "counterintelligence_5";}}
	public override int level { get { return 5; } }
}

public class DEItem_Counterintelligence_6 : DEItem_Counterintelligence_5
{
	public override Rarity rarity{get{return Rarity.Epic;}}
	public override string itemTypeId {get{return "counterintelligence_6";}}
	public override int level { get { return 6; } }

	/// <summary>
	/// base resolves to the abstract formula using this object's level. So level 6 sells for 360000
	/// * 3 = 1080000 Cash, and the inheriting level 13 for 780000 * 3 = 2340000.
	/// </summary>
	public override DECurrencyAmount sellPrice { get { return base.sellPrice * 3.0F; } }
}

public class DEItem_Counterintelligence_7 : DEItem_Counterintelligence_6
{
	public override Rarity rarity{get{return Rarity.Epic;}}
	public override string itemTypeId {get{return "counterintelligence_7";}}
	public override int level { get { return 7; } }
}

public class DEItem_Counterintelligence_8 : DEItem_Counterintelligence_7
{
	public override Rarity rarity{get{return Rarity.Epic;}}
	public override string itemTypeId {get{return "DEItem_Counterintelligence_8";}}
	public override int level { get { return 8; } }
}

public class DEItem_Counterintelligence_9 : DEItem_Counterintelligence_8
{
	public override Rarity rarity{get{return Rarity.Legendary;}}
	public override string itemTypeId {get{return "DEItem_Counterintelligence_9";}}
	public override int level { get { return 9; } }
}

public class DEItem_Counterintelligence_10 : DEItem_Counterintelligence_9
{
	public override Rarity rarity{get{return Rarity.Legendary;}}
	/// <summary>
	/// The id is built from the virtual level, so levels 11 to 13, which inherit this getter, get
	/// ids such as counterintelligence_11.
	/// </summary>
	public override string itemTypeId {get{return "counterintelligence_" + level;}}
	public override int level { get { return 10; } }
}

public class DEItem_Counterintelligence_11 : DEItem_Counterintelligence_10
{
	/// <summary>
	/// Inherited by levels 12 and 13, along with the Legendary rarity.
	/// </summary>
	public override bool forgeCombinationUsesPreviousLevelItems { get { return true; } }
	public override Rarity rarity{get{return Rarity.Legendary;}}
	public override int level { get { return 11; } }
}

public class DEItem_Counterintelligence_12 : DEItem_Counterintelligence_11
{
	public override int level { get { return 12; } }
}

public class DEItem_Counterintelligence_13 : DEItem_Counterintelligence_12
{
	public override int level { get { return 13; } }
}
