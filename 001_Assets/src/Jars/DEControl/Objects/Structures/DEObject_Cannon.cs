/*
 * Defines the cannon defence: a 3×3 structure firing cannon shots from a turret. It caps equipment
 * at three fortifications and one accelerator, and computes its shot interval once, shortened by
 * an equipped cannon accelerator.
 */
using UnityEngine;

public class DEObject_Cannon : DEObject_ShootingDefensiveStructure
{
    /// <summary>
    /// Cached shot interval. The value -1 means it hasn't been computed yet.
    /// </summary>
    int attackIntervalFrames = -1;

    public DEObject_Cannon()
    {
        this.shape = new FShape_Rect(new Vector2(3, 3));
        turretSprites = new DEDefensiveStructureTurretSprites(this);
    }

    public override Vector2 gridArea
    {
        get { return new Vector2(3, 3); }
    }

    public override string objectTypeId
    {
        get { return "cannon"; }
    }

    public override string spreadsheetName
    {
        get { return "Structure_Cannon"; }
    }

    protected override DEObject_Projectile CreateProjectile()
    {
        return new DEObject_Projectile_CannonShot();
    }

    public override bool IsEquipable(DEItem item)
    {
        // At most three fortify items. A fourth is refused before the base check runs.
        if (item is DEItem_Fortify && equippedItems != null && equippedItems.CountItemsOfType<DEItem_Fortify>() >= 3)
            return false;

        if (item is DEItem_CannonAccelerator)
        {
            // The first accelerator is accepted without the base check. Once one is equipped,
            // later ones fall through to the base rules.
            if (equippedItems == null || equippedItems.CountItemsOfType<DEItem_CannonAccelerator>() <= 0)
                return true;
        }

        return base.IsEquipable(item);
    }

    protected override int CyclesPerShot()
    {
        // The interval is computed on the first call only, so later changes to equipment don't
        // affect it.
        if (attackIntervalFrames < 0)
        {
            attackIntervalFrames = base.CyclesPerShot();
            var item = (equippedItems != null) ? equippedItems.GetFirstItemOfType<DEItem_CannonAccelerator>() : null;
            if (item != null)
            {
                // Speedup s divides the interval by 1 + s. Base 60 with s = 0.5 gives 60 / 1.5 =
                // 40 cycles.
                float dividend = 1f / (1f + item.speedupPercentage);
                // The cast truncates, so a fractional interval is rounded down.
                attackIntervalFrames = (int)(attackIntervalFrames * dividend);
            }
        }
        return attackIntervalFrames;
    }
}
