/*
 * Feeds the inherited position-pursuit steering with the target's current position before each
 * base update, using a wider 20-degree tolerance and allowing turns at any distance.
 */
using UnityEngine;

public class UnitState_AAMissile_PursueTarget : UnitState_Airplane_PursuePosition {
	public const int instanceId = StateId.Pursue;
	public UnitState_AAMissile_PursueTarget(DEObject_Unit_Air owner) : base(owner) {
		targetAngleTolerance = 20.0f;
		minDistanceToTurn = 0.0f;
	}
	
	public override void Update () {
		if (airplane.targetObject!=null) {
			if (airplane.targetObject is DEObject_Unit_Air) {
				// Air targets are aimed at their position plus their targetOffset.
				targetPosition = airplane.targetObject.position3D+((DEObject_Unit_Air)airplane.targetObject).targetOffset;
			} else {
				targetPosition = airplane.targetObject.position3D;
			}
		} else {
			targetPosition = airplane.position3D+airplane.ComputeDirection()*10; // Because we can't set the targetPosition to 0
		}
		base.Update ();
	}
}
