/*
 * Holds one chat message as plain fields, serialized field by field to a DEObjectData keyed by
 * field name with ToData and read back with FromData. The troop request inside messageData is
 * parsed lazily on first read and cached. GetSystemTextMessage builds a localized text for server
 * system messages and otherwise returns messageText. Dispose only drops the references to the
 * nested data objects.
 */
using System;
using Priralin;

/// <summary>
/// One message in a chatroom, as posted by a player (text, challenge, replay share) or by the server
/// (system texts, troop and join requests, snitching). Kind-specific content travels in messageData.
/// </summary>
public class DEChatMessage : IDisposable
{
	/// <summary>
	/// Stored and sent as its int value (ToData casts, FromData casts back), so the order of the
	/// members is the wire format: inserting or reordering members changes what already stored or
	/// received messages mean.
	/// </summary>
	public enum ChatMessageType
	{
		Text,
		SystemText,
		ReplayShare,
		TroopRequest,
		TroopRequestUpdate,
		RequestToJoin,
		RequestToJoinUpdate,
		Denounced,
		DenouncedKnownWho,
		Challenge,
		ChallengeUpdate,
	}

	// messageData.systemTextType of a SystemText message; gameStateIdA/playerNameA name the player it is about.
	public enum SystemTextType
	{
		TroopRequestResolved,
		UserLeftGroup,
	}

	/// <summary>
	/// -1 is also what FromData gives when the data has no "id" key.
	/// </summary>
	public long id = -1;
	public int gameStateId = -1;
	public string playerName;
	public string messageText;
	public DEObjectData messageData;
	public int groupId = -1;
	public string groupName;
	public DateTime timeStamp;
	public ChatMessageType chatMessageType;
	public PlayerSummary.GroupStatus senderGroupStatus;
	public DateTime shieldExpiresOn;
	public int power;
	public DEObjectData iconDescriptorData;
	public string localChatSessionId;

	/// <summary>
	/// Cache for troopRequestData, filled on first read; Dispose clears it.
	/// </summary>
	private DETroopRequestData _troopRequestData;
	public DETroopRequestData troopRequestData
	{
		get
		{
			// Parses only for the two troop request kinds; any other kind, or a null messageData,
			// gives null. A null parse result is not cached, so the next read tries again.
			if (_troopRequestData == null && messageData != null &&
				(chatMessageType == ChatMessageType.TroopRequest || chatMessageType == ChatMessageType.TroopRequestUpdate))
			{
				_troopRequestData = DETroopRequestData.FromData(messageData);
			}
			return _troopRequestData;
		}
	}

	/// <summary>
	/// Create leaves id at -1 and localChatSessionId null; only the listed fields are set.
	/// </summary>
	public static DEChatMessage Create(string playerName, string messageText, DEObjectData messageData, int gameStateId, int groupId, string groupName,
		DateTime timeStamp, ChatMessageType chatMessageType, PlayerSummary.GroupStatus senderGroupStatus, DateTime shieldExpiresOn, int power,
		DEObjectData iconDescriptorData = null)
	{
		return new DEChatMessage
		{
			playerName = playerName,
			messageText = messageText,
			messageData = messageData,
			gameStateId = gameStateId,
			groupId = groupId,
			groupName = groupName,
			timeStamp = timeStamp,
			chatMessageType = chatMessageType,
			senderGroupStatus = senderGroupStatus,
			shieldExpiresOn = shieldExpiresOn,
			power = power,
			iconDescriptorData = iconDescriptorData,
		};
	}

	public string GetSystemTextMessage()
	{
		// With no messageData or no "systemTextType" key, the stored messageText is returned
		// unchanged.
		if (messageData != null && messageData.ContainsKey("systemTextType"))
		{
			string nameA = messageData.GetString("playerNameA");
			// A systemTextType number that matches no case falls out of the switch to messageText.
			switch ((SystemTextType)messageData.GetInt("systemTextType"))
			{
				case SystemTextType.TroopRequestResolved:
					return UIText.Get("chat_troop_request_resolved", nameA);
				case SystemTextType.UserLeftGroup:
					return UIText.Get("chat_user_left_group", nameA);
			}
		}
		return messageText;
	}

	/// <summary>
	/// Writes every field, nulls included, under the same key names FromData reads; enums go out as
	/// ints.
	/// </summary>
	public DEObjectData ToData()
	{
		DEObjectData data = new DEObjectData();
		data.SetLong("id", this.id);
		data.SetInt("gameStateId", this.gameStateId);
		data.SetString("playerName", this.playerName);
		data.SetString("messageText", this.messageText);
		data.SetData("messageData", this.messageData);
		data.SetInt("groupId", this.groupId);
		data.SetString("groupName", this.groupName);
		data.SetDate("timeStamp", this.timeStamp);
		data.SetInt("chatMessageType", (int)this.chatMessageType);
		data.SetInt("senderGroupStatus", (int)this.senderGroupStatus);
		data.SetDate("shieldExpiresOn", this.shieldExpiresOn);
		data.SetInt("power", this.power);
		data.SetData("iconDescriptorData", this.iconDescriptorData);
		data.SetString("localChatSessionId", this.localChatSessionId);
		return data;
	}

	/// <summary>
	/// Missing id, gameStateId and groupId come back as -1, missing strings as null, and a missing
	/// senderGroupStatus as Member.
	/// </summary>
	public static DEChatMessage FromData(DEObjectData data)
	{
		if (data == null)
		{
			return null;
		}

		return new DEChatMessage
		{
			id = data.GetLong("id", -1),
			gameStateId = data.GetInt("gameStateId", -1),
			playerName = data.GetString("playerName", null),
			messageText = data.GetString("messageText", null),
			messageData = data.GetData("messageData"),
			groupId = data.GetInt("groupId", -1),
			groupName = data.GetString("groupName", null),
			timeStamp = data.GetDate("timeStamp"),
			chatMessageType = (ChatMessageType)data.GetInt("chatMessageType"),
			senderGroupStatus = (PlayerSummary.GroupStatus)data.GetInt("senderGroupStatus", (int)PlayerSummary.GroupStatus.Member),
			shieldExpiresOn = data.GetDate("shieldExpiresOn"),
			power = data.GetInt("power"),
			iconDescriptorData = data.GetData("iconDescriptorData"),
			localChatSessionId = data.GetString("localChatSessionId", null),
		};
	}

	/// <summary>
	/// After this troopRequestData reads as null, because messageData is null and the getter cannot
	/// parse again; the other fields keep their values.
	/// </summary>
	public void Dispose()
	{
		messageData = null;
		iconDescriptorData = null;
		_troopRequestData = null;
	}
}
