// The chat and mafia part of the server stand-in: the chat rooms (public, each mafia's, each pair of players'), the
// mafias and their members, join requests, troop requests and donations, snitching and watching backs, and what is
// pushed to a player through request_messages. The rules are the game's own where it holds them (DEGameState
// messages such as join_group, group_kick, receive_troops, did_snitch; DEObject_Club's creation cost and
// dispatch_units); membership lives in the towns (groupId, groupStatus), the rest is kept under the data folder:
// chat_public, chat_group_<id>, chat_p2p_<id>_<id> (the messages by id), mafias (each mafia's DEGroupState),
// join_requests, troop_requests, snitches and revenges, inbox_<worldId> (the game-state messages to push).
using System;
using System.Collections.Generic;
using Priralin;

public partial class GameServer
{
    const int keptChatMessages = 100;
    static readonly TimeSpan onlineWindow = TimeSpan.FromSeconds(30);
    static readonly TimeSpan revengeBattleTime = TimeSpan.FromMinutes(5);
    readonly Dictionary<int, DateTime> lastSeen = new Dictionary<int, DateTime>();
    readonly Random snitchDice = new Random();

    partial void AddChatAndMafiaActions()
    {
        actions.Add("get_public_messages", r => GetChatMessages(r, PublicRoom()));
        actions.Add("get_group_messages", GetGroupMessages);
        actions.Add("get_p2p_messages", r => GetChatMessages(r, P2PRoom(r.GetInt("worldId"), r.GetInt("otherGameStateId"))));
        actions.Add("post_public_message", r => PostChatMessage(r, t => PublicRoom()));
        actions.Add("post_group_message", r => PostChatMessage(r, t => t.groupId > 0 ? GroupRoom(t.groupId) : null));
        actions.Add("post_p2p_message", r => PostChatMessage(r, t => t.worldId != r.GetInt("otherGameStateId") && OtherTownExists(r.GetInt("otherGameStateId"))
            ? P2PRoom(t.worldId, r.GetInt("otherGameStateId")) : null));
        actions.Add("chat_report", ChatReport);
        actions.Add("chat_moderator_ban", ChatModeratorBan);
        actions.Add("edit_action_single", EditActionSingle);

        actions.Add("group_name_available", GroupNameAvailable);
        actions.Add("group_create", GroupCreate);
        actions.Add("group_join", GroupJoin);
        actions.Add("group_accept_join_request", r => AnswerJoinRequest(r, true));
        actions.Add("group_reject_join_request", r => AnswerJoinRequest(r, false));
        actions.Add("group_leave", GroupLeave);
        actions.Add("group_getdata", GroupGetData);
        actions.Add("group_get_suggested_mafias", GroupGetSuggestedMafias);
        actions.Add("group_change_info", GroupChangeInfo);
        actions.Add("group_kick", r => ActOnMember(r, GroupKick));
        actions.Add("group_promote", r => ActOnMember(r, GroupPromote));
        actions.Add("group_demote", r => ActOnMember(r, GroupDemote));
        actions.Add("group_unprotect", GroupUnprotect);
        actions.Add("group_watch_players_back", GroupWatchPlayersBack);
        actions.Add("group_stop_watching_back", GroupStopWatchingBack);
        actions.Add("group_snitch_on_player", GroupSnitchOnPlayer);
        actions.Add("group_snitch_revenge", GroupSnitchRevenge);
        actions.Add("battle_direct", BattleDirect);
        actions.Add("battle_teachlesson", BattleTeachLesson);

        // Troop requests and donations are home-town commands: the requester's mafia hears of them.
        Func<DEObjectData, DEObjectData> editAction = actions["edit_action"];
        actions["edit_action"] = r => EditActionWithTroops(r, editAction);

        // A loaded home town already holds what was waiting to be pushed to it.
        foreach (string load in new[] { "retrieve_for_editing", "retrieve_for_editing_uselayouteditorindex" })
        {
            Func<DEObjectData, DEObjectData> retrieve;
            if (!actions.TryGetValue(load, out retrieve))
                continue;
            actions[load] = r =>
            {
                DEObjectData town = retrieve(r);
                if (town != null && LoadKept(InboxName(r.GetInt("worldId"))).ContainsKey("0"))
                    SaveKept(InboxName(r.GetInt("worldId")), new DEObjectData());
                return town;
            };
        }

        Func<DEObjectData, DEObjectData> userOffline = actions["user_offline"];
        actions["user_offline"] = r =>
        {
            lastSeen.Remove(r.GetInt("worldId"));
            return userOffline(r);
        };
    }

    // ---------------------------------------------------------------------------------------------------------
    // Chat rooms

    static string PublicRoom() { return "chat_public"; }
    static string GroupRoom(int groupId) { return "chat_group_" + groupId; }
    static string P2PRoom(int a, int b) { return "chat_p2p_" + Math.Min(a, b) + "_" + Math.Max(a, b); }

    bool OtherTownExists(int worldId)
    {
        string key;
        return LoadOtherTown(worldId, out key) != null;
    }

    // The requester's stored town as the game's state, or null when the key is wrong.
    DEGameState RequesterTown(DEObjectData request)
    {
        DEObjectData data = LoadTown(request);
        return data != null ? DEGameState.FromData(data) : null;
    }

    DEGameState OtherTown(int worldId, out string playerKey)
    {
        DEObjectData data = LoadOtherTown(worldId, out playerKey);
        return data != null ? DEGameState.FromData(data) : null;
    }

    void Save(DEGameState town, string playerKey)
    {
        SaveTown(town.worldId, playerKey, town.ToData());
    }

    // Adds a message to a room with the room's next id; the oldest beyond the kept count are dropped.
    DEChatMessage PostToRoom(string room, DEChatMessage message)
    {
        DEObjectData kept = LoadKept(room);
        long id = kept.GetLong("lastId", 0) + 1;
        message.id = id;
        message.timeStamp = ServerTime.now;
        kept.SetLong("lastId", id);
        kept.SetData(id.ToString(), message.ToData());
        kept.RemoveKey((id - keptChatMessages).ToString());
        SaveKept(room, kept);
        return message;
    }

    // A message the server posts about a player (a troop or join request, a snitch, a system text).
    DEChatMessage ServerMessage(DEGameState about, DEChatMessage.ChatMessageType type, string text, DEObjectData messageData)
    {
        return DEChatMessage.Create(about != null ? about.playerName : null, text, messageData,
            about != null ? about.worldId : -1, about != null ? about.groupId : -1, about != null ? about.groupName : null,
            ServerTime.now, type, about != null ? about.groupStatus : PlayerSummary.GroupStatus.Member,
            about != null ? about.shieldExpiresOn : DateTime.MinValue, about != null ? about.CalcPower() : 0,
            about != null && about.playerIcon != null ? about.playerIcon.ToData() : null);
    }

    static DEObjectData SystemText(DEChatMessage.SystemTextType type, DEGameState about)
    {
        DEObjectData data = new DEObjectData();
        data.SetInt("systemTextType", (int)type);
        data.SetInt("gameStateIdA", about.worldId);
        data.SetString("playerNameA", about.playerName);
        return data;
    }

    // Replaces the messageData of a kept message (a request's or challenge's state as later readers see it).
    void UpdateKeptMessage(string room, long messageId, DEObjectData messageData)
    {
        DEObjectData kept = LoadKept(room);
        DEChatMessage message = DEChatMessage.FromData(kept.GetData(messageId.ToString()));
        if (message == null)
            return;
        message.messageData = messageData;
        kept.SetData(messageId.ToString(), message.ToData());
        SaveKept(room, kept);
    }

    DEObjectData GetGroupMessages(DEObjectData request)
    {
        DEGameState town = RequesterTown(request);
        if (town == null)
            return null;
        if (town.groupId < 0)
        {
            DEObjectData kicked = new DEObjectData();
            kicked.SetBool("kicked", true);
            return kicked;
        }
        return GetChatMessages(request, GroupRoom(town.groupId));
    }

    // The room's messages after lastId ("0".."n", oldest first, at most the client's display count), and the private
    // chats other players opened with the requester since it was last told.
    DEObjectData GetChatMessages(DEObjectData request, string room)
    {
        DEGameState town = RequesterTown(request);
        if (town == null)
            return null;

        DEObjectData kept = LoadKept(room);
        long lastId = kept.GetLong("lastId", 0);
        long from = Math.Max(request.GetLong("lastId", -1), lastId - DE.settings.chatMaxMessages_Default);
        DEObjectData response = new DEObjectData();
        int count = 0;
        for (long id = from + 1; id <= lastId; id++)
        {
            DEObjectData message = kept.GetData(id.ToString());
            if (message != null)
                response.SetData((count++).ToString(), message);
        }

        DEChatPlayerList tabsToOpen = P2PTabsToOpen(town);
        if (tabsToOpen != null)
            response.SetData("p2pTabsToOpen", tabsToOpen.ToData());
        return response;
    }

    // The players whose private messages to this player it has not been told of (each told once a message).
    DEChatPlayerList P2PTabsToOpen(DEGameState town)
    {
        DEChatPlayerList tabs = null;
        foreach (string path in System.IO.Directory.GetFiles(dataFolder, "chat_p2p_*.txt"))
        {
            string room = System.IO.Path.GetFileNameWithoutExtension(path);
            string[] ids = room.Substring("chat_p2p_".Length).Split('_');
            if (ids[0] != town.worldId.ToString() && ids[1] != town.worldId.ToString())
                continue;
            DEObjectData kept = LoadKept(room);
            long lastId = kept.GetLong("lastId", 0);
            string told = "told_" + town.worldId;
            if (kept.GetLong(told, 0) >= lastId)
                continue;
            kept.SetLong(told, lastId);
            SaveKept(room, kept);
            DEChatMessage last = DEChatMessage.FromData(kept.GetData(lastId.ToString()));
            if (last == null || last.gameStateId == town.worldId)
                continue;
            if (tabs == null)
                tabs = new DEChatPlayerList();
            tabs.AddOrUpdate(last.gameStateId, last.playerName);
        }
        return tabs;
    }

    // Keeps a player's message in the room roomOf names for the poster's town (null: nowhere to post). The sender is
    // the stored town (name, mafia, rank, shield, power, icon); kinds the server posts itself and empty texts are not
    // kept, nor anything from a player banned from chat.
    DEObjectData PostChatMessage(DEObjectData request, Func<DEGameState, string> roomOf)
    {
        DEGameState town = RequesterTown(request);
        if (town == null)
            return null;

        DEChatMessage message = DEChatMessage.FromData(request.GetData("message"));
        string room = roomOf(town);
        bool playerKind = message != null && (message.chatMessageType == DEChatMessage.ChatMessageType.Text ||
            message.chatMessageType == DEChatMessage.ChatMessageType.ReplayShare || message.chatMessageType == DEChatMessage.ChatMessageType.Challenge);
        if (room == null || !playerKind || town.isBannedFromChat ||
            (message.chatMessageType == DEChatMessage.ChatMessageType.Text && string.IsNullOrEmpty(message.messageText)))
        {
            Console.WriteLine("Chat message from world " + town.worldId + " not kept");
            return new DEObjectData();
        }

        DEChatMessage kept = ServerMessage(town, message.chatMessageType, message.messageText, message.messageData);
        kept.localChatSessionId = message.localChatSessionId;
        PostToRoom(room, kept);
        return new DEObjectData();
    }

    DEObjectData ChatReport(DEObjectData request)
    {
        DEGameState town = RequesterTown(request);
        if (town == null)
            return null;
        DEObjectData reports = LoadKept("chat_reports");
        int index = reports.GetInt("count", 0);
        DEObjectData report = new DEObjectData();
        report.SetInt("reporterId", town.worldId);
        report.SetInt("playerIdToReport", request.GetInt("playerIdToReport"));
        report.SetString("playerNameToReport", request.GetString("playerNameToReport"));
        report.SetBool("reportInP2PChat", request.GetBool("reportInP2PChat"));
        report.SetDate("when", ServerTime.now);
        reports.SetData(index.ToString(), report);
        reports.SetInt("count", index + 1);
        SaveKept("chat_reports", reports);
        return new DEObjectData();
    }

    // A chat moderator bans a player from chat for some days (the banned player's town keeps bannedFromChatUntil).
    DEObjectData ChatModeratorBan(DEObjectData request)
    {
        DEGameState moderator = RequesterTown(request);
        if (moderator == null)
            return null;
        string key;
        DEGameState banned = OtherTown(request.GetInt("gameStateIdToBan"), out key);
        if (moderator.isChatModerator && banned != null && request.GetInt("daysToBan") > 0)
        {
            banned.bannedFromChatUntil = ServerTime.now.AddDays(request.GetInt("daysToBan"));
            Save(banned, key);
        }
        return new DEObjectData();
    }

    // One chat list command (open tabs, muted players) applied to the stored town as the client applied it.
    DEObjectData EditActionSingle(DEObjectData request)
    {
        DEGameState town = RequesterTown(request);
        if (town == null)
            return null;
        string id = request.GetString("id");
        if (id == "chat_add_to_open_tabs" || id == "chat_remove_from_open_tabs" || id == "chat_add_to_muted" || id == "chat_remove_from_muted")
        {
            town.ProcessMessage(request);
            Save(town, request.GetString("playerKey"));
        }
        return new DEObjectData();
    }

    // ---------------------------------------------------------------------------------------------------------
    // Pushed game-state messages

    static string InboxName(int worldId) { return "inbox_" + worldId; }

    // Applies a game-state message to a player's stored town and keeps it for that player's client to apply too.
    bool ApplyAndPush(DEGameState town, string playerKey, DEObjectData message)
    {
        if (!town.ProcessMessage(message))
        {
            Console.WriteLine("World " + town.worldId + " refused " + message.GetString("id"));
            return false;
        }
        town.Update();
        Save(town, playerKey);
        DEObjectData inbox = LoadKept(InboxName(town.worldId));
        int index = 0;
        while (inbox.ContainsKey(index.ToString()))
            index++;
        inbox.SetData(index.ToString(), message);
        SaveKept(InboxName(town.worldId), inbox);
        return true;
    }

    partial void AddPlayerMessages(DEObjectData request, List<DEObjectData> messages)
    {
        int worldId = request.GetInt("worldId");
        string key;
        if (LoadOtherTown(worldId, out key) == null || key != request.GetString("playerKey"))
            return;
        lastSeen[worldId] = ServerTime.now;

        DEObjectData inbox = LoadKept(InboxName(worldId));
        if (!inbox.ContainsKey("0"))
            return;
        inbox.SetString("messageType", "ogsm");
        messages.Add(inbox);
        SaveKept(InboxName(worldId), new DEObjectData());
    }

    // ---------------------------------------------------------------------------------------------------------
    // Mafias

    // Every kept mafia as the game's DEGroupState, its members (the towns in it) in playerSummaryList.
    List<DEGroupState> AllMafias()
    {
        DEObjectData mafias = LoadKept("mafias");
        List<DEGroupState> groups = new List<DEGroupState>();
        Dictionary<int, DEGroupState> byId = new Dictionary<int, DEGroupState>();
        for (int id = 1; id <= mafias.GetInt("lastId", 0); id++)
        {
            DEGroupState group = DEGroupState.FromData(mafias.GetData(id.ToString()));
            if (group == null)
                continue;
            group.playerSummaryList = new DataItemList<PlayerSummary>();
            group.totalTrophies = 0;
            groups.Add(group);
            byId[id] = group;
        }
        foreach (DEObjectData town in AllTowns())
        {
            DEGroupState group;
            if (byId.TryGetValue(town.GetInt("groupId", -1), out group))
            {
                PlayerSummary member = PlayerSummaryOf(town);
                member.lastCaughtSnitching = LastCaughtSnitching(member.id);
                group.playerSummaryList.Add(member);
                group.totalTrophies += Math.Max(member.totalTrophies, 0); // -1: no trophies yet
            }
        }
        return groups;
    }

    DEGroupState FindMafia(int groupId)
    {
        foreach (DEGroupState group in AllMafias())
        {
            if (group.id == groupId)
                return group;
        }
        return null;
    }

    // Keeps a mafia's own settings (its members are the towns that name it).
    void SaveMafia(DEGroupState group)
    {
        DEObjectData mafias = LoadKept("mafias");
        DEGroupState kept = new DEGroupState
        {
            id = group.id, name = group.name, groupInfo = group.groupInfo, approvalNeeded = group.approvalNeeded,
            iconDescriptor = group.iconDescriptor, leaderGameStateId = group.leaderGameStateId, reputation = group.reputation,
            disqualifiedFromWar = group.disqualifiedFromWar,
        };
        mafias.SetData(group.id.ToString(), kept.ToData());
        SaveKept("mafias", mafias);
    }

    void RemoveMafia(int groupId)
    {
        DEObjectData mafias = LoadKept("mafias");
        mafias.RemoveKey(groupId.ToString());
        SaveKept("mafias", mafias);
    }

    // A mafia name is free when no mafia has it, whatever the letter case.
    bool MafiaNameFree(string groupName)
    {
        foreach (DEGroupState group in AllMafias())
        {
            if (string.Equals(group.name, groupName, StringComparison.OrdinalIgnoreCase))
                return false;
        }
        return true;
    }

    DEObjectData GroupNameAvailable(DEObjectData request)
    {
        string groupName = request.GetString("groupName").Trim();
        DEObjectData response = new DEObjectData();
        response.SetBool("available", groupName.Length >= 2 && MafiaNameFree(groupName));
        return response;
    }

    static void JoinMafia(DEGameState town, DEGroupState group, PlayerSummary.GroupStatus status)
    {
        town.groupId = group.id;
        town.groupName = group.name;
        town.groupStatus = status;
        town.timeJoinedMafia = ServerTime.now;
    }

    static void LeaveMafia(DEGameState town)
    {
        town.groupId = -1;
        town.groupName = null;
        town.groupStatus = PlayerSummary.GroupStatus._Min;
        town.Update(); // no mafia: no one to watch or be watched by
    }

    // A player outside any mafia, with a night club that pays the creation cost, founds one and leads it.
    DEObjectData GroupCreate(DEObjectData request)
    {
        DEGameState town = RequesterTown(request);
        if (town == null)
            return null;
        DEObjectData response = new DEObjectData();
        string groupName = request.GetString("groupName").Trim();
        DEObject_Club club = town.RetrieveFirst<DEObject_Club>();
        if (town.groupId >= 0 || club == null || groupName.Length < 2 || !MafiaNameFree(groupName) || !club.DeductCurrencyForGroupCreation())
        {
            response.SetInt("groupId", -1);
            return response;
        }

        DEObjectData mafias = LoadKept("mafias");
        int groupId = mafias.GetInt("lastId", 0) + 1;
        mafias.SetInt("lastId", groupId);
        SaveKept("mafias", mafias);
        DEGroupState group = new DEGroupState { id = groupId, name = groupName, groupInfo = "", leaderGameStateId = town.worldId };
        SaveMafia(group);
        JoinMafia(town, group, PlayerSummary.GroupStatus.Leader);
        Save(town, request.GetString("playerKey"));
        Console.WriteLine("Mafia " + groupId + " \"" + groupName + "\" founded by world " + town.worldId);

        response.SetInt("groupId", groupId);
        response.SetString("groupName", groupName);
        return response;
    }

    // An open mafia takes the player at once; one that needs approval gets a join request in its chat. A mafia has
    // room for the settings' maxPlayersPerGroup.
    DEObjectData GroupJoin(DEObjectData request)
    {
        DEGameState town = RequesterTown(request);
        if (town == null)
            return null;
        DEObjectData response = new DEObjectData();
        DEGroupState group = FindMafia(request.GetInt("groupId"));
        if (group == null || town.groupId >= 0 || town.RetrieveFirst<DEObject_Club>() == null)
            return response; // the client reports error_joining_alliance

        response.SetString("groupName", group.name);
        if (group.playerSummaryList.count >= DE.settings.maxPlayersPerGroup)
        {
            response.SetString("errorMessage", "join_mafia_full");
            return response;
        }
        if (!group.approvalNeeded)
        {
            JoinMafia(town, group, PlayerSummary.GroupStatus.Member);
            Save(town, request.GetString("playerKey"));
            response.SetBool("success", true);
            response.SetInt("groupId", group.id);
            return response;
        }

        DEObjectData joinRequests = LoadKept("join_requests");
        for (int id = 1; id <= joinRequests.GetInt("lastId", 0); id++)
        {
            DEObjectData pending = joinRequests.GetData(id.ToString());
            if (pending != null && pending.GetInt("groupId") == group.id && pending.GetInt("gameStateId") == town.worldId && !pending.GetBool("answered"))
            {
                response.SetBool("requestAlreadyPosted", true);
                return response;
            }
        }

        int joinRequestId = joinRequests.GetInt("lastId", 0) + 1;
        DEObjectData messageData = new DEObjectData();
        messageData.SetInt("joinRequestId", joinRequestId);
        DEChatMessage posted = PostToRoom(GroupRoom(group.id), ServerMessage(town, DEChatMessage.ChatMessageType.RequestToJoin, null, messageData));

        DEObjectData joinRequest = new DEObjectData();
        joinRequest.SetInt("groupId", group.id);
        joinRequest.SetInt("gameStateId", town.worldId);
        joinRequest.SetLong("messageId", posted.id);
        joinRequests.SetInt("lastId", joinRequestId);
        joinRequests.SetData(joinRequestId.ToString(), joinRequest);
        SaveKept("join_requests", joinRequests);
        response.SetBool("requestPosted", true);
        return response;
    }

    // A member above the lowest rank answers a join request of the mafia: an accepted player joins (unless another
    // mafia took them meanwhile); the request's message shows who answered it.
    DEObjectData AnswerJoinRequest(DEObjectData request, bool accept)
    {
        DEGameState actor = RequesterTown(request);
        if (actor == null)
            return null;
        DEObjectData response = new DEObjectData();
        DEObjectData joinRequests = LoadKept("join_requests");
        int joinRequestId = request.GetInt("joinRequestId");
        DEObjectData joinRequest = joinRequests.GetData(joinRequestId.ToString());
        if (joinRequest == null || joinRequest.GetBool("answered") || joinRequest.GetInt("groupId") != actor.groupId ||
            joinRequest.GetInt("gameStateId") != request.GetInt("gameStateIdToActOn") || actor.groupStatus <= PlayerSummary.GroupStatus.Member)
        {
            response.SetString("errorMessage", "join_request_not_open");
            return response;
        }

        string key;
        DEGameState player = OtherTown(joinRequest.GetInt("gameStateId"), out key);
        DEGroupState group = FindMafia(actor.groupId);
        if (accept && (player == null || player.groupId >= 0))
        {
            response.SetString("errorMessage", "join_player_in_another_mafia");
            accept = false;
        }
        else if (accept && group.playerSummaryList.count >= DE.settings.maxPlayersPerGroup)
        {
            response.SetString("errorMessage", "join_mafia_full");
            return response; // the request stays open until there is room
        }
        else if (accept)
        {
            DEObjectData joinGroup = new DEObjectData();
            joinGroup.SetString("id", "join_group");
            joinGroup.SetInt("groupId", group.id);
            joinGroup.SetString("groupName", group.name);
            player.groupStatus = PlayerSummary.GroupStatus.Member;
            ApplyAndPush(player, key, joinGroup);
        }

        joinRequest.SetBool("answered", true);
        joinRequests.SetData(joinRequestId.ToString(), joinRequest);
        SaveKept("join_requests", joinRequests);

        DEObjectData messageData = new DEObjectData();
        messageData.SetInt("joinRequestId", joinRequestId);
        messageData.SetBool(accept ? "approved" : "rejected", true);
        messageData.SetString("actorName", actor.playerName);
        UpdateKeptMessage(GroupRoom(group.id), joinRequest.GetLong("messageId"), messageData);
        PostToRoom(GroupRoom(group.id), ServerMessage(player, DEChatMessage.ChatMessageType.RequestToJoinUpdate, null, messageData));
        return response;
    }

    // A member leaves (not while a recent snitch holds them); the mafia chat says so. A leaving leader hands the mafia
    // to the highest-ranked member left; a mafia nobody is left in is gone.
    DEObjectData GroupLeave(DEObjectData request)
    {
        DEGameState town = RequesterTown(request);
        if (town == null)
            return null;
        DEObjectData response = new DEObjectData();
        if (town.groupId < 0)
            return response;
        if (town.snitchCooldownTimeLeft.TotalSeconds > 0)
        {
            response.SetBool("snitchCantLeave", true);
            return response;
        }

        DEGroupState group = FindMafia(town.groupId);
        if (group != null)
            RemoveFromMafia(town, request.GetString("playerKey"), group);
        else
        {
            LeaveMafia(town);
            Save(town, request.GetString("playerKey"));
        }
        response.SetBool("success", true);
        return response;
    }

    void RemoveFromMafia(DEGameState town, string playerKey, DEGroupState group)
    {
        int formerProtected = town.protectedId, formerProtector = town.protectorId;
        PostToRoom(GroupRoom(group.id), ServerMessage(town, DEChatMessage.ChatMessageType.SystemText, null,
            SystemText(DEChatMessage.SystemTextType.UserLeftGroup, town)));
        LeaveMafia(town);
        Save(town, playerKey);
        StopWatching(formerProtected, town.worldId);
        StopBeingWatched(formerProtector, town.worldId);

        PlayerSummary heir = null;
        foreach (PlayerSummary member in group.playerSummaryList.list)
        {
            if (member.id != town.worldId && (heir == null || member.groupStatus > heir.groupStatus))
                heir = member;
        }
        if (heir == null)
        {
            RemoveMafia(group.id);
            return;
        }
        if (group.leaderGameStateId == town.worldId)
        {
            string key;
            DEGameState next = OtherTown(heir.id, out key);
            while (next.groupStatus < PlayerSummary.GroupStatus.Leader && ApplyAndPush(next, key, GroupCommand("group_promote", town.playerName)))
            {
            }
            group.leaderGameStateId = heir.id;
            SaveMafia(group);
        }
    }

    static DEObjectData GroupCommand(string id, string otherPlayerName)
    {
        DEObjectData command = new DEObjectData();
        command.SetString("id", id);
        command.SetString("otherPlayerName", otherPlayerName);
        return command;
    }

    // A mafia with its members and, for its own members, who is online.
    DEObjectData GroupGetData(DEObjectData request)
    {
        DEGameState town = RequesterTown(request);
        if (town == null)
            return null;
        DEGroupState group = FindMafia(request.GetInt("groupId"));
        if (group == null)
            return new DEObjectData();
        bool showOnline = request.GetBool("includeOnlineStatus") && town.groupId == group.id;
        foreach (PlayerSummary member in group.playerSummaryList.list)
        {
            DateTime seen;
            if (!showOnline || member.onlineStatus == PlayerSummary.OnlineStatus.Hidden)
                member.onlineStatus = PlayerSummary.OnlineStatus.Hidden;
            else if (lastSeen.TryGetValue(member.id, out seen) && ServerTime.now - seen < onlineWindow)
                member.onlineStatus = PlayerSummary.OnlineStatus.Online;
            else
                member.onlineStatus = PlayerSummary.OnlineStatus.Offline;
        }
        return group.ToData();
    }

    // Mafias the player could join, open ones first, then by trophies; with each one's member count.
    DEObjectData GroupGetSuggestedMafias(DEObjectData request)
    {
        DEGameState town = RequesterTown(request);
        if (town == null)
            return null;
        List<DEGroupState> groups = AllMafias();
        groups.RemoveAll(g => g.id == town.groupId);
        groups.Sort((a, b) => a.approvalNeeded != b.approvalNeeded ? a.approvalNeeded.CompareTo(b.approvalNeeded) : b.totalTrophies.CompareTo(a.totalTrophies));

        DEObjectData response = new DEObjectData();
        for (int i = 0; i < groups.Count && i < 20; i++)
        {
            DEGroupState group = groups[i];
            GroupSummary summary = new GroupSummary { id = group.id, name = group.name, iconDescriptor = group.iconDescriptor, totalTrophies = group.totalTrophies, reputation = group.reputation };
            foreach (PlayerSummary member in group.playerSummaryList.list)
            {
                summary.totalPoints += member.totalPoints;
                if (member.id == group.leaderGameStateId)
                    summary.leaderName = member.playerName;
            }
            response.SetData(i.ToString(), summary.ToData());
            response.SetInt("groupMemberCount_" + group.id, group.playerSummaryList.count);
        }
        return response;
    }

    // A co-leader or the leader changes the mafia's description, icon and whether joining needs approval.
    DEObjectData GroupChangeInfo(DEObjectData request)
    {
        DEGameState town = RequesterTown(request);
        if (town == null)
            return null;
        DEGroupState group = FindMafia(town.groupId);
        if (group != null && town.groupStatus >= PlayerSummary.GroupStatus.CoLeader)
        {
            group.groupInfo = request.GetString("info");
            group.approvalNeeded = request.GetBool("approvalNeeded");
            DEIconDescriptor icon = DEIconDescriptor.FromData(request.GetData("iconDescriptor"));
            if (icon != null)
                group.iconDescriptor = icon;
            SaveMafia(group);
        }
        return new DEObjectData();
    }

    // A member acts on a lower-ranked member of the same mafia (kick, promote, demote).
    DEObjectData ActOnMember(DEObjectData request, Action<DEGameState, string, DEGameState, string, DEGroupState> act)
    {
        DEGameState actor = RequesterTown(request);
        if (actor == null)
            return null;
        string key;
        DEGameState member = OtherTown(request.GetInt("gameStateIdToActOn"), out key);
        DEGroupState group = FindMafia(actor.groupId);
        if (group != null && member != null && member.worldId != actor.worldId && member.groupId == actor.groupId && actor.groupStatus > member.groupStatus)
            act(actor, request.GetString("playerKey"), member, key, group);
        else
            Console.WriteLine(request.GetString("action") + " refused for world " + actor.worldId);
        return new DEObjectData();
    }

    void GroupKick(DEGameState actor, string actorKey, DEGameState member, string memberKey, DEGroupState group)
    {
        // The kicked player's client hears it from the pushed group_kick and from "kicked" in its next mafia chat.
        DEObjectData inbox = LoadKept(InboxName(member.worldId));
        int index = 0;
        while (inbox.ContainsKey(index.ToString()))
            index++;
        inbox.SetData(index.ToString(), GroupCommand("group_kick", actor.playerName));
        SaveKept(InboxName(member.worldId), inbox);
        RemoveFromMafia(member, memberKey, group);
    }

    // Promoting a co-leader makes them the leader, and the leader steps down to co-leader.
    void GroupPromote(DEGameState actor, string actorKey, DEGameState member, string memberKey, DEGroupState group)
    {
        if (!ApplyAndPush(member, memberKey, GroupCommand("group_promote", actor.playerName)))
            return;
        if (member.groupStatus == PlayerSummary.GroupStatus.Leader)
        {
            actor.groupStatus = PlayerSummary.GroupStatus.CoLeader;
            Save(actor, actorKey);
            group.leaderGameStateId = member.worldId;
            SaveMafia(group);
        }
    }

    void GroupDemote(DEGameState actor, string actorKey, DEGameState member, string memberKey, DEGroupState group)
    {
        ApplyAndPush(member, memberKey, GroupCommand("group_demote", actor.playerName));
    }

    // ---------------------------------------------------------------------------------------------------------
    // Watching a mafia mate's back

    void StopWatching(int protectedId, int protectorId)
    {
        string key = null;
        DEGameState protectedTown = protectedId >= 0 ? OtherTown(protectedId, out key) : null;
        if (protectedTown != null && protectedTown.protectorId == protectorId)
        {
            protectedTown.protectorId = -1;
            Save(protectedTown, key);
        }
    }

    void StopBeingWatched(int protectorId, int protectedId)
    {
        string key = null;
        DEGameState protector = protectorId >= 0 ? OtherTown(protectorId, out key) : null;
        if (protector != null && protector.protectedId == protectedId)
        {
            protector.protectedId = -1;
            Save(protector, key);
        }
    }

    // A member starts watching another member's back (one at a time; a member has one protector).
    DEObjectData GroupWatchPlayersBack(DEObjectData request)
    {
        DEGameState town = RequesterTown(request);
        if (town == null)
            return null;
        DEObjectData response = new DEObjectData();
        string key;
        DEGameState protectedTown = OtherTown(request.GetInt("protectedId"), out key);
        if (protectedTown == null || protectedTown.worldId == town.worldId || town.groupId < 0 || protectedTown.groupId != town.groupId)
        {
            response.SetString("error_message_id", "watch_back_error_not_in_your_mafia");
            return response;
        }
        if (protectedTown.protectorId >= 0 && protectedTown.protectorId != town.worldId)
        {
            response.SetString("error_message_id", "watch_back_error_already_protected");
            return response;
        }
        StopWatching(town.protectedId, town.worldId);
        protectedTown.protectorId = town.worldId;
        Save(protectedTown, key);
        town.protectedId = protectedTown.worldId;
        Save(town, request.GetString("playerKey"));
        response.SetBool("success", true);
        return response;
    }

    DEObjectData GroupStopWatchingBack(DEObjectData request)
    {
        DEGameState town = RequesterTown(request);
        if (town == null)
            return null;
        DEObjectData response = new DEObjectData();
        if (town.protectedId >= 0)
        {
            StopWatching(town.protectedId, town.worldId);
            town.protectedId = -1;
            Save(town, request.GetString("playerKey"));
            response.SetBool("success", true);
        }
        return response;
    }

    // The watched member sends their protector away.
    DEObjectData GroupUnprotect(DEObjectData request)
    {
        DEGameState town = RequesterTown(request);
        if (town == null)
            return null;
        DEObjectData response = new DEObjectData();
        if (town.protectorId >= 0)
        {
            StopBeingWatched(town.protectorId, town.worldId);
            town.protectorId = -1;
            Save(town, request.GetString("playerKey"));
            response.SetBool("success", true);
        }
        return response;
    }

    // ---------------------------------------------------------------------------------------------------------
    // Snitching

    // A member snitches on a mafia mate: the snitch may get caught (settings' probability). The target loses a share
    // of their cash and bad blue (got_snitched_on), the snitch gets the commission on it (did_snitch: the game's rule
    // also refuses a snitch too soon after the last or on the same player within a month). The mafia chat tells of it:
    // anonymously, or naming a caught snitch, whom the others may then teach a lesson.
    DEObjectData GroupSnitchOnPlayer(DEObjectData request)
    {
        DEGameState snitch = RequesterTown(request);
        if (snitch == null)
            return null;
        DEObjectData response = new DEObjectData();
        string targetKey;
        DEGameState target = OtherTown(request.GetInt("playerIdToSnitchOn"), out targetKey);
        if (target == null || target.worldId == snitch.worldId || snitch.groupId < 0 || target.groupId != snitch.groupId ||
            snitch.timeToAllowSnitching.TotalSeconds > 0)
            return response;

        bool caught = snitchDice.NextDouble() < DE.settings.snitchProbabilityOfBeingCaught;
        int cash, badBlue, storage;
        target.CalcTotalCurrency(DECurrencyType.Cash, out cash, out storage);
        target.CalcTotalCurrency(DECurrencyType.BadBlue, out badBlue, out storage);
        DEObjectData didSnitch = new DEObjectData();
        didSnitch.SetString("id", "did_snitch");
        didSnitch.SetInt("gameStateIdSnitchedOn", target.worldId);
        didSnitch.SetInt("totalCurrency0", cash);
        didSnitch.SetInt("totalCurrency1", badBlue);
        didSnitch.SetBool("gotAway", !caught);
        if (!ApplyAndPush(snitch, request.GetString("playerKey"), didSnitch))
            return response;

        DEObjectData gotSnitchedOn = new DEObjectData();
        gotSnitchedOn.SetString("id", "got_snitched_on");
        if (caught)
            gotSnitchedOn.SetString("whoSnitched", snitch.playerName);
        ApplyAndPush(target, targetKey, gotSnitchedOn);

        DEObjectData messageData = new DEObjectData();
        messageData.SetString("targetName", target.playerName);
        if (caught)
        {
            messageData.SetDate("whenSnitched", ServerTime.now);
            PostToRoom(GroupRoom(snitch.groupId), ServerMessage(snitch, DEChatMessage.ChatMessageType.DenouncedKnownWho, null, messageData));
            DEObjectData snitches = LoadKept("snitches");
            DEObjectData record = new DEObjectData();
            record.SetInt("groupId", snitch.groupId);
            record.SetDate("whenSnitched", ServerTime.now);
            snitches.SetData(snitch.worldId.ToString(), record);
            SaveKept("snitches", snitches);
        }
        else
        {
            PostToRoom(GroupRoom(snitch.groupId), ServerMessage(null, DEChatMessage.ChatMessageType.Denounced, null, messageData));
        }
        response.SetBool(caught ? "got_caught" : "got_away", true);
        return response;
    }

    DateTime LastCaughtSnitching(int worldId)
    {
        DEObjectData record = LoadKept("snitches").GetData(worldId.ToString());
        return record != null ? record.GetDate("whenSnitched") : DateTime.MinValue;
    }

    // A mafia mate of a caught snitch may teach them a lesson once, within the snitch interval, one at a time: the
    // answer's revenge_key starts that battle (battle_teachlesson), which takes the lesson.
    DEObjectData GroupSnitchRevenge(DEObjectData request)
    {
        DEGameState town = RequesterTown(request);
        if (town == null)
            return null;
        DEObjectData response = new DEObjectData();
        int snitchId = request.GetInt("gameStateIdToTakeRevengeOn");
        DEObjectData snitches = LoadKept("snitches");
        DEObjectData record = snitches.GetData(snitchId.ToString());
        if (record == null || snitchId == town.worldId || record.GetInt("groupId") != town.groupId ||
            record.GetDate("whenSnitched").Add(DE.snitchTimeInterval) < ServerTime.now)
        {
            response.SetBool("unavailable", true);
            return response;
        }
        if (record.GetBool("taken_" + town.worldId))
        {
            response.SetBool("revenge_already_taken", true);
            return response;
        }
        if (record.GetInt("inProgressBy", -1) != town.worldId && record.GetDate("inProgressSince").Add(revengeBattleTime) > ServerTime.now)
        {
            response.SetString("revenge_in_progress_player_name", record.GetString("inProgressName"));
            return response;
        }

        string revengeKey = RC4.CreateSecret(16);
        record.SetInt("inProgressBy", town.worldId);
        record.SetString("inProgressName", town.playerName);
        record.SetDate("inProgressSince", ServerTime.now);
        snitches.SetData(snitchId.ToString(), record);
        SaveKept("snitches", snitches);

        DEObjectData revenges = LoadKept("revenges");
        DEObjectData revenge = new DEObjectData();
        revenge.SetInt("attackerId", town.worldId);
        revenge.SetInt("targetId", snitchId);
        revenges.SetData(revengeKey, revenge);
        SaveKept("revenges", revenges);
        response.SetString("revenge_key", revengeKey);
        return response;
    }

    // ---------------------------------------------------------------------------------------------------------
    // Troop requests and donations

    // A batch of home-town commands with troop requests or donations: those are applied first, one by one, each as
    // the game's club rules it, and the mafia is told; the rest goes on as edit_action.
    DEObjectData EditActionWithTroops(DEObjectData request, Func<DEObjectData, DEObjectData> editAction)
    {
        DEObjectData commands = request.GetData("data");
        bool any = false;
        for (int i = 0; commands != null && commands.ContainsKey(i.ToString()); i++)
        {
            string id = commands.GetData(i.ToString()).GetString("id");
            any |= id == "request_troops" || id == "dispatch_units";
        }
        if (!any)
            return editAction(request);

        DEGameState town = RequesterTown(request);
        if (town == null)
            return null;
        string playerKey = request.GetString("playerKey");
        for (int i = 0; commands.ContainsKey(i.ToString()); )
        {
            DEObjectData command = commands.GetData(i.ToString());
            string id = command.GetString("id");
            if (id != "request_troops" && id != "dispatch_units")
            {
                i++;
                continue;
            }
            town.Update();
            if (!town.ProcessMessage(command))
                Console.WriteLine("edit_action: " + id + " refused for world " + town.worldId);
            else if (id == "request_troops")
                PostTroopRequest(town, command.GetString("requestText"));
            else
                DeliverDonation(town, command);
            commands.RemoveIndexedDataItem(i);
        }
        town.Update();
        Save(town, playerKey);
        request.SetData("data", commands);
        return editAction(request);
    }

    // The requester's club asks for as much as it has room for; the request is a message in the mafia chat.
    void PostTroopRequest(DEGameState town, string requestText)
    {
        DEObject_Club club = town.RetrieveFirst<DEObject_Club>();
        DEObjectData troopRequests = LoadKept("troop_requests");
        int troopRequestId = troopRequests.GetInt("lastId", 0) + 1;
        DETroopRequestData data = DETroopRequestData.Create(troopRequestId, club.GetHousingSpaceLeft(), 0);
        DEChatMessage posted = PostToRoom(GroupRoom(town.groupId), ServerMessage(town, DEChatMessage.ChatMessageType.TroopRequest, requestText, data.ToData()));

        DEObjectData kept = data.ToData();
        kept.SetInt("gameStateId", town.worldId);
        kept.SetInt("groupId", town.groupId);
        kept.SetLong("messageId", posted.id);
        troopRequests.SetInt("lastId", troopRequestId);
        troopRequests.SetData(troopRequestId.ToString(), kept);
        SaveKept("troop_requests", troopRequests);
    }

    // Units a mafia mate dispatched (already gone from the donor's town) reach the requester's club: the requester's
    // stored town houses them and its client is sent receive_troops; the request's progress goes to the mafia chat,
    // and once it is filled, a note that it is resolved.
    void DeliverDonation(DEGameState donor, DEObjectData dispatch)
    {
        DEObjectData troopRequests = LoadKept("troop_requests");
        string requestKey = dispatch.GetInt("troopRequestId").ToString();
        DEObjectData kept = troopRequests.GetData(requestKey);
        string key = null;
        DEGameState requester = kept != null ? OtherTown(kept.GetInt("gameStateId"), out key) : null;
        if (requester == null || kept.GetInt("groupId") != donor.groupId || requester.groupId != donor.groupId)
        {
            Console.WriteLine("Donation from world " + donor.worldId + " to no open troop request");
            return;
        }

        DEObjectData receive = new DEObjectData();
        receive.SetString("id", "receive_troops");
        receive.SetString("sender", donor.playerName);
        for (int i = 0; dispatch.ContainsKey(i.ToString()); i++)
            receive.SetData(i.ToString(), dispatch.GetData(i.ToString()));
        int receivedBefore = requester.gameStats.receivedTroops;
        if (!ApplyAndPush(requester, key, receive))
            return;

        DETroopRequestData data = DETroopRequestData.FromData(kept);
        data.totalTroopsDonated += requester.gameStats.receivedTroops - receivedBefore;
        kept.SetInt("totalTroopsDonated", data.totalTroopsDonated);
        troopRequests.SetData(requestKey, kept);
        SaveKept("troop_requests", troopRequests);

        string room = GroupRoom(requester.groupId);
        UpdateKeptMessage(room, kept.GetLong("messageId"), data.ToData());
        PostToRoom(room, ServerMessage(requester, DEChatMessage.ChatMessageType.TroopRequestUpdate, null, data.ToData()));
        if (data.housingSpaceLeft == 0)
            PostToRoom(room, ServerMessage(requester, DEChatMessage.ChatMessageType.SystemText, null,
                SystemText(DEChatMessage.SystemTextType.TroopRequestResolved, requester)));
    }

    // ---------------------------------------------------------------------------------------------------------
    // Direct battles (answered as a raid on the named player)

    // A challenge taken up from the mafia chat (the challenger's town is attacked; the challenge shows it is taken),
    // or a bully card (used up): one for one player on that player whatever their shield, a plain one on the named
    // player unless shielded. Anything else finds no target.
    DEObjectData BattleDirect(DEObjectData request)
    {
        DEGameState attacker = RequesterTown(request);
        if (attacker == null)
            return null;
        int targetId = request.GetInt("targetId");
        DEObjectData refused = new DEObjectData();
        refused.SetBool("noValidTarget", true);

        bool specific = request.GetBool("isBullySpecific");
        if (specific || request.GetBool("useBullyCard"))
        {
            DEItem_Bully card = null;
            foreach (DEItem item in attacker.inventory != null ? attacker.inventory.GetItemList() : new List<DEItem>())
            {
                DEItem_Bully bully = item as DEItem_Bully;
                if (bully != null && bully is DEItem_Bully_Specific == specific && (!specific || bully.targetId == targetId && ServerTime.now < bully.expiryDate))
                    card = bully;
            }
            if (card == null)
                return refused;
            DEObjectData battle = StartBattle(request, targetId, specific);
            if (battle.ContainsKey("battleId"))
            {
                attacker = RequesterTown(request);
                attacker.inventory.RemoveItem(attacker.inventory.GetByInventoryId(card.inventoryId));
                Save(attacker, request.GetString("playerKey"));
            }
            return battle;
        }

        int challengeId = request.GetInt("challengeId", -1);
        string room = GroupRoom(attacker.groupId);
        DEObjectData kept = LoadKept(room);
        for (long id = kept.GetLong("lastId", 0); challengeId >= 0 && attacker.groupId > 0 && id > 0; id--)
        {
            DEChatMessage message = DEChatMessage.FromData(kept.GetData(id.ToString()));
            DEChallengeInfo challenge = message != null && message.chatMessageType == DEChatMessage.ChatMessageType.Challenge
                ? DEObjectDataSerializable<DEChallengeInfo>.FromData(message.messageData) : null;
            if (challenge == null || challenge.challengeId != challengeId)
                continue;
            if (challenge.battleId >= 0 || message.gameStateId != targetId || targetId == attacker.worldId)
                break;

            DEObjectData battle = StartBattle(request, targetId, true);
            if (battle.ContainsKey("battleId"))
            {
                challenge.battleId = battle.GetInt("battleId");
                challenge.challengedId = attacker.worldId;
                challenge.challengedName = attacker.playerName;
                UpdateKeptMessage(room, id, challenge.ToData());
                PostToRoom(room, ServerMessage(attacker, DEChatMessage.ChatMessageType.ChallengeUpdate, null, challenge.ToData()));
            }
            return battle;
        }
        return refused;
    }

    // A challenge's battle has ended: its message in the attacker's mafia chat shows the destruction (kept for later
    // readers, and a ChallengeUpdate for those whose chat already holds the challenge).
    partial void ChallengeBattleEnded(DEObjectData battle)
    {
        string key;
        DEGameState attacker = OtherTown(battle.GetInt("attackerId"), out key);
        if (attacker == null || attacker.groupId <= 0)
            return;
        string room = GroupRoom(attacker.groupId);
        DEObjectData kept = LoadKept(room);
        for (long id = kept.GetLong("lastId", 0); id > 0; id--)
        {
            DEChatMessage message = DEChatMessage.FromData(kept.GetData(id.ToString()));
            DEChallengeInfo challenge = message != null && message.chatMessageType == DEChatMessage.ChatMessageType.Challenge
                ? DEObjectDataSerializable<DEChallengeInfo>.FromData(message.messageData) : null;
            if (challenge == null || challenge.battleId != battle.GetInt("battleId"))
                continue;
            challenge.totalDestruction = DEBattleSummary.FromData(battle.GetData("summary")).percentageDestroyed;
            UpdateKeptMessage(room, id, challenge.ToData());
            PostToRoom(room, ServerMessage(attacker, DEChatMessage.ChatMessageType.ChallengeUpdate, null, challenge.ToData()));
            return;
        }
    }

    // The battle a revenge_key from group_snitch_revenge was given for, once: the key and the lesson are used when the
    // battle starts.
    DEObjectData BattleTeachLesson(DEObjectData request)
    {
        DEGameState attacker = RequesterTown(request);
        if (attacker == null)
            return null;
        DEObjectData revenges = LoadKept("revenges");
        string revengeKey = request.GetString("revenge_key");
        DEObjectData revenge = revengeKey.Length > 0 ? revenges.GetData(revengeKey) : null;
        if (revenge == null || revenge.GetInt("attackerId") != attacker.worldId)
        {
            DEObjectData refused = new DEObjectData();
            refused.SetBool("noValidTarget", true);
            return refused;
        }
        DEObjectData battle = StartBattle(request, revenge.GetInt("targetId"), true);
        if (battle.ContainsKey("battleId"))
        {
            revenges.RemoveKey(revengeKey);
            SaveKept("revenges", revenges);
            DEObjectData snitches = LoadKept("snitches");
            DEObjectData record = snitches.GetData(revenge.GetInt("targetId").ToString());
            record.SetBool("taken_" + attacker.worldId, true);
            snitches.SetData(revenge.GetInt("targetId").ToString(), record);
            SaveKept("snitches", snitches);
        }
        return battle;
    }
}
