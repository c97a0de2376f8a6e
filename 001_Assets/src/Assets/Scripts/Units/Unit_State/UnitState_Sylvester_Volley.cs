/*
 * Special volley attack. On start it plays the special animation and spawns a yellow destruction
 * aura. Then, each time an animation ends, it restarts the attack animation from frame 7 until 3
 * plus the owner's rage level shots have passed through DoFire, after which it idles. A missing or
 * dead target also ends it.
 */
using UnityEngine;

public class UnitState_Sylvester_Volley : UnitState_Attack_Distance {
	public const int kStateID = StateId.SpecialAbility;
	private int shootCount;
	
	public UnitState_Sylvester_Volley( DEObject_Unit owner ) : base( owner ) {
	}
	
	public override void OnStart( int previousState ) {
		base.OnStart( previousState );
		
		shootCount = 0;
		
		// Do the special anim, which includes the first shot.
		AudioManager.Play( "game_sylvester_special", owner.position2D );
		AudioManager.Play( "game_special_attack_start" );
		owner.animPlayer.SetAnim( "special", false );

		DEObject_Aura_Destruction aura = new DEObject_Aura_Destruction( owner, 0.5f, 3 );
		aura.theTintColor = new Color( 1.0f, 1.0f, 0.0f, 1.0f );
		aura.SetPosition( owner.position3D );
		owner.world.AddObject( aura );
	}

	public override void Update() {
		base.Update();
		
		// The special animation's last frame leads straight into the first regular attack, which
		// is not checked against the shot count.
		if ( owner.animPlayer.currentAnimName == "special" ) {
			if ( owner.animPlayer.isInLastFrame ) {
				StartNextAttack();
			}
		} else {
			if ( owner.animPlayer.isInLastFrame ) {
				if ( shootCount < CalcTargetShootCount() )  {
					StartNextAttack();
				} else {
					SetState( DE.STATE_IDLE_STAND );
					return;
				}
			}
		}
		
		if ( owner.targetObject == null || owner.targetObject.hitPoints <= 0 ) {
			SetState( DE.STATE_IDLE_STAND );
		}
	}
	
	private void StartNextAttack() {
		StartAttackAnim();
		owner.animPlayer.SetFrameNumber( 7 );
	}
	
	protected int CalcTargetShootCount() {
		// For example, rage level 2 requests 5 counted shots.
		return 3 + ( owner as DEObject_Unit_Sylvester ).GetRageLevel();
	}
	
	protected override void DoFire() {
		base.DoFire();
		// Counting here ties shootCount to shots that actually go through DoFire.
		shootCount++;
	}
}
