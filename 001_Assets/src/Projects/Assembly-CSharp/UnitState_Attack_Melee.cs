using UnityEngine;
using Priralin;

public class UnitState_Attack_Melee : UnitState_Attack {
	UISprite lastFrame;
	
	public UnitState_Attack_Melee(DEObject_Unit owner) : base(owner) {
	}
	
	public override void OnStart(int previousState) {
		base.OnStart(previousState);
		// Clearing this makes the first frame count as new.
		lastFrame = null;
		owner.animPlayer.SetAnim("attack",owner.targetObject.position2D-owner.position2D);
	}
	
	public override void Update() {
		if (owner.hitPoints<=0.0f) {
			SetState(StateId.Dead);
			return;
		}
		
		if (owner.targetObject==null || owner.targetObject.hitPoints<=0.0f) {	
			//  So we don't kill the unit before he's finished his attack loop
			if (owner.animPlayer.GetCurrentFrameNumber()==0) {
				SetState(StateId.Idle);
				return;
			} else {
				UISprite sprite = owner.animPlayer.GetCurrentFrame();
				if (sprite!=null && sprite.tags!=null && sprite.tags.Contains("canswitch")) {
					SetState(StateId.Idle);
					return;
				}
			}
			// A dead target that is still referenced lets the loop run on to frame 0 or a
			// "canswitch" frame. A null target stops here because the range check needs it.
			if (owner.targetObject==null) {
				return;
			}
		}
		
		float attackRange = owner.ComputeAttackRange()+0.1f; // 0.1f to compensate for the move climb. Without it, it's possible that the map changes the position, and the unit will be out of the attack range when the animation is finished
		UnityEngine.Vector2 vectorToTarget = owner.targetObject.shape.ClosestPoint(owner.position2D)-owner.position2D;
		
		// Squared lengths avoid a square root, e.g. range 1.5 becomes 1.6, compared as 2.56.
		if (vectorToTarget.sqrMagnitude>attackRange*attackRange) {
			SetState(StateId.Idle);
			return;
		}
		
		UISprite current = owner.animPlayer.GetCurrentFrame();
		// Damage is dealt only when the frame changes, so a "do" frame that lasts several updates
		// still hits once.
		if (lastFrame!=current) {
			// 'do' corresponds to the frame where we are supposed to deliver the damage
			string tags = owner.animPlayer.GetCurrentFrame().tags;
			if (tags!=null && tags.Contains("do") == true ) {
				float damage = owner.CalcDamagePerAttack(owner.targetObject);
				DoInflictDamageToTarget(damage);
			}
		}

		lastFrame = current;
		
		owner.animPlayer.UpdateFacing(vectorToTarget);

		UpdateBreakFromWallAttack();
	}
	
	protected virtual void DoInflictDamageToTarget(float damage) {
		owner.targetObject.TakeHit(damage, owner.spreadsheet.damagePerAttack, owner.targetObject.position2D - owner.position2D, owner, true,false,false);
	}
}
