using UnityEngine;
using Priralin;

/// <summary>The top HUD bar of the home screen ("hudTopPanel"); its buttons are wired by the UIHandler_HUD the XML attaches.</summary>
public class UIGroup_PlayerInfo_Home : UIGroup_PlayerInfo
{
	public override void Show()
	{
		if(container!=null)
		{
			return;
		}
		container = UISystem.CreateControl<UIControl_Container>("hudTopPanel");
		container.AddHandler(new UIHandler_AlphaFadeIn());
		Game.uiSafeArea.Add(container);
	}
}
