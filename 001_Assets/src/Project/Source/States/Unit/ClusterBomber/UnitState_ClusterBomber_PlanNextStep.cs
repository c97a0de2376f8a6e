/*
 * Plans a cluster bomber's flight as a fixed list of 3D waypoints and feeds them one at a time to
 * the PursuePosition state. OnStart runs on each return to this state. The first time, it builds
 * the route and places the plane on the first point, facing the second. Each time, it advances
 * currentWaypoint, writes the next point into PursuePosition and switches there. Bombs drop when
 * the attack point becomes the goal, and the plane is removed after flying to the last point.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitState_ClusterBomber_PlanNextStep : UnitState_Airplane
{
	List<Vector3> wayPoints;
	private int currentWaypoint = -1;
	/// <summary>
	/// Ground target read by the route builders, so it must be set before the first OnStart.
	/// </summary>
	public Vector3 targetPosition = Vector3.zero;


	public UnitState_ClusterBomber_PlanNextStep(DEObject_Unit_Air owner) : base(owner) {}


	public override void OnStart(int previousStateId)
	{
		base.OnStart (previousStateId);
	
		// Demo mode flies the shorter reversed route.
		if (wayPoints == null) {
			if(!(owner as DEObject_Unit_Air_Airplane_Propeller).demoMode)
				CreateWaypoints ();
			else
				CreateWaypoints_Reversed();
			currentWaypoint = 0;

			Vector3 direction = wayPoints [1] - wayPoints [0];
			airplane.yaw = DEMath.VectorAngleDegrees (direction);
			airplane.SetPosition(wayPoints [0]);
	
		}

		// Reaching here at the last index means the final point has been flown to, so the plane
		// fades its engine sound and leaves the world.
		if (currentWaypoint == wayPoints.Count - 1) {

			RenderObject_Airplane renderObject = owner.renderObject as RenderObject_Airplane;
			if(renderObject != null)
			{
				renderObject.FadeOutEngineSound();
			}

			airplane.RemoveFromWorld ();
			return;
		}
	
		currentWaypoint++;
		SetTargetPosition (wayPoints [currentWaypoint]);
		SetState ((int)E_AirplaneState.PursuePosition);
		// Index 2 is the attack position in both routes.
		if (currentWaypoint == 2 && airplane is DEObject_Unit_Air_Airplane_Propeller_ClusterBomber) {
			(airplane as DEObject_Unit_Air_Airplane_Propeller_ClusterBomber).DeployBombs();
		}
	}

	private void CreateWaypoints()
	{
		wayPoints = new List<Vector3>();

		Vector3 origin = new Vector3(24.5f,24.5f, 0f);
		// Gives a unit vector from the target toward map center (24.5,24.5). A target at the
		// center falls back to +x.
		Vector3 centerToTarget = origin-targetPosition;
		centerToTarget.z = 0;
		if(centerToTarget.sqrMagnitude < 0.01f)
			centerToTarget = new Vector3(1f, 0f, 0f);
		Vector3 centerToTargetNormalized = centerToTarget.normalized;

		float entryDistanceToTarget = 15f;
		// Normal route: entry 15 units outside the target, attack over the target, exit 25 units
		// toward the center, then back via entry and off-screen. For target (34.5,24.5) the
		// direction is (-1,0), entry is (49.5,24.5) and exit is (9.5,24.5).
		Vector3 entryPos = targetPosition - centerToTargetNormalized * entryDistanceToTarget;

		Vector3 attackPos = targetPosition;

		float exitDistanceToTarget = 25f; 
		Vector3 exitPos = targetPosition + centerToTargetNormalized * exitDistanceToTarget;
		DEMath.Quaternion dir = DEMath.Quaternion.CreateFromAxisAngle(new Vector3(0,0,1), 35.0f * Mathf.Deg2Rad);

		float offScreenDist = 35.0f;
		// The off-screen point lies 35 units from entry along the outward direction turned 35
		// degrees about the vertical axis. That is about 28.7 units outward and 20.1 sideways.
		Vector3 offScreenPos = entryPos + dir * -centerToTargetNormalized * offScreenDist;
		// Approach legs fly at height 7 and the bombing run at 3.
		offScreenPos.z = 7;
		entryPos.z = 7;
		attackPos.z = 3;
		exitPos.z = 3;

		wayPoints.Add(offScreenPos);
		wayPoints.Add(entryPos);
		wayPoints.Add(attackPos);
		wayPoints.Add(exitPos);
		wayPoints.Add(entryPos);
		wayPoints.Add(offScreenPos);
	}

	private void CreateWaypoints_Reversed()
	{
		wayPoints = new List<Vector3>();
		
		Vector3 origin = new Vector3(24.5f,24.5f, 0f);
		Vector3 centerToTarget = origin-targetPosition;
		centerToTarget.z = 0;
		if(centerToTarget.sqrMagnitude < 0.01f)
			centerToTarget = new Vector3(1f, 0f, 0f);
		Vector3 centerToTargetNormalized = centerToTarget.normalized;
		
		float entryDistanceToTarget = 15f;
		// The reversed route puts entry on the center side and exit 25 units outside, with the
		// off-screen start 25 units past entry turned 55 degrees. Its four points end at the exit,
		// where the plane is removed.
		Vector3 entryPos = targetPosition + centerToTargetNormalized * entryDistanceToTarget;
		
		Vector3 attackPos = targetPosition;
		
		float exitDistanceToTarget = 25f; 
		Vector3 exitPos = targetPosition - centerToTargetNormalized * exitDistanceToTarget;
		DEMath.Quaternion dir = DEMath.Quaternion.CreateFromAxisAngle(new Vector3(0,0,1), 55.0f * Mathf.Deg2Rad);
		
		float offScreenDist = 25.0f;
		Vector3 offScreenPos = entryPos + dir * centerToTargetNormalized * offScreenDist;
		offScreenPos.z = 7;
		entryPos.z = 7;
		attackPos.z = 3;
		exitPos.z = 3;
		
		wayPoints.Add(offScreenPos);
		wayPoints.Add(entryPos);
		wayPoints.Add(attackPos);
		wayPoints.Add(exitPos);
	}
	
	private Vector3 SetZ(Vector3 v, float z)
	{
		return new Vector3(v.x, v.y, z);
	}


	public void DebugRenderWayPoints()
	{

		// Marks a point every 1.25 units along each leg, red at the start of the leg, with a black
		// ground-level tile under each.
		for(int i=0; i<wayPoints.Count-1; i++)
		{
			Vector3 wayPointA = wayPoints[i];
			Vector3 wayPointB = wayPoints[i+1];
			Vector3 normalizedDir = wayPointB - wayPointA;
			float length = normalizedDir.magnitude;
			normalizedDir.Normalize();
			for(float f= 0; f<length; f += 1.25f)
			{
				Vector3 posOnLine = wayPointA + normalizedDir * (f);
				DebugRender.DrawTile(posOnLine, (f == 0)?Color.red:Color.white);
				posOnLine.z = 0;
				DebugRender.DrawTile(posOnLine, Color.black);
			}
		}


	}

	private void SetTargetPosition (Vector3 pos)
	{
		// Writes into the PursuePosition state's instance. If that state is another type, nothing
		// is set.
		var state = owner.stateMachine.GetState ((int)E_AirplaneState.PursuePosition) as UnitState_Airplane_PursuePosition;
		if (state != null)
		{
			state.targetPosition = pos;
		}

	}


	public override void Update()
	{
		base.Update ();
		DEDebug.Log ("Shouldn't be here.");
	}
}
