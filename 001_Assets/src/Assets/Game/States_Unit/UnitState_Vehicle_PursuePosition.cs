/*
 * Vehicle pursuit of a fixed point rather than a unit. targetPosition is zero unless set, and
 * OnStart reads it to find an A* path. A missing path and reaching attack range both lead to state
 * 11. Update passes true to Update_RunOverPedestrians.
 */
using UnityEngine;

public class UnitState_Vehicle_PursuePosition : UnitState_Vehicle_Pursue
{
	public UnitState_Vehicle_PursuePosition(DEObject_Unit owner) : base(owner)
	{
	}

	public override void OnStart(int previousState)
	{
		// base.OnStart is not called, so the parent's wall trimming and its read of targetObject
		// are skipped.
		this.wayPoints = AStarSolver.FindWaypoints_Attack(this.owner.world.navigationGrid, this.owner.position2D, this.targetPosition, false, false, false);
		if (this.wayPoints == null)
		{
			this.SetState(11);
			return;
		}
		Vector2 vel = this.wayPoints[0].GetPosition() - this.owner.position2D;
		this.owner.animPlayer.onlyPerpendicularFacings = true;
		this.owner.animPlayer.SetAnim("move", vel);
		this.initialTargetObjectPosition = this.targetPosition;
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
		(this.owner as DEObject_Vehicle).Update_RunOverPedestrians(true);
	}

	public override bool WithinAttackRangeCallBack()
	{
		this.SetState(11);
		return true;
	}

	public Vector2 targetPosition = Vector2.zero;
}
