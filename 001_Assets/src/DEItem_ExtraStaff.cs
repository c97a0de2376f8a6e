/*
 * Defines a levelled family of staff items that speed things up. The abstract base derives the id,
 * texts, sell price and power bonus from `level`, and gates availability on the mansion's maximum
 * level. Each concrete class inherits from the previous level and overrides `level`. Some levels
 * also change rarity, drawability or forge rules, and every higher level inherits those changes.
 * The speedup is a fixed 2.5% at level 1. From level 2 upward it is (level - 1) * 0.033325, a
 * formula every later level inherits.
 */
using UnityEngine;
using Priralin;

public abstract class DEItem_ExtraStaff : DEItem
{
    protected DEItem_ExtraStaff() {}

    /// <summary>
    /// Produces ids such as "extrastaff_3", so every subclass must report a distinct level.
    /// </summary>
    public override string itemTypeId { get { return "extrastaff_" + level; } }

    public override string iconPath { get { return "icon_extrastaff@unitConcepts1Atlas"; } }
	public override bool isFullIcon { get { return true; }}
	public override string bottomText { get { return UIText.Get("level_n_abbreviated", level.ToString()); } }
	public override string titleText { get { return UIText.Get("item_extrastaff_title", level.ToString()); } }
	/// <summary>
	/// The fraction is shown as a percentage with two decimals. For level 2, 0.033325 * 100 gives
	/// "3.33".
	/// </summary>
	public override string descriptionText { get { return UIText.Get("item_extrastaff_descr", (speedupPercentage * 100f).ToString("0.00")); } }
    public virtual float speedupPercentage { get { return 0f; }}

    /// <summary>
    /// Sells for 100 gold per level, so level 5 gives 500 gold.
    /// </summary>
    public override DECurrencyAmount sellPrice { get { return DECurrencyAmount.Create(DECurrencyType.Gold, 100 * level); }}
    /// <summary>
    /// Power bonus grows by 5 per level, so level 16 gives 80.
    /// </summary>
    public override int additionalPowerGiven { get { return level * 5; }}
    /// <summary>
    /// Reads the maximum level from the spreadsheet of a newly constructed mansion, not from any
    /// game state. The item family is offered only when that maximum is at least 14.
    /// </summary>
    public override bool isAvailable { get {
        DEObject_Mansion m = new DEObject_Mansion();
        return m.spreadsheet.maxLevel >= 14;
        }}
}
/// <summary>
/// Level 1 cannot be drawn and uses a flat speedup instead of the level formula.
/// </summary>
public class DEItem_ExtraStaff_1 : DEItem_ExtraStaff
{
	public override string customBackgroundSprite { get { return "item_background_superrare"; } }
    public override DEItem.Rarity rarity { get { return DEItem.Rarity.SuperRare; }}
	public override int level { get { return 1; } }
	public override bool canBeDrawn { get { return false; } }
	public override float speedupPercentage { get { return 0.025f; } }
};
/// <summary>
/// Level 2 is forged from 4 level-1 items and is the only drawable level. Its rarity is Epic while
/// its background sprite is the legendary one.
/// </summary>
public class DEItem_ExtraStaff_2 : DEItem_ExtraStaff_1
{
	public override string customBackgroundSprite { get { return "item_background_legendary"; } }
    public override DEItem.Rarity rarity { get { return DEItem.Rarity.Epic; }}
	public override int level { get { return 2; } }
    public override bool forgeCombinationUsesPreviousLevelItems { get { return true; }}
    public override int forgeCombinationUsesItemCount { get { return 4; }}
	public override bool canBeDrawn { get { return true; } }
	public override float speedupPercentage { get { return (level - 1) * 0.033325f; } }
};
/// <summary>
/// From level 3 on, forging takes 3 items of the previous level, and no higher level can be drawn.
/// </summary>
public class DEItem_ExtraStaff_3 : DEItem_ExtraStaff_2
{
	public override int level { get { return 3; } }
    public override bool forgeCombinationUsesPreviousLevelItems { get { return true; }}
    public override int forgeCombinationUsesItemCount { get { return 3; }}
	public override bool canBeDrawn { get { return false; } }
};
public class DEItem_ExtraStaff_4 : DEItem_ExtraStaff_3
{
    /// <summary>
    /// Rarity becomes Legendary at level 4 and stays so for all later levels.
    /// </summary>
    public override DEItem.Rarity rarity { get { return DEItem.Rarity.Legendary; }}
	public override int level { get { return 4; } }
};
public class DEItem_ExtraStaff_5 : DEItem_ExtraStaff_4
{
	public override int level { get { return 5; } }
};
public class DEItem_ExtraStaff_6 : DEItem_ExtraStaff_5
{
	public override int level { get { return 6; } }
};
public class DEItem_ExtraStaff_7 : DEItem_ExtraStaff_6
{
	public override int level { get { return 7; } }
};
public class DEItem_ExtraStaff_8 : DEItem_ExtraStaff_7
{
	public override int level { get { return 8; } }
};
public class DEItem_ExtraStaff_9 : DEItem_ExtraStaff_8
{
	public override int level { get { return 9; } }
};
public class DEItem_ExtraStaff_10 : DEItem_ExtraStaff_9
{
	public override int level { get { return 10; } }
};
public class DEItem_ExtraStaff_11 : DEItem_ExtraStaff_10
{
	public override int level { get { return 11; } }
};
public class DEItem_ExtraStaff_12 : DEItem_ExtraStaff_11
{
	public override int level { get { return 12; } }
};
public class DEItem_ExtraStaff_13 : DEItem_ExtraStaff_12
{
	public override int level { get { return 13; } }
};
public class DEItem_ExtraStaff_14 : DEItem_ExtraStaff_13
{
	public override int level { get { return 14; } }
};
public class DEItem_ExtraStaff_15 : DEItem_ExtraStaff_14
{
	public override int level { get { return 15; } }
};
public class DEItem_ExtraStaff_16 : DEItem_ExtraStaff_15
{
	/// <summary>
	/// The top level gives 15 * 0.033325 = 0.499875, displayed as "49.99" or "50.00" depending on
	/// float rounding.
	/// </summary>
	public override int level { get { return 16; } }
};
