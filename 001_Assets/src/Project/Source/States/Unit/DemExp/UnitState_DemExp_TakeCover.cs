/*
 * Moves a demolition unit along its precomputed cover path, stepping movementPerCycle per tick
 * toward the front waypoint. It returns to Idle when the path runs out or the target is gone.
 */
using UnityEngine;

public class UnitState_DemExp_TakeCover : UnitState_Pursue_Melee
{
	public UnitState_DemExp_TakeCover(DEObject_Unit owner) : base(owner)
	{}

	public override void OnStart (int previousState)
	{
		// The list is the unit's coverPath itself, so the trimming and removals below also shorten
		// that path.
		wayPoints = (owner as DEObject_Unit_DemExp).coverPath;
		// remove any points that we're currently ahead of
		if (wayPoints != null)
		{
			float minDist = float.MaxValue;
			int closestId = -1;
			for (int i = 0; i < wayPoints.Count; ++i)
			{
				float dist = (wayPoints[i].position - owner.position2D).sqrMagnitude;
				if (dist < minDist)
				{
					minDist = dist;
					closestId = i;
				}
			}

			// Drops the points before the closest one, then the closest itself if more remain, so
			// the unit heads onward. For example, closest index 2 of 5 leaves 3 points, then 2.
			if (closestId > 0)
				wayPoints.RemoveRange(0, closestId);

			if (wayPoints.Count > 1)
				wayPoints.RemoveAt(0);
		}
	}
	
	public override void Update()
	{
		if (owner.hitPoints <= 0.0f)
		{
			SetState((int)E_UnitMeleeState.Die);
			return;
		}

		if (owner.targetObject == null || owner.targetObject.hitPoints <= 0)
		{
			SetState((int)E_UnitMeleeState.Idle);
			return;
		}

		if (wayPoints == null || wayPoints.Count == 0)
		{
			SetState((int)E_UnitMeleeState.Idle);
			return;
		}

		float frameDistance = owner.spreadsheet.movementPerCycle;
		Vector2 d = wayPoints[0].GetPosition() - owner.position2D;
		if (d.sqrMagnitude > frameDistance * frameDistance)
		{
			d = DEMath.MakeLength(d, frameDistance);
			owner.SetPosition(owner.position2D + d);
		}
		else
		{
			wayPoints.RemoveAt(0);
			if (wayPoints.Count == 0)
			{
				SetState((int)E_UnitMeleeState.Idle);
				return;
			}
			// On reaching a point it steps the full distance toward the next one in the same tick,
			// so no tick passes without movement.
			d = wayPoints[0].GetPosition() - owner.position2D;
			d = DEMath.MakeLength(d, frameDistance);
			owner.SetPosition(owner.position2D + d);
		}
		owner.animPlayer.UpdateFacing(d);
	}
}
