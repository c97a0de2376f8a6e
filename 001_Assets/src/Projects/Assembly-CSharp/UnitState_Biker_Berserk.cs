/*
 * Rage variant with no healing aura that always fires eleven shots.
 */
using UnityEngine;

public class UnitState_Biker_Berserk : UnitState_Biker_Rage {
	public UnitState_Biker_Berserk(DEObject_Unit owner) : base(owner) {
		allowHealingAura = false;
	}
	
	protected override int CalcTargetShootCount() {
		return 5;
	}
}
