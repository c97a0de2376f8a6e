using UnityEngine;
using Priralin;

public abstract class UnitState_Attack : UnitState {
	protected int breakFromWallAttackCycles = 0;

	public UnitState_Attack(DEObject_Unit owner) : base(owner) {
	}
	
	public override void OnStart(int previousState) {
		base.OnStart(previousState);
		breakFromWallAttackCycles = 0;
	}
	
	// We need to break free from the wall, because while the wall is alive, the state won't stop
	// So I set a max number of cycles while he's attacking a wall
	protected void UpdateBreakFromWallAttack() {
		if (owner.targetObject is DEObject_Wall) {
			breakFromWallAttackCycles++;
			if (breakFromWallAttackCycles>60 && owner.animPlayer.GetCurrentFrameNumber()==owner.animPlayer.GetCurrentAnimTotalFrames()-1) {
				SetState(StateId.Idle);
			}
		}	
	}
}
