/*
 * A static facade that forwards each analytics call to every AnalyticsInterface in allInterfaces,
 * in list order. Init only sets the initialised flag and does not read the config argument. The
 * forwarding methods first call CheckInitialised, so a call made before Init logs an error and
 * reaches no interface. LogFPSScore works out its value and then goes through LogEvent, so it is
 * held to the same Init check.
 */
using System.Collections.Generic;
using Priralin;

public static class Analytics
{
    /// <summary>
    /// Receivers of every forwarded call; while this list is empty, each method does nothing beyond
    /// the Init check.
    /// </summary>
    private static List<AnalyticsInterface> allInterfaces = new List<AnalyticsInterface>();
    /// <summary>
    /// Set only by Init and never cleared, so once Init has run, all later calls are forwarded.
    /// </summary>
    private static bool initialised = false;

    public static void Init(ConfigFileContents config)
    {
        initialised = true;
    }

    /// <summary>
    /// Gate used by the forwarding methods: returns true after Init, otherwise logs an error and
    /// returns false so the caller skips its loop.
    /// </summary>
    private static bool CheckInitialised()
    {
        if(initialised)
            return true;
        
        DEDebug.LogError("Analytics.Init was not called!");
        return false;
    }

    public static void StartSession()
    {
        if(CheckInitialised())
        {
            for(int i=0; i<allInterfaces.Count; i++)
            {
                allInterfaces[i].StartSession();
            }
        }
    }

    public static void Flush()
    {
        if(CheckInitialised())
        {
            for(int i=0; i<allInterfaces.Count; i++)
            {
                allInterfaces[i].Flush();
            }
        }
    }

    public static void Shutdown()
    {
        if(CheckInitialised())
        {
            // Flush runs before StopSession so each interface gets its flush while its session is
            // still open; Flush repeats the Init check, which passes here.
            Flush();
            for(int i=0; i<allInterfaces.Count; i++)
            {
                allInterfaces[i].StopSession();
            }
        }
    }

    // Will be assossiated with a page view (sessions)
    public static void LogScreen(string title)
    {
        if(CheckInitialised())
        {
            for(int i=0; i<allInterfaces.Count; i++)
            {
                allInterfaces[i].LogScreen(title);
            }
        }
    }

    /// <summary>
    /// Log a single analytics event.
    /// </summary>
    /// <param name='eventLabel'>
    /// Event label. Use an empty string instead of null if you don't want/don't have to pass one
    /// </param>
    /// <param name='eventCategory'>
    /// Event category. Use an empty string instead of null if you don't want/don't have to pass one
    /// </param>
    /// <param name='eventAction'>
    /// Event action. Use an empty string instead of null if you don't want/don't have to pass one
    /// </param>
    /// <param name='value'>
    /// Numerical value for event. Leave at default(1) if you don't want one
    /// </param>
    public static void LogEvent(string eventLabel, string eventCategory, string eventAction, long value = 1)
    {
        // Each interface receives the same four arguments in the same order; no null check happens
        // here, so the empty-string convention in the summary is up to callers.
        if(CheckInitialised())
        {
            for(int i=0; i<allInterfaces.Count; i++)
            {
                allInterfaces[i].LogEvent(eventLabel, eventCategory, eventAction, value);
            }
        }
    }

    public static void LogFPSScore(string eventLabel, string eventCategory)
    {
        // Buckets the frame rate into steps of six: an fps of 59 gives (59+1)/6 = 10, logged as
        // action "score_10" with value 10; an fps of 30 gives 31/6, truncated to 5.
        int score = (int)((FPSCounter.fps+1) / 6);
        LogEvent(eventLabel, eventCategory, "score_" + score, score);
    }

    /// <summary>
    /// Sets the user identifier.
    /// </summary>
    /// <param name='userId'>
    /// User identifier.
    /// </param>
    public static void SetUserId(string userId)
    {
        if(CheckInitialised())
        {
            for(int i=0; i<allInterfaces.Count; i++)
            {
                allInterfaces[i].SetUserId(userId);
            }
        }
    }

    /// <summary>
    /// Arguments are forwarded in the order category, interval, name, label, which differs from the
    /// label-first order of LogEvent.
    /// </summary>
    public static void LogTiming(string timingCategory, long timingInterval, string timingName, string timingLabel)
    {
        if(CheckInitialised())
        {
            for(int i=0; i<allInterfaces.Count; i++)
            {
                allInterfaces[i].LogTiming(timingCategory, timingInterval, timingName, timingLabel);
            }
        }
    }

    public static void TrackLevelUp(int level)
    {
        if(CheckInitialised())
        {
            for(int i=0; i<allInterfaces.Count; i++)
            {
                allInterfaces[i].TrackLevelUp(level);
            }
        }
    }

    public static void LogVirtualCurrencyPurchase(string packageName, int virtualCurrencyAmount, string virtualCurrencyName, 
                                                  string paymentType, double revenue, string revenueCurrency, double payout, 
                                                  string payoutCurrency)
    {
    }

    public static void TrackFunnelEvent(string funnelName, string funnelStep, string description)
    {
        if(CheckInitialised())
        {
            for(int i=0; i<allInterfaces.Count; i++)
            {
                allInterfaces[i].TrackFunnelEvent(funnelName, funnelStep, description);
            }
        }
    }

    /// <summary>
    /// With the defaults, callers pass only the feature types and amount; the currency name is then
    /// "Gold", quantity 1, and not a free action.
    /// </summary>
    public static void TrackVirtualCurrencySpent(string featureType, string featureSubType, double virtualCurrencyAmount,  string virtualCurrencyName = "Gold", int quantity = 1, bool isFreeAction = false)
    {
        if(CheckInitialised())
        {
            for(int i=0; i<allInterfaces.Count; i++)
            {
                allInterfaces[i].TrackVirtualCurrencySpent(featureType, featureSubType, virtualCurrencyAmount, virtualCurrencyName, quantity, isFreeAction);
            }
        }
    }

    public static void TrackNewUser()
    {
        if(CheckInitialised())
        {
            for(int i=0; i<allInterfaces.Count; i++)
            {
                allInterfaces[i].TrackNewUser();
            }
        }
    }

    public static void TrackCompletedTutorial()
    {
        if(CheckInitialised())
        {
            for(int i=0; i<allInterfaces.Count; i++)
            {
                allInterfaces[i].TrackCompletedTutorial();
            }
        }
    }

    /// <summary>
    /// Forwarded as is; the base AnalyticsInterface turns this into a funnel event named
    /// "objectives".
    /// </summary>
    public static void CompletedObjective(int objectiveId)
    {
        if(CheckInitialised())
        {
            for(int i=0; i<allInterfaces.Count; i++)
            {
                allInterfaces[i].CompletedObjective(objectiveId);
            }
        }
    }

    public static void ClaimedObjective(int objectiveId)
    {
        if(CheckInitialised())
        {
            for(int i=0; i<allInterfaces.Count; i++)
            {
                allInterfaces[i].ClaimedObjective(objectiveId);
            }
        }
    }
}
