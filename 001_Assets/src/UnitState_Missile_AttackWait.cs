/*
 * Waiting state that idles the missile and plays a position-selected sound, then switches to state
 * 5 once its timer passes 2 seconds, about 120 updates.
 */
using UnityEngine;

internal class UnitState_Missile_AttackWait : UnitState
{
	public UnitState_Missile_AttackWait(DEObject_Unit owner) : base(owner)
	{
	}

	public override void OnStart(int previousState)
	{
		base.OnStart(previousState);
		owner.animPlayer.SetAnim("idle");
		AudioManager.Play("game_missile_position_selected", owner);
		this.timer = 0f;
	}

	public override void Update()
	{
		base.Update();
		this.timer += 0.016666668f;
		if (this.timer > 2f)
		{
			base.SetState(5);
		}
	}

	private float timer;
}
