/*
 * Medic is a character that heals instead of attacking: its pursue and attack slots hold
 * medic-specific states, and its idle states find targets with two finder functions. The first
 * returns the closest living same-side unit that is below full health. The second returns the
 * closest living same-side unit that is not a medic. Both skip the medic itself, vehicles and air
 * units, and both return null outside battle mode.
 */
using Priralin;

public class DEObject_Unit_Medic : DEObject_Unit_Character
{
    public DEObject_Unit_Medic()
    {
        this.stateMachine.RegisterState(new UnitState_Pursue_Medic(this), UnitStateId.PursueMelee);
        // The heal state sits under the AttackMelee id, so any transition into that attack id
        // leads to healing.
        this.stateMachine.RegisterState(new UnitState_Medic_Heal(this), UnitStateId.AttackMelee);
        this.stateMachine.RegisterState(new UnitState_IdleMove(this), UnitStateId.IdleMove);
        this.stateMachine.RegisterState(new UnitState_Die(this), UnitStateId.Die);
        // Sheltered idle only searches for wounded units, with no second finder.
        this.stateMachine.RegisterState(new UnitState_IdleSheltered(this, FindTargetFunc_ClosestWoundedUnit), UnitStateId.IdleSheltered);
        // Idle gets both finders, with the wounded-unit search given first.
        this.stateMachine.RegisterState(new UnitState_Idle(this, FindTargetFunc_ClosestWoundedUnit, FindTargetFunc_ClosestSameTeamUnit), UnitStateId.Idle);
        this.stateMachine.RegisterState(new UnitState_IdleWithDelay(this), UnitStateId.IdleWithDelay);
        this.stateMachine.RegisterState(new UnitState_Defeated(this), UnitStateId.Defeated);
        this.stateMachine.RegisterState(new UnitState_Victorious(this), UnitStateId.Victorious);
        this.stateMachine.RegisterState(new UnitState_Retreat(this), UnitStateId.Retreat);
        this.stateMachine.RegisterState(new UnitState_RetreatPursue(this), UnitStateId.RetreatPursue);
        // Unlike the hero characters, the medic registers a knockback state.
        this.stateMachine.RegisterState(new UnitState_Knockback(this), UnitStateId.KnockedBack);
        this.stateMachine.RegisterState(new UnitState_Jailed(this), UnitStateId.Jailed);
        this.stateMachine.RegisterState(new UnitState_JailedMove(this), UnitStateId.JailedMove);

        this.SetState(UnitStateId.Idle);
    }

    public override string objectTypeId
    {
        get
        {
            return "medic";
        }
    }

    public override string spreadsheetName
    {
        get
        {
            return "Unit_Medic";
        }
    }

    public DEObject FindTargetFunc_ClosestWoundedUnit()
    {
        if (this.world.battleMode)
        {
            // Only non-connection objects of type DEObject_Unit are searched; the predicate
            // filters by side, life, health and unit kind.
            DEObject closest = this.world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_Unit>(this.position2D, delegate (DEObject_Unit unit)
                {
                    return (unit != null
                         && unit != this
                         && unit.friendly == this.friendly
                         && unit.hitPoints > 0
                         && unit.IsHealthFull() == false
                         && !(unit is DEObject_Vehicle)
                         && !(unit is DEObject_Unit_Air)
                     );
                }
            );

            return closest;
        }

        return null;
    }

    public DEObject FindTargetFunc_ClosestSameTeamUnit()
    {
        if (this.world.battleMode)
        {
            DEObject closest = this.world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_Unit>(this.position2D, delegate (DEObject_Unit unit)
                {
                    // Other medics are excluded only in this search. A wounded medic can still be
                    // chosen by the wounded-unit search.
                    return (unit != null
                         && unit != this
                         && unit.friendly == this.friendly
                         && unit.hitPoints > 0
                         && !(unit is DEObject_Unit_Medic)
                         && !(unit is DEObject_Vehicle)
                         && !(unit is DEObject_Unit_Air)
                     );
                }
            );

            return closest;
        }

        return null;
    }
}
