/*
 * Holds a unit in the idle animation for a random delay before sending it to StandIdle, or to Dead
 * first if its hit points run out.
 */
using Priralin;
using UnityEngine;

public class UnitState_IdleWithDelay : UnitState {
    private float updateCount;

    public UnitState_IdleWithDelay(DEObject_Unit owner) : base (owner) {
    }

    public override void OnStart(int previousState) {
        base.OnStart(previousState);

        owner.animPlayer.SetAnim("idle");

        updateCount = 0.0f;
    }

    public override void Update() {
        if (owner.hitPoints <= 0.0f) {
            SetState((int)StateType.Dead);
            return;
        }

        updateCount++;
        // The limit is re-rolled every update as 60 to 179, so the unit leaves after at least 61
        // and at most 180 updates.
        if (updateCount > 60 + owner.world.random.nextUint % 120) {
            SetState((int)StateType.StandIdle);
        }
    }
}
