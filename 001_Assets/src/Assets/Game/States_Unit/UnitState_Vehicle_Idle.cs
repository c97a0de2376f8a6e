/// <summary>
/// Idle vehicle state. In battle mode it looks for a target and goes to state 6 once one is set.
/// Outside battle mode it waits 2 plus four times a random draw seconds, then goes to state 9. It
/// goes to state 10 at zero hit points.
/// </summary>
internal class UnitState_Vehicle_Idle : UnitState
{
	public const int kStateID = StateId.Idle;
	public UnitState_Vehicle_Idle(DEObject_Unit owner) : base(owner)
	{
	}

	public override void OnStart(int previousState)
	{
		this.timer = -1f;
		this.updateCount = 0;
	}

	public override void Update()
	{
		base.Update();
		// The test is true only on the second update, so the idle animation starts one update
		// late.
		if (this.updateCount++ == 1)
		{
			this.owner.animPlayer.SetAnim("idle");
		}
		if (this.owner.hitPoints <= 0f)
		{
			this.SetState(10);
			return;
		}
		if (this.owner.world.battleMode && this.owner.targetObject == null)
		{
			this.owner.targetObject = (this.owner as DEObject_Vehicle).FindTarget();
		}
		if (!this.owner.world.battleMode)
		{
			if (this.timer > 0f)
			{
				this.timer -= 0.0166666675f;
				if (this.timer <= 0f)
				{
					this.SetState(9);
					return;
				}
			}
			else
			{
				this.timer = this.owner.world.random.next * 4f + 2f;
			}
		}
		if (this.owner.targetObject != null)
		{
			this.SetState(6);
			return;
		}
	}

	public float timer;

	private int updateCount;
}
