/*
 * Runs a 3x3 storage structure that refills itself over time with one housed missile or cluster
 * bomb beacon, and detonates its housed units when destroyed in battle. A "rearm_silo" message
 * pays the cost, sets the end time and moves the silo from Idle to Arming. Update, once that time
 * has passed, or a paid "rearm_now" message then calls FinishRearming, which creates and houses
 * the unit and returns the silo to Idle. Save writes the end time and unit type only while arming,
 * and Restore reads them back with defaults.
 */
using UnityEngine;
using System;

public class DEObject_MissileSilo : DEObject_UnitStorage
{
	private enum State
	{
		Idle,
		Arming
	};


	public const int ClusterBombItemIndex = 0;

	/// <summary>
	/// Factory id of the unit FinishRearming creates, set by ProcessMessage_RearmSilo to "missile"
	/// or "cluster_bomb_beacon"; FixMissileSilosBug fills it in when an arming silo has none.
	/// </summary>
	private string objectTypeIdToRearmWith;
	private State state;
	/// <summary>
	/// Makes the detonation in Update run once per drop to zero hit points; it is cleared again
	/// whenever hit points are above zero.
	/// </summary>
	private bool exploded;
	private DateTime rearmingEndsAt = DateTime.MinValue;

	public DEObject_MissileSilo() : base()
	{
		shape = new FShape_Rect(new Vector2(3f, 3f));
		state = State.Idle;

		_upgradableItems = new DEStructureUpgradableItems(this);
	}

	/// <summary>
	/// Only silos at level 3 or above report as cloakable.
	/// </summary>
	public override bool isCloakable { get { return level >= 3; } }

	public override Vector2 gridArea
	{
		get { return new Vector2(3, 3); }
	}

	public override string objectTypeId { get { return "missile_silo"; } }
	public override string spreadsheetName { get { return "Structure_MissileSilo"; } }

	public bool isRearming { get { return state == State.Arming; } }

	public DECurrencyAmount CalcCostToRearm()
	{
		int costToRearm = spreadsheet.costToRearm;
		return DECurrencyAmount.Create(DECurrencyType.BadBlue, costToRearm, false);
	}

	public DECurrencyAmount CalcCostToRearmNow()
	{
		// With no "costToRearmNow" entry, null is passed on to FromString.
		string costToRearmNow = spreadsheet.GetString("costToRearmNow", null);

		return DECurrencyAmount.FromString(costToRearmNow);
	}

	public override DEObjectData Save()
	{
		DEObjectData data = base.Save();
		if (data != null)
		{
			data.SetInt("state", (int)state);
			// Restore falls back to DateTime.MinValue and null when these keys were not written
			// because the silo was idle.
			if (state == State.Arming)
			{
				data.SetDate("rearmingEndsAt", rearmingEndsAt);
				data.SetString("objectTypeIdToRearmWith", objectTypeIdToRearmWith);
			}
		}
		return data;
	}

	public override bool Restore(DEObjectData data)
	{
		if (!base.Restore(data))
		{
			return false;
		}

		state = (State)data.GetInt("state");
		rearmingEndsAt = data.GetDate("rearmingEndsAt", DateTime.MinValue);
		objectTypeIdToRearmWith = data.GetString("objectTypeIdToRearmWith", null);

		return true;
	}

	public override bool ProcessMessage(DEObjectData message)
	{
		string id = message.GetString("id");
		if (id == "rearm_silo")
		{
			return ProcessMessage_RearmSilo(message);
		}
		else if (id == "rearm_now")
		{
			return ProcessMessage_RearmSiloNow(message);
		}

		return base.ProcessMessage(message);
	}

	private bool ProcessMessage_RearmSilo(DEObjectData message)
	{
		// Requiring Idle and not upgrading stops a second rearm from charging again while one is
		// already running.
		if (state != State.Idle || upgrading == true)
		{
			DEDebug.LogError("Unable to rearm - object not idle.");
			return false;
		}

		DECurrencyAmount cost = CalcCostToRearm();

		if (message.GetBool("forClusterBomb"))
		{
			if (upgradableItems != null)
			{
				// The cluster bomb price is the item's level 1 currency property; without
				// upgradable items the spreadsheet rearm cost stays.
				cost = upgradableItems.GetPropertyCurrencyValue(ClusterBombItemIndex, 1, false);
			}
		}

		cost = DECurrencyAmount.Create(cost.currencyType, cost.amount, false);

		// This check runs before the deduction, so a silo without the cluster bomb upgrade is
		// rejected without being charged.
		if (message.GetBool("forClusterBomb") && upgradableItems.GetCurrentLevel(ClusterBombItemIndex) <= 0)
		{
			DEDebug.LogError("Unable to rearm this with cluster bomb as silo doesn't container cluster bomb upgrade.");
			return false;
		}

		// On failure nothing has changed yet: state, timer and unit type keep their old values.
		if (!world.DeductCurrency(cost, "rearm_silo", "rearm_silo"))
		{
			DEDebug.LogError("Unable to deduct currency!");
			return false;
		}

		// Reset the arming timer
		rearmingEndsAt = world.now.Add(spreadsheet.GetTimeSpan("timeToRearm"));

		if (message.GetBool("forClusterBomb"))
		{
			// Check we have this object!
			if (upgradableItems.GetCurrentLevel(ClusterBombItemIndex) <= 0)
			{
				DEDebug.LogError("Unable to rearm this with cluster bomb as silo doesn't container cluster bomb upgrade.");
				return false;
			}
			objectTypeIdToRearmWith = "cluster_bomb_beacon";
		}
		else
		{
			objectTypeIdToRearmWith = "missile";
		}

		// Rearm!
		state = State.Arming;
		return true;
	}

	private bool ProcessMessage_RearmSiloNow(DEObjectData message)
	{
		if (state != State.Arming)
		{
			DEDebug.LogError("Unable to rearm now - object not re-arming!");
			return false;
		}

		DECurrencyAmount cost = CalcCostToRearmNow();

		if (!world.DeductCurrency(cost, "rearmSilo", "rearmSilo"))
		{
			DEDebug.LogError("Unable to deduct currency to rearm missile now!");
			return false;
		}

		FinishRearming();

		return true;
	}

	public override void Update()
	{
		base.Update();

		// Update the rearming time
		if (state == State.Arming)
		{
			// CompareTo > 0 means strictly after the end time, so an exact match finishes on a
			// later Update.
			if (world.now.CompareTo(rearmingEndsAt) > 0)
			{
				// Rearmed!
				FinishRearming();
			}
		}

		if (hitPoints > 0f)
		{
			exploded = false;
		}
		else if (!exploded && world.battleMode)
		{
			exploded = true;
			// Missile silo exploded!
			// Detonate the missiles housed inside
			for (int i = 0; i < housedUnits.Size(); i++)
			{
				// Ensure the missile is instantiated (eg from a save or due to the restart battle bugfix)
				if (housedUnits.GetAt(i).obj == null)
				{
					housedUnits.GetAt(i).obj = housedUnits.GetAt(i).InstantiateAsUnit();
					housedUnits.GetAt(i).obj.world = world;
					housedUnits.GetAt(i).obj.SetPosition(position3D);
					housedUnits.GetAt(i).obj.friendly = true;
					housedUnits.GetAt(i).obj.house = this;
				}

				DEObject_Unit_Missile missile = housedUnits.GetAt(i).obj as DEObject_Unit_Missile;
				if (missile != null)
				{
					// mark the missile as killed for the purpose of the counter. Only count the deaths once.
					missile.RegisterKilledUnit();

					// trigger a detonation.
					missile.DetonateInSilo();
				}
			}
		}
	}

	private void FinishRearming()
	{
		// Idle is set first, so a failed unit creation still ends the arming cycle, with no unit
		// housed.
		state = State.Idle;

		DEObject_Unit armedObject = DEObjectFactory.Create<DEObject_Unit>(objectTypeIdToRearmWith);
		if (armedObject == null)
		{
			DEDebug.LogErrorWithStackTrace("armedObject is null!");
			return;
		}

		armedObject.level = level;
		// Setting the end time to now makes GetTimeLeftToRearm zero or negative after arming.
		rearmingEndsAt = world.now;

		// Keep a freshly armed beacon inactive while it sits in the silo
		UnitState_ClusterBombBeacon_Idle beaconIdleState = armedObject.stateMachine.GetState(0) as UnitState_ClusterBombBeacon_Idle;
		if (beaconIdleState != null)
		{
			beaconIdleState.inactive = true;
		}

		if (armedObject is DEObject_Unit_ClusterBombBeacon)
		{
			// A beacon takes the cluster bomb item's level instead of the silo level set above.
			armedObject.level = upgradableItems.GetCurrentLevel(ClusterBombItemIndex);
		}

		// A failed HouseUnit is only logged; the currency spent on rearming is not returned.
		if (!HouseUnit(armedObject, false))
		{
			DEDebug.LogError("Failed housing missile!");
		}

		AudioManager.Play("ui_rearm_missile_silo_now");
	}

	public System.TimeSpan GetTimeLeftToRearm()
	{
		return rearmingEndsAt.Subtract(world.now);
	}


	public float GetRearmPercentageComplete()
	{
		if (state == State.Idle)
		{
			return 1;
		}

		// Example: timeToRearm 600 s with 150 s left gives 1 - 150/600 = 0.75; an overdue timer
		// gives a negative time left, which Clamp01 caps at 1.
		return DEMath.Clamp01(1.0f - (float)(GetTimeLeftToRearm().TotalSeconds / spreadsheet.GetTimeSpan("timeToRearm").TotalSeconds));
	}

	public override void PopulateInfoGrid(PopulateInfoGridDelegate addContentLine, bool forUpgrade, int upgradeItemIndex)
	{
		// A temporary missile at the silo's level supplies the damage and radius figures.
		DEObject_Unit_Missile missile = DEObjectFactory.Create<DEObject_Unit_Missile>("missile");
		missile.level = level;

		if (forUpgrade && upgradeItemIndex < 0)
		{
			float origValue = missile.spreadsheet.damagePerAttack;
			missile.level = missile.level + 1;
			float upgradedValue = missile.spreadsheet.damagePerAttack;
			missile.level = missile.level - 1;
			addContentLine(Priralin.UIText.Get("damage_missile"), UpgradeDeltaDelegate(origValue, upgradedValue), false);

			origValue = missile.GetAttackRange();
			missile.level = missile.level + 1;
			upgradedValue = missile.GetAttackRange();
			missile.level = missile.level - 1;
			addContentLine(Priralin.UIText.Get("damage_missile_radius"), UpgradeDeltaDelegate(origValue, upgradedValue), false);

			addContentLine(null, null, true);
		}
		else
		{
			// The lambdas capture the temporary missile, so the values are read each time the line
			// is displayed.
			addContentLine(Priralin.UIText.Get("damage_missile"), () => { return missile.spreadsheet.damagePerAttack.ToString("0"); }, false);
			addContentLine(Priralin.UIText.Get("damage_missile_radius"), () => { return missile.GetAttackRange().ToString("0.00"); }, false);
			addContentLine(null, null, true);
		}

		base.PopulateInfoGrid(addContentLine, forUpgrade, upgradeItemIndex);
	}

	public static void FixMissileSilosBug(DEGameState gameState)
	{
		if (gameState == null)
		{
			return;
		}

		for (int index = 0; index < gameState.ObjectCount(); index++)
		{
			DEObject_MissileSilo missileSilo = gameState.GetObjectByIndex(index) as DEObject_MissileSilo;
			if (missileSilo == null)
			{
				continue;
			}

			// Without this, FinishRearming would ask the factory for a null id and house nothing.
			if (missileSilo.state == State.Arming && missileSilo.objectTypeIdToRearmWith == null)
			{
				missileSilo.objectTypeIdToRearmWith = "missile";
			}
		}
	}

	public override int ComputeAttackPower(float unitUpgradesMultiplier)
	{
		// The larger of silo level and cluster bomb level, scaled by 2: level 5 with cluster level
		// 7 gives 7 / 10 * 20 = 14.
		int rawPower = (int)(DEMath.Max(level, upgradableItems.GetCurrentLevel(ClusterBombItemIndex)) / 10f * 20f);
		return rawPower;
	}
}
