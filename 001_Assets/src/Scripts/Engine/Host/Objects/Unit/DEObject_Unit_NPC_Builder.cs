/*
 * A character that switches between a builder state set and a battle state set. Each set is
 * installed by clearing the state machine and registering fresh states, and the constructor starts
 * the unit in battle mode. In battle mode the sprite scale eases toward a level-based target on
 * each Update, which also widens the attack range; in builder mode the extra scale snaps back to
 * 1. The first Update installs an audio hook that limits which sounds play during the Build state.
 */
using Priralin;

public class DEObject_Unit_NPC_Builder : DEObject_Unit_NPC
{
    /// <summary>
    /// Extra scale factor added on top of the base sprite scale; 1 means no change.
    /// </summary>
    float _spriteScale = 1f;

    public override string objectTypeId
    {
        get
        {
            return "builder";
        }
    }

    public override string spreadsheetName
    {
        get
        {
            return "Unit_Builder";
        }
    }

    public override float spriteScale
    {
        get
        {
            // Only the difference from 1 is added: with a base of 1.0 and _spriteScale of 1.25,
            // the result is 1.25.
            return base.spriteScale + _spriteScale - 1f;
        }
    }

    public override bool canBeSentToOtherPlayers
    {
        get
        {
            return false;
        }
    }

    public override bool canPopulateDefensiveStructures
    {
        get
        {
            return false;
        }
    }

    public DEObject_Unit_NPC_Builder()
    {
        this.SetBattleMode();
    }

    public override float GetAttackRange()
    {
        // The range grows by the same amount as the scale: a spriteScale of 1.25 adds 0.25.
        return base.GetAttackRange() + this.spriteScale - 1f;
    }
    /// <summary>
    /// Set once the audio hook is installed, so the hook is installed only once per unit.
    /// </summary>
    bool initialisedAudioListener;
    int cycleToAllowPlayingSoundWhenBuilding = 0;
    public override void Update()
    {
        base.Update();

        // initialise audio listeners

        if (this.initialisedAudioListener == false)
        {
            // The C# remainder keeps the dividend's sign. For id 7, -7 % 5 is -2 and the counter
            // starts at -1; for id 5 it starts at 1.
            this.cycleToAllowPlayingSoundWhenBuilding = 1 + (-this.id % 5);


            this.animPlayer.customPlayAudioClipFunc = delegate(string audioId, DEObject o)
            {
                // Outside the Build state every sound plays. Inside it, each sound decrements the
                // counter and plays only when the counter is exactly 0; otherwise the hook returns
                // 0 without playing.
                if (this.stateMachine.currentStateId == UnitStateId.Build)
                {
                    this.cycleToAllowPlayingSoundWhenBuilding--;

                    if (this.cycleToAllowPlayingSoundWhenBuilding != 0)
                    {
                        return 0;
                    }
                }

                return AudioManager.Play(audioId, o);
            };

            this.initialisedAudioListener = true;
        }

        if (this.battleMode)
        {
            // The target scale rises by 0.2/2.4 per level: level 6 gives 1 + 0.5 = 1.5.
            float value = 1 + 0.2f / 2.4f * this.level;

            // Each Update moves 1/60 of the remaining gap, an exponential approach: going from 1.0
            // toward 1.5, the first step gives about 1.0083.
            this._spriteScale += (value - this._spriteScale) * (1f / 60f);
        }
        else
        {
            // Builder mode resets the scale at once, with no easing.
            this._spriteScale = 1f;
        }
    }

    public void SetBuilderMode()
    {
        // Clearing first means no state from the other mode stays registered.
        this.stateMachine.RemoveAllStates();
        this.stateMachine.RegisterState(new UnitState_Builder_Idle(this), UnitStateId.Idle);
        this.stateMachine.RegisterState(new UnitState_Builder_Pursue(this), UnitStateId.PursueMelee);
        this.stateMachine.RegisterState(new UnitState_Builder_IdleMove(this), UnitStateId.IdleMove);
        this.stateMachine.RegisterState(new UnitState_Builder_Build(this), UnitStateId.Build);

        this.stateMachine.RegisterState(new UnitState_Die(this), UnitStateId.Die);
        this.stateMachine.RegisterState(new UnitState_Defeated(this), UnitStateId.Defeated);
        this.stateMachine.RegisterState(new UnitState_Victorious(this), UnitStateId.Victorious);
        this.stateMachine.RegisterState(new UnitState_Retreat(this), UnitStateId.Retreat);
        this.stateMachine.RegisterState(new UnitState_RetreatPursue(this), UnitStateId.RetreatPursue);
        this.stateMachine.RegisterState(new UnitState_Jailed(this), UnitStateId.Jailed);
        this.stateMachine.RegisterState(new UnitState_JailedMove(this), UnitStateId.JailedMove);

        // With battleMode false, Update stops easing the scale and holds it at 1.
        this.battleMode = false;
        // Called after registration, so Idle resolves to the builder idle state.
        this.SetState(UnitStateId.Idle);
    }

    public void SetBattleMode()
    {
        this.stateMachine.RemoveAllStates();
        this.stateMachine.RegisterState(new UnitState_Pursue_Melee(this), UnitStateId.PursueMelee);
        this.stateMachine.RegisterState(new UnitState_Attack_Melee(this), UnitStateId.AttackMelee);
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
        this.stateMachine.RegisterState(new UnitState_Knockback(this), UnitStateId.KnockedBack);

        this.battleMode = true;
        // Battle mode drops the link to the house: the reference is cleared and the id is set to
        // -1.
        this.house = null;
        this.houseId = -1;

        this.SetState(UnitStateId.Idle);
    }

    protected override void Update_CrossHairEffect()
    {
        // no crosshair
    }

    /// <summary>
    /// This initialiser runs before the constructor body, so the constructor's SetBattleMode call
    /// leaves the field true.
    /// </summary>
    bool battleMode = false;
}
