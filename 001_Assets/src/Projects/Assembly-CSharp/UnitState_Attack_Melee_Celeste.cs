/*
 * Melee attack that also splashes nearby enemies. For a friendly owner that is in the Attack state
 * and has its special ability available, it also triggers that ability whenever a countdown
 * expires, after which the countdown is rearmed to random.next*2+2 seconds.
 */
using UnityEngine;

public class UnitState_Attack_Melee_Celeste : UnitState_Attack_Melee {
	float specialAbilityTimer;
	
	public UnitState_Attack_Melee_Celeste(DEObject_Unit owner) : base(owner) {

	}
	
	public override void OnStart (int previousState)
	{
		base.OnStart (previousState);
		
		ResetSpecialAbilityTimer();
	}
	
	/// <summary>
	/// Rearms only once the timer has run out, so the call doubles as the expiry check in Update;
	/// it returns whether it rearmed.
	/// </summary>
	bool ResetSpecialAbilityTimer() {
		if (specialAbilityTimer<=0 && owner!=null && owner.world!=null && owner.world.random!=null) {
			specialAbilityTimer = owner.world.random.next*2.0f+2.0f;
			return true;
		}
		return false;
	}
	
	protected override void DoInflictDamageToTarget(float damage) {
		if (owner!=null && owner.world!=null) {
			owner.targetObject.TakeHit(damage, damage, owner.targetObject.position2D - owner.position2D, owner, true,false,owner.targetObject is DEObject_Unit);
			
			DEGameState world = owner.world;
			// The splash hits every other unit that is on the opposing side, not an air unit or
			// beacon, within 0.02 in height and within one unit of the main target; each takes
			// half damage.
			for (int i=0;i<world.UnitCount();i++) {
				DEObject_Unit target = world.GetUnitByIndex(i);
				if (target!=null && target!=owner.targetObject && target.friendly!=owner.friendly && !(target is DEObject_Unit_Air) && !(target is DEObject_Unit_ClusterBombBeacon)) {
					if (DEMath.Abs(target.position3D.z-owner.position3D.z)<0.02f) { // Visual z offset
						if ((target.position2D-owner.targetObject.position2D).sqrMagnitude<=1.0f) {
							// The last argument is true only for units at index 4 or lower.
							target.TakeHit(damage*0.5f, damage, target.position2D-owner.position2D, owner, true, false,i<=4);
						}
					}
				}
			}
		}
	}
	
	public override void Update() {
		base.Update();

		DEObject_Unit_Celeste celeste = owner as DEObject_Unit_Celeste;
		
		if (celeste!=null && celeste.stateMachine!=null && celeste.stateMachine.currentStateId==StateId.Attack && celeste.friendly && celeste.IsSpecialAbilityAvailable()) {
			specialAbilityTimer -= DEGameState.timePerFrame;
			
			// The ability fires on the frame the timer reaches zero or below, because that is when
			// the reset succeeds.
			if (ResetSpecialAbilityTimer()) {
				celeste.ActivateSpecialAbility();
			}
		}
	}
}
