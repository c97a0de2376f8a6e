/*
 * Plays Jessie's power punch: the special animation plays once per power aura level of the owner,
 * which must be a DEObject_Unit_Jessie. Each play sounds an effect and heals the owner by 8% of
 * maximum hit points. Each frame tagged "do" sets off an explosion around the owner, a camera
 * shake and a destruction aura. After the last play the unit returns to StandIdle.
 */
using System;
using UnityEngine;

public class UnitState_Jessie_PowerPunch : UnitState {
    private Priralin.UISprite lastFrame;
    private int loopsToGo;
    /// <summary>
    /// Counts impacts so that each one widens the explosion radius.
    /// </summary>
    private int loopsDone;

    public UnitState_Jessie_PowerPunch(DEObject_Unit owner) : base(owner) {
    }

    public override void OnStart(int previousState) {
        base.OnStart(previousState);

        lastFrame = null;
        loopsToGo = (owner as DEObject_Unit_Jessie).GetPowerAuraLevel()-1;
        PlayEffects();

        loopsDone = 0;
        AudioManager.Play("game_special_attack_start");
    }

    private void PlayEffects() {
        string sfx = "jessie_powerpunch";
        // Plays before the last one use the pre sound; the final play uses the full punch sound.
        if (loopsToGo > 0) {
            sfx = "jessie_power_punch_pre";
        }
        AudioManager.Play(sfx, owner.position2D);

        owner.animPlayer.SetAnim("special", false);
        owner.Heal(owner.spreadsheet.maxHitpoints * 0.08f, Vector3.zero, owner);
    }

    public override void Update() {
        if (owner.hitPoints <= 0.0f) {
            SetState((int)StateType.Dead);
            return;
        }

        // The last frame is handled before the tag check and returns, so a "do" tag on the last
        // frame would not fire.
        if (owner.animPlayer.isInLastFrame) {
            if (loopsToGo > 0) {
                loopsToGo--;
                owner.animPlayer.SetFrameNumber(0);
                PlayEffects();
            }
            else {
                SetState((int)StateType.StandIdle);
            }

            return;
        }

        Priralin.UISprite curFrame = owner.animPlayer.GetCurrentFrame();
        // Fires once per frame change, not on every update that a tagged frame stays on screen.
        if (lastFrame != curFrame && curFrame.tags != null && curFrame.tags.Contains ("do")) {
            DoImpact();
        }
        lastFrame = curFrame;
    }

    private void DoImpact() {
        float impactRadius = 1.8f;
        // The radius grows by 0.1 per impact: with aura level 3 the three impacts use 1.8, 1.9 and
        // 2.0.
        impactRadius += 0.1f * loopsDone;
        loopsDone++;

        float damage = owner.spreadsheet.damagePerAttack * 5.0f;
        int damageType = (owner.friendly ? (int)DEDamageType.Explosion_Friendly : (int)DEDamageType.Explosion_Enemy);
        DEExplosion.Create(owner.world, owner.position2D, damage, impactRadius, "Effects/JessiePowerPunch", "jessie_power_punch_impact", owner.friendly, damageType, owner, true, true, true, 0.0f);
        // loopsToGo was already decremented before the restarted play, so only the final play's
        // impact gets the full 1.0 shake and aura strength; earlier impacts use 0.5.
        RenderObjectManager.CameraShakeEffect(loopsToGo > 0 ? 0.5f : 1.0f, 40.0f, 20.0f, 20.0f);

        DEObject_Aura_Destruction aura = new DEObject_Aura_Destruction(owner, loopsToGo > 0 ? 0.5f : 1.0f, impactRadius);
        aura.SetPosition(owner.position3D);
        owner.world.AddObject(aura);
    }
}
