/*
 * Soldier unit that registers its ranged state set and starts idle. When idle, it targets with the
 * base structure-favoring search. When sheltered, it targets the closest enemy unit.
 */
using Priralin;

/*
	Soldier units that can attack ground units in range.
*/

public class DEObject_Unit_Soldier : DEObject_Unit_RangeAttack_Shoot
{
	// ---------------------------------------------------------------------
	#region Life cycle

	public DEObject_Unit_Soldier()
	{
		// Marks this as a ranged unit, as the other shooting units do.
		_isRangedAttackUnit = true;

		// States
		stateMachine.RegisterState(new UnitState_Pursue_Distance_NoShootOverWalls(this), DEObject.stateRegister_pursueDistance);
		// Passes true to the formation state, whereas the sniper passes false.
		stateMachine.RegisterState(new UnitState_DistanceAttackFormation(this, true), DEObject.stateRegister_attackDistanceFormation);
		stateMachine.RegisterState(new UnitState_Attack_Distance(this), DEObject.stateRegister_attackDistance);
		stateMachine.RegisterState(new UnitState_IdleMove(this), DEObject_Unit.stateRegister_idleMove);
		// The idle state's target search is supplied here. Swapping this delegate changes what an
		// idle soldier attacks first.
		stateMachine.RegisterState(new UnitState_Idle(this, FindTarget_FavorStructure), DEObject.stateRegister_idle);
		stateMachine.RegisterState(new UnitState_IdleWithDelay(this), DEObject_Unit.stateRegister_idleWithDelay);
		stateMachine.RegisterState(new UnitState_Die(this), DEObject.stateRegister_die);
		// When sheltered, the soldier searches only for enemy units, using a different search from
		// the idle state.
		stateMachine.RegisterState(new UnitState_IdleSheltered(this, FindTarget_ClosestEnemyUnit), DEObject_Unit.stateRegister_idleShelteredStorage);
		stateMachine.RegisterState(new UnitState_Defeated(this), DEObject_Unit.stateRegister_defeated);
		stateMachine.RegisterState(new UnitState_Victorious(this), DEObject_Unit.stateRegister_victorious);
		stateMachine.RegisterState(new UnitState_Retreat(this), DEObject_Unit.stateRegister_retreat);
		stateMachine.RegisterState(new UnitState_RetreatAttack(this), DEObject_Unit.stateRegister_retreatAttack);
		stateMachine.RegisterState(new UnitState_RetreatPursue(this), DEObject_Unit.stateRegister_retreatPursue);
		stateMachine.RegisterState(new UnitState_Knockback(this), DEObject_Unit.stateRegister_knockback);
		stateMachine.RegisterState(new UnitState_Jailed(this), DEObject_Unit.stateRegister_jailed);
		stateMachine.RegisterState(new UnitState_JailedMove(this), DEObject_Unit.stateRegister_jailedMove);

		// Start state
		this.SetState(UnitState_Idle.kStateID);
	}

	#endregion

	// ---------------------------------------------------------------------
	#region Base class overrides

	public override string objectTypeId { get { return "soldier"; } }
	/// <summary>
	/// Names the spreadsheet that supplies this unit's stats, including damage and range.
	/// </summary>
	public override string spreadsheetName { get { return "Unit_Soldier"; } }

	#endregion
}
