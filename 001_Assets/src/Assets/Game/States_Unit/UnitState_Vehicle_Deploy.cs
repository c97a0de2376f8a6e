/// <summary>
/// Vehicle unloading state: it plays the open animation, adding a brake sound when coming from
/// state 6. It releases one carried unit every 20 updates while the battle has not ended, and
/// switches to state 10 at zero hit points.
/// </summary>
internal class UnitState_Vehicle_Deploy : UnitState
{
	public UnitState_Vehicle_Deploy(DEObject_Unit owner) : base(owner)
	{
	}

	public override void OnStart(int previousState)
	{
		base.OnStart(previousState);
		if (previousState == 6)
		{
			AudioManager.Play("game_vehicle_brake", this.owner);
		}
		this.owner.animPlayer.SetAnim("open");
		this.counter = 0;
	}

	public override void Update()
	{
		base.Update();
		if (this.owner.hitPoints <= 0f)
		{
			this.SetState(10);
			return;
		}
		DEObject_Vehicle vehicle = this.owner as DEObject_Vehicle;
		// Because counter starts at 0, the post-increment test fires on the first update and then
		// every 20th.
		if (this.counter++ % 20 == 0 && vehicle != null && vehicle.carriedUnits != null && vehicle.carriedUnits.Count > 0 && vehicle.world != null && !vehicle.world.battleEndedConditionReached)
		{
			vehicle.DeployUnit(true);
			if (vehicle.world != null && vehicle.world.battleEndedConditionReached)
			{
				vehicle.world.SetUnitsBattleEndedState();
			}
		}
	}

	private int counter;
}
