/*
 * Six levels of BadBlue pellets form another Biker weapon chain, built the same way: level 1 holds
 * all formulas keyed on the level property, and subclasses change only level and id, plus rarity
 * or drawability in places. Compared with the armor-piercing chain, the base sell amount and the
 * power per level are twice as large. Rarity is Legendary at level 1 and Notorious from level 2
 * on, and only levels 1 and 2 can be drawn.
 */
using Priralin;

public class DEItem_HeroWeapon_BadBluePellets_1 : DEItem_HeroWeapon_Biker {
    public override int level {
        get {
            return 1;
        }
    }

    public override DEItem.Rarity rarity {
        get {
            return DEItem.Rarity.Legendary;
        }
    }

    public override string itemTypeId {
        get {
            return "heroweapon_badbluepellets_1";
        }
    }

    public override string iconPath {
        get {
            return "icon_badbluepellets@unitConcepts1Atlas";
        }
    }

    public override string titleText {
        get {
            return UIText.Get("badblue_pellets", level.ToString());
        }
    }

    public override string descriptionText {
        get {
            // Uses the shared hero weapon additionalDamage, so level 2 gives 0.3332 × 100 = 33.32,
            // shown as 33 after truncation.
            return UIText.Get("badblue_pellets_description", ((int)(additionalDamage * 100)).ToString());
        }
    }

    public override DECurrencyAmount sellPrice {
        get {
            // Level × 4000 BadBlue before the ×5 and ×3 multiplications; level 3 starts from
            // 12000.
            return DECurrencyAmount.Create(DECurrencyType.BadBlue, level * 4000) * 5 * 3;
        }
    }

    public override bool canBeDrawn {
        get {
            return true;
        }
    }

    public override int additionalPowerGiven {
        get {
            // 50 per level, so level 4 adds 200.
            return level * 50;
        }
    }
}


public class DEItem_HeroWeapon_BadBluePellets_2 : DEItem_HeroWeapon_BadBluePellets_1 {
    public override DEItem.Rarity rarity {
        get {
            return DEItem.Rarity.Notorious;
        }
    }

    public override int level {
        get {
            return 2;
        }
    }

    public override string itemTypeId {
        get {
            return "heroweapon_badbluepellets_2";
        }
    }
}


public class DEItem_HeroWeapon_BadBluePellets_3 : DEItem_HeroWeapon_BadBluePellets_2 {
    public override DEItem.Rarity rarity {
        get {
            return DEItem.Rarity.Notorious;
        }
    }

    public override int level {
        get {
            return 3;
        }
    }

    public override string itemTypeId {
        get {
            return "heroweapon_badbluepellets_3";
        }
    }

    /// <summary>
    /// Drawing stops at level 3, and levels 4 to 6 inherit false.
    /// </summary>
    public override bool canBeDrawn {
        get {
            return false;
        }
    }
}


public class DEItem_HeroWeapon_BadBluePellets_4 : DEItem_HeroWeapon_BadBluePellets_3 {
    public override int level {
        get {
            return 4;
        }
    }

    public override string itemTypeId {
        get {
            return "heroweapon_badbluepellets_4";
        }
    }
}


public class DEItem_HeroWeapon_BadBluePellets_5 : DEItem_HeroWeapon_BadBluePellets_4 {
    public override int level {
        get {
            return 5;
        }
    }

    public override string itemTypeId {
        get {
            return "heroweapon_badbluepellets_5";
        }
    }
}


public class DEItem_HeroWeapon_BadBluePellets_6 : DEItem_HeroWeapon_BadBluePellets_5 {
    public override int level {
        get {
            return 6;
        }
    }

    public override string itemTypeId {
        get {
            return "heroweapon_badbluepellets_6";
        }
    }
}
