/*
 * Defines a levelled family of items that add extra damage. The abstract base derives the id,
 * texts, sell price and power bonus from `level`, and gates availability on the mansion's maximum
 * level. Each level class inherits from the previous level and overrides `level`. Levels 1–4 also
 * change rarity, drawability or forge rules, and later levels inherit them. The extra damage is a
 * flat 1% at level 1. From level 2 upward it is (level - 1) * 0.05, a formula every later level
 * inherits.
 */
using UnityEngine;
using Priralin;

public abstract class DEItem_Hellfire : DEItem
{
    protected DEItem_Hellfire() {}

    /// <summary>
    /// Produces ids such as "hellfire_5", so every subclass needs a distinct level.
    /// </summary>
    public override string itemTypeId { get { return "hellfire_" + level; } }

    public override string iconPath { get { return "icon_hellfire@unitConcepts1Atlas"; } }
	public override bool isFullIcon { get { return true; }}
	public override string bottomText { get { return UIText.Get("level_n_abbreviated", level.ToString()); } }
	public override string titleText { get { return UIText.Get("item_hellfire_title", level.ToString()); } }
	/// <summary>
	/// The fraction is shown as a two-decimal percentage. Level 2 gives 0.05, displayed as "5.00".
	/// </summary>
	public override string descriptionText { get { return UIText.Get("item_hellfire_descr", (extraDamagePercent * 100f).ToString("0.00")); } }
    public virtual float extraDamagePercent { get { return 0f; }}

    /// <summary>
    /// The base amount is level * 3 gold, which is then scaled by 3 through `DECurrencyAmount`'s
    /// multiplication.
    /// </summary>
    public override DECurrencyAmount sellPrice { get { return DECurrencyAmount.Create(DECurrencyType.Gold, level * 3) * 3f; }}
    public override int additionalPowerGiven { get { return level * 5; }}
    /// <summary>
    /// Reads the maximum level from a newly constructed mansion's spreadsheet, not from any game
    /// state. The family is offered only when that maximum is at least 15.
    /// </summary>
    public override bool isAvailable { get {
        DEObject_Mansion m = new DEObject_Mansion();
        return m.spreadsheet.maxLevel >= 15;
        }}
}
/// <summary>
/// Level 1 cannot be drawn and uses a flat 1% instead of the level formula.
/// </summary>
public class DEItem_Hellfire_1 : DEItem_Hellfire
{
	public override string customBackgroundSprite { get { return "item_background_superrare"; } }
    public override DEItem.Rarity rarity { get { return DEItem.Rarity.SuperRare; }}
	public override int level { get { return 1; } }
	public override bool canBeDrawn { get { return false; } }
	public override float extraDamagePercent { get { return 0.01f; } }
};
/// <summary>
/// Level 2 is forged from 4 level-1 items and is the only drawable level.
/// </summary>
public class DEItem_Hellfire_2 : DEItem_Hellfire_1
{
	public override string customBackgroundSprite { get { return "item_background_legendary"; } }
    public override DEItem.Rarity rarity { get { return DEItem.Rarity.Epic; }}
	public override int level { get { return 2; } }
    public override bool forgeCombinationUsesPreviousLevelItems { get { return true; }}
    public override int forgeCombinationUsesItemCount { get { return 4; }}
	public override bool canBeDrawn { get { return true; } }
	public override float extraDamagePercent { get { return (level-1) * 0.05f; } }
};
/// <summary>
/// From level 3 on, forging takes 3 previous-level items, and drawing is disabled for all higher
/// levels.
/// </summary>
public class DEItem_Hellfire_3 : DEItem_Hellfire_2
{
	public override int level { get { return 3; } }
    public override bool forgeCombinationUsesPreviousLevelItems { get { return true; }}
    public override int forgeCombinationUsesItemCount { get { return 3; }}
	public override bool canBeDrawn { get { return false; } }
};
public class DEItem_Hellfire_4 : DEItem_Hellfire_3
{
    /// <summary>
    /// Rarity becomes Legendary at level 4 and stays so for all later levels.
    /// </summary>
    public override DEItem.Rarity rarity { get { return DEItem.Rarity.Legendary; }}
	public override int level { get { return 4; } }
};
public class DEItem_Hellfire_5 : DEItem_Hellfire_4
{
	public override int level { get { return 5; } }
};
public class DEItem_Hellfire_6 : DEItem_Hellfire_5
{
	public override int level { get { return 6; } }
};
public class DEItem_Hellfire_7 : DEItem_Hellfire_6
{
	public override int level { get { return 7; } }
};
public class DEItem_Hellfire_8 : DEItem_Hellfire_7
{
	public override int level { get { return 8; } }
};
public class DEItem_Hellfire_9 : DEItem_Hellfire_8
{
	public override int level { get { return 9; } }
};
public class DEItem_Hellfire_10 : DEItem_Hellfire_9
{
	public override int level { get { return 10; } }
};
public class DEItem_Hellfire_11 : DEItem_Hellfire_10
{
	public override int level { get { return 11; } }
};
public class DEItem_Hellfire_12 : DEItem_Hellfire_11
{
	public override int level { get { return 12; } }
};
public class DEItem_Hellfire_13 : DEItem_Hellfire_12
{
	public override int level { get { return 13; } }
};
public class DEItem_Hellfire_14 : DEItem_Hellfire_13
{
	public override int level { get { return 14; } }
};
public class DEItem_Hellfire_15 : DEItem_Hellfire_14
{
	public override int level { get { return 15; } }
};
public class DEItem_Hellfire_16 : DEItem_Hellfire_15
{
	/// <summary>
	/// The top level gives 15 * 0.05 = 0.75, displayed as "75.00".
	/// </summary>
	public override int level { get { return 16; } }
};
