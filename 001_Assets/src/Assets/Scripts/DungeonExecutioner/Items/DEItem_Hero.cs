/*
 * Defines two hero items, Jessie and Sylvester, as fixed-value overrides of DEItem_Hero. Each
 * reports its own rarity, type ids, icon and mansion-level requirement, a 30-minute regeneration
 * time, and that it cannot be drawn. Displayed text comes from UIText keys, and the R1 description
 * slot is filled from requiredMansionLevel, so changing that number also changes the text.
 * Sylvester adds an availability gate on top of the base class's rule.
 */
using System;
using Priralin;

public class DEItem_Hero_Jessie : DEItem_Hero {
    public override int requiredMansionLevel {
        get {
            return 5;
        }
    }

    public override DEItem.Rarity rarity {
        get {
            return DEItem.Rarity.Notorious;
        }
    }

    public override string itemTypeId {
        get {
            return "hero_jessie";
        }
    }

    public override string iconPath {
        get {
            return "jessie_icon@unitConceptsAtlas";
        }
    }

    public override string objectTypeId {
        get {
            return "jessie";
        }
    }

    public override TimeSpan timeToRegenerate {
        get {
            return new TimeSpan(hours: 0, minutes: 30, seconds: 0);
        }
    }

    public override string bottomText {
        get {
            return UIText.Get("jessie");
        }
    }

    /// <summary>
    /// Filled from requiredMansionLevel, so Jessie's text slot reads "5".
    /// </summary>
    protected override string descriptionTextR1 {
        get {
            return requiredMansionLevel.ToString();
        }
    }

    public override bool canBeDrawn {
        get {
            return false;
        }
    }

    public override bool bottomAlignIcon {
        get {
            return true;
        }
    }
}


public class DEItem_Hero_Sylvester : DEItem_Hero {
    public override int requiredMansionLevel {
        get {
            return 4;
        }
    }

    public override DEItem.Rarity rarity {
        get {
            return DEItem.Rarity.Notorious;
        }
    }

    public override string itemTypeId {
        get {
            return "hero_sylvester";
        }
    }

    public override string iconPath {
        get {
            return "sylvester_icon@unitConceptsAtlas";
        }
    }

    public override string objectTypeId {
        get {
            return "sylvester";
        }
    }

    public override TimeSpan timeToRegenerate {
        get {
            return new TimeSpan(hours: 0, minutes: 30, seconds: 0);
        }
    }

    public override string bottomText {
        get {
            return UIText.Get("sylvester");
        }
    }

    /// <summary>
    /// Reads "4", Sylvester's required mansion level, through the same override.
    /// </summary>
    protected override string descriptionTextR1 {
        get {
            return requiredMansionLevel.ToString();
        }
    }

    public override bool canBeDrawn {
        get {
            return false;
        }
    }

    public override bool bottomAlignIcon {
        get {
            return true;
        }
    }

    /// <summary>
    /// True only when the inherited check passes and the sylvesterEnabled setting is on; with the
    /// setting off, Sylvester is unavailable even if every base condition holds.
    /// </summary>
    public override bool isAvailable {
        get {
            return base.isAvailable && DE.settings.sylvesterEnabled;
        }
    }
}
