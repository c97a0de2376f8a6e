/*
 * Defines a melee character unit whose constructor wires every behaviour state into its state
 * machine and then starts it in Idle. The Idle and IdleSheltered states are given their
 * target-finding delegates here. A hostile unit picks the closest living resource holder that
 * ground units can target. Otherwise it falls back to FindTarget_FavorStructure.
 */
using Priralin;
using UnityEngine;

/// <summary>
/// A fast melee unit that goes for the buildings holding resources first.
/// </summary>
public class DEObject_Unit_Thief : DEObject_Unit_Character
{
    public DEObject_Unit_Thief()
    {
        // Every state is registered before the SetState call at the end, which selects one of
        // these ids.
        this.stateMachine.RegisterState(new UnitState_Pursue_Melee(this), UnitStateId.PursueMelee);
        this.stateMachine.RegisterState(new UnitState_Attack_Melee(this), UnitStateId.AttackMelee);
        this.stateMachine.RegisterState(new UnitState_IdleMove(this), UnitStateId.IdleMove);
        // Idle gets the resource-holder search as its target finder. IdleSheltered, below, gets
        // the closest-enemy-unit search.
        this.stateMachine.RegisterState(new UnitState_Idle(this, FindTarget_ResourceHolder), UnitStateId.Idle);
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

        this.SetState(UnitStateId.Idle);
    }

    public override string objectTypeId
    {
        get
        {
            return "thief";
        }
    }

    public override string spreadsheetName
    {
        get
        {
            return "Unit_Thief";
        }
    }

    /// <summary>
    /// Only non-friendly units search for resource holders. Friendly units, and hostile ones that
    /// find none, use FindTarget_FavorStructure.
    /// </summary>
    public DEObject FindTarget_ResourceHolder()
    {
        if (!this.friendly)
        {
            DEObject target = this.world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_ResourceHolder>(this.position2D, delegate (DEObject_ResourceHolder holder)
                {
                    // Skips null entries, destroyed holders (hitPoints 0 or below) and holders
                    // that ground units can't target.
                    return holder != null && holder.hitPoints > 0 && holder.isTargetableByGroundUnits;
                }
            );

            if (target != null)
            {
                return target;
            }
        }

        return FindTarget_FavorStructure();
    }
}
