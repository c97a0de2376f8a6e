/*
 * Steers an airplane toward targetPosition by setting its turn input (input.x) and climb input
 * (input.y), then switches to Idle once it is within one unit horizontally. Turning compares the
 * facing and target headings in the x/y plane only. A chosen turn direction is latched and cleared
 * only inside the angle tolerance, or when a turn of more than 90 degrees is needed while closer
 * than minDistanceToTurn.
 */
using UnityEngine;

public class UnitState_Airplane_PursuePosition : UnitState_Airplane {
	public Vector3 targetPosition = Vector3.zero;
	
	/// <summary>
	/// Half-width, in degrees, of the cone inside which the plane stops turning and flies straight.
	/// </summary>
	protected float targetAngleTolerance = 5.0f;
	
	/// <summary>
	/// Horizontal distance needed before a turn of more than 90 degrees is begun; closer than this
	/// the plane flies straight on.
	/// </summary>
	public float minDistanceToTurn = 15.0f;

	public UnitState_Airplane_PursuePosition(DEObject_Unit_Air owner) : base(owner) {
		
	}

	float AngleToTarget2D() {
		Vector3 facingDirection = airplane.ComputeDirection();
		facingDirection.z = 0;
		
		Vector3 targetDirection = targetPosition-airplane.position3D;
		targetDirection.z = 0;
		targetDirection = targetDirection.normalized;
		
		float angle1 = DEMath.Atan2(facingDirection.y,facingDirection.x)*Mathf.Rad2Deg;
		float angle2 = DEMath.Atan2(targetDirection.y,targetDirection.x)*Mathf.Rad2Deg;
		
		// Signed heading difference in degrees; its sign picks the turn direction in
		// StartTurningToFaceTarget.
		float diff = DEMath.AngleDiffDegrees(angle2, angle1);
		
		return diff;
	}
	
	bool CanStartTurning() {
		Vector3 directionToTarget = targetPosition-airplane.position3D;
		
		directionToTarget.z = 0;
		return directionToTarget.sqrMagnitude>=minDistanceToTurn*minDistanceToTurn;
	}
	
	public override void OnStart (int previousStateId)
	{
		base.OnStart (previousStateId);
		// Clears any turn left over from an earlier state so the first update picks a direction
		// afresh.
		airplane.input.x = 0.0f;
	}
	
	void StartTurningToFaceTarget(float angleToTarget) {
		if (angleToTarget>0) {
			airplane.input.x = 1.0f;
		} else {
			airplane.input.x = -1.0f;
		}
	}
	
	public override void Update () {
		Vector3 targetDirection = targetPosition-airplane.position3D;
		targetDirection.z = 0;
		
		float angleToTarget = AngleToTarget2D();
		
		if (DEMath.Abs(angleToTarget)<=targetAngleTolerance) {
			airplane.input.x = 0.0f;
		} else if (DEMath.Abs(angleToTarget)>90.0f) {
			// If we want to turn more than 90 degrees, start the turn only if we have enough distance for it
			
			if (targetDirection.sqrMagnitude<minDistanceToTurn*minDistanceToTurn) {
				airplane.input.x = 0;
				return;
			}
			
			// A turn already under way keeps its direction; only a zero input starts a new one.
			if (Mathf.Abs(airplane.input.x)<0.001f) {
				StartTurningToFaceTarget(angleToTarget);
			}
		} else {
			if (DEMath.Abs(airplane.input.x)<0.001f) {
				StartTurningToFaceTarget(angleToTarget);
				// Starting a turn of 90 degrees or less returns early, skipping the climb and
				// arrival checks for this frame.
				return;
			}
		}
		
		float zDifference = targetPosition.z-airplane.position3D.z;
		// Climb input is full up or full down unless the height gap is within 0.1.
		if (DEMath.Abs(zDifference)>0.1f) {
			airplane.input.y = zDifference>0?1:-1;
		} else {
			airplane.input.y = 0;
		}
		
		if (targetDirection.sqrMagnitude<1.0f) {
			SetState(StateId.Idle);
			return;
		}
	}
}
