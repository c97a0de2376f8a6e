/*
 * Six levels of armor-piercing pellets form an inheritance chain under the Biker hero weapon type.
 * Level 1 defines every display, price and power rule in terms of the level property. Each later
 * class overrides only level and id, and sometimes rarity or drawability, so virtual dispatch
 * recomputes the rest. Rarity runs Epic, Epic, Legendary, Legendary, Notorious, Notorious, and
 * only levels 1 to 3 can be drawn.
 */
using Priralin;

public class DEItem_HeroWeapon_ArmorPiercingPellets_1 : DEItem_HeroWeapon_Biker {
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
            return "heroweapon_armorpiercingpellets_1";
        }
    }

    public override string iconPath {
        get {
            return "icon_armorpiercingpellets@unitConcepts1Atlas";
        }
    }

    public override string titleText {
        get {
            return UIText.Get("armor_piercing_pellets", level.ToString());
        }
    }

    public override string descriptionText {
        get {
            // The percent shown is additionalDamage truncated to an int: level 1 gives 0.1666 ×
            // 100 = 16.66, shown as 16; level 6 gives 99.96, shown as 99.
            return UIText.Get("armor_piercing_pellets_description", ((int)(additionalDamage * 100)).ToString());
        }
    }

    public override DECurrencyAmount sellPrice {
        get {
            // Starts from level × 2000 BadBlue, then applies the ×5 and ×3 multiplications; level
            // 2 starts from 4000.
            return DECurrencyAmount.Create(DECurrencyType.BadBlue, level * 2000) * 5 * 3;
        }
    }

    public override bool canBeDrawn {
        get {
            return true;
        }
    }

    public override int additionalPowerGiven {
        get {
            // 25 per level, so level 6 adds 150.
            return level * 25;
        }
    }
}


public class DEItem_HeroWeapon_ArmorPiercingPellets_2 : DEItem_HeroWeapon_ArmorPiercingPellets_1 {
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
            return "heroweapon_armorpiercingpellets_2";
        }
    }
}


public class DEItem_HeroWeapon_ArmorPiercingPellets_3 : DEItem_HeroWeapon_ArmorPiercingPellets_2 {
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
            return "heroweapon_armorpiercingpellets_3";
        }
    }
}


public class DEItem_HeroWeapon_ArmorPiercingPellets_4 : DEItem_HeroWeapon_ArmorPiercingPellets_3 {
    public override int level {
        get {
            return 4;
        }
    }

    public override string itemTypeId {
        get {
            return "heroweapon_armorpiercingpellets_4";
        }
    }

    /// <summary>
    /// Drawing is switched off at level 4, and levels 5 and 6 inherit that false.
    /// </summary>
    public override bool canBeDrawn {
        get {
            return false;
        }
    }
}


public class DEItem_HeroWeapon_ArmorPiercingPellets_5 : DEItem_HeroWeapon_ArmorPiercingPellets_4 {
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
            return "heroweapon_armorpiercingpellets_5";
        }
    }
}


public class DEItem_HeroWeapon_ArmorPiercingPellets_6 : DEItem_HeroWeapon_ArmorPiercingPellets_5 {
    public override int level {
        get {
            return 6;
        }
    }

    public override string itemTypeId {
        get {
            return "heroweapon_armorpiercingpellets_6";
        }
    }
}
