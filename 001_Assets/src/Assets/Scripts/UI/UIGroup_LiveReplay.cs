/*
 * Shows the "liveReplay" badge, labelled with the "live" text, only on a replay screen whose
 * liveBattleFrame is above zero and while no full-screen UI is open. The container field is the
 * visibility state: Show does nothing while it is set, Hide fades it out and Shutdown removes it
 * at once.
 */
using UnityEngine;
using Priralin;

/// <summary>"Live" indicator ("liveReplay") while a replay follows a battle still being fought.</summary>
public class UIGroup_LiveReplay : UIGroup
{
	UIControl_Container container;

	public override void Shutdown()
	{
		if (container != null)
		{
			container.RemoveFromTree();
			container = null;
		}
	}

	public override bool IsVisible()
	{
		return container != null;
	}

	public override bool ShouldBeVisible()
	{
		GameScreen_Town_Battle_Replay replayScreen = Game.currentScreen as GameScreen_Town_Battle_Replay;
		return replayScreen != null && replayScreen.liveBattleFrame > 0 && !UIGroupState.fullScreenUIOpen;
	}

	public override void Hide()
	{
		if (container != null)
		{
			FadeOutAndDie(container);
			container = null;
		}
	}

	public override void Show()
	{
		if (container != null)
		{
			return;
		}
		container = UISystem.CreateControl<UIControl_Container>("liveReplay");
		container.SetTextInChildLabels(UIText.Get("live"));
		Game.uiSafeArea.Add(container);
	}
}
