/*
 * Vehicle waits with doors open for retreating units: it brakes audibly unless already open. Each
 * update goes to state 10 at zero hit points, or to state 17 once FindUnitToWaitFor returns null.
 */
using UnityEngine;

public class UnitState_Vehicle_RetreatWait : UnitState
{
	public UnitState_Vehicle_RetreatWait(DEObject_Unit owner) : base(owner)
	{
	}

	public override void OnStart(int previousState)
	{
		if (this.owner.animPlayer.currentAnimName != "open")
		{
			AudioManager.Play("game_vehicle_brake", this.owner);
		}
		this.owner.animPlayer.SetAnim("open");
	}

	public override void Update()
	{
		if (this.owner.hitPoints <= 0f)
		{
			this.SetState(10);
			return;
		}
		DEObject_Unit unitToWaitFor = (this.owner as DEObject_Vehicle).FindUnitToWaitFor();
		if (unitToWaitFor == null)
		{
			this.SetState(17);
			return;
		}
	}
}
