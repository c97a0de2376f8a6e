/*
 * Shared flight controller for chopper states that steer toward targetPosition. Each Update zeroes
 * the input vector and lets the flying base write the vertical part. It then sets yaw (x) from the
 * heading error and throttle (y) from distance: accelerate when more than targetDistance plus
 * tolerance away and the target is not far behind, brake once within targetDistance. Side-steer
 * (z) comes from nearby choppers. Update_FindTarget_Defend is called by subclasses in battle mode
 * and hands a found target to Idle.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UnitState_Chopper_Pursue : UnitState_Chopper_Flying
{
	const int findTargetCounter = 60; // every second
	public const float minDistanceBetweenChoppers = 3.0f;

	public virtual float targetDistance { get { return DEObject_Unit_Air_Airplane_Propeller_Chopper.targetDistance; } }
	public virtual float targetDistanceTolerance { get { return DEObject_Unit_Air_Airplane_Propeller_Chopper.targetDistanceTolerance; } }
	public virtual bool avoidOtherChoppers { get { return true; } }

	/// <summary>
	/// Refreshed only on every 60th call of Update_OtherChoppersList. Between refreshes, and until
	/// the first one after OnStart, it keeps its previous contents (empty on first use).
	/// </summary>
	protected List<DEObject_Unit_Air_Airplane_Propeller_Chopper> otherChoppers = new List<DEObject_Unit_Air_Airplane_Propeller_Chopper>();

	int Update_OtherChoppersList_updateCount;
	int findTargetCountdown = findTargetCounter;
	
	public Vector2 targetPosition = new Vector2(25,25);

	public UnitState_Chopper_Pursue(DEObject_Unit_Air_Airplane_Propeller_Chopper owner) : base(owner) {}

	public override void OnStart (int previousStateId)
	{
		base.OnStart (previousStateId);
		Update_OtherChoppersList_updateCount = 0;
		findTargetCountdown = findTargetCounter;
	}

	public override void OnEnd (int nextStateId)
	{
		base.OnEnd (nextStateId);
		chopper.objectSteeringToAvoid = null;
	}

	void Update_OtherChoppersList()
	{
		Update_OtherChoppersList_updateCount++;
		if (Update_OtherChoppersList_updateCount % findTargetCounter == 0) {
			otherChoppers.Clear();
			DEGameState state = chopper.world;
			for (int i = 0; state != null && i < state.UnitCount(); ++i)
			{
				var o = state.GetUnitByIndex(i) as DEObject_Unit_Air_Airplane_Propeller_Chopper;
				if (o != null && o != chopper)
				{
					otherChoppers.Add(o);
				}
			}
		}
	}

	void SetInitialPositionAndDirection()
	{
		chopper.SetPosition(targetPosition);

		DEObject_Mansion m = chopper.world.RetrieveFirst<DEObject_Mansion>();
		if (m != null)
		{
			// Faces the chopper along the mansion-to-chopper direction, pointing away from the
			// mansion. Skipped when it sits within 0.1 units of the mansion.
			Vector3 d = chopper.position2D - m.position2D;
			if (d.sqrMagnitude > 0.01)
			{
				d.Normalize();
				float yaw = DEMath.Atan2(d.y, d.x) * Mathf.Rad2Deg;
				chopper.yaw = yaw;
			}
		}
	}

	public override void Update()
	{
		// During the world's first updates the chopper is snapped onto its target with that facing
		// instead of flying there.
		if (chopper.world.updateCount <= 1)
			SetInitialPositionAndDirection();

		// Zeroed before base.Update so that the vertical input written by the flying base survives
		// this tick.
		chopper.input = Vector4.zero;

		base.Update();

		Vector3 forward = chopper.ComputeDirection();
		forward.z = 0;
		forward.Normalize();

		Vector2 d = targetPosition - chopper.position2D;
		float distanceToTarget = d.magnitude;
		if (distanceToTarget > 0.5f)
		{
			d /= distanceToTarget;
			float dAngle = DEMath.VectorAngleDegrees(d);
			float forwardAngle = DEMath.VectorAngleDegrees(new Vector2(forward.x, forward.y));
			float deltaAngle = DEMath.AngleDiffDegrees(dAngle, forwardAngle);
			if (DEMath.Abs(deltaAngle) > 0.1f)
			{
				float clampedDelta = deltaAngle;
				// 1 frame: initial yaw rotation to face target
				if(chopper.updateCount > 2)
				{
					clampedDelta = deltaAngle/DEMath.Abs(deltaAngle);
					clampedDelta *= 2.0f;
					if(DEMath.Abs(clampedDelta) > DEMath.Abs(deltaAngle))
						clampedDelta = deltaAngle;
				}
				chopper.input.x = clampedDelta;
			}
		}

		// accelerate if we are currently facing the right way, brake if we are overshooting
		if (distanceToTarget - targetDistance > targetDistanceTolerance && Vector2.Dot(d, new Vector2(forward.x, forward.y)) > -0.25f)
			chopper.input.y = 1.0f;
		else if (distanceToTarget <= targetDistance)
			chopper.input.y = -1.0f;

		// look for other choppers to avoid
		if (avoidOtherChoppers)
		{
            chopper.objectSteeringToAvoid = null;
			Update_OtherChoppersList();
			for (int i = 0; otherChoppers != null && i < otherChoppers.Count; ++i)
			{
				var o = otherChoppers[i];

				// A chopper already steering around this one is skipped, so only one of a close
				// pair steers.
				if (o.objectSteeringToAvoid == chopper)
					continue;

				if ((o.position2D - chopper.position2D).sqrMagnitude < minDistanceBetweenChoppers * minDistanceBetweenChoppers)
				{
					chopper.objectSteeringToAvoid = o;

					// steer away from it
					Vector3 dirToChopper = (o.position3D - chopper.position3D).normalized;
					// The conjugated orientation maps the world direction into the chopper's local
					// frame. The sign of the local y picks a side-steer of +1 or -1, and only the
					// first close chopper is handled.
					var chopperOrientation = chopper.ComputeOrientation();
					chopperOrientation.Conjugate();
					var localDirToChopper = chopperOrientation * dirToChopper;
					chopper.input.z = localDirToChopper.y > 0 ? 1 : -1;
					break;
				}
			}
		}
	}

	/// <summary>
	/// The countdown drops on every call, and a search runs only when it has reached zero and the
	/// chopper has no target or no hit points. After a search it restarts at 60, so failed searches
	/// repeat at most once per 60 calls. A found target sends the chopper to Idle, which turns it
	/// Aggressive in battle mode.
	/// </summary>
	protected bool Update_FindTarget_Defend()
	{
		// if we aren't already pursuing a target, look for one
		if (--findTargetCountdown > 0 || (chopper.targetObject != null && chopper.hitPoints > 0.0f))
			return false;

		// find a target within the mansion's attack range
		findTargetCountdown = findTargetCounter;
		chopper.targetObject = chopper.FindTarget_Friendly();
		if (chopper.targetObject != null)
		{
			SetState((int)E_ChopperState.Idle);
			return true;
		}
		return false;
	}
}
