using System;
using ProtoBuf;
using UnityEngine;

[Serializable]
[ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
public class DEGameStats
{
	// global counters
	public int totalSpecialCurrencyCollectedFromMap;	// increases when you win!
	public int totalCurrencyASpend;						// total Cash spent. does not decrease on sell or training endow
	public int totalCurrencyBSpend;						// total Crime Cash spent. does not decrease on sell or training endow
	public int attacksWon;
	public int defensesWon;
	public int revengesWon;
	public int donatedTroops;
	public int receivedTroops;
	public int snitchCount;								// total number of snitch kills
	public int snitchedOnCount;							// total number of times you got snitched (killed)
	
	// achievements

	// 1 I like it	- keep defending for 24 hours
	public int achievement_ILikeIt_Level;
	
	// 2 Vindicated - be revenged 50 different times
	public int achievement_Vindicated_Level;

	// 4 Special Currency Addict - Collect 500 special currency
	public int achievement_SpecialCurrencyAddict_Level; 

	// 5 HQ Refurbished - Upgrade his HQ 20 times
	public int achievement_HQRefurbished_Level; 

	// 6 HQ Fortress - purchase a level 12 HQ 
	public int achievement_HQFortress_Level; 

	// 7 Defender - 250 successful defenses on a base
	public int achievement_Defender_Level; 

	// 8 Aligned! - Earn 20 items from lvl1 mission
	public int achievement_Aligned_Level; 

	// 9 Battlemaster - Spend $500,000
	public int achievement_BattleMaster_Level;

	// 10 First Steps - assigned a mission to all taxi cabs
	public int achievement_FirstSteps_Level;

	// 11 Troop Donator - donate 100 troops
	public int achievement_TroopDonator_Level;

	// 12 Troop Receiver - receive donations of 100 troops
	public int achievement_TroopReceiver_Level;


	// data for 12 single level gameplay (premium)
	public DESinglePlayerLevelInfo[] singlePlayerLevelInfo;
	
	public void ResetAll() {
		totalSpecialCurrencyCollectedFromMap = 0;
		totalCurrencyASpend = 0;
		totalCurrencyBSpend = 0;
		attacksWon = 0;
		defensesWon = 0;
		revengesWon = 0;
		donatedTroops = 0;
		receivedTroops = 0;
		snitchCount = 0;
		snitchedOnCount = 0;
		singlePlayerLevelInfo = null;
		ResetAchievements();
	}
	
	public void ResetAchievements() {
		achievement_ILikeIt_Level = 0;
		achievement_Vindicated_Level = 0;
		achievement_SpecialCurrencyAddict_Level = 0;
		achievement_HQRefurbished_Level = 0;
		achievement_HQFortress_Level = 0;
		achievement_Defender_Level = 0;
		achievement_Aligned_Level = 0;
		achievement_BattleMaster_Level = 0;
		achievement_FirstSteps_Level = 0;
		achievement_TroopDonator_Level = 0;
		achievement_TroopReceiver_Level = 0;
	}
	
	public void DebugProgress() {
		totalSpecialCurrencyCollectedFromMap++;
		totalCurrencyASpend += 1000;
		totalCurrencyBSpend += 1000;
		attacksWon += 10;
		defensesWon += 10;
		donatedTroops += 100;
		receivedTroops += 100;
		snitchCount += 10;
		snitchedOnCount += 10;
		revengesWon++;
	}


	public override string ToString( )
	{
		return string.Format( "totalSpecialCurrencyCollectedFromMap = {0}\ntotalCurrencyASpend = {1}\ntotalCurrencyBSpend = {2}\nattacksWon = {3}\ndefensesWon = {4}\nrevengesWon = {5}\ndonatedTroops = {6}\nreceivedTroops = {7}\nsnitchCount = {8}\nsnitchedOnCount = {9}\n",
		  new string[] {
			totalSpecialCurrencyCollectedFromMap.ToString( ),
			totalCurrencyASpend.ToString( ),
			totalCurrencyBSpend.ToString( ),
			attacksWon.ToString( ),
			defensesWon.ToString( ),	
			revengesWon.ToString( ),
			donatedTroops.ToString( ),
			receivedTroops.ToString( ),
			snitchCount.ToString( ),
			snitchedOnCount.ToString( )
		} );
	}
}
