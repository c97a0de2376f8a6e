/*
 * Scripted flight step. Each time the state starts, it advances one point along a fixed six-point
 * route, hands that point to the pursue-position state and switches to it at once. With no route
 * yet, or when the current point is the last one, the route is rebuilt and the airplane is placed
 * at its first point. On the first entry, for example, it builds, places at point 0, then pursues
 * point 1; the entry after point 5 rebuilds.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitState_Toucan_HomeIdle : UnitState_Airplane {
	private List<Vector3> wayPoints;
	/// <summary>
	/// -1 before any route exists; otherwise the index of the point being flown to.
	/// </summary>
	private int currentWaypoint = -1;
	public Vector3 targetPosition = Vector3.zero;
	
	public UnitState_Toucan_HomeIdle( DEObject_Unit_Air owner ) : base( owner ) {
	}
	
	public override void OnStart( int previousStateId ) {
		base.OnStart( previousStateId );
		
		if ( wayPoints == null || currentWaypoint == wayPoints.Count - 1 ) {
			CreateWaypoints();
			currentWaypoint = 0;
			
			// Set angle to current waypoint.
			Vector3 vectorToTarget = wayPoints[1] - wayPoints[0];
			airplane.yaw = DEMath.VectorAngleDegrees( vectorToTarget );
			
			// Go to initial waypoint and spiral upwards from there.
			airplane.SetPosition( wayPoints[0] );
			for ( int n = 0; n < airplane.world.UnitCount(); n++ ) {
				DEObject_Unit_Air_Airplane air = airplane.world.GetUnitByIndex( n ) as DEObject_Unit_Air_Airplane;
				if ( air != null && air != airplane ) {
					// Another airplane within √3 units pushes this one 5 down on y, and n--
					// rechecks that same airplane after each move.
					if ( ( air.position3D - airplane.position3D ).sqrMagnitude < 3 ) {
						airplane.SetPosition( airplane.position3D + new Vector3( 0, -5, 0 ) );
						n--;
					}
				}
			}
		}
		
		currentWaypoint++;
		SetTargetPosition( wayPoints[currentWaypoint] );
		SetState( DE.STATE_PURSUE );
	}
	
	private void CreateWaypoints() {
		// Engine noise is reset only when an existing route is replaced, not on the first build.
		if ( wayPoints != null ) {
			// Reset engine noise.
			RenderObject_Airplane_Toucan toucanRenderObject = owner.renderObject as RenderObject_Airplane_Toucan;
			if ( toucanRenderObject != null ) {
				toucanRenderObject.ResetEngineNoise();
			}
		}
		
		wayPoints = new List<Vector3>();
		wayPoints.Add( new Vector3( -4, -20, 7 ) );
		wayPoints.Add( new Vector3( -4, -4, 4 ) );
		wayPoints.Add( new Vector3( -4, 10, 4 ) );
		wayPoints.Add( new Vector3( -4, 54, 4 ) );
		wayPoints.Add( new Vector3( 10, 54, 4 ) );
		wayPoints.Add( new Vector3( 500, 54, 4 ) );
	}
	
	private void SetTargetPosition( Vector3 pos ) {
		// Does nothing when the pursue state is not a UnitState_Airplane_PursuePosition.
		UnitState_Airplane_PursuePosition pursueState = owner.stateMachine.GetState( DE.STATE_PURSUE ) as UnitState_Airplane_PursuePosition;
		if ( pursueState != null ) {
			pursueState.targetPosition = pos;
		}
	}

	public override void Update() {
		base.Update();
		DEDebug.Log( "Shouldn't be here." );
	}
}
