/// <summary>
/// A base analytics sink whose lifecycle methods and core logging methods are virtual no-ops, while
/// the tracking helpers are written in terms of LogEvent or TrackFunnelEvent. A subclass that
/// overrides only LogEvent therefore still receives tutorial, screen, level-up, new-user, funnel
/// and objective events. The static Analytics facade forwards each of its calls to instances of
/// this type.
/// </summary>
public class AnalyticsInterface
{
    public AnalyticsInterface()
    {
    }

    public virtual void StartSession()
    {
    }

    public virtual void StopSession()
    {
    }

    public virtual void Flush()
    {
    }

    public virtual void LogEvent(string eventLabel, string eventCategory, string eventAction, long value)
    {
    }

    public virtual void LogTiming(string timingCategory, long timingInterval, string timingName, string timingLabel)
    {
    }

    public virtual void SetUserId(string userId)
    {
    }

    public virtual void TrackVirtualCurrencySpent(string featureType, string featureSubType, double virtualCurrencyAmount, string virtualCurrencyName, int quantity, bool isFreeAction)
    {
    }

    public virtual void LogVirtualCurrencyPurchase(string packageName, int virtualCurrencyAmount, string virtualCurrencyName, string paymentType, double revenue, string revenueCurrency, double payout, string payoutCurrency)
    {
    }

    public virtual void TrackCompletedTutorial()
    {
        // Label, category and action all carry the same text, and the value counts one occurrence.
        LogEvent("completedTutorial", "completedTutorial", "completedTutorial", 1L);
    }

    public virtual void LogScreen(string title)
    {
        // The screen title goes in the category slot and the action is null, so LogEvent overrides
        // receive a null action from this call.
        LogEvent("screenVisited", title, null, 1L);
    }

    public virtual void TrackLevelUp(int level)
    {
        // The level becomes the event value: TrackLevelUp(12) calls LogEvent("levelUp", " ",
        // "levelUp", 12), and the category is a single space rather than an empty string.
        LogEvent("levelUp", " ", "levelUp", level);
    }

    public virtual void TrackNewUser()
    {
        LogEvent("newUser", "newUser", "newUser", 1L);
    }

    public virtual void TrackFunnelEvent(string funnelName, string funnelStep, string description)
    {
        // The funnel name becomes the label and the step becomes the action; description is not
        // passed on, so it reaches only subclasses that override this method.
        LogEvent(funnelName, " ", funnelStep, 1L);
    }

    public virtual void CompletedObjective(int objectiveId)
    {
        DEDebug.Log("Analytics: Objective completed: " + objectiveId);
        // With objectiveId 7, the base TrackFunnelEvent turns this into LogEvent("objectives", "
        // ", "objective_7", 1); the "completed" text matters only to overrides of
        // TrackFunnelEvent.
        TrackFunnelEvent("objectives", "objective_" + objectiveId, "completed");
    }

    public virtual void ClaimedObjective(int objectiveId)
    {
        DEDebug.Log("Analytics: Objective claimed: " + objectiveId);
        // Same mapping as CompletedObjective, with "claimed" as the description.
        TrackFunnelEvent("objectives", "objective_" + objectiveId, "claimed");
    }
}
