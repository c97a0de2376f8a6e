/*
 * Keeps a jailed unit standing, dancing on a 1% chance, for a random number of updates, then sends
 * it to JailedMove to walk to a new spot.
 */
using Priralin;
using UnityEngine;

public class UnitState_Jailed : UnitState {
    private int cyclesToGo;

    public UnitState_Jailed(DEObject_Unit owner) : base(owner) {
    }

    public override void OnStart(int previousState) {
        owner.animPlayer.SetAnim(owner.world.random.next < 0.01f ? "dance" : "idle");

        cyclesToGo = 200 + (int) (owner.world.random.nextUint % 340);
    }

    public override void Update() {
        base.Update();

        // Post-decrement: with cyclesToGo 200 the switch happens on update 201, so the wait is 201
        // to 540 updates.
        if (cyclesToGo-- <= 0) {
            SetState((int)StateType.JailedMove);
        }
    }
}
