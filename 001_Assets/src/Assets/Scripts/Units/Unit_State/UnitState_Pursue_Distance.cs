/*
 * Ranged pursuit. On start it finds a route that ends within firing range, retargeting to a
 * structure if needed, records where the target was, and starts the run animation toward the first
 * waypoint. Movement then comes from the shared pursue update.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitState_Pursue_Distance : UnitState_Pursue {
	/// <summary>
	/// When false, a unit with no in-range route drops its target and idles instead of retargeting
	/// to a structure.
	/// </summary>
	public bool allowFallbackToStructure = true;

	public UnitState_Pursue_Distance( DEObject_Unit owner ) : base( owner ) {
	}
	
	public override void OnStart( int previousState ) {
		DoRangedAttackPathfinding( true, true );
		if ( wayPoints == null ) {
			SetState( DE.STATE_IDLE );
			return;
		}
		initialTargetObjectPosition = owner.targetObject.position2D;
		
		// We've got a starting direction now, so set run pose towards it.
		if ( wayPoints != null ) {
			Vector2 velocity = wayPoints[0].GetPosition() - owner.position2D;
			// "move" is not restarted when it is already playing.
			if ( owner.animPlayer.currentAnimName != "move" ) {
				owner.animPlayer.SetAnim( "move", velocity );
			}
		}
	}
	
	/// <summary>
	/// Tries an in-range path at the current spot, then a shoot-over-wall route, then a structure
	/// target, in that order; failure clears the target and idles.
	/// </summary>
	protected void DoRangedAttackPathfinding( bool removeUnnecessaryWaypoints, bool addFlockingPoint ) {
		wayPoints = FindImmediatePath( owner );
		if ( wayPoints == null ) {
			wayPoints = FindShootOverWallRoute( owner );
		}
		
		if ( wayPoints == null && allowFallbackToStructure ) {
			owner.targetObject = owner.FindTarget_FavorStructure();
			if ( owner.targetObject != null ) {
				wayPoints = AStarSolver.FindWaypoints_Attack( owner.world.navigationGrid, owner.position2D, owner.targetObject.position2D, false, false, true );
			}
		}
		
		if ( wayPoints == null ) {
			owner.targetObject = null;
			SetState( DE.STATE_IDLE );
			return;
		}
		
		// Check if path runs into new structure, and if so, add to it.
		if ( CheckSwitchToWallAttack( owner, wayPoints ) ) {
			List<Waypoint> newWaypoints;
			DEObject_Wall newWall;
			if ( FindGroupAttackWall( owner, out newWaypoints, out newWall ) ) {
				wayPoints = newWaypoints;
				owner.targetObject = newWall;
			}
		}
		
		PostProcessPath( wayPoints, owner, true, true, true );
	}
}
