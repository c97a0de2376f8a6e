/*
 * Home button group: Show builds a container around the "homeButton" template, whose button sends
 * the player to the home town, and adds it to the safe area. The container field doubles as the
 * visibility state. Hide fades it out while Shutdown removes it at once, and both clear the field
 * so a later Show can rebuild it.
 */
using UnityEngine;
using Priralin;

/// <summary>A button that leaves the current screen for the home town.</summary>
public class UIGroup_HomeButton : UIGroup
{
	UIControl_Container container;

	public static UIControl_Container CreateHomeButtonTemplate()
	{
		return UISystem.CreateControl<UIControl_Container>("homeButton");
	}

	public override void Shutdown()
	{
		if(container!=null)
		{
			container.RemoveFromTree();
			container = null;
		}
	}

	public override bool IsVisible()
	{
		return container!=null;
	}

	public override bool ShouldBeVisible()
	{
		return !UIGroupState.fullScreenUIOpen;
	}

	public override void Hide()
	{
		if(container!=null)
		{
			FadeOutAndDie(container);
			container = null;
		}
	}

	public override void Show()
	{
		if(container!=null)
		{
			return;
		}
		container = new UIControl_Container();
		container.SetInfo(new UIControlInfo());

		UIControl_Container button = CreateHomeButtonTemplate();
		button.FindControl<UIControl_Button>().AddHandler(null, delegate(UIControl owner)
		{
			GameScreen_Town_Home.GoTo();
		});
		button.MakeInfoUnique().id = "home_button";
		container.Add(button);

		Game.uiSafeArea.Add(container);
	}
}
