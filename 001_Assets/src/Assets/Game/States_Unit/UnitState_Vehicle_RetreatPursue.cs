/*
 * Vehicle form of the retreat state: it enables vehicle pathfinding, overrides LocateVehicle to do
 * nothing, and plays the vehicle's start sound.
 */
using UnityEngine;

public class UnitState_Vehicle_RetreatPursue : UnitState_Retreat
{
	public UnitState_Vehicle_RetreatPursue(DEObject_Unit owner) : base(owner)
	{
	}

	protected override void LocateVehicle()
	{
	}

	public override void OnStart(int previousState)
	{
		// The flag is set before base.OnStart so the base start already uses vehicle pathfinding.
		this.vehiclePathfinding = true;
		base.OnStart(previousState);
		string soundName = "game_vehicle_start";
		if (this.owner is DEObject_Vehicle)
		{
			soundName = (this.owner as DEObject_Vehicle).startSoundEffect;
		}
		AudioManager.Play(soundName, this.owner);
	}
}
