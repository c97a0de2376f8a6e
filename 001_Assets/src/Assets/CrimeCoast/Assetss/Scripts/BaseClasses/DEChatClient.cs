/*
 * Keeps the message list for one chat room, either public, group or player-to-player, by polling
 * the server and merging each response into a local list. Update decides when to poll.
 * RequestMessages sends lastReceivedId and sets waiting. The response callback, ReceiveMessages,
 * clears waiting, applies update messages to existing entries, adds new ones, then caps,
 * de-duplicates and sorts the list by timestamp. Outgoing text is sent through SendMessage and
 * also appended locally, so the poller drops the server's echo of it by matching
 * localChatSessionId. Read state is kept in PlayerPrefs under a per-room key.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Priralin;


public class DEChatClient
{
	public enum DEChatClientType {Public, Mafia, Player2Player, Invalid};

	/// <summary>
	/// True between sending a poll and receiving its response, so Update never has two polls in
	/// flight for this client.
	/// </summary>
	private bool waiting;

	private DEChatClientType chatClientType = DEChatClientType.Invalid;
	
	private List<DEChatMessage> allMessages = new List<DEChatMessage>();
	/// <summary>
	/// Sent as "lastId" so the server returns only newer messages. -1 means none received yet.
	/// </summary>
	private long lastReceivedId = -1;
	/// <summary>
	/// Starting at MinValue makes the elapsed time in Update huge, so the first Update polls at
	/// once.
	/// </summary>
	private DateTime lastReceivedTime = DateTime.MinValue;
	private bool _hasReceivedMessages;
	
	/// <summary>
	/// Five characters of a fresh GUID, replaced on each Reset. Outgoing text carries it so the
	/// echo returned by the server can be recognised and skipped.
	/// </summary>
	private string localChatSessionId;
	public string peerName;
	
	
	private int _peerGameStateId = -1;
	
	
	public DEChatClient(DEChatClientType chatClientType, int peerGameStateId = -1, string peerName = null)
	{
		this.chatClientType = chatClientType;
		_peerGameStateId = peerGameStateId;
		this.peerName = peerName;
		this.Reset();
	}


	public bool isPublicChat { get { return this.chatClientType == DEChatClientType.Public; } }
	public bool isMafiaChat { get { return this.chatClientType == DEChatClientType.Mafia; } }
	public bool isPlayer2PlayerChat { get { return this.chatClientType == DEChatClientType.Player2Player; } }
	public int messageCount { get { return this.allMessages.Count; } }
	public int peerGameStateId { get { return _peerGameStateId; } }
	public bool hasReceivedMessages { get { return _hasReceivedMessages; } }





	/// <summary>
	/// Unread means the newest message has an id above the stored read id and was not sent by the
	/// local player. A room whose last message is the player's own never shows as unread.
	/// </summary>
	public bool hasUnreadMessages 
	{ 
		get 
		{ 
			int lastReadMessageId = PlayerPrefs.GetInt(lastReadKey, -1);
			
			return lastMessage != null &&
				lastMessage.id > lastReadMessageId &&
				lastMessage.gameStateId != Game.lastKnownHomeTown.worldId;
		} 
	}
	
	private string _p2pMessageLastReadKey = null;
	/// <summary>
	/// The public and group rooms each have a single fixed key. Player-to-player keys include the
	/// peer's id and are built once, then cached. An unknown type logs an error and returns null.
	/// </summary>
	private string lastReadKey
	{
		get 
		{ 
			if (isPublicChat)
			{
				return "public_chat_lastread_message";
			}
			else if (isMafiaChat)
			{
				return "group_chat_lastread_message";
			}
			else if (isPlayer2PlayerChat)
			{
				if (_p2pMessageLastReadKey == null)
				   _p2pMessageLastReadKey = "p2p" + peerGameStateId + "_chat_lastread_message"; // we need the gameStateId to be included in the key because otherwise all P2P chats would have the same LastRead message.
				return _p2pMessageLastReadKey;
			}
			
			DEDebug.LogError("Unhandled chatroom type.");
			return null;
		}
	}
	
	/// <summary>
	/// Public and any other type fall through to the default limit from the game settings.
	/// </summary>
	private int maxDisplayedMessages
	{
		get
		{
			switch (this.chatClientType)
			{
				case(DEChatClientType.Mafia):
                {
					return DE.settings.chatMaxMessages_Mafia;
				}
				case(DEChatClientType.Player2Player):
				{
					return DE.settings.chatMaxMessages_P2P;
				}
				case(DEChatClientType.Public):
				default:
				{
					return DE.settings.chatMaxMessages_Default;
				}
			}
		}
	}
	
	public void ResetLastReadKey()
	{
		PlayerPrefs.SetInt(this.lastReadKey, -1);
	}
	
	
	public DEChatMessage lastMessage
	{
		get 
		{ 
			if (this.allMessages != null && this.allMessages.Count > 0)
			{
				return this.allMessages[this.allMessages.Count-1];
			}
			return null;
		}
	}
	
	
	public void Reset()
	{
		for(int i=0; i<allMessages.Count; i++)
		{
			if (allMessages[i] != null)
			{
                allMessages[i].Dispose();
			    allMessages[i] = null;
			}
		}
		allMessages.Clear();
		
		waiting = false;
		lastReceivedId = -1;
		lastReceivedTime = DateTime.MinValue;
		_hasReceivedMessages = false;
		localChatSessionId = Guid.NewGuid().ToString().Substring(0,5);
	}
	
	/// <summary>
	/// With markAsRead, the read marker moves to the id of the last message in the list, not the
	/// message at index, so reading any entry marks the whole room read. The marker only moves
	/// forward, and the long id is stored as an int.
	/// </summary>
	public DEChatMessage GetMessage(int index, bool markAsRead=false)
	{
		if (index < allMessages.Count)
		{
			if (markAsRead)
			{
				DEChatMessage m = this.lastMessage;
				if (PlayerPrefs.GetInt(this.lastReadKey, -1) < m.id)
				{
					PlayerPrefs.SetInt(this.lastReadKey, (int)m.id);
				}
			}
			return this.allMessages[index];
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// Clears the local group membership and flags the chat UI as closed. It also resets the group
	/// room's read marker to -1 and closes every popup and popup menu.
	/// </summary>
	public static void ProcessGotKickedMessage(string mafiaName)
	{
		if (mafiaName != null && mafiaName.Length > 0)
		{
			UserMessages.Report(UIText.Get("kicked_got", mafiaName));
		}
		
		Game.lastKnownHomeTown.groupId = -1;
		Game.lastKnownHomeTown.groupName = null;
		Game.lastKnownHomeTown.groupStatus = PlayerSummary.GroupStatus._Min;
		UIGroupState.allianceWindow = false;
		UIGroupState.chatPanelOpen = false;
		UIGroupState.chatPanel_UserKicked = true;
		UIGroupState.chatWindowForceClose = true;
		
		DEChatClient groupChatClient = DEChatClientManager.FindMafiaChatClient();
		if (groupChatClient != null)
		{
			groupChatClient.ResetLastReadKey();
		}
		
		PopupWindows.CloseAllPopUpWindows();
		PopUpMenuBuilder.CloseAllPopUpMenus();
	}

	/// <summary>
	/// The p2p tab check and the kick check run before the null test. waiting and lastReceivedTime
	/// are updated even for a null response, so polling carries on from there. Messages arrive
	/// under keys "0", "1" and so on, and reading stops at the first missing key.
	/// </summary>
	private void ReceiveMessages(DEObjectData messages)
	{
		CheckForP2PChatOpenRequests(messages);
		
		if ( messages != null && messages.GetBool("kicked") )
		{
			ProcessGotKickedMessage(Game.lastKnownHomeTown.groupName);
		}
	
		waiting = false;
		lastReceivedTime = DE.serverNow;
		
		if (messages == null)
		{
			DEDebug.LogWarning("Received null messages");
		  return;
		}
	
		for(int i=0; ; i++)
		{
			DEObjectData messageData = messages.GetData(i.ToString());
			if (messageData == null)
			{
				break;
			}
			DEChatMessage message = DEChatMessage.FromData(messageData);
			if (message != null)
			{
				if ( DEChatClientManager.IsMuted(message.gameStateId) )
					continue;
				
				// Don't echo local users messages.
				if (Game.lastKnownHomeTown != null &&
					message.localChatSessionId == this.localChatSessionId &&
					message.gameStateId == Game.lastKnownHomeTown.worldId &&
					message.chatMessageType == DEChatMessage.ChatMessageType.Text)
					continue;

				// Advanced only for messages that pass the mute and echo filters.
				lastReceivedId = DEMath.Max(message.id, lastReceivedId);
				
				// Runs before the incoming message is added, so a new troop request clears the
				// sender's earlier ones but stays in the list itself.
				DeleteTroopRequestsIfNecessary(message);
				
				// Only challenges with no battle, meaning a battleId below zero or unreadable
				// data, are compared. Older ones from the same sender are removed. If such a
				// challenge is newer than the incoming one, the incoming one is dropped.
				if (message.chatMessageType == DEChatMessage.ChatMessageType.Challenge)
				{
					// Erase any old Challenge messages in this chatroom that are not showing progress.
					bool isNewestChallenge = true;
					for(int j=0; j<this.allMessages.Count; j++)
					{
						if (this.allMessages[j].chatMessageType == DEChatMessage.ChatMessageType.Challenge &&
							this.allMessages[j].gameStateId == message.gameStateId)
						{
							DEChallengeInfo oldChallenge = DEObjectDataSerializable<DEChallengeInfo>.FromData(this.allMessages[j].messageData);
							if (oldChallenge == null || oldChallenge.battleId < 0)
							{
								if (this.allMessages[j].id < message.id)
								{
									this.allMessages.RemoveAt(j);
								}
								else
								{
									isNewestChallenge = false;
									break;
								}
							}
						}
					}
					if (!isNewestChallenge)
						continue;
				}
				
				// Update messages of this type and of RequestToJoinUpdate are never added. They
				// only change the first matching entry. Donations are copied only when the new
				// total is higher, so a stale update cannot lower the count.
				if (message.chatMessageType == DEChatMessage.ChatMessageType.TroopRequestUpdate)
				{
					// just look for all TroopRequest messages this user has, and update their donations.
					for(int j=0; j<this.allMessages.Count; j++)
					{
						if (this.allMessages[j].chatMessageType == DEChatMessage.ChatMessageType.TroopRequest &&
							this.allMessages[j].gameStateId == message.gameStateId)
						{
                            DETroopRequestData troopRequestA = this.allMessages[j].troopRequestData;
                            DETroopRequestData troopRequestB = message.troopRequestData;
							if (troopRequestA.troopRequestId == troopRequestB.troopRequestId &&
								troopRequestB.totalTroopsDonated > troopRequestA.totalTroopsDonated) 
						    {
    							troopRequestA.totalTroopsDonated = troopRequestB.totalTroopsDonated;
    							break;
						    }
						}
					}
				}
				else if (message.chatMessageType == DEChatMessage.ChatMessageType.RequestToJoinUpdate)
				{
					// just look for all RequestToJoin messages this user has, and update their status.
					for(int j=0; j<this.allMessages.Count; j++)
					{
						if (this.allMessages[j].chatMessageType == DEChatMessage.ChatMessageType.RequestToJoin &&
							this.allMessages[j].messageData != null && 
							this.allMessages[j].messageData.GetInt("joinRequestId") == message.messageData.GetInt("joinRequestId"))
						{
							this.allMessages[j].messageData = message.messageData;
							break;
						}
					}
				}
				else
				{
					// Unlike the other update types, a challenge update also replaces the data of
					// the first matching challenge and is then added as a message itself.
					if (message.chatMessageType == DEChatMessage.ChatMessageType.ChallengeUpdate)
					{
						DEChallengeInfo challengeStateData = DEObjectDataSerializable<DEChallengeInfo>.FromData(message.messageData);
						
						// just look for all Challenge messages this user has, and update their status.
						for(int j=0; challengeStateData != null && j<this.allMessages.Count; j++)
						{
							if (this.allMessages[j].chatMessageType == DEChatMessage.ChatMessageType.Challenge)
							{
								DEChallengeInfo challengeGameData = DEObjectDataSerializable<DEChallengeInfo>.FromData(this.allMessages[j].messageData);
								
								if (challengeGameData != null &&
									challengeGameData.challengeId == challengeStateData.challengeId) 
								{
									this.allMessages[j].messageData = message.messageData;
									break;
								}
							}
						}
					}
					
					this.allMessages.Add(message);
				}
			}
		}
	
		//cap at max displayed messages.
		while (this.allMessages != null && this.allMessages.Count > this.maxDisplayedMessages)
		{
            this.allMessages[0].Dispose();
			this.allMessages.RemoveAt(0);
		}
	
		// Erase duplicated messages.
		long previousMessageId = -1;
		// Only neighbouring entries are compared, and this runs before the sort, so only adjacent
		// duplicates with a positive id are removed. For ids 5, 5, 6 the result is 5, 6.
		for(int i=0; i<allMessages.Count; i++)
		{	
			if (this.allMessages[i].id == previousMessageId && previousMessageId > 0)
			{
				this.allMessages.RemoveAt(i);
				i--;
				continue;
			}
			previousMessageId = this.allMessages[i].id;
		}
		
		allMessages.Sort(delegate(DEChatMessage a, DEChatMessage b) { return a.timeStamp.CompareTo(b.timeStamp); });
	
		_hasReceivedMessages = true;
	}
	
	
	/// <summary>
	/// Checks that the counts match and that every message id appears in ids. Duplicates are not
	/// matched one-to-one: messages 1, 1 against ids 1, 2 returns true, while messages 1, 2 against
	/// ids 1, 1 returns false. A null list and an empty list count as equal.
	/// </summary>
	public bool ContainsAllMessageIds(List<long> ids)
	{
		if ((this.allMessages == null || this.allMessages.Count == 0) &&
		    (ids == null || ids.Count == 0) )
		{
			return true;
		}
		if (this.allMessages == null || ids == null)
		{
			return false;
		}
		if (this.allMessages.Count != ids.Count)
		{
			return false;
		}
		for(int i=0; i<this.allMessages.Count; i++)
		{
			if ( !ids.Contains(this.allMessages[i].id))
			{
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// Peers listed under "p2pTabsToOpen" get their clients and tabs created or updated, then each
	/// one found is polled at once rather than waiting for Update.
	/// </summary>
	private void CheckForP2PChatOpenRequests(DEObjectData messages)
	{
		if (messages == null || !messages.ContainsKey("p2pTabsToOpen"))
			return;
		
		DEChatPlayerList updatedPeerList = DEChatPlayerList.FromData(messages.GetData("p2pTabsToOpen"));
		if (updatedPeerList != null)
		{
			DEChatClientManager.AddOrUpdatePeerToPeerChatClientsAndUI(updatedPeerList);
			for(int i=0; i<updatedPeerList.Count(); i++)
			{
				DEChatPlayerDescriptor descriptor = updatedPeerList.GetByIndex(i);
				if (descriptor != null)
				{
					DEChatClient chatClient = DEChatClientManager.FindPlayerToPlayerChatClient(descriptor.gameStateId);
					if (chatClient != null)
					{
						chatClient.RequestMessages();
					}
				}
			}
		}
	}
	
	/// <summary>
	/// A new troop request passes MaxValue, so every earlier request from that sender is removed. A
	/// resolved-request or left-group system message removes only the requests from gameStateIdA
	/// that are older than its own timestamp.
	/// </summary>
	private void DeleteTroopRequestsIfNecessary(DEChatMessage m)
	{
		if (m.chatMessageType == DEChatMessage.ChatMessageType.TroopRequest)
		{
			DeleteTroopRequestsForUser(m.gameStateId, DateTime.MaxValue);
		}
		else if (m.chatMessageType == DEChatMessage.ChatMessageType.SystemText && m.messageData != null)
		{
			if (m.messageData.GetInt("systemTextType") == (int) DEChatMessage.SystemTextType.TroopRequestResolved)
			{
				this.DeleteTroopRequestsForUser(m.messageData.GetInt("gameStateIdA"), m.timeStamp);
			}
			else if (m.messageData.GetInt("systemTextType") == (int) DEChatMessage.SystemTextType.UserLeftGroup)
			{
				this.DeleteTroopRequestsForUser(m.messageData.GetInt("gameStateIdA"), m.timeStamp);
			}
		}
	}
	
	private void DeleteTroopRequestsForUser(int userGameStateId, DateTime olderThan)
	{
		for(int i=0; i<allMessages.Count; i++)
		{
			if (allMessages[i].chatMessageType == DEChatMessage.ChatMessageType.TroopRequest &&
				allMessages[i].gameStateId == userGameStateId &&
				allMessages[i].timeStamp < olderThan)
			{
				allMessages.RemoveAt(i);
				i--;
				continue;
			}
		}
	}
	
	

	/// <summary>
	/// A group room clears its list while the player has no group. Otherwise polling happens only
	/// when no poll is pending. The room shown in the open panel is polled once more than a second
	/// has passed. Public and group rooms are polled after 20 seconds otherwise, and
	/// player-to-player rooms are not polled here unless they are open.
	/// </summary>
	public void Update()
	{
		if (Game.lastKnownHomeTown != null && 
			Game.lastKnownHomeTown.groupId < 0 &&
			this.isMafiaChat)
		{
			allMessages.Clear();
			return;
		}
		
		if (waiting)
			return;

		double secondsSinceLastMessagesReceived = DE.serverNow.Subtract(lastReceivedTime).TotalSeconds;
		if (secondsSinceLastMessagesReceived > 1) // having the minimum delay (1 second) absolutely minimises the pauses when opening the chat.
		{
			if (UIGroup_ChatWindow.activeChatPanel != null &&
			    UIGroup_ChatWindow.activeChatPanel.chatClient == this &&
			    UIGroupState.chatPanelOpen)
			{
				// If this chat is open on the screen, then request all messages after the one we know about.
				this.RequestMessages();
			}
			else if (isMafiaChat || isPublicChat)
			{
				// If this chat is NOT open on the screen, then only request more messages occasionally.
				if (secondsSinceLastMessagesReceived > 4 * 5)
				{
					this.RequestMessages();
				}
			}
		}
	}

	/// <summary>
	/// Player-to-player requests also carry the peer id so the server knows which conversation to
	/// return.
	/// </summary>
	private void RequestMessages()
	{
		DEServerRequest request = new DEServerRequest();
		if (this.chatClientType == DEChatClientType.Public)
		{
			request.SetString("action", "get_public_messages");
		}
		else if (this.chatClientType == DEChatClientType.Mafia)
		{
			request.SetString("action", "get_group_messages");
		}
		else if (this.chatClientType == DEChatClientType.Player2Player)
		{
			request.SetString("action", "get_p2p_messages");
			request.SetInt("otherGameStateId", _peerGameStateId);
		}
		else
		{
			DEDebug.LogError("Unhandled client type.");
		}
		request.SetLong("lastId", lastReceivedId);
		request.SetResponseCallback(delegate(DEObjectData response) { this.ReceiveMessages(response); });
		Game.serverConnection.Enqueue(request);
		this.waiting = true;
	}

	/// <summary>
	/// Empty text is ignored. The filtered text is stamped with the session id and server time and
	/// appended locally at once, which is why ReceiveMessages skips the echo.
	/// </summary>
	public void SendTextMessage(string playerName, string message, DEIconDescriptor iconDescriptor)
	{
		// prevent empty user messages.
		if (message == null || message.Length == 0)
			return;
		
		message = DEVulgarityFilter.Filter(message);
		DEGameState gs = Game.lastKnownHomeTown;
		DEChatMessage m = DEChatMessage.Create(playerName, message, null, gs.worldId, gs.groupId, gs.groupName, DE.serverNow, DEChatMessage.ChatMessageType.Text,
            gs.groupStatus, gs.shieldExpiresOn, gs.CalcBestAttainedDefense(), iconDescriptor != null ? iconDescriptor.ToData() : null);
		m.localChatSessionId = this.localChatSessionId;
		m.timeStamp = DE.serverNow;
		
		this.SendMessage(m, alsoPostLocallyNow: true);
	}
	
	/// <summary>
	/// No response callback is set, so delivery is not confirmed here. A local copy goes to the end
	/// of the list and is put in place by the sort on the next receive.
	/// </summary>
	public void SendMessage(DEChatMessage m, bool alsoPostLocallyNow=false)
	{
		DEServerRequest request = new DEServerRequest();
		if (this.chatClientType == DEChatClientType.Public)
		{
			request.SetString("action", "post_public_message");
		}
		else if (this.chatClientType == DEChatClientType.Mafia)
		{
			request.SetString("action", "post_group_message");
		}
		else if (this.chatClientType == DEChatClientType.Player2Player)
		{
			request.SetString("action", "post_p2p_message");
			request.SetInt("otherGameStateId", _peerGameStateId);
		}
		else
		{
			DEDebug.LogError("Unhandled client type.");
		}
		request.SetData("message", m.ToData());					
		Game.serverConnection.Enqueue(request);
		
		if (alsoPostLocallyNow)
		{
			this.allMessages.Add(m);
		}
	}
	
	
	/// <summary>
	/// Player-to-player rooms return peerName, which is null when the client was created without
	/// one.
	/// </summary>
	public string chatroomName 
	{
		get 
		{ 
			if (isPublicChat)
			   return UIText.Get("public_chat");
			else if (isMafiaChat)
			   return UIText.Get("group_chat");
			else if (isPlayer2PlayerChat)
				return peerName;
			
			DEDebug.LogError("Unhandled client type.");
			
			return null;
		}
	}
}
