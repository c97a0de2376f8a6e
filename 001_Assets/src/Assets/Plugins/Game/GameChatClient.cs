using UnityEngine;
using System.Collections.Generic;

/* Chat clients are meant to be about "remote" multiplayer chat room,
 * where clients can send to a central server a message, and other players can read it.
 * For example - an alliance or a world chat room, or a private message between two players.
 * 
 * It's not meant for local multiplayer.
 */

// centralized class for managing chat message sessions and protocols
public static class DEChatClientManager
{
	static List<DEChatClient> allChatrooms = new List<DEChatClient>();
	
	public static int CountRooms()
	{
		return allChatrooms.Count;
	}

	public static DEChatClient GetByIndex(int index)
	{
		return (allChatrooms[index]);
	}

	public static void Reset()
	{
		for (int p = 0;p < allChatrooms.Count; p ++)
		{
			allChatrooms[p].Reset();
		}
		allChatrooms.Clear();
		allChatrooms.Add(new DEChatClient(DEChatClient.DEChatClientType.Public, -1, null));
		allChatrooms.Add(new DEChatClient(DEChatClient.DEChatClientType.Mafia, -1, null));
	}

	public static void Update()
	{
		// dont update during game boot. we want to explicitly call Reset() before the first update !
		if (Game.currentScreen is GameScreen_Boot)
		{
			return;	
		}
		for (int p = 0; p < allChatrooms.Count; p ++)
		{
			allChatrooms[p].Update();
		}
	}

	public static DEChatClient FindMafiaChatClient()
	{
		for (int i = 0; allChatrooms != null && i < allChatrooms.Count; i ++)
		{
			if (allChatrooms[i] == null)
			{
				continue;
			}
			if (allChatrooms[i].isMafiaChat)
			{
				return (allChatrooms[i]);
			}
		}
		return (null);
	}

	public static DEChatClient FindPublicChatClient()
	{
		for (int i = 0; allChatrooms != null && i < allChatrooms.Count; i ++)
		{
			if (allChatrooms[i] == null)
			{
				continue;
			}
			if (allChatrooms[i].isPublicChat)
			{
				return (allChatrooms[i]);
			}
		}
		return (null);
	}

	public static DEChatClient FindPlayerToPlayerChatClient(int gameStateId)
	{
		for (int i = 0; allChatrooms != null && i < allChatrooms.Count; i ++)
		{
			if (allChatrooms[i] == null)
			{
				continue;
			}
			if (allChatrooms[i].isPlayer2PlayerChat && allChatrooms[i].peerGameStateId == gameStateId)
			{
				return (allChatrooms[i]);
			}
		}
		return (null);
	}

	public static void AddOrUpdatePeerToPeerChatClientsAndUI(DEChatPlayerList playerList)
	{
		if (playerList == null)
		{
			return;
		}
		for (int i = 0; i < playerList.Count(); i ++)
		{
			DEChatPlayerDescriptor desc = playerList.GetByIndex(i);
			if (desc == null)
			{
				continue;
			}

			if (IsMuted(desc.gameStateId))
			{
				continue;
			}

			// first time, also add to the open tabs list
			if (Game.lastKnownHomeTown != null && 
				Game.lastKnownHomeTown.chatOpenTabList != null && 
				Game.lastKnownHomeTown.chatOpenTabList.Contains(desc.gameStateId) == false)
			{
				AddToOpenTabsList(desc.gameStateId, desc.name);
			}

			// maintain the p2p chat client
			AddOrUpdatePeerToPeerChatClient(desc.gameStateId, desc.name);
		}
		
		// update UI if open
		UIGroup_ChatWindow chat = UIGroup_ChatWindow.Find();
		if (chat != null)
		{
			chat.UpdateChatPanelsAndTabs();
		}
	}

	public static DEChatClient AddOrUpdatePeerToPeerChatClient(int peerGameStateId, string peerName)
	{
		if (peerGameStateId >= 0)
		{
			for (int i = 0; allChatrooms != null && i < allChatrooms.Count; i ++)
			{
				if (allChatrooms[i] == null)
				{
					continue;
				}
				if (allChatrooms[i].isPlayer2PlayerChat && allChatrooms[i].peerGameStateId == peerGameStateId)
				{
					allChatrooms[i].peerName = peerName;
					return (allChatrooms[i]);
				}
			}
			DEChatClient c = new DEChatClient(DEChatClient.DEChatClientType.Player2Player, peerGameStateId, peerName);
			allChatrooms.Add(c);
			return (c);
		}
		else
		{
			DEDebug.LogError("invalid gameStateId");
			return (null);
		}
	}

	public static void RemoveClient(DEChatClient client)
	{
		allChatrooms.Remove(client);
	}

	public static bool IsMuted(int gameStateId)
	{
		if (Game.lastKnownHomeTown == null)
		{
			return (false);
		}
		if (Game.lastKnownHomeTown.chatMutedList == null)
		{
			return (false);
		}
		return (Game.lastKnownHomeTown.chatMutedList.Contains(gameStateId));
	}

	public static void AddToOpenTabsList(int gameStateId, string playerName)
	{
		SendChatSystemMessageThroughGameState(gameStateId, playerName, "chat_add_to_open_tabs");
	}

	public static void RemoveFromOpenTabsList(int gameStateId)
	{
		SendChatSystemMessageThroughGameState(gameStateId, null, "chat_remove_from_open_tabs");		
	}

	public static void MutePlayer(int gameStateId, string playerName)
	{
		SendChatSystemMessageThroughGameState(gameStateId, playerName, "chat_add_to_muted");
	}

	public static void UnMutePlayer(int gameStateId)
	{
		SendChatSystemMessageThroughGameState(gameStateId, null, "chat_remove_from_muted");
	}

	static void SendChatSystemMessageThroughGameState(int gameStateId, string playerName, string messageId)
	{
		// the message is applied locally to the last known home town, then sent to the server
		DEServerRequest crafted = new DEServerRequest();
		crafted.SetString("action", "edit_action_single");
		crafted.SetString("id", messageId);
		crafted.SetInt("gameStateId", gameStateId);
		crafted.SetString("playerName", playerName);
		Game.lastKnownHomeTown.ProcessMessage(crafted);

		Game.serverConnection.Enqueue(crafted);
	}
}
