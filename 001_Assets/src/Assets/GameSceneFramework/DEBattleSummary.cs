/*
 * Identity, loot and points fields sit beside two private records: positions of killed units and
 * the last known hit points of each structure, by id. During a battle, callers add killed units
 * and positions and record structure hit points; attackerWon and starsAwarded are derived from
 * percentageDestroyed, a fraction where 1 is the whole town. ToData and FromData carry everything
 * through DEObjectData, with the hit points stored as indexed "idN"/"hpN" pairs. VerboseCompare
 * logs every field where two summaries differ.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The outcome of one battle: who fought, loot, destruction and points, kept up during the battle by the
/// defending game state (killed units, structure hit points), completed by GetFinalBattleSummary and sent
/// to the server, which returns it in the battle log, replays and shared replays.
/// </summary>
public class DEBattleSummary
{
	public int id = -1;
	public int attackerId = -1;
	public string attackerName;
	public int attackerGroupId = -1;
	public string attackerGroupName;
	public int defenderId = -1;
	public string defenderName;
	public int defenderGroupId = -1;
	public string defenderGroupName;
	public int defendersPower;
	public int attackersPointChange;
	public int defendersPointChange;
	public int currencyATaken;
	public int currencyBTaken;
	public float percentageDestroyed;
	public float percentageOfDefensiveStructuresDestroyed;
	public bool isShowdownRaid;
	public bool isMafiaWarsMatch;
	public bool socialSharingSucceeded;
	public bool replayAvailable;
	public bool simulatedOnServer;
	public bool revengeTaken;
	public DateTime lastCommandTime;
	public int lastCycle;
	/// <summary>
	/// Written to data only when not null.
	/// </summary>
	public byte[] hpd;
	public byte[] objectDeathData;

	public HousedUnits killedAttackingHousedUnits = new HousedUnits();
	public HousedUnits killedDefendingHousedUnits = new HousedUnits();
	/// <summary>
	/// Flat floats: entry 2k is the x and entry 2k+1 the y of the k-th killed unit recorded.
	/// </summary>
	private List<float> killedUnitPositions = new List<float>(); // x,y pairs
	/// <summary>
	/// Keyed by structure id; recording the same structure again overwrites its value, so the last
	/// call wins.
	/// </summary>
	private Dictionary<int, float> structureHitpoints = new Dictionary<int, float>();

	// Destroying half the town (the mansion alone counts as half) wins the battle.
	public bool attackerWon { get { return percentageDestroyed >= 0.5f; } }

	/// <summary>
	/// Traced: 1.0 gives 3, 0.8 gives 2, 0.6 gives 1 (attackerWon), 0.4 gives 0.
	/// </summary>
	public int starsAwarded
	{
		get
		{
			if (percentageDestroyed >= 1f) return 3;
			if (percentageDestroyed >= 0.75f) return 2;
			return attackerWon ? 1 : 0;
		}
	}

	public void AddKilledAttackingHousedUnit(HousedUnit unit)
	{
		killedAttackingHousedUnits.Add(unit);
	}

	public void AddKilledDefendingHousedUnit(HousedUnit unit)
	{
		killedDefendingHousedUnits.Add(unit);
	}

	public void AddKilledUnitPosition(Vector2 position)
	{
		killedUnitPositions.Add(position.x);
		killedUnitPositions.Add(position.y);
	}

	/// <summary>
	/// Stores the structure's hit points at the moment of the call; the structure must not be null.
	/// </summary>
	public void SetStructureHitpoints(DEObject_Structure structure)
	{
		structureHitpoints[structure.id] = structure.hitPoints;
	}

	// Compares a client's summary with the one the server's simulation produced, reporting each difference.
	public bool VerboseCompare(DEBattleSummary other)
	{
		// A null summary counts as different: it logs a warning and returns false.
		if (other == null)
		{
			DEDebug.LogWarning("VerboseCompare - other summary is null");
			return false;
		}

		List<string> differences = new List<string>();
		if (currencyATaken != other.currencyATaken) differences.Add("currencyATaken " + currencyATaken + " != " + other.currencyATaken);
		if (currencyBTaken != other.currencyBTaken) differences.Add("currencyBTaken " + currencyBTaken + " != " + other.currencyBTaken);
		// Floats are compared with a tolerance, 0.0001 here and 0.01 for structure hit points, so
		// rounding in either simulation does not count as a difference.
		if (Mathf.Abs(percentageDestroyed - other.percentageDestroyed) > 0.0001f) differences.Add("percentageDestroyed " + percentageDestroyed + " != " + other.percentageDestroyed);
		if (attackersPointChange != other.attackersPointChange) differences.Add("attackersPointChange " + attackersPointChange + " != " + other.attackersPointChange);
		// Only the numbers of killed units are compared, not which units. defendersPointChange and
		// killedUnitPositions are not compared at all.
		if (killedAttackingHousedUnits.Size() != other.killedAttackingHousedUnits.Size()) differences.Add("killedAttackingHousedUnits " + killedAttackingHousedUnits.Size() + " != " + other.killedAttackingHousedUnits.Size());
		if (killedDefendingHousedUnits.Size() != other.killedDefendingHousedUnits.Size()) differences.Add("killedDefendingHousedUnits " + killedDefendingHousedUnits.Size() + " != " + other.killedDefendingHousedUnits.Size());
		// Checks only the structures this summary has; structures only the other has are caught by
		// the count check below. Example: this has {5}, other has {5, 9}: the loop finds nothing,
		// then 1 != 2 adds a difference.
		foreach (KeyValuePair<int, float> kvp in structureHitpoints)
		{
			float otherHitpoints;
			if (!other.structureHitpoints.TryGetValue(kvp.Key, out otherHitpoints) || Mathf.Abs(kvp.Value - otherHitpoints) > 0.01f)
			{
				differences.Add("structure " + kvp.Key + " hitpoints " + kvp.Value + " != " + (other.structureHitpoints.ContainsKey(kvp.Key) ? otherHitpoints.ToString() : "none"));
			}
		}
		if (structureHitpoints.Count != other.structureHitpoints.Count) differences.Add("structures hit " + structureHitpoints.Count + " != " + other.structureHitpoints.Count);

		// Every difference is logged with the battle id; the result is true only when none was
		// found.
		for (int i = 0; i < differences.Count; i++)
		{
			DEDebug.LogWarning("Battle " + id + " summary differs: " + differences[i]);
		}
		return differences.Count == 0;
	}

	public DEObjectData ToData()
	{
		DEObjectData data = new DEObjectData();
		data.SetInt("id", this.id);
		data.SetInt("attackerId", this.attackerId);
		data.SetString("attackerName", this.attackerName);
		data.SetInt("attackerGroupId", this.attackerGroupId);
		data.SetString("attackerGroupName", this.attackerGroupName);
		data.SetInt("defenderId", this.defenderId);
		data.SetString("defenderName", this.defenderName);
		data.SetInt("defenderGroupId", this.defenderGroupId);
		data.SetString("defenderGroupName", this.defenderGroupName);
		data.SetInt("defendersPower", this.defendersPower);
		data.SetInt("attackersPointChange", this.attackersPointChange);
		data.SetInt("defendersPointChange", this.defendersPointChange);
		data.SetInt("currencyATaken", this.currencyATaken);
		data.SetInt("currencyBTaken", this.currencyBTaken);
		data.SetFloat("percentageDestroyed", this.percentageDestroyed);
		data.SetFloat("percentageOfDefensiveStructuresDestroyed", this.percentageOfDefensiveStructuresDestroyed);
		data.SetBool("isShowdownRaid", this.isShowdownRaid);
		data.SetBool("isMafiaWarsMatch", this.isMafiaWarsMatch);
		data.SetBool("socialSharingSucceeded", this.socialSharingSucceeded);
		data.SetBool("replayAvailable", this.replayAvailable);
		data.SetBool("simulatedOnServer", this.simulatedOnServer);
		data.SetBool("revengeTaken", this.revengeTaken);
		data.SetDate("lastCommandTime", this.lastCommandTime);
		data.SetInt("lastCycle", this.lastCycle);
		if (this.hpd != null)
		{
			data.SetBytes("hpd", this.hpd);
		}
		if (this.objectDeathData != null)
		{
			data.SetBytes("objectDeathData", this.objectDeathData);
		}
		data.SetData("killedAttackingHousedUnits", this.killedAttackingHousedUnits.Save());
		data.SetData("killedDefendingHousedUnits", this.killedDefendingHousedUnits.Save());
		data.SetFloatList("killedUnitPositions", this.killedUnitPositions);
		// i runs 0..n-1 whatever order the dictionary yields, so the keys have no gaps, which
		// FromData relies on because it stops at the first missing "idN".
		DEObjectData hitpoints = new DEObjectData();
		int i = 0;
		foreach (KeyValuePair<int, float> kvp in this.structureHitpoints)
		{
			hitpoints.SetInt("id" + i, kvp.Key);
			hitpoints.SetFloat("hp" + i, kvp.Value);
			i++;
		}
		data.SetData("structureHitpoints", hitpoints);
		return data;
	}

	public static DEBattleSummary FromData(DEObjectData data)
	{
		if (data == null)
		{
			return null;
		}

		DEBattleSummary result = new DEBattleSummary();
		result.id = data.GetInt("id", -1);
		result.attackerId = data.GetInt("attackerId", -1);
		result.attackerName = data.GetString("attackerName", null);
		result.attackerGroupId = data.GetInt("attackerGroupId", -1);
		result.attackerGroupName = data.GetString("attackerGroupName", null);
		result.defenderId = data.GetInt("defenderId", -1);
		result.defenderName = data.GetString("defenderName", null);
		result.defenderGroupId = data.GetInt("defenderGroupId", -1);
		result.defenderGroupName = data.GetString("defenderGroupName", null);
		result.defendersPower = data.GetInt("defendersPower");
		result.attackersPointChange = data.GetInt("attackersPointChange");
		result.defendersPointChange = data.GetInt("defendersPointChange");
		result.currencyATaken = data.GetInt("currencyATaken");
		result.currencyBTaken = data.GetInt("currencyBTaken");
		result.percentageDestroyed = data.GetFloat("percentageDestroyed");
		result.percentageOfDefensiveStructuresDestroyed = data.GetFloat("percentageOfDefensiveStructuresDestroyed");
		result.isShowdownRaid = data.GetBool("isShowdownRaid");
		result.isMafiaWarsMatch = data.GetBool("isMafiaWarsMatch");
		result.socialSharingSucceeded = data.GetBool("socialSharingSucceeded");
		result.replayAvailable = data.GetBool("replayAvailable");
		result.simulatedOnServer = data.GetBool("simulatedOnServer");
		result.revengeTaken = data.GetBool("revengeTaken");
		result.lastCommandTime = data.GetDate("lastCommandTime");
		result.lastCycle = data.GetInt("lastCycle");
		result.hpd = data.GetBytes("hpd");
		result.objectDeathData = data.GetBytes("objectDeathData");
		// Fills the empty HousedUnits instances the field initializers made.
		result.killedAttackingHousedUnits.Restore(data.GetData("killedAttackingHousedUnits"));
		result.killedDefendingHousedUnits.Restore(data.GetData("killedDefendingHousedUnits"));
		// Without stored positions the list stays the empty one from the initializer, so it is not
		// null.
		List<float> positions = data.GetFloatList("killedUnitPositions");
		if (positions != null)
		{
			result.killedUnitPositions = positions;
		}
		DEObjectData hitpoints = data.GetData("structureHitpoints");
		// Reads pairs until "id" + i is missing; a repeated id keeps the later hit points.
		for (int i = 0; hitpoints != null && hitpoints.ContainsKey("id" + i); i++)
		{
			result.structureHitpoints[hitpoints.GetInt("id" + i)] = hitpoints.GetFloat("hp" + i);
		}
		return result;
	}
}
