/*
 * Reads per-level tuning values for one game object from a named spreadsheet, where each row is a
 * property and each column is a level tag such as LVL3. Init binds the object, fetches its
 * spreadsheet from SpreadsheetCache and borrows two dictionaries from static pools, and Dispose
 * hands them back, so each Init should be paired with a Dispose. Every typed getter resolves a row
 * to the nearest column at or below the object's current level through FindBestAvailableColumn,
 * and falls back to the caller's default otherwise. Float and int results are memoised per level,
 * while strings, bools, times and vectors are read fresh on each call.
 */
using System;
using System.Collections.Generic;
using Priralin;
using UnityEngine;

/// <summary>
/// Because this is a struct, each copy has its own cachedLevel, but copies made after Init hold the
/// same dictionary references, so clearing the cache through one copy empties it for all of them.
/// </summary>
public struct SpreadsheetHelper
{
	public Spreadsheet rawSpreadsheet
	{
		get
		{
			return this._rawSpreadsheet;
		}
	}

	/// <summary>
	/// True once Init has received a non-null object with a non-empty spreadsheetName, even if the
	/// spreadsheet itself failed to load; the getters then return their defaults.
	/// </summary>
	public bool IsInitialised()
	{
		return this.obj != null;
	}

	/// <summary>
	/// A null object is logged and ignored, which leaves any earlier binding and cache in place.
	/// </summary>
	public void Init(DEObject obj)
	{
		if (obj == null)
		{
			DEDebug.LogError("SpreadsheetHelper() - obj is null");
			return;
		}
		// An empty or missing name leaves obj unset and the cache dictionaries unallocated, so the
		// cached getters must not be used in that state.
		if (obj.spreadsheetName == null || obj.spreadsheetName.Length <= 0)
		{
			return;
		}
		this.obj = obj;
		this._rawSpreadsheet = SpreadsheetCache.GetByName(obj.spreadsheetName);
		if (this._rawSpreadsheet == null)
		{
			SpreadsheetCache.GetByName(obj.spreadsheetName);
			DEDebug.LogError("Couldn't load spreadsheet for objectTypeId " + obj.objectTypeId);
		}
		// -1 differs from any non-negative level, so the first GetFloat or GetInt call runs
		// ResetCache and records the object's real level.
		this.cachedLevel = -1;
		// Pooled dictionaries may come back holding a previous owner's entries, which is why each
		// Get is followed by a Clear.
		this.cachedFloats = SpreadsheetHelper.floatMaps.Get();
		this.cachedFloats.Clear();
		this.cachedInts = SpreadsheetHelper.intMaps.Get();
		this.cachedInts.Clear();
	}

	/// <summary>
	/// Returns both cache dictionaries to the shared pools; GetFloat and GetInt should not be
	/// called after this.
	/// </summary>
	public void Dispose()
	{
		SpreadsheetHelper.floatMaps.Release(ref this.cachedFloats);
		SpreadsheetHelper.intMaps.Release(ref this.cachedInts);
	}

	public int GetLevel()
	{
		return this.obj.level;
	}

	public override string ToString()
	{
		return this.obj.objectTypeId;
	}

	/// <summary>
	/// Empties both memo tables and stamps them with the current level, so values cached for an
	/// earlier level are not served after the object's level changes.
	/// </summary>
	public void ResetCache()
	{
		this.cachedFloats.Clear();
		this.cachedInts.Clear();
		this.cachedLevel = this.GetLevel();
	}

	/// <summary>
	/// Picks the spreadsheet column to read for a row. It walks down from the object's level to
	/// LVL0 and takes the first column that has the row, so a value set at LVL3 applies to levels
	/// 3, 4, 5 and so on until a higher column overrides it. For example, level 5 with the row in
	/// LVL0 and LVL3 gives LVL3. It returns false with best null when the spreadsheet is missing or
	/// no column qualifies.
	/// </summary>
	private bool FindBestAvailableColumn(string row, out string best, bool warnIfNotFound)
	{
		if (this._rawSpreadsheet == null)
		{
			best = null;
			return false;
		}
		int level = this.GetLevel();
		// Levels past the table are clamped to the last entry, so an object at level 150 reads
		// LVL139 data and logs this warning on every lookup.
		if (level >= SpreadsheetHelper.levelStrings.Length)
		{
			DEDebug.LogWarning("Optimisation allows a maximum of " + SpreadsheetHelper.levelStrings.Length + " levels! The wrong data will be obtained.");
			level = SpreadsheetHelper.levelStrings.Length - 1;
		}
		for (int i = level; i >= 0; i--)
		{
			if (level < SpreadsheetHelper.levelStrings.Length && this._rawSpreadsheet.ContainsKey(row, SpreadsheetHelper.levelStrings[i]))
			{
				best = SpreadsheetHelper.levelStrings[i];
				return true;
			}
		}
		// The upward scan runs only at level 0, where a row found only in LVL2 resolves to LVL2. A
		// level-2 object whose row exists only in LVL4 gets no column.
		if (level == 0)
		{
			for (int j = 0; j < SpreadsheetHelper.levelStrings.Length; j++)
			{
				if (this._rawSpreadsheet.ContainsKey(row, SpreadsheetHelper.levelStrings[j]))
				{
					best = SpreadsheetHelper.levelStrings[j];
					return true;
				}
			}
		}
		if (warnIfNotFound)
		{
			DEDebug.LogWarning("Couldn't locate data in spreadsheet: " + this.ToString() + "." + row);
		}
		best = null;
		return false;
	}

	/// <summary>
	/// Uses the same downward-then-upward search as FindBestAvailableColumn, but for the level of
	/// the passed object rather than the bound one, with no level clamp and no warnings.
	/// </summary>
	public bool HasRow(DEObject obj, string row)
	{
		int level = obj.level;
		for (int i = level; i >= 0; i--)
		{
			if (this._rawSpreadsheet.ContainsKey(row, SpreadsheetHelper.levelStrings[i]))
			{
				return true;
			}
		}
		if (level == 0)
		{
			for (int j = 0; j < SpreadsheetHelper.levelStrings.Length; j++)
			{
				if (this._rawSpreadsheet.ContainsKey(row, SpreadsheetHelper.levelStrings[j]))
				{
					return true;
				}
			}
		}
		return false;
	}

	public float GetFloat(string row)
	{
		return this.GetFloat(row, 0f, true);
	}

	public float GetFloat(string row, float defaultValue)
	{
		return this.GetFloat(row, defaultValue, true);
	}

	/// <summary>
	/// Memoises by row name alone within one level. The first call stores whatever it resolved,
	/// including its default, so later calls for that row at that level return the stored value
	/// whatever default or warn flag they pass, and any warning appears only once per row per
	/// level.
	/// </summary>
	public float GetFloat(string row, float defaultValue, bool warnIfDefaults)
	{
		if (this.cachedLevel == this.GetLevel())
		{
			if (this.cachedFloats.ContainsKey(row))
			{
				return this.cachedFloats[row];
			}
			float value = this._GetFloat(row, defaultValue, warnIfDefaults);
			this.cachedFloats.Add(row, value);
			return value;
		}
		// The level has changed since the cache was filled. ResetCache stamps the new level, so
		// the recursive call takes the branch above and recurses only once.
		this.ResetCache();
		return this.GetFloat(row, defaultValue, warnIfDefaults);
	}

	private float _GetFloat(string row, float defaultValue, bool warnIfDefaults)
	{
		string column = null;
		if (this.FindBestAvailableColumn(row, out column, warnIfDefaults))
		{
			return this._rawSpreadsheet.GetFloat(row, column, defaultValue);
		}
		return defaultValue;
	}

	public int GetInt(string row)
	{
		return this.GetInt(row, 0, true);
	}

	public int GetInt(string row, int defaultValue)
	{
		return this.GetInt(row, defaultValue, true);
	}

	/// <summary>
	/// Uses the same per-level, row-keyed memoisation as GetFloat, but with the int table.
	/// </summary>
	public int GetInt(string row, int defaultValue, bool warnIfDefaults)
	{
		if (this.cachedLevel == this.GetLevel())
		{
			if (this.cachedInts.ContainsKey(row))
			{
				return this.cachedInts[row];
			}
			int value = this._GetInt(row, defaultValue, warnIfDefaults);
			this.cachedInts.Add(row, value);
			return value;
		}
		this.ResetCache();
		return this.GetInt(row, defaultValue, warnIfDefaults);
	}

	public int _GetInt(string row, int defaultValue, bool warnIfDefaults)
	{
		string column = null;
		if (this.FindBestAvailableColumn(row, out column, warnIfDefaults))
		{
			return this._rawSpreadsheet.GetInt(row, column, defaultValue);
		}
		return defaultValue;
	}

	/// <summary>
	/// This single-argument form does not warn when the row is absent, unlike the two-argument
	/// form.
	/// </summary>
	public string GetString(string row)
	{
		return this.GetString(row, null, false);
	}

	public string GetString(string row, string defaultValue)
	{
		return this.GetString(row, defaultValue, true);
	}

	public string GetString(string row, string defaultValue, bool warnIfDefaults)
	{
		string column = null;
		if (this.FindBestAvailableColumn(row, out column, warnIfDefaults))
		{
			return this._rawSpreadsheet.GetString(row, column, defaultValue);
		}
		return defaultValue;
	}

	public bool GetBool(string row, bool defaultValue)
	{
		return this.GetBool(row, defaultValue, true);
	}

	public bool GetBool(string row, bool defaultValue, bool warnIfDefaults)
	{
		string column = null;
		if (this.FindBestAvailableColumn(row, out column, warnIfDefaults))
		{
			return this._rawSpreadsheet.GetBool(row, column, defaultValue);
		}
		return defaultValue;
	}

	public TimeSpan GetTimeSpan(string row)
	{
		return this.GetTimeSpan(row, TimeSpan.Zero, true);
	}

	public TimeSpan GetTimeSpan(string row, TimeSpan defaultValue)
	{
		return this.GetTimeSpan(row, defaultValue, true);
	}

	public TimeSpan GetTimeSpan(string row, TimeSpan defaultValue, bool warnIfDefaults)
	{
		string column = null;
		if (this.FindBestAvailableColumn(row, out column, warnIfDefaults))
		{
			return this._rawSpreadsheet.GetTimeSpan(row, column, defaultValue);
		}
		return defaultValue;
	}

	/// <summary>
	/// Goes through the two-argument GetString, so a missing row logs a warning before the colour
	/// parser falls back to defaultValue.
	/// </summary>
	public Color GetColor(string row, Color defaultValue)
	{
		return UIColorCoding.ParseColorString(this.GetString(row, null), defaultValue);
	}

	public Color GetColor(string row, Color defaultValue, bool warnIfDefaults)
	{
		return UIColorCoding.ParseColorString(this.GetString(row, null, warnIfDefaults), defaultValue);
	}

	/// <summary>
	/// Returns the parsed vector only when the row exists and DEMath.TryParse accepts its text.
	/// With warnIfDefaults set, a missing row logs twice (once in FindBestAvailableColumn and once
	/// here), while unparsable text logs only here.
	/// </summary>
	public Vector2 GetVector2(string row, Vector2 defaultValue, bool warnIfDefaults)
	{
		string column = null;
		Vector2 result = default(Vector2);
		if (this.FindBestAvailableColumn(row, out column, warnIfDefaults))
		{
			string text = this._rawSpreadsheet.GetString(row, column, null);
			if (text != null && DEMath.TryParse(text, out result))
			{
				return result;
			}
		}
		if (warnIfDefaults)
		{
			DEDebug.LogWarning(string.Concat("Unable to read row '", row, "' from spreadsheet ", this.ToString()));
		}
		return defaultValue;
	}

	public bool allowExtendedIdle
	{
		get
		{
			return this.GetBool("allowExtendedIdle", true, false);
		}
	}

	public bool allowMultipleSelection
	{
		get
		{
			return this.GetBool("allowMultipleSelection", false, false);
		}
	}

	public bool allowRepositioning
	{
		get
		{
			return this.GetBool("allowRepositioning", true, false);
		}
	}

	public bool allowUnitDeployment
	{
		get
		{
			return this.GetBool("allowUnitDeployment", false, false);
		}
	}

	public bool allowDeployAnywhere
	{
		get
		{
			return this.GetBool("allowDeployAnywhere", false, false);
		}
	}

	/// <summary>
	/// Built from baseResourcePath, so a sheet without that row yields "*invalid*Atlas".
	/// </summary>
	public string atlasPath
	{
		get
		{
			return this.baseResourcePath + "Atlas";
		}
	}

	public float attackRange
	{
		get
		{
			return this.GetFloat("attackRange", 0.5f, true);
		}
	}

	/// <summary>
	/// The default argument is evaluated on every access, so attackRange is looked up first even
	/// when this row exists. A missing sheltered row silently takes attackRange, which itself
	/// defaults to 0.5.
	/// </summary>
	public float shelteredAttackRange
	{
		get
		{
			return this.GetFloat("shelteredAttackRange", this.attackRange, false);
		}
	}

	public float attackRangeMin
	{
		get
		{
			return this.GetFloat("attackRangeMin", 0.5f, true);
		}
	}

	public string baseResourcePath
	{
		get
		{
			return this.GetString("baseResourcePath", "*invalid*");
		}
	}

	public int bombDamage
	{
		get
		{
			return this.GetInt("bombDamage", 400);
		}
	}

	public int capacity
	{
		get
		{
			return this.GetInt("capacity", 0);
		}
	}

	public float collisionRadius
	{
		get
		{
			return this.GetFloat("collisionRadius", 0.5f);
		}
	}

	public int vaultCapacity_Cash
	{
		get
		{
			return this.GetInt("vaultCapacity_Cash", 0);
		}
	}

	public int vaultCapacity_BadBlue
	{
		get
		{
			return this.GetInt("vaultCapacity_BadBlue", 0);
		}
	}

	public int vaultCapacity_Gold
	{
		get
		{
			return this.GetInt("vaultCapacity_Gold", 0);
		}
	}

	public int maxCount
	{
		get
		{
			return this.GetInt("maxCount", 0);
		}
	}

	public int currencyACost
	{
		get
		{
			return this.GetInt("currencyACost", 0, false);
		}
	}

	public int currencyBCost
	{
		get
		{
			return this.GetInt("currencyBCost", 0, false);
		}
	}

	public int currencyPCost
	{
		get
		{
			return this.GetInt("currencyPCost", 0, false);
		}
	}

	/// <summary>
	/// A costToBuildOrUpgrade string, parsed by DECurrencyAmount.FromString, takes precedence.
	/// Without it, the per-currency rows are checked in the order Cash, BadBlue, Gold, and each
	/// positive one replaces the previous, so currencyACost 100 with currencyPCost 5 gives 5 Gold.
	/// A null or invalid result is logged with a stack trace and replaced by ZeroCash, so the
	/// property never returns null.
	/// </summary>
	public DECurrencyAmount costToBuildOrUpgrade
	{
		get
		{
			DECurrencyAmount amount = null;
			string text = this.GetString("costToBuildOrUpgrade", null, false);
			if (text != null && text.Length > 0)
			{
				amount = DECurrencyAmount.FromString(text);
			}
			else
			{
				if (this.currencyACost > 0)
				{
					amount = DECurrencyAmount.Create(DECurrencyType.Cash, this.currencyACost, false);
				}
				if (this.currencyBCost > 0)
				{
					amount = DECurrencyAmount.Create(DECurrencyType.BadBlue, this.currencyBCost, false);
				}
				if (this.currencyPCost > 0)
				{
					amount = DECurrencyAmount.Create(DECurrencyType.Gold, this.currencyPCost, false);
				}
			}
			if (amount == null || !amount.IsValid())
			{
				DEDebug.LogErrorWithStackTrace("Invalid costToBuildOrUpgrade! Using ZeroCash.");
				amount = DECurrencyAmount.ZeroCash;
			}
			return amount;
		}
	}

	public int cyclesPerShot
	{
		get
		{
			return this.GetInt("cyclesPerShot", 60, false);
		}
	}

	public int costToRearm
	{
		get
		{
			return this.GetInt("costToRearm", 999999999, true);
		}
	}

	public int damagePerAttack
	{
		get
		{
			return this.GetInt("damagePerAttack", 10, true);
		}
	}

	public float damagePerSecond
	{
		get
		{
			return this.GetFloat("damagePerSecond", 9f, true);
		}
	}

	public float speed
	{
		get
		{
			return this.GetFloat("speed", 1f);
		}
	}

	public string description
	{
		get
		{
			return UIText.Get(this.descriptionTextId);
		}
	}

	public string descriptionTextId
	{
		get
		{
			return this.GetString("descriptionTextId", null);
		}
	}

	public string deploymentEffect
	{
		get
		{
			return this.GetString("deploymentEffect", "unit_deployment_ring", false);
		}
	}

	public string deploymentAudioId
	{
		get
		{
			return this.GetString("deploymentAudioId", "ui_unit_deploy", false);
		}
	}

	public bool displayLevelInInfo
	{
		get
		{
			return this.GetBool("displayLevelInInfo", true, false);
		}
	}

	public bool displayHealthBar
	{
		get
		{
			return this.GetBool("displayHealthBar", true, false);
		}
	}

	public string dieAudioId
	{
		get
		{
			return this.GetString("dieAudioId", "game_unit_destroyed", false);
		}
	}

	public bool explodeWhenDestroyed
	{
		get
		{
			return this.GetBool("explodeWhenDestroyed", true, false);
		}
	}

	public string floorHealthy
	{
		get
		{
			return this.GetString("floorHealthy", null, false);
		}
	}

	public string floorDestroyed
	{
		get
		{
			return this.GetString("floorDestroyed", null, true);
		}
	}

	public int healingPerCycle
	{
		get
		{
			return this.GetInt("healingPerCycle", 50);
		}
	}

	public int healingPerSecond
	{
		get
		{
			return this.GetInt("healingPerSecond", 50);
		}
	}

	public int housingSpace
	{
		get
		{
			return this.GetInt("housingSpace", 0, false);
		}
	}

	public string icon
	{
		get
		{
			return this.GetString("icon", string.Empty, false);
		}
	}

	public bool ignoreConnectivity
	{
		get
		{
			return this.GetBool("ignoreConnectivity", false, false);
		}
	}

	public string materialPath
	{
		get
		{
			return this.baseResourcePath + "Material";
		}
	}

	public int maxHitpoints
	{
		get
		{
			return this.GetInt("maxHitpoints", 100);
		}
	}

	public int maxLevel
	{
		get
		{
			return this.GetInt("maxLevel", 1, false);
		}
	}

	public int maxStorage
	{
		get
		{
			return this.GetInt("maxStorage", 100);
		}
	}

	/// <summary>
	/// Divides speed by 60, which matches the 1/60 step the unit states subtract on each Update;
	/// for example, speed 3 gives 0.05 per cycle.
	/// </summary>
	public float movementPerCycle
	{
		get
		{
			return this.speed / 60f;
		}
	}

	public string niceName
	{
		get
		{
			return UIText.Get(this.niceNameTextId);
		}
	}

	public string niceNameTextId
	{
		get
		{
			return this.GetString("niceNameTextId", null);
		}
	}

	public int productionPerHour
	{
		get
		{
			return this.GetInt("productionPerHour", 0);
		}
	}

	public bool requiresBuilderToBuild
	{
		get
		{
			return this.GetBool("requiresBuilderToBuild", true, false);
		}
	}

	public float retreatShootMaxTime
	{
		get
		{
			return this.GetFloat("retreatShootMaxTime", 4f, false);
		}
	}

	public string projectileTypeId
	{
		get
		{
			return this.GetString("projectileTypeId", null, false);
		}
	}

	public bool shakeCameraEffect
	{
		get
		{
			return this.GetBool("shakeCameraEffect", true, false);
		}
	}

	public int spotShadowSizePixels
	{
		get
		{
			return this.GetInt("spotShadowSizePixels", 35, false);
		}
	}

	public string spriteAnim
	{
		get
		{
			return this.GetString("spriteAnim", null, false);
		}
	}

	public string spriteName
	{
		get
		{
			return this.GetString("spriteName", null, false);
		}
	}

	public string spritePrefix
	{
		get
		{
			return this.GetString("spritePrefix", string.Empty, false);
		}
	}

	public string structureDestroyedEffect
	{
		get
		{
			return this.GetString("structureDestroyedEffect", null, false);
		}
	}

	public TimeSpan timeToTrain
	{
		get
		{
			// The default is 100 days (the TimeSpan arguments are days, hours, minutes, seconds
			// and milliseconds), and a missing row logs a warning.
			return this.GetTimeSpan("timeToTrain", new TimeSpan(100, 0, 0, 0, 0));
		}
	}

	public TimeSpan timeToBuildOrUpgrade
	{
		get
		{
			// Defaults to 15 seconds without a warning.
			return this.GetTimeSpan("timeToBuildOrUpgrade", new TimeSpan(0, 0, 0, 15, 0), false);
		}
	}

	public string upgradeAudioId
	{
		get
		{
			return this.GetString("upgradeAudioId", "ui_structure_upgrade", false);
		}
	}

	public bool useGrassCarpet
	{
		get
		{
			return this.GetBool("useGrassCarpet", true, false);
		}
	}

	public bool useScaffolding
	{
		get
		{
			return this.GetBool("useScaffolding", true, false);
		}
	}

	public bool useSpotShadow
	{
		get
		{
			return this.GetBool("useSpotShadow", false, false);
		}
	}

	public string weaponTextId
	{
		get
		{
			return this.GetString("weaponTextId", null, false);
		}
	}

	public string weaponSecondaryTextId
	{
		get
		{
			return this.GetString("weaponSecondaryTextId", null, false);
		}
	}

	public bool attackBreakLoopWait
	{
		get
		{
			return this.GetBool("attackBreakLoopWait", true, false);
		}
	}

	public float zOffsetTweak
	{
		get
		{
			return this.GetFloat("zOffsetTweak", 0f, false);
		}
	}

	public int itemSlots
	{
		get
		{
			return this.GetInt("itemSlots", 0, false);
		}
	}

	private DEObject obj;

	/// <summary>
	/// Null when Init found no spreadsheet, in which case every typed getter returns its default.
	/// </summary>
	private Spreadsheet _rawSpreadsheet;

	/// <summary>
	/// The level the memo tables were filled for; after Init it is -1, which forces a reset on
	/// first use.
	/// </summary>
	private int cachedLevel;

	/// <summary>
	/// Row-to-value memo for cachedLevel, borrowed from floatMaps in Init; cachedInts works the
	/// same way with intMaps.
	/// </summary>
	private Dictionary<string, float> cachedFloats;

	private Dictionary<string, int> cachedInts;

	/// <summary>
	/// Column names indexed by level number, so levelStrings[i] is "LVL" followed by i. The 140
	/// entries cover levels 0 through 139.
	/// </summary>
	private static string[] levelStrings = new string[]
	{
		"LVL0", "LVL1", "LVL2", "LVL3", "LVL4", "LVL5", "LVL6", "LVL7", "LVL8", "LVL9",
		"LVL10", "LVL11", "LVL12", "LVL13", "LVL14", "LVL15", "LVL16", "LVL17", "LVL18", "LVL19",
		"LVL20", "LVL21", "LVL22", "LVL23", "LVL24", "LVL25", "LVL26", "LVL27", "LVL28", "LVL29",
		"LVL30", "LVL31", "LVL32", "LVL33", "LVL34", "LVL35", "LVL36", "LVL37", "LVL38", "LVL39",
		"LVL40", "LVL41", "LVL42", "LVL43", "LVL44", "LVL45", "LVL46", "LVL47", "LVL48", "LVL49",
		"LVL50", "LVL51", "LVL52", "LVL53", "LVL54", "LVL55", "LVL56", "LVL57", "LVL58", "LVL59",
		"LVL60", "LVL61", "LVL62", "LVL63", "LVL64", "LVL65", "LVL66", "LVL67", "LVL68", "LVL69",
		"LVL70", "LVL71", "LVL72", "LVL73", "LVL74", "LVL75", "LVL76", "LVL77", "LVL78", "LVL79",
		"LVL80", "LVL81", "LVL82", "LVL83", "LVL84", "LVL85", "LVL86", "LVL87", "LVL88", "LVL89",
		"LVL90", "LVL91", "LVL92", "LVL93", "LVL94", "LVL95", "LVL96", "LVL97", "LVL98", "LVL99",
		"LVL100", "LVL101", "LVL102", "LVL103", "LVL104", "LVL105", "LVL106", "LVL107", "LVL108", "LVL109",
		"LVL110", "LVL111", "LVL112", "LVL113", "LVL114", "LVL115", "LVL116", "LVL117", "LVL118", "LVL119",
		"LVL120", "LVL121", "LVL122", "LVL123", "LVL124", "LVL125", "LVL126", "LVL127", "LVL128", "LVL129",
		"LVL130", "LVL131", "LVL132", "LVL133", "LVL134", "LVL135", "LVL136", "LVL137", "LVL138", "LVL139"
	};

	/// <summary>
	/// Pools shared by all helpers: Init takes one dictionary from each, and Dispose gives it back.
	/// </summary>
	private static DEConcurrentAllocator<Dictionary<string, float>> floatMaps = new DEConcurrentAllocator<Dictionary<string, float>>((Action<Dictionary<string, float>>)null, (Action<Dictionary<string, float>>)null);

	private static DEConcurrentAllocator<Dictionary<string, int>> intMaps = new DEConcurrentAllocator<Dictionary<string, int>>((Action<Dictionary<string, int>>)null, (Action<Dictionary<string, int>>)null);
}
