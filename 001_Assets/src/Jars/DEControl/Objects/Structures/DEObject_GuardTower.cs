/*
 * Adds anti-air missile fire to a shooting defensive structure. Once the GuardGun pack has at
 * least one level, Update keeps a single air target. While it has none, it searches every eleventh
 * call for the closest eligible enemy flyer. It launches missiles from the turret at most once per
 * 60 updates while that target stays alive and in range. EnsureSomeAirDefense runs after Restore
 * and after each upgrade so the GuardGun level keeps pace with the tower level. Accelerator items
 * shorten the shot interval, which is computed once and then cached.
 */
using UnityEngine;

public class DEObject_GuardTower : DEObject_ShootingDefensiveStructure
{
    /// <summary>
    /// -1 means not yet computed; CyclesPerShot fills it on its first call and reuses it
    /// afterwards.
    /// </summary>
    int attackIntervalFrames = -1;
    DEObject_Unit_Air airTarget;
    /// <summary>
    /// Seconds until the next missile; starting at 0 lets the first launch happen on the same
    /// update the target is acquired.
    /// </summary>
    float launchTimer = 0f;
    int findTargetLoadBalancer = 0;
    static DEGameState.FindClosestObjectCriteria<DEObject_Unit_Air> bim;

    public DEObject_GuardTower()
    {
        shape = new FShape_Rect(new Vector2(3, 3));
        turretSprites = new DEDefensiveStructureTurretSprites(this);
        _upgradableItems = new DEStructureUpgradableItems(this);
    }

    public override Vector2 gridArea
    {
        get { return new Vector2(3, 3); }
    }

    public override string objectTypeId
    {
        get { return "guardtower"; }
    }

    public override string spreadsheetName
    {
        get { return "Structure_GuardTower"; }
    }

    public override bool isCloakable
    {
        get { return false; }
    }

    public override bool Restore(DEObjectData data)
    {
        var ret = base.Restore(data);
        EnsureSomeAirDefense();
        return ret;
    }

    protected override void FinishUpgrade()
    {
        base.FinishUpgrade();
        EnsureSomeAirDefense();
    }

    void EnsureSomeAirDefense()
    {
        if (upgradableItems == null)
            return;

        int largestLvl = upgradableItems.GetCurrentLevel((int)DEStructureUpgradableItems.PackIndex.GuardGun);
        // Integer division: a level 7 tower needs GuardGun level 2, while a level 2 tower still
        // needs 1 because of the first clause. Only one GuardGun step is finished per call, so a
        // larger gap closes one level per Restore or upgrade.
        if (largestLvl >= 1 && largestLvl >= level / 3)
            return;

        if (upgradableItems.CanUpgradeToNextLevel((int)DEStructureUpgradableItems.PackIndex.GuardGun))
            upgradableItems.FinishUpgrade((int)DEStructureUpgradableItems.PackIndex.GuardGun);
    }

	public override void Update()
	{
        base.Update();

        if (upgrading)
            return;

        if (upgradableItems.GetCurrentLevel((int)DEStructureUpgradableItems.PackIndex.GuardGun) <= 0)
            return;

        if (hitPoints <= 0f)
            return;
        
        // A dead target is dropped and the timer cleared, so the next target is fired on at once.
        if (airTarget != null && airTarget.hitPoints <= 0f) {
            launchTimer = 0f;
            airTarget = null;
        }

        if (airTarget == null)
        {
            // Post-increment compares the old value, so while there is no target the search runs
            // on every eleventh call.
            if (findTargetLoadBalancer++ >= 10)
            {
                findTargetLoadBalancer = 0;
                var newTarget = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_Unit_Air>(position2D, unit => {
                    // Excluded: anti-air missiles themselves, units with fewer than two updates,
                    // friendly or dead units, and units not marked targetable by anti-air weapons.
                    if (unit != null && unit is DEObject_Unit_Air_Airplane_AAMissile)
                        return false; // not desirable
                    if (unit != null && unit.updateCount < 2)
                        return false; // has not settled yet - not desirable
                    return unit != null && (!unit.friendly && unit.hitPoints > 0 && unit.isTargetableByAntiAirWeapons);    
                });
                if (newTarget != null)
                    airTarget = newTarget;
            }
        }

        if (airTarget != null) {
            var current = this.airTarget;
            // Squared distances avoid a square root; leaving range drops the target and skips
            // firing for this update.
            bool inAttackRange = (current.position2D - position2D).sqrMagnitude <= attackRange * attackRange;
            if (!inAttackRange) {
                this.airTarget = null;
                return;
            }

            // Counts down one sixtieth per update; with the reset to 1 below, a missile goes out
            // at most every 60 updates.
            launchTimer -= 1f / 60f;
            if (launchTimer <= 0f && world != null && !world.battleEndedConditionReached)
            {
                // The timer stays at or below zero while disconnected, so firing resumes on the
                // first connected update.
                if (IsConnectedToNetwork())
                {
                    LaunchMissile(this.airTarget);
                    launchTimer = 1f;
                }
            }
        }
    }

    /// <summary>
    /// Starts at the tower position flattened to z = 0, then moves 0.4 units along the turret
    /// direction (turret angle negated and shifted by 45 degrees) and 2.15 units up.
    /// </summary>
    Vector3 CalcMissileOrigin()
    {
        float angleRad = (-turretSprites.GetCurrentAngle() - 45) * Mathf.Deg2Rad;
        var ret = position3D;
        ret.z = 0;
        ret += new Vector3(DEMath.Cos(angleRad) * 0.4f, DEMath.Sin(angleRad) * 0.4f, 2.15f);
        return ret;
    }

    void LaunchMissile(DEObject_Unit_Air target)
    {
        float angleDegs = - turretSprites.GetCurrentAngle() + 45;
        // Passes property 0 of the GuardGun pack as an int, plus the computed origin; the firing
        // angle is derived from the turret angle.
        DEObject_Unit_Air_Airplane_AAMissile.Launch(this, target, angleDegs, upgradableItems.GetPropertyIntValue((int)DEStructureUpgradableItems.PackIndex.GuardGun, 0), CalcMissileOrigin(), true, world);
    }

    public override bool IsEquipable(DEItem item)
    {
        // At most three Fortify items; one accelerator is always accepted, and further ones fall
        // through to the base rule.
        if (item is DEItem_Fortify && equippedItems != null && equippedItems.CountItemsOfType<DEItem_Fortify>() >= 3)
            return false;

        if (item is DEItem_GuardTowerAccelerator)
        {
            if (equippedItems == null || equippedItems.CountItemsOfType<DEItem_GuardTowerAccelerator>() <= 0)
                return true;
        }

        return base.IsEquipable(item);
    }

    protected override int CyclesPerShot()
    {
        if (attackIntervalFrames < 0)
        {
            attackIntervalFrames = base.CyclesPerShot();
            var item = (equippedItems != null) ? equippedItems.GetFirstItemOfType<DEItem_GuardTowerAccelerator>() : null;
            if (item != null)
            {
                // Example: 60 base cycles with speedupPercentage 0.5 gives 60 × 1/1.5 = 40; the
                // cast truncates toward zero.
                float dividend = 1f / (1f + item.speedupPercentage);
                attackIntervalFrames = (int)(attackIntervalFrames * dividend);
            }
        }
        return attackIntervalFrames;
    }
}
