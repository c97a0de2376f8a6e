/*
 * Base for hero weapon items: a default mansion requirement of 6, a level label, and bonus damage
 * that grows by 0.1666 per level, so level 3 yields about 0.4998.
 */
using Priralin;

public abstract class DEItem_HeroWeapon : DEItem {
    public virtual int requiredMansionLevel {
        get {
            return 6;
        }
    }

    public override bool isFullIcon {
        get {
            return true;
        }
    }

    public override string bottomText {
        get {
            return UIText.Get("level_n_abbreviated", level.ToString());
        }
    }

    public float additionalDamage {
        get {
            return 0.1666f * level;
        }
    }

    public override float redrawProbability {
        get {
            return 1f;
        }
    }
}
