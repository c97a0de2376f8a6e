/// <summary>
/// Defeated state that plays the idle animation starting from a frame drawn from the world's random
/// generator, and does nothing on update.
/// </summary>
public class UnitState_Defeated : UnitState
{
	public UnitState_Defeated(DEObject_Unit owner) : base(owner)
	{
	}

	public override void OnStart(int previousState)
	{
		owner.animPlayer.SetAnim("idle");
		owner.animPlayer.SetFrameNumber((int)((long)(ulong)owner.world.random.nextUint % (long)((ulong)owner.animPlayer.GetCurrentAnimTotalFrames())));
	}

	public override void Update()
	{
	}
}
