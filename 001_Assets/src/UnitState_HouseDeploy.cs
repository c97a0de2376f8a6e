/*
 * Walks a unit out of its house by pursuing a single waypoint placed just outside the house shape,
 * and switches to state 0 once in range. A unit with no house goes straight to state 0.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnitState_HouseDeploy : UnitState_Pursue
{
	public UnitState_HouseDeploy(DEObject_Unit owner) : base(owner)
	{
	}

	public override void OnStart(int previousState)
	{
		DEObject_UnitStorage house = owner.house;
		if (house == null)
		{
			base.SetState(0);
			return;
		}
		this.targetPosition = owner.position2D;
		// Each step moves the point 0.5 along y with a random x offset, repeating until the point
		// no longer lies inside the house shape.
		do
		{
			this.targetPosition += new Vector3(-0.25f + owner.world.random.next * 0.5f, 0.5f, 0f);
		}
		while (house.shape.Contains(new FShape_Point(this.targetPosition)));
		this.wayPoints = new List<Waypoint>();
		this.wayPoints.Add(new Waypoint(this.targetPosition));
		Vector2 direction = this.wayPoints[0].GetPosition() - owner.position2D;
		owner.animPlayer.SetAnim("move", direction);
		owner.targetObject = null;
		this.initialTargetObjectPosition = this.targetPosition;
	}

	public override void Update()
	{
		this.Update_Pursue();
	}

	public override bool WithinAttackRangeCallBack()
	{
		base.SetState(0);
		return true;
	}

	private Vector3 targetPosition;
}
