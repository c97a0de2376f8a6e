/*
 * Vehicle deploy state that also clears the owner's target when the state starts.
 */
using UnityEngine;

internal class UnitState_LowRider_Deploy : UnitState_Vehicle_Deploy
{
	public UnitState_LowRider_Deploy(DEObject_Unit owner) : base(owner)
	{
	}

	public override void OnStart(int previousState)
	{
		base.OnStart(previousState);
		// Runs after base.OnStart, so any target set there is cleared too.
		owner.targetObject = null;
	}
}
