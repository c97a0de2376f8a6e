/*
 * Player info panel whose container reference doubles as its visibility flag; Hide and Shutdown
 * both detach the container and then clear the reference.
 */
using UnityEngine;
using Priralin;

public class UIGroup_PlayerInfo : UIGroup
{
	protected UIControl_Container container;

	public override void Shutdown()
	{
		if(container!=null)
		{
			container.RemoveFromTree();
			container = null;
		}
	}

	public override bool IsVisible ()
	{
		return container!=null;
	}
	
	public override bool ShouldBeVisible()
	{
		return !UIGroupState.fullScreenWindowOpen &&
			!UIGroupState.chatPanelOpen &&
				!UIGroupState.mafiaWarsWindow &&
				UIGroupState.allowPlayerInfo &&
				!UIGroupState.rewardsScreen;
	}

	public override void Hide()
	{
		if(container!=null)
		{
			// Hide fades the container out, whereas Shutdown removes it from the tree at once.
			FadeOutAndDie(container);
			container = null;
		}
	}
}
