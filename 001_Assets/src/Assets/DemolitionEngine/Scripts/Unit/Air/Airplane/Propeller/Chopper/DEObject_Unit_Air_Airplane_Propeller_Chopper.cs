/*
 * Flies a helicopter from the public input vector: x turns yaw, y and z tilt pitch and roll, and w
 * changes height. Each Update counts airborne frames and enters Chopper_Idle on the first call. It
 * then registers the kill once and applies turning, movement and firing, then forces Chopper_Die
 * and Update_Destroy once hitPoints reaches zero. Guns are used on ground targets and missiles on
 * air units and structures, both only while the target is 4 to 6 units away in 2D. TakeHit
 * retargets onto a chopper whose missile hit it.
 */
using UnityEngine;

public class DEObject_Unit_Air_Airplane_Propeller_Chopper : DEObject_Unit_Air_Airplane_Propeller
{
	public DEObject_Unit_Air_Airplane_Propeller_Chopper()
	{
		stateMachine.RegisterState(new UnitState_Chopper_Idle(this), (int)StateId.Chopper_Idle);
		stateMachine.RegisterState(new UnitState_Chopper_Pursue_Target(this), (int)StateId.Chopper_Pursue_Target);
		stateMachine.RegisterState(new UnitState_Chopper_Die(this), (int)StateId.Chopper_Die);
		stateMachine.RegisterState(new UnitState_Chopper_Patrol(this), (int)StateId.Chopper_Patrol);
		stateMachine.RegisterState(new UnitState_Chopper_Pursue_Helipad(this), (int)StateId.Chopper_Pursue_Helipad);
		stateMachine.RegisterState(new UnitState_Chopper_Retreat(this), (int)StateId.Retreat);
		
		SetPosition(new Vector3(25.0f, 25.0f, 4.0f));
	}
	
	public override string objectTypeId
	{
		get
		{
			return "chopper";
		}
	}
	
	public override string spreadsheetName
	{
		get
		{
			return "Vehicle_Chopper";
		}
	}

	public override bool canPopulateDefensiveStructures
	{
		get
		{
			return false;
		}
	}

	private bool registeredKilled = false;
	private bool firstUpdate = true;
	
	public Vector4 input = Vector4.zero;
	
	public DEObject objectSteeringToAvoid;
	
	public bool isLanded;
	
	/// <summary>
	/// Consecutive frames off the ground, reset while landed; firing waits until it reaches 60, so
	/// a chopper that just took off holds fire for 60 frames.
	/// </summary>
	private int flyingFrames = 0;
	
	private Vector3? _dyingSpeed = null;
	
	/// <summary>
	/// Picked on first use and cached, so a dying chopper drifts in one fixed horizontal direction;
	/// each component is offset by -0.5 so it can point either way, and a vector shorter than 0.1
	/// falls back to +x before Normalize.
	/// </summary>
	private Vector3 dyingSpeed
	{
		get
		{
			if(_dyingSpeed == null)
			{
				Vector3 dyingSpeed = new Vector3(-0.5f + world.random.next, -0.5f + world.random.next, 0.0f);
				
				if(dyingSpeed.sqrMagnitude < 0.01f)
				{
					dyingSpeed = new Vector3(1.0f, 0.0f, 0.0f);
				}
				
				dyingSpeed.Normalize();
				
				_dyingSpeed = dyingSpeed;
			}
			
			return _dyingSpeed ?? new Vector3(1.0f, 0.0f, 0.0f);
		}
		set
		{
			_dyingSpeed = value;
		}
	}

	public override Vector3 targetOffset
	{
		get
		{
			return new Vector3(0.0f, 0.0f, -1.75f);
		}
	}
	
	/// <summary>
	/// Both weapons fire only when the 2D distance to the target is within targetDistanceTolerance
	/// of this, that is between 4 and 6 units.
	/// </summary>
	public static float targetDistance
	{
		get
		{
			return 5.0f;
		}
	}
	
	public static float targetDistanceTolerance
	{
		get
		{
			return 1.0f;
		}
	}

    /// <summary>
    /// Counts down only on frames the missile path is in range; starting at 60 it reaches zero on
    /// the 60th such frame, fires and resets.
    /// </summary>
    private int airShootCountdown = AirFramesBetweenShots;
    private const int AirFramesBetweenShots = 60;

    private bool left = true;

    public override void Update()
	{
		if(isLanded)
		{
			flyingFrames = 0;
		}
		else
		{
			flyingFrames++;
		}
		
		if(firstUpdate)
		{
			SetState((int)StateId.Chopper_Idle);
			firstUpdate = false;
		}
		
		if(!registeredKilled && hitPoints <= 0.0f)
		{
			RegisterKilledUnit();
			registeredKilled = true;
		}
		Update_EngineSound();
		DEObject_Unit_Air_Update();
		
		Update_Direction();

		Update_Movement();
		
		Update_FireAtEnemy();

		if(hitPoints <= 0.0f && stateMachine.currentStateId != (int)StateId.Chopper_Die)
		{
			stateMachine.SetState((int)StateId.Chopper_Die);
		}
		
		if(hitPoints <= 0.0f)
		{
			Update_Destroy();
		}
	}

	private void Update_Direction()
	{
		float roll = input.x;
		yaw += roll;
	}

	private void Update_Movement()
	{
		float maxPitch = 20.0f;
		float maxRoll = 20.0f;
		
		float roll = input.z;
		float pitch = input.y;
		
		// With no roll input, roll steps one unit per frame back toward zero; pitch does the same
		// below.
		if(roll == 0.0f && DEMath.Abs(this.roll) > 0.0f)
		{
			roll = (this.roll > 0.0f) ? -1 : 1;
		}
		
		if(pitch == 0.0f && DEMath.Abs(this.pitch) > 0.0f)
		{
			pitch = (this.pitch > 0.0f) ? -1 : 1;
		}
		
		// Turning while input.y is positive banks against the turn and overrides the roll input:
		// input.x of 2 gives a roll step of -2.
		if(DEMath.Abs(input.x) > 0.0f && input.y > 0.0f)
		{
			roll = -input.x;
		}
		
		if(isLanded)
		{
			pitch = 0.0f;
			roll = 0.0f;
		}
		
		this.pitch += pitch;
		this.roll += roll;


		// Alive, tilt is clamped to ±20; once dead it swings with updateCount through sine and
		// cosine, so the wreck keeps wobbling.
		if(hitPoints > 0.0f)
		{
			this.pitch = DEMath.Clamp(this.pitch, -maxPitch, maxPitch);
			this.roll = DEMath.Clamp(this.roll, -maxRoll, maxRoll);
		}
		else
		{
			this.pitch = DEMath.Sin(updateCount * 0.05f) * maxPitch;
			this.roll = DEMath.Cos(updateCount * 0.1f) * maxRoll;
		}
		
		
		Vector3 speed = Vector3.zero;
		float speedMultiplier = 0.0025f;
		
		if(hitPoints > 0.0f)
		{
			if(!isLanded)
			{
				// Tilt drives speed in the chopper's own frame: pitch 20 gives 0.0025 * 20 = 0.05
				// units per frame, roll 20 gives 0.025 sideways; z is zeroed after rotation so
				// tilt never changes height.
				speed = new Vector3(speedMultiplier * this.pitch, -speedMultiplier * this.roll * 0.5f, 0.0f);
				speed = ComputeOrientation() * speed;
				speed.z = 0.0f;
			}
		}
		else
		{
			speed = dyingSpeed;
			speed *= 0.085f;
		}

		Vector3 pos = position3D + speed;
		// Height changes here only through input.w, scaled by 0.05, and this applies even when
		// landed or dead.
		pos.z += this.input.w * 0.05f;
		
		SetPosition(pos);
	}

	protected override void VerticalPositionHack()
	{
	}
	
	private void Update_FireAtEnemy()
	{
		if(flyingFrames >= AirFramesBetweenShots && hitPoints > 0.0f && !isLanded && world != null && !world.battleEndedConditionReached && stateMachine.currentStateId != (int)StateId.Retreat)
		{
			// A null target fails both type tests and takes the gun path, which checks for null,
			// so the missile path only ever sees an air unit or structure.
			if(!(targetObject is DEObject_Unit_Air) && !(targetObject is DEObject_Structure)) // ground target?
			{
				Update_FireAtEnemy_Ground();
			}
			else
			{
				Update_FireAtEnemy_Missile();
			}
		}
	}
	
	private void Update_FireAtEnemy_Missile()
	{
		float distance = (targetObject.position2D - position2D).magnitude;
		
		if(DEMath.Abs(distance - targetDistance) > targetDistanceTolerance)
		{
			return;
		}
		
		if(--airShootCountdown > 0)
		{
			return;
		}
		
		airShootCountdown = AirFramesBetweenShots;
		
		DEObject_Unit_Air_Airplane_AAMissile missile = DEObject_Unit_Air_Airplane_AAMissile.Launch(this, targetObject, yaw, spreadsheet.GetInt("missileDamage", 0), CalcMissileOrigin(), friendly, world);
		if(missile != null && targetObject is DEObject_Structure)
		{
			missile.maxPitch = 40.0f;
		}
	}

	private Vector3 CalcMissileOrigin()
	{
		left = !left;
		Vector3 origin = position3D + new Vector3(left ? 1 : -1, 0.0f, -0.25f);
		return origin;
	}
	
	private int groundShotCount = 0;
	private int groundShootCountdown = GroundFramesBetweenShots;
	
    private void Update_FireAtEnemy_Ground()
    {
		// The gun countdown runs on every call, even when the checks below fail, so a shot can
		// come as soon as a target lines up.
		if(groundShootCountdown > 0)
		{
			groundShootCountdown--;
		}
		
		if(groundShootCountdown > 0 || hitPoints <= 0.0f || targetObject == null || targetObject.hitPoints <= 0.0f)
		{
			return;
		}
		
		if(input.y < 0.0f)
		{
			return;
		}
		
		Vector2 distanceToTarget = targetObject.position2D - position2D;
		
		if(DEMath.Abs(distanceToTarget.magnitude - targetDistance) > targetDistanceTolerance)
		{
			return;
		}
		
		Vector2 direction = (Vector2)ComputeDirection();
		distanceToTarget = distanceToTarget.normalized;
		
		// The target must lie within about 26 degrees of the heading, since the cosine of 26
		// degrees is about 0.9.
		if(Vector2.Dot(distanceToTarget, direction) < 0.9f)
		{
			return;
		}
		
		DoShoot();
		
		groundShotCount++;
		
		// Every third shot adds 25 frames: shots 1 and 2 wait 10 frames, shot 3 waits 35, giving
		// bursts of three.
		groundShootCountdown = GroundFramesBetweenShots + ((groundShotCount % 3 == 0) ? 25 : 0);
    }

	private const int GroundFramesBetweenShots = 10;
	
	private void DoShoot()
	{
		AudioManager.Play("toucan_machine_gun_fire", this);
		
		Vector3 offset;
		// Single muzzle ahead of and below the chopper, rotated with it; the bullet aims at the
		// target's actual position.
		offset = new Vector3(1.1f, 0.0f, -1.0f);
		offset = ComputeOrientation() * offset;
		Vector3 pos = position3D + offset;
		
		Vector3 targetPosition = targetObject.position3D;
		
		DEObject_Projectile_ToucanShot bullet;
		bullet = new DEObject_Projectile_ToucanShot();
		bullet.isFromAttackingFaction = !friendly;
		bullet.SetPosition(pos);
		bullet.targetPosition = targetPosition;
		bullet.damageCaused = spreadsheet.damagePerAttack;
		bullet.owner = this;
		world.AddObject(bullet);
		
		if(!DEQualitySettings.uiLowQuality)
		{
			RenderObjectManager.CreatePrefabEffect("Effects/ToucanShoot", pos, 0.25f);
		}
	}

	/// <summary>
	/// Searches around the mansion within its attack range (1000 once it is destroyed), or around
	/// the chopper within 15 without one. Air units win: once one is chosen, non-air units are
	/// skipped, and an air unit replaces a non-air choice whatever the distance; otherwise the
	/// nearest wins.
	/// </summary>
	public DEObject FindTarget_Friendly()
	{
		Vector2 centerPos = position2D;
		float searchRange = 15.0f;

		DEObject_Mansion mansion = world.RetrieveFirst<DEObject_Mansion>();
		if(mansion != null)
		{
			centerPos = mansion.position2D;
			searchRange = mansion.spreadsheet.attackRange;

			if(mansion.hitPoints <= 0.0f)
			{
				searchRange = 1000.0f;
			}
		}

		DEObject closestObject = null;
		float closestDistSqr = float.MaxValue;
		
		for(var index = 0; index < world.UnitCount(); index++)
		{
			var obj = world.GetUnitByIndex(index);
			
			if(obj == null || obj.hitPoints <= 0.0f || (closestObject is DEObject_Unit_Air && !(obj is DEObject_Unit_Air)) || (!obj.isTargetableByGroundUnits && !(obj is DEObject_Unit_Air && (obj as DEObject_Unit_Air).isTargetableByAntiAirWeapons)) || obj.friendly == friendly)
			{
				continue;
			}
			
			float distSqr = (obj.position2D - centerPos).sqrMagnitude;
			
			if(distSqr <= (searchRange * searchRange))
			{
				if((!(closestObject is DEObject_Unit_Air) && obj is DEObject_Unit_Air) || distSqr < closestDistSqr)
				{
					closestObject = obj;
					closestDistSqr = distSqr;
				}
			}
		}
		
		return closestObject;
	}

	public DEObject FindTarget_Unfriendly()
	{
		if(friendly)
		{
			DEDebug.LogError("This function is not designed to be called by friendly choppers!");
			return null;
		}

		// First looks for enemy air units targetable by anti-air within 10 units (squared distance
		// 100), and only if none are found falls back to the nearest living unit or structure,
		// skipping walls, own-side units and anything not targetable.
		DEObject closestObject = world.FindClosestNonConnectionObjectMatchingCriteria(position2D,
			new DEGameState.FindClosestObjectCriteria<DEObject_Unit_Air>((obj) => {
			if(obj == null || obj.hitPoints <= 0.0f || !obj.isTargetableByAntiAirWeapons || (obj.position2D - position2D).sqrMagnitude > 100.0f || obj.friendly == friendly)
			{
				return false;
			}

			return true;
		}));

		if(closestObject == null)
		{
			closestObject = world.FindClosestNonConnectionObjectMatchingCriteria(position2D,
				new DEGameState.FindClosestObjectCriteria<DEObject>((obj) => {
				if(obj == null || obj.hitPoints <= 0.0f || (!(obj is DEObject_Unit) && !(obj is DEObject_Structure)) || obj is DEObject_Wall || (obj is DEObject_Unit_Air && !((obj as DEObject_Unit_Air).isTargetableByAntiAirWeapons)) || (obj is DEObject_Structure && !((obj as DEObject_Structure).isTargetableByGroundUnits)) || (obj is DEObject_Unit  && ((obj as DEObject_Unit).friendly == friendly)) || (obj is DEObject_Unit)  && !((obj as DEObject_Unit).isTargetableByGroundUnits))
				{
					return false;
				}

				return true;
			}));
		}
		
		return closestObject;
	}
	
	public Vector2 GetTargetPosition()
	{
		UnitState_Chopper_Pursue pursueState = stateMachine.GetState(stateMachine.currentStateId) as UnitState_Chopper_Pursue;
		if(pursueState != null)
		{
			return pursueState.targetPosition;
		}
		
		return position2D;
	}

    public override void TakeHit(float points, float spreadsheetPoints, Vector2 hitDirection, DEObject attacker, bool createTakeHitEffect, bool isAreaDamage, bool forceTakeHitEffect)
    {
		base.TakeHit(points, spreadsheetPoints, hitDirection, attacker, createTakeHitEffect, isAreaDamage, forceTakeHitEffect);

        // Unless already targeting a chopper, a hit from a missile whose owner is a living chopper
        // makes that chopper the target and restarts from Chopper_Idle.
        if (this.targetObject is DEObject_Unit_Air_Airplane_Propeller_Chopper)
        {
            return;
        }
        
        var missile = attacker as DEObject_Unit_Air_Airplane_AAMissile;
        if (missile == null)
        {
            return;
        }

        if (!(missile.owner is DEObject_Unit_Air_Airplane_Propeller_Chopper))
        {
            return;
        }

        if (missile.owner.hitPoints <= 0.0f)
        {
            return;
        }

        this.targetObject = missile.owner;
        this.stateMachine.SetState((int) StateId.Chopper_Idle);
    }
}
