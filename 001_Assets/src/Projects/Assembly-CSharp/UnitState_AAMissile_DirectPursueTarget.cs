/*
 * Steers the owner straight at its target each frame by writing yaw and pitch directly, with
 * control updates switched off when the state starts. Each update first checks that the target is
 * still alive and more than one unit away horizontally. It then aims at the target, and finally
 * drops to state 0 once the battle has ended.
 */
using UnityEngine;
using Priralin;

public class UnitState_AAMissile_DirectPursueTarget : UnitState_Airplane {
	public const int instanceId = StateId.Attack;
	public UnitState_AAMissile_DirectPursueTarget(DEObject_Unit_Air owner) : base(owner) {
	}
	
	public override void OnStart(int previousStateId) {
		base.OnStart(previousStateId);
		airplane.updateControls=false;
	}
	
	public override void Update () {
		base.Update ();
		
		if (Update_DestructionChecks()==false)
			return;

		Update_Direction();
		
		if (owner!=null && owner.world!=null && owner.world.battleEndedConditionReached) {
			SetState(0);
			return;
		}
	}
	
	bool Update_DestructionChecks() {
		// A missing target, or hitPoints below zero (zero itself still counts as alive), both send
		// the unit to state 0.
		if (airplane.targetObject==null || airplane.targetObject.hitPoints<0.0f) {
			SetState(0);
			return false;
		}
		
		Vector3 direction3D = airplane.targetObject.position3D-airplane.position3D;
		direction3D.z = 0.0f;
		
		// Only the x/y distance is tested, so being within one unit horizontally ends the pursuit
		// whatever the height difference.
		if (direction3D.sqrMagnitude<1.0f) {
			SetState(0);
			return false;
		}
		
		return true;
	}
	
	void Update_Direction() {
		airplane.roll += 8.0f;
		
		Vector3 targetPosition3D = airplane.targetObject.position3D;
		
		// Targets that are not air units are aimed at one unit above their position.
		if ((airplane.targetObject is DEObject_Unit_Air)==false) {
			targetPosition3D += new Vector3(0,0,1);
		}
		
		Vector3 direction3D, direction;
		direction3D = direction = targetPosition3D-airplane.position3D;
		direction.z = 0;
		direction.Normalize();
		
		float yaw = DEMath.VectorAngle(new Vector2(direction.x,direction.y))*Mathf.Rad2Deg;
		
		airplane.yaw = yaw;
		
		float upDistance = direction3D.z;
		direction3D.z = 0.0f;
		float distance = direction3D.magnitude;
		// Pitch is taken from the angle of (horizontal distance, height difference), negated, so
		// it tracks how steeply the target sits above or below.
		Vector2 wheelRotationDirection = new Vector2(distance,upDistance);
		
		float pitch = -DEMath.VectorAngle(wheelRotationDirection.normalized)*Mathf.Rad2Deg;
		
		airplane.pitch = pitch;
	}

}
