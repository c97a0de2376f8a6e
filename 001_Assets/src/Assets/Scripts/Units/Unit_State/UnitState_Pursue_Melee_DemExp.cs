/*
 * Walks a unit to a target and plants a bomb on it. OnStart builds a melee path that ends on the
 * target, stores a reversed copy as the unit's cover path, then prunes the forward path. Update
 * replaces the shared pursue update entirely, with no flocking, speed multiplier or aura. Arrival
 * is judged by center distance against a size-based threshold. On arrival the unit spawns the
 * bomb, switches to melee attack and reconfigures its states.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitState_Pursue_Melee_DemExp : UnitState_Pursue_Melee {
	public UnitState_Pursue_Melee_DemExp( DEObject_Unit owner ) : base( owner ) {
	}
	
	public override void OnStart( int previousState ) {
		DoMeleeAttackPathfinding( false, true );
		if ( wayPoints == null || wayPoints.Count == 0 ) {
			SetState( DE.STATE_IDLE );
			return;
		}
		
		// Make sure last point is adjacent to object.
		Vector2 lastPoint = wayPoints[wayPoints.Count-1].GetPosition();
		// When the path's end is adjacent to the target's nearest point, the target's center is
		// appended so the unit walks onto it.
		if ( AStarSolver.ArePositionsAdjacent( lastPoint, owner.targetObject.shape.ClosestPoint( lastPoint ) ) ) {
			wayPoints.Add( new Waypoint( owner.targetObject.position2D ) );
		}
		
		initialTargetObjectPosition = owner.targetObject.position2D;
		
		// We've got a starting direction now, so set run pose towards it.
		Vector2 velocity = wayPoints[0].GetPosition() - owner.position2D;
		owner.animPlayer.SetAnim( "move", velocity );

		// Copy cover path.
		List<Waypoint> coverPath = new List<Waypoint>();
		for ( int n = 0; wayPoints != null && n < wayPoints.Count; n++ ) {
			coverPath.Add( wayPoints[wayPoints.Count-1 - n] );
		}
		( owner as DEObject_Unit_DemExp ).coverPath = coverPath;
		
		AStarSolver.RemoveUnnecessaryWaypoints( owner.world.navigationGrid, wayPoints, owner.targetObject );
	}
	
	public override void Update() {
		// Check if too damaged.
		if ( owner.hitPoints <= 0 ) {
			SetState( DE.STATE_DIE );
			return;
		}
		
		// Check if destination destroyed.
		if ( owner.targetObject == null || owner.targetObject.hitPoints <= 0 ) {
			SetState( DE.STATE_IDLE_STAND );
			return;
		}
		
		// Check if destination moved away.
		float maxDistanceTargetActuallyMovedBeforeResetting = 0.5f;
		// For structures the threshold is half the width, less 0.25 when over 1: width 3 gives
		// 1.25, width 2 gives 1.0 and width 1 gives 0.5.
		if ( owner.targetObject is DEObject_Structure ) {
			FShape_Rect rect = ( owner.targetObject as DEObject_Structure ).shape as FShape_Rect;
			maxDistanceTargetActuallyMovedBeforeResetting = rect.size.x * 0.5f;
			if ( maxDistanceTargetActuallyMovedBeforeResetting > 1 ) {
				maxDistanceTargetActuallyMovedBeforeResetting -= 0.25f;
			}
		}
		// The same threshold limits how far the target may drift and how close the unit must get.
		if ( ( owner.targetObject.position2D - initialTargetObjectPosition ).sqrMagnitude >= maxDistanceTargetActuallyMovedBeforeResetting*maxDistanceTargetActuallyMovedBeforeResetting ) {
			SetState( DE.STATE_IDLE_STAND );
			return;
		}
		
		// Check if close enough to attack.
		if ( ( owner.targetObject.position2D - owner.position2D ).sqrMagnitude <= maxDistanceTargetActuallyMovedBeforeResetting*maxDistanceTargetActuallyMovedBeforeResetting ) {
			// Reached when the unit's distance to the target's center, not its shape edge, is
			// within the threshold.
			AudioManager.Play( "game_demexp_plantbomb", owner );
	
			DEObject_C4Bomb bomb = new DEObject_C4Bomb();
			bomb.SetPosition( owner.targetObject.position2D + new Vector2( -0.1f, 0.1f ) );		// Put in upper left corner.
			bomb.damageCaused = owner.spreadsheet.bombDamage;
			bomb.owner = owner as DEObject_Unit_DemExp;
			bomb.isFromAttackingFaction = !owner.friendly;
			owner.world.AddObject( bomb );
			
			SetState( DE.STATE_MELEE_ATTACK );
			
			DEObject_Unit_DemExp demExp = owner as DEObject_Unit_DemExp;
			if ( demExp != null ) {
				demExp.ConfigureStates_SoldierMode();
			}
		} else {
			// Move over to next waypoint.
			float moveDistance = owner.spreadsheet.movementPerCycle;
			Vector2 velocity = wayPoints[0].GetPosition() - owner.position2D;
			if ( velocity.sqrMagnitude > moveDistance*moveDistance ) {
				velocity = DEMath.MakeLength( velocity, moveDistance );
				owner.SetPosition( owner.position2D + velocity );
			} else {
				wayPoints.RemoveAt( 0 );
				if ( wayPoints.Count == 0 ) {
					// Logged because planting should have triggered before the path ran out.
					DEDebug.LogError( "Reached objective, but nothing to attack!" );
					SetState( DE.STATE_IDLE_STAND );
					return;
				}
				
				// Move over to next waypoint.
				velocity = wayPoints[0].GetPosition() - owner.position2D;
				velocity = DEMath.MakeLength( velocity, moveDistance );
				owner.SetPosition( owner.position2D + velocity );
			}
			
			owner.animPlayer.UpdateFacing( velocity );
		}
	}
}
