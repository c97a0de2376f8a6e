/*
 * Idle state of a cluster bomb beacon that counts updates and, once past a delay, spawns a cluster
 * bomber at the beacon's level aimed at the beacon's position, then removes the beacon.
 */
using UnityEngine;

internal class UnitState_ClusterBombBeacon_Idle : UnitState
{
	public UnitState_ClusterBombBeacon_Idle(DEObject_Unit owner) : base(owner)
	{
	}

	public override void OnStart(int previousState)
	{
		base.OnStart(previousState);
	}

	public override void Update()
	{
		base.Update();
		int spawnDelay = 60;
		DEObject_Unit_ClusterBombBeacon beacon = owner as DEObject_Unit_ClusterBombBeacon;
		if (beacon.demoMode)
		{
			spawnDelay = 400;
		}
		// timer++ compares before incrementing, so the spawn happens on the 62nd update (timer 61
		// > 60), or on the 402nd in demo mode. While inactive is set, the beacon never spawns.
		if (!this.inactive && this.timer++ > spawnDelay)
		{
			DEObject_Unit_Air_Airplane_Propeller_ClusterBomber bomber = DEObjectFactory.Create<DEObject_Unit_Air_Airplane_Propeller_ClusterBomber>("clusterbomber");
			if (bomber != null)
			{
				bomber.demoMode = ((owner as DEObject_Unit_ClusterBombBeacon).demoMode);
				bomber.level = owner.level;
				bomber.RestoreHitpoints();
				owner.world.AddObject(bomber);
				bomber.SetTargetPosition(new Vector3(owner.position3D.x, owner.position3D.y, 2f));
				bomber.SetState(0);
			}
			owner.RegisterKilledUnit();
			owner.RemoveFromWorld();
		}
	}

	public bool inactive;

	private int timer;
}
