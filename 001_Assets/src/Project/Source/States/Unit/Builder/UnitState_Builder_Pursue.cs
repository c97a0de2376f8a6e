/*
 * Drives a builder unit toward a structure to repair, or back to its house. OnStart picks a
 * target, handles the battle-mode detour and the first-tick shortcut, and plans an A* path into
 * wayPoints. Update walks that list from the front at movementPerCycle per tick and hands off to
 * Repair, Idle, Die or removal from the world. FindTarget is used by both methods, so a builder
 * heading home re-plans as soon as a repair job appears.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitState_Builder_Pursue : UnitState
{

	/// <summary>
	/// Filled by OnStart and consumed from the front by Update.
	/// </summary>
	List<Waypoint> wayPoints = null;

	public UnitState_Builder_Pursue(DEObject_Unit owner) : base(owner) {}

	DEObject_Structure FindTarget()
	{
		// Picks the closest structure that is upgrading and that no other builder targets yet. The
		// scan over builders stops at the first null entry.
		DEObject_Structure target = owner.world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_Structure>(owner.position2D, delegate(DEObject_Structure o) {
			if (o == null || (!o.upgrading))
				return false;
			DEObject_Unit_NPC_Builder[] builders = owner.world.GetObjects<DEObject_Unit_NPC_Builder>(null);
			for (int i = 0; builders != null && i < builders.Length && builders[i] != null; i++)
				if (builders[i].targetObject == o)
					return false;
			return true;
		});
		// With no match the unit falls back to its house, so the result is null only when the
		// house is.
		if (target == null)
			target = owner.house;
		return target;
	}

	public override void OnStart(int previousState)
	{
		if (owner.targetObject == null)
			owner.targetObject = FindTarget();

		if (owner.world.battleMode && owner.world.HasAttackingUnits()) {
			// detour to the house first, then go into battle mode
			DEObject_Hutch p = owner.house as DEObject_Hutch;
			if (p != null && p.equippedItems != null && p.equippedItems.ContainsItemOfType<DEItem_BuilderDefense>()) {
				(owner as DEObject_Unit_NPC_Builder).SetBattleMode();
				return;
			}
			owner.targetObject = owner.house;
		} else if (owner.targetObject != null && owner.world.updateCount <= 1) {
			owner.SetPosition(owner.targetObject.position2D);
			SetState((int)E_BuilderState.Build);
			return;
		}

		wayPoints = AStarSolver.FindWaypoints_Attack(owner.world.navigationGrid, owner.position2D, owner.targetObject.position2D, true, true, true);
		Vector2 d = (wayPoints[0].GetPosition() - owner.position2D);
		owner.animPlayer.SetAnim("move", d);
	}

	public override void OnEnd(int nextState)
	{
		wayPoints = null;
	}

	public override void Update()
	{
		if (owner.hitPoints <= 0.0f) {
			SetState((int)E_BuilderState.Die);
			return;
		}
		DEObject_Structure str = owner.targetObject as DEObject_Structure;
		if (str == null || !str.upgrading || str.hitPoints <= 0.0f) {
			if (str != owner.house && !owner.world.battleMode) {
				owner.targetObject = null;	// clear current target object, so that he doesn't repair a dead or completed structure without searching for a new target
				SetState((int)E_BuilderState.Idle);
				return;
			}
		}

		if (str == owner.house && !owner.world.battleMode)	{ // heading to mansion
			DEObject_Structure s = FindTarget();
			if (s != str) {
				owner.targetObject = null;	// clear current target object, so that he doesn't repair a dead or completed structure without searching for a new target
				SetState((int)E_BuilderState.Idle);
				return;
			}
		}

		float frameDistance = owner.spreadsheet.movementPerCycle;
		Vector2 d = wayPoints[0].GetPosition() - owner.position2D;
		// Takes a full step while the waypoint is farther than one step. With movementPerCycle
		// 0.1, a waypoint 0.05 away (0.0025 <= 0.01) is popped instead.
		if (d.sqrMagnitude > frameDistance * frameDistance) {
			d = DEMath.MakeLength(d, frameDistance);
			owner.SetPosition(owner.position2D + d);
		} else {
			wayPoints.RemoveAt(0);
			if (wayPoints.Count == 0) {
				// Reaching the house ends this builder: it leaves the world, frees the hutch's
				// builder slot and is forced dead.
				if (owner.targetObject == owner.house) {
					DEObject_Hutch hutch = owner.house as DEObject_Hutch;
					owner.RemoveFromWorld();	// remove from world before setting builder to null, because we are no longer connected
					hutch.builder = null;
					owner.ForceDead();
					return;
				} else {
					SetState((int)E_BuilderState.Repair);
					return;
				}
			} else {
				int myCell = Map.PositionToTileIndex(owner.position2D);
				// Standing on a nav-grid cell owned by the target counts as arrival, so repair
				// starts before the last waypoint. The house is excluded so that it still ends in
				// the removal branch.
				if (myCell >= 0 && myCell < owner.world.navigationGrid.Length && owner.world.navigationGrid[myCell] == owner.targetObject && owner.world.navigationGrid[myCell] != owner.house) {
					SetState((int)E_BuilderState.Repair);
					return;
				}
				d = wayPoints[0].GetPosition() - owner.position2D;
				if (d.sqrMagnitude > 0.0001f) {
					d = DEMath.MakeLength(d, frameDistance);
					owner.SetPosition(owner.position2D + d);
				}
			}
		}
		owner.animPlayer.UpdateFacing(d);
	}

}
