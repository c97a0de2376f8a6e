/// <summary>
/// Distance attack used while retreating. After a timer of 1 plus half a random draw seconds runs
/// out, it switches to state 15 when the animation sits on frame 0. Requests for state 0 are also
/// redirected to 15.
/// </summary>
public class UnitState_RetreatAttack : UnitState_Attack_Distance
{
	public UnitState_RetreatAttack(DEObject_Unit owner) : base(owner)
	{
	}

	public override void OnStart(int previousState)
	{
		base.OnStart(previousState);
		this.timer = 1f + 0.5f * this.owner.world.random.next;
	}

	public override void Update()
	{
		base.Update();
		// Each update counts as 1/60 of a second.
		this.timer -= 0.0166666675f;
		if (this.timer <= 0f && this.owner.animPlayer.GetCurrentFrameNumber() == 0)
		{
			this.SetState(15);
		}
	}

	protected override bool SetState(int stateId)
	{
		if (stateId == 0)
		{
			return base.SetState(15);
		}
		if (stateId == 10)
		{
			return base.SetState(10);
		}
		DEDebug.LogWarning("We don't know how to handle this state with UnitState_RetreatAttack: " + stateId);
		return base.SetState(stateId);
	}

	private float timer;
}
