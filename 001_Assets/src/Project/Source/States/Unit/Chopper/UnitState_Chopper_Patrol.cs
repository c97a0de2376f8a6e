/*
 * Patrols by flying to random points around the mansion with the shared pursue steering, hovering
 * at each for 10 seconds and then handing back to Idle. In battle mode the defend search can cut
 * the patrol short. A point within 3 units of another chopper's goal is replaced.
 */
using System;
using UnityEngine;

public class UnitState_Chopper_Patrol : UnitState_Chopper_Pursue
{
	private float timer;
	private bool reachedPosition;

	public UnitState_Chopper_Patrol(DEObject_Unit_Air_Airplane_Propeller_Chopper owner) : base(owner)
	{
	}

	/// <summary>
	/// Distance 0 with tolerance 0.5 makes the pursue steering fly onto the point itself.
	/// </summary>
	public override float targetDistance
	{
		get { return 0.0f; }
	}

	public override float targetDistanceTolerance
	{
		get { return 0.5f; }
	}
	
	public override void OnStart (int previousStateId)
	{
		base.OnStart (previousStateId);
		PickNextPosition();
	}

	private void PickNextPosition()
	{
		DEObject_Mansion m = chopper.world.RetrieveFirst<DEObject_Mansion>();
		if (m != null)
		{
			float patrolRadius = 8.0f;

			// randomly patrol around the mansion
			float angle = owner.world.random.next * 2.0f * (float)Math.PI;
			targetPosition = m.position2D + new Vector2(DEMath.Cos(angle), DEMath.Sin(angle)) * patrolRadius;
		}
		else
		{
			// Without a mansion the point is random within the square from -10 to 60 on each axis.
			targetPosition = new Vector2(-10 + owner.world.random.next * 70, -10 + owner.world.random.next * 70);
		}

		timer = 0;
		reachedPosition = false;
	}

	public override void Update()
	{
        base.Update();

		if (chopper.world.battleMode)
		{
			if (Update_FindTarget_Defend())
				return;
		}

		// Once the point is reached, the goal follows the chopper so it hovers instead of
		// correcting drift.
		if (reachedPosition)
			targetPosition = chopper.position2D;

		// stay at the target for a bit then pick anoter target
		if ((targetPosition - chopper.position2D).sqrMagnitude < 1.0f)
		{
			reachedPosition = true;

			timer += 0.016666668f;
			// 10 seconds at 1/60 s per tick, which is about 600 updates spent within 1 unit.
			if (timer >= 10.0f)
			{
				SetState((int)E_ChopperState.Idle);
				return;
			}
		}

		for (int i = 0; otherChoppers != null && i < otherChoppers.Count; ++i)
		{
			// Compared against each other chopper's GetTargetPosition, not its current position.
			if ((otherChoppers[i].GetTargetPosition() - targetPosition).sqrMagnitude <= 3.0f * 3.0f)
			{
				PickNextPosition();
			}
		}
	}
}
