/*
 * Shows the owner only while some non-public chat room has unread messages. It scans all rooms
 * every frame and stops at the first match.
 */
using UnityEngine;
using Priralin;

public class UIHandler_EnableWhenUnreadChatMessages : UIButtonClickHandler
{
    public override bool Update()
    {
        base.Update();

        var x = false;

		for( int i=0 ; i<DEChatClientManager.CountRooms() ; i++ )
		{
			var client = DEChatClientManager.GetByIndex(i);
			if( client!=null && !client.isPublicChat && client.hasUnreadMessages )
			{
				x = true;
				break;
			}
		}

		owner.visible = x;

		return true;
	}
}
