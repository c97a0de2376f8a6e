/*
 * In TV mode, once a battle has ended, shows a countdown of countdownSeconds and then opens the
 * replay screen. Show resets timeLeft, and each Update ticks it down by frame time and rewrites
 * the label.
 */
using UnityEngine;
using Priralin;

/// <summary>TV mode: when a replay ends, counts down ("nextBattleCountdown") and then plays the latest battle.</summary>
public class UIGroup_NextBattleCountdown : UIGroup
{
	public const float countdownSeconds = 10f;

	UIControl_Container container;
	float timeLeft;
	bool nextBattleRequested = false;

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
		return UIHandler_SettingsButton_TVModeOnOff.replayModeOn && UIGroupState.hasBattleEnded && !nextBattleRequested;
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
		timeLeft = countdownSeconds;
		container = UISystem.CreateControl<UIControl_Container>("nextBattleCountdown");
		Game.uiSafeArea.Add(container);
	}

	public override void Update()
	{
		base.Update();
		if (container == null)
		{
			return;
		}

		timeLeft -= Time.deltaTime;
		// Rounds up and clamps at zero: 9.2 seconds left reads 10.
		container.SetTextInChildLabels(UIText.Get("next_battle_in", Mathf.CeilToInt(Mathf.Max(0f, timeLeft)).ToString()));
		if (timeLeft <= 0f)
		{
			// Shutdown clears the container so later updates return early. nextBattleRequested
			// keeps ShouldBeVisible false, so this instance is never shown again.
			Shutdown();
			nextBattleRequested = true;
			// The latest battle of any town.
			GameScreen_Town_Battle_Replay.GoTo(-1, false);
		}
	}
}
