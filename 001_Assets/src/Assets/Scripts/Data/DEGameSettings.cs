/*
 * Holds game-wide tuning values and feature switches, read from and written to a key/value
 * DEObjectData. FromData builds an instance by calling a typed getter per key, each with a
 * hard-coded fallback as its second argument, and ToData writes the same key names back with the
 * matching typed setters. KeepValuesSafe clamps four numeric fields into fixed ranges; FromData
 * does not call it, so callers who want those bounds must call it after loading.
 * costToCloakStructure turns the cloaking cost string into a currency amount on every read.
 */
using System;

public class DEGameSettings
{
	public bool allowDebugOptions;

	public bool powerIsAttack;
	
	public bool maintenanceMode;

	public bool enableSnitching;

	public bool enableParty;

	public bool enableRatingRequestWindow;

	public bool enableIncentivizedTwitterAndFBLikes;

    [DEDescription("Cross-platform replay synchronization on CLIENTS only.")]
    public bool enableCrossPlatformReplaySynchronization;

    public int maxPlayersPerGroup;

	/// <summary>
	/// Loaded with a fallback of 12 and not clamped by KeepValuesSafe.
	/// </summary>
	public int snitchTimeIntervalHours;
	/// <summary>
	/// Treated as a probability: KeepValuesSafe clamps it to 0..1, and FromData falls back to 0.5.
	/// </summary>
	public float snitchProbabilityOfBeingCaught;
	/// <summary>
	/// Despite the name, stored as a fraction, with a fallback of 0.2; KeepValuesSafe caps it at
	/// 0.5, so 0.8 from data becomes 0.5.
	/// </summary>
	public float snitchComissionPercent;
	/// <summary>
	/// KeepValuesSafe clamps this to 1..15, so a loaded 0 becomes 1; the fallback is 2.0.
	/// </summary>
	public float watchBackUnitsToSendMultiplier;

	public float socialSharing_ResourceBonus;
	/// <summary>
	/// Falls back to 60 seconds when the data lacks the key.
	/// </summary>
	public TimeSpan socialSharing_MinInterval;

	/// <summary>
	/// KeepValuesSafe clamps this to 5..1000 minutes, so a loaded 2 becomes 5; the fallback is 120.
	/// </summary>
	public int clientTimeoutAndReloadMessageMinutes;

	public int goldSecret_GoldAmount;

	public int badBlueCostMultiplier;

	public int minimumSupportedClientVersion;

	//video ads
	public bool videoAds_AllowInShop;
	public bool videoAds_AllowInBailOutWindow;
	public int videoAds_PerDay;
	public int videoAds_GoldReward;
	public bool videoAds_showToPayingPlayers;
    /// <summary>
    /// Falls back to 21 days, and the speed-up per view below falls back to 40 minutes.
    /// </summary>
    public int videoAds_daysToStartDisplaying;
    public TimeSpan videoAds_speedUpTimePerView;
    

	//key times
	public TimeSpan keyInterval_Iron;
	public TimeSpan keyInterval_Silver;
	public TimeSpan keyInterval_Gold;

	//key modificators
	public int minMansionLevelForGoldTimer;
	public int minMansionLevelForCardAward;



	//key prices
	public int keyPrice_Iron;
	public int keyPrice_Silver;
	public int keyPrice_Gold;

	/// <summary>
	/// Kept as text, with a fallback of "1 G", and parsed only when costToCloakStructure is read.
	/// </summary>
	public string cloaking_SingleStructureCost;

	/// <summary>
	/// Parses the cost string again on each read rather than caching it. It reads DE.settings, not
	/// this instance, so on any other DEGameSettings object it reports the shared settings' cost.
	/// </summary>
	public DECurrencyAmount costToCloakStructure
	{
		get 
		{
			DECurrencyAmount cost = DECurrencyAmount.FromString(DE.settings.cloaking_SingleStructureCost);
			// A null result or an INVALID currency type both count as unparseable; the error is
			// logged with a stack trace and the cost falls back to 1 Gold, so callers always get a
			// non-null amount.
			if (cost == null || cost.currencyType == DECurrencyType.INVALID)
            {
                DEDebug.LogErrorWithStackTrace("Invalid currency for cloaking");
				cost = DECurrencyAmount.Create(DECurrencyType.Gold, 1, false);
			}
			return cost;
		}
	}
	/// <summary>
	/// Stored as a string; the fallback is TimeSpan(2,0,0,0).ToString(), which .NET formats as
	/// "2.00:00:00", two days.
	/// </summary>
	public string cloaking_Time;

	public float mafiaWars_maxVictoryPoints;
	public float mafiaWars_maxDefensePoints;
	public float mafiaWars_groupSizePenaltyMultiplier;

	//key probabilities		
	public string keyProbabilities_0Iron;
	public string keyProbabilities_1Silver;
	public string keyProbabilities_2Gold;

	public float powerAuraSpeedMultiplier;
	public float powerAuraScaleMultiplier;

	public int minimumScoreToBuildStatues;

	public bool sylvesterEnabled;

    [DEDescription("Maximum number of messages downloaded in one go from public chatrooms and default value as well")]
    public int chatMaxMessages_Default;
    public int chatMaxMessages_Mafia;
    public int chatMaxMessages_P2P;

	public float toucanHitMultiplierTweak;
    public float toucanHitMultiplierResourceExploitDefense;
    /// <summary>
    /// Falls back to 25, while the two multipliers above fall back to 0.5 and 0.05.
    /// </summary>
    public int toucanHitMultiplierDestroyedBuildingCount;

	public float difficultyTweak_Level5Buildings;
	/// <summary>
	/// Both difficulty tweaks fall back to 1.0.
	/// </summary>
	public float difficultyTweak_LevelMaxBuildings;

    public int bigHeist_daysToMakePlayerScoreCount;

    [DEDescription("Amount of gold given to players who use a referral code")]
    public int referralActivationGold;    

	/// <summary>
	/// Builds a fresh instance from the data, taking each field's value from the key of the same
	/// name or the fallback given as the getter's second argument. No range checks happen here;
	/// call KeepValuesSafe afterwards for the clamped fields.
	/// </summary>
	public static DEGameSettings FromData( DEObjectData data )
	{
		// Key strings must match those in ToData character for character; a mismatch on either
		// side makes the field reload as its fallback instead of the saved value. A new field
		// needs a line here and one in ToData.
		var newSettings = new DEGameSettings()
		{
			allowDebugOptions = data.GetBool("allowDebugOptions", false),
			maintenanceMode = data.GetBool("maintenanceMode", false),
			enableSnitching = data.GetBool("enableSnitching", true),
			enableCrossPlatformReplaySynchronization = data.GetBool("enableCrossPlatformReplaySynchronization", true),
			enableParty = data.GetBool("enableParty", true),
			enableRatingRequestWindow = data.GetBool("enableRatingRequestWindow", true),
			enableIncentivizedTwitterAndFBLikes = data.GetBool("enableIncentivizedTwitterAndFBLikes", true),
			maxPlayersPerGroup = data.GetInt("maxPlayersPerGroup", 20),
			snitchTimeIntervalHours = data.GetInt("snitchTimeIntervalHours", 12),
			snitchProbabilityOfBeingCaught = data.GetFloat("snitchProbabilityOfBeingCaught", 0.5f),
			snitchComissionPercent = data.GetFloat("snitchComissionPercent", 0.2f),
			watchBackUnitsToSendMultiplier = data.GetFloat("watchBackUnitsToSendMultiplier", 2.0f),
			clientTimeoutAndReloadMessageMinutes = data.GetInt("clientTimeoutAndReloadMessageMinutes", 120),
			goldSecret_GoldAmount = data.GetInt("goldSecret_GoldAmount", 200),
			badBlueCostMultiplier = data.GetInt("badBlueCostMultiplier", 25),
			videoAds_AllowInShop = data.GetBool("videoAds_AllowInShop", false),
			videoAds_AllowInBailOutWindow = data.GetBool("videoAds_AllowInBailOutWindow", false),
			videoAds_showToPayingPlayers = data.GetBool("videoAds_showToPayingPlayers", false),
			videoAds_PerDay = data.GetInt("videoAds_PerDay", 10),
			videoAds_GoldReward = data.GetInt("videoAds_GoldReward", 2),
			videoAds_daysToStartDisplaying = data.GetInt("videoAds_daysToStartDisplaying", 21),
			videoAds_speedUpTimePerView = data.GetTimeSpan("videoAds_speedUpTimePerView", TimeSpan.FromMinutes(40)),
			keyInterval_Iron = data.GetTimeSpan("keyInterval_Iron", TimeSpan.FromMinutes(15)),
			keyInterval_Silver = data.GetTimeSpan("keyInterval_Silver", TimeSpan.FromHours(8)),
			keyInterval_Gold = data.GetTimeSpan("keyInterval_Gold", TimeSpan.FromHours(24*30)),
			minMansionLevelForGoldTimer = data.GetInt("minMansionLevelForGoldTimer", 10),
			minMansionLevelForCardAward = data.GetInt("minMansionLevelForCardAward", 10),
			cloaking_SingleStructureCost = data.GetString("cloaking_SingleStructureCost", "1 G" ),
			cloaking_Time = data.GetString("cloaking_Time", new TimeSpan( 2, 0, 0, 0 ).ToString() ),
			minimumSupportedClientVersion = data.GetInt("minimumSupportedClientVersion", 0),

			mafiaWars_maxVictoryPoints = data.GetFloat("mafiaWars_maxVictoryPoints", 100),
			mafiaWars_maxDefensePoints = data.GetFloat("mafiaWars_maxDefensePoints", 10),
			mafiaWars_groupSizePenaltyMultiplier = data.GetFloat("mafiaWars_groupSizePenaltyMultiplier", 1.0f),

			socialSharing_ResourceBonus = data.GetFloat("socialSharing_ResourceBonus", 0.2f),
			socialSharing_MinInterval = data.GetTimeSpan("socialSharing_MinInterval", TimeSpan.FromSeconds( 60 ) ),

			keyPrice_Iron = data.GetInt("keyPrice_Iron", DECurrencyCalculator.TimeToPremiumCurrency( TimeSpan.FromMinutes( 15 ).TotalHours ) ),
			keyPrice_Silver = data.GetInt("keyPrice_Silver", DECurrencyCalculator.TimeToPremiumCurrency( TimeSpan.FromHours( 8 ).TotalHours )),
			keyPrice_Gold = data.GetInt("keyPrice_Gold", 500 ),

			keyProbabilities_0Iron = data.GetString("keyProbabilities_0Iron", "0.900, 0.970, 0.995, 0.999"),
			keyProbabilities_1Silver = data.GetString("keyProbabilities_1Silver", "0.200, 0.900, 0.990, 0.995"),
			keyProbabilities_2Gold = data.GetString("keyProbabilities_2Gold", "0.000, 0.000, 0.400, 0.900"),

			powerAuraSpeedMultiplier = data.GetFloat("powerAuraSpeedMultiplier", 1.4f),
			powerAuraScaleMultiplier = data.GetFloat("powerAuraScaleMultiplier", 1.4f),

			minimumScoreToBuildStatues = data.GetInt("minimumScoreToBuildStatues", 1000),

			chatMaxMessages_Default = data.GetInt("chatMaxMessages_Default", 40),
            chatMaxMessages_Mafia = data.GetInt("chatMaxMessages_Mafia", 40),
            chatMaxMessages_P2P = data.GetInt("chatMaxMessages_P2P", 40),

			powerIsAttack = data.GetBool("powerIsAttack", false),

			toucanHitMultiplierTweak = data.GetFloat("toucanHitMultiplierTweak", 0.5f),
            toucanHitMultiplierResourceExploitDefense = data.GetFloat("toucanHitMultiplierResourceExploitDefense", 0.05f),
            toucanHitMultiplierDestroyedBuildingCount = data.GetInt("toucanHitMultiplierDestroyedBuildingCount", 25),

            bigHeist_daysToMakePlayerScoreCount = data.GetInt("bigHeist_daysToMakePlayerScoreCount", 10),

            difficultyTweak_Level5Buildings = data.GetFloat("difficultyTweak_Level5Buildings", 1.0f),
			difficultyTweak_LevelMaxBuildings = data.GetFloat("difficultyTweak_LevelMaxBuildings", 1.0f),

            referralActivationGold = data.GetInt("referralActivationGold", 100),
            
			sylvesterEnabled = data.GetBool("sylvesterEnabled", false),
		};

		// Returned unclamped, so out-of-range values from the data pass through until
		// KeepValuesSafe runs.
		return newSettings;
	}

	/// <summary>
	/// Serializes every field into a new DEObjectData under the same key names FromData reads. The
	/// order of the setter calls differs from FromData and from the field declarations, which does
	/// not matter for key lookup.
	/// </summary>
	public DEObjectData ToData()
	{
		var data = new DEObjectData();
		// Each setter uses the type FromData reads the key with, so bools, ints, floats, strings
		// and TimeSpans stay in their own typed slots.
		data.SetBool("allowDebugOptions", allowDebugOptions);
		data.SetBool("maintenanceMode", maintenanceMode);
		data.SetBool("enableSnitching", enableSnitching);
		data.SetBool("enableParty", enableParty);
		data.SetBool("enableRatingRequestWindow", enableRatingRequestWindow);
		data.SetBool("enableIncentivizedTwitterAndFBLikes", enableIncentivizedTwitterAndFBLikes);
		data.SetBool("enableCrossPlatformReplaySynchronization", enableCrossPlatformReplaySynchronization);
		data.SetInt("maxPlayersPerGroup", maxPlayersPerGroup);
		data.SetInt("snitchTimeIntervalHours", snitchTimeIntervalHours);
		data.SetFloat("snitchProbabilityOfBeingCaught", snitchProbabilityOfBeingCaught);
		data.SetFloat("snitchComissionPercent", snitchComissionPercent);
		data.SetFloat("watchBackUnitsToSendMultiplier", watchBackUnitsToSendMultiplier);
		data.SetInt("clientTimeoutAndReloadMessageMinutes" ,clientTimeoutAndReloadMessageMinutes);
		data.SetInt("goldSecret_GoldAmount",goldSecret_GoldAmount);
		data.SetInt("badBlueCostMultiplier",badBlueCostMultiplier );
		data.SetBool("videoAds_AllowInShop", videoAds_AllowInShop );
		data.SetBool("videoAds_AllowInBailOutWindow", videoAds_AllowInBailOutWindow );
		data.SetBool("videoAds_showToPayingPlayers", videoAds_showToPayingPlayers );
		data.SetInt("videoAds_PerDay", videoAds_PerDay );
		data.SetInt("videoAds_GoldReward", videoAds_GoldReward );
        data.SetInt("videoAds_daysToStartDisplaying", videoAds_daysToStartDisplaying);
        data.SetTimeSpan("videoAds_speedUpTimePerView", videoAds_speedUpTimePerView);
		// The cloaking cost and time go out as their raw strings, not as the parsed values from
		// costToCloakStructure.
		data.SetString("cloaking_SingleStructureCost", cloaking_SingleStructureCost );
		data.SetString("cloaking_Time", cloaking_Time );
		data.SetInt("minimumSupportedClientVersion", minimumSupportedClientVersion );

		data.SetFloat("mafiaWars_maxVictoryPoints", mafiaWars_maxVictoryPoints );
		data.SetFloat("mafiaWars_maxDefensePoints", mafiaWars_maxDefensePoints );
		data.SetFloat("mafiaWars_groupSizePenaltyMultiplier", mafiaWars_groupSizePenaltyMultiplier );

		data.SetFloat("socialSharing_ResourceBonus", socialSharing_ResourceBonus );
		data.SetTimeSpan("socialSharing_MinInterval", socialSharing_MinInterval );

		data.SetTimeSpan("keyInterval_Iron", keyInterval_Iron);
		data.SetTimeSpan("keyInterval_Silver", keyInterval_Silver);
		data.SetTimeSpan("keyInterval_Gold", keyInterval_Gold);

		data.SetInt("minMansionLevelForGoldTimer", minMansionLevelForGoldTimer);
		data.SetInt("minMansionLevelForCardAward", minMansionLevelForCardAward);

		// The stored prices are written as they are, whether they came from the data or from the
		// computed fallbacks.
		data.SetInt("keyPrice_Iron", keyPrice_Iron);
		data.SetInt("keyPrice_Silver", keyPrice_Silver);
		data.SetInt("keyPrice_Gold", keyPrice_Gold);

		data.SetString("keyProbabilities_0Iron", keyProbabilities_0Iron);
		data.SetString("keyProbabilities_1Silver", keyProbabilities_1Silver);
		data.SetString("keyProbabilities_2Gold", keyProbabilities_2Gold);

		data.SetFloat("powerAuraSpeedMultiplier", powerAuraSpeedMultiplier);
		data.SetFloat("powerAuraScaleMultiplier", powerAuraScaleMultiplier);

		data.SetInt("minimumScoreToBuildStatues", minimumScoreToBuildStatues);

		data.SetInt("chatMaxMessages_Default", chatMaxMessages_Default);
        data.SetInt("chatMaxMessages_Mafia", chatMaxMessages_Mafia);
        data.SetInt("chatMaxMessages_P2P", chatMaxMessages_P2P);

		data.SetBool("powerIsAttack", powerIsAttack);

		data.SetFloat("toucanHitMultiplierTweak", toucanHitMultiplierTweak);
        data.SetFloat("toucanHitMultiplierResourceExploitDefense", toucanHitMultiplierResourceExploitDefense);
        data.SetInt("toucanHitMultiplierDestroyedBuildingCount", toucanHitMultiplierDestroyedBuildingCount);

        data.SetInt("bigHeist_daysToMakePlayerScoreCount", bigHeist_daysToMakePlayerScoreCount);

        data.SetFloat("difficultyTweak_Level5Buildings", difficultyTweak_Level5Buildings);
		data.SetFloat("difficultyTweak_LevelMaxBuildings", difficultyTweak_LevelMaxBuildings);

        data.SetInt("referralActivationGold", referralActivationGold);

		data.SetBool("sylvesterEnabled", sylvesterEnabled);

		// The caller owns the returned object; this instance keeps no reference to it.
		return data;
	}

	/// <summary>
	/// Clamps four fields in place; the others stay as loaded. Because it overwrites fields,
	/// calling ToData afterwards writes the clamped values rather than those originally in the
	/// data.
	/// </summary>
	public void KeepValuesSafe()
	{
		snitchProbabilityOfBeingCaught = DEMath.Clamp(snitchProbabilityOfBeingCaught, 0.0f, 1.0f);
		snitchComissionPercent = DEMath.Clamp(snitchComissionPercent, 0.0f, 0.5f );
		watchBackUnitsToSendMultiplier = DEMath.Clamp( watchBackUnitsToSendMultiplier, 1f, 15f );
		// Uses the integer clamp overload, unlike the three float fields above.
		clientTimeoutAndReloadMessageMinutes = DEMath.Clamp(clientTimeoutAndReloadMessageMinutes, 5, 1000);
	}
}
