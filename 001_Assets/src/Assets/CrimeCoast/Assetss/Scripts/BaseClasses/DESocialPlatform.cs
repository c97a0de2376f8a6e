// The platform's social service (sign-in, leaderboards, achievements). Boot waits until sign-in has been tried;
// this build has no platform social service, so sign-in completes at once, not signed in, and scores and
// achievements, which only a signed-in player reports, go nowhere.
public static class DESocialPlatform
{
	private static bool authenticationComplete = false;

	public static void Init()
	{
		if (!authenticationComplete)
		{
			DEDebug.Log("Social platform: not signed in (no platform social service)");
			authenticationComplete = true;
		}
	}

	public static bool IsAuthenticationComplete()
	{
		return authenticationComplete;
	}

	public static void ReportLeaderboardScore(string leaderboardId, int score)
	{
		DEDebug.Log("Social platform: not signed in, score " + score + " for " + leaderboardId + " not reported");
	}

	public static void UnlockAchievement(string achievementId)
	{
		DEDebug.Log("Social platform: not signed in, achievement " + achievementId + " not reported");
	}
}
