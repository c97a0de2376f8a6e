/*
 * A yellow button in the bottom-right of the safe area; a non-null container is the visible state,
 * and Show, Hide and Shutdown keep it in step.
 */
using UnityEngine;
using Priralin;

/// <summary>Before the first unit is deployed, skips this target for another town.</summary>
public class UIGroup_BattleNextTown : UIGroup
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
		return battleScreen != null && battleScreen.battle != null && !battleScreen.HasBattleStarted() && !UIGroupState.fullScreenUIOpen;
	}

	public override void Hide()
	{
		if (container != null)
		{
			// Hide fades the button out while Shutdown removes it at once; both clear container so
			// a later Show builds a new one.
			FadeOutAndDie(container);
			container = null;
		}
	}

	public override void Show()
	{
		if (container != null)
		{
			// Already built: returning avoids adding a second button.
			return;
		}
		container = UIGroup.CreateTextButton(UIText.Get("next"), Color.yellow, "20%ss,10%ss");
		container.MakeInfoUnique().align = "bottom right";
		container.info.offset = "-2%ss,-2%ss";
		container.info.id = "next_town_button";
		container.FindControl<UIControl_Button>().AddHandler(null, delegate(UIControl owner)
		{
			GameScreen_Town_Battle_Attack.GoTo();
		});
		Game.uiSafeArea.Add(container);
	}
}
