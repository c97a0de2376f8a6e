/*
 * Missile strike that plays the attack animation and launch sound, lifts the missile to height 100
 * and counts the unit as killed. Each update then lowers it by 0.5 and detonates it once z drops
 * below 1, which happens after 199 updates.
 */
using UnityEngine;

internal class UnitState_Missile_Attack : UnitState
{
	public UnitState_Missile_Attack(DEObject_Unit owner) : base(owner)
	{
	}

	public override void OnStart(int previousState)
	{
		base.OnStart(previousState);
		owner.animPlayer.SetAnim("attack");
		AudioManager.Play("game_missile_launch", owner);
		Vector3 position3D = owner.position3D;
		position3D.z = 100f;
		owner.SetPosition(position3D);
		owner.RegisterKilledUnit();
	}

	public override void Update()
	{
		base.Update();
		Vector3 position3D = owner.position3D;
		position3D.z -= 0.5f;
		owner.SetPosition(position3D);
		if (position3D.z < 1f)
		{
			(owner as DEObject_Unit_Missile).Detonate();
		}
	}
}
