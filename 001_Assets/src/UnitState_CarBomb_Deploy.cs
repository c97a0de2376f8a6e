/*
 * Deploy state that plays a deploy sound and then detonates the car bomb in place, creating an
 * explosion scaled by the spreadsheet's damagePerAttack, shaking the camera and removing the unit.
 */
using UnityEngine;

internal class UnitState_CarBomb_Deploy : UnitState_Vehicle_Deploy
{
	public UnitState_CarBomb_Deploy(DEObject_Vehicle_CarBomb owner) : base(owner)
	{
	}

	public override void OnStart(int previousState)
	{
		base.OnStart(previousState);
		AudioManager.Play("carbomb_deploy", owner);
		this.explosionTimer = 2f;
	}

	public override void Update()
	{
		// A timer of 2 seconds stepped down by 1/60 runs out after about 120 updates.
		this.explosionTimer -= 0.016666668f;
		if (this.explosionTimer <= 0f && owner.world != null && !owner.world.battleEndedConditionReached)
		{
			DEExplosion.Create(owner.world, owner.position2D, owner.spreadsheet.damagePerAttack, 3.5f, "Effects/CarBombExplode", "carbomb_explode", false, 5, owner, false, true, false, 0f);
			RenderObjectManager.CameraShakeEffect(0.5f, 80f, 5f, 10f);
			AudioManager.Play("game_vehicle_destroyed", owner);
			owner.animPlayer.SetAnim("die");
			owner.ForceDead();
			owner.RegisterKilledUnit();
			owner.RemoveFromWorld();
		}
		base.Update();
	}

	private float explosionTimer;
}
