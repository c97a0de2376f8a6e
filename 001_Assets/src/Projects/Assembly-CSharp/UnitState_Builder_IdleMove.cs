using UnityEngine;
using Priralin;

public class UnitState_Builder_IdleMove : UnitState {
	Vector2 targetPosition;
	
	public UnitState_Builder_IdleMove(DEObject_Unit owner) : base(owner) {
	}

	public override void OnStart(int previousState) {
		if (SelectNewIdleTargetPosition(owner,out targetPosition)) {
			Vector2 direction = targetPosition-owner.position2D;
			owner.animPlayer.SetAnim("move",direction);
		} else {
			DEDebug.LogError("Unable to find target position for builder.");
		}
	}
	
	public static bool SelectNewIdleTargetPosition(DEObject_Unit owner, out Vector2 pos) {
		if (owner.targetObject != null) {

			FShape_Rect bounds = FShape_Rect.CreateBoundingRect(owner.targetObject.shape);
			// BoundingBox sometimes isn't really bounding with building, so we need to extrapolate it a bit
			bounds.size *= 0.9f;
			pos = bounds.ClockwiseEdgePosition(owner.world.random.next*0.25f+0.5f); //We only want to go down to the right side of the building and not to all the borders
			return true;
		} else {
			pos = owner.position2D;
			return false;
		}
	}

	public override void Update() {
		if (owner.hitPoints<=0.0f) {
			SetState(StateId.Dead);
			return;
		}
		
		float maxMovement = owner.spreadsheet.movementPerCycle;
		Vector2 vectorToTarget = targetPosition-owner.position2D;
		
		if (vectorToTarget.sqrMagnitude<=maxMovement*1.1f) {
			SetState(StateId.Build);
			return;
		}
		
		vectorToTarget = DEMath.MakeLength(vectorToTarget, owner.spreadsheet.movementPerCycle);
		
		owner.SetPosition(owner.position2D+vectorToTarget);
		owner.animPlayer.UpdateFacing(targetPosition - owner.position2D);
	}	
}
