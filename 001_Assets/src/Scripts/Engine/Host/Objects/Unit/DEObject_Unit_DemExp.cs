/*
 * Gives the demolition expert two state setups. The constructor registers melee states, with Idle
 * targeting structures first, and starts in Idle. ConfigureStates_SoldierMode then marks the unit
 * as ranged, registers ranged pursue, attack and Idle states under the same ids, and moves to
 * TakeCover.
 */
using System.Collections.Generic;
using Priralin;
using UnityEngine;

/// <summary>
/// Demolition expert: runs to a structure and plants a C4 bomb on it, then takes cover back along
/// the path he came and fights on as a soldier.
/// </summary>
public class DEObject_Unit_DemExp : DEObject_Unit_RangeAttack_Shoot
{
    /// <summary>
    /// Waypoints of the route back for the take-cover state.
    /// </summary>
    public List<Waypoint> coverPath;

    public DEObject_Unit_DemExp()
    {
        // Pursue and attack are the melee ones until soldier mode registers states under the same
        // ids.
        this.stateMachine.RegisterState(new UnitState_Pursue_Melee_DemExp(this), UnitStateId.PursueMelee);
        this.stateMachine.RegisterState(new UnitState_Attack_Melee(this), UnitStateId.AttackMelee);
        this.stateMachine.RegisterState(new UnitState_IdleMove(this), UnitStateId.IdleMove);
        // As a bomber, Idle picks targets favouring structures. While sheltered, it picks the
        // closest enemy unit.
        this.stateMachine.RegisterState(new UnitState_Idle(this, FindTarget_FavorStructure), UnitStateId.Idle);
        this.stateMachine.RegisterState(new UnitState_IdleSheltered(this, FindTarget_ClosestEnemyUnit), UnitStateId.IdleSheltered);
        this.stateMachine.RegisterState(new UnitState_IdleWithDelay(this), UnitStateId.IdleWithDelay);
        this.stateMachine.RegisterState(new UnitState_Die(this), UnitStateId.Die);
        this.stateMachine.RegisterState(new UnitState_Defeated(this), UnitStateId.Defeated);
        this.stateMachine.RegisterState(new UnitState_Victorious(this), UnitStateId.Victorious);
        this.stateMachine.RegisterState(new UnitState_Retreat(this), UnitStateId.Retreat);
        this.stateMachine.RegisterState(new UnitState_RetreatPursue(this), UnitStateId.RetreatPursue);
        this.stateMachine.RegisterState(new UnitState_Jailed(this), UnitStateId.Jailed);
        this.stateMachine.RegisterState(new UnitState_JailedMove(this), UnitStateId.JailedMove);
        this.stateMachine.RegisterState(new UnitState_Knockback(this), UnitStateId.KnockedBack);

        // States must be registered before SetState can start in one.
        this.SetState(UnitStateId.Idle);
    }

    public override string objectTypeId
    {
        get
        {
            return "demexp";
        }
    }

    public override string spreadsheetName
    {
        get
        {
            return "Unit_DemExp";
        }
    }

    /// <summary>
    /// After the bomb is planted: shoot from a distance like a soldier, first taking cover along coverPath.
    /// </summary>
    public void ConfigureStates_SoldierMode()
    {
        // The flag is set before the ranged states are registered and the unit enters cover.
        _isRangedAttackUnit = true;

        // Registers the distance pursue under PursueMelee, and the formation attack under
        // AttackMelee.
        this.stateMachine.RegisterState(new UnitState_Pursue_Distance(this), UnitStateId.PursueMelee);
        this.stateMachine.RegisterState(new UnitState_DistanceAttackFormation(this, true), UnitStateId.AttackMelee);
        this.stateMachine.RegisterState(new UnitState_Attack_Distance(this), UnitStateId.AttackDistance);
        this.stateMachine.RegisterState(new UnitState_RetreatAttack(this), UnitStateId.RetreatAttack);
        // In soldier mode, Idle favours units over structures.
        this.stateMachine.RegisterState(new UnitState_Idle(this, FindTarget_FavorUnitThenStructure), UnitStateId.Idle);
        // TakeCover is registered under StateId, not UnitStateId like the other states.
        this.stateMachine.RegisterState(new UnitState_DemExp_TakeCover(this), StateId.TakeCover);

        // Soldier mode begins in cover, not in Idle.
        this.SetState(StateId.TakeCover);
    }
}
