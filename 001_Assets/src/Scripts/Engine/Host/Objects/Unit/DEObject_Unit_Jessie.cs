/*
 * Jessie is a ranged hero character built the same way as Celeste: states registered in the
 * constructor, a power-punch special ability under the generic trigger id, and a cooldown that
 * grows by 1/60 per Update. Using the ability needs hit points, an elapsed cooldown and a positive
 * power-aura level. Both extra-damage hooks return 0, so CalcDamagePerAttack multiplies the base
 * damage by exactly 1.
 */
using Priralin;
using UnityEngine;

public class DEObject_Unit_Jessie : DEObject_Unit_Character
{
    /// <summary>
    /// Cooldown in Update-call units: at 1/60 per call, 500 units need 30000 Update calls.
    /// </summary>
    const float specialAbilityInterval = 500f;

    /// <summary>
    /// Starts full, so the ability can be used as soon as the other conditions hold.
    /// </summary>
    float specialActivityTimer = specialAbilityInterval;

    public DEObject_Unit_Jessie()
    {
        _isRangedAttackUnit = true;

        this.stateMachine.RegisterState(new UnitState_Pursue_Melee(this), UnitStateId.PursueMelee);
        // The attack slot reuses Celeste's melee attack state.
        this.stateMachine.RegisterState(new UnitState_Attack_Melee_Celeste(this), UnitStateId.AttackMelee);
        this.stateMachine.RegisterState(new UnitState_IdleMove(this), UnitStateId.IdleMove);
        this.stateMachine.RegisterState(new UnitState_Idle(this, FindTarget_FavorStructure), UnitStateId.Idle);
        this.stateMachine.RegisterState(new UnitState_IdleSheltered(this, FindTarget_ClosestEnemyUnit), UnitStateId.IdleSheltered);
        this.stateMachine.RegisterState(new UnitState_IdleWithDelay(this), UnitStateId.IdleWithDelay);
        this.stateMachine.RegisterState(new UnitState_Die(this), UnitStateId.Die);
        this.stateMachine.RegisterState(new UnitState_Defeated(this), UnitStateId.Defeated);
        this.stateMachine.RegisterState(new UnitState_Victorious(this), UnitStateId.Victorious);
        this.stateMachine.RegisterState(new UnitState_Retreat(this), UnitStateId.Retreat);
        this.stateMachine.RegisterState(new UnitState_RetreatPursue(this), UnitStateId.RetreatPursue);
        this.stateMachine.RegisterState(new UnitState_Jailed(this), UnitStateId.Jailed);
        this.stateMachine.RegisterState(new UnitState_JailedMove(this), UnitStateId.JailedMove);
        // The power punch is entered through SpecialAbilityTrigger when ActivateSpecialAbility
        // succeeds.
        this.stateMachine.RegisterState(new UnitState_Jessie_PowerPunch(this), UnitStateId.SpecialAbilityTrigger);

        // Every state is registered before the first SetState, so Idle resolves.
        this.SetState(UnitStateId.Idle);

        this.powerAuraScaleMultiplier = 1.1f;
    }

    public override string objectTypeId
    {
        get
        {
            return "jessie";
        }
    }

    public override string spreadsheetName
    {
        get
        {
            return "Unit_Jessie";
        }
    }

    public override bool canPopulateDefensiveStructures
    {
        get
        {
            return false;
        }
    }

    public override bool canBeSentToOtherPlayers
    {
        get
        {
            return false;
        }
    }

    public override string specialAbilityTextId
    {
        get
        {
            return "jessie_power_fist";
        }
    }

    public override bool isHero
    {
        get
        {
            return true;
        }
    }

    public override void PopulateInfoGrid(PopulateInfoGridDelegate addContentLine, bool forUpgrade, int upgradeItemIndex)
    {
        base.PopulateInfoGrid(addContentLine, forUpgrade, upgradeItemIndex);

        // Upgrade preview: the level is raised by one to read the next value and then restored.
        // The label uses the power-fist text id, but the value comes from GetPowerAuraLevel.
        if (forUpgrade && upgradeItemIndex < 0)
        {
            float currentValue = this.GetPowerAuraLevel();
            this.level++;
            float newValue = this.GetPowerAuraLevel();
            this.level--;

            addContentLine(UIText.Get("jessie_power_fist_level"), UpgradeDeltaDelegateInt((int)currentValue, (int)newValue), false);
        }
        else
        {
            // The delegate reads the level again each time the grid evaluates the line.
            addContentLine(UIText.Get("jessie_power_fist_level"), delegate () { return GetPowerAuraLevel().ToString(); }, false);
        }

        addContentLine(null, null, true);
    }

    public override void ActivateSpecialAbility()
    {
        // If the ability is not available, only an error is logged; the timer and state stay
        // unchanged.
        if (this.IsSpecialAbilityAvailable() == true)
        {
            // Restarts the 500-unit cooldown.
            this.specialActivityTimer = 0;

            this.SetState(UnitStateId.SpecialAbilityTrigger);
        }
        else
        {
            DEDebug.LogError("Jessie - ActivateSpecialAbility - !IsSpecialAbilityAvailable() (" + this.objectTypeId + ")");
        }
    }

    public override bool IsSpecialAbilityAvailable()
    {
        // Requires the unit to be alive, the cooldown to have elapsed and the spreadsheet
        // power-aura level to be above zero.
        return (this.hitPoints > 0 && this.specialActivityTimer >= specialAbilityInterval && GetPowerAuraLevel() > 0);
    }

    public override void Update()
    {
        base.Update();

        // This is a step per call, not per elapsed time, and the timer keeps growing past the
        // interval.
        this.specialActivityTimer += 1f / 60f;
    }

    float GetExtraDamageAgainstCharacters()
    {
        return 0;
    }

    float GetExtraDamageAgainstEverything()
    {
        return 0;
    }

    /// <summary>
    /// Friendly units use their own world's mansion and others use the attacker's. It logs an error
    /// and returns null when no mansion is found.
    /// </summary>
    DEObject_Mansion GetMansion()
    {
        DEObject_Mansion mansion = null;

        if (this.friendly && this.world != null)
        {
            mansion = this.world.RetrieveFirst<DEObject_Mansion>();
        }
        else if (this.world != null && this.world.attacker != null)
        {
            mansion = this.world.attacker.RetrieveFirst<DEObject_Mansion>();
        }

        if (mansion == null)
        {
            DEDebug.LogError("GetMansion - mansion is null");
        }

        return mansion;
    }

    public override float CalcDamagePerAttack(DEObject target)
    {
        float newAttack = base.CalcDamagePerAttack(target);

        // Both hooks return 0, so max(0, 0) is 0 and the multiplier is 1, leaving the base damage
        // unchanged.
        float multiplier = 1f + DEMath.Max(GetExtraDamageAgainstEverything(), target is DEObject_Unit_Character ? GetExtraDamageAgainstCharacters() : 0f);
        newAttack *= multiplier;

        return newAttack;
    }
}
