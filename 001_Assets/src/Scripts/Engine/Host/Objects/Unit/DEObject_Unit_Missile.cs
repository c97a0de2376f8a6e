/*
 * A missile unit with three states: Idle, a wait state under AttackMelee and an attack state under
 * AttackDistance. In battle mode, a non-friendly missile is pushed into the wait state on every
 * Update unless it is already in one of the two attack states. Detonation creates an explosion
 * using the unit's damage and attack range, shakes the camera and removes the missile from the
 * world.
 */
using System;
using Priralin;
using UnityEngine;

public class DEObject_Unit_Missile : DEObject_Unit
{
    public DEObject_Unit_Missile()
    {
        this.stateMachine.RegisterState(new UnitState_Missile_Idle(this), UnitStateId.Idle);

        this.stateMachine.RegisterState(new UnitState_Missile_AttackWait(this), UnitStateId.AttackMelee);
        this.stateMachine.RegisterState(new UnitState_Missile_Attack(this), UnitStateId.AttackDistance);

        this.SetState(UnitStateId.Idle);
    }

    public override string objectTypeId
    {
        get
        {
            return "missile";
        }
    }

    public override string spreadsheetName
    {
        get
        {
            return "Unit_Missile";
        }
    }

    public override bool isTargetableByGroundUnits
    {
        get
        {
            return false;
        }
    }

    public override void Update()
    {
        base.Update();

        if (this.world.battleMode && this.friendly == false)
        {
            // Checking both ids keeps the switch from restarting the wait state or cutting short
            // the attack state.
            if (this.stateMachine.currentStateId != UnitStateId.AttackMelee
             && this.stateMachine.currentStateId != UnitStateId.AttackDistance)
            {
                this.SetState(UnitStateId.AttackMelee);
            }
        }
    }

    protected override void VerticalPositionHack()
    {
        // none needed
    }

    public void Detonate()
    {
        this.Detonate(DEExplosion.Flags.DamageFriendlies | DEExplosion.Flags.DamageUnits | DEExplosion.Flags.DamageStructures);
    }

    public void DetonateInSilo()
    {
        // Leaves out DamageFriendlies, unlike Detonate, so a silo detonation does not damage the
        // missile's own side.
        this.Detonate(DEExplosion.Flags.DamageUnits | DEExplosion.Flags.DamageStructures);
    }

    void Detonate(DEExplosion.Flags explosionFlags)
    {
        // Damage is computed with a null target, and the explosion radius is the unit's attack
        // range.
        DEExplosion.Create(this.world, this.position2D, this.CalcDamagePerAttack(null), this.GetAttackRange(), "Effects/MissileExplode", "game_missile_explode", true, (int) explosionFlags, this, false, true);

        RenderObjectManager.CameraShakeEffect(0.5f, 80, 5, 10);

        this.RemoveFromWorld();

        // The UI explode effect and the second camera shake run only when rendering is enabled.
        if (RenderObjectManager.enabled)
        {
            Game.uiSafeArea.CreateAndAddControl("missile_explode_effect");

            RenderObjectManager.CameraShakeEffect(0.5f, 80, 5, 10);
        }
    }
}
