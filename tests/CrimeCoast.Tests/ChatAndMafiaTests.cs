/*
 * Runs chat, mafia membership, troop donation, challenge, bully-card, revenge and raid flows end
 * to end against the shared server fixture, with several players in one connection. Each test
 * calls Connect first. It then creates players through new_game, edits their stored towns directly
 * on disk, and sends actions as each player in turn. Send picks the acting player by writing
 * worldId and playerKey into PlayerPrefs before every request, so requests for different players
 * run strictly one after another. The checks read the responses and also the towns the server
 * stores, and Messages and Pushed unpack the numbered items those responses carry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Priralin;
using UnityEngine;
using Xunit;

// Chat, mafias and troop donations through the client's connection and the server stand-in, several players at once.
[Collection("GameServer")]
public class ChatAndMafiaTests
{
    /// <summary>
    /// Shared by the session's error callback and by every ServerRequest.Send of this instance, so
    /// errors from any request of a test land in one list.
    /// </summary>
    readonly List<string> errors = new List<string>();
    /// <summary>
    /// Gives the data folder, town file paths and stored-town reads; the GameServer collection
    /// keeps xUnit from running these tests in parallel with others in that collection.
    /// </summary>
    readonly GameServerFixture server;

    public ChatAndMafiaTests(GameServerFixture server)
    {
        this.server = server;
    }

    // A player as the client plays them: the connection stamps worldId and playerKey from PlayerPrefs at send time.
    class Player
    {
        public int worldId;
        public string playerKey;
    }

    /// <summary>
    /// Switches identity by rewriting the global PlayerPrefs before each call. A player still at
    /// worldId -1 leaves them untouched, which is how NewPlayer sends new_game before any id
    /// exists.
    /// </summary>
    DEObjectData Send(Player player, string action, Action<DEServerRequest> fill = null)
    {
        if (player.worldId >= 0)
        {
            PlayerPrefs.SetInt("HomeTownID", player.worldId);
            PlayerPrefs.SetString("playerKey", player.playerKey);
        }
        return ServerRequest.Send(connection, errors, action, fill);
    }

    /// <summary>
    /// Set by Connect, which every test calls before anything else; Send and the chat UI test both
    /// use it.
    /// </summary>
    DEServerConnection connection;

    void Connect()
    {
        // Session errors go to the same errors list as request errors; Reset runs before Start on
        // each new connection.
        connection = new DEServerConnection(new ClientSession((title, message) => errors.Add(message)));
        connection.Reset();
        connection.Start();
    }

    /// <summary>
    /// Reads the town as the server stored it, so assertions see what server-side actions wrote
    /// rather than a client copy.
    /// </summary>
    DEGameState StoredTown(Player player)
    {
        return server.StoredTown(player.worldId);
    }

    // A new player with a name and a night club, whose stored town gets the other changes asked for.
    Player NewPlayer(string name, Action<DEGameState> change = null)
    {
        // Starting at -1 keeps Send from stamping PlayerPrefs for new_game; the response supplies
        // the id and key used for every later request.
        Player player = new Player { worldId = -1 };
        DEObjectData newGame = Send(player, "new_game");
        player.worldId = newGame.GetInt("worldId");
        player.playerKey = newGame.GetString("playerKey");
        Send(player, "retrieve_for_editing");
        DEGameState town = StoredTown(player);
        town.ProcessAddAndRemoveLists();
        town.playerName = name;
        TestTown.AddStructure(town, "embassy", 1, new Vector2(16.5f, 19.5f));
        // Five connection pieces centred at x = 14.5, 15.5, 16.5, 17.5 and 18.5, all on row y =
        // 21.5.
        for (int x = 14; x <= 18; x++)
            TestTown.AddStructure(town, "connection", 1, new Vector2(x + 0.5f, 21.5f)); // joined to the mansion's road, so it houses troops
        // The caller's change runs after the embassy and connections are placed, so it can rely on
        // them, and before Update and the save.
        if (change != null)
            change(town);
        town.Update();
        // Overwrites the town file in two lines, the player key first and the town data second, so
        // the next server request works on these edits.
        File.WriteAllLines(server.TownPath(player.worldId), new[] { player.playerKey, town.ToData().ToString() });
        return player;
    }

    // Room for the mafia creation cost (the mansion and three banks at their top level), all of it in cash.
    static void Rich(DEGameState town)
    {
        // Creation cost follows the mansion and three banks at level 3; the mafia creation test
        // expects cash to reach 0 after group_create.
        town.RetrieveFirst<DEObject_Mansion>().level = 3;
        for (int i = 0; i < 3; i++)
            TestTown.AddStructure(town, "storageSilver", 3, new Vector2(12, 30 + 4 * i));
        town.Update();
        town.DepositCurrency(DECurrencyAmount.Create(DECurrencyType.Cash, 40000, false), "test", "test");
    }

    /// <summary>
    /// Returns stored cash only; the storage capacity out value is ignored.
    /// </summary>
    static int Cash(DEGameState town)
    {
        int stored, storage;
        town.CalcTotalCurrency(DECurrencyType.Cash, out stored, out storage);
        return stored;
    }

    static void HouseThieves(DEGameState town, int count)
    {
        // All thieves go into the first house found, and they become the donating or attacking
        // crew in the tests.
        DEObject_UnitStorage house = town.RetrieveFirst<DEObject_House>();
        for (int i = 0; i < count; i++)
        {
            DEObject_Unit thief = DEObjectFactory.Create<DEObject_Unit>("thief");
            thief.level = 1;
            house.HouseUnit(thief, true);
        }
    }

    /// <summary>
    /// Builds a message as the client posts it. The first test checks that readers get the poster's
    /// stored town name rather than the sender name written here.
    /// </summary>
    static DEObjectData Message(string text, DEChatMessage.ChatMessageType type = DEChatMessage.ChatMessageType.Text, DEObjectData messageData = null)
    {
        return DEChatMessage.Create("someone else", text, messageData, -1, -1, null, DateTime.UtcNow, type, PlayerSummary.GroupStatus.Member, DateTime.MinValue, 0).ToData();
    }

    static List<DEChatMessage> Messages(DEObjectData response)
    {
        List<DEChatMessage> messages = new List<DEChatMessage>();
        // Messages sit under keys "0", "1", … and reading stops at the first missing key, so a
        // response without messages gives an empty list.
        for (int i = 0; response.ContainsKey(i.ToString()); i++)
            messages.Add(DEChatMessage.FromData(response.GetData(i.ToString())));
        return messages;
    }

    // The game-state messages pushed to a player in request_messages' "ogsm" items.
    List<DEObjectData> Pushed(Player player)
    {
        // The test sends lastSentId 7 and expects the same value back.
        DEObjectData response = Send(player, "request_messages", r => r.SetInt("lastSentId", 7));
        Assert.Equal(7, response.GetInt("lastSentId"));
        List<DEObjectData> pushed = new List<DEObjectData>();
        for (int i = 0; response.ContainsKey(i.ToString()); i++)
        {
            DEObjectData item = response.GetData(i.ToString());
            // Only items whose messageType is "ogsm" contribute, and each item's own numbered
            // sub-items are flattened into one list. The donation test shows a second call
            // returning nothing, so reading the pushes uses them up.
            for (int j = 0; item.GetString("messageType") == "ogsm" && item.ContainsKey(j.ToString()); j++)
                pushed.Add(item.GetData(j.ToString()));
        }
        return pushed;
    }

    [Fact]
    public void A_public_message_is_seen_by_another_player_under_its_senders_stored_name()
    {
        Connect();
        Player alice = NewPlayer("Alice");
        Player bob = NewPlayer("Bob");
        // Public chat persists across tests on the shared server, so the newest id already kept
        // (or -1 when none) becomes the starting point and later reads see only this test's posts.
        List<DEChatMessage> earlier = Messages(Send(bob, "get_public_messages", r => r.SetLong("lastId", -1)));
        long before = earlier.Count > 0 ? earlier[earlier.Count - 1].id : -1;

        Send(alice, "post_public_message", r => r.SetData("message", Message("Hello from Alice")));
        Send(alice, "post_public_message", r => r.SetData("message", Message(""))); // an empty text is not kept
        Send(alice, "post_public_message", r => r.SetData("message", Message("a system text", DEChatMessage.ChatMessageType.SystemText)));

        // Of the three posts only the plain text comes back: the empty text and the SystemText one
        // are dropped, which is why Assert.Single holds.
        List<DEChatMessage> seen = Messages(Send(bob, "get_public_messages", r => r.SetLong("lastId", before)));
        Assert.Single(seen);
        Assert.Equal("Hello from Alice", seen[0].messageText);
        Assert.Equal("Alice", seen[0].playerName);
        Assert.Equal(alice.worldId, seen[0].gameStateId);
        Assert.True(seen[0].id > before);
        // Reading from the newest seen id returns nothing, so lastId is exclusive.
        Assert.Empty(Messages(Send(bob, "get_public_messages", r => r.SetLong("lastId", seen[0].id))));

        // A private message opens a tab for its reader, once.
        Send(alice, "post_p2p_message", r => { r.SetInt("otherGameStateId", bob.worldId); r.SetData("message", Message("psst")); });
        // p2pTabsToOpen appears on the first read after a private message and is absent on the
        // next, so each tab request is delivered once.
        DEChatPlayerList tabs = DEChatPlayerList.FromData(Send(bob, "get_public_messages", r => r.SetLong("lastId", seen[0].id)).GetData("p2pTabsToOpen"));
        Assert.True(tabs.Contains(alice.worldId));
        Assert.False(Send(bob, "get_public_messages", r => r.SetLong("lastId", seen[0].id)).ContainsKey("p2pTabsToOpen"));
        Assert.Equal("psst", Messages(Send(bob, "get_p2p_messages", r => { r.SetInt("otherGameStateId", alice.worldId); r.SetLong("lastId", -1); }))[0].messageText);

        // Muting goes into the stored town, as the client applied it.
        Send(bob, "edit_action_single", r => { r.SetString("id", "chat_add_to_muted"); r.SetInt("gameStateId", alice.worldId); r.SetString("playerName", "Alice"); });
        Assert.True(StoredTown(bob).chatMutedList.Contains(alice.worldId));
    }

    [Fact]
    public void A_mafia_is_created_at_the_clubs_cost_and_a_player_joins_it_once_a_leader_accepts()
    {
        Connect();
        // A six-character random hex suffix keeps group names unique across runs that share the
        // data folder.
        string name = "Alpha" + Guid.NewGuid().ToString("N").Substring(0, 6);
        Player alice = NewPlayer("Alice", Rich);
        Player bob = NewPlayer("Bob");

        Assert.True(Send(alice, "group_name_available", r => r.SetString("groupName", name)).GetBool("available"));
        DEObjectData created = Send(alice, "group_create", r => r.SetString("groupName", name));
        // The default of -1 separates a missing groupId from a real one, which must be positive.
        int groupId = created.GetInt("groupId", -1);
        Assert.True(groupId > 0);
        DEGameState leader = StoredTown(alice);
        Assert.Equal(groupId, leader.groupId);
        Assert.Equal(PlayerSummary.GroupStatus.Leader, leader.groupStatus);
        Assert.Equal(0, Cash(leader));
        // The lowercased name still counts as taken, so the availability check ignores case.
        Assert.False(Send(bob, "group_name_available", r => r.SetString("groupName", name.ToLowerInvariant())).GetBool("available", true));

        // With approvalNeeded set, a join becomes a request. The first join posts it, the second
        // reports it already posted, and the joiner's town keeps groupId -1 until someone accepts.
        Send(alice, "group_change_info", r => { r.SetBool("approvalNeeded", true); r.SetString("info", "ask first"); });
        Assert.True(Send(bob, "group_join", r => r.SetInt("groupId", groupId)).GetBool("requestPosted"));
        Assert.True(Send(bob, "group_join", r => r.SetInt("groupId", groupId)).GetBool("requestAlreadyPosted"));
        Assert.Equal(-1, StoredTown(bob).groupId);

        // The leader receives the request as a RequestToJoin message whose messageData holds the
        // joinRequestId that acceptance needs.
        DEChatMessage joinRequest = Messages(Send(alice, "get_group_messages", r => r.SetLong("lastId", -1)))
            .Find(m => m.chatMessageType == DEChatMessage.ChatMessageType.RequestToJoin);
        Assert.Equal(bob.worldId, joinRequest.gameStateId);
        DEObjectData accepted = Send(alice, "group_accept_join_request", r =>
        {
            r.SetInt("gameStateIdToActOn", bob.worldId);
            r.SetInt("joinRequestId", joinRequest.messageData.GetInt("joinRequestId"));
        });
        // An empty errorMessage means the accept went through. The repeat at the end of the test
        // expects a non-empty one, because a request can be answered only once.
        Assert.Equal("", accepted.GetString("errorMessage"));
        Assert.Equal(groupId, StoredTown(bob).groupId);
        // The joiner learns of it through a pushed join_group message carrying the group id.
        Assert.Contains(Pushed(bob), m => m.GetString("id") == "join_group" && m.GetInt("groupId") == groupId);

        DEGroupState group = DEGroupState.FromData(Send(bob, "group_getdata", r => { r.SetInt("groupId", groupId); r.SetBool("includeOnlineStatus", true); }));
        Assert.Equal(name, group.name);
        Assert.True(group.approvalNeeded);
        Assert.Equal(alice.worldId, group.leaderGameStateId);
        Assert.True(group.HasMember(alice.worldId) && group.HasMember(bob.worldId));

        // The request is answered: a second answer is refused.
        Assert.NotEqual("", Send(alice, "group_accept_join_request", r =>
        {
            r.SetInt("gameStateIdToActOn", bob.worldId);
            r.SetInt("joinRequestId", joinRequest.messageData.GetInt("joinRequestId"));
        }).GetString("errorMessage"));
    }

    [Fact]
    public void Members_act_only_on_lower_ranks_and_a_promoted_coleader_takes_over_from_the_leader()
    {
        Connect();
        Player alice = NewPlayer("Alice", Rich);
        Player bob = NewPlayer("Bob");
        Player carl = NewPlayer("Carl");
        // No approval is set on this group, so both joins succeed directly.
        int groupId = Send(alice, "group_create", r => r.SetString("groupName", "Beta" + Guid.NewGuid().ToString("N").Substring(0, 6))).GetInt("groupId");
        Assert.True(Send(bob, "group_join", r => r.SetInt("groupId", groupId)).GetBool("success"));
        Assert.True(Send(carl, "group_join", r => r.SetInt("groupId", groupId)).GetBool("success"));

        Send(bob, "group_kick", r => r.SetInt("gameStateIdToActOn", carl.worldId)); // same rank: refused
        Assert.Equal(groupId, StoredTown(carl).groupId);

        // A member needs two promotions to become CoLeader. The third promotion, further down,
        // makes him Leader and drops the old leader to CoLeader.
        Send(alice, "group_promote", r => r.SetInt("gameStateIdToActOn", bob.worldId));
        Send(alice, "group_promote", r => r.SetInt("gameStateIdToActOn", bob.worldId));
        Assert.Equal(PlayerSummary.GroupStatus.CoLeader, StoredTown(bob).groupStatus);
        Send(bob, "group_kick", r => r.SetInt("gameStateIdToActOn", carl.worldId));
        Assert.Equal(-1, StoredTown(carl).groupId);
        // Once kicked, the player's next group messages read carries kicked = true.
        Assert.True(Send(carl, "get_group_messages", r => r.SetLong("lastId", -1)).GetBool("kicked"));

        Send(alice, "group_promote", r => r.SetInt("gameStateIdToActOn", bob.worldId));
        Assert.Equal(PlayerSummary.GroupStatus.Leader, StoredTown(bob).groupStatus);
        Assert.Equal(PlayerSummary.GroupStatus.CoLeader, StoredTown(alice).groupStatus);
        Assert.Equal(bob.worldId, DEGroupState.FromData(Send(alice, "group_getdata", r => r.SetInt("groupId", groupId))).leaderGameStateId);
    }

    [Fact]
    public void Donated_troops_leave_the_donor_and_reach_the_requesters_club()
    {
        Connect();
        // Five thieves are housed for the donor; two are donated later, which is where the count
        // of three left comes from.
        Player alice = NewPlayer("Alice", town => { Rich(town); HouseThieves(town, 5); });
        Player bob = NewPlayer("Bob");
        int groupId = Send(alice, "group_create", r => r.SetString("groupName", "Gamma" + Guid.NewGuid().ToString("N").Substring(0, 6))).GetInt("groupId");
        Send(bob, "group_join", r => r.SetInt("groupId", groupId));

        DEObjectData request = new DEObjectData();
        request.SetString("id", "request_troops");
        // The request names the requester's club by its object id; no troop count is sent.
        request.SetInt("objectId", StoredTown(bob).RetrieveFirst<DEObject_Club>().id);
        request.SetString("requestText", "send crew");
        DEObjectData requests = new DEObjectData();
        requests.SetData("0", request);
        // edit_action takes the numbered action entries under data, with worldId given as a
        // string.
        Send(bob, "edit_action", r => { r.SetString("worldId", bob.worldId.ToString()); r.SetData("data", requests); });

        DEChatMessage troopRequest = Messages(Send(alice, "get_group_messages", r => r.SetLong("lastId", -1)))
            .Find(m => m.chatMessageType == DEChatMessage.ChatMessageType.TroopRequest);
        Assert.Equal(bob.worldId, troopRequest.gameStateId);
        // The server reports 10 troops requested even though the request carried no count.
        Assert.Equal(10, troopRequest.troopRequestData.totalTroopsRequested);

        // Two dispatch_units of one request, merged as the client's queue merges them.
        DEObjectData dispatches = new DEObjectData();
        // Two entries, each with one level-1 thief, both tied to the same troop request and the
        // donor's club.
        for (int i = 0; i < 2; i++)
        {
            DEObjectDescriptor thief = new DEObjectDescriptor { objectTypeId = "thief", level = 1 };
            DEObjectData dispatch = new DEObjectData();
            dispatch.SetString("id", "dispatch_units");
            dispatch.SetInt("objectId", StoredTown(alice).RetrieveFirst<DEObject_Club>().id);
            dispatch.SetInt("troopRequestId", troopRequest.troopRequestData.troopRequestId);
            dispatch.SetData("0", thief.ToData());
            dispatches.SetData(i.ToString(), dispatch);
        }
        // Applied to the entries before sending, as the client's queue does; the server then
        // receives them in this form.
        DEObject_Club.GroupDispatchUnitsMessages(dispatches, 0);
        Send(alice, "edit_action", r => { r.SetString("worldId", alice.worldId.ToString()); r.SetData("data", dispatches); });

        // 5 housed minus 2 donated leaves 3 available.
        Assert.Equal(3, StoredTown(alice).ListAvailableUnits(false).Count);
        DEGameState requester = StoredTown(bob);
        // Both thieves arrive in the requester's club and both are counted in receivedTroops.
        Assert.Equal(2, requester.RetrieveFirst<DEObject_Club>().housedUnits.Size());
        Assert.Equal(2, requester.gameStats.receivedTroops);
        DEObjectData received = Pushed(bob).Find(m => m.GetString("id") == "receive_troops");
        Assert.Equal("Alice", received.GetString("sender"));
        // Item "1" of the receive_troops push holds a unit descriptor.
        Assert.Equal("thief", DEObjectDescriptor.FromData(received.GetData("1")).objectTypeId);
        Assert.Empty(Pushed(bob));

        // Reading only past the request's id finds the TroopRequestUpdate, which records the 2
        // donated.
        DEChatMessage update = Messages(Send(bob, "get_group_messages", r => r.SetLong("lastId", troopRequest.id)))
            .Find(m => m.chatMessageType == DEChatMessage.ChatMessageType.TroopRequestUpdate);
        Assert.Equal(2, update.troopRequestData.totalTroopsDonated);
    }

    [Fact]
    public void A_challenge_from_the_mafia_chat_is_taken_once_as_a_raid_on_the_challenger_and_shows_its_destruction()
    {
        Connect();
        Player alice = NewPlayer("Alice", Rich);
        Player bob = NewPlayer("Bob", town => HouseThieves(town, 5));
        int groupId = Send(alice, "group_create", r => r.SetString("groupName", "Delta" + Guid.NewGuid().ToString("N").Substring(0, 6))).GetInt("groupId");
        Send(bob, "group_join", r => r.SetInt("groupId", groupId));
        // The test picks challenge id 4242, and battle_direct refers back to it through
        // challengeId.
        DEChallengeInfo challenge = new DEChallengeInfo(4242, "Alice", alice.worldId, "Bob", bob.worldId);
        Send(alice, "post_group_message", r => r.SetData("message", Message("Alice challenges Bob", DEChatMessage.ChatMessageType.Challenge, challenge.ToData())));

        Action<DEServerRequest> takeChallenge = r =>
        {
            r.SetInt("attackerId", bob.worldId);
            r.SetInt("targetId", alice.worldId);
            r.SetBool("useBullyCard", false);
            r.SetInt("challengeId", 4242);
            r.SetBool("isBullySpecific", false);
        };
        // The challenged player attacks the issuer, so the issuer's world is the target and the
        // challenged player's world is the attacker.
        DEObjectData battle = Send(bob, "battle_direct", takeChallenge);
        Assert.True(battle.GetInt("battleId") > 0);
        Assert.Equal(alice.worldId, battle.GetData("targetWorld").GetInt("worldId"));
        Assert.Equal(bob.worldId, battle.GetData("attackerWorld").GetInt("worldId"));

        DEChatMessage taken = Messages(Send(alice, "get_group_messages", r => r.SetLong("lastId", -1)))
            .Find(m => m.chatMessageType == DEChatMessage.ChatMessageType.Challenge);
        // Taking the challenge writes the new battle id into the Challenge message's data.
        Assert.Equal(battle.GetInt("battleId"), DEObjectDataSerializable<DEChallengeInfo>.FromData(taken.messageData).battleId);
        // A second take returns noValidTarget, so each challenge is fought only once.
        Assert.True(Send(bob, "battle_direct", takeChallenge).GetBool("noValidTarget"));

        // Bob's raid as the battle screen plays it (his crew deployed at the edge, its commands and summary sent):
        // its end writes the destruction to the challenge, from which the chat tells who beat whom.
        DEObjectData sent;
        // RaidPlay deploys the crew at (10.5, 25.5), plays the raid, and returns its summary along
        // with the commands to send through sent.
        DEBattleSummary summary = RaidPlay.Play(battle, new Vector2(10.5f, 25.5f), out sent);
        Send(bob, "battle_commands", r => { r.SetString("battleId", battle.GetInt("battleId").ToString()); r.SetData("data", sent); });

        DEChatMessage ended = Messages(Send(alice, "get_group_messages", r => r.SetLong("lastId", -1)))
            .Find(m => m.chatMessageType == DEChatMessage.ChatMessageType.Challenge);
        Assert.True(summary.percentageDestroyed > 0);
        // After battle_commands, the challenge's totalDestruction equals the percentage the play
        // destroyed.
        Assert.Equal(summary.percentageDestroyed, DEObjectDataSerializable<DEChallengeInfo>.FromData(ended.messageData).totalDestruction);
    }

    // Alice is shielded (a raid she lost): her challenge is fought all the same, as the client takes it without a shield check.
    [Fact]
    public void A_challenge_from_a_shielded_player_is_taken_as_a_raid_on_her()
    {
        Connect();
        // The shield runs one day past now.
        Player alice = NewPlayer("Alice", town => { Rich(town); town.shieldExpiresOn = DateTime.UtcNow.AddDays(1); });
        Player bob = NewPlayer("Bob", town => HouseThieves(town, 5));
        int groupId = Send(alice, "group_create", r => r.SetString("groupName", "Echo" + Guid.NewGuid().ToString("N").Substring(0, 6))).GetInt("groupId");
        Send(bob, "group_join", r => r.SetInt("groupId", groupId));
        DEChallengeInfo challenge = new DEChallengeInfo(4343, "Alice", alice.worldId, "Bob", bob.worldId);
        Send(alice, "post_group_message", r => r.SetData("message", Message("Alice challenges Bob", DEChatMessage.ChatMessageType.Challenge, challenge.ToData())));

        // Only targetId and challengeId are given, fewer fields than the earlier challenge test
        // sends, and a battle is still made.
        DEObjectData battle = Send(bob, "battle_direct", r => { r.SetInt("targetId", alice.worldId); r.SetInt("challengeId", 4343); });
        Assert.True(battle.GetInt("battleId") > 0);
        Assert.Equal(alice.worldId, battle.GetData("targetWorld").GetInt("worldId"));
    }

    // A bully card from the inventory, used from the player menu (GoTo_BullyAttack): a battle on the named player, and the card is gone.
    [Fact]
    public void A_bully_card_attacks_the_named_player_and_is_used_up()
    {
        Connect();
        Player alice = NewPlayer("Alice");
        // One bully card is placed in the attacker's inventory before the town is saved.
        Player bob = NewPlayer("Bob", town => { HouseThieves(town, 5); town.inventory.AddItem(new DEItem_Bully()); });

        DEObjectData battle = Send(bob, "battle_direct", r => { r.SetInt("targetId", alice.worldId); r.SetBool("useBullyCard", true); r.SetInt("challengeId", -1); });
        Assert.True(battle.GetInt("battleId") > 0);
        Assert.Equal(alice.worldId, battle.GetData("targetWorld").GetInt("worldId"));
        // A new DEItem_Bully is made only to read its type id; a count of 0 shows the card was
        // used up.
        Assert.Equal(0, StoredTown(bob).inventory.CountItemsOfTypeId(new DEItem_Bully().itemTypeId));
    }

    // Alice teaches Bob, a caught snitch (kept as group_snitch_on_player keeps him), a lesson: no skulls at stake or
    // moved (the client hides them), and her shield stays (the client asks nothing about it).
    [Fact]
    public void A_teach_a_lesson_moves_no_skulls_and_keeps_the_attackers_shield()
    {
        Connect();
        Player alice = NewPlayer("Alice", town => { Rich(town); HouseThieves(town, 5); town.shieldExpiresOn = DateTime.UtcNow.AddDays(1); });
        Player bob = NewPlayer("Bob");
        int groupId = Send(alice, "group_create", r => r.SetString("groupName", "Fox" + Guid.NewGuid().ToString("N").Substring(0, 6))).GetInt("groupId");
        Send(bob, "group_join", r => r.SetInt("groupId", groupId));
        // Any existing snitches.txt in the server data folder is read and extended with an entry
        // keyed by the snitch's worldId, rather than replaced.
        string snitchesPath = Path.Combine(server.dataFolder, "snitches.txt");
        DEObjectData snitches = File.Exists(snitchesPath) ? DEObjectData.FromString(File.ReadAllText(snitchesPath)) : new DEObjectData();
        DEObjectData caught = new DEObjectData();
        caught.SetInt("groupId", groupId);
        caught.SetDate("whenSnitched", DateTime.UtcNow);
        snitches.SetData(bob.worldId.ToString(), caught);
        File.WriteAllText(snitchesPath, snitches.ToString());
        // group_snitch_revenge returns the revenge_key, and battle_teachlesson needs that key.
        string revengeKey = Send(alice, "group_snitch_revenge", r => r.SetInt("gameStateIdToTakeRevengeOn", bob.worldId)).GetString("revenge_key");
        // Skull totals are taken before the battle so they can be compared afterwards.
        int aliceSkulls = StoredTown(alice).totalPoints, bobSkulls = StoredTown(bob).totalPoints;

        DEObjectData battle = Send(alice, "battle_teachlesson", r => r.SetString("revenge_key", revengeKey));
        Assert.Equal(0, battle.GetInt("minSkulls"));
        Assert.Equal(0, battle.GetInt("maxSkulls"));
        DEObjectData sent;
        RaidPlay.Play(battle, new Vector2(10.5f, 25.5f), out sent);
        Send(alice, "battle_commands", r => { r.SetString("battleId", battle.GetInt("battleId").ToString()); r.SetData("data", sent); });
        Assert.Equal(aliceSkulls, StoredTown(alice).totalPoints);
        Assert.Equal(bobSkulls, StoredTown(bob).totalPoints);
        // The attacker's shield still ends after now once the lesson is played.
        Assert.True(StoredTown(alice).shieldExpiresOn > DateTime.UtcNow);
    }

    // Bob's chat window as his game joins it: his public chat client fetches what the server keeps, UI_ChatPanel lists
    // it in the chat's message area (newest first) under the sender's name, and a tap on Alice's message where the list shows it opens the
    // player menu on her in the game's UI.
    [Fact]
    public void A_tap_on_a_message_shown_in_the_chat_list_opens_the_player_menu()
    {
        Connect();
        Player alice = NewPlayer("Alice");
        Player bob = NewPlayer("Bob");
        // Eight posts are made, and the wait below stops only when the eighth has arrived.
        for (int i = 1; i <= 8; i++)
        {
            string text = "Alice says " + i;
            Send(alice, "post_public_message", r => r.SetData("message", Message(text)));
        }
        // The chat viewer's town is fetched and set as the game's home town before any UI is
        // built; the finally block clears it again.
        Send(bob, "retrieve_for_editing");
        Game.SetLastKnownHomeTown(StoredTown(bob));
        foreach (string config in new[] { "UI/UIDefs", "UI/MainUI", "UI/HUDUI" }) // as Game.Start registers them
            UISystem.RegisterConfig(config);
        UI root = new UI();
        // GameBoot gets the connection and a draw call under the new UI root. The finally block
        // resets both, so later tests start without a session.
        GameBoot.SetSession(connection, root.Add(UISystem.CreateControl<UIControl_DrawCall>("ui0DrawCall")));
        try
        {
            DEChatClient client = new DEChatClient(DEChatClient.DEChatClientType.Public);
            UI_ChatPanel chat = new UI_ChatPanel(client);
            Game.uiSafeArea.Add(UISystem.CreateControl<UIControl_Container>("chat_window")).FindControl<UIControl_Container>("active_chat_pane", true).Add(chat.panel);
            // Polls the chat client and the connection every 5 ms for up to 60 seconds until the
            // last message received is the eighth post. If time runs out, the assertions below
            // fail.
            DateTime giveUp = DateTime.Now.AddSeconds(60);
            while ((client.lastMessage == null || client.lastMessage.messageText != "Alice says 8") && DateTime.Now < giveUp)
            {
                client.Update();
                connection.Update();
                Thread.Sleep(5);
            }
            // The chat panel update and two UI frames give a laid-out list before screen positions
            // are read.
            chat.Update();
            ScrollPaneTests.Frames(root, 2);

            UIControl_ScrollPane list = chat.panel.FindControl<UIControl_ScrollPane>("chat_messages", true);
            // Child 0 of the grid is the newest message, since the list shows newest first.
            UIControl_Container newest = (UIControl_Container)chat.panel.FindControl<UIControl_Grid>(true).GetChildByIndex(0);
            Assert.Equal("Alice says 8", newest.FindControl<UIControl_Label>("message", true).text);
            Assert.StartsWith("Alice", UIColorCoding.Parse(newest.FindControl<UIControl_Label>("userName", true).text, new List<UIColorCode>())); // the name as drawn
            // Clips the message's rect to the list's visible rect vertically. For example, a
            // message spanning y 100–140 in a list spanning 120–400 gives 120–140: height 20,
            // tapped at y 130. A positive height means part of the message is on screen.
            Rect window = list.ComputeScreenRect(), shown = newest.ComputeScreenRect();
            float top = Mathf.Max(shown.y, window.y);
            shown = new Rect(shown.x, top, shown.width, Mathf.Min(shown.yMax, window.yMax) - top);
            Assert.True(shown.height > 0, "message at " + newest.ComputeScreenRect() + ", list at " + window);
            ScrollPaneTests.Tap(root, shown.center);
            UIControl_Container menu = Game.uiSafeArea.FindControl<UIControl_Container>("popUpMenu", true);
            Assert.NotNull(menu);
            // The popup is identified as the player menu by its block entry.
            Assert.Contains(menu.FindControls<UIControl_Label>(), l => l.text == UIText.Get("block_verb"));
        }
        finally
        {
            PopUpMenuBuilder.CloseAllPopUpMenus();
            GameBoot.SetSession(null, null);
            Game.SetLastKnownHomeTown(null);
        }
    }

    [Fact]
    public void A_raid_on_a_town_whose_club_holds_crew_ends_with_the_loot_and_skulls_moved()
    {
        // The crew come out of the club and fight; the battle's end plays it through and stores its result.
        Connect();
        Player alice = NewPlayer("Alice", town =>
        {
            town.ProcessAddAndRemoveLists();
            // Four level-1 derHammer units are housed in the club to defend.
            for (int i = 0; i < 4; i++)
                town.RetrieveFirst<DEObject_Club>().HouseUnit(new DEObjectDescriptor { objectTypeId = "derHammer", level = 1 }.InstantiateAsUnit());
        });
        // With the raider's cash storages emptied, his cash after the raid equals exactly the loot
        // taken; 20 thieves make up his crew.
        Player bob = NewPlayer("Bob", town => { town.EmptyCurrencyStorages(DECurrencyType.Cash); HouseThieves(town, 20); });
        // battleId -1 asks the server for a new raid.
        DEObjectData raid = Send(bob, "new_bigheist_raid", r => { r.SetInt("attackerId", bob.worldId); r.SetInt("targetId", alice.worldId); r.SetInt("battleId", -1); });

        DEObjectData sent;
        // The crew is deployed at (16.5, 23.5).
        DEBattleSummary played = RaidPlay.Play(raid, new Vector2(16.5f, 23.5f), out sent);
        Send(bob, "battle_commands", r => { r.SetString("battleId", raid.GetInt("battleId").ToString()); r.SetData("data", sent); });

        Assert.True(played.currencyATaken > 0);
        Assert.Equal(played.currencyATaken, Cash(StoredTown(bob)));
        // The defender is expected to start at 100 points and lose exactly the attacker's change,
        // so a change of 14 would leave 86.
        Assert.Equal(100 - played.attackersPointChange, StoredTown(alice).totalPoints);
    }
}
