/*
 * Walks a unit out of its night club. Starting at the unit's position, it steps one unit along y
 * until the point leaves the club's shape. It snaps that point to its tile centre and uses it as
 * the single waypoint for the inherited pursue logic. The unit goes to state 0 once in range.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnitState_NightClubDeploy : UnitState_Pursue
{
	public const int state = StateId.ClubDeploy - UnitState.GENERIC_USE_1;
	public UnitState_NightClubDeploy(DEObject_Unit owner) : base(owner)
	{
	}

	public override void OnStart(int previousState)
	{
		DEObject_Club club = this.owner.house as DEObject_Club;
		if (club == null)
		{
			DEDebug.LogError("UnitState_NightClubDeploy: Night club not found!");
			this.SetState(0);
			return;
		}
		this.targetPosition = this.owner.position2D;
		// do-while always takes at least one step, even when the start point already lies outside
		// the shape.
		do
		{
			this.targetPosition += new Vector3(0f, 1f, 0f);
		}
		while (club.shape.Contains(new FShape_Point(this.targetPosition)));
		this.targetPosition = Map.TileIndexToCentre(Map.PositionToTileIndex(this.targetPosition));
		this.wayPoints = new List<Waypoint>();
		this.wayPoints.Add(new Waypoint(this.targetPosition));
		Vector2 vel = this.wayPoints[0].GetPosition() - this.owner.position2D;
		this.owner.animPlayer.SetAnim("move", vel);
		this.owner.targetObject = null;
		this.initialTargetObjectPosition = this.targetPosition;
	}

	public override void Update()
	{
		this.Update_Pursue();
	}

	public override bool WithinAttackRangeCallBack()
	{
		this.SetState(0);
		return true;
	}

	private Vector3 targetPosition;
}
