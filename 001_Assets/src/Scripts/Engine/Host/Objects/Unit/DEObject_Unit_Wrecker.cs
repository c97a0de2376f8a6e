/*
 * Defines a ranged character unit: its constructor marks it as a ranged attacker, registers its
 * states and starts it idle. The slots named after melee hold distance behaviour: PursueMelee
 * holds a distance pursue state and AttackMelee a distance attack formation. Code that switches
 * this unit into those ids therefore gets ranged behaviour. Idle looks for targets with
 * FindTarget_FavorStructure.
 */
using Priralin;

/// <summary>
/// Mr. Malicious: a heavy ranged unit firing machine gun shots (projectileTypeId in his spreadsheet).
/// </summary>
public class DEObject_Unit_Wrecker : DEObject_Unit_RangeAttack_Shoot
{
    public DEObject_Unit_Wrecker()
    {
        // Set in the constructor, ahead of state registration and the initial SetState.
        _isRangedAttackUnit = true;

        // PursueMelee and AttackMelee are only slot ids. Here they hold distance states, so
        // transitions to the melee ids keep this unit at range.
        this.stateMachine.RegisterState(new UnitState_Pursue_Distance(this), UnitStateId.PursueMelee);
        this.stateMachine.RegisterState(new UnitState_DistanceAttackFormation(this, true), UnitStateId.AttackMelee);
        this.stateMachine.RegisterState(new UnitState_Attack_Distance(this), UnitStateId.AttackDistance);
        this.stateMachine.RegisterState(new UnitState_IdleMove(this), UnitStateId.IdleMove);
        this.stateMachine.RegisterState(new UnitState_Idle(this, FindTarget_FavorStructure), UnitStateId.Idle);
        this.stateMachine.RegisterState(new UnitState_IdleWithDelay(this), UnitStateId.IdleWithDelay);
        this.stateMachine.RegisterState(new UnitState_Die(this), UnitStateId.Die);
        this.stateMachine.RegisterState(new UnitState_IdleSheltered(this, FindTarget_ClosestEnemyUnit), UnitStateId.IdleSheltered);
        this.stateMachine.RegisterState(new UnitState_Defeated(this), UnitStateId.Defeated);
        this.stateMachine.RegisterState(new UnitState_Victorious(this), UnitStateId.Victorious);
        this.stateMachine.RegisterState(new UnitState_Retreat(this), UnitStateId.Retreat);
        // Unlike the thief, this unit also registers RetreatAttack and AttackDistance states.
        this.stateMachine.RegisterState(new UnitState_RetreatAttack(this), UnitStateId.RetreatAttack);
        this.stateMachine.RegisterState(new UnitState_RetreatPursue(this), UnitStateId.RetreatPursue);
        this.stateMachine.RegisterState(new UnitState_Knockback(this), UnitStateId.KnockedBack);
        this.stateMachine.RegisterState(new UnitState_Jailed(this), UnitStateId.Jailed);
        this.stateMachine.RegisterState(new UnitState_JailedMove(this), UnitStateId.JailedMove);

        this.SetState(UnitStateId.Idle);
    }

    public override string objectTypeId
    {
        get
        {
            return "wrecker";
        }
    }

    public override string spreadsheetName
    {
        get
        {
            return "Unit_Wrecker";
        }
    }
}
