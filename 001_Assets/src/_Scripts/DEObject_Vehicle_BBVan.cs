/*
 * Defines a vehicle unit that registers its behaviour states on construction and starts in the
 * idle state. Its target choice falls through a fixed priority list of searches, and each search
 * runs only when every earlier one found nothing. Most searches pick the object closest to
 * position2D that still has hit points and is targetable by ground units.
 */
using UnityEngine;
using Priralin;

/*
	Vehicle transporting units that can deploy them.
*/

public class DEObject_Vehicle_BBVan : DEObject_Vehicle
{
	// ---------------------------------------------------------------------
	#region Life cycle

	public DEObject_Vehicle_BBVan()
	{
		// States
		stateMachine.RegisterState(new UnitState_Vehicle_Idle(this), DEObject.stateRegister_idle);
		// States are registered under keys from both DEObject and DEObject_Unit, and each state is
		// reached through the key it is registered under here.
		stateMachine.RegisterState(new UnitState_Vehicle_IdleMove(this), DEObject_Unit.stateRegister_idleMove);
		stateMachine.RegisterState(new UnitState_Vehicle_Dead(this), DEObject.stateRegister_die);
		stateMachine.RegisterState(new UnitState_Vehicle_Deploy(this), DEObject_Unit.stateRegister_deploy);
		stateMachine.RegisterState(new UnitState_Vehicle_Pursue(this), DEObject.stateRegister_pursueDistance);
		stateMachine.RegisterState(new UnitState_Vehicle_RetreatWait(this), DEObject_Unit.stateRegister_retreat);
		stateMachine.RegisterState(new UnitState_Vehicle_RetreatPursue(this), DEObject_Unit.stateRegister_retreatPursue);
		stateMachine.RegisterState(new UnitState_Vehicle_PursuePosition(this), DEObject_Unit.stateRegister_pursuePosition);

		// Start state
		this.SetState(UnitState_Vehicle_Idle.kStateID);
	}
	#endregion

	// ---------------------------------------------------------------------
	#region Base class overrides

	public override string objectTypeId { get { return "bbvan"; } }
	public override string spreadsheetName { get { return "Vehicle_BBVan"; } }

	/// <summary>
	/// Steps run in priority order, and the first non-null result wins even if a lower-priority
	/// target lies closer.
	/// </summary>
	public override DEObject FindTarget()
	{
		// 1. Search for a storage that can be either desintegrated o theft resource
		DEObject obj = world.FindClosestNonConnectionObjectMatchingCriteria(position2D,
			(DEObject_Structure structure) => (structure.hitPoints > 0 && structure.isTargetableByGroundUnits)
				&& ((structure is DEObject_Warehouse) || (structure is DEObject_Bank)));

		// 2. Search for a storage of resource
		if (obj == null)
		{
			obj = world.FindClosestNonConnectionObjectMatchingCriteria(position2D,
				(DEObject_Extractor o) => (o.hitPoints > 0 && o.isTargetableByGroundUnits));
		}

		// 3. Search for the Mansion (aka. "Mission over")
		if (obj == null)
		{
			// The mansion is taken without any distance or ground-targetability check, so it is
			// chosen wherever it stands.
			obj = world.RetrieveFirst<DEObject_Mansion>();
			// A destroyed mansion is dropped, so the search goes on to defensive structures
			// instead of returning a dead target.
			if (obj != null && obj.hitPoints <= 0) obj = null;
		}

		// 4. Search for a defensive structure
		if (obj == null)
		{
			obj = world.FindClosestNonConnectionObjectMatchingCriteria(position2D,
				(DEObject_RangeDefenseStructure s) => (s.hitPoints > 0 && s.isTargetableByGroundUnits));
		}

		// 5. Search for any structure
		if (obj == null)
		{
			// This is the broadest filter and catches any remaining living, ground-targetable
			// structure.
			obj = world.FindClosestNonConnectionObjectMatchingCriteria(position2D,
				(DEObject_Structure o) => (o.hitPoints > 0 && o.isTargetableByGroundUnits));
		}

		// Returns null when no step found a match.
		return obj;
	}
	#endregion
}
