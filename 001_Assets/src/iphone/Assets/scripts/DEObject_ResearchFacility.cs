/*
 * Runs timed research that raises per-object-type tech levels kept on this facility. A
 * "researchTech" message checks the request with MaxLevelReached, IsUpgradeAllowed and
 * GetResearchData, deducts the cost and calls StartUpgrade, which records the tech, its duration
 * and a start time taken from world.now. Update then calls FinishResearch once no time is left,
 * and FinishResearch adds one to that type's entry in techLevels. Research can be shortened with a
 * speedup item, which moves the start time back, or finished at once for premium currency. Save
 * and Restore persist both the tech levels and any running research, and GetTechLevel reads the
 * highest level across every facility in a game state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Priralin;

public abstract class DEObject_ResearchFacility : DEObject_PopulatableStructure
{
	///////////////////////////////////////////////////////////////////////////////
	private bool _researching = false;
	/// <summary>
	/// Object type id under research; it is only meaningful while _researching is true and is not
	/// cleared when research finishes.
	/// </summary>
	private string _researchTech;

	// researching
	private TimeSpan researchTime;
	private DateTime researchStarted;

	///////////////////////////////////////////////////////////////////////////////
	// Returns true if there is a research in progress
	public bool researching
	{
		get { return _researching; }
	}

	public string currentlyResearchingTech
	{
		get { return _researchTech; }
	}

	/// <summary>
	/// Measured against world.now rather than the device clock, so it follows the game's own time;
	/// zero when idle.
	/// </summary>
	public TimeSpan researchTimeElapsed
	{
		get
		{
			if (_researching)
				return world.now.Subtract(researchStarted);
			return TimeSpan.Zero;
		}
	}

	/// <summary>
	/// Can go negative once elapsed passes the duration, for example after a large speedup; Update
	/// treats anything at or below zero as finished.
	/// </summary>
	public TimeSpan researchTimeLeft
	{
		get
		{
			if (_researching)
				return researchTime.Subtract(researchTimeElapsed);
			return TimeSpan.Zero;
		}
	}

	public float researchPercentageComplete
	{
		get
		{
			// Starts at 1 so an idle facility reports complete; for example 30 minutes elapsed of
			// a 2 hour research gives 0.25, and a speedup past the end is clamped back to 1.
			float percentageComplete = 1.0f;
			if (_researching)
				percentageComplete = (float) researchTimeElapsed.TotalSeconds / (float) researchTime.TotalSeconds;
			if (percentageComplete < 0.0f)
				percentageComplete = 0.0f;
			if (percentageComplete > 1.0f)
				percentageComplete = 1.0f;

			return percentageComplete;
		}
	}

	///////////////////////////////////////////////////////////////////////////////
	public override void Update()
	{
		base.Update();

		if (_researching)
		{
			// Completion is polled every update rather than scheduled, so research finishes on the
			// first update after its time runs out.
			if (researchTimeLeft.TotalSeconds <= 0)
			{
				FinishResearch();
			}
		}
	}

	///////////////////////////////////////////////////////////////////////////////
	private DEObjectData techLevels = new DEObjectData();

	public override DEObjectData Save()
	{
		DEObjectData data = base.Save();
		// If the base class produced no data nothing is added; the research fields are only
		// written while research is running, so an idle save holds just the flag and techLevels.
		if (data != null)
		{
			data.SetData("techLevels", techLevels);
			data.SetBool("researching", _researching);
			if (_researching)
			{
				data.SetString("researchTech", _researchTech);
				data.SetDate("researchStarted", researchStarted);
				data.SetTimeSpan("researchTime", researchTime);
			}
		}
		return data;
	}

	public override bool Restore(DEObjectData data)
	{
		if (!base.Restore(data))
			return false;

		// A save without a techLevels entry gets an empty store, which makes every type read as
		// level 1.
		techLevels = data.GetData("techLevels");
		if (techLevels == null)
			techLevels = new DEObjectData();

		// restore current research state
		_researching = data.GetBool("researching", false);
		// The research fields are only read when the saved flag is set; a missing tech clears the
		// flag, but the start date and duration are still read.
		if (_researching)
		{
			_researchTech = data.GetString("researchTech", null);
			if (_researchTech == null)
			{
				DEDebug.LogWarning("Error restoring Prison. Invalid researchtech");
				_researching = false;
			}

			researchStarted = data.GetDate("researchStarted");
			researchTime = data.GetTimeSpan("researchTime");
		}
		return true;
	}

	///////////////////////////////////////////////////////////////////////////////
	private void StartUpgrade(string objectTypeId, TimeSpan researchTime)
	{
		// A unit is created only to get its display name; the report shows the level being
		// reached, current plus one. Cost is not checked here, because ProcessMessage has already
		// deducted it.
		DEObject_Unit unit = DEObjectFactory.Create<DEObject_Unit>(objectTypeId);
		string objectName = unit.spreadsheet.niceName;

		UserMessages.Report(UIText.Get("researching_object_level_n", objectName, (GetCurrentTechLevelForObjectType(objectTypeId) + 1).ToString()));

		_researching = true;
		_researchTech = objectTypeId;
		this.researchTime = researchTime;
		researchStarted = world.now;
		AudioManager.Play("ui_research_start");
	}

	///////////////////////////////////////////////////////////////////////////////
	// Returns the tech level on this building for the given objectTypeId
	public int GetCurrentTechLevelForObjectType(string objectTypeId)
	{
		// Types never researched default to level 1, so the first research takes them to level 2.
		return techLevels.GetInt(objectTypeId, 1);
	}

	///////////////////////////////////////////////////////////////////////////////
	private string GetSpreadsheetColumnForNextTechLevel(string objectTypeId, bool restrictToPrisonCurrentLevel)
	{
		// Wrapper for callers that need only the column name and not the facility level.
		int trash = -1;
		return GetSpreadsheetColumnForNextTechLevel(objectTypeId, restrictToPrisonCurrentLevel, out trash);
	}

	///////////////////////////////////////////////////////////////////////////////
	private string GetSpreadsheetColumnForNextTechLevel(string objectTypeId, bool restrictToPrisonCurrentLevel, out int prisonLevel)
	{
		// Scans row objectTypeId + "_allowedLevel" across columns LVL1, LVL2 and so on, where each
		// cell holds the tech level that column allows. For example, at tech level 2 with the
		// value 3 first found under LVL4, the result is "LVL4" and prisonLevel is 4.
		Spreadsheet sheet = spreadsheet.rawSpreadsheet;

		int currentLevel = GetCurrentTechLevelForObjectType(objectTypeId);
		int maxCellLevel = 100;			// look through all columns

		int stopLevel = maxCellLevel;
		// When restricted, only columns up to this facility's current level are searched, so a
		// tech that needs a higher facility level yields null.
		if (restrictToPrisonCurrentLevel)
			stopLevel = level;

		for (int i = 1; i <= stopLevel; i++)
		{
			string colName = "LVL" + i;
			int levelCell = sheet.GetInt(objectTypeId + "_allowedLevel", colName, -1);
			if (levelCell == (currentLevel + 1))
			{
				prisonLevel = i;
				return colName;
			}
		}
		// No column allows the next level: the result is null and the level is -1.
		prisonLevel = -1;
		return null;
	}

	///////////////////////////////////////////////////////////////////////////////
	public int GetRequiredLevelForNextResearch(string objectTypeId)
	{
		int prisonLevel = -1;
		// Unrestricted search, so this returns the facility level the next research needs even
		// above the current level, or -1 if no column lists it.
		GetSpreadsheetColumnForNextTechLevel(objectTypeId, false, out prisonLevel);
		return prisonLevel;
	}

	///////////////////////////////////////////////////////////////////////////////
	// Tries to finish the current research and returns true if it was successful
	private bool FinishResearch()
	{
		if (!researching)
		{
			UserMessages.ReportId("not_researching");
			return false;
		}

		// Called from Update when time runs out and from a paid "finishResearch"; both reach this
		// point only while research is running.
		if (_researchTech == null || _researchTech.Length < 2)
		{
			DEDebug.LogError("Invalid researchTech: " + _researchTech);
			return false;
		}

		int currentLevel = GetCurrentTechLevelForObjectType(_researchTech);
		int nextLevel = (currentLevel + 1);
		// The new level is always the stored level plus one, read at finish time and not at start
		// time.
		techLevels.SetInt(_researchTech, nextLevel);

		_researching = false;

		UserMessages.Report(UIText.Get("upgrade_complete", DEObject.FindNiceName(_researchTech), nextLevel.ToString()));
		return true;
	}

	///////////////////////////////////////////////////////////////////////////////
	public override bool ProcessMessage(DEObjectData message)
	{
		// The premium cost is recomputed from the time left; if the player cannot afford it or
		// spending fails, control falls through to the message that quotes the cost.
		if (message.GetString("id") == "finishResearch")
		{
			if (!researching)
			{
				UserMessages.ReportId("no_research_in_progress");
				return false;
			}
			if (CanFinishResearchNow())
			{
				int gold = ComputeGoldForFinishingResearchNow();
				if (world.SpendGold(gold, "finishResearch", currentlyResearchingTech))
				{
					FinishResearch();
					return true;
				}
			}

			UserMessages.Report(UIText.Get("you_need_crystals_to_finish_research_now", ComputeGoldForFinishingResearchNow().ToString()));
			return false;
		}

		if (message.GetString("id") == "researchTech")
		{
			// Checks run in this order: no research during a structure upgrade, one research at a
			// time, a usable id, no cap reached, and facility level high enough. Only after all of
			// them is the cost looked up and charged.
			if (upgrading)
			{
				UserMessages.ReportId("cannot_research_while_upgrading");
				return false;
			}

			if (researching)
			{
				UserMessages.ReportId("research_already_in_progress");
				return false;
			}

			string objectTypeId = message.GetString("objectTypeId");
			if (objectTypeId == null || objectTypeId.Length < 2)
			{
				UserMessages.ReportId("invalid_object");
				return false;
			}

			if (MaxLevelReached(objectTypeId))
			{
				UserMessages.ReportId("max_level_already_reached");
				return false;
			}

			if (!IsUpgradeAllowed(objectTypeId))
			{
				UserMessages.ReportId("needs_prison_upgrade");		
				return false;
			}

			// get research data
			int nextLevel;
			DECurrencyType currencyType;
			int currencyCost;
			TimeSpan researchTime;
			if (!GetResearchData(objectTypeId, out nextLevel, out currencyType, out currencyCost, out researchTime))
			{
				UserMessages.ReportId("unable_to_locate_upgrade_data");
				return false;
			}

			// make sure the correct level is being researched
			// (its possible this data is wrong in the spreadsheet. havent qa'd
			if ((nextLevel - 1) != GetCurrentTechLevelForObjectType(objectTypeId))
			{
				DEDebug.LogError("Invalid tech level");
				return false;
			}

			// deduct the cost
			if (!world.DeductCurrency(DECurrencyAmount.Create(currencyType, currencyCost), "research_start", "research_start"))
			{
				// Any currency other than Cash gets the lifeforce message key.
				string key = "you_need_lifeforce_to_upgrade";
				if (currencyType == DECurrencyType.Cash)
					key = "you_need_silver_to_upgrade";
				UserMessages.Report(UIText.Get(key, currencyCost.ToString()));
				return false;
			}

			StartUpgrade(objectTypeId, researchTime);
			return true;
		}

		// While research is running, structure upgrade messages are refused here before the base
		// class sees them.
		if (message.GetString("id") == "upgrade" && researching)
		{
			UserMessages.ReportId("");
			return false;
		}

		if (message.GetString("id") == "use_speedup_on_research")
		{
			return ProcessMessage_UseSpeedupOnResearch(message);
		}

		// Debug-only messages that raise or reset the tech levels of every known type at once.
		if (DE.settings.allowDebugOptions)
		{
			if (message.GetString("id") == "downgrade_tech" && DE.settings.allowDebugOptions)
			{
				return ChangeTechLevels(false);
			}

			if (message.GetString("id") == "upgrade_tech" && DE.settings.allowDebugOptions)
			{
				return ChangeTechLevels(true);
			}
		}

		return base.ProcessMessage(message);
	}

	///////////////////////////////////////////////////////////////////////////////
	public bool ProcessMessage_UseSpeedupOnResearch(DEObjectData message)
	{
		// Also rejects an idle facility, because researchTimeLeft is zero when nothing is running.
		if (researchTimeLeft <= TimeSpan.Zero)
		{
			DEDebug.LogError("Research is not in progress.");
			return false;
		}

		// find the speedup
		DEItem_Speedup speedup = UseSpeedupFromFromMessage(message);
		if (speedup == null)
		{
			return false;
		}

		// Pushing the start time back adds to the elapsed time; for example a 2 hour research with
		// 30 minutes elapsed and a 1 hour speedup is left with 30 minutes, and Update finishes it
		// once the time left reaches zero.
		researchStarted = researchStarted.Subtract(speedup.speedup);
		UserMessages.Report(UIText.Get("research_sped_up_by", speedup.speedup.ToString()));
		return true;
	}

	///////////////////////////////////////////////////////////////////////////////
	private bool ChangeTechLevels(bool upgrade)
	{
		// One object is created from each registered factory creator to learn its type id. Only
		// types already present in techLevels change: upgrade adds one where the checks allow it,
		// and downgrade resets to level 1.
		foreach (KeyValuePair<int, DEObjectFactory.ObjectCreator> creator in DEObjectFactory.creators)
		{
			DEObject obj = creator.Value() as DEObject;
			if (obj != null && techLevels != null && techLevels.ContainsKey(obj.objectTypeId))
			{
				if (upgrade && !MaxLevelReached(obj.objectTypeId) && IsUpgradeAllowed(obj.objectTypeId))
					techLevels.SetInt(obj.objectTypeId, techLevels.GetInt(obj.objectTypeId, 1) + 1);
				if (!upgrade)
					techLevels.SetInt(obj.objectTypeId, 1);
			}
		}
		return true;
	}

	///////////////////////////////////////////////////////////////////////////////
	public bool MaxLevelReached(string objectTypeId)
	{
		// There are three caps. The mansion's maximum possible storage cannot hold the next cost,
		// the next research needs a facility level above what the mansion allows for this
		// structure, or the stored level has reached the spreadsheet's maxLevel.
		if (world != null)
		{
			DEObject_Mansion mansion = world.RetrieveFirst<DEObject_Mansion>();
			if (mansion != null)
			{
				// check if we're capped by the mansion's storage of the required resource
				int nextLevel;
				int currentCurrency;
				DECurrencyType currencyType;
				TimeSpan researchTime;
				if(GetResearchData(objectTypeId, out nextLevel, out currencyType, out currentCurrency, out researchTime) && mansion != null)
				{
					int maxPossibleCurrency = mansion.CalcMaxPotentialCurrencyStorageForMaxMansionLevel(currencyType);
					if(maxPossibleCurrency < currentCurrency)
						return true;
				}

				// check if we're capped by the mansion's level
				int requiredLevel = GetRequiredLevelForNextResearch(objectTypeId);
				int mansionMaxLevel = mansion.CalcMaxPossibleLevelForStructure(this.objectTypeId);
				if(requiredLevel >  mansionMaxLevel)
					return true;
			}
		}


		// If the lookup returns its -1 default, any level passes the comparison, so a type without
		// a maxLevel entry counts as maxed.
		int maxLevel = spreadsheet.GetInt(objectTypeId + "_maxLevel", -1);
		return GetCurrentTechLevelForObjectType(objectTypeId) >= maxLevel;
	}

	///////////////////////////////////////////////////////////////////////////////
	public bool IsUpgradeAllowed(string objectTypeId)
	{
		// trying to research police without updating to the required mansion level
		DEObject obj = DEObjectFactory.Create(objectTypeId);
		if (obj!=null) 
		{
			// Level 1 makes the flag below be read from the character's base-level spreadsheet
			// data.
			obj.level = 1;
			
			// Characters that carry their own research data are not gated by this facility's
			// level.
			bool wildCiv = obj.spreadsheet.GetBool("overrideResearchFacilitySpreadsheet", false, false);
			
			if (wildCiv) 
			{
				return true;
			}
		}
		
		// Restricted to this facility's current level, so the next tech must be unlocked in a
		// column at or below it.
		string spreadsheetColumn = GetSpreadsheetColumnForNextTechLevel(objectTypeId, true);
		if (spreadsheetColumn == null || spreadsheetColumn.Length < 2)
		{
			return false;
		}

		return true;
	}

	///////////////////////////////////////////////////////////////////////////////
	// Characters whose own spreadsheet says overrideResearchFacilitySpreadsheet are researched by the
	// build/upgrade cost and time of their next level in that spreadsheet, up to its maxLevel.
	// returns false if the character is researched through this facility's spreadsheet instead.
	private bool GetResearchDataFromCharacterSpreadsheet(string objectTypeId, out int nextLevel, out DECurrencyType currencyType, out int currencyCost, out TimeSpan researchTime)
	{
		nextLevel = -1;
		currencyType = DECurrencyType.INVALID;
		currencyCost = 0;
		researchTime = TimeSpan.Zero;

		DEObject obj = DEObjectFactory.Create(objectTypeId);
		if (obj == null)
		{
			return false;
		}
		obj.level = 1;
		if (!obj.spreadsheet.GetBool("overrideResearchFacilitySpreadsheet", false, false))
		{
			return false;
		}

		// For example, stored level 2 asks for level 3 data; past the character's maxLevel there
		// is nothing to research.
		int level = GetCurrentTechLevelForObjectType(objectTypeId) + 1;
		if (level > obj.spreadsheet.maxLevel)
		{
			return false;
		}
		// Setting the level makes costToBuildOrUpgrade and timeToBuildOrUpgrade come from the row
		// for the level being researched.
		obj.level = level;
		DECurrencyAmount cost = obj.spreadsheet.costToBuildOrUpgrade;
		if (cost == null || !cost.IsValid())
		{
			return false;
		}

		nextLevel = level;
		currencyType = cost.currencyType;
		currencyCost = cost.amount;
		researchTime = obj.spreadsheet.timeToBuildOrUpgrade;
		return true;
	}

	///////////////////////////////////////////////////////////////////////////////
	// Returns the data needed in case the user wants to research brutes, the next level.
	// Will look in the prison spreadsheet to figure out the cost etc for the next level.
	// returns false if upgrade data could not be located.
	public bool GetResearchData(string objectTypeId, out int nextLevel, out DECurrencyType currencyType, out int currencyCost, out TimeSpan researchTime)
	{
		// first check for character research spreadsheet
		if(GetResearchDataFromCharacterSpreadsheet(objectTypeId, out nextLevel, out currencyType, out currencyCost, out researchTime))
			return true;

		// NOW check for the cellLevels spreadsheet

		string spreadsheetColumn = GetSpreadsheetColumnForNextTechLevel(objectTypeId, false);
		// Reached only for types without character research data; the out values are reset because
		// the call above may have filled them partly.
		if (spreadsheetColumn == null || spreadsheetColumn.Length < 2)
		{
			nextLevel = -1;
			currencyCost = 0;
			researchTime = TimeSpan.Zero;
			currencyType = DECurrencyType.INVALID;
			return false;
		}
		Spreadsheet sheet = spreadsheet.rawSpreadsheet;

		nextLevel = sheet.GetInt(objectTypeId + "_allowedLevel", spreadsheetColumn, 0);

		int invalidCost = 999999999;
		// The Cash cost in the "_currencyACost" row takes priority; when that cell is missing the
		// BadBlue cost from "_currencyBCost" is used.
		currencyCost = sheet.GetInt(objectTypeId + "_currencyACost", spreadsheetColumn, invalidCost);
		currencyType = DECurrencyType.Cash;
		if (currencyCost == invalidCost)
		{
			currencyType = DECurrencyType.BadBlue;
			currencyCost = sheet.GetInt(objectTypeId + "_currencyBCost", spreadsheetColumn, 99999999);
		}
		if (currencyCost == invalidCost)
		{
			nextLevel = -1;
			currencyCost = 0;
			researchTime = TimeSpan.Zero;
			currencyType = DECurrencyType.INVALID;
			DEDebug.LogError("Unable to retrieve upgrade cost");
			return false;
		}

		// A missing time cell defaults to 20 days.
		researchTime = sheet.GetTimeSpan(objectTypeId + "_time", spreadsheetColumn, new TimeSpan(20,0,0,0));

		return true;
	}

	///////////////////////////////////////////////////////////////////////////////
	public int ComputeGoldForFinishingResearchNow()
	{
		if (researching)
		{
			// The price is derived from the remaining hours, so it falls as research runs or is
			// sped up.
			return DECurrencyCalculator.TimeToPremiumCurrency(researchTimeLeft.TotalHours);
		}
		return 0;
	}

	///////////////////////////////////////////////////////////////////////////////
	public bool CanFinishResearchNow()
	{
		// Only checks whether the player can afford it; the gold is spent by the caller.
		if (researching && 
		    world.gold >= ComputeGoldForFinishingResearchNow())
		{
			return true;
		}
		return false;
	}

	///////////////////////////////////////////////////////////////////////////////
	// Returns the tech level for the given object type based on all research facilities in the world
	// Note: returns 1 if none is found..
	public static int GetTechLevel(string objectTypeId, DEGameState gameState)
	{
		// Starts at 1 and takes the maximum, so a world without facilities, or one where no
		// facility researched the type, reports level 1.
		int level = 1;
		for (int i = 0; i < gameState.ObjectCount(); i++)
		{
			DEObject_ResearchFacility rf = gameState.GetObjectByIndex(i) as DEObject_ResearchFacility;
			if (rf != null)
			{
				level = DEMath.Max(rf.GetCurrentTechLevelForObjectType(objectTypeId), level);
			}
		}
		return level;
	}

	///////////////////////////////////////////////////////////////////////////////
	protected float CalcAttackPowerUnitBonusFromUpgrades(string[] objectTypeIds)
	{
		// For example, levels 3, 1 and 2 give a highest of 3 and a total of 6: 1 + 3/6*0.1 +
		// (6-3)/2/6*0.1 = 1.075. The highest level counts in full and the others are averaged.
		float highestLevel = 0.0f;
		float otherLevels = 0.0f;
		for(int i = 0; i < objectTypeIds.Length; i++)
		{
			int upgradeLevel = GetCurrentTechLevelForObjectType(objectTypeIds[i]);
			highestLevel = DEMath.Max(highestLevel, upgradeLevel);
			otherLevels += upgradeLevel;
		}
		
		return 1.0f + highestLevel / 6.0f * 0.1f + (otherLevels - highestLevel) / (objectTypeIds.Length - 1) / 6.0f * 0.1f;
	}
	
	/// <summary>
	/// Each concrete facility computes its own bonus, for example by passing its unit type ids to
	/// the protected overload.
	/// </summary>
	public abstract float	CalcAttackPowerUnitBonusFromUpgrades();
}
