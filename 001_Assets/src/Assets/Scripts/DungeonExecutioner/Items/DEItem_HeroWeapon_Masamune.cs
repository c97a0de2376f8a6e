/*
 * Six Masamune levels derive from the Celeste weapon type. Level 1 defines the text, price, power
 * and a fixed weapon color, and each subclass swaps in its own level and id, with rarity or
 * drawability overrides at some steps. Every formula reads level through virtual dispatch, so
 * Masamune_4 reports 4 in its title and price without redefining them. Rarity is Epic for levels 1
 * and 2, Legendary for 3 and 4 and Notorious for 5 and 6, and levels 4 to 6 cannot be drawn.
 */
using Priralin;
using UnityEngine;

public class DEItem_HeroWeapon_Masamune_1 : DEItem_HeroWeapon_Celeste {
    public override int level {
        get {
            return 1;
        }
    }

    public override DEItem.Rarity rarity {
        get {
            return DEItem.Rarity.Epic;
        }
    }

    public override string itemTypeId {
        get {
            return "heroweapon_masamune_1";
        }
    }

    public override string iconPath {
        get {
            return "icon_masamune@unitConcepts1Atlas";
        }
    }

    public override string titleText {
        get {
            return UIText.Get("masamune", level.ToString());
        }
    }

    public override string descriptionText {
        get {
            // The percentage is truncated: level 4 gives 0.6664 × 100 = 66.64, shown as 66.
            return UIText.Get("masamune_description", ((int)(additionalDamage * 100)).ToString());
        }
    }

    public override DECurrencyAmount sellPrice {
        get {
            // Uses the same base as the armor-piercing pellets: 2000 × level, then the ×5 and ×3
            // multiplications.
            return DECurrencyAmount.Create(DECurrencyType.BadBlue, 2000 * level) * 5 * 3;
        }
    }

    public override bool canBeDrawn {
        get {
            return true;
        }
    }

    public override int additionalPowerGiven {
        get {
            // 25 per level, so level 3 adds 75.
            return level * 25;
        }
    }

    public override Color weaponColor {
        get {
            // Channel values 250, 250 and 125 are divided by 255f to fit Unity's 0–1 Color range;
            // the float divisor matters, since integer division 250 / 255 would give 0.
            return new Color(250 / 255f, 250 / 255f, 125 / 255f);
        }
    }
}


public class DEItem_HeroWeapon_Masamune_2 : DEItem_HeroWeapon_Masamune_1 {
    public override DEItem.Rarity rarity {
        get {
            return DEItem.Rarity.Epic;
        }
    }

    public override int level {
        get {
            return 2;
        }
    }

    public override string itemTypeId {
        get {
            return "heroweapon_masamune_2";
        }
    }
}


public class DEItem_HeroWeapon_Masamune_3 : DEItem_HeroWeapon_Masamune_2 {
    public override DEItem.Rarity rarity {
        get {
            return DEItem.Rarity.Legendary;
        }
    }

    public override int level {
        get {
            return 3;
        }
    }

    public override string itemTypeId {
        get {
            return "heroweapon_masamune_3";
        }
    }
}


public class DEItem_HeroWeapon_Masamune_4 : DEItem_HeroWeapon_Masamune_3 {
    public override int level {
        get {
            return 4;
        }
    }

    public override string itemTypeId {
        get {
            return "heroweapon_masamune_4";
        }
    }

    /// <summary>
    /// Level 4 stops drawing, and levels 5 and 6 keep false by inheritance.
    /// </summary>
    public override bool canBeDrawn {
        get {
            return false;
        }
    }
}


public class DEItem_HeroWeapon_Masamune_5 : DEItem_HeroWeapon_Masamune_4 {
    public override DEItem.Rarity rarity {
        get {
            return DEItem.Rarity.Notorious;
        }
    }

    public override int level {
        get {
            return 5;
        }
    }

    public override string itemTypeId {
        get {
            return "heroweapon_masamune_5";
        }
    }
}


public class DEItem_HeroWeapon_Masamune_6 : DEItem_HeroWeapon_Masamune_5 {
    public override int level {
        get {
            return 6;
        }
    }

    public override string itemTypeId {
        get {
            return "heroweapon_masamune_6";
        }
    }
}
