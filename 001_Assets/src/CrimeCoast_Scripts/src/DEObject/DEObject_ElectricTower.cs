/*
 * A one-cell defensive tower that, during battle, periodically shocks hostile ground-targetable
 * units within its spreadsheet attack range. Update throttles attacks, then Update_Attack scans
 * the world's units in index order and passes each target to DoAttack, which deals damage, spawns
 * the effect and plays a sound. An equipped overload item lets each attack reach a second unit at
 * its reduced multiplier. The hasDoneAttack flag, set by DoAttack, is what ShouldBeVisible reports
 * alongside upgrading.
 */
using System;
using UnityEngine;

public class DEObject_ElectricTower : DEObject_Structure
{
    /****** Construct/Destruct *****************/
    public DEObject_ElectricTower() { 
        shape = new FShape_Rect(Vector2.one);
        updateCount = 0; 
    }
    /// <summary>
    /// Counts this tower's own Update calls during battle, so attacks are only considered on every
    /// tenth call.
    /// </summary>
    private int updateCount;
    
    /****** Object Descriptors *****************/
    public override string objectTypeId { get { return "trap_electrictower"; } }
    public override string spreadsheetName { get { return "Structure_ElectricTower"; } }
    
    /****** Grid Footprint *****************/
    public override Vector2 gridArea { get {return Vector2.one;} }

    /****** Attack *****************/
    public override bool isDefensive { get { return true; } }
    private bool hasDoneAttack = false;
    /// <summary>
    /// Starts far in the past so the 30-update cooldown in Update_Attack never blocks the first
    /// attack.
    /// </summary>
    private int lastAttackUpdateNumber = -1000;

    public override bool IsEquipable(DEItem item)
    {
        // An overload item is accepted when none is equipped yet; with one already equipped it
        // falls through to the fortify check and then to the base rule.
        if (item is DEItem_Overload) {
            if (this.equippedItems == null || this.equippedItems.CountItemsOfType<DEItem_Overload>() <= 0)
                return true;
        }
        // At most one fortify item: a second is refused outright without consulting the base rule.
        if (item is DEItem_Fortify) {
            if (this.equippedItems == null || this.equippedItems.CountItemsOfType<DEItem_Fortify>() <= 0)
                return true;
            else
                return false;
        }
        return base.IsEquipable(item);
    }
    
    /// <summary>
    /// -1 marks "not yet computed"; the getter below fills it once, and later equipment changes are
    /// not re-read.
    /// </summary>
    private float _overloadDamage = -1.0f;
    public float overloadDamage {
        get {
            // Resolves to 0 when there is no equipment or no overload item, so loopTimes in
            // Update_Attack stays 1.
            if (_overloadDamage == -1.0f) {
                _overloadDamage = 0.0f;
                // Get items to ascertain if this guy is overloaded or not
                if (this.equippedItems != null) {
                    DEItem_Overload item = this.equippedItems.GetFirstItemOfType<DEItem_Overload>();
                    if (item != null)
                        _overloadDamage = item.extraDamagePercent;
                }
            }
            return _overloadDamage;
        }
    }

    /****** Update Functions *****************/
    public override void Update() {
        base.Update();
        if (world.battleMode) {
            // Attacks are skipped while destroyed or upgrading; the counter still advances on
            // those calls.
            if (((++updateCount) % 10) == 0 && hitPoints > 0 && upgrading == false) {
                Update_Attack();
            }
        }
    }
    private void Update_Attack() {
        // Requires at least 30 world updates since the last attack, e.g. last at 100 means the
        // next can fire no earlier than update 130.
        if ((world.updateCount - lastAttackUpdateNumber) < 30 || world.battleEndedConditionReached)
            return;

        int attackCount = 0;
        // Squared once so units can be compared with sqrMagnitude without a square root; range 4
        // gives 16.
        float rangeSq = this.spreadsheet.attackRange;
        rangeSq *= rangeSq;
        // One target without overload, two with it; the loop stops early once that many in-range
        // units have been hit.
        for (int loopTimes = (this.overloadDamage <= 0 ? 1 : 2), i = 0; i < world.UnitCount() && attackCount < loopTimes; ++i) {
            DEObject_Unit unit = world.GetUnitByIndex(i);
            if (unit != null && !unit.friendly && unit.hitPoints > 0 && unit.isTargetableByGroundUnits) {
                float distSq = (unit.position2D - this.position2D).sqrMagnitude;
                if ( distSq < rangeSq ) {
                    // The first unit hit takes full damage; the second takes overloadDamage as its
                    // multiplier, e.g. 0.5 halves it.
                    DoAttack(unit, attackCount == 0 ? 1.0f : this.overloadDamage);
                    ++attackCount;
                }
            }
        }
        // Recorded even when no unit was in range, so an empty scan also starts the cooldown.
        lastAttackUpdateNumber = world.updateCount;
    }
    private void DoAttack(DEObject_Unit target, float damageMultiplier) {

        Vector2 dir = target.position2D - this.position2D;
        float points = this.spreadsheet.damagePerAttack * damageMultiplier;
        target.TakeHit(points, points, dir, this, false/*createTakeHitEffect*/, false/*isAreaDamage*/, false);
        hasDoneAttack = true;

        // Create attack effect above tower. Uses a custom behavior
        UIHandler_ElectricAttack.Create(this, target, damageMultiplier < 1.0f);

        // Play sound
        AudioManager.Play("electric_tower_attack", this);
    }

    public bool ShouldBeVisible() {
        return hasDoneAttack || upgrading;
    }
}
