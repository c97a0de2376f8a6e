/*
 * Base for chopper states: gives subclasses the owner as a typed chopper property and logs an
 * error if it is missing.
 */
using UnityEngine;

public class UnitState_Chopper : UnitState_Airplane
{	
	protected DEObject_Unit_Air_Airplane_Propeller_Chopper chopper { get; private set; }

	public UnitState_Chopper(DEObject_Unit_Air_Airplane_Propeller_Chopper owner) : base(owner)
	{
		chopper = owner as DEObject_Unit_Air_Airplane_Propeller_Chopper;
		if (chopper == null)
			DEDebug.LogError("UnitState_Chopper - _chopper == null");
	}
}
