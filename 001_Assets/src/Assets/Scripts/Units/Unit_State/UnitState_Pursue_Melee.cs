/*
 * Melee pursuit: OnStart runs melee pathfinding and idles if it fails, while the run animation
 * waits for the first update.
 */
using UnityEngine;

public class UnitState_Pursue_Melee : UnitState_Pursue {
	
	private bool animSet;

	public UnitState_Pursue_Melee( DEObject_Unit owner ) : base( owner ) {
	}
	
	public override void OnStart( int previousState ) {
		DoMeleeAttackPathfinding( true, true );
		if ( wayPoints == null ) {
			SetState( DE.STATE_IDLE );
			return;
		}
		initialTargetObjectPosition = owner.targetObject.position2D;
		animSet = false;
	}

	public override void Update() {
		base.Update();
		
		// We've got a starting direction now, so set run pose towards it.
		if ( animSet == false && owner.stateMachine.currentStateId == DE.STATE_MELEE_PURSUE ) {
			Vector2 velocity = wayPoints[0].GetPosition() - owner.position2D;
			owner.animPlayer.SetAnim( "move", velocity );
			animSet = true;
		}
	}
}
