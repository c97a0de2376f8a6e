/*
 * Base for character units: it adds a hero flag that subclasses override, makes units in either
 * jailed state untargetable by ground units, and reads the power-aura level from the unit's
 * spreadsheet.
 */
using Priralin;
using UnityEngine;

public abstract class DEObject_Unit_Character : DEObject_Unit
{
    protected DEObject_Unit_Character()
    {
    }

    public virtual bool isHero
    {
        get
        {
            return false;
        }
    }

    public bool isJailed
    {
        // Jailed covers both the stationary and the moving jailed state ids.
        get { return (this.stateMachine.currentStateId == UnitStateId.Jailed || this.stateMachine.currentStateId == UnitStateId.JailedMove); }
    }

    public override bool isTargetableByGroundUnits
    {
        get { return !isJailed; }
    }

    public override void TakeHit(float points, float spreadsheetPoints, Vector2 hitDirection, DEObject attacker, bool createTakeHitEffect, bool isAreaDamage = false, bool forceTakeHitEffect = false)
    {
        base.TakeHit(points, spreadsheetPoints, hitDirection, attacker, createTakeHitEffect, isAreaDamage, forceTakeHitEffect);
    }

    public int GetPowerAuraLevel()
    {
        return this.spreadsheet.GetInt("power_aura_level");
    }
}
