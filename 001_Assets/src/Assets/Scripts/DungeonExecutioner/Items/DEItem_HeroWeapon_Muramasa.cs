/*
 * Six Muramasa levels derive from the Celeste weapon type and follow the Masamune layout: level 1
 * holds the formulas keyed on level, and subclasses override level and id. Compared with Masamune,
 * Muramasa doubles the power per level and caps its sell price. Rarity is Legendary at level 1 and
 * Notorious from level 2, and levels 3 to 6 cannot be drawn.
 */
using Priralin;
using UnityEngine;

public class DEItem_HeroWeapon_Muramasa_1 : DEItem_HeroWeapon_Celeste {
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
            return "heroweapon_muramasa_1";
        }
    }

    public override string iconPath {
        get {
            return "icon_muramasa@unitConcepts1Atlas";
        }
    }

    public override string titleText {
        get {
            return UIText.Get("muramasa", level.ToString());
        }
    }

    public override string descriptionText {
        get {
            return UIText.Get("muramasa_description", ((int)(additionalDamage * 100)).ToString());
        }
    }

    public override DECurrencyAmount sellPrice {
        get {
            // The whole product is computed as an int and capped before the amount is created,
            // giving 60000 per level. Level 4 yields 240000, while level 5's 300000 and level 6's
            // 360000 both drop to the 280000 cap.
            return DECurrencyAmount.Create(DECurrencyType.BadBlue, System.Math.Min(4000 * level * 5 * 3, 280000));
        }
    }

    public override bool canBeDrawn {
        get {
            return true;
        }
    }

    public override int additionalPowerGiven {
        get {
            // 50 per level, so level 6 adds 300.
            return level * 50;
        }
    }

    public override Color weaponColor {
        get {
            // Channels 250, 180 and 180 are scaled by 255f into Unity's 0–1 range.
            return new Color(250 / 255f, 180 / 255f, 180 / 255f);
        }
    }
}


public class DEItem_HeroWeapon_Muramasa_2 : DEItem_HeroWeapon_Muramasa_1 {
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
            return "heroweapon_muramasa_2";
        }
    }
}


public class DEItem_HeroWeapon_Muramasa_3 : DEItem_HeroWeapon_Muramasa_2 {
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
            return "heroweapon_muramasa_3";
        }
    }

    /// <summary>
    /// Drawing ends at level 3, and levels 4 to 6 inherit false.
    /// </summary>
    public override bool canBeDrawn {
        get {
            return false;
        }
    }
}


public class DEItem_HeroWeapon_Muramasa_4 : DEItem_HeroWeapon_Muramasa_3 {
    public override int level {
        get {
            return 4;
        }
    }

    public override string itemTypeId {
        get {
            return "heroweapon_muramasa_4";
        }
    }
}


public class DEItem_HeroWeapon_Muramasa_5 : DEItem_HeroWeapon_Muramasa_4 {
    public override int level {
        get {
            return 5;
        }
    }

    public override string itemTypeId {
        get {
            return "heroweapon_muramasa_5";
        }
    }
}


public class DEItem_HeroWeapon_Muramasa_6 : DEItem_HeroWeapon_Muramasa_5 {
    public override int level {
        get {
            return 6;
        }
    }

    public override string itemTypeId {
        get {
            return "heroweapon_muramasa_6";
        }
    }
}
