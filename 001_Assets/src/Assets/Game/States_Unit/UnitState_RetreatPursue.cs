/*
 * Moves a unit toward the vehicle in its targetObject and calls the vehicle's Enter once the path
 * runs out. targetObject must be set before OnStart, which plans an A* path and appends the
 * target's current position. On each Update it falls back to state 15 if the target is over 5
 * units away, dead or has drifted off the path's end, or if the path is empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitState_RetreatPursue : UnitState
{
	public UnitState_RetreatPursue(DEObject_Unit owner) : base(owner)
	{
	}

	public override void OnStart(int previousState)
	{
		base.OnStart(previousState);
		this.wayPoints = AStarSolver.FindWaypoints_Attack(this.owner.world.navigationGrid, this.owner.position2D, this.owner.targetObject.position2D, false, false, true);
		if (this.wayPoints == null)
		{
			this.wayPoints = new List<Waypoint>();
		}
		this.wayPoints.Add(new Waypoint(this.owner.targetObject.position2D));
	}

	public override void Update()
	{
		base.Update();
		if (this.owner.hitPoints <= 0f)
		{
			this.SetState(10);
			return;
		}
		// 25 is pursueDistance squared (5 × 5).
		if ((this.owner.targetObject.position2D - this.owner.position2D).sqrMagnitude > 25f || this.owner.targetObject.hitPoints <= 0f || this.wayPoints.Count == 0)
		{
			this.SetState(15);
			return;
		}
		// The last waypoint holds the target's position from OnStart. Drift beyond a squared
		// distance of 0.5 (about 0.71 units) ends the pursuit.
		if ((this.wayPoints[this.wayPoints.Count - 1].position - this.owner.targetObject.position2D).sqrMagnitude > 0.5f)
		{
			this.SetState(15);
			return;
		}
		float speed = this.owner.spreadsheet.movementPerCycle;
		Vector2 move = this.wayPoints[0].GetPosition() - this.owner.position2D;
		if (move.sqrMagnitude > speed * speed)
		{
			move = DEMath.MakeLength(move, speed);
			this.owner.SetPosition(this.owner.position2D + move);
		}
		else
		{
			// Removing the final waypoint means the unit has reached the vehicle.
			this.wayPoints.RemoveAt(0);
			if (this.wayPoints.Count == 0)
			{
				(this.owner.targetObject as DEObject_Vehicle).Enter(this.owner);
				return;
			}
			move = this.wayPoints[0].GetPosition() - this.owner.position2D;
			move = DEMath.MakeLength(move, speed);
			this.owner.SetPosition(this.owner.position2D + move);
		}
		this.owner.animPlayer.UpdateFacing(move);
	}

	public const float pursueDistance = 5f;

	public List<Waypoint> wayPoints;
}
