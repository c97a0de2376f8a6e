/*
 * Rage state that fires shots spiralling around the biker on a timer that shortens with rage
 * level, then returns to Idle. Starting it plays sounds. When the aura is allowed and the
 * power-aura level is above zero, it also spawns a health aura whose two values grow with that
 * level.
 */
using UnityEngine;
using Priralin;

public class UnitState_Biker_Rage : UnitState {
	float timer;
	int shootCount;
	protected bool allowHealingAura = true;
	
	public UnitState_Biker_Rage(DEObject_Unit owner) : base(owner) {
	}
	
	public override void OnStart(int previousState) {
		base.OnStart(previousState);
		timer = 0;
		shootCount = 0;
		
		AudioManager.Play("biker_rage",owner.position2D);
		
		if (allowHealingAura) {
			int powerAuraLevel = ((DEObject_Unit_Character)owner).GetPowerAuraLevel();			
			if (powerAuraLevel>0) {
				// Level 2 gives 4+0.75*2 = 5.5 and 2*20 = 40 as the aura's two values.
				DEObject_Aura_Health_Wily aura = new DEObject_Aura_Health_Wily(owner, 4.0f+0.75f*powerAuraLevel, powerAuraLevel*20);
				aura.SetPosition(owner.position3D);
				owner.world.AddObject(aura);
			}
		}
		
		AudioManager.Play ("game_special_attack_start");
	}
	
	
	public override void Update() {
		if (owner.hitPoints<=0.0f) {
			SetState(StateId.Dead);
			return;
		}
		
		if (owner.world!=null && owner.world.retreatStarted && !owner.friendly) {
			SetState(StateId.Retreat);
			return;
		}

		timer -= DEGameState.timePerFrame;
		
		// The first shot fires on the first update, because the timer starts at zero.
		if (timer<0.0f) {
			DoShoot(shootCount);
			// The interval is 0.4 s minus 0.035 per rage level, floored at 0.1; level 4 gives 0.26
			// s.
			timer = 0.4f-((DEObject_Unit_Biker)owner).GetRageLevel()*0.035f;
			timer = Mathf.Max(0.1f,timer);
			shootCount++;
			// Total shots are 6 + CalcTargetShootCount; rage level 2 gives a target of 10, so the
			// exit comes when the count reaches 16.
			if (shootCount>5+CalcTargetShootCount()) {
				SetState(StateId.Idle);
			}
		}
	}
	
	protected virtual int CalcTargetShootCount() {
		return ((DEObject_Unit_Biker)owner).GetRageLevel()*5;
	}
	
	void DoShoot(int shootCount) {
		DEObject_Unit_Biker celeste = owner as DEObject_Unit_Biker;
		
		if (celeste==null) {
			DEDebug.LogError("DoShoot - biker == null");
			return;
		}
		
		// Each shot turns 135 degrees from the last, so eight shots cover eight distinct
		// directions before repeating.
		float targetAngle = shootCount*Mathf.PI*0.25f*3.0f;
		Vector2 direction = new Vector2(DEMath.Cos(targetAngle),DEMath.Sin(targetAngle));
		owner.animPlayer.SetAnim("attack",direction);
		// The shot point lies 2 units plus 0.2 per rage level away in that direction.
		celeste.DoFire (owner.position2D+direction*(2.0f+((DEObject_Unit_Biker)owner).GetRageLevel()*0.2f));
	}
}
