/*
 * A unit that, once DeployBombs is called, launches one cluster bomb per Update for a limited
 * time, in a fan of directions that repeats every nine shots. Directions come from
 * NextClusterBombStartingSpeed. FireSingleClusterBomb uses them to build each projectile. Update
 * also destroys this bomber and any other one that comes within 2 units while on the map. In demo
 * mode no bombs are dropped, and the unit leaves the world after 500 updates.
 */
using UnityEngine;

public class DEObject_Unit_Air_Airplane_ClusterBomber : DEObject_Unit_Air_Airplane {
	private int bombCount;
	public bool demoMode;
	private int nextDirection;

	/// <summary>
	/// SetTargetPosition looks up slot 0 and casts it to UnitState_ClusterBomber_PlanNextStep, so
	/// the planning state must stay registered at slot 0.
	/// </summary>
	public DEObject_Unit_Air_Airplane_ClusterBomber() {
		stateMachine.RegisterState( new UnitState_ClusterBomber_PlanNextStep(this), 0 );
		stateMachine.RegisterState( new UnitState_Airplane_PursuePosition(this), 6 );
	}
	private float deployTimer = 0f;
	private bool _hasDeployed;
	public bool hasDeployed { get { return _hasDeployed; } }
    public bool isDeployingBombs { get { return this.deployTimer > 0; } }

	public override string objectTypeId { get { return "clusterbomber"; } }
	public override string spreadsheetName { get { return "Unit_ClusterBombBeacon"; } }
	public override bool canPopulateDefensiveStructures { get { return false; } }
	
	public void SetTargetPosition( Vector3 targetPos ) {
		UnitState_ClusterBomber_PlanNextStep targetBomberState = stateMachine.GetState( 0 ) as UnitState_ClusterBomber_PlanNextStep;
		if( targetBomberState != null ) {
			targetBomberState.targetPosition = targetPos;
		}
	}
	
	public void DeployBombs() {
		if( this.demoMode ) {
			return;
		}
		if( this.hasDeployed ) {
			return;
		}
		// Update subtracts 1/60 from the timer each call, so this starts about 240 Update calls,
		// and each call fires one bomb. _hasDeployed makes this a one-time action.
		this.deployTimer = 4f;
		_hasDeployed = true;
	}
	private int updateCount;
	public override void Update() {
		base.Update();
		updateCount++;

		if( this.deployTimer > 0 ) {
			this.deployTimer -= 1f / 60f;
			this.FireSingleClusterBomb();
		}
		// A destroyed bomber stops firing the rest of its bombs.
		if( this.hitPoints <= 0f ) {
			this.deployTimer = 0f;
		}

		if( this.hitPoints > 0f ) {
			for( int i = 0; i < world.UnitCount(); i++ ) {
				DEObject_Unit_Air_Airplane_ClusterBomber other = world.GetUnitByIndex( i ) as DEObject_Unit_Air_Airplane_ClusterBomber;
				if( other == null || other == this ) {
					continue;
				}
				// Squared distance under 4 means the two bombers are closer than 2 units.
				if( ( other.position3D - position3D ).sqrMagnitude < 2 * 2 ) {
					if( Map.IsWithinBounds( this.position2D ) ) {
						other.ForceDead();
						this.ForceDead();

						// This point lies half the separation beyond this bomber, on the side away
						// from the other one.
						Vector3 pos = this.position3D + ( this.position3D - other.position3D ) * 0.5f;
						RenderObjectManager.Create3DEffect( "Effects/AAMissileExplosion", pos );
						AudioManager.Play( "aamissile_explode" );
						break;
					} else {
						// Off the map, the two overlapping bombers are not destroyed. Instead this
						// one is pushed 3 units along x.
						this.SetPosition( this.position3D + new Vector3( 3, 0, 0 ) );
					}
				}
			}
		}
		if( this.demoMode && updateCount > 500 ) {
			RenderObject_Airplane rObj = this.renderObject as RenderObject_Airplane;
			if( rObj != null ) {
				rObj.FadeOutEngineSound();
			}
			RemoveFromWorld();
		}
	}

	private Vector3 NextClusterBombStartingSpeed( out bool doFire ) {
		Vector3 vector;
		// The index cycles from 0 to 8. Indexes 7 and 8 fall to the default and fly straight
		// ahead, like 0.
		int which = this.nextDirection++ % 9;
		switch( which ) {
			case 1:
				vector = new Vector3( 1, (float)-0.25, 0 );
				break;
			case 2:
				vector = new Vector3( 1, (float)0.25, 0 );
				break;
			case 3:
				vector = new Vector3( 1, (float)-0.5, 0 );
				break;
			case 4:
				vector = new Vector3( 1, (float)0.5, 0 );
				break;
			case 5:
				vector = new Vector3( 1, (float)0.75, 0 );
				break;
			case 6:
				vector = new Vector3( 1, (float)-0.75, 0 );
				break;
			case 0:
			default:
				vector = new Vector3( 1, 0, 0 );
				break;
		}
		vector.Normalize();
		doFire = false;
		// At level 7 or above, all nine directions fire. Below that, only indexes 0 to 4 fire,
		// which is 5 shots in every 9.
		if( level >= 7 ) {
			doFire = true;
		} else {
			if( which <= 4 ) {
				doFire = true;
			} else {
				doFire = false;
			}
		}

		// The unit direction is rotated into the bomber's orientation and scaled by its speed.
		return this.ComputeOrientation() * vector * this.speed;
	}

	public void FireSingleClusterBomb() {
		bool doFire = false;
		bombCount++;
		DEObject_Projectile_ClusterBomb projectile = new DEObject_Projectile_ClusterBomb();
		projectile.owner = this;
		projectile.SetPosition( this.position3D );
		projectile.velocity = this.NextClusterBombStartingSpeed( out doFire );
		projectile.damageCaused = spreadsheet.damagePerAttack;

		projectile.isFromAttackingFaction = !friendly;
		// Skipped shots also advance bombCount, so every 20th counted shot shakes the camera,
		// whether or not it is fired.
		projectile.createCameraShakeEffect = ( bombCount % 20 == 0 );
		
		if( doFire ) {
			world.AddObject( projectile );
		}
	}
}
