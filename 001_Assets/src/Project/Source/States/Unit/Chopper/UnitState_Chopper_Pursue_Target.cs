/*
 * Chases the chopper's targetObject by copying the target's position into targetPosition each
 * tick, before the shared pursue steering runs. A dead or missing target is cleared and the
 * chopper returns to Idle.
 */
using UnityEngine;

public class UnitState_Chopper_Pursue_Target : UnitState_Chopper_Pursue
{
	public UnitState_Chopper_Pursue_Target(DEObject_Unit_Air_Airplane_Propeller_Chopper owner) : base(owner) {}

	public override void Update()
	{
		//check if there is a new target available
		if (chopper.targetObject == null || chopper.targetObject.hitPoints <= 0.0f)
		{
			chopper.targetObject = null;
			SetState((int)E_ChopperState.Idle);
			return;
		}

		targetPosition = chopper.targetObject.position2D;

		if (chopper.friendly)
		{
			DEObject_Mansion m = chopper.world.RetrieveFirst<DEObject_Mansion>();
			if (m != null && m.hitPoints > 0)
			{
				// make sure still inside the mansion range
				float range = m.spreadsheet.attackRange;
				// Friendly choppers give up targets outside the mansion's attack range. Squared
				// distances avoid a square root.
				if ((m.position2D - targetPosition).sqrMagnitude > range * range)
				{
					chopper.targetObject = null;
					SetState((int)E_ChopperState.Idle);
					return;
				}
			}
		}

		base.Update();
	}
}
