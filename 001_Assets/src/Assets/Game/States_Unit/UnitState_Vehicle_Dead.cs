/*
 * Handles vehicle destruction. On entry it plays the effect, sound and die animation, marks the
 * unit dead, unloads every carried unit and registers the kill. After 100 updates it removes the
 * vehicle from the world.
 */
using UnityEngine;

public class UnitState_Vehicle_Dead : UnitState
{
	public UnitState_Vehicle_Dead(DEObject_Unit owner) : base(owner)
	{
	}

	public override void OnStart(int previousState)
	{
		RenderObjectManager.CreatePrefabEffect("Effects/VehicleDestroyed", this.owner.position3D, 0.4f, true);
		AudioManager.Play("game_vehicle_destroyed", this.owner);
		this.owner.animPlayer.SetAnim("die");
		this.owner.ForceDead();
		int nextState = 0;
		// Passengers of a vehicle that was in state 15, 16 or 17 go to state 15; all others go to
		// state 0.
		if (previousState == 15 || previousState == 17 || previousState == 16)
		{
			nextState = 15;
		}
		DEObject_Vehicle vehicle = this.owner as DEObject_Vehicle;
		if (vehicle != null)
		{
			// The loop ends only when DeployUnit has removed every unit from carriedUnits, one per
			// call.
			while (vehicle.carriedUnits.Count > 0)
			{
				DEObject_Unit unit = vehicle.DeployUnit(true);
				unit.SetState(nextState);
			}
			if (this.owner != null && this.owner.world != null && this.owner.world.battleEndedConditionReached)
			{
				this.owner.world.SetUnitsBattleEndedState();
			}
		}
		this.owner.RegisterKilledUnit();
	}

	public override void Update()
	{
		this.deadUpdateCount++;
		if (this.deadUpdateCount >= 100)
		{
			this.owner.RemoveFromWorld();
		}
	}

	public int deadUpdateCount;
}
