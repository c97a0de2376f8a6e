/*
 * Drops a timed spray of cluster bombs from a propeller plane. DeployBombs arms a 4-second timer
 * once per plane, outside demo mode. After the base movement, each Update spawns up to one bomb
 * while the timer is positive, and death cancels it. NextClusterBombStartingSpeed walks a
 * nine-step fan of directions, so bombs spread to both sides of the flight line.
 */
using UnityEngine;

public class DEObject_Unit_Air_Airplane_Propeller_ClusterBomber : DEObject_Unit_Air_Airplane_Propeller
{
	public DEObject_Unit_Air_Airplane_Propeller_ClusterBomber()
	{
		stateMachine.RegisterState(new UnitState_ClusterBomber_PlanNextStep(this), (int)StateId.Planning_Step);
		stateMachine.RegisterState(new UnitState_Airplane_PursuePosition(this), (int)StateId.ClusterBomber_Pursue);
	}
	
	public override string objectTypeId
	{
		get
		{
			return "clusterbomber";
		}
	}
	
	public override string spreadsheetName
	{
		get
		{
			return "Unit_ClusterBombBeacon";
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
		UnitState_ClusterBomber_PlanNextStep planNextStep = stateMachine.GetState((int)StateId.Planning_Step) as UnitState_ClusterBomber_PlanNextStep;
		if(planNextStep != null)
		{
			planNextStep.targetPosition = targetPos;
		}
	}
	
	public bool hasDeployed
	{
		get
		{
			return _hasDeployed;
		}
	}
	
	public bool isDeployingBombs
	{
		get
		{
			return deployTimer > 0;
		}
	}
	
	public void DeployBombs()
	{
		if(!demoMode && !hasDeployed)
		{
			deployTimer = 4.0f;
			_hasDeployed = true;
		}
	}

	private int bombCount = 0;
	private int nextDirection = 0;
	private float deployTimer = 0.0f;
	private bool _hasDeployed = false;

	public override void Update()
	{
		base.Update();
		
		if(deployTimer > 0.0f)
		{
			deployTimer -= DEMath.DeltaTime;
			FireSingleClusterBomb();
		}
		
		if(hitPoints <= 0.0f)
		{
			deployTimer = 0.0f;
		}
	}
	
	private Vector3 NextClusterBombStartingSpeed(out bool doFire)
	{
		Vector3 speed;
		
		// Cycles 0 to 8; steps 0, 7 and 8 go straight ahead, 1 to 6 fan out to alternating sides.
		// Below level 7 only steps 0 to 4 spawn, so 5 of every 9 frames drop a bomb.
		int dir = nextDirection;
		nextDirection++;
		nextDirection %= 9;
		
		switch(dir)
		{
			case 1:	speed = new Vector3(1.0f, -0.25f, 0.0f); break;
			case 2:	speed = new Vector3(1.0f, +0.25f, 0.0f); break;
			case 3:	speed = new Vector3(1.0f, -0.50f, 0.0f); break;
			case 4:	speed = new Vector3(1.0f, +0.50f, 0.0f); break;
			case 5:	speed = new Vector3(1.0f, +0.75f, 0.0f); break;
			case 6:	speed = new Vector3(1.0f, -0.75f, 0.0f); break;
			
			default: speed = new Vector3(1.0f, 0.0f, 0.0f); break;
		}
		
		speed.Normalize();
		
		doFire = false;
		if(level >= 7)
		{
			doFire = true;
		}
		else
		{
			doFire = (dir <= 4);
		}

		// The fan is rotated to the plane's heading and scaled by its speed.
		return (ComputeOrientation() * speed) * this.speed;
	}
	
	public void FireSingleClusterBomb()
	{
		bool doFire = false;
		
		bombCount++;
		
		DEObject_Projectile_ClusterBomb bomb = new DEObject_Projectile_ClusterBomb();
		bomb.owner = this;
		bomb.SetPosition(position3D);
		bomb.velocity = NextClusterBombStartingSpeed(out doFire);
		bomb.damageCaused = spreadsheet.damagePerAttack;
		bomb.isFromAttackingFaction = !friendly;
		// bombCount rises even for bombs that are not spawned, so the shake comes on every 20th
		// call, not every 20th bomb.
		bomb.createCameraShakeEffect = ((bombCount % 20) == 0) ? true : false;
		
		if(doFire)
		{
			world.AddObject(bomb);
		}
	}
}
