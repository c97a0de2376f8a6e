/*
 * Dead state for car bombs that adds nothing to the vehicle dead state.
 */
using UnityEngine;

public class UnitState_CarBomb_Dead : UnitState_Vehicle_Dead
{
	public UnitState_CarBomb_Dead(DEObject_Unit owner) : base(owner)
	{
	}

	public override void OnStart(int previousState)
	{
		base.OnStart(previousState);
	}
}
