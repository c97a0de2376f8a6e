/*
 * Shows the owner only while the assigned chatClient is set, is not public chat and has unread
 * messages.
 */
using UnityEngine;
using Priralin;

public class UIHandler_EnableWhenUnreadChatMessagesInSpecificRoom : UIButtonClickHandler
{
	public DEChatClient chatClient;

	public override bool Update()
	{
		base.Update();

		if( chatClient!=null && !chatClient.isPublicChat && chatClient.hasUnreadMessages )
		{
			owner.visible = true;
		}
		else
		{
			owner.visible = false;
		}

		return true;
	}
}
