/*
 * Hero unit that fires air-to-air missiles and has a volley special ability. The ability is
 * available only when the unit is alive, its timer has reached 60 and the spreadsheet's rage level
 * is above 0. The timer starts full, so a unit with rage can use the ability at once. Activating
 * it resets the timer and enters the volley state. Target choice depends on faction. An
 * enemy-faction unit prefers certain aircraft in attack range, then defensive structures, then any
 * structure. A friendly unit picks the closest living enemy unit that ground units can target.
 */
using Priralin;
using UnityEngine;

/*
	Sylvester hero unit.
*/

public class DEObject_Unit_Sylvester : DEObject_Unit_RangeAttack
{
	// ---------------------------------------------------------------------
	#region Constants

	private const float specialAbilityInterval = 60.0f;															// Seconds

	#endregion

	// ---------------------------------------------------------------------
	#region Instance state

	private float specialAbilityTimer = specialAbilityInterval;
	/// <summary>
	/// Squared attack range, computed on first use. The value -1 marks it as not yet computed.
	/// </summary>
	private float attackRangeSq = -1.0f;
	#endregion

	// ---------------------------------------------------------------------
	#region Life cycle

	public DEObject_Unit_Sylvester()
	{
		_isRangedAttackUnit = true;

		// States
		stateMachine.RegisterState(new UnitState_Pursue_Distance_AvoidVehicles(this), DEObject.stateRegister_pursueDistance);
		stateMachine.RegisterState(new UnitState_DistanceAttackFormation(this, true), DEObject.stateRegister_attackDistanceFormation);
		stateMachine.RegisterState(new UnitState_Attack_Distance(this), DEObject.stateRegister_attackDistance);
		stateMachine.RegisterState(new UnitState_IdleSheltered(this, FindTarget_ClosestEnemyUnit), DEObject_Unit.stateRegister_idleShelteredStorage);
		stateMachine.RegisterState(new UnitState_IdleMove(this), DEObject_Unit.stateRegister_idleMove);
		stateMachine.RegisterState(new UnitState_Idle(this, FindTarget_Sylvester), DEObject.stateRegister_idle);
		stateMachine.RegisterState(new UnitState_IdleWithDelay(this), DEObject_Unit.stateRegister_idleWithDelay);
		stateMachine.RegisterState(new UnitState_Die(this), DEObject.stateRegister_die);
		stateMachine.RegisterState(new UnitState_Defeated(this), DEObject_Unit.stateRegister_defeated);
		stateMachine.RegisterState(new UnitState_Victorious(this), DEObject_Unit.stateRegister_victorious);
		stateMachine.RegisterState(new UnitState_Retreat(this), DEObject_Unit.stateRegister_retreat);
		stateMachine.RegisterState(new UnitState_RetreatAttack(this), DEObject_Unit.stateRegister_retreatAttack);
		stateMachine.RegisterState(new UnitState_RetreatPursue(this), DEObject_Unit.stateRegister_retreatPursue);
		stateMachine.RegisterState(new UnitState_Jailed(this), DEObject_Unit.stateRegister_jailed);
		stateMachine.RegisterState(new UnitState_JailedMove(this), DEObject_Unit.stateRegister_jailedMove);
		// Registers the volley state that ActivateSpecialAbility switches to.
		stateMachine.RegisterState(new UnitState_Sylvester_Volley(this), DEObject_Unit.stateRegister_sylvester_volley);

		// Start state
		this.SetState(UnitState_Idle.kStateID);

		// Other data
		this.powerAuraScaleMultiplier = 1.1f;
	}
	#endregion

	// ---------------------------------------------------------------------
	#region Base class overrides

	public override string objectTypeId { get { return "sylvester"; } }
	public override string spreadsheetName { get { return "Unit_Sylvester"; } }
	public override bool canPopulateDefensiveStructures { get { return false; } }			// Cannot be hosted on a defensive structure.
	public override bool canBeSentToOtherPlayers { get { return false; } }					// Cannot be sent to other players
	public override string specialAbilityTextId { get { return "sylvester_volley"; } }
	public override bool isHero { get { return true; } }

	/// <summary>
	/// Adds a rage-level line to the info grid. In upgrade view with a negative item index, the
	/// line shows the current and next value. Otherwise it shows the current value only.
	/// </summary>
	public override void PopulateInfoGrid(DEObject.PopulateInfoGridDelegate addContentLine, bool forUpgrade, int upgradeItemIndex)
	{
		base.PopulateInfoGrid(addContentLine, forUpgrade, upgradeItemIndex);

		// Level
		if (forUpgrade && (upgradeItemIndex < 0))
		{
			// Gets the next-level value by raising level by one, reading it again, then restoring
			// the level. GetRageLevel must therefore read the spreadsheet for the current level.
			float current = this.GetRageLevel();
			base.level += 1;
			float next = this.GetRageLevel();
			base.level -= 1;

			var upgradeDeltaDelegateInt = DEObject.UpgradeDeltaDelegateInt((int)current, (int)next);
			string p = UIText.Get("sylvester_volley_level");
			addContentLine(p, upgradeDeltaDelegateInt, false);
		}
		else
		{
			string p2 = UIText.Get("sylvester_volley_level");
			// Passes a lambda rather than a string, so the value is re-read each time the line is
			// shown.
			addContentLine(p2, () => this.GetRageLevel().ToString(), false);
		}

		addContentLine(null, null, true);
	}

	// Rage level for the volley ability, read from the spreadsheet.
	public int GetRageLevel()
	{
		// A missing row gives 0, which keeps IsSpecialAbilityAvailable false for good.
		return spreadsheet.GetInt("rage_level", 0);
	}

	// Activates the special ability for this unit.
	public override void ActivateSpecialAbility()
	{
		if (IsSpecialAbilityAvailable())
		{
			// Resetting to 0 makes the ability unavailable again for the next 60 units of timer.
			specialAbilityTimer = 0.0f;
			SetState(UnitState_Sylvester_Volley.kStateID);
		}
		else
		{
			DEDebug.LogError("ActivateSpecialAbility - !IsSpecialAbilityAvailable() (" + objectTypeId + ")");
		}
	}

	// Returns whether or not the special ability is available to use at various times (eg. visible 
	// on the control panel).
	public override bool IsSpecialAbilityAvailable()
	{
		// Example: a timer at 59.99 fails this check even if the unit has rage. One more update
		// brings it to about 60.006, and the check passes.
		return hitPoints > 0.0f && specialAbilityTimer >= specialAbilityInterval && GetRageLevel() > 0;
	}

	// Interval update.
	public override void Update()
	{
		base.Update();
		// Adds 1/60 per update, so the 60-second interval takes 3600 updates. It equals real
		// seconds only at 60 updates per second.
		specialAbilityTimer += 1.0f / 60.0f;
	}

	#endregion

	// ---------------------------------------------------------------------
	#region Working methods

	protected DEObject FindTarget_Sylvester()
	{
		DEObject obj = null;
		// Units with friendly false use the structure-hunting priorities. Friendly units only hunt
		// enemy units.
		if (friendly == false)
		{
			// Priority 1. Air enemies (on range)
			obj = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject>(position2D, IsValidAirFromGroundTarget);

			// Priority 2. Structures with direct attack
			if (obj == null)
			{
				// Each lower priority runs only if the one above found nothing.
				obj = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject>(position2D, FindTargetFuncFavorDefensiveStructure);
			}

			// Priority 3. Any structure (eg. resource, populator, bank...)
			if (obj == null)
			{
				obj = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject>(position2D, FindTargetFunc<DEObject_Structure>);
			}

		}
		else
		{
			// Closest enemy unit
			obj = world.FindClosestNonConnectionObjectMatchingCriteria(
				position2D,
				(DEObject_Unit unit) =>
				(unit != null && !unit.friendly && unit.hitPoints > 0 && unit.isTargetableByGroundUnits)
			);
		}

		return obj;
	}

	public bool IsValidAirFromGroundTarget(DEObject o)
	{
		// Accepts only units of the other faction that are one of three aircraft types and
		// strictly inside attack range.
		var plane = o as DEObject_Unit;

		// Valid targets are all the units from the other faction
		if (plane == null || plane.friendly == friendly) return false;

		// Only attacks certain types
		bool isValid = plane is DEObject_Unit_Air_Airplane_Propeller_ClusterBomber || plane is DEObject_Unit_Air_Airplane_Propeller_Toucan || plane is DEObject_Unit_Air_Airplane_Propeller_Chopper;

		if (!isValid) return false;

		// Is in range
		if (attackRangeSq < 0)
		{
			// Example: an attack range of 5 gives 25. Later calls reuse the value without reading
			// the spreadsheet again.
			attackRangeSq = spreadsheet.attackRange * spreadsheet.attackRange;
		}
		return ((plane.position2D - this.position2D).sqrMagnitude < attackRangeSq);
	}

	public override void DoFire()
	{
		// Target
		var obj = DEObject_Unit_Air_Airplane_AAMissile.Launch(this, targetObject, CalcMissileStartingYaw(), spreadsheet.damagePerAttack, CalcMissileOrigin(), friendly, world);
		// The missile survives ground impact. It gets this unit's faction and starts in the
		// formation state.
		obj.destroyOnGroundImpact = false;
		obj.friendly = friendly;
		obj.SetState(DEObject.stateRegister_attackDistanceFormation);
	}

	private float CalcMissileStartingYaw()
	{
		float yaw;
		// Reads the animation facing as an angle, so the missile leaves in the direction the unit
		// faces.
		animPlayer.FacingToAngle(out yaw);
		return yaw;
	}

	private Vector3 CalcMissileOrigin()
	{
		// The launch point is offset -0.1 along x and 1.0 along z, rotated with the facing, then
		// added to the unit's position.
		Vector3 origin = new Vector3(-0.1f, 0.0f, 1.0f);
		animPlayer.RotateByFacing(ref origin);
		return this.position3D + origin;
	}
	#endregion
}
