/*
 * The container doubles as the shown flag; Show builds it from the battleTimer control and hooks
 * its label so the text follows GetTimerText.
 */
using UnityEngine;
using Priralin;

/// <summary>The battle clock ("battleTimer": a container with a label); subclasses give its text.</summary>
public abstract class UIGroup_BattleTimer : UIGroup
{
	protected UIControl_Container container;

	public abstract string GetTimerText();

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
		container = UISystem.CreateControl<UIControl_Container>("battleTimer");
		container.FindControl<UIControl_Label>(true).AddHandler(delegate(UIControl c)
		{
			string text = GetTimerText();
			UIControl_Label label = c as UIControl_Label;
			// Compares first so the label is reassigned only when the text has changed, not every
			// time the handler runs.
			if(label.text != text)
			{
				label.text = text;
			}
			return true;
		});
		Game.uiSafeArea.Add(container);
	}
}
