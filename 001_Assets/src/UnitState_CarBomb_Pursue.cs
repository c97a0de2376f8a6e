/*
 * Car bomb pursuit reuses the vehicle pursue state unchanged.
 */
using UnityEngine;

public class UnitState_CarBomb_Pursue : UnitState_Vehicle_Pursue
{
	public UnitState_CarBomb_Pursue(DEObject_Unit owner) : base(owner)
	{
	}
}
