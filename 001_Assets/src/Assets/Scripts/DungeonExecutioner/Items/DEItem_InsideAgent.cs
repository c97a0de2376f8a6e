/*
 * Inside agent items form one chain of sixteen levels under an abstract base that derives every
 * displayed number, the power bonus, the inmate-turning chance and the sell price from level.
 * Classes 1 to 10 set rarity, id and level. From level 6 the sell price switches to a larger
 * capped formula. From level 11 the id is built from the level, the rarity is Notorious and forge
 * combinations use previous-level items, so classes 12 to 16 override only level and get every
 * other value from it.
 */
using Priralin;

public abstract class DEItem_InsideAgent : DEItem {
    const float maxProbability = 0.25f;
    const float maxLevel = 10f;

    public override string titleText {
        get {
            return UIText.Get("item_insideagent_title", level.ToString());
        }
    }

    public override string descriptionText {
        get {
            // The chance is shown as a truncated percent: level 3 gives 0.075 × 100 = 7.5, shown
            // as 7, and level 4 shows 10.
            return UIText.Get("item_insideagent_descr", ((int)(probabilityOfTurningInmates * 100)).ToString());
        }
    }

    public override string bottomText {
        get {
            return UIText.Get("level_n_abbreviated", level.ToString());
        }
    }

    public override string iconPath {
        get {
            return "icon_insideagent@UI1Atlas";
        }
    }

    public override bool isFullIcon {
        get {
            return false;
        }
    }

    public override int additionalPowerGiven {
        get {
            // 10 per level, so level 16 adds 160.
            return level * 10;
        }
    }

    public float probabilityOfTurningInmates {
        get {
            // Grows linearly with no clamp: level 10 yields 0.25, and level 16 yields 0.4.
            return (float)level * 0.025f;
        }
    }

    public override DECurrencyAmount sellPrice {
        get {
            // Applies to levels 1 to 5 only; level 5 sells for 10000 BadBlue, and level 6 replaces
            // this formula.
            return DECurrencyAmount.Create(DECurrencyType.BadBlue, level * 2000);
        }
    }

    public override float goldRedrawProbability {
        get {
            return 1f;
        }
    }
}



public class DEItem_InsideAgent_1 : DEItem_InsideAgent {
    public override DEItem.Rarity rarity {
        get {
            return DEItem.Rarity.Rare;
        }
    }

    public override string itemTypeId {
        get {
            return "inside_agent_1";
        }
    }

    public override int level {
        get {
            return 1;
        }
    }
}


public class DEItem_InsideAgent_2 : DEItem_InsideAgent_1 {
    public override DEItem.Rarity rarity {
        get {
            return DEItem.Rarity.Rare;
        }
    }

    public override string itemTypeId {
        get {
            return "inside_agent_2";
        }
    }

    public override int level {
        get {
            return 2;
        }
    }
}


public class DEItem_InsideAgent_3 : DEItem_InsideAgent_2 {
    public override DEItem.Rarity rarity {
        get {
            return DEItem.Rarity.SuperRare;
        }
    }

    public override string itemTypeId {
        get {
            return "inside_agent_3";
        }
    }

    public override int level {
        get {
            return 3;
        }
    }
}


public class DEItem_InsideAgent_4 : DEItem_InsideAgent_3 {
    public override DEItem.Rarity rarity {
        get {
            return DEItem.Rarity.SuperRare;
        }
    }

    public override string itemTypeId {
        get {
            return "inside_agent_4";
        }
    }

    public override int level {
        get {
            return 4;
        }
    }
}


public class DEItem_InsideAgent_5 : DEItem_InsideAgent_4 {
    public override DEItem.Rarity rarity {
        get {
            return DEItem.Rarity.SuperRare;
        }
    }

    public override string itemTypeId {
        get {
            return "inside_agent_5";
        }
    }

    public override int level {
        get {
            return 5;
        }
    }
}


public class DEItem_InsideAgent_6 : DEItem_InsideAgent_5 {
    public override DEItem.Rarity rarity {
        get {
            return DEItem.Rarity.Epic;
        }
    }

    public override string itemTypeId {
        get {
            return "inside_agent_6";
        }
    }

    public override int level {
        get {
            return 6;
        }
    }

    public override DECurrencyAmount sellPrice {
        get {
            // Level 6 jumps from the 12000 the base formula would give to 120000, and level 11
            // gives 220000. The cap takes effect from level 12, where 240000 becomes 230000, so
            // levels 12 to 16 all sell for 230000.
            return DECurrencyAmount.Create(DECurrencyType.BadBlue, System.Math.Min(level * 20000, 230000));
        }
    }
}


public class DEItem_InsideAgent_7 : DEItem_InsideAgent_6 {
    public override DEItem.Rarity rarity {
        get {
            return DEItem.Rarity.Epic;
        }
    }

    public override string itemTypeId {
        get {
            return "inside_agent_7";
        }
    }

    public override int level {
        get {
            return 7;
        }
    }
}


public class DEItem_InsideAgent_8 : DEItem_InsideAgent_7 {
    public override DEItem.Rarity rarity {
        get {
            return DEItem.Rarity.Epic;
        }
    }

    public override string itemTypeId {
        get {
            return "inside_agent_8";
        }
    }

    public override int level {
        get {
            return 8;
        }
    }
}


public class DEItem_InsideAgent_9 : DEItem_InsideAgent_8 {
    public override DEItem.Rarity rarity {
        get {
            return DEItem.Rarity.Legendary;
        }
    }

    public override string itemTypeId {
        get {
            return "inside_agent_9";
        }
    }

    public override int level {
        get {
            return 9;
        }
    }
}


public class DEItem_InsideAgent_10 : DEItem_InsideAgent_9 {
    public override DEItem.Rarity rarity {
        get {
            return DEItem.Rarity.Legendary;
        }
    }

    public override string itemTypeId {
        get {
            // Built from level, so classes 11 to 16, which override only level, get ids
            // "inside_agent_11" through "inside_agent_16" without their own override.
            return "inside_agent_" + level;
        }
    }

    public override int level {
        get {
            return 10;
        }
    }
}


public class DEItem_InsideAgent_11 : DEItem_InsideAgent_10 {
    public override DEItem.Rarity rarity {
        get {
            // Levels 12 to 16 inherit Notorious unchanged.
            return DEItem.Rarity.Notorious;
        }
    }

    public override bool forgeCombinationUsesPreviousLevelItems {
        get {
            // Set from level 11 on, and levels 12 to 16 inherit true.
            return true;
        }
    }

    public override int level {
        get {
            return 11;
        }
    }
}


public class DEItem_InsideAgent_12 : DEItem_InsideAgent_11 {
    public override int level {
        get {
            // Like levels 13 to 16, this class overrides only level; its id, price, chance, power
            // and text all follow from it.
            return 12;
        }
    }
}


public class DEItem_InsideAgent_13 : DEItem_InsideAgent_12 {
    public override int level {
        get {
            return 13;
        }
    }
}


public class DEItem_InsideAgent_14 : DEItem_InsideAgent_13 {
    public override int level {
        get {
            return 14;
        }
    }
}


public class DEItem_InsideAgent_15 : DEItem_InsideAgent_14 {
    public override int level {
        get {
            return 15;
        }
    }
}


public class DEItem_InsideAgent_16 : DEItem_InsideAgent_15 {
    public override int level {
        get {
            return 16;
        }
    }
}
