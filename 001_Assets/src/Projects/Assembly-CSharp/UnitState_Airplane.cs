/*
 * Base for airplane states, exposing the owner cast as an airplane, or null if it is not one.
 */
using UnityEngine;

public class UnitState_Airplane : UnitState {
	public UnitState_Airplane(DEObject_Unit owner) : base(owner) {
	}
	
	protected DEObject_Unit_Air_Airplane airplane {
		get {
			return owner as DEObject_Unit_Air_Airplane;
		}
	}
}
