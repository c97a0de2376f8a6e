/*
 * Vehicle pursuit that plays a siren only if the unit is still in state 6 after the base OnStart.
 */
using UnityEngine;

public class UnitState_CopCar_Pursue : UnitState_Vehicle_Pursue
{
	public UnitState_CopCar_Pursue(DEObject_Unit owner) : base(owner)
	{
	}

	public override void OnStart(int previousState)
	{
		base.OnStart(previousState);
		if (owner.stateMachine.currentStateId == 6)
		{
			AudioManager.Play("game_cop_siren", owner);
		}
	}
}
