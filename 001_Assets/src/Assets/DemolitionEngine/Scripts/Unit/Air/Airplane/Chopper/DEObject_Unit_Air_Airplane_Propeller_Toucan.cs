/*
 * Flies a propeller plane that strafes its target with twin machine guns. The first Update call
 * enters Planning_Step. Each Update then records the kill once and runs the gun logic only while
 * alive in battle mode, before the base class moves the plane. Update_Shoot counts frames in which
 * the plane may fire, and on every seventh it works out one aim point that DoShoot fires at from
 * two gun offsets.
 */
using UnityEngine;

public class DEObject_Unit_Air_Airplane_Propeller_Toucan : DEObject_Unit_Air_Airplane_Propeller
{
	/// <summary>
	/// Guards RegisterKilledUnit so a downed plane is counted once, even though hitPoints stays at
	/// or below zero for many frames.
	/// </summary>
	private bool registeredKilled = false;
	private bool firstUpdate = true;
	
	public DEObject_Unit_Air_Airplane_Propeller_Toucan()
	{
		base.stateMachine.RegisterState(new UnitState_Toucan_PlanNextStep(this), (int)StateId.Planning_Step);
	    base.stateMachine.RegisterState(new UnitState_Toucan_HomeIdle(this), (int)StateId.IdleAtHome);
		stateMachine.RegisterState(new UnitState_Toucan_PursuePosition(this), (int)StateId.Toucan_Pursue);
	    stateMachine.RegisterState(new UnitState_Toucan_Retreat(this), (int)StateId.Retreat);
		
		(stateMachine.GetState((int)StateId.Toucan_Pursue) as UnitState_Toucan_PursuePosition).minDistanceToTurn = 10.0f;
		
		maxYawSpeed = 90.0f;
	}
	
	public override string objectTypeId
	{
		get
		{
			return "toucan";
		}
	}
	
	public override string spreadsheetName
	{
		get
		{
			return "Vehicle_Toucan";
		}
	}

	public override bool canPopulateDefensiveStructures
	{
		get
		{
			return false;
		}
	}
	
	public void SetTargetPosition(Vector3 targetPos)
	{
		var planNextStep = stateMachine.GetState((int)StateId.Planning_Step) as UnitState_ClusterBomber_PlanNextStep;
		if(planNextStep != null)
		{
			planNextStep.targetPosition = targetPos;
		}
	}

	public override void Update()
	{
		if(firstUpdate)
		{
			SetState((int)StateId.Planning_Step);
			firstUpdate = false;
		}
		
		if(!registeredKilled && hitPoints <= 0.0f)
		{
			RegisterKilledUnit();
			registeredKilled = true;
		}
		
		if(hitPoints > 0.0f && world != null && world.battleMode)
		{
		  	Update_Shoot();
		}
		
		base.Update();
	}
	
	private int shootUpdateCount = 0;
	private DEObject lastTargetObject = null;
	
	private void Update_Shoot()
	{
		// Any break in these conditions (pitch under 0.1, no negative input.y, no target, battle
		// over) resets the count, so seven unbroken frames are needed per burst.
		if(pitch < 0.1f || input.y >= 0.0f || targetObject == null || (world != null && world.battleEndedConditionReached))
		{
			shootUpdateCount = 0;
			lastTargetObject = null;
			return;
		}
		
		if(lastTargetObject == null)
			lastTargetObject = targetObject;
		
		shootUpdateCount++;
		
		if(shootUpdateCount < 7)
		{
			return;
		}
		
		AudioManager.Play("toucan_machine_gun_fire", this);
		
		Vector3 origin = new Vector3(position3D.x, position3D.y, 0.0f);
		
		// Ground distance at which a line tilted by pitch from the current height meets z = 0: at
		// pitch 45 and height 4, tan(45°) * 4 puts the aim point 4 units ahead.
		float lookAheadDistance = DEMath.Tan((90.0f - pitch) * DEMath.Deg2Rad) * position3D.z;
		
		Vector3 direction = ComputeDirection();
		direction.z = 0.0f;
		direction.Normalize();
		
		Vector3 targetPosition = origin + direction * lookAheadDistance;
		
		if(targetObject == lastTargetObject)
		{
			targetPosition.z = 0.0f;
			float distToTarget = (targetObject.position3D - targetPosition).magnitude;
			
			
			// If that point misses an unchanged target by over a unit, it moves onto the line from
			// the target toward the plane, at most half the plane's ground distance away: with 10
			// units between them and a 7-unit miss, it lands 5 units from the target.
			if(distToTarget > 1.0f)
			{
				Vector3 dirTargetToUs = position3D - targetObject.position3D;
				dirTargetToUs.z = 0.0f;
				float totalDisToTarget = dirTargetToUs.magnitude;
				dirTargetToUs.Normalize();
				
				if(distToTarget > totalDisToTarget / 2.0f)
				{
					distToTarget = totalDisToTarget / 2.0f;
				}
				
				targetPosition = targetObject.position3D + dirTargetToUs * distToTarget;
			}
		}
		
		DoShoot(new Vector3(0.75f, 0.75f, 0.0f), targetPosition);
		DoShoot(new Vector3(0.75f, -1.0f, 0.0f), targetPosition);
		
		shootUpdateCount = 0;
	}
	
	private void DoShoot(Vector3 offset, Vector3 targetPosition)
	{
		// The rotated offset is added to both the muzzle and the aim point, so each gun fires a
		// parallel stream.
		offset = ComputeOrientation() * offset;
		
		Vector3 pos = position3D + offset;
		
		targetPosition += offset;
		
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
}
