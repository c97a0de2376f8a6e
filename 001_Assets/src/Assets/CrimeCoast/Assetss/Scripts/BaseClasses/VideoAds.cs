using System;
using Priralin;

// Rewarded video ads: the shop's video card and the training window's speed-up button would show one and, once it
// has been watched, run the reward. This build has no ad network, so no ad is ever available.
public static class VideoAds
{
	public static void Init()
	{
		DEDebug.Log("Video ads: not available (no ad network)");
	}

	public static bool allowVideoAds
	{
		get
		{
			return false;
		}
	}

	public static void AddButtonHandlers(UIControl_Container container, Action onAdWatched)
	{
		container.FindControl<UIControl_Button>(true).AddHandler(null, delegate(UIControl owner) {
			// onAdWatched runs only after an ad has been watched, and there is no ad to show
			DEDebug.LogWarning("Video ads: no ad available");
		});
	}
}
