/*
 * Builder idle: it sets the idle animation on start and hands off to Pursue on the first update.
 */
using UnityEngine;

public class UnitState_Builder_Idle : UnitState {
	public UnitState_Builder_Idle(DEObject_Unit owner) : base(owner) {
	}

	public override void OnStart(int previousState) {
		owner.animPlayer.SetAnim("idle");

	}

	public override void Update() {
		SetState(StateId.Pursue);
	}
}
