/*
 * Loads (mansion level, reward) thresholds from the "ReferralRewards" sheet the first time rewards
 * is read. Rows with a bad level or reward are skipped, and the rest are sorted by ascending
 * level. GetNextReward returns the first threshold strictly above the given level. With thresholds
 * 5 and 10, level 5 gets the level-10 entry, and level 10 or higher gets null.
 */
using System;
using System.Collections.Generic;
using Priralin;
using UnityEngine;

public static class DEReferralRewards
{
	static List<Pair<int, DECurrencyAmount>> _rewards = null;
	
	public static List<Pair<int, DECurrencyAmount>> rewards {
		get {
			// When Load fails it returns null, so _rewards stays null and the next access tries
			// loading again.
			if (null == _rewards) {
				_rewards = Load();
			}
			
			return _rewards;
		}
	}
	
	public static Pair<int, DECurrencyAmount> GetNextReward(int mansionLevel)
	{
		for (int i = 0; i < rewards.Count; i++) {
			// Strict comparison, so a reward whose level has already been reached is not returned.
			if (mansionLevel < rewards[i].first)
			{
				return rewards[i];
			}
		}
		
		return null;
	}

	static List<Pair<int, DECurrencyAmount>> Load ()
	{
		List<Pair<int, DECurrencyAmount>> rewards_ = new List<Pair<int,DECurrencyAmount>>();
		
		Spreadsheet sheet = Spreadsheet.FromResourceName("ReferralRewards");
		
		if (null == sheet) {
			DEDebug.LogErrorWithStackTrace("Error loading referral rewards spreadsheet!");
			return null;
		}
		
		int row = 0;
		
		// Rows are read as keys "0", "1", … until one has no mansion_level cell. Skipped rows
		// still advance the counter.
		while (sheet.ContainsKey(row.ToString(), "mansion_level")) 
		{
			string mansionLevelStr = sheet.GetString(row.ToString(), "mansion_level", null);
			
			int mansionLevel = -1;
			
			if (null == mansionLevelStr || mansionLevelStr.Length < 1 || !int.TryParse(mansionLevelStr, out mansionLevel))
			{
				DEDebug.LogErrorWithStackTrace("DEReferralRewards - invalid mansionLevel at row " + row);
				row ++;
				continue;
			}
			
			DECurrencyAmount reward = DECurrencyAmount.FromString(sheet.GetString(row.ToString(), "reward"));
			
			if (!reward.IsValid())
			{
				DEDebug.LogError("DEReferralRewards - invalid reward at row " + row);
				row ++;
				continue;
			}
			
			Pair<int, DECurrencyAmount> pair = new Pair<int, DECurrencyAmount>(mansionLevel, reward);
			
			rewards_.Add (pair);
			
			row ++;
		}
		
		// Sorting makes the first match in GetNextReward the nearest higher threshold, whatever
		// order the sheet rows are in.
		rewards_.Sort((Pair<int, DECurrencyAmount> a, Pair<int, DECurrencyAmount> b) => a.first.CompareTo(b.first));
		
		return rewards_;
	}
}
