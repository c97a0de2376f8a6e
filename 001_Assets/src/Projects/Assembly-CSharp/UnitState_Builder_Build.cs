/*
 * Builder state that works on an upgrading structure and faces it each update. It goes back to
 * Pursue when the target is no longer a live, upgrading structure, or when attackers appear in
 * battle mode without builder defense equipped. It moves to IdleMove after about 100 updates.
 */
using UnityEngine;

public class UnitState_Builder_Build : UnitState {
	int updateCount;
	/// <summary>
	/// Never reset, so the build sound plays only on the first start of this state object.
	/// </summary>
	bool playedBuildSound;
	public UnitState_Builder_Build(DEObject_Unit owner) : base(owner) {
	}

	public override void OnStart(int previousState) {
		// Falls back to the attack animation when SetAnim for "build" returns false.
		if (!owner.animPlayer.SetAnim("build",owner.targetObject.position2D-owner.position2D)) {
			owner.animPlayer.SetAnim("attack",owner.targetObject.position2D-owner.position2D);
		}
		updateCount = 0;
		
		if (!playedBuildSound) {
			AudioManager.Play("game_builder_build", owner.position2D);
			playedBuildSound = true;
		}
	}

	public override void Update() {
		if (owner.hitPoints<=0.0f) {
			SetState(StateId.Dead);
			return;
		}
		
		DEObject_Structure structure = owner.targetObject as DEObject_Structure;
		if (structure==null || !structure.upgrading || structure.hitPoints<=0.0f) {
			// The target is cleared before switching, so the structure is not kept as the target.
			owner.targetObject = null;
			SetState(StateId.Pursue);
			return;
		}
		
		if (owner.world.battleMode && owner.world.HasAttackingUnits()) {
			DEObject_Hutch hutch = owner.house as DEObject_Hutch;
			
			if (hutch!=null && hutch.equippedItems!=null && hutch.equippedItems.ContainsItemOfType<DEItem_BuilderDefense>()) {
				((DEObject_Unit_NPC_Builder)owner).SetBattleMode();
				return;
			} else {
				// Cancelling building because we are under attack
				SetState(StateId.Pursue);	
				return;
			}
		}		
		
		// Post-increment: the switch happens on the update where the count was 101.
		if (updateCount++>100) {
			SetState(StateId.IdleMove);
		}
		Vector2 direction = owner.targetObject.position2D-owner.position2D;
		owner.animPlayer.UpdateFacing(direction);
	}
}
