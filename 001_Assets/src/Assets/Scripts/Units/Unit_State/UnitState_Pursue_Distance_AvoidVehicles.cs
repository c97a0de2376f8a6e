/*
 * Pursuit without shooting over walls that, after each normal update, retargets to any living
 * hostile vehicle within 3 units, unless that vehicle's state id is 11 or it is already the
 * target.
 */
using UnityEngine;

public class UnitState_Pursue_Distance_AvoidVehicles : UnitState_Pursue_Distance_NoShootOverWalls {

	public UnitState_Pursue_Distance_AvoidVehicles( DEObject_Unit owner ) : base( owner ) {
	}
	
	public override void Update() {
		base.Update();
		
		// Check for vehicles.
		for ( int unitIndex = 0; unitIndex < owner.world.UnitCount(); unitIndex++ ) {
			DEObject_Unit unit = owner.world.GetUnitByIndex( unitIndex );
			if ( unit != null && unit is DEObject_Vehicle && unit.hitPoints > 0 && unit.friendly != owner.friendly ) {
				if ( ( unit.position2D - owner.position2D ).sqrMagnitude < 9 ) {
					// The loop keeps going after a switch, so with several qualifying vehicles the
					// last one in unit order becomes the target.
					if ( unit.stateMachine.currentStateId != 11 && owner.targetObject != unit ) {
						// Prefer attacking this over the previous target.
						owner.targetObject = unit;
						SetState( DE.STATE_MELEE_PURSUE );
					}
				}
			}
		}
	}
}
