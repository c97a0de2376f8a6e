/*
 * Tracks, for each attacker and target pairing, the range of damage seen in play and the range of
 * spreadsheet damage values, and checks a submitted record against what has been gathered.
 * RecordData builds the table from live hits. AddValidData merges in a whole record. FromBytes
 * rebuilds the table from the list that ToBytes writes out through AsList. Verify finds the stored
 * record for the same pairing through RetrieveFor and passes the real comparison to
 * DEHitpointData.CompareWith. Every path builds its keys with ComputeHash, and it always uses the
 * attacker's friendliness for both the attacker key and the target key.
 */
using System.Collections.Generic;
using System.Text;

public class DEHitRecorder
{
	/// <summary>
	/// The outer key is the attacker hash and the inner key is the target hash, and each inner
	/// value is the one merged record for that pairing. Entries are found by these integer keys
	/// alone, and the stored ids are never compared.
	/// </summary>
	private Dictionary<int, Dictionary<int, DEHitpointData>> data = new Dictionary<int, Dictionary<int, DEHitpointData>>();

	/// <summary>
	/// The key is the Jenkins hash of the id, plus level times 100, plus 1 when friendly. For
	/// example, an id hashing to 5000 at level 3 with a friendly attacker gives 5000 + 300 + 1 =
	/// 5301.
	/// </summary>
	private static int ComputeHash(string objectTypeId, int level, bool attackerFriendly)
	{
		int returnValue = DEJenkinsHash.ComputeHash(objectTypeId);
		returnValue += (level * 100);
		if (attackerFriendly)
		{
			returnValue ++;
		}
		return returnValue;
	}

	/// <summary>
	/// A hit where either object or either id is null is logged and dropped. The first hit for a
	/// pairing creates the record and seeds both ends of each range with that hit's values. Later
	/// hits only widen the min and max bounds.
	/// </summary>
	public void RecordData(float inflictedDamage, float spreadsheetPoints, DEObject target, DEObject attacker)
	{
		if (target == null || attacker == null || target.objectTypeId == null || attacker.objectTypeId == null)
		{
			DEDebug.LogError.Invoke("DEHitRecorder - defender == null || attacker == null || defender.objectTypeId == null || attacker.objectTypeId == null");
			return;
		}

		// A structure always counts as friendly, and a unit uses its own friendly flag. Any other
		// kind of attacker counts as unfriendly.
		bool attackerIsFriendly = attacker is DEObject_Structure || (attacker is DEObject_Unit && (attacker as DEObject_Unit).friendly);

		int attackerHash = ComputeHash(attacker.objectTypeId, attacker.level, attackerIsFriendly);
		if (!data.ContainsKey(attackerHash))
		{
			data.Add(attackerHash, new Dictionary<int, DEHitpointData>());
		}
		// The target key also takes the attacker's friendliness, so one target type and level gets
		// separate entries for friendly and unfriendly attackers.
		int targetHash = ComputeHash(target.objectTypeId, target.level, attackerIsFriendly);
		Dictionary<int, DEHitpointData> attackerDictionary = data[attackerHash];
		if (!attackerDictionary.ContainsKey(targetHash))
		{
			DEHitpointData hpd = new DEHitpointData();
			hpd.attackerObjectTypeId = attacker.objectTypeId;
			hpd.attackerLevel = attacker.level;
			hpd.attackerIsFriendly = attackerIsFriendly;
			hpd.targetObjectTypeId = target.objectTypeId;
			hpd.targetLevel = target.level;
			// Both max hitpoint values are captured only when the entry is created, and later hits
			// on the same pairing never refresh them.
			hpd.targetMaxHitpoints = target.spreadsheet.maxHitpoints;
			hpd.attackerMaxHitpoints = attacker.spreadsheet.maxHitpoints;
			hpd.maxDamageObserved = inflictedDamage;
			hpd.minDamageObserved = inflictedDamage;
			hpd.attackerSpreadsheetDamage_Min = spreadsheetPoints;
			hpd.attackerSpreadsheetDamage_Max = spreadsheetPoints;

			attackerDictionary.Add(targetHash, hpd);
		}
		else
		{
			DEHitpointData hpd = attackerDictionary[targetHash];
			if (hpd.minDamageObserved > inflictedDamage)
			{
				hpd.minDamageObserved = inflictedDamage;
			}

			if (hpd.maxDamageObserved < inflictedDamage)
			{
				hpd.maxDamageObserved = inflictedDamage;
			}

			if (hpd.attackerSpreadsheetDamage_Max < spreadsheetPoints)
			{
				hpd.attackerSpreadsheetDamage_Max = spreadsheetPoints;
			}
			
			if (hpd.attackerSpreadsheetDamage_Min > spreadsheetPoints)
			{
				hpd.attackerSpreadsheetDamage_Min = spreadsheetPoints;
			}
		}
	}

	/// <summary>
	/// If the pairing is new, the passed instance itself is stored, so later changes to that object
	/// show up in the table. Otherwise only the four range fields of the existing entry are
	/// widened, and its hitpoints and identity fields stay as they were.
	/// </summary>
	public void AddValidData(DEHitpointData hpd)
	{
		int attackerHash = ComputeHash(hpd.attackerObjectTypeId, hpd.attackerLevel, hpd.attackerIsFriendly);
		if (!data.ContainsKey(attackerHash))
		{
			data.Add(attackerHash, new Dictionary<int, DEHitpointData>());
		}
		int targetHash = ComputeHash(hpd.targetObjectTypeId, hpd.targetLevel, hpd.attackerIsFriendly);
		Dictionary<int, DEHitpointData> attackerDictionary = data[attackerHash];
		if (!attackerDictionary.ContainsKey(targetHash))
		{
			attackerDictionary.Add(targetHash, hpd);
		}
		else
		{
			DEHitpointData localHpd = attackerDictionary[targetHash];
			
			if (localHpd.minDamageObserved > hpd.minDamageObserved)
			{
				localHpd.minDamageObserved = hpd.minDamageObserved;
			}
			
			if (localHpd.maxDamageObserved < hpd.maxDamageObserved)
			{
				localHpd.maxDamageObserved = hpd.maxDamageObserved;
			}
			
			if (localHpd.attackerSpreadsheetDamage_Min > hpd.attackerSpreadsheetDamage_Min)
			{
				localHpd.attackerSpreadsheetDamage_Min = hpd.attackerSpreadsheetDamage_Min;
			}
			
			if (localHpd.attackerSpreadsheetDamage_Max < hpd.attackerSpreadsheetDamage_Max)
			{
				localHpd.attackerSpreadsheetDamage_Max = hpd.attackerSpreadsheetDamage_Max;
			}
		}
	}

	/// <summary>
	/// Returns null when either the attacker level or the target level of the lookup has no entry.
	/// Callers must pass the attacker's friendliness, because it is folded into both keys.
	/// </summary>
	private DEHitpointData RetrieveFor(string attackerObjectTypeId, int attackerLevel, bool attackerIsFriendly, string targetObjectTypeId, int targetLevel)
	{
		int attackerHash = ComputeHash(attackerObjectTypeId, attackerLevel, attackerIsFriendly);
		if (!data.ContainsKey(attackerHash))
		{
			return null;
		}
		
		int targetHash = ComputeHash(targetObjectTypeId, targetLevel, attackerIsFriendly);
		Dictionary<int, DEHitpointData> attackerDictionary = data[attackerHash];
		if (!attackerDictionary.ContainsKey(targetHash))
		{
			return null;
		}
		
		return attackerDictionary[targetHash];
	}
	
	/// <summary>
	/// Writes one block per pairing, grouped by attacker key with a blank line between groups. Each
	/// block shows spreadsheet min damage, observed max damage and target max hitpoints.
	/// </summary>
	public override string  ToString ()
	{
		StringBuilder output = new StringBuilder();
		foreach(KeyValuePair<int, Dictionary<int, DEHitpointData>> pair1 in data)
		{
			foreach(KeyValuePair<int, DEHitpointData> pair2 in pair1.Value)
			{
				output.Append(pair2.Value.attackerObjectTypeId + " " + pair2.Value.attackerLevel);
				output.Append("\n\t");
				output.Append(pair2.Value.targetObjectTypeId + " " + pair2.Value.targetLevel);
				output.Append("\n\t");
				output.Append(pair2.Value.attackerSpreadsheetDamage_Min + " " + pair2.Value.maxDamageObserved + " " + pair2.Value.targetMaxHitpoints);
				output.Append("\n");
			}
			output.Append("\n");
		}
		return output.ToString();
	}

	/// <summary>
	/// Flattens both dictionary levels into one list of the stored instances. The order follows
	/// dictionary enumeration.
	/// </summary>
	public List<DEHitpointData> AsList()
	{
		List<DEHitpointData> returnValue = new List<DEHitpointData>();
		foreach(KeyValuePair<int, Dictionary<int, DEHitpointData>> pair1 in data)
		{
			foreach(KeyValuePair<int, DEHitpointData> pair2 in pair1.Value)
			{
				returnValue.Add(pair2.Value);
			}
		}
		return returnValue;
	}

	public byte[] ToBytes()
	{
		return DESerializer.ToBytes(AsList());
	}

	/// <summary>
	/// Null bytes are logged and give null. Unlike AddValidData, a duplicate pairing in the list is
	/// not merged: the first one is kept and later ones are dropped.
	/// </summary>
	public static DEHitRecorder FromBytes(byte[] bytes)
	{
		if (bytes == null)
		{
			DEDebug.LogError.Invoke("DEHitRecorder.FromData - bytes");
			return null;
		}
		
		DEHitRecorder returnValue = new DEHitRecorder();
		List<DEHitpointData> list = DEDeserializer.FromBytes<List<DEHitpointData>>(bytes);
		for (int i = 0; i < list.Count; i ++)
		{
			DEHitpointData hpd = list[i];
			int attackerHash = ComputeHash(hpd.attackerObjectTypeId, hpd.attackerLevel, hpd.attackerIsFriendly);
			if (!returnValue.data.ContainsKey(attackerHash))
			{
				returnValue.data.Add(attackerHash, new Dictionary<int, DEHitpointData>());
			}
			Dictionary<int, DEHitpointData> attackerDictionary = returnValue.data[attackerHash];
			int targetHash = ComputeHash(hpd.targetObjectTypeId, hpd.targetLevel, hpd.attackerIsFriendly);
			if (!attackerDictionary.ContainsKey(targetHash))
			{
				attackerDictionary.Add(targetHash, hpd);
			}
		}
		return returnValue;
	}
	
	/// <summary>
	/// A null record counts as Hacked. A match on the attacker ignore list, then on the target
	/// ignore list, returns Valid before any lookup. A pairing with no stored data gives
	/// NeedMoreData.
	/// </summary>
	public DEHitpointVerificationResult Verify(DEHitpointData hpd, StringBuilder report, float discrepancyMultiplier, string[] objectTypeIdsToIgnore, string[] objectTypeIdsToIgnoreTarget, int hitpointTolerance)
	{
		if (hpd == null)
		{
			report.Append("Verify - hpd is null\n");
			return DEHitpointVerificationResult.Hacked;
		}
		
		if (objectTypeIdsToIgnore != null)
		{
			for (int i = 0; i < objectTypeIdsToIgnore.Length; i ++)
			{
				if (hpd.attackerObjectTypeId == objectTypeIdsToIgnore[i])
				{
					return DEHitpointVerificationResult.Valid;
				}
			}
		}
		
		if (objectTypeIdsToIgnoreTarget != null)
		{
			for (int i = 0; i < objectTypeIdsToIgnoreTarget.Length; i ++)
			{
				if (hpd.targetObjectTypeId == objectTypeIdsToIgnoreTarget[i])
				{
					return DEHitpointVerificationResult.Valid;
				}
			}
		}

		DEHitpointData hpd2 = RetrieveFor(hpd.attackerObjectTypeId, hpd.attackerLevel, hpd.attackerIsFriendly, hpd.targetObjectTypeId, hpd.targetLevel);
		if (hpd2 == null)
		{
			return DEHitpointVerificationResult.NeedMoreData;
		}
		
		// The stored record is the reference and the submitted one is passed as other, so the
		// multiplier and tolerance scale the stored values.
		return hpd2.CompareWith(hpd, report, discrepancyMultiplier, hitpointTolerance);
	}
}
