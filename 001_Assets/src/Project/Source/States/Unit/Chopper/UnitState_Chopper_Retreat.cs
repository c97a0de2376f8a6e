/*
 * Sends a chopper off the map. OnStart aims it 55 units from (25,25) along its current offset from
 * that point, and the pursue steering flies it there. Update fades the engine and removes the
 * chopper once within about 1.41 units (squared distance 2).
 */
using System;
using UnityEngine;

public class UnitState_Chopper_Retreat : UnitState_Chopper_Pursue
{
	public UnitState_Chopper_Retreat(DEObject_Unit_Air_Airplane_Propeller_Chopper owner) : base(owner) {}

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

		Vector2 m = new Vector2(25,25);
		Vector2 dir = chopper.position2D - m;
		if (dir.sqrMagnitude < 0.0f)
			dir = Vector2.one;
		dir.Normalize();

		// For example, a chopper at (35,25) gets direction (1,0) and heads for (80,25).
		targetPosition = m + dir * 55.0f;
	}

	public override void Update()
	{
		base.Update();

		if ((targetPosition - chopper.position2D).sqrMagnitude < 2.0f)
		{
			var chopperObj = owner.renderObject as RenderObject_Airplane_Chopper;
			if (chopperObj != null)
			{
				chopperObj.FadeOutEngineSound();
			}

			chopper.RemoveFromWorld();
		}
	}
}
