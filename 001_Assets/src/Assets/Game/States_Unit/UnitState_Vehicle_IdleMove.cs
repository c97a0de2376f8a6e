/*
 * Drives a vehicle's idle wander. OnStart picks a random road, gets an A* path to it and starts
 * the move animation; with no path it falls back to state 0. Each Update first asks
 * Update_WaitForOtherUnits whether another unit blocks the current or next tile. While blocked,
 * the vehicle holds still, sounds a horn (at most once per 20 seconds across all vehicles) and
 * picks a new route after about nine seconds. Otherwise it steps movementPerCycle toward the first
 * waypoint, dropping waypoints as it reaches them. It returns to state 0 at the path's end, on a
 * wall tile or with no path.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnitState_Vehicle_IdleMove : UnitState
{
	public UnitState_Vehicle_IdleMove(DEObject_Unit owner) : base(owner)
	{
	}

	public override void OnStart(int previousState)
	{
		this.movementPerCycle = this.owner.spreadsheet.movementPerCycle;
		Vector3 target;
		UnitState_Vehicle_IdleMove.SelectNewIdleTargetPosition(this.owner, out target);
		this.wayPoints = AStarSolver.FindWaypoints_Attack(this.owner.world.navigationGrid, this.owner.position2D, target, false, false, false);
		if (this.wayPoints != null)
		{
			Vector2 vel = this.wayPoints[0].GetPosition() - this.owner.position2D;
			this.owner.animPlayer.SetAnim("move", vel);
			return;
		}
		this.SetState(0);
	}

	public static void SelectNewIdleTargetPosition(DEObject_Unit owner, out Vector3 pos)
	{
		int roadCount = owner.world.CountObjectsOfType<DEObject_Road>();
		if (roadCount == 0)
		{
			DEDebug.LogError("No roads in this city?");
			pos = Vector2.zero;
			return;
		}
		// Indexes roads by nextUint modulo the road count; for example, 7 roads and nextUint 23
		// pick road 2.
		pos = owner.world.GetNTHObjectOfType<DEObject_Road>((int)(owner.world.random.nextUint % (long)roadCount)).position2D;
	}

	public override void OnEnd(int nextState)
	{
		this.wayPoints = null;
		this.waitForUnitTimer = 0f;
	}

	/// <summary>
	/// Returns true when this update must not move. Another vehicle on the current tile clears the
	/// wait and returns false. Any other unit on the current or next tile starts the timer at 1 and
	/// adds 1/60 per update. Past 10, that is after about 540 blocked updates, the vehicle picks a
	/// new route.
	/// </summary>
	private bool Update_WaitForOtherUnits()
	{
		int currentTile = Map.PositionToTileIndex(this.owner.position2D);
		// -1 stands for "no next tile" when only one waypoint remains.
		int nextTile = (this.wayPoints.Count > 1) ? Map.PositionToTileIndex(this.wayPoints[1].position) : -1;
		for (int i = 0; i < this.owner.world.UnitCount(); i++)
		{
			DEObject_Unit unitByIndex = this.owner.world.GetUnitByIndex(i);
			if (unitByIndex != null && unitByIndex != this.owner)
			{
				int unitTile = Map.PositionToTileIndex(unitByIndex.position2D);
				if (unitTile == currentTile || unitTile == nextTile)
				{
					if (unitByIndex is DEObject_Vehicle && unitTile == currentTile)
					{
						this.waitForUnitTimer = 0f;
						return false;
					}
					if (this.waitForUnitTimer <= 0f)
					{
						if ((DE.serverNow - UnitState_Vehicle_IdleMove.lastPlayedHornSound).TotalSeconds > 20.0)
						{
							AudioManager.Play("car_horn", this.owner);
							UnitState_Vehicle_IdleMove.lastPlayedHornSound = DE.serverNow;
						}
						this.waitForUnitTimer = 1f;
					}
					this.waitForUnitTimer += 0.0166666675f;
					if (this.waitForUnitTimer > 10f)
					{
						this.waitForUnitTimer = 0f;
						// Re-running OnStart repeats the road choice and path search, so a long
						// block sends the vehicle to a new destination.
						this.OnStart(this.owner.stateMachine.currentStateId);
					}
					return true;
				}
			}
		}
		// Once the blocker has gone, waiting continues for at most about 2 more seconds: the timer
		// is clamped to 2 and then loses 1/60 per update.
		if (this.waitForUnitTimer > 0f)
		{
			this.waitForUnitTimer = DEMath.Min(this.waitForUnitTimer, 2f);
			this.waitForUnitTimer -= 0.0166666675f;
			if (this.waitForUnitTimer > 0f)
			{
				return true;
			}
		}
		this.waitForUnitTimer = 0f;
		return false;
	}

	public override void Update()
	{
		// Re-applies the move animation whenever the current animation's name lacks "move".
		if (this.wayPoints != null && this.wayPoints.Count > 0 && !this.owner.animPlayer.currentAnimName.Contains("move"))
		{
			Vector2 vel = this.wayPoints[0].GetPosition() - this.owner.position2D;
			this.owner.animPlayer.SetAnim("move", vel);
		}
		if (this.Update_WaitForOtherUnits())
		{
			return;
		}
		if (this.wayPoints != null)
		{
			int tileIndex = Map.PositionToTileIndex(this.wayPoints[0].position);
			// A wall on the first waypoint's tile ends the wander.
			if (Map.IsValidTileIndex(tileIndex) && this.owner.world.navigationGrid[tileIndex] is DEObject_Wall)
			{
				this.SetState(0);
				return;
			}
		}
		if (this.owner.hitPoints <= 0f)
		{
			this.SetState(10);
			return;
		}
		if (this.wayPoints == null || this.wayPoints.Count == 0)
		{
			this.SetState(0);
			return;
		}
		Vector2 move = this.wayPoints[0].GetPosition() - this.owner.position2D;
		// A waypoint counts as reached when the squared distance is at most 1.1 times
		// movementPerCycle; with movementPerCycle 0.1, that is a distance of about 0.33.
		if (move.sqrMagnitude <= this.movementPerCycle * 1.1f)
		{
			this.wayPoints.RemoveAt(0);
			if (this.wayPoints.Count == 0)
			{
				this.SetState(0);
				return;
			}
		}
		// The step uses the direction measured before any waypoint was removed, while facing
		// follows the new first waypoint.
		move = DEMath.MakeLength(move, this.movementPerCycle);
		this.owner.SetPosition(this.owner.position2D + move);
		this.owner.animPlayer.UpdateFacing(this.wayPoints[0].GetPosition() - this.owner.position2D);
	}

	/// <summary>
	/// Static, so every idle-moving vehicle shares one horn cooldown.
	/// </summary>
	private static DateTime lastPlayedHornSound = DateTime.MinValue;

	private List<Waypoint> wayPoints;

	private float movementPerCycle;

	private float waitForUnitTimer;
}
