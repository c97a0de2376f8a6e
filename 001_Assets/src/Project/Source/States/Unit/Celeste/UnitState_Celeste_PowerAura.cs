/// <summary>
/// Power aura state for a Celeste unit. On entry it plays the aura sound and animation and spawns
/// an aura object whose first size argument grows with aura level (4.0 at level 0, 5.5 at level 2).
/// Each update it goes to Die at zero hit points, to Retreat for unfriendly units once retreat
/// starts, and otherwise to Idle after about 2 seconds of 1/60 s ticks.
/// </summary>
public class UnitState_Celeste_PowerAura : UnitState
{
	private float timer;
	#region UnitState implementation

	public UnitState_Celeste_PowerAura (DEObject_Unit owner) : base(owner) {}

	public override void OnStart (int previousState)
	{
		base.OnStart (previousState);
		timer = 0.0f;
		AudioManager.Play ("celeste_aura", owner.position2D);
		owner.animPlayer.SetAnim ("aura", true);

		int level = (owner as DEObject_Unit_Celeste).GetPowerAuraLevel();
		DEObject_Aura_Power aura = new DEObject_Aura_Power (owner, 4.0f + 0.75f * level, 3.5f);
		aura.SetPosition (owner.position3D);
		owner.world.AddObject (aura);
	}

	public override void Update ()
	{
		if (owner.hitPoints <= 0.0f)
		{
			SetState((int)E_CelesteState.Die);
			return;
		}

		if (owner.world != null && owner.world.retreatStarted && !owner.friendly)
		{
			SetState((int)E_CelesteState.Retreat);
			return;
		}

		timer += 0.016666668f;
		if (timer > 2.0f)
			SetState((int)E_CelesteState.Idle);
	}
		
	#endregion
}
