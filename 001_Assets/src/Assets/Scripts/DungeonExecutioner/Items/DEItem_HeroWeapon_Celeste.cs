/*
 * Hero weapon subtype that requires each concrete weapon to supply a Color.
 */
using UnityEngine;

public abstract class DEItem_HeroWeapon_Celeste : DEItem_HeroWeapon {
    public abstract Color weaponColor {
        get;
    }
}
