/*
 * Idle state whose dance animation name is overridden to "smoke".
 */
using UnityEngine;

public class UnitState_Biker_Idle : UnitState_Idle {
	public UnitState_Biker_Idle(DEObject_Unit owner, FindTargetFunc findTarget) : base(owner,findTarget) {

	}
	
	protected override string danceAnimName {
		get {
			return "smoke";
		}
	}
}
