/*
 * Pursuit that walks a unit toward its target and idles when the target is already in range at
 * full health. The route comes from the immediate and shoot-over-wall helpers, falling back to the
 * closest same-team unit. The route is post-processed without a flocking point.
 */
using UnityEngine;

public class UnitState_Pursue_Medic : UnitState_Pursue {
	
	public UnitState_Pursue_Medic( DEObject_Unit owner ) : base( owner ) {
	}
	
	public override void OnStart( int previousState ) {
		Vector2 closestPointToTheArtefact = owner.targetObject.shape.ClosestPoint( owner.position2D );
		Vector2 vectorToTarget = closestPointToTheArtefact - owner.position2D;

		float attackRange = owner.GetAttackRange();

		// In range of a target at full health there is nothing to do, so the state idles without
		// pathfinding.
		if ( vectorToTarget.sqrMagnitude <= attackRange*attackRange && owner.targetObject.IsHealthFull() ) {
			SetState( DE.STATE_IDLE );
			return;
		}
		
		DoMedicPathfinding( true, false );
		
		if ( wayPoints == null ) {
			SetState( DE.STATE_IDLE );
			return;
		}
		initialTargetObjectPosition = owner.targetObject.position2D;
		
		// We've got a starting direction now, so set run pose towards it.
		if ( wayPoints != null ) {
			Vector2 velocity = wayPoints[0].GetPosition() - owner.position2D;
			owner.animPlayer.SetAnim( "move", velocity );
		}
	}
	
	/// <summary>
	/// Unlike the ranged version, this skips wall switching, and a failed fallback leaves the
	/// target as returned without changing state here.
	/// </summary>
	protected void DoMedicPathfinding( bool removeUnnecessaryWaypoints, bool addFlockingPoint ) {
		wayPoints = FindImmediatePath( owner );
		if ( wayPoints == null ) {
			wayPoints = FindShootOverWallRoute( owner );
		}
		
		if ( wayPoints == null ) {
			owner.targetObject = ( owner as DEObject_Unit_Medic ).FindTargetFunc_ClosestSameTeamUnit();
			if ( owner.targetObject != null ) {
				wayPoints = AStarSolver.FindWaypoints( owner.world.navigationGrid, owner.position2D, owner.targetObject.position2D, false, true, true, true );
			}
		}
		
		if ( wayPoints != null ) {
			PostProcessPath( wayPoints, owner, true, true, false );
		}
	}
}
