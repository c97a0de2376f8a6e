/*
 * Pursuit that switches to attack in range only when the owner has a clear shot; otherwise it
 * keeps walking the path.
 */
using UnityEngine;

public class UnitState_Pursue_Distance_NoShootOverWalls : UnitState_Pursue_Melee {

	public UnitState_Pursue_Distance_NoShootOverWalls( DEObject_Unit owner ) : base( owner ) {
	}

	public override bool WithinAttackRangeCallBack() {
		if ( owner.HasClearShotToTarget() ) {
			SetState( DE.STATE_ATTACK );
			return true;
		} else {
			return false;
		}
	}
}
