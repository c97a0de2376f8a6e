/*
 * Runs a hero shotgun unit with a rage special ability and an item-driven berserk mode. The
 * constructor registers its AI states and starts in Idle; each Update runs the base logic,
 * advances the rage cooldown and checks berserk. Shots are explosions near the target whose damage
 * and effect colour depend on items equipped at its own side's mansion, read once through
 * GetMansion. FindTarget_Biker sends non-friendly bikers at structures and friendly ones at enemy
 * units.
 */
using UnityEngine;

public class DEObject_Unit_Biker : DEObject_Unit_RangeAttack_Shoot
{
	public DEObject_Unit_Biker()
	{
		_isRangedAttackUnit = true;

		stateMachine.RegisterState(new UnitState_Pursue_Distance_AvoidVehicles(this), (int)StateId.Pursue_Distance);
		stateMachine.RegisterState(new UnitState_DistanceAttackFormation(this, true), (int) StateId.AttackFormation_Distance);
		stateMachine.RegisterState(new UnitState_Attack_Distance(this), (int)StateId.Attack_Distance);
		stateMachine.RegisterState(new UnitState_IdleSheltered(this, FindTarget_ClosestEnemyUnit), (int)StateId.Idle_Sheltered);
		stateMachine.RegisterState(new UnitState_IdleMove(this), (int)StateId.Idle_Move);
		stateMachine.RegisterState(new UnitState_Biker_Idle(this, FindTarget_Biker), (int)StateId.Idle);
		stateMachine.RegisterState(new UnitState_IdleWithDelay(this), (int)StateId.Idle_WithDelay);
		stateMachine.RegisterState(new UnitState_Die(this), (int)StateId.Dead);
		stateMachine.RegisterState(new UnitState_Defeated(this), (int)StateId.Defeated);
		stateMachine.RegisterState(new UnitState_Victorious(this), (int)StateId.Victorious);
		stateMachine.RegisterState(new UnitState_Retreat(this), (int) StateId.Retreat);
		stateMachine.RegisterState(new UnitState_RetreatAttack(this), (int) StateId.RetreatAttack);
		stateMachine.RegisterState(new UnitState_RetreatPursue(this), (int) StateId.RetreatPursue);
		stateMachine.RegisterState(new UnitState_Jailed(this), (int)StateId.Jailed);
		stateMachine.RegisterState(new UnitState_JailedMove(this), (int)StateId.JailedMove);
		stateMachine.RegisterState(new UnitState_Biker_Rage(this), (int) StateId.Biker_Rage);
		stateMachine.RegisterState(new UnitState_Biker_Berserk(this), (int) StateId.Biker_Berserk);
		SetState((int) StateId.Idle);

		powerAuraScaleMultiplier = 1.1f;
	}

	public override string objectTypeId
	{
		get
		{
			return "biker";
		}
	}
	
	public override string spreadsheetName
	{
		get
		{
			return "Unit_Biker";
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

	public override void PopulateInfoGrid(PopulateInfoGridDelegate addContentLine, bool forUpgrade, int upgradeItemIndex)
	{
		base.PopulateInfoGrid(addContentLine, forUpgrade, upgradeItemIndex);

		// For an upgrade preview, level is raised by one just long enough to read the next level's
		// value, then restored; the two lines must stay paired. Otherwise a delegate is added that
		// reads the current value each time it is shown.
		if(forUpgrade && upgradeItemIndex < 0)
		{
			int curValue = (int) GetRageLevel();

			level++;
			int newValue = (int) GetRageLevel();
			level--;

			addContentLine(Priralin.UIText.Get("rage_level"), UpgradeDeltaDelegateInt(curValue, newValue));
		}
		else
		{
			addContentLine(Priralin.UIText.Get("rage_level"), () =>
			{
				return "" + GetRageLevel();
			});
		}

		if(forUpgrade && upgradeItemIndex < 0)
		{
			int curValue = (int)GetPowerAuraLevel();

			level++;
			int newValue = (int)GetPowerAuraLevel();
			level--;

			addContentLine(Priralin.UIText.Get("healing_aura_level"), UpgradeDeltaDelegateInt(curValue, newValue));
		}
		else
		{
			addContentLine(Priralin.UIText.Get("healing_aura_level"), () =>
			{
				return "" + GetPowerAuraLevel();
			});
		}

		addContentLine(null, null, true);
	}

	public int GetRageLevel()
	{
		return spreadsheet.GetInt("rage_level", 0);
	}

	/// <summary>
	/// Time since rage was last used; it starts at the interval of 60 so rage is ready at once, and
	/// Update adds DeltaTime each frame.
	/// </summary>
	private float specialActivityTimer = specialAbilityInterval;
	private const float specialAbilityInterval = 60.0f;

	public override string specialAbilityTextId
	{
		get
		{
			return "biker_rage";
		}
	}

	public override void ActivateSpecialAbility()
	{
		if(IsSpecialAbilityAvailable())
		{
			specialActivityTimer = 0.0f;
			SetState((int) StateId.Biker_Rage);
		}
		else
		{
			DEDebug.LogError("ActivateSpecialAbility - !IsSpecialAbilityAvailable() (" + this.objectTypeId + ")");
		}
	}

	public override bool IsSpecialAbilityAvailable()
	{
		// Rage needs the unit alive, 60 of accumulated time since last use, and a spreadsheet rage
		// level above 0.
		return hitPoints > 0.0f && specialActivityTimer >= specialAbilityInterval && GetRageLevel() > 0;
	}

	public override bool isHero
	{
		get
		{
			return true;
		}
	}

	public override void Update()
	{
		base.Update();
		specialActivityTimer += DEMath.DeltaTime;

		Update_Berserk();
	}

	protected DEObject FindTarget_Biker()
	{
		DEObject closestObject = null;

		if(!friendly)
		{
			// Tries FindTargetFuncFavorDefensiveStructure first, then any structure if that finds
			// nothing.
			closestObject = world.FindClosestNonConnectionObjectMatchingCriteria(position2D, new DEGameState.FindClosestObjectCriteria<DEObject>(FindTargetFuncFavorDefensiveStructure));

			if(closestObject == null)
			{
				closestObject = world.FindClosestNonConnectionObjectMatchingCriteria(position2D, new DEGameState.FindClosestObjectCriteria<DEObject>(FindTargetFunc<DEObject_Structure>));
			}
		}
		else
		{
			closestObject = world.FindClosestNonConnectionObjectMatchingCriteria(position2D, new DEGameState.FindClosestObjectCriteria<DEObject_Unit>
			(
				delegate(DEObject_Unit unit)
				{
					return unit != null && !unit.friendly && unit.hitPoints > 0.0f && unit.isTargetableByGroundUnits;
				}
			));
		}

		return closestObject;
	}

	static private DEGameState.FindClosestObjectCriteria<DEObject_Unit> bkc = delegate(DEObject_Unit unit) { return unit != null && unit.friendly && unit.hitPoints > 0.0f && unit.isTargetableByGroundUnits; };
	
	public override void DoFire()
	{
		DoFire(targetObject.position3D);
	}

	public void DoFire(Vector3 targetPosition)
	{
		// A friendly biker with rage ready spends this attack on entering Biker_Rage instead of
		// shooting.
		if(friendly && IsSpecialAbilityAvailable())
		{
			ActivateSpecialAbility();
			return;
		}

		int fireEffectLevel = friendly ? 2 : 5;

		float damage = CalcDamagePerAttack(targetObject);
		float damageRadius = 1.5f;

		Vector3 pos = targetPosition;
		Vector3 dir = targetPosition - position3D;

		float dist = dir.magnitude;

		// Beyond 2 units, the blast is pulled 1 unit back toward the biker along the shot line: a
		// target 6 units away gives a blast 5 units out. Nearer targets are hit at their own
		// position.
		if(dist > 2.0f)
		{
			dir *= (1.0f / dist);
			pos = position3D + dir * (dist - 1.0f);
		}

		float extraDamageAgainstEverything = GetExtraDamageAgainstEverything();
		float extraDamageAgainstCharacters = GetExtraDamageAgainstCharacters();

		string effectName = "Effects/ShotgunSingleShot";

		// Blue takes priority for the effect colour, but both bonuses still apply:
		// everything-damage scales the base damage, and character damage goes to
		// DEExplosion.Create as its last argument.
		if(extraDamageAgainstEverything > 0.0f)
		{
			effectName = "Effects/ShotgunSingleShot.Blue";
		}
		else if(extraDamageAgainstCharacters > 0.0f)
		{
			effectName = "Effects/ShotgunSingleShot.Green";
		}

		RenderObjectManager.Create3DEffectWithDirection(effectName, pos, dir);
		DEExplosion.Create(world, pos, damage * (1.0f + extraDamageAgainstEverything), damageRadius, null, null, friendly, fireEffectLevel, this, false, true, true, extraDamageAgainstCharacters);
	}

	/// <summary>
	/// -1 means not yet computed; the first call settles it to the item's bonus or 0, so the
	/// mansion's items are read once per biker.
	/// </summary>
	private float _GetExtraDamageAgainstCharacters = -1.0f;

	private float GetExtraDamageAgainstCharacters()
	{
		if(_GetExtraDamageAgainstCharacters < 0.0f)
		{
			_GetExtraDamageAgainstCharacters = 0.0f;

			var mansion = GetMansion();

			if(mansion != null && mansion.equippedItems != null)
			{
				var bad = mansion.equippedItems.GetFirstItemOfType<DEItem_HeroWeapon_ArmorPiercingPellets_1>();

				if(bad != null)
				{
					_GetExtraDamageAgainstCharacters = bad.additionalDamage;
				}
			}
		}

		return _GetExtraDamageAgainstCharacters;
	}

	private float _GetExtraDamageAgainstEverything = -1.0f;

	private float GetExtraDamageAgainstEverything()
	{
		if(_GetExtraDamageAgainstEverything < 0.0f)
		{
			_GetExtraDamageAgainstEverything = 0.0f;

			var mansion = GetMansion();

			if(mansion != null && mansion.equippedItems != null)
			{
				var bad = mansion.equippedItems.GetFirstItemOfType<DEItem_HeroWeapon_BadBluePellets_1>();

				if(bad != null)
				{
					_GetExtraDamageAgainstEverything = bad.additionalDamage;
				}
			}
		}

		return _GetExtraDamageAgainstEverything;
	}

	private DEObject_Mansion GetMansion()
	{
		DEObject_Mansion mansion = null;

		// Friendly bikers use the world's mansion and others the attacker's, so each side reads
		// its own equipped items.
		if(friendly)
		{
			if(world != null)
			{
				mansion = world.RetrieveFirst<DEObject_Mansion>();
			}
		}
		else
		{
			if(world != null && world.attacker != null)
			{
				mansion = world.attacker.RetrieveFirst<DEObject_Mansion>();
			}
		}

		if(mansion == null)
		{
			DEDebug.LogError("GetMansion - mansion is null");
		}

		return mansion;
	}

	private DEItem_Berserk berserk;
	private bool initialisedBerserk = false;

	private void Update_Berserk()
	{
		if(!initialisedBerserk)
		{
			var mansion = GetMansion();

			if(mansion != null && mansion.equippedItems != null)
			{
				this.berserk = mansion.equippedItems.GetFirstItemOfType<DEItem_Berserk>();
			}
	
			initialisedBerserk = true;
		}

		// The lookup runs only once, so a biker without a berserk item never gets past this point.
		if(this.berserk == null || stateMachine == null)
		{
			return;
		}

		// The timer runs down only outside Berserk and Rage, so time spent in those states does
		// not count toward the next berserk.
		if(stateMachine.currentStateId != (int)StateId.Biker_Berserk && stateMachine.currentStateId != (int)StateId.Biker_Rage)
		{
			this.berserkTimer -= DEMath.DeltaTime;
		}

		// Berserk starts only from Attack_Distance; berserkTimer starts at 0, so the first one
		// comes as soon as the biker attacks, and later ones wait berserkInterval of other time.
		if(this.berserkTimer <= 0.0f && stateMachine.currentStateId == (int)StateId.Attack_Distance)
		{
			stateMachine.SetState((int)StateId.Biker_Berserk);
			this.berserkTimer = berserk.berserkInterval;
		}
	}

	private float berserkTimer = 0.0f;
}
