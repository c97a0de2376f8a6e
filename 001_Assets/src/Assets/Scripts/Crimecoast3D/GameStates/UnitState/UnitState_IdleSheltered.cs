/*
 * Keeps a housed unit at its slot in owner.house, idling or dancing; ranged units also aim in a
 * random direction from time to time. OnStart snaps the unit to the slot. Each Update first checks
 * that the house still stands and the unit has not been moved off the slot, and drops to StandIdle
 * otherwise. Every 60 updates it asks findTarget for a target and switches to
 * StandDistanceAttackFormation only when that target is within attack range, while a timer
 * alternates the idle and aiming animations.
 */
using System;
using Priralin;
using UnityEngine;

public class UnitState_IdleSheltered : UnitState {
    public delegate DEObject FindTargetFunc();

    /// <summary>
    /// An offset from the house position, not a world position; IsStillSheltered compares against
    /// the house position plus this.
    /// </summary>
    private Vector3 slotPosition = Vector3.zero;
    private FindTargetFunc findTarget;
    private int findTargetLoadBalancer;
    private float timer;
    private bool aiming;

    public UnitState_IdleSheltered(DEObject_Unit owner, FindTargetFunc findTarget) : base(owner) {
        this.findTarget = findTarget;

        if (findTarget == null) {
            DEDebug.LogError("findTarget is null");
        }
    }

    public override void OnStart(int previousState) {
        // Needs owner.house to be set on entry.
        slotPosition = owner.house.GetRelativeIdlePositionForHousedUnit(owner);
        owner.SetPosition(owner.house.position3D + slotPosition);

        SetIdleAnim();
    }

    private bool IsStillSheltered() {
        // Sheltered means the house has hit points left and the unit is within 0.01 (squared
        // 0.0001) of its slot, so any push out of the slot ends the state.
        return owner.house.hitPoints > 0.0f && (owner.house.position3D + slotPosition - owner.position3D).sqrMagnitude < 0.0001f;
    }

    public override void Update() {
        //We're assuming that only player units are SHELTERED.
        //If you get shot out of the shelter, you've got to run from the target.

        if (!IsStillSheltered()) {
            // Casting the 2D position back to Vector3 sets z to 0, which puts the unit on the
            // ground before it goes idle.
            owner.SetPosition((Vector3)owner.position2D);
            SetState((int)StateType.StandIdle);
            return;
        }

        if (owner.hitPoints <= 0.0f) {
            SetState((int)StateType.Dead);
            return;
        }

        findTargetLoadBalancer++;
        // The equality test works because the counter is reset to 0 on the same update it reaches
        // 60.
        if (findTargetLoadBalancer == 60) {
            findTargetLoadBalancer = 0;

            //Making a distinction between whether to pursue a target or not, because of the layout of the Backyard Level.
            DEObject target = findTarget();
            if (target != null) {
                float attackRange = owner.ComputeAttackRange();
                // A target outside attack range is ignored, so the unit stays in its slot instead
                // of pursuing it.
                if ((target.position2D - owner.position2D).sqrMagnitude <= attackRange*attackRange) {
                    owner.targetObject = target;
                    SetState((int)StateType.StandDistanceAttackFormation);
                    return;
                }
            }
        }

        if (aiming) {
            // Pins the attack animation on its first frame, so an aiming unit holds the pose
            // instead of playing the attack through.
            owner.animPlayer.SetFrameNumber(0);
        }

        timer -= DEGameState.cycleTime;
        // Units that are not ranged never switch animation; their timer just keeps falling below
        // zero.
        if (timer <= 0.0f && owner is DEObject_Unit_RangeAttack) {
            // Random chance to
            // 0.4 - aim
            // 0.6 - idle
            if (owner.world.random.next < 0.6f) {
                SetIdleAnim();
            }
            else {
                SetAimingAnim();
            }
        }
    }

    private void SetIdleAnim() {
        string name = "idle";
        if (owner.house != null && owner.house.isThereAPartyGoingOn) {
            name = "dance";
        }

        owner.animPlayer.SetAnim(name);

        // Idle lasts 2 s plus up to 2 s more scaled by random.next before the next roll.
        timer = 2.0f + 2.0f*owner.world.random.next;
        aiming = false;
    }

    private void SetAimingAnim() {
        Vector2 dir = Vector2.zero;
        // Rejects directions shorter than 0.1 (squared 0.01) so the aim animation always gets a
        // usable facing.
        while (dir.sqrMagnitude < 0.01f) {
            dir = new Vector2(-1.0f + 2.0f * owner.world.random.next, -1.0f + 2.0f * owner.world.random.next);
        }

        owner.animPlayer.SetAnim("attack", dir);
        timer = 1.0f + 1.0f*owner.world.random.next;
        aiming = true;
    }
}
