/*
 * Walks a unit along a path to the closest map edge and then to an exit point beyond it, fading it
 * out and removing it from the world once only that exit point is left. While it walks, a
 * countdown periodically looks for a living same-side vehicle within 5 units. If one is found, the
 * unit switches to state 17 and the vehicle is put into state 15. OnStart must run before Update,
 * because OnEnd sets wayPoints to null and Update reads it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnitState_Retreat : UnitState
{
	public UnitState_Retreat(DEObject_Unit owner) : base(owner)
	{
	}

	public override void OnStart(int previousState)
	{
		this.owner.targetObject = null;
		this.fadingOutFrames = 0;
		this.ResetLocateVehicleTimer();
		Vector2 edgeTarget;
		Vector2 exitTarget;
		Map.FindClosestEdge(this.owner.position2D, out edgeTarget, out exitTarget);
		// A zero edge target counts as a failed search: the state logs an error and switches to
		// state 10 without building any waypoints.
		if (edgeTarget == Vector2.zero)
		{
			DEDebug.LogError("target is Vector2.zero");
			this.SetState(10);
			return;
		}
		// The last argument is the inverse of vehiclePathfinding, a protected flag this class
		// never sets itself.
		this.wayPoints = AStarSolver.FindWaypoints_Attack(this.owner.world.navigationGrid, this.owner.position2D, edgeTarget, true, true, !this.vehiclePathfinding);
		if (this.wayPoints == null)
		{
			this.wayPoints = new List<Waypoint>();
		}
		// The exit point goes after the pathfinder's waypoints, so the list always has at least
		// one entry.
		this.wayPoints.Add(new Waypoint(exitTarget));
		Vector2 vel = this.wayPoints[0].GetPosition() - this.owner.position2D;
		this.owner.animPlayer.SetAnim("move", vel);
	}

	private void ResetLocateVehicleTimer()
	{
		// Adds a random remainder modulo 10 to 10, so units do not all search on the same frame.
		this.locateVehicleTimer = 10 + (int)this.owner.world.random.nextUint % 10;
	}

	protected virtual void LocateVehicle()
	{
		// Picks the closest vehicle that is alive, on the same side and under 5 units away
		// (squared distance below 25). A null result clears the unit's target.
		DEObject_Vehicle targetObject = this.owner.world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_Vehicle>(this.owner.position2D, delegate(DEObject_Vehicle v)
		{
			if (v == null)
			{
				return false;
			}
			if (v.hitPoints <= 0f)
			{
				return false;
			}
			if (v.friendly == this.owner.friendly)
			{
				if ((v.position2D - this.owner.position2D).sqrMagnitude < 25f)
				{
					return true;
				}
			}
			return false;
		});
		this.owner.targetObject = targetObject;
	}

	/// <summary>
	/// Returns the closest living object within attack range that is not a same-side unit, a wall
	/// or a projectile. Squared distances are compared, so a range of 3 means below 9.
	/// </summary>
	private DEObject FindRetreatTarget()
	{
		float attackRange = this.owner.GetAttackRange();
		DEObject result = this.owner.world.FindClosestNonConnectionObjectMatchingCriteria<DEObject>(this.owner.position2D, delegate(DEObject o)
		{
			if (o.hitPoints <= 0f)
			{
				return false;
			}
			DEObject_Unit unit = o as DEObject_Unit;
			if (unit != null && unit.friendly == this.owner.friendly)
			{
				return false;
			}
			if (o is DEObject_Wall)
			{
				return false;
			}
			if (o is DEObject_Projectile)
			{
				return false;
			}
			bool inRange = (o.position2D - this.owner.position2D).sqrMagnitude < attackRange * attackRange;
			return inRange;
		});
		return result;
	}

	public override void OnEnd(int nextState)
	{
		this.wayPoints = null;
	}

	public override void Update()
	{
		if (this.owner.hitPoints <= 0f)
		{
			this.SetState(10);
			return;
		}
		// One or fewer waypoints means only the exit point remains, so fading starts.
		if (this.wayPoints.Count <= 1)
		{
			this.owner.shouldFadeOut = true;
		}
		// The counter only advances while fading, because of the short-circuit. Removal happens on
		// the frame it reaches 61.
		if (this.owner.shouldFadeOut && ++this.fadingOutFrames > 60)
		{
			this.owner.RemoveFromWorld();
			return;
		}
		if (--this.locateVehicleTimer <= 0)
		{
			this.LocateVehicle();
			if (this.owner.targetObject != null)
			{
				this.SetState(17);
				if (this.owner != null && this.owner.targetObject != null)
				{
					(this.owner.targetObject as DEObject_Vehicle).stateMachine.SetState(15);
				}
				return;
			}
			// Runs only when no vehicle was found, which restarts the countdown.
			this.ResetLocateVehicleTimer();
		}
		if (this.wayPoints.Count == 0)
		{
			return;
		}
		float speed = this.owner.spreadsheet.movementPerCycle;
		Vector2 move = this.wayPoints[0].GetPosition() - this.owner.position2D;
		// A waypoint closer than one step counts as reached and is dropped. The unit then takes a
		// full step toward the next one instead of snapping. For example, at speed 0.5 with a
		// waypoint 0.3 away, it moves 0.5 toward the following waypoint.
		if (move.sqrMagnitude > speed * speed)
		{
			move = DEMath.MakeLength(move, speed);
			this.owner.SetPosition(this.owner.position2D + move);
		}
		else
		{
			this.wayPoints.RemoveAt(0);
			if (this.wayPoints.Count == 0)
			{
				return;
			}
			move = this.wayPoints[0].GetPosition() - this.owner.position2D;
			move = DEMath.MakeLength(move, speed);
			this.owner.SetPosition(this.owner.position2D + move);
		}
		this.owner.animPlayer.UpdateFacing(move);
	}

	public List<Waypoint> wayPoints;

	private int fadingOutFrames;

	private int locateVehicleTimer;

	protected bool vehiclePathfinding;
}
