/// <summary>
/// Keeps counters of player activity plus two values used only for achievements, and moves them to
/// and from a DEObjectData key and value store. ToData writes only values above zero. FromData
/// reads each key back by the same name, so the key strings in the two methods must match exactly.
/// ToString passes the object to DEExtensions.ObjectSummary, and the reset and debug methods change
/// the counters in place.
/// </summary>
public class DEGameStats1
{
	// global counters
	public int partiesThrown;
	public int partiesThrownForOthers;
	public int structuresCloaked;
	public int structuresCloakedForOthers;
	public int mafiaWarsAttacksWon;
	public int mafiaWarsDefensesWon;
	public int sentItems;
	public int receivedItems;

	public int showdownRaidsWon;
	public int showdownDefensesWon;
	public int showdownRevengesWon;
	public int showdownTourneyVictories;
	public int showdownTourneyHighestArenaVictories;

	// achievement only stats stored here
	public long totalCurrencyASpend;
	public int lastMansionLevelSuperiorCardGiven;

	/// <summary>
	/// Sets the listed counters and the mansion level to zero, then calls ResetAchievements.
	/// </summary>
	public void ResetAll()
	{
		partiesThrown = 0;
		partiesThrownForOthers = 0;
		structuresCloaked = 0;
		structuresCloakedForOthers = 0;
		mafiaWarsAttacksWon = 0;
		mafiaWarsDefensesWon = 0;
		sentItems = 0;
		receivedItems = 0;
		showdownTourneyVictories = 0;
		showdownTourneyHighestArenaVictories = 0;
		lastMansionLevelSuperiorCardGiven = 0;
		ResetAchievements();
	}
	
	public void ResetAchievements()
	{
	}
	
	/// <summary>
	/// For testing, the party and cloak counters go up by 10 and the other counters by 1.
	/// totalCurrencyASpend and lastMansionLevelSuperiorCardGiven are not changed.
	/// </summary>
	public void DebugProgress()
	{
		partiesThrown += 10;
		partiesThrownForOthers += 10;
		structuresCloaked += 10;
		structuresCloakedForOthers += 10;
		mafiaWarsAttacksWon ++;
		mafiaWarsDefensesWon ++;
		sentItems ++;
		receivedItems ++;
		showdownRaidsWon++;
		showdownDefensesWon++;
		showdownRevengesWon++;
		showdownTourneyVictories++;
		showdownTourneyHighestArenaVictories++;
	}
	
	public override string ToString( )
	{
		return DEExtensions.ObjectSummary( this );
	}

	/// <summary>
	/// A counter that is zero or negative writes no key, so the result holds only counters that
	/// have moved. A fresh object gives an empty DEObjectData.
	/// </summary>
	public DEObjectData ToData()
	{
		DEObjectData returnValue = new DEObjectData();
		
		if (partiesThrown > 0)
		{
			returnValue.SetInt("partiesThrown", partiesThrown);
		}

		if (partiesThrownForOthers > 0)
		{
			returnValue.SetInt("partiesThrownForOthers", partiesThrownForOthers);
		}

		if (structuresCloaked > 0)
		{
			returnValue.SetInt("structuresCloaked", structuresCloaked);
		}

		if (structuresCloakedForOthers > 0)
		{
			returnValue.SetInt("structuresCloakedForOthers", structuresCloakedForOthers);
		}

		if (mafiaWarsAttacksWon > 0)
		{
			returnValue.SetInt("mafiaWarsAttacksWon", mafiaWarsAttacksWon);
		}

		if (mafiaWarsDefensesWon > 0)
		{
			returnValue.SetInt("mafiaWarsDefensesWon", mafiaWarsDefensesWon);
		}

		if (sentItems > 0)
		{
			returnValue.SetInt("sentItems", sentItems);
		}

		if (receivedItems > 0)
		{
			returnValue.SetInt("receivedItems", receivedItems);
		}

		if (showdownRaidsWon > 0)
		{
			returnValue.SetInt("showdownRaidsWon", showdownRaidsWon);
		}

		if (showdownDefensesWon > 0)
		{
			returnValue.SetInt("showdownDefensesWon", showdownDefensesWon);
		}

		if (showdownRevengesWon > 0)
		{
			returnValue.SetInt("showdownRevengesWon", showdownRevengesWon);
		}

		if (showdownTourneyVictories > 0)
		{
			returnValue.SetInt("showdownTourneyVictories", showdownTourneyVictories);
		}

		if (showdownTourneyHighestArenaVictories > 0)
		{
			returnValue.SetInt("showdownTourneyHighestArenaVictories", showdownTourneyHighestArenaVictories);
		}

		// This is the only long field, so it uses SetLong here and GetLong in FromData. The two
		// calls must stay paired.
		if (totalCurrencyASpend > 0)
		{	
			returnValue.SetLong("totalCurrencyASpend", totalCurrencyASpend);
		}

		if (lastMansionLevelSuperiorCardGiven > 0)
		{
			returnValue.SetInt("lastMansionLevelSuperiorCardGiven", lastMansionLevelSuperiorCardGiven);
		}
		
		return returnValue;
	}

	/// <summary>
	/// Null data gives null. Every key is read without checking that it exists, so a counter that
	/// ToData skipped comes back as whatever GetInt or GetLong returns for a missing name.
	/// </summary>
	public static DEGameStats1 FromData(DEObjectData data)
	{
		if (data == null) { return null; }
		
		DEGameStats1 returnValue = new DEGameStats1();
		returnValue.partiesThrown = data.GetInt("partiesThrown");
		returnValue.partiesThrownForOthers = data.GetInt("partiesThrownForOthers");
		returnValue.structuresCloaked = data.GetInt("structuresCloaked");
		returnValue.structuresCloakedForOthers = data.GetInt("structuresCloakedForOthers");
		returnValue.mafiaWarsAttacksWon = data.GetInt("mafiaWarsAttacksWon");
		returnValue.mafiaWarsDefensesWon = data.GetInt("mafiaWarsDefensesWon");
		returnValue.sentItems = data.GetInt("sentItems");
		returnValue.receivedItems = data.GetInt("receivedItems");
		returnValue.showdownDefensesWon = data.GetInt("showdownDefensesWon");
		returnValue.showdownRaidsWon = data.GetInt("showdownRaidsWon");
		returnValue.showdownRevengesWon = data.GetInt("showdownRevengesWon");
		returnValue.showdownTourneyVictories = data.GetInt("showdownTourneyVictories");
		returnValue.showdownTourneyHighestArenaVictories = data.GetInt("showdownTourneyHighestArenaVictories");
		returnValue.totalCurrencyASpend = data.GetLong("totalCurrencyASpend");
		returnValue.lastMansionLevelSuperiorCardGiven = data.GetInt("lastMansionLevelSuperiorCardGiven");
		
		return returnValue;
	}
}
