/*
 * Idle state that sends a hostile, living low rider with no target to state 11, once it has run
 * more than two updates while still in state 0.
 */
using UnityEngine;

internal class UnitState_LowRider_Idle : UnitState_Vehicle_Idle
{
	public UnitState_LowRider_Idle(DEObject_Unit owner) : base(owner)
	{
	}

	private DEObject_Vehicle_LowRider lowRider
	{
		get
		{
			return owner as DEObject_Vehicle_LowRider;
		}
	}

	public override void Update()
	{
		base.Update();
		if (this.lowRider != null && this.lowRider.updateCount > 2 && !owner.friendly && owner.stateMachine.currentStateId == 0 && owner.targetObject == null && owner.hitPoints > 0f)
		{
			base.SetState(11);
		}
	}
}
