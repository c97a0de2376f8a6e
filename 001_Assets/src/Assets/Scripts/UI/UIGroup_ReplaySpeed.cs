/*
 * Replay speed toggle shown on replay screens until the battle ends or a full-screen UI opens.
 * Show creates a green text button in the bottom-right corner, labelled with the screen's current
 * speed. Its handler writes the new speed back to the replay screen and relabels the button.
 */
using UnityEngine;
using Priralin;

/// <summary>Replay speed button: x1, x2, x4.</summary>
public class UIGroup_ReplaySpeed : UIGroup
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
		return !UIGroupState.hasBattleEnded && !UIGroupState.fullScreenUIOpen && Game.currentScreen is GameScreen_Town_Battle_Replay;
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
		GameScreen_Town_Battle_Replay replayScreen = Game.currentScreen as GameScreen_Town_Battle_Replay;
		container = UIGroup.CreateTextButton("x" + replayScreen.replaySpeed, UIColor.green, "12%ss,10%ss");
		container.MakeInfoUnique().align = "bottom right";
		container.info.offset = "-2%ss,-2%ss";
		container.info.id = "replay_speed_button";
		UIControl_Container button = container;
		container.FindControl<UIControl_Button>().AddHandler(null, delegate(UIControl owner)
		{
			// Doubles up to 4 and then wraps, 1 → 2 → 4 → 1; any value of 4 or more resets to 1.
			replayScreen.replaySpeed = replayScreen.replaySpeed >= 4 ? 1 : replayScreen.replaySpeed * 2;
			button.SetTextInChildLabels("x" + replayScreen.replaySpeed);
		});
		Game.uiSafeArea.Add(container);
	}
}
