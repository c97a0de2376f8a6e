/*
 * Defines nineteen levels of fortify items that add hitpoints to a building. The abstract base
 * derives id, texts, power bonus and sell price from `level`. It also computes the hitpoint bonus
 * with `AdditionalHitpointPercentage`. Each level class inherits from the one below and overrides
 * `level` and `rarity`. Rarity runs Rare at levels 1–2, SuperRare at 3–5, Epic at 6–9, Legendary
 * at 10–12 and Notorious from 13 on. Levels 12 and up cannot be drawn, and levels 13 and up are
 * forged from previous-level items.
 */
using UnityEngine;
using Priralin;

public abstract class DEItem_Fortify : DEItem
{
    protected DEItem_Fortify() {}

    /// <summary>
    /// Produces ids such as "fortify_7", so every subclass needs a distinct level.
    /// </summary>
    public override string itemTypeId { get { return "fortify_" + level; } }

	public override string iconPath { get { return "icon_fortify_building@UI1Atlas"; } }
	public override bool isFullIcon { get { return true; }}
	public override string bottomText { get { return UIText.Get("level_n_abbreviated", level.ToString()); } }
	public override string titleText { get { return UIText.Get("item_fortify_title", level.ToString()); } }
	/// <summary>
	/// The cast truncates rather than rounds. At level 1 the bonus is 0.14167, which becomes 14.167
	/// and displays as "14".
	/// </summary>
	public override string descriptionText { get { return UIText.Get("item_fortify_descr", ((int)(AdditionalHitpointPercentage() * 100f)).ToString()); } }

    public override int additionalPowerGiven { get { return level * 5; }}

    /// <summary>
    /// The bonus is linear in level. It starts at 0.1, climbs by 0.5 / 12 per level and reaches 0.6
    /// at level 12. Levels above 12 keep climbing past 0.6.
    /// </summary>
    public float AdditionalHitpointPercentage()
    {
        float normalExtra = 0.1f;
        float highestExtra = 0.6f;
        // Level 6 gives 0.1 + 0.041667 * 6 = 0.35. Level 19 gives about 0.892.
        return normalExtra + (highestExtra-normalExtra)/12.0f * level;
    }

    /// <summary>
    /// Sells for 600 units of `BadBlue` currency per level, so level 19 sells for 11,400.
    /// </summary>
    public override DECurrencyAmount sellPrice { get { return DECurrencyAmount.Create(DECurrencyType.BadBlue, level * 600); }}
}
public class DEItem_Fortify_1 : DEItem_Fortify
{
    public override DEItem.Rarity rarity { get { return DEItem.Rarity.Rare; }}
	public override int level { get { return 1; } }
};
public class DEItem_Fortify_2 : DEItem_Fortify_1
{
    public override DEItem.Rarity rarity { get { return DEItem.Rarity.Rare; }}
	public override int level { get { return 2; } }
};
public class DEItem_Fortify_3 : DEItem_Fortify_2
{
    public override DEItem.Rarity rarity { get { return DEItem.Rarity.SuperRare; }}
	public override int level { get { return 3; } }
};
public class DEItem_Fortify_4 : DEItem_Fortify_3
{
    public override DEItem.Rarity rarity { get { return DEItem.Rarity.SuperRare; }}
	public override int level { get { return 4; } }
};
public class DEItem_Fortify_5 : DEItem_Fortify_4
{
    public override DEItem.Rarity rarity { get { return DEItem.Rarity.SuperRare; }}
	public override int level { get { return 5; } }
};
public class DEItem_Fortify_6 : DEItem_Fortify_5
{
    public override DEItem.Rarity rarity { get { return DEItem.Rarity.Epic; }}
	public override int level { get { return 6; } }
};
public class DEItem_Fortify_7 : DEItem_Fortify_6
{
    public override DEItem.Rarity rarity { get { return DEItem.Rarity.Epic; }}
	public override int level { get { return 7; } }
};
public class DEItem_Fortify_8 : DEItem_Fortify_7
{
    public override DEItem.Rarity rarity { get { return DEItem.Rarity.Epic; }}
	public override int level { get { return 8; } }
};
public class DEItem_Fortify_9 : DEItem_Fortify_8
{
    public override DEItem.Rarity rarity { get { return DEItem.Rarity.Epic; }}
	public override int level { get { return 9; } }
};
public class DEItem_Fortify_10 : DEItem_Fortify_9
{
    public override DEItem.Rarity rarity { get { return DEItem.Rarity.Legendary; }}
	public override int level { get { return 10; } }
};
public class DEItem_Fortify_11 : DEItem_Fortify_10
{
    public override DEItem.Rarity rarity { get { return DEItem.Rarity.Legendary; }}
	public override int level { get { return 11; } }
};
public class DEItem_Fortify_12 : DEItem_Fortify_11
{
    public override DEItem.Rarity rarity { get { return DEItem.Rarity.Legendary; }}
	public override int level { get { return 12; } }
	/// <summary>
	/// Drawing is disabled here, and levels 13–19 inherit this.
	/// </summary>
	public override bool canBeDrawn { get { return false; } }
};
public class DEItem_Fortify_13 : DEItem_Fortify_12
{
    public override DEItem.Rarity rarity { get { return DEItem.Rarity.Notorious; }}
	public override int level { get { return 13; } }
    /// <summary>
    /// Levels 13–19 inherit this forge rule. No item count is set anywhere in this family.
    /// </summary>
    public override bool forgeCombinationUsesPreviousLevelItems { get { return true; }}
};
public class DEItem_Fortify_14 : DEItem_Fortify_13
{
	public override int level { get { return 14; } }
};
public class DEItem_Fortify_15 : DEItem_Fortify_14
{
	public override int level { get { return 15; } }
};
public class DEItem_Fortify_16 : DEItem_Fortify_15
{
	public override int level { get { return 16; } }
};
public class DEItem_Fortify_17 : DEItem_Fortify_16
{
	public override int level { get { return 17; } }
};
public class DEItem_Fortify_18 : DEItem_Fortify_17
{
	public override int level { get { return 18; } }
};
public class DEItem_Fortify_19 : DEItem_Fortify_18
{
	/// <summary>
	/// The highest level: hitpoint bonus about 0.892, shown as "89", and power bonus 95.
	/// </summary>
	public override int level { get { return 19; } }
};
