/*
 * Car bomb vehicle that registers its vehicle and car-bomb states and starts idle. It overrides
 * target choice with three priorities: a range-defense structure, then a unit storage, then any
 * structure. Every candidate must be alive and targetable by ground units. If none qualifies, the
 * result is null.
 */
using UnityEngine;
using Priralin;

/*
	Vehicle transporting units that can deploy them.
*/

public class DEObject_Vehicle_CarBomb : DEObject_Vehicle
{
	// ---------------------------------------------------------------------
	#region Life cycle

	public DEObject_Vehicle_CarBomb()
	{
		// States
		stateMachine.RegisterState(new UnitState_Vehicle_Idle(this), DEObject.stateRegister_idle);
		stateMachine.RegisterState(new UnitState_Vehicle_IdleMove(this), DEObject_Unit.stateRegister_idleMove);
		stateMachine.RegisterState(new UnitState_CarBomb_Dead(this), DEObject.stateRegister_die);
		// Registers the deploy state, which unloads the units the base vehicle carries.
		stateMachine.RegisterState(new UnitState_CarBomb_Deploy(this), DEObject_Unit.stateRegister_deploy);
		stateMachine.RegisterState(new UnitState_CarBomb_Pursue(this), DEObject.stateRegister_pursueDistance);
		stateMachine.RegisterState(new UnitState_Vehicle_RetreatWait(this), DEObject_Unit.stateRegister_retreat);
		stateMachine.RegisterState(new UnitState_Vehicle_RetreatPursue(this), DEObject_Unit.stateRegister_retreatPursue);

		// Start state
		this.SetState(UnitState_Vehicle_Idle.kStateID);
	}
	#endregion

	// ---------------------------------------------------------------------
	#region Base class overrides

	public override string objectTypeId { get { return "carbomb"; } }
	public override string spreadsheetName { get { return "Vehicle_CarBomb"; } }

	/// <summary>
	/// Each later search runs only if the earlier one found nothing. Every search picks the
	/// candidate closest to this vehicle.
	/// </summary>
	public override DEObject FindTarget()
	{
		// 1. Search for a RangeDefense structure
		DEObject obj = world.FindClosestNonConnectionObjectMatchingCriteria(position2D,
			(DEObject_RangeDefenseStructure o) => (o.hitPoints > 0 && o.isTargetableByGroundUnits));

		// 2. Search for a Storage structure
		if (obj == null)
		{
			obj = world.FindClosestNonConnectionObjectMatchingCriteria(position2D,
				(DEObject_UnitStorage o) => (o.hitPoints > 0 && o.isTargetableByGroundUnits));
		}

		// 3. Search for any structure
		if (obj == null)
		{
			obj = world.FindClosestNonConnectionObjectMatchingCriteria(position2D,
				(DEObject_Structure s) => (s.hitPoints > 0 && s.isTargetableByGroundUnits));
		}

		return obj;
	}
    #endregion
}
