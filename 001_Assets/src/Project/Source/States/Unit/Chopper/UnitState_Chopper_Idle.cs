/*
 * Decides at once where the chopper goes. In battle mode an unfriendly chopper without a target
 * looks for one, and any chopper with a target turns Aggressive; otherwise it lands and waits at
 * the hangar.
 */
using UnityEngine;

public class UnitState_Chopper_Idle : UnitState_Chopper_Flying
{
	public UnitState_Chopper_Idle(DEObject_Unit_Air_Airplane_Propeller_Chopper owner) : base (owner)	{ }

	public override void OnStart (int previousStateId)
	{
		base.OnStart (previousStateId);
		TryDecideNextState();
	}

	public override void Update ()
	{
		// Input is cleared first; the flying base then sets only the vertical part.
		chopper.input = Vector4.zero;
		TryDecideNextState();
		base.Update();
	}

	void TryDecideNextState()
	{
		if(chopper.world.battleMode)
		{
			if (chopper.targetObject == null && !chopper.friendly)
				chopper.targetObject = chopper.FindTarget_Unfriendly();

			if (chopper.targetObject != null)
			{
				SetState ((int)E_ChopperState.Aggressive);
				return;
			}
		}

        SetState((int)E_ChopperState.LandAndWait_Hangar);
	}
}
