/*
 * Vehicle chase of targetObject. OnStart finds an A* path, cuts it before the first tile holding a
 * wall with hit points left, and starts the move animation and start sound. With no path it goes
 * to the fallback state, 11 unless overridden; if the path is cut to nothing it either attacks or
 * idles. Update runs the inherited pursuit and lets the vehicle run over pedestrians. Speed halves
 * off road.
 */
using UnityEngine;

public class UnitState_Vehicle_Pursue : UnitState_Pursue
{
	/// <summary>
	/// Subclasses can override the state entered when the path search fails.
	/// </summary>
	protected virtual int noWaysPointsFallbackState
	{
		get
		{
			return 11;
		}
	}

	public UnitState_Vehicle_Pursue(DEObject_Unit owner) : base(owner)
	{
	}

	public override void OnStart(int previousStateId)
	{
		base.OnStart(previousStateId);
		this.wayPoints = AStarSolver.FindWaypoints_Attack(this.owner.world.navigationGrid, this.owner.position2D, this.owner.targetObject.position2D, false, false, false);
		if (this.wayPoints == null)
		{
			this.SetState(this.noWaysPointsFallbackState);
			return;
		}
		// Example: in a 5-waypoint path whose third tile holds a standing wall, only the first 2
		// waypoints remain, so the vehicle stops short of the wall.
		for (int i = 0; i < this.wayPoints.Count; i++)
		{
			DEObject_Wall wall = this.owner.world.navigationGrid[Map.PositionToTileIndex(this.wayPoints[i].position)] as DEObject_Wall;
			if (wall != null && wall.hitPoints > 0f)
			{
				this.wayPoints.RemoveRange(i, this.wayPoints.Count - i);
				break;
			}
		}
		if (this.wayPoints.Count == 0)
		{
			// Outside battle mode this goes to state 0. In battle mode the callback switches to
			// state 11 and returns true, so no further state change happens here.
			if (!this.owner.world.battleMode || !this.WithinAttackRangeCallBack())
			{
				this.SetState(0);
			}
			return;
		}
		Vector2 vel = this.wayPoints[0].GetPosition() - this.owner.position2D;
		this.owner.animPlayer.onlyPerpendicularFacings = true;
		this.owner.animPlayer.SetAnim("move", vel);
		this.initialTargetObjectPosition = this.owner.targetObject.position2D;
		string soundName = "game_vehicle_start";
		if (this.owner is DEObject_Vehicle)
		{
			soundName = (this.owner as DEObject_Vehicle).startSoundEffect;
		}
		AudioManager.Play(soundName, this.owner);
	}

	public override void Update()
	{
		this.Update_Pursue();
		DEObject_Vehicle vehicle = this.owner as DEObject_Vehicle;
		if (vehicle != null)
		{
			vehicle.Update_RunOverPedestrians(false);
		}
	}

	protected override float CalcMovementSpeed()
	{
		// Example: movementPerCycle 0.2, speedMultiplier 1, off road and outside a power aura
		// gives 0.2 × 1 × 0.5 × 1 = 0.1.
		float roadFactor = (this.owner as DEObject_Vehicle).IsOnRoad() ? 1f : 0.5f;
		return this.owner.spreadsheet.movementPerCycle * this.speedMultiplier * roadFactor * ((this.owner != null && this.owner.isInPowerAura) ? this.powerAuraSpeedMultiplier : 1f);
	}

	public override bool WithinAttackRangeCallBack()
	{
		this.SetState(11);
		return true;
	}
}
