/*
 * Plays a half-second knockback hop: the unit bounces in z above the height it had on entry while
 * sliding along its last hit direction, then returns to StandIdle.
 */
using Priralin;
using UnityEngine;

public class UnitState_Knockback : UnitState {
    private float timer;
    private float initialZ;
    private const float totalKnockbackTime = 0.5f;

    public UnitState_Knockback(DEObject_Unit owner) : base(owner) {
    }

    public override void OnStart(int previousState) {
        timer = 0.0f;
        initialZ = owner.position3D.z;
        owner.animPlayer.SetAnim("idle");
    }

    public override void Update() {
        if (owner.hitPoints <= 0.0f) {
            SetState((int)StateType.Dead);
            return;
        }

        timer += DEGameState.cycleTime;
        UpdateMoveBack();

        // The height comes from DEMath.BounceFunction over elapsed time and is added to initialZ,
        // so the hop is relative to the starting height.
        float z = DEMath.BounceFunction(timer, 0.25f, 0.7f, 0.4f, 0.4f);
        Vector2 pos = owner.position2D;
        owner.SetPosition(new Vector3(pos.x, pos.y, initialZ + z));
        if (timer > totalKnockbackTime) {
            SetState((int)StateType.StandIdle);
            return;
        }
    }

    private void UpdateMoveBack() {
        // No push when the hit direction is near zero or the unit already stands on an unwalkable
        // spot.
        if (owner.lastHitDirection.sqrMagnitude < 0.001f) {
            return;
        }

        if (!owner.world.IsWalkable(owner.position2D)) {
            return;
        }

        Vector2 dir = owner.lastHitDirection.normalized;
        // Moves 1.5 units per second scaled by the cycle time. A step into an unwalkable spot is
        // dropped, so walls stop the slide.
        dir = dir*1.5f*DEGameState.cycleTime;

        Vector2 target = owner.position2D + dir;
        if (owner.world.IsWalkable(target)) {
            owner.SetPosition(target);
        }
    }
}
