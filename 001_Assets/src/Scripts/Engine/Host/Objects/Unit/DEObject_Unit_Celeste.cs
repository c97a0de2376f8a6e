/*
 * Celeste is a ranged hero character whose behaviour runs through a state machine filled in the
 * constructor, with a power-aura special ability on a cooldown. The cooldown timer grows by a
 * fixed 1/60 per Update call and is reset when the ability fires. Using the ability also needs hit
 * points above zero and a positive power-aura level from the spreadsheet. Damage per attack is
 * scaled by bonuses from hero weapons equipped in the mansion found by GetMansion, and these
 * bonuses are cached on first use, as is the weapon tint colour.
 */
using Priralin;
using UnityEngine;

public class DEObject_Unit_Celeste : DEObject_Unit_Character
{
    /// <summary>
    /// Cooldown length in the units the timer counts: at 1/60 per Update, 30 units take 1800 Update
    /// calls.
    /// </summary>
    const float specialAbilityInterval = 30f;

    /// <summary>
    /// Starts at the full interval, so the ability can be used right after spawning if the other
    /// conditions in IsSpecialAbilityAvailable hold.
    /// </summary>
    float specialActivityTimer = specialAbilityInterval;

    /// <summary>
    /// Cached bonus against characters; a negative value means not yet computed, so the first
    /// GetExtraDamageAgainstCharacters call looks it up and stores 0 or the sword's value.
    /// </summary>
    float _GetExtraDamageAgainstCharacters = -1f;
    /// <summary>
    /// Same lazy cache scheme, for the bonus that applies to every target.
    /// </summary>
    float _GetExtraDamageAgainstEverything = -1f;

    public DEObject_Unit_Celeste()
    {
        _isRangedAttackUnit = true;

        this.stateMachine.RegisterState(new UnitState_Pursue_Melee(this), UnitStateId.PursueMelee);
        this.stateMachine.RegisterState(new UnitState_Attack_Melee_Celeste(this), UnitStateId.AttackMelee);
        this.stateMachine.RegisterState(new UnitState_IdleMove(this), UnitStateId.IdleMove);
        // The Idle state's target finder favours structures, while the sheltered idle state below
        // looks for the closest enemy unit.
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
        // The power aura is registered under the generic SpecialAbilityTrigger id, which
        // ActivateSpecialAbility switches to.
        this.stateMachine.RegisterState(new UnitState_Celeste_PowerAura(this), UnitStateId.SpecialAbilityTrigger);

        // All states are registered before this call, so the Idle id resolves to a registered
        // state.
        this.SetState(UnitStateId.Idle);

        this.powerAuraScaleMultiplier = 1.1f;
    }

    public override string objectTypeId
    {
        get
        {
            return "celeste";
        }
    }

    public override string spreadsheetName
    {
        get
        {
            return "Unit_Celeste";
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
            return "celeste_power_aura";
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

        // Upgrade preview with no specific item: the level is raised by one to read the next
        // level's aura value, then restored. For example, at level 3 the current value is read at
        // 3 and the new value at 4, and the level is back to 3.
        if (forUpgrade && upgradeItemIndex < 0)
        {
            float currentValue = this.GetPowerAuraLevel();
            this.level++;
            float newValue = this.GetPowerAuraLevel();
            this.level--;

            addContentLine(UIText.Get("celeste_power_aura_level"), UpgradeDeltaDelegateInt((int)currentValue, (int)newValue), false);
        }
        else
        {
            // A delegate is passed, so the shown level is read again each time the line is
            // evaluated instead of being fixed now.
            addContentLine(UIText.Get("celeste_power_aura_level"), delegate () { return GetPowerAuraLevel().ToString(); }, false);
        }

        addContentLine(null, null, true);
    }

    public override void ActivateSpecialAbility()
    {
        // If the ability is not available, the only effect is a logged error; the timer and state
        // stay unchanged.
        if (this.IsSpecialAbilityAvailable() == true)
        {
            // Resetting to 0 restarts the cooldown; at 1/60 per Update it takes 1800 updates to
            // reach 30 again.
            this.specialActivityTimer = 0;

            this.SetState(UnitStateId.SpecialAbilityTrigger);
        }
        else
        {
            DEDebug.LogError("Celeste - ActivateSpecialAbility - !IsSpecialAbilityAvailable() (" + this.objectTypeId + ")");
        }
    }

    public override bool IsSpecialAbilityAvailable()
    {
        // All three must hold: the unit is alive, the cooldown has elapsed, and the spreadsheet
        // power-aura level at the current level is above zero.
        return (this.hitPoints > 0 && this.specialActivityTimer >= specialAbilityInterval && GetPowerAuraLevel() > 0);
    }

    public override void Update()
    {
        base.Update();

        // This is a fixed step per call, not elapsed time, so the cooldown counts Update calls.
        // The timer keeps rising past the interval.
        this.specialActivityTimer += 1f / 60f;
    }

    /// <summary>
    /// Returns the Masamune sword's additional damage when the mansion has it equipped, otherwise
    /// 0. The value is cached after the first call, so later equipment changes do not reach this
    /// unit.
    /// </summary>
    float GetExtraDamageAgainstCharacters()
    {
        if (_GetExtraDamageAgainstCharacters < 0)
        {
            // Set to 0 before the lookup so that a missing mansion or sword still counts as
            // computed and the lookup is not repeated.
            _GetExtraDamageAgainstCharacters = 0f;

            DEObject_Mansion mansion = GetMansion();

            if (mansion != null && mansion.equippedItems != null)
            {
                DEItem_HeroWeapon_Masamune_1 sword = mansion.equippedItems.GetFirstItemOfType<DEItem_HeroWeapon_Masamune_1>();

                if (sword != null)
                {
                    _GetExtraDamageAgainstCharacters = sword.additionalDamage;
                }
            }
        }

        return _GetExtraDamageAgainstCharacters;
    }

    /// <summary>
    /// Same cached lookup, but for the Muramasa gun, whose bonus applies to every target.
    /// </summary>
    float GetExtraDamageAgainstEverything()
    {
        if (_GetExtraDamageAgainstEverything < 0)
        {
            _GetExtraDamageAgainstEverything = 0f;

            DEObject_Mansion mansion = GetMansion();

            if (mansion != null && mansion.equippedItems != null)
            {
                DEItem_HeroWeapon_Muramasa_1 gun = mansion.equippedItems.GetFirstItemOfType<DEItem_HeroWeapon_Muramasa_1>();

                if (gun != null)
                {
                    _GetExtraDamageAgainstEverything = gun.additionalDamage;
                }
            }
        }

        return _GetExtraDamageAgainstEverything;
    }

    /// <summary>
    /// Friendly units take the mansion from their own world and other units take it from the
    /// world's attacker. It logs an error and returns null when neither gives one, including when
    /// world is null.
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

    /// <summary>
    /// The multiplier uses the larger bonus, not the sum. With an all-targets bonus of 0.2 and a
    /// character bonus of 0.5, a character target takes 1.5x damage and a structure 1.2x.
    /// </summary>
    public override float CalcDamagePerAttack(DEObject target)
    {
        float newAttack = base.CalcDamagePerAttack(target);

        float multiplier = 1f + DEMath.Max(GetExtraDamageAgainstEverything(), target is DEObject_Unit_Character ? GetExtraDamageAgainstCharacters() : 0f);
        newAttack *= multiplier;

        return newAttack;
    }

    /// <summary>
    /// Once this flag is set, GetWeaponTintColor returns the stored colour without another mansion
    /// lookup.
    /// </summary>
    bool GetWeaponTintColor_hasColor = false;
    Color GetWeaponTintColor_color;

    public Color GetWeaponTintColor()
    {
        if (this.GetWeaponTintColor_hasColor) return this.GetWeaponTintColor_color;

        DEObject_Mansion mansion = GetMansion();

        if (mansion != null && mansion.equippedItems != null)
        {
            DEItem_HeroWeapon_Celeste item = mansion.equippedItems.GetFirstItemOfType<DEItem_HeroWeapon_Celeste>();

            if (item != null)
            {
                this.GetWeaponTintColor_hasColor = true;
                this.GetWeaponTintColor_color = item.weaponColor;
                return this.GetWeaponTintColor_color;
            }
        }

        // With no mansion or no Celeste weapon, the tint falls back to white and is cached, so a
        // weapon equipped later is not applied.
        this.GetWeaponTintColor_hasColor = true;
        this.GetWeaponTintColor_color = Color.white;
        return this.GetWeaponTintColor_color;
    }
}
