/*
 * Tests of the requests that read the stored towns, run through the client's connection against
 * the shared "GameServer" fixture. NewPlayer creates a player with new_game, keeps its key, and
 * then rewrites the stored town file as the test needs. The PlayerPrefs HomeTownID and playerKey
 * set which player the connection acts for, so PlayAs must come before any request meant for an
 * earlier player. Names carry a random suffix, and lists are filtered to the test's own ids,
 * because other tests' towns share the same store.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Priralin;
using UnityEngine;
using Xunit;

// Leaderboards, search, visiting, the showdown, referrals and device links through the client's connection and the
// server stand-in, computed from the stored towns.
[Collection("GameServer")]
public class LeaderboardTests
{
    /// <summary>
    /// Error messages reported by the client session land here, and ServerRequest.Send is handed
    /// this list with each request.
    /// </summary>
    readonly List<string> errors = new List<string>();
    readonly GameServerFixture server;
    readonly DEServerConnection connection;
    /// <summary>
    /// Maps each world id created by NewPlayer to its player key; PlayAs reads it back.
    /// </summary>
    readonly Dictionary<int, string> keys = new Dictionary<int, string>();

    public LeaderboardTests(GameServerFixture server)
    {
        this.server = server;
        connection = new DEServerConnection(new ClientSession((title, message) => errors.Add(message)));
        connection.Reset();
        connection.Start();
    }

    /// <summary>
    /// The optional fill sets the request's own fields before it is sent.
    /// </summary>
    DEObjectData Send(string action, Action<DEServerRequest> fill = null)
    {
        return ServerRequest.Send(connection, errors, action, fill);
    }

    DEObjectData Send(DEServerRequest request)
    {
        return ServerRequest.Send(connection, errors, request);
    }

    // A new player (its stored town changed as asked); the client then plays as that player.
    int NewPlayer(Action<DEGameState> change)
    {
        // NewPlayer leaves the client playing as the new player, so the player created last is the
        // current one until PlayAs changes it.
        DEObjectData newGame = Send("new_game");
        int worldId = newGame.GetInt("worldId");
        keys[worldId] = newGame.GetString("playerKey");
        PlayAs(worldId);
        // The town is requested for editing once before the fixture's stored copy is read and
        // changed.
        Send("retrieve_for_editing");
        DEGameState town = server.StoredTown(worldId);
        change(town);
        // The file is rewritten as two lines, the player key and then the town data, at the
        // fixture's path for that world.
        File.WriteAllLines(server.TownPath(worldId), new[] { keys[worldId], town.ToData().ToString() });
        return worldId;
    }

    void PlayAs(int worldId)
    {
        PlayerPrefs.SetInt("HomeTownID", worldId);
        PlayerPrefs.SetString("playerKey", keys[worldId]);
    }

    static string Unique(string name)
    {
        // Format "N" gives 32 hex digits without hyphens, and the first six become the suffix.
        return name + Guid.NewGuid().ToString("N").Substring(0, 6);
    }

    [Fact]
    public void The_global_leaderboard_ranks_the_players_by_skulls_and_a_search_finds_a_name()
    {
        string bruno = Unique("Bruno"), carla = Unique("Carla");
        int alice = NewPlayer(t => { t.playerName = Unique("Alice"); t.totalTrophies = 900; });
        int brunoId = NewPlayer(t => { t.playerName = bruno; t.totalTrophies = 1500; });
        int carlaId = NewPlayer(t => { t.playerName = carla; t.totalTrophies = 1200; t.countryCode = "ZZ"; });
        // NewPlayer switched the client to Carla, so the requests below are made as Alice.
        PlayAs(alice);

        List<PlayerSummary> global = DataItemList<PlayerSummary>.FromData(Send("top_players_1")).list;
        // Where keeps only these three ids in list order, so other towns in the list do not
        // matter. The skull counts 1500, 1200 and 900 give Bruno, Carla, Alice.
        Assert.Equal(new[] { brunoId, carlaId, alice }, global.Select(p => p.id).Where(new[] { alice, brunoId, carlaId }.Contains));
        // Each row's leaderboardPosition equals its zero-based index in the list.
        Assert.All(global, p => Assert.Equal(global.IndexOf(p), p.leaderboardPosition));

        List<PlayerSummary> local = DataItemList<PlayerSummary>.FromData(Send("local_leaderboard")).list;
        Assert.Contains(local, p => p.id == brunoId);
        // Carla is the only one of the three given country "ZZ", and the local list leaves her out
        // while keeping Bruno.
        Assert.DoesNotContain(local, p => p.id == carlaId);

        // The term drops Bruno's first letter and is upper-cased, so the search must match part of
        // a name regardless of case. A term of spaces only returns an empty list.
        DEObjectData found = Send("player_search", r => r.SetString("searchTerm", bruno.Substring(1).ToUpper()));
        Assert.True(found.GetBool("isPlayerList"));
        Assert.Equal(bruno, DataItemList<PlayerSummary>.FromData(found).list.Single().playerName);
        Assert.Empty(DataItemList<PlayerSummary>.FromData(Send("player_search", r => r.SetString("searchTerm", "  "))).list);
    }

    [Fact]
    public void The_top_mafias_list_the_kept_mafias_with_their_leader_and_the_big_heist_prizes()
    {
        string mafia = Unique("Docks");
        string leader = Unique("Vito");
        NewPlayer(t =>
        {
            t.playerName = leader;
            t.RetrieveFirst<DEObject_Mansion>().level = 3;
            TestTown.AddStructure(t, "club", 1, new Vector2(12, 10));
            for (int i = 0; i < 3; i++)
                TestTown.AddStructure(t, "storageSilver", 3, new Vector2(12, 30 + 4 * i));
            t.Update();
            // The leader's town gets a level-3 mansion, a club, three level-3 silver storages and
            // 40000 cash before group_create is sent.
            t.DepositCurrency(DECurrencyAmount.Create(DECurrencyType.Cash, 40000, false), "test", "test");
        });
        Assert.True(Send("group_create", r => r.SetString("groupName", mafia)).GetInt("groupId") > 0);

        DEObjectData top = Send("group_topgroups1");
        GroupSummary listed = DataItemList<GroupSummary>.FromData(top).list.Single(g => g.name == mafia);
        Assert.Equal(leader, listed.leaderName);
        Assert.True(top.GetDate("bigHeistEndDate") > DateTime.UtcNow);
        // The prize descriptor string parses into three prizes.
        Assert.Equal(3, DEShowdownArena.GetPrizesFromStringDescriptor(top.GetString("bigHeistPrizes")).Count);

        // Searching by the part after the first two letters finds the mafia, and isPlayerList is
        // false for a group search.
        DEObjectData found = Send("group_search", r => r.SetString("searchTerm", mafia.Substring(2)));
        Assert.False(found.GetBool("isPlayerList"));
        Assert.Equal(listed.id, DataItemList<GroupSummary>.FromData(found).list.Single().id);
    }

    [Fact]
    public void A_player_found_in_a_search_is_visited_in_their_stored_town()
    {
        string name = Unique("Vito");
        int owner = NewPlayer(t => t.playerName = name);
        // The visitor, created last, is the player the search and the visit are sent as.
        NewPlayer(t => { }); // the visitor

        PlayerSummary row = DataItemList<PlayerSummary>.FromData(Send("player_search", r => r.SetString("searchTerm", name))).list.Single();
        Assert.Equal(owner, row.id);
        // The owner's town was left unchanged, and the row reports mansion level 1.
        Assert.Equal(1, row.mansionLevel);

        // The row's player menu › visit loads the town as GameScreen_Town_Visit asks for it.
        DEGameState visited = DEGameState.FromData(Send(GameScreen_Town_Visit.CreateRetrieveRequest(row.id)));
        Assert.Equal(owner, visited.worldId);
        Assert.Equal(name, visited.playerName);
    }

    [Fact]
    public void A_referral_reward_is_paid_once_when_the_referred_mansion_reaches_its_level()
    {
        int referrer = NewPlayer(t => { });
        // The referred player is created last, so the use_referral_code requests below are sent as
        // that player.
        int referred = NewPlayer(t => t.RetrieveFirst<DEObject_Mansion>().level = 2);

        // In the referred player's tutorial: the player's own code and an unknown one are refused.
        Assert.Equal("invalid_referral_code", Send("use_referral_code", r => r.SetString("code", DEReferralCode.ToReferralCode(referred))).GetString("error_message_text_id"));
        // Id 999999 stands for a player that was not created here.
        Assert.Equal("invalid_referral_code", Send("use_referral_code", r => r.SetString("code", DEReferralCode.ToReferralCode(999999))).GetString("error_message_text_id"));
        DEObjectData used = Send("use_referral_code", r => r.SetString("code", DEReferralCode.ToReferralCode(referrer)));
        // Success is reported as the error key being present with a null value.
        Assert.True(used.ContainsKey("error_message_text_id"));
        Assert.Null(used.GetString("error_message_text_id"));

        PlayAs(referrer);
        PlayerSummary listed = DataItemList<PlayerSummary>.FromData(Send("player_referrals")).list.Single();
        Assert.Equal(referred, listed.id);
        // The next reward's first value is the mansion level it needs, 2, which is the referred
        // player's mansion level.
        Pair<int, DECurrencyAmount> reward = DEReferralRewards.GetNextReward(listed.referralLastClaimedMansionLevel);
        Assert.Equal(2, reward.first);

        // As PopupWindow_Referrals sends it (through the command queue), twice.
        int goldBefore = server.StoredTown(referrer).gold;
        // The same collect command is sent twice, each time in its own edit_action batch for the
        // referrer's world.
        for (int i = 0; i < 2; i++)
        {
            DEObjectData command = new DEObjectData();
            command.SetString("id", "collect_referral_reward");
            command.SetInt("referralId", referred);
            command.SetCurrency("currency", reward.second);
            DEObjectData batch = new DEObjectData();
            batch.SetData("0", command);
            Send("edit_action", r => { r.SetString("worldId", referrer.ToString()); r.SetData("data", batch); });
        }
        // Gold rises by one reward amount only, and the claimed level becomes 2, so the second
        // command paid nothing.
        Assert.Equal(goldBefore + reward.second.amount, server.StoredTown(referrer).gold);
        Assert.Equal(2, DataItemList<PlayerSummary>.FromData(Send("player_referrals")).list.Single().referralLastClaimedMansionLevel);
    }

    [Fact]
    public void A_link_code_moves_the_player_to_the_device_that_enters_it_once()
    {
        int oldDevice = NewPlayer(t => { t.playerName = Unique("Nino"); t.groupName = "Harbour Kings"; });
        DEObjectData link = Send("request_link_code", r => r.SetInt("gameStateId", oldDevice));
        string code = link.GetString("linkCode");
        // Twelve characters once the spaces are removed, with an expiry after the current time.
        Assert.Equal(12, code.Replace(" ", "").Length);
        Assert.True(link.GetDate("expirationTime") > DateTime.UtcNow);

        NewPlayer(t => { }); // the new device, a town of its own
        // An unknown code returns no player key.
        Assert.False(Send("enter_link_code", r => r.SetString("linkCode", "ABCD ABCD ABCD")).ContainsKey("playerKey"));
        // The code is entered in lower case and still links.
        DEObjectData linked = Send("enter_link_code", r => r.SetString("linkCode", code.ToLower()));
        Assert.Equal(oldDevice, linked.GetInt("gameStateId"));
        Assert.Equal(keys[oldDevice], linked.GetString("playerKey"));
        Assert.Equal("Harbour Kings", linked.GetString("mafiaName"));
        // The same code entered a second time no longer returns a key.
        Assert.False(Send("enter_link_code", r => r.SetString("linkCode", code)).ContainsKey("playerKey"));

        // As PopupWindow_DeviceLink's confirm does: the device is now that player's.
        PlayerPrefs.SetInt("HomeTownID", linked.GetInt("gameStateId"));
        // The key returned with the link replaces the new device's own, and retrieve_for_editing
        // then returns the old town.
        PlayerPrefs.SetString("playerKey", linked.GetString("playerKey"));
        Assert.Equal(oldDevice, DEGameState.FromData(Send("retrieve_for_editing")).worldId);
    }

    [Fact]
    public void Joining_the_showdown_needs_the_power_pays_the_arena_once_and_a_hood_can_be_switched()
    {
        // A season that began today, so that its time to join runs whatever the day.
        File.WriteAllLines(Path.Combine(server.dataFolder, "ShowdownSeason.txt"),
            File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "ShowdownSeason.txt")).Select(line => line.StartsWith("firstSeasonStart")
                ? "firstSeasonStart\t" + DateTime.UtcNow.ToString("yyyy-MM-dd") + "T00:00:00Z" : line));
        // The season file has just been rewritten to start today. A new player with no best power
        // recorded gets arena -1 from showdown_join.
        NewPlayer(t => { }); // power below the showdown's minimum
        Assert.Equal(-1, Send("showdown_join").GetInt("playersArenaId"));

        // The best attained power is set to 2500 in the town's attachedData.
        int strong = NewPlayer(t => t.attachedData.SetInt("bestAttainedPower", 2500));
        DEObjectData before = Send("tourney_top_players", r => { r.SetInt("hoodId", -1); r.SetInt("arenaId", -1); });
        // The arena that tourney_top_players offers arrives as bytes and is read with
        // DEDeserializer; join must place the player in that arena.
        DEShowdownArena arena = DEDeserializer.FromBytes<DEShowdownArena>(before.GetBytes("targetArena"));
        int cashBefore, storage;
        server.StoredTown(strong).CalcTotalCurrency(DECurrencyType.Cash, out cashBefore, out storage);

        DEObjectData joined = Send("showdown_join");
        Assert.True(joined.GetBool("justJoined"));
        Assert.Equal(arena.id, joined.GetInt("playersArenaId"));
        Assert.Contains(DataItemList<PlayerSummary>.FromData(joined).list, p => p.id == strong);
        // Joining again returns justJoined false, and cash drops by exactly one joining cost
        // across both joins.
        Assert.False(Send("showdown_join").GetBool("justJoined"));
        int cashAfter;
        server.StoredTown(strong).CalcTotalCurrency(DECurrencyType.Cash, out cashAfter, out storage);
        Assert.Equal(cashBefore - arena.GetCostToJoin().amount, cashAfter);

        DEObjectData tourneyData = joined.GetData("tourneyData");
        // A player in hood 0 reads the other hood from "hood1", and any other hood reads it from
        // "hood0".
        int otherHood = DEObjectData.FromObjectData<DEShowdownHood>(tourneyData.GetData(joined.GetInt("playersHoodId") == 0 ? "hood1" : "hood0")).id;
        Assert.Equal("OK", Send("tourney_switch_hoods", r => r.SetInt("hoodId", otherHood)).GetString("status"));
        DEObjectData after = Send("tourney_top_players", r => { r.SetInt("hoodId", -1); r.SetInt("arenaId", -1); });
        // After the switch, both playersHoodId and the returned hood carry the other hood's id,
        // and the player is still listed.
        Assert.Equal(otherHood, after.GetInt("playersHoodId"));
        Assert.Equal(otherHood, DEObjectData.FromObjectData<DEShowdownHood>(after.GetData("tourneyData").GetData("hood")).id);
        Assert.Contains(DataItemList<PlayerSummary>.FromData(after).list, p => p.id == strong);
    }
}
