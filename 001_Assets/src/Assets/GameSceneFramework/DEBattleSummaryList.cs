/*
 * Wraps a list of summaries. ToData writes them under "0", "1", ... in order, and FromData reads
 * consecutive keys until one is missing, parsing each with DEBattleSummary.FromData.
 */
using System.Collections.Generic;

/// <summary>
/// The battle log: summaries of a player's recent battles, items "0".."n" of the battle_log response.
/// </summary>
public class DEBattleSummaryList
{
	private List<DEBattleSummary> list = new List<DEBattleSummary>();

	public int count { get { return list.Count; } }

	/// <summary>
	/// A null summary is dropped, so in FromData an entry that parses to null is skipped and later
	/// entries shift down one index.
	/// </summary>
	public void Add(DEBattleSummary summary)
	{
		if (summary != null)
		{
			list.Add(summary);
		}
	}

	/// <summary>
	/// No range check: an index outside 0..count-1 makes the List indexer throw
	/// ArgumentOutOfRangeException.
	/// </summary>
	public DEBattleSummary GetAt(int index)
	{
		return list[index];
	}

	public DEObjectData ToData()
	{
		DEObjectData data = new DEObjectData();
		for (int i = 0; i < list.Count; i++)
		{
			data.SetData(i.ToString(), list[i].ToData());
		}
		return data;
	}

	public static DEBattleSummaryList FromData(DEObjectData data)
	{
		if (data == null)
		{
			return null;
		}

		DEBattleSummaryList result = new DEBattleSummaryList();
		for (int i = 0; data.ContainsKey(i.ToString()); i++)
		{
			result.Add(DEBattleSummary.FromData(data.GetData(i.ToString())));
		}
		return result;
	}
}
