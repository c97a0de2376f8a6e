/*
 * Skull stakes for an attack that has not started yet, hidden while a full-screen UI is open or
 * when the static removeHonourIndicator flag is set. Show fills the labels once from the screen,
 * so later changes to minSkulls or maxSkulls appear only after the group is hidden and shown
 * again.
 */
using UnityEngine;
using Priralin;

/// <summary>Before a raid starts: the skulls at stake ("minMaxSkulls": labels "maxSkulls" to win, "minSkulls" to lose), unless the battle hides them (removeHonourIndicator).</summary>
public class UIGroup_MinMaxSkulls : UIGroup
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
		GameScreen_Town_Battle_Attack battleScreen = Game.currentScreen as GameScreen_Town_Battle_Attack;
		return battleScreen != null && battleScreen.battle != null && !battleScreen.HasBattleStarted() && !UIGroupState.fullScreenUIOpen
			&& !GameScreen_Town_Battle_Attack.removeHonourIndicator;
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
		GameScreen_Town_Battle_Attack battleScreen = Game.currentScreen as GameScreen_Town_Battle_Attack;
		container = UISystem.CreateControl<UIControl_Container>("minMaxSkulls");
		// The gain gets an explicit plus sign; minSkulls is written as stored, with no sign added.
		container.FindControl<UIControl_Label>("maxSkulls", true).text = "+" + battleScreen.maxSkulls;
		container.FindControl<UIControl_Label>("minSkulls", true).text = battleScreen.minSkulls.ToString();
		Game.uiSafeArea.Add(container);
	}
}
