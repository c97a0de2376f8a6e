/*
 * Three key items form a chain, iron to silver to gold, with levels 1 to 3, each with its own
 * rarity, icon, text and extra icon control name. The gold price and the draw-probability string
 * are read from DE.settings on every access rather than stored. Only the gold key can itself be
 * drawn, and only it reports that it draws highly desirable items. A static helper decides whether
 * the mansion level is high enough to start the gold key timer.
 */
using Priralin;

public class DEItem_Key_Iron : DEItem_Key {
    public override string itemTypeId {
        get {
            return "key_iron";
        }
    }

    public override DEItem.Rarity rarity {
        get {
            return DEItem.Rarity.Common;
        }
    }

    public override string iconPath {
        get {
            return "icon_key_iron@unitConcepts1Atlas";
        }
    }

    public override DECurrencyAmount cost {
        get {
            // The price is in Gold, and its amount comes from the keyPrice_Iron setting.
            return DECurrencyAmount.Create(DECurrencyType.Gold, DE.settings.keyPrice_Iron);
        }
    }

    public override string bottomText {
        get {
            return UIText.Get("firstname_iron");
        }
    }

    public override string additionalIconControl {
        get {
            return "key_iron_hands";
        }
    }

    public override int level {
        get {
            return 1;
        }
    }

    public override string GetDrawProbabilities() {
        // Returns the iron entry of the key probability settings as is.
        return DE.settings.keyProbabilities_0Iron;
    }

    public override bool canBeDrawn {
        get {
            return false;
        }
    }
}


public class DEItem_Key_Silver : DEItem_Key_Iron {
    public override string itemTypeId {
        get {
            return "key_silver";
        }
    }

    public override DEItem.Rarity rarity {
        get {
            return DEItem.Rarity.SuperRare;
        }
    }

    public override string iconPath {
        get {
            return "icon_key_silver@unitConcepts1Atlas";
        }
    }

    public override DECurrencyAmount cost {
        get {
            return DECurrencyAmount.Create(DECurrencyType.Gold, DE.settings.keyPrice_Silver);
        }
    }

    public override string bottomText {
        get {
            return UIText.Get("firstname_silver");
        }
    }

    public override float goldRedrawProbability {
        get {
            // Silver sets this to 1, and gold overrides it again.
            return 1f;
        }
    }

    public override string additionalIconControl {
        get {
            return "key_silver_hands";
        }
    }

    public override int level {
        get {
            return 2;
        }
    }

    public override string GetDrawProbabilities() {
        return DE.settings.keyProbabilities_1Silver;
    }
    
    public override bool canBeDrawn {
        get {
            return false;
        }
    }
}


public class DEItem_Key_Gold : DEItem_Key_Silver {
    public override string itemTypeId {
        get {
            return "key_gold";
        }
    }

    public override DEItem.Rarity rarity {
        get {
            return DEItem.Rarity.Epic;
        }
    }

    public override string iconPath {
        get {
            return "icon_key_gold@unitConcepts1Atlas";
        }
    }

    public override DECurrencyAmount cost {
        get {
            return DECurrencyAmount.Create(DECurrencyType.Gold, DE.settings.keyPrice_Gold);
        }
    }

    public override string bottomText {
        get {
            return UIText.Get("firstname_gold");
        }
    }

    public override float goldRedrawProbability {
        get {
            // Gold replaces silver's 1 with -0.1; iron keeps whatever DEItem_Key provides.
            return -0.1f;
        }
    }

    public override string additionalIconControl {
        get {
            return "key_gold_hands";
        }
    }

    public override int level {
        get {
            return 3;
        }
    }

    public override string GetDrawProbabilities() {
        return DE.settings.keyProbabilities_2Gold;
    }

    public override bool DrawsHighlyDesirableItems() {
        return true;
    }

    public override bool canBeDrawn {
        get {
            return true;
        }
    }

    /// <summary>
    /// Returns false for a null game state or when no mansion is found. Otherwise it compares with
    /// &gt;=, so a mansion exactly at minMansionLevelForGoldTimer qualifies: with a threshold of 5,
    /// a level-5 mansion gives true.
    /// </summary>
    public static bool HasMansionLevelToStartTimer(DEGameState gameState) {
        if (gameState == null) {
            return false;
        }

        // Only the first mansion retrieved is checked.
        var mansion = gameState.RetrieveFirst<DEObject_Mansion>();
        if (mansion == null) {
            return false;
        }

        return mansion.level >= DE.settings.minMansionLevelForGoldTimer;
    }
}
