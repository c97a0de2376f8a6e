/*
 * Victory dance state. The dance starts at frame nextUint modulo the frame count, so dancing units
 * begin on different frames.
 */
using UnityEngine;

public class UnitState_Victorious : UnitState
{
	public UnitState_Victorious(DEObject_Unit owner) : base(owner)
	{
	}

	public override void OnStart(int previousState)
	{
		this.owner.animPlayer.SetAnim("dance");
		this.owner.animPlayer.SetFrameNumber((int)(this.owner.world.random.nextUint % (long)this.owner.animPlayer.GetCurrentAnimTotalFrames()));
	}

	public override void Update()
	{
	}
}
