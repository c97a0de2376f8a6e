/*
 * Runs the base's command building: a 6x6 storage with one cash slot that decides what else may be
 * built or upgraded, which hero items it accepts, and when heroes respawn. Limits come from
 * "<id>_maxCount" and "<id>_maxLevel" columns in the mansion's level-dependent spreadsheet, while
 * the Calc* methods read the "LVL<max>" row directly. Each frame Update runs the base update,
 * refreshes road caches when the building comes back to life, respawns ready heroes that are not
 * housed, and tries once per instance to launch housed choppers in battle. OnExtractKilledUnit
 * restarts a hero item's regeneration timer, and Update_Heroes reads that timer through
 * readyToRegenerate.
 */
using System;
using UnityEngine;

public class DEObject_Mansion : DEObject_Storage
{
	public DEObject_Unit_Air_Airplane_Propeller_Chopper dockedChopper;

	/// <summary>
	/// Starts at -1 so the first Update sees a non-positive previous value, and road caches are
	/// rebuilt on the first frame if the mansion is alive.
	/// </summary>
	private float previousFrameHitpoints = -1f;

	public DEObject_Mansion() : base()
	{
		shape = new FShape_Rect(new Vector2(6, 6));

		// Setup storages
		storages[0] = new DECurrencyStorage(DECurrencyType.Cash, this);
	}

	public override string objectTypeId { get { return "highCommand"; } }
	public override string spreadsheetName { get { return "Structure_Mansion"; } }

	/// <summary>
	/// The fortify cap is checked first, so a fifth fortify item is refused even when the base
	/// class would accept it. Anything the base accepts is allowed. Otherwise each hero item may be
	/// fitted once per itemTypeId and each hero weapon once per class, and both need
	/// requiredMansionLevel &lt;= level.
	/// </summary>
	public override bool IsEquipable(DEItem item)
	{
		// Only allow 4 fortify items to be fitted at a given time.
		if (item is DEItem_Fortify)
		{
			// A null equippedItems means nothing is fitted, so the cap is not tested.
			if (equippedItems != null && equippedItems.CountItemsOfType<DEItem_Fortify>() >= 4)
			{
				return false;
			}
		}

		// Allow people to equip other items
		if (base.IsEquipable(item))
		{
			return true;
		}

		// Allow people to equip a biker
		if (item is DEItem_Hero_Biker)
		{
			// Heroes are counted by exact itemTypeId, while the weapon checks below count every
			// item of the weapon class.
			if (equippedItems == null || equippedItems.CountItemsOfTypeId(item.itemTypeId) <= 0)
			{
				if ((item as DEItem_Hero).requiredMansionLevel <= level)
				{
					return true;
				}
			}
		}

		// Allow people to equip a biker weapon
		if (item is DEItem_HeroWeapon_Biker)
		{
			if (equippedItems == null || equippedItems.CountItemsOfType<DEItem_HeroWeapon_Biker>() <= 0)
			{
				if ((item as DEItem_HeroWeapon_Biker).requiredMansionLevel <= level)
				{
					return true;
				}
			}
		}

		// Allow people to equip a berserk item
		if (item is DEItem_Berserk)
		{
			if (equippedItems == null || equippedItems.CountItemsOfType<DEItem_Berserk>() <= 0)
			{
				return true;
			}
		}

		// Allow people to equip a celeste weapon
		if (item is DEItem_HeroWeapon_Celeste)
		{
			if (equippedItems == null || equippedItems.CountItemsOfType<DEItem_HeroWeapon_Celeste>() <= 0)
			{
				if ((item as DEItem_HeroWeapon_Celeste).requiredMansionLevel <= level)
				{
					return true;
				}
			}
		}

		// Allow people to equip a celeste
		if (item is DEItem_Hero_Celeste)
		{
			if (equippedItems == null || equippedItems.CountItemsOfTypeId(item.itemTypeId) <= 0)
			{
				if ((item as DEItem_Hero).requiredMansionLevel <= level)
				{
					return true;
				}
			}
		}

		// Allow people to equip a jessie
		if (item is DEItem_Hero_Jessie)
		{
			if (equippedItems == null || equippedItems.CountItemsOfTypeId(item.itemTypeId) <= 0)
			{
				if ((item as DEItem_Hero).requiredMansionLevel <= level)
				{
					return true;
				}
			}
		}

		// Allow people to equip a Sylvester
		if (DE.settings.sylvesterEnabled && item is DEItem_Hero_Sylvester)
		{
			if (equippedItems == null || equippedItems.CountItemsOfTypeId(item.itemTypeId) <= 0)
			{
				if ((item as DEItem_Hero).requiredMansionLevel <= level)
				{
					return true;
				}
			}
		}

		// Only one air patrol item is allowed, and it has no mansion level requirement.
		if (item is DEItem_AirPatrol)
		{
			if (equippedItems == null || equippedItems.CountItemsOfType<DEItem_AirPatrol>() <= 0)
			{
				return true;
			}
		}

		return false;
	}

	public override Vector2 gridArea
	{
		get
		{
			return new Vector2(6f, 6f);
		}
	}

	/// <summary>
	/// Compares the existing count plus the new one with the limit. Example: limit 2 with 2 built
	/// gives 3 &lt;= 2, which is false. An id with no column gets limit 0 and can never be built.
	/// </summary>
	public bool CanBuild(string objectTypeId)
	{
		if (objectTypeId == null)
		{
			return false;
		}

		int maxQuantity = MaxNumberOfObjects(objectTypeId);
		int countObjects = world.CountObjectsWithId(objectTypeId);
		return (countObjects + 1 <= maxQuantity);
	}

	public int MaxNumberOfObjects(string objectTypeId)
	{
		if (DE.settings.allowDebugOptions && world.unlimitedBuildings)
		{
			return 9999;
		}

		int maxQuantity = spreadsheet.GetInt(objectTypeId + "_maxCount", 0);

		return maxQuantity;
	}

	/// <summary>
	/// Probes the spreadsheet by setting level to each higher value in turn and restores it before
	/// returning. Example: at level 3 with limit 2, where level 5 is the first with limit 3, it
	/// returns 5. It returns -1 if no level up to maxLevel raises the limit.
	/// </summary>
	public int LevelWhenMoreIsAvailable(string objectTypeId)
	{
		int origLevel = level;
		int origMax = MaxNumberOfObjects(objectTypeId);

		int result = -1;
		for (int l = level + 1; l <= spreadsheet.maxLevel; l++)
		{
			level = l;
			if (MaxNumberOfObjects(objectTypeId) > origMax)
			{
				result = l;
				break;
			}
		}

		level = origLevel;
		return result;
	}

	/// <summary>
	/// Only checks toLevel against the mansion's "_maxLevel" column for that id. A missing column
	/// reads as 0, so every toLevel of 1 or more is refused.
	/// </summary>
	public bool CanUpgrade(string objectTypeId, int toLevel)
	{

		if (objectTypeId == null)
		{
			return false;
		}

		string coltitle = objectTypeId + "_maxLevel";
		int maxLevel = spreadsheet.GetInt(coltitle, 0);

		if (toLevel > maxLevel)
		{
			return false;
		}

		return true;
	}

	public override void Update()
	{
		base.Update();

		// Triggers only when hitpoints go from zero or less to positive, such as on the first
		// frame or after the building is restored.
		if (previousFrameHitpoints <= 0f && hitPoints > 0f)
		{
			world.InvalidateRoadConnectionCaches();
		}
		
		previousFrameHitpoints = hitPoints;

		// Handle heroes
		Update_Heroes();

		// For resurrected heroes
		RestoreUnits();

		if (!hasRestoredAirPatrolChoppers)
		{
			RestoreAirPatrolChoppers();
		}
	}

	/// <summary>
	/// Set on the first call whatever the outcome, so the chopper export is attempted only once per
	/// instance.
	/// </summary>
	bool hasRestoredAirPatrolChoppers = false;
	void RestoreAirPatrolChoppers()
	{
		// Ensure old 1.5.2 and 1.6 saves don't give extra air patrol choppers so have to disable this.
		if (hasRestoredAirPatrolChoppers || world == null || !world.battleMode || equippedItems == null)
		{
			// Early exits also set the flag, so a mansion first updated outside battle mode never
			// exports choppers later.
			hasRestoredAirPatrolChoppers = true;
			return;
		}
		hasRestoredAirPatrolChoppers = true;

		DEItem_AirPatrol airPatrolItem = equippedItems.GetFirstItemOfType<DEItem_AirPatrol>();
		if (airPatrolItem == null)
		{
			// No air patrol choppers available
			return;
		}

		// The item level is a budget. Each exported chopper uses one unit, so a level 2 item
		// launches at most two choppers across all houses.
		int chopperLevel = airPatrolItem.level;

		// Export any chopper which isn't in a helipad into battle
		for (int objectIndex = 0; objectIndex < world.ObjectCount(); objectIndex++)
		{
			DEObject_House house = world.GetObjectByIndex(objectIndex) as DEObject_House;
			if (house == null)
			{
				continue; // Not a house
			}

			if (house.housedUnits == null)
			{
				continue; // No housed units
			}

			for (int housedUnitIndex = 0; housedUnitIndex < house.housedUnits.Size() && chopperLevel > 0; housedUnitIndex++)
			{
				HousedUnit housedUnit = house.housedUnits.GetAt(housedUnitIndex);
				if (housedUnit.objectTypeId != "chopper")
				{
					continue; // Not a chopper
				}

				DEObject_Unit_Air_Airplane_Propeller_Chopper chopper = housedUnit.InstantiateAsUnit() as DEObject_Unit_Air_Airplane_Propeller_Chopper;
				// A failed instantiation is logged and skipped without using any of the budget.
				if (chopper == null)
				{
					DEDebug.LogError("unable to instantiate chopper?:");
					continue;
				}

				world.AddObject(chopper);

				// Export!
				chopper.friendly = true;

				--chopperLevel;
			}
		}
	}

	public override Vector3 GetRelativeIdlePositionForHousedUnit(DEObject_Unit unit)
	{
		return DEObject_House.SafeGetRelativeIdlePositionForHousedUnit(this, unit);
	}

	/// <summary>
	/// For each equipped hero item that is ready and has no unit of its objectTypeId in
	/// housedUnits, this creates a HousedUnit. Its level is the prison tech level for that type, or
	/// 1 with no prison. The unit spawns 3.5 units to the left of the mansion and is linked to this
	/// house.
	/// </summary>
	void Update_Heroes()
	{
		for (int i = 0; equippedItems != null && i < equippedItems.Count(); i++)
		{
			DEItem_Hero hero = equippedItems.GetByIndex(i) as DEItem_Hero;
			if (hero == null)
			{
				continue;
			}

			if (hero.objectTypeId == null)
			{
				continue;
			}

			if (!hero.readyToRegenerate)
			{
				continue;
			}

			bool ownerHasHeroInside = false;
			for (int u = 0; housedUnits != null && u < housedUnits.Size(); u++)
			{
				if (housedUnits.GetAt(u).objectTypeId != hero.objectTypeId)
				{
					continue;
				}

				ownerHasHeroInside = true;
				break;
			}

			// If we already have the hero, skip rest
			if (ownerHasHeroInside)
			{
				continue;
			}

			// Regenerate
			DEObject_Prison prisons = world.RetrieveFirst<DEObject_Prison>();

			// Regenerate hero
			HousedUnit housedUnit = new HousedUnit();
			housedUnit.objectTypeId = hero.objectTypeId;
			housedUnit.level = (prisons == null ? 1 : prisons.GetCurrentTechLevelForObjectType(hero.objectTypeId));
			housedUnit.houseId = this.id;
			DEObject_Unit regeneratedHero = housedUnit.InstantiateAsUnit();
			housedUnit.obj = regeneratedHero;
			regeneratedHero.friendly = true;

			// Update the positioning of the hero
			regeneratedHero.SetPosition(position3D + new Vector3(-3.5f, 0f, 0f));
			regeneratedHero.house = this;
			regeneratedHero.houseId = id;
			world.AddObject(regeneratedHero);

			// Allow the hero to be regnerated :)
			housedUnits.Add(housedUnit);

			// Play audio
			AudioManager.Play(regeneratedHero.spreadsheet.deploymentAudioId, position2D);
		}
	}

	/// <summary>
	/// Creates a friendly cop car at the given location, adds it to the world and returns it to the
	/// caller.
	/// </summary>
	public DEObject_Vehicle_CopCar DeployCopCar(int level, Vector2 location)
	{
		DEObject_Vehicle_CopCar copcar = DEObjectFactory.Create<DEObject_Vehicle_CopCar>("copcar");
		copcar.SetPosition(location);
		copcar.friendly = true;
		world.AddObject(copcar);
		return copcar;
	}

	/// <summary>
	/// Restarts the regeneration timer of every equipped hero item whose objectTypeId matches the
	/// killed unit.
	/// </summary>
	public override void OnExtractKilledUnit(HousedUnit housedUnit)
	{
		// Reset regeneration times
		for (int i = 0; equippedItems != null && i < equippedItems.Count(); i++)
		{
			DEItem_Hero hero = equippedItems.GetByIndex(i) as DEItem_Hero;
			if (hero == null)
			{
				continue;
			}

			if (hero.objectTypeId != housedUnit.objectTypeId)
			{
				continue;
			}

			hero.ResetRegenerationTimer(this);
		}
	}

	protected override void FinishUpgrade()
	{
		base.FinishUpgrade();

		// Upgraded to a new level
		Analytics.LogEvent("reachedMansionLevel", level.ToString(), level.ToString(), level);
	}

	/// <summary>
	/// The "populate" and "empty" messages return false and are not passed to the base class.
	/// </summary>
	public override bool ProcessMessage(DEObjectData message)
	{
		if (message.GetString("id") == "populate")
		{
			return false;
		}
		else if (message.GetString("id") == "empty")
		{
			return false;
		}

		// Default behaviour
		return base.ProcessMessage(message);
	}

	/// <summary>
	/// Each housed unit whose obj is a hero character adds 4 + (level + 2) / 3 using integer
	/// division, and each hero weapon adds twice its level. Example: a level 4 hero gives 4 + 2 =
	/// 6, and a level 3 weapon gives 6, for a total of 12.
	/// </summary>
	public override int ComputeAttackPower(float unitUpgradesMultiplier)
	{
		int result = 0;

		// Add housed unit
		for (int i = 0; housedUnits != null && i < housedUnits.Size(); i++)
		{
			HousedUnit unit = housedUnits.GetAt(i);
			if (unit != null && unit.obj is DEObject_Unit_Character && ((unit.obj as DEObject_Unit_Character).isHero))
			{
				result += 4 + (unit.level + 2) / 3;
			}
		}

		// Hero weapons
		for (int i = 0; equippedItems != null && i < equippedItems.Count(); i++)
		{
			DEItem_HeroWeapon item = equippedItems.GetByIndex(i) as DEItem_HeroWeapon;
			if (item == null)
			{
				continue;
			}

			result += item.level * 2;
		}

		return result;
	}

	/// <summary>
	/// Maps the currency to its storage building; Gold is unlimited. It reads how many of that
	/// building may exist and their highest level in the mansion's max level column. A throwaway
	/// storage object, never added to the world, reports the per-building capacity. Example: 4
	/// buildings of 100000 each give 400000.
	/// </summary>
	public int CalcMaxPotentialCurrencyStorageForMaxMansionLevel(DECurrencyType currencyType)
	{
		string storageObjectTypeId;
		switch (currencyType)
		{
			case DECurrencyType.BadBlue:
				storageObjectTypeId = "storageLifeForce";
				break;

			case DECurrencyType.Cash:
				storageObjectTypeId = "storageSilver";
				break;

			case DECurrencyType.Gold:
				return int.MaxValue;

			default:
				DEDebug.LogError("CalcMaxPotentialCurrencyStorage - unhandled currencyType");
				return 0;
		}

		// Get mansion structure
		int maxMansionLevel = spreadsheet.maxLevel;
		int maxCount = spreadsheet.rawSpreadsheet.GetInt(storageObjectTypeId + "_maxCount", "LVL" + maxMansionLevel);
		int maxLevel = spreadsheet.rawSpreadsheet.GetInt(storageObjectTypeId + "_maxLevel", "LVL" + maxMansionLevel);

		DEObject_Storage storageObj = DEObjectFactory.Create(storageObjectTypeId) as DEObject_Storage;
		if (storageObj == null)
		{
			DEDebug.LogError("CalcMaxPotentialCurrencyStorage - unable to instantiate storageObjectTypeId as Storage: " + storageObjectTypeId);
			return 0;
		}

		storageObj.level = maxLevel;
		storageObj.world = this.world;

		int maxPotentialStorage = storageObj.GetMaxStorage(currencyType) * maxCount;
		return maxPotentialStorage;
	}

	public int CalcMaxPossibleLevelForStructure(string objectTypeId)
	{
		// get mansion structure
		int maxMansionLevel = spreadsheet.maxLevel;

		int ret = 0;
		// scan for entry in spreadsheet
		for (int search = maxMansionLevel; search >= 1; search--)
		{
			if (spreadsheet.rawSpreadsheet.ContainsKey(objectTypeId + "_maxLevel", "LVL" + search) == true)
			{
				ret = spreadsheet.rawSpreadsheet.GetInt(objectTypeId + "_maxLevel", "LVL" + search);
				break;
			}
		}

		// A missing or non-positive entry is logged and reported as 0.
		if (ret <= 0)
		{
			DEDebug.LogError("CalcMaxPossibleLevelForStructure - Unable to compute for " + objectTypeId);
			return 0;
		}

		return ret;
	}
}
