/*
 * Ranged attack state: it plays the attack animation toward the target and fires once each time
 * the animation shows a frame tagged "do". Each update it leaves for Dead, or for Idle when the
 * target is lost or its closest point is out of range. Otherwise it checks for a new frame, faces
 * the target again and applies the base class's wall-attack limit.
 */
using UnityEngine;
using Priralin;

public class UnitState_Attack_Distance : UnitState_Attack {
	/// <summary>
	/// The frame seen in the previous update, compared by reference so a "do" frame fires only once
	/// while it stays on screen.
	/// </summary>
	UISprite lastFrame;
	
	public UnitState_Attack_Distance(DEObject_Unit owner) : base(owner) {
	}
	
	protected virtual void DoFire() {
		DEObject_Unit_RangeAttack unit = owner as DEObject_Unit_RangeAttack;
		if (unit!=null) {
			unit.DoFire();
		} else {
			DEDebug.LogError("Unable to cast owner to DEObject_Unit_RangeAttack");
		}
	}
	
	public override void OnStart (int previousState) {
		base.OnStart (previousState);
		StartAttackAnim();
	}

	protected void StartAttackAnim() {
		// Cleared so that the first frame of a new attack can trigger a shot.
		lastFrame = null;
		Vector3 direction = owner.targetObject.position2D - owner.position2D;
		owner.animPlayer.SetAnim("attack", direction);
		owner.animPlayer.UpdateFacing(direction);
	}
	
	public override void Update() {
		if (owner.hitPoints<=0.0f) {
			SetState(StateId.Dead);
			return;
		}
		
		if (owner.targetObject==null || owner.targetObject.hitPoints<=0.0f) {
			// With attackBreakLoopWait set, the switch to Idle waits until the animation is back
			// at frame 0.
			if (!owner.spreadsheet.attackBreakLoopWait || owner.animPlayer.GetCurrentFrameNumber()==0)
				SetState(StateId.Idle);
			return;
		}

		float attackRange = owner.ComputeAttackRange()+0.1f; // 0.1f to compensate for the move climb 
		
		// Range is measured to the closest point of the target's shape, not to its centre, so
		// large targets can be hit from farther away.
		if ((owner.targetObject.shape.ClosestPoint(owner.position2D)-owner.position2D).sqrMagnitude>attackRange*attackRange) {
			SetState(StateId.Idle);
			return;
		}
		
		UISprite current = owner.animPlayer.GetCurrentFrame();
		if (lastFrame!=current && current.tags!=null) {
			// 'do' corresponds to the frame where we are supposed to deliver the damage
			if (current.tags.Contains("do") == true ) {
				DoFire();
			}
		}

		lastFrame = current;
		
		owner.animPlayer.UpdateFacing(owner.targetObject.position2D - owner.position2D);

		UpdateBreakFromWallAttack();
	}
}
