/*
 * Mass squatting items carry an additionalHousingSpace amount, and the base class derives level,
 * text, power and a capped sell price from that single number. Equipping and unequipping reset the
 * world's cached housing-space-left value. Unequipping from a unit storage first calls
 * ConstrainToCurrentHousingSpace on it. The level-1 class sets the space to 1 and raises rarity
 * from the base's Common to SuperRare.
 */
using Priralin;

public abstract class DEItem_MassSquatting : DEItem {
    public abstract int additionalHousingSpace {
        get;
    }

    public override DEItem.Rarity rarity {
        get {
            return DEItem.Rarity.Common;
        }
    }

    public override string iconPath {
        get {
            return "icon_masssquatting@unitConcepts1Atlas";
        }
    }

    public override bool isFullIcon {
        get {
            return true;
        }
    }

    public override string bottomText {
        get {
            return UIText.Get("level_n_abbreviated", additionalHousingSpace.ToString());
        }
    }

    public override string titleText {
        get {
            return UIText.Get("item_masssquatting_title", additionalHousingSpace.ToString());
        }
    }

    public override string descriptionText {
        get {
            return UIText.Get("item_masssquatting_descr", additionalHousingSpace.ToString());
        }
    }

    public override int level {
        get {
            return additionalHousingSpace;
        }
    }

    public override DECurrencyAmount sellPrice {
        get {
            // 12500 per unit of space, clamped to 0..150000: space 1 sells for 12500, and space 12
            // and above sells for 150000.
            return DECurrencyAmount.Create(DECurrencyType.BadBlue, DEMath.Clamp(additionalHousingSpace * 12500, 0, 150000));
        }
    }

    /// <summary>
    /// A null structure does nothing; otherwise only the world cache is reset.
    /// </summary>
    public override void OnEquip(DEObject_Structure structure) {
        if (structure != null) {
            structure.world.ResetWorldHousingSpaceLeftCache();
        }
    }

    public override void OnUnequip(DEObject_Structure structure) {
        if (structure != null) {
            // Only unit storage structures are constrained; other structures go straight to the
            // cache reset.
            var unitStorage = (structure as DEObject_UnitStorage);
            if (unitStorage != null) {
                unitStorage.ConstrainToCurrentHousingSpace();
            }

            structure.world.ResetWorldHousingSpaceLeftCache();
        }
    }

    public override int additionalPowerGiven {
        get {
            // 10 per unit of space, so space 1 adds 10.
            return 10 * additionalHousingSpace;
        }
    }
}


public class DEItem_MassSquatting_1 : DEItem_MassSquatting {
    public override int additionalHousingSpace {
        get {
            return 1;
        }
    }

    public override DEItem.Rarity rarity {
        get {
            return DEItem.Rarity.SuperRare;
        }
    }

    public override string itemTypeId {
        get {
            return "masssquatting_1";
        }
    }
}
