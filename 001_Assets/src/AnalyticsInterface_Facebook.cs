/*
 * Sends game analytics events to Facebook app-event logging through FBManager by overriding the
 * AnalyticsInterface hooks. Each override pairs a fixed event name with a float value and, where
 * needed, a dictionary of string-keyed parameters; purchases go through LogPurchase with scaled
 * revenue instead. No state is kept between calls.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnalyticsInterface_Facebook : AnalyticsInterface
{
	public AnalyticsInterface_Facebook() {


	}
	
	/// <summary>
	/// The config argument is not read; each call returns a fresh instance.
	/// </summary>
	public static AnalyticsInterface_Facebook Create(Priralin.ConfigFileContents config)
	{
		var analyticsInterface = new AnalyticsInterface_Facebook();
		return analyticsInterface;
	}
	
	public override void CompletedObjective(int objectiveId)
	{
		// For objective 5 this sends value 5.0 with objective_id set to "objective_5".
		Dictionary<string, object> obj_params = new Dictionary<string, object>();
		obj_params["objective_id"] = "objective_" + objectiveId;

		FBManager.LogAppEvent(
			"fb_mobile_achievement_unlocked",
			(float)objectiveId,
			obj_params
			);
	}

	public override void TrackCompletedTutorial()
	{
		FBManager.LogAppEvent(
			"fb_mobile_tutorial_completion",
			(float)1,
			null
			);

	}
	
	public override void TrackLevelUp(int level) 
	{
		FBManager.LogAppEvent(
			"fb_mobile_level_achieved",
			(float) level,
			null
			);

	}

	public override void LogVirtualCurrencyPurchase(string packageName, int virtualCurrencyAmount, string virtualCurrencyName, string paymentType, double revenue, string revenueCurrency, double payout, string payoutCurrency)
	{
		// run revenue amount through a calculation to approximate final revenue from receipt (doesn't contain price information)
		revenue = revenue * 0.7f;

		// For revenue 10.0 the logged amount is about 7.0; only packageName, this amount and
		// revenueCurrency reach Facebook.
		var iapParameters = new Dictionary<string, object>();
		iapParameters["mygame_packagename"] = packageName;
		FBManager.LogPurchase ((float)revenue, revenueCurrency, iapParameters);
		DEDebug.Log("Facebook: logging purchase of " + packageName + " revenue=" + revenue + " revenueCurrency=" + revenueCurrency + " iapParameters=" + iapParameters);
	}
	
	public override void TrackVirtualCurrencySpent(string featureType, string featureSubType, double virtualCurrencyAmount, string virtualCurrencyName, int quantity, bool isFreeAction)
	{
		var spentParameters = new Dictionary<string, object>();
		spentParameters["featureType"] = featureType;
		spentParameters["featureSubType"] = featureSubType;
		// The spent amount is narrowed from double to float to become the event value.
		FBManager.LogAppEvent(
			"fb_mobile_spent_credits",
			(float)virtualCurrencyAmount,
			spentParameters
			);
	}
}
