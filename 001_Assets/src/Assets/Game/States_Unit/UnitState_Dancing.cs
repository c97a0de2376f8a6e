using UnityEngine;

/// <summary>
/// A housed unit dances while its club or house throws a party, then goes back to idle.
/// Units don't register it themselves: StartDancing lends it the slot and OnEnd gives the slot back.
/// </summary>
public class UnitState_Dancing : UnitState
{
	public static readonly int instanceId = StateId.Idle_Home;

	private UnitState replacedState;

	public UnitState_Dancing(DEObject_Unit owner, UnitState replacedState) : base(owner)
	{
		this.replacedState = replacedState;
	}

	public static bool StartDancing(DEObject_Unit unit)
	{
		if (!(unit.stateMachine.GetState(instanceId) is UnitState_Dancing))
		{
			unit.stateMachine.RegisterState(new UnitState_Dancing(unit, unit.stateMachine.GetState(instanceId)), instanceId);
		}
		return unit.SetState(instanceId);
	}

	public override void OnStart(int previousStateId)
	{
		owner.animPlayer.SetAnim("dance");
	}

	public override void OnEnd(int nextStateId)
	{
		owner.stateMachine.RegisterState(replacedState, instanceId);
	}

	public override void Update()
	{
		if (owner.hitPoints <= 0.0f)
		{
			SetState(UnitStateId.Die);
			return;
		}

		if (owner.house == null || !owner.house.isThereAPartyGoingOn)
		{
			SetState(UnitStateId.Idle);
		}
	}
}
