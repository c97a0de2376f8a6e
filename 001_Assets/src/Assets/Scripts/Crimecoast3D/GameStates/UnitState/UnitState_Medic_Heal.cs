/*
 * Runs a medic's heal on owner.targetObject using the attack animation: each frame tagged "do"
 * drops a health aura at the target's position. A target needs healing when it is a unit with hit
 * points left, not in the Dead state and below full health. The state leaves for MoveToAttack when
 * the target is out of range plus 0.5 or did not need healing at entry. It leaves for StandIdle
 * when healing is no longer needed, for Retreat once a retreat has started, and for Dead when the
 * medic dies.
 */
using System;
using UnityEngine;

public class UnitState_Medic_Heal : UnitState_Attack {
    private Priralin.UISprite lastFrame;

    public UnitState_Medic_Heal(DEObject_Unit owner) : base(owner) {
    }

    public override void OnStart(int previousState) {
        base.OnStart(previousState);

        if (!TargetNeedsHealing()) {
            SetState((int)StateType.MoveToAttack);
            return;
        }

        lastFrame = null;
        owner.animPlayer.SetAnim("attack", owner.targetObject.position2D - owner.position2D);

        // The sound name is built from the target's objectTypeId.
        AudioManager.Play("healed_" + owner.targetObject.objectTypeId, owner.targetObject);
    }

    private bool TargetNeedsHealing() {
        DEObject_Unit targetObjectAsUnit = owner.targetObject as DEObject_Unit;
        return targetObjectAsUnit != null && targetObjectAsUnit.hitPoints > 0 && targetObjectAsUnit.stateMachine.currentStateId != (int)StateType.Dead && !targetObjectAsUnit.IsHealthFull();
    }

    public override void Update() {
        if (owner.hitPoints <= 0.0f) {
            SetState((int)StateType.Dead);
            return;
        }
        // The need for healing is rechecked only on frame 0, so an animation already under way
        // plays to its end even if the target is full.
        if (owner.animPlayer.GetCurrentFrameNumber() == 0 && !TargetNeedsHealing()) {
            SetState((int)StateType.StandIdle);
            return;
        }

        if (owner != null && owner.world != null && owner.world.retreatStarted) {
            SetState((int)StateType.Retreat);
            return;
        }

        // Range is measured to the closest point of the target's shape, with 0.5 of slack beyond
        // the attack range.
        float attackRange = owner.ComputeAttackRange() + 0.5f;
        Vector2 tp = owner.targetObject.shape.ClosestPoint(owner.position2D) - owner.position2D;
        if (tp.sqrMagnitude > attackRange * attackRange) {
            SetState((int)StateType.MoveToAttack);
            return;
        }

        Priralin.UISprite curFrame = owner.animPlayer.GetCurrentFrame();
        // Auras spawn once per frame change, so a tagged frame held for several updates heals only
        // once.
        if (lastFrame != curFrame) {
            string infoTags = owner.animPlayer.GetCurrentFrame().tags;
            if (infoTags != null && infoTags.Contains("do")) {
                int healingPower = owner.spreadsheet.healingPerCycle;
                DEObject_Aura_Health health = new DEObject_Aura_Health(owner, 0.3f, healingPower);

                health.SetPosition(owner.targetObject.position3D);
                owner.world.AddObject(health);
            }
        }
        lastFrame = curFrame;

        owner.animPlayer.UpdateFacing(tp);
    }
}
