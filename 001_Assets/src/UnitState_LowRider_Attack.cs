/*
 * Attack state for the low rider. It fires the machine gun on entry and then every 0.125 s, and
 * fires a missile every 1 s, for as long as the target lives and stays put. The state returns to 0
 * when the target dies or moves away from where the attack began, and goes to state 10 when the
 * owner dies.
 */
using UnityEngine;

public class UnitState_LowRider_Attack : UnitState
{
	public UnitState_LowRider_Attack(DEObject_Unit owner) : base(owner)
	{
	}

	private DEObject targetObject
	{
		get
		{
			return owner.targetObject;
		}
	}

	private DEObject_Vehicle_LowRider lowRider
	{
		get
		{
			return owner as DEObject_Vehicle_LowRider;
		}
	}

	public override void OnStart(int previousStateId)
	{
		base.OnStart(previousStateId);
		if (this.targetObject == null || this.targetObject.hitPoints <= 0f)
		{
			base.SetState(0);
			return;
		}
		this.targetInitialPosition = this.targetObject.position3D;
		(owner as DEObject_Vehicle_LowRider).FireMachineGunAtTarget();
		this.machineGunTimer = 0.125f;
		// The first missile leaves one second after the attack starts, whereas the machine gun has
		// already fired once.
		this.missileTimer = 1f;
	}

	public override void OnEnd(int nextStateId)
	{
		base.OnEnd(nextStateId);
		owner.targetObject = null;
	}

	public override void Update()
	{
		base.Update();
		if (owner.hitPoints <= 0f)
		{
			base.SetState(10);
			return;
		}
		if (owner.targetObject == null || owner.targetObject.hitPoints <= 0f)
		{
			base.SetState(0);
			return;
		}
		if (owner.targetObject is DEObject_Unit_Air_Airplane_Propeller_Chopper)
		{
			// Choppers may drift up to 9 units from their starting point. Other targets are held
			// to 1 unit, compared as a squared magnitude, which gives the same threshold because 1
			// squared is 1.
			if ((this.targetInitialPosition - owner.targetObject.position3D).magnitude > 9f)
			{
				base.SetState(0);
				return;
			}
		}
		else if ((this.targetInitialPosition - owner.targetObject.position3D).sqrMagnitude > 1f)
		{
			base.SetState(0);
			return;
		}
		this.Update_FireMachineGun();
		this.Update_FireMissile();
	}

	private void Update_FireMachineGun()
	{
		// Air targets never draw machine-gun fire, only missiles, and ground targets draw it only
		// while they are in the tiles ahead.
		if (owner.targetObject == null || owner.targetObject is DEObject_Unit_Air || !this.IsTargetAheadOfUsAndWithinMachineGunRange())
		{
			return;
		}
		this.machineGunTimer -= 0.016666668f;
		if (this.machineGunTimer <= 0f)
		{
			(owner as DEObject_Vehicle_LowRider).FireMachineGunAtTarget();
			this.machineGunTimer = 0.125f;
		}
	}

	private void Update_FireMissile()
	{
		this.missileTimer -= 0.016666668f;
		if (this.missileTimer <= 0f)
		{
			(owner as DEObject_Vehicle_LowRider).FireMissileAtTarget();
			this.missileTimer = 1f;
		}
	}

	/// <summary>
	/// Probes four points, starting at the centre of the low rider's tile plus one facing offset
	/// and stepping one offset further each time. A probe matches when it falls on the target's own
	/// tile, or when the navigation grid records the target on that tile. A target off the map gets
	/// index -1 and can only be matched through the grid.
	/// </summary>
	private bool IsTargetAheadOfUsAndWithinMachineGunRange()
	{
		Vector2 facingOffset = this.lowRider.CalcFacingOffset();
		Vector2 scanPosition = this.lowRider.position2D;
		scanPosition.x = DEMath.Floor(scanPosition.x) + 0.5f;
		scanPosition.y = DEMath.Floor(scanPosition.y) + 0.5f;
		scanPosition += facingOffset;
		int targetTileIndex = Map.IsWithinBounds(owner.targetObject.position2D) ? Map.PositionToTileIndex(owner.targetObject.position2D) : -1;
		for (int i = 0; i < 4; i++)
		{
			Vector2 tilePosition = scanPosition + facingOffset * (float)i;
			int tileIndex = Map.PositionToTileIndex(tilePosition);
			if (targetTileIndex == tileIndex)
			{
				return true;
			}
			if (Map.IsWithinBounds(tilePosition) && this.lowRider.world.navigationGrid[tileIndex] == owner.targetObject)
			{
				return true;
			}
		}
		return false;
	}

	public const float distanceToAttack = 3f;

	private const float distanceTolerance = 1f;

	private float machineGunTimer;

	private const float machineGunFiringInterval = 0.125f;

	private float missileTimer;

	private const float missileFiringInterval = 1f;

	private Vector3 targetInitialPosition;
}
