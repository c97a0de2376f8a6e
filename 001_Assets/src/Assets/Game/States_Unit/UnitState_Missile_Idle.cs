/// <summary>
/// Missile idle state: it sets the idle animation on entry and leaves each update to the base
/// state.
/// </summary>
internal class UnitState_Missile_Idle : UnitState
{
	public UnitState_Missile_Idle(DEObject_Unit owner) : base(owner)
	{
	}

	public override void OnStart(int previousState)
	{
		base.OnStart(previousState);
		this.owner.animPlayer.SetAnim("idle");
	}

	public override void Update()
	{
		base.Update();
	}
}
