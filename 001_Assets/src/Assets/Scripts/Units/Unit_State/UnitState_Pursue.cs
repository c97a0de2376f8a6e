/*
 * Moves a unit along a precomputed list of waypoints toward its target object each update, and
 * hands over to attack, idle or death states as conditions change. Subclasses fill wayPoints in
 * OnStart using one of the pathfinding helpers and record initialTargetObjectPosition. Update then
 * drives Update_Pursue, which consumes waypoints from the front. The helpers share one pipeline:
 * find a raw route, optionally retarget to a blocking structure or to a wall other hostile units
 * already attack, then let PostProcessPath trim, extend and jitter it. Update_Flocking grants
 * extra movement to nearby same-side pursuers so crowded units separate along their paths.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitState_Pursue : UnitState {
	/// <summary>
	/// Cell-center fraction that AddRandomOffset compares each waypoint against.
	/// </summary>
	private static readonly Vector2 half = Vector2.one * 0.5f;
	
	/// <summary>
	/// Remaining path: index 0 is the next point to walk to, and reached points are removed from
	/// the front. A null or empty list makes Update_Pursue fall back to STATE_IDLE_STAND.
	/// </summary>
	public List<Waypoint> wayPoints;
	/// <summary>
	/// Target position captured by subclasses at start; if the target later drifts from it by the
	/// attack range or more, pursuit is dropped instead of following a stale path.
	/// </summary>
	protected Vector2 initialTargetObjectPosition;

	// Flocking.
	private const float flockingMinDistanceBetweenUnits = 0.3f;
	/// <summary>
	/// 0.3 squared, 0.09, compared against squared distances so no square root is needed.
	/// </summary>
	private const float flockingMinDistanceBetweenUnitsSq = flockingMinDistanceBetweenUnits * flockingMinDistanceBetweenUnits;
	private int flockingNextUpdate;
	/// <summary>
	/// Bonus distance budget set by another unit's flocking scan. While it is positive, this unit
	/// moves one third faster and spends a third of its base step from the budget each cycle. For
	/// example, a 0.06 step becomes 0.08 and the 0.3 budget lasts 15 cycles.
	/// </summary>
	private float flockingMovementLeft;

	public float speedMultiplier = 1;
	/// <summary>
	/// Copied once when the state is constructed, so later changes to the setting don't reach an
	/// existing state.
	/// </summary>
	protected float powerAuraSpeedMultiplier = DE.settings.powerAuraSpeedMultiplier;

	public UnitState_Pursue( DEObject_Unit owner ) : base( owner ) {
	}
	
	public override void OnStart( int previousStateId ) {
		base.OnStart( previousStateId );
	}
	
	public override void OnEnd( int nextState ) {
		// Clearing the path means a later Update_Pursue without a fresh OnStart idles instead of
		// reusing old waypoints.
		wayPoints = null;
	}
	
	/// <summary>
	/// Hook called when the target is within reach. Returning true ends this cycle's pursuit;
	/// returning false lets the unit keep walking, which subclasses use to demand extra conditions
	/// before attacking.
	/// </summary>
	public virtual bool WithinAttackRangeCallBack() {
		SetState( DE.STATE_ATTACK );
		
		return true;
	}
	
	public override void Update() {
		if ( owner.targetObject == null || owner.targetObject.hitPoints <= 0 ) {
			SetState( DE.STATE_IDLE_STAND );
			
			return;
		}
		
		Update_Pursue();
	}

	protected void Update_Pursue() {
		// Death is checked first so a dead unit never moves or switches to attack.
		if ( owner.hitPoints <= 0 ) {
			SetState( DE.STATE_DIE );
			return;
		}
		
		float attackRange = owner.ComputeAttackRange();
		
		// Check target distance from initial position.
		if ( owner.targetObject != null ) {
			// Make sure target didn't move too far away from initial position.
			if ( ( owner.targetObject.position2D - initialTargetObjectPosition ).sqrMagnitude >= attackRange*attackRange ) {
				SetState( DE.STATE_IDLE_STAND );
				return;
			}
		}
		
		// Check if waypoints are ready.
		if ( wayPoints == null || wayPoints.Count <= 0 || owner == null ) {
			SetState( DE.STATE_IDLE_STAND );
			return;
		}
		
		// Check if attack is within reach.
		if ( owner.targetObject != null ) {
			// Distance is measured to the nearest point of the target's shape, not its center, so
			// large structures count as reached from their edge.
			Vector2 closestPointToTheArtefact = owner.targetObject.shape.ClosestPoint( owner.position2D );
			
			if ( ( closestPointToTheArtefact - owner.position2D ).sqrMagnitude <= attackRange*attackRange ) {
				if ( WithinAttackRangeCallBack() ) {
					return;
				}
			}
		}
		
		// Move towards next waypoint.
		float moveDistance = CalcMovementSpeed();
		// Spend the flocking budget. With a base step of 0.06, the budget loses 0.02 and the unit
		// moves 0.08 this cycle.
		if ( flockingMovementLeft > 0 ) {
			flockingMovementLeft = DEMath.Clamp( flockingMovementLeft - moveDistance/3, 0, flockingMovementLeft );
			moveDistance += moveDistance/3;
		}
		Vector2 velocity = wayPoints[0].GetPosition() - owner.position2D;
		// If the next waypoint is farther than one step, move a full step toward it; otherwise
		// treat it as reached.
		if ( velocity.sqrMagnitude > moveDistance*moveDistance ) {
			velocity = DEMath.MakeLength( velocity, moveDistance );
			owner.SetPosition( owner.position2D + velocity );
		} else {
			// The reached waypoint is dropped and the whole step goes toward the following one, so
			// the unit doesn't land exactly on the dropped point.
			wayPoints.RemoveAt( 0 );
			if ( wayPoints.Count == 0 ) {
				SetState( DE.STATE_IDLE_STAND );
				return;
			}
			
			// Move over to next waypoint.
			velocity = wayPoints[0].GetPosition() - owner.position2D;
			velocity = DEMath.MakeLength( velocity, moveDistance );
			owner.SetPosition( owner.position2D + velocity );
		}
		
		owner.animPlayer.UpdateFacing( velocity );
		
		Update_Flocking();
	}

	protected virtual float CalcMovementSpeed() {
		// Base movement times speedMultiplier, times the aura multiplier while inside a power
		// aura; for example, 0.06 × 1 × 1.5 gives 0.09 per cycle with a 1.5 aura setting.
		return owner.spreadsheet.movementPerCycle * speedMultiplier * ( owner != null && owner.isInPowerAura ? powerAuraSpeedMultiplier : 1 );
	}

	protected void Update_Flocking() {
		// A unit still spending its own bonus doesn't push others.
		if ( flockingMovementLeft > 0 ) {
			return;
		}
		
		if ( owner.world.updateCount < flockingNextUpdate ) {
			return;
		}
		// Schedules the next scan 0x1E cycles ahead plus a random remainder modulo 0x3C, so units
		// don't all scan on the same cycle.
		flockingNextUpdate = owner.world.updateCount + 0x1E + (int)owner.world.random.nextUint % 0x3C;
		
		flockingMovementLeft = 0;
		
		DEGameState worldState = owner.world;
		for ( int unitIndex = 0; unitIndex < worldState.UnitCount(); unitIndex++ ) {
			DEObject_Unit unit = worldState.GetUnitByIndex( unitIndex );
			if ( unit != null && unit != owner && unit.friendly == owner.friendly &&  unit.stateMachine.currentStateId == DE.STATE_MELEE_PURSUE ) {
				// Adjacent unit?
				Vector2 vectorToUnit = unit.position2D - owner.position2D;
				if ( vectorToUnit.sqrMagnitude < flockingMinDistanceBetweenUnitsSq ) {
					// Other unit is moving?
					UnitState_Pursue otherPursueState = unit.stateMachine.GetState( DE.STATE_MELEE_PURSUE ) as UnitState_Pursue;
					// Only a neighbor with waypoints left and no bonus already running gets one,
					// so a budget is never stacked or refreshed mid-use.
					if ( otherPursueState != null && otherPursueState.wayPoints != null && otherPursueState.wayPoints.Count > 0 && otherPursueState.flockingMovementLeft <= 0 ) {
						otherPursueState.flockingMovementLeft = UnitState_Pursue.flockingMinDistanceBetweenUnits;
					}
				}
			}
		}
	}

	/// <summary>
	/// Looks for a wall that other hostile units already attack near the current target and returns
	/// a path to the nearest reachable one. It returns false, with both outputs null, when there is
	/// no such wall, when the current target is already one of them, or when A* reaches none.
	/// </summary>
	protected static bool FindGroupAttackWall( DEObject_Unit unit, out List<Waypoint> newWaypoints, out DEObject_Wall newWall ) {
		// 3.1 is the radius around the current target within which attacked walls count.
		List<DEObject_Wall> otherUnitsWalls = FindWallsUnderAttack( unit, unit.targetObject, 3.1f );
		if ( otherUnitsWalls == null ) {
			newWaypoints = null;
			newWall = null;
			return false;
		}
		
		// Check if current wall is already the best alternative.
		for ( int n = 0; n < otherUnitsWalls.Count; n++ ) {
			if ( otherUnitsWalls[n] == unit.targetObject ) {
				newWaypoints = null;
				newWall = null;
				return false;
			}
		}
		
		// Check if best alternatives.
		otherUnitsWalls.Sort( delegate( DEObject_Wall a, DEObject_Wall b ) { 
			// Walls are ordered by squared distance from this unit, nearest first, so the first
			// reachable wall found below is also the closest.
			float walldistanceA = ( a.position2D - unit.position2D ).sqrMagnitude;
			float walldistanceB = ( b.position2D - unit.position2D ).sqrMagnitude;
			if ( walldistanceA > walldistanceB ) {
				return 1;
			} else if ( walldistanceA < walldistanceB ) {
				return -1;
			} else {
				return 0;
			}
		} );

		for ( int n = 0; n < otherUnitsWalls.Count; n++ ) {
			DEObject_Wall wall = otherUnitsWalls[n];
			List<Waypoint> newWaypoints2 = AStarSolver.FindWaypoints( unit.world.navigationGrid, unit.position2D, wall.position2D, false, false, true, true );
			if ( newWaypoints2 != null ) {
				newWall = wall;
				newWaypoints = newWaypoints2;
				return true;
			}
		}
		
		newWall = null;
		newWaypoints = null;
		return false;
	}
	
	/// <summary>
	/// Collects the distinct living walls that are targeted by non-friendly units other than owner
	/// and lie within minimumDistance of obj. Returns null, not an empty list, when nothing
	/// qualifies.
	/// </summary>
	protected static List<DEObject_Wall> FindWallsUnderAttack( DEObject_Unit owner, DEObject obj, float minimumDistance ) {
		List<DEObject_Wall> walls = null;
		for ( int n = 0; n < obj.world.UnitCount(); n++ ) {
			DEObject_Unit unit = obj.world.GetUnitByIndex( n );
			if ( unit != null && unit != owner && unit.friendly == false ) {
				DEObject_Wall unitWall = unit.targetObject as DEObject_Wall;
				if ( unitWall != null && unitWall.hitPoints > 0 ) {
					if ( ( obj.position2D - unitWall.position2D ).sqrMagnitude <= minimumDistance*minimumDistance ) {
						if ( walls == null ) {
							walls = new List<DEObject_Wall>();
						}
						if ( walls.Contains( unitWall ) == false ) {
							walls.Add( unitWall );
						}
					}
				}
			}
		}
		
		return walls;
	}
	
	/// <summary>
	/// Walks the path from its start and retargets a non-friendly owner to the first living,
	/// non-navigable structure on a waypoint that isn't already the target. The path is cut in
	/// place right after that waypoint: with 10 waypoints and a blocker at index 3, six are removed
	/// and indices 0 to 3 stay.
	/// </summary>
	protected static bool CheckSwitchToWallAttack( DEObject_Unit owner, List<Waypoint> wayPoints ) {
		for ( int couldBeTargetWayPointIndex = 0; couldBeTargetWayPointIndex < wayPoints.Count; couldBeTargetWayPointIndex++ ) {
			Waypoint couldBeTargetWayPoint = wayPoints[couldBeTargetWayPointIndex];
			DEObject couldBeTargetObject = couldBeTargetWayPoint.ObjectAt( owner.world );
			
			if ( couldBeTargetObject != null && couldBeTargetObject != owner.targetObject && couldBeTargetObject.hitPoints > 0 && couldBeTargetObject is DEObject_Structure && ( couldBeTargetObject as DEObject_Structure ).isNavigable == false && owner.friendly == false ) {
				owner.targetObject = couldBeTargetObject;
				wayPoints.RemoveRange( couldBeTargetWayPointIndex+1, wayPoints.Count - ( couldBeTargetWayPointIndex+1 ) );
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Shared in-place clean-up for a fresh path; the wayPoints and owner parameters shadow the
	/// fields of the same name. Steps run in order: drop trailing waypoints on the target,
	/// optionally add a flocking point, optionally prune with A*, then always jitter cell-centered
	/// points.
	/// </summary>
	protected void PostProcessPath( List<Waypoint> wayPoints, DEObject_Unit owner, bool removeBuildingWaypoints, bool removeUnnecessaryWaypoints, bool addFlockingPoint ) {
		// Don't modify path if it doesn't touch the target.
		if ( wayPoints.Count <= 0 || ( wayPoints[wayPoints.Count - 1].GetPosition() - owner.targetObject.position2D ).sqrMagnitude > 1 ) {
			// Leaves the path untouched when it is empty or ends more than 1 unit from the
			// target's center.
			return;
		}
		
		if ( removeBuildingWaypoints ) {
			// Remove waypoints on top of target.
			for ( int n = wayPoints.Count - 1; n >= 0; n-- ) {
				if ( wayPoints[n].ObjectAt( owner.world ) == owner.targetObject ) {
					wayPoints.RemoveAt( n );
				} else {
					break;
				}
			}
		}
		
		if ( addFlockingPoint ) {
			AddFlockingPoint( wayPoints, owner );
		}

		if ( removeUnnecessaryWaypoints ) {
			AStarSolver.RemoveUnnecessaryWaypoints( owner.world.navigationGrid, wayPoints, owner.targetObject );
		}
		
		AddRandomOffset( wayPoints, owner.world.random );
	}
	
	/// <summary>
	/// Adds one shared random offset, -0.4 + 0.8 × random.next per axis, to every waypoint at a
	/// cell center. The route shifts as a whole, while off-center points such as flocking points
	/// stay put.
	/// </summary>
	protected static void AddRandomOffset( List<Waypoint> wayPoints, DERandom random ) {
		Vector2 randomOffset = new Vector2( -.4f + .8f * random.next, -.4f + .8f * random.next );
		
		for ( int n = 0; wayPoints != null && n < wayPoints.Count; n++ ) {
			Vector2 wayPoint = wayPoints[n].GetPosition();
			// C# % keeps the sign, so only non-negative coordinates ending in .5 match: (3.5, 7.5)
			// gives (0.5, 0.5) and is offset, while (3.2, 7.5) is not.
			Vector2 wayPointFraction = new Vector2( wayPoint.x % 1f, wayPoint.y % 1f );  // Frac().
			if ( ( half - wayPointFraction ).sqrMagnitude < .001f ) {
				wayPoints[n].SetPosition( wayPoint + randomOffset );
			}
		}
	}
	
	/// <summary>
	/// Appends an end point next to the target, asking the target's shape for a flocking point
	/// around the path's end, or around the unit's own position on an empty path.
	/// </summary>
	protected void AddFlockingPoint( List<Waypoint> wayPoints, DEObject_Unit owner ) {
		// Get last position and random offset from target object.
		Vector2 endPosition;
		if ( wayPoints.Count > 0 ) {
			endPosition = wayPoints[wayPoints.Count-1].GetPosition();
		} else {
			endPosition = owner.position2D;
		}
		
		// Get a walkable position, trying multiple times (in case there's something that cannot be walked at all on the way).
		int maxTries = 6;
		int tries = maxTries;
		bool foundPosition;
		Vector2 desiredPosition;
		do {
			// The world-wide counter advances on every try, so each call passes a fresh value.
			desiredPosition = owner.targetObject.shape.FlockingPoint( endPosition, maxTries, owner.world.flockingPointCounter++ );
			tries--;
			foundPosition = owner.world.IsWalkable( desiredPosition );
		} while ( tries > 0 && foundPosition == false );
		
		// Didn't find anything? Then flock right up to the target object - A*Star will select a different goal.
		if ( foundPosition ) {
			wayPoints.Add( new Waypoint( desiredPosition ) );
		} else {
			wayPoints.Add( new Waypoint( owner.targetObject.position2D ) );
		}
	}
	
	/// <summary>
	/// Returns a one-waypoint path at the unit's own position when the target's center is strictly
	/// within attack range, so Update_Pursue finds it in reach without moving; otherwise returns
	/// null.
	/// </summary>
	protected static List<Waypoint> FindImmediatePath( DEObject_Unit owner ) {
		if ( owner == null || owner.targetObject == null ) {
			DEDebug.LogError( "FindImmediatePath - owner == null || owner.targetObject == null" );
			return null;
		}
		
		float range = owner.GetAttackRange();
		range *= range;
		if ( ( owner.targetObject.position2D - owner.position2D ).sqrMagnitude < range ) {
			List<Waypoint> wp = new List<Waypoint>();
			wp.Add( new Waypoint( owner.position2D ) );
			return wp;
		}
		
		return null;
	}
	
	/// <summary>
	/// Follows an A* route toward the target and cuts it at the first waypoint within attack range
	/// of the target's shape. Returns null if there is no route, if the route crosses a living
	/// non-navigable structure before that point, or if no waypoint gets in range.
	/// </summary>
	protected static List<Waypoint> FindShootOverWallRoute( DEObject_Unit owner ) {
		if ( owner == null || owner.targetObject == null ) {
			DEDebug.LogError( "FindShootOverWallRoute - owner == null || owner.targetObject == null" );
			return null;
		}
		
		List<Waypoint> wp = AStarSolver.FindWaypoints( owner.world.navigationGrid, owner.position2D, owner.targetObject.position2D, true, false, true, true );
		if ( wp == null ) {
			return null;
		}

		float range = owner.GetAttackRange();
		range *= range;
		
		for ( int n = 0; n < wp.Count; n++ ) {
			Waypoint p = wp[n];
			
			DEObject_Structure structure = p.ObjectAt( owner.world ) as DEObject_Structure;
			if ( structure != null && structure.hitPoints > 0 && structure.isNavigable == false ) {
				return null;
			}
			
			Vector2 pos = p.GetPosition();
			float distance = ( pos - owner.targetObject.shape.ClosestPoint( pos ) ).sqrMagnitude;
			if ( distance <= range ) {
				// For example, with 12 waypoints and index 5 in range, six are removed and indices
				// 0 to 5 stay.
				wp.RemoveRange( n+1, wp.Count - (n+1) );
				return wp;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Fills wayPoints with a melee route, or null on failure. It tries an attack path first and
	/// rejects it as a detour when its ratio exceeds 2.1, retrying once with plain A* under the
	/// same test. If both fail, it retargets via FindTarget_FavorStructure and idles when that also
	/// yields nothing. It then applies the wall-group switch and full post-processing.
	/// </summary>
	protected void DoMeleeAttackPathfinding( bool addFlockingPoint, bool allowDiagonal ) {
		// Missing world data leaves wayPoints null without changing state; callers check for null.
		if ( owner == null || owner.world == null || owner.world.navigationGrid == null || owner.targetObject == null ) {
			wayPoints = null;
			return;
		}
		
		// First try attacking around structures without destroying them.
		wayPoints = AStarSolver.FindWaypoints_Attack( owner.world.navigationGrid, owner.position2D, owner.targetObject.position2D, false, false, allowDiagonal );
		// Direct distance 5 with an adjacent-step length of 12 gives 2.4, over 2.1, so that route
		// is rejected.
		if ( wayPoints != null && DistanceToPathLengthRatio( owner, wayPoints ) > 2.1f ) {
			wayPoints = AStarSolver.FindWaypoints( owner.world.navigationGrid, owner.position2D, owner.targetObject.position2D, true, true, false, allowDiagonal );
			// A null retry gives ratio 0 here and then falls through to the retarget step as null.
			if ( DistanceToPathLengthRatio( owner, wayPoints ) > 2.1f ) {
				wayPoints = null;
			}
		}
		
		// Second, try widening search to nearby structures.
		if ( wayPoints == null ) {
			// The target is replaced even when the search returns null.
			owner.targetObject = owner.FindTarget_FavorStructure();
			if ( owner.targetObject != null ) {
				wayPoints = AStarSolver.FindWaypoints_Attack( owner.world.navigationGrid, owner.position2D, owner.targetObject.position2D, false, false, allowDiagonal );
			}
			if ( wayPoints == null ) {
				SetState( DE.STATE_IDLE );
				return;
			}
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
	
	/// <summary>
	/// Ratio of adjacent-step path length to straight-line distance to the target. It returns 0,
	/// which never trips the 2.1 limit, for null paths, paths of 7 or fewer waypoints, and targets
	/// within 1 unit.
	/// </summary>
	protected static float DistanceToPathLengthRatio( DEObject_Unit unit, List<Waypoint> wayPoints ) {
		if ( wayPoints == null || wayPoints.Count <= 7 ) {
			return 0;
		}
		
		float pathLength = ComputePathLengthAdjacent( wayPoints );
		float directLength = ( unit.position2D - unit.targetObject.position2D ).magnitude;
		
		if ( directLength > 1 ) {
			return pathLength / directLength;
		} else {
			return 0;
		}
	}

	/// <summary>
	/// Path length assuming consecutive waypoints are neighboring cells: 1 per straight step and √2
	/// per diagonal, whatever the real gap. Needs at least one waypoint. For example, (0,0), (1,0),
	/// (2,1) gives 1 + 1.414 = 2.414.
	/// </summary>
	protected static float ComputePathLengthAdjacent( List<Waypoint> path ) {
		float distance = 0;
		Vector2 lastPosition = path[0].GetPosition();
		
		for ( int n = 1; n < path.Count; n++ ) {
			Vector2 nextPosition = path[n].GetPosition();
			if ( nextPosition.x == lastPosition.x && nextPosition.y == lastPosition.y ) {
				continue;
			}
			if ( nextPosition.x == lastPosition.x || nextPosition.y == lastPosition.y ) {
				distance += 1;
			} else {
				distance += Mathf.Sqrt( 2 );
			}
			lastPosition = nextPosition;
		}
		
		return distance;
	}
}
