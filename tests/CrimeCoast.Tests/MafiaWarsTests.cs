using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Priralin;
using UnityEngine;
using Xunit;

// Mafia Wars through the client's connection and the server stand-in: two mafias of two players enter the next war
// (a mafia below the minimum number of players is refused), the war starts (the popup's "You" page shows the player's
// matches and the next raid's button), and a match raided changes the scores.
[Collection("GameServer")]
public class MafiaWarsTests
{
    readonly List<string> errors = new List<string>();
    readonly GameServerFixture server;
    /// <summary>
    /// Each player's key by world id, since several players take turns on one connection.
    /// </summary>
    readonly Dictionary<int, string> playerKeys = new Dictionary<int, string>();

    public MafiaWarsTests(GameServerFixture server)
    {
        this.server = server;
    }

    DEObjectData Send(DEServerConnection connection, int worldId, string action, Action<DEServerRequest> fill = null)
    {
        // The prefs decide which player a request is sent as, so they are set before every
        // request.
        PlayerPrefs.SetInt("HomeTownID", worldId);
        PlayerPrefs.SetString("playerKey", playerKeys[worldId]);
        return ServerRequest.Send(connection, errors, action, fill);
    }

    // A new player with a club (mafias need one) and, for a leader, the mansion level and cash a mafia costs; a crew
    // of thieves to raid with.
    int NewPlayer(DEServerConnection connection, string name, bool leader)
    {
        // Sent without Send, which needs a world id and key that the player doesn't have yet.
        DEServerRequest request = new DEServerRequest();
        request.SetString("action", "new_game");
        DEObjectData newGame = null;
        request.SetResponseCallback(r => newGame = r);
        connection.Enqueue(request);
        // Pumps the connection until the answer arrives or an error is reported.
        while (newGame == null && errors.Count == 0)
        {
            connection.Update();
            Thread.Sleep(5);
        }
        int worldId = newGame.GetInt("worldId");
        playerKeys[worldId] = newGame.GetString("playerKey");
        Send(connection, worldId, "retrieve_for_editing");

        DEGameState town = server.StoredTown(worldId);
        town.ProcessAddAndRemoveLists();
        town.playerName = name;
        TestTown.AddStructure(town, "embassy", 1, new Vector2(30.5f, 30.5f));
        town.Update();
        if (leader)
        {
            town.RetrieveFirst<DEObject_Mansion>().level = 6;
            town.Update();
            town.DepositCurrency(DECurrencyAmount.Create(DECurrencyType.Cash, 40000), "test", "test");
        }
        DEObject_UnitStorage house = town.RetrieveFirst<DEObject_House>();
        for (int i = 0; i < 8; i++)
        {
            DEObject_Unit thief = DEObjectFactory.Create<DEObject_Unit>("thief");
            thief.level = 1;
            house.HouseUnit(thief, true);
        }
        // Key on the first line and the town's data on the second, the same file layout the
        // leaderboard tests write.
        File.WriteAllLines(server.TownPath(worldId), new[] { playerKeys[worldId], town.ToData().ToString() });
        return worldId;
    }

    // The stand-in's schedule for this run (the shipped one with its first war at firstWarStart, and edited) and the
    // client's connection, its clock set from the server's.
    DEServerConnection ConnectWithWarSchedule(DateTime firstWarStart, Func<string, string> edit)
    {
        string shipped = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "MafiaWars.txt"));
        // Only the firstWarStart value is swapped, written from UTC with a literal T and Z. The
        // rest of the shipped schedule goes through edit.
        File.WriteAllText(Path.Combine(server.dataFolder, "MafiaWars.txt"), edit(System.Text.RegularExpressions.Regex.Replace(
            shipped, "firstWarStart\t\\S+", "firstWarStart\t" + firstWarStart.ToString("yyyy-MM-ddTHH:mm:ssZ"))));
        DEServerConnection connection = new DEServerConnection(new ClientSession((title, message) => errors.Add(message)));
        connection.Reset();
        connection.Start();
        // Sets the client's clock from the server's so the client's times line up with the war
        // schedule.
        new DEBootProcess(connection).RequestTimeFromServer();
        return connection;
    }

    // The player's mafia_wars_yourraids once the war that starts at startTime has begun (its self_0 row).
    DEObjectData YourRaidsOnceStarted(DEServerConnection connection, int worldId, DateTime startTime)
    {
        DEObjectData raids = Send(connection, worldId, "mafia_wars_yourraids");
        // Asks again every half second until the player's self_0 row appears, and gives up 30
        // seconds after the start.
        while (!raids.ContainsKey("self_0") && DateTime.UtcNow < startTime.AddSeconds(30))
        {
            Thread.Sleep(500);
            raids = Send(connection, worldId, "mafia_wars_yourraids");
        }
        return raids;
    }

    [Fact]
    public void Two_mafias_enter_the_next_war_and_a_raided_match_scores_for_the_attackers_mafia()
    {
        // The stand-in's schedule for this run: the first war starts in a few seconds and lasts two rounds of an hour.
        DateTime startTime = DateTime.UtcNow.AddSeconds(8);
        DEServerConnection connection = ConnectWithWarSchedule(startTime,
            schedule => schedule.Replace("roundDuration\t1.00:00:00", "roundDuration\t01:00:00").Replace("rounds\t3", "rounds\t2"));
        int alphaLeader = NewPlayer(connection, "Al", true), alphaMember = NewPlayer(connection, "Ann", false);
        int betaLeader = NewPlayer(connection, "Bo", true), betaMember = NewPlayer(connection, "Ben", false);
        int alpha = Send(connection, alphaLeader, "group_create", r => r.SetString("groupName", "Alpha")).GetInt("groupId");
        int beta = Send(connection, betaLeader, "group_create", r => r.SetString("groupName", "Beta")).GetInt("groupId");

        // A mafia of one player is refused; with a second member it enters the war's lowest league.
        DEObjectData refused = Send(connection, alphaLeader, "mafia_wars_joinnextglobalwar");
        Assert.False(refused.GetBool("success"));
        // The minimum comes from the schedule, which this test leaves at 2.
        Assert.Equal(2, refused.GetInt("minNumberOfPlayers"));
        Send(connection, alphaMember, "group_join", r => r.SetInt("groupId", alpha));
        Send(connection, betaMember, "group_join", r => r.SetInt("groupId", beta));
        Assert.False(Send(connection, alphaMember, "mafia_wars_joinnextglobalwar").GetBool("success")); // not a leader
        Assert.True(Send(connection, alphaLeader, "mafia_wars_joinnextglobalwar").GetBool("success"));
        Assert.True(Send(connection, betaLeader, "mafia_wars_joinnextglobalwar").GetBool("success"));
        // The member sees the mafia enrolled, not only the leader.
        Assert.True(Send(connection, alphaMember, "mafia_wars_overview").GetBool("nextWarPlayerMafiaEnrolled"));

        // Once the war starts, each player has a match a round against a player of the other mafia.
        DEObjectData raids = YourRaidsOnceStarted(connection, alphaLeader, startTime);
        DEMafiaWar war = DEMafiaWar.FromData(raids.GetData("currentWar"));
        DEMafiaWarPlayer self = DEMafiaWarPlayer.FromData(raids.GetData("self_0"));
        // The client clock is set from the server again after the wait, before the match checks
        // below.
        ServerTime.InitServerDateTime(Send(connection, alphaLeader, "timecheck").GetDate("serverDateTime"));
        ServerTime.Update();
        Assert.True(war.clearedToStart && war.isInProgress);
        Assert.Equal(2, self.outgoingMatches.Count);
        DEMafiaWarMatch first = DEMafiaWarMatch.FromData(raids.GetData("match_" + self.outgoingMatches[0]));
        DEMafiaWarMatch second = DEMafiaWarMatch.FromData(raids.GetData("match_" + self.outgoingMatches[1]));
        Assert.Contains(first.targetId, new[] { betaLeader, betaMember });
        // Only the first round's match is open; the second waits for its round.
        Assert.True(first.IsUnlocked(war) && !second.IsUnlocked(war));

        // The popup's "You" page (the game's session, its UI and home town as Game holds them): the player's row with
        // both matches, and the button to the next raid.
        Assert.True(UISystem.RegisterConfig("UI/UIDefs") && UISystem.RegisterConfig("UI/MainUI") && UISystem.RegisterConfig("UI/MafiaWarsUI"));
        // The popup reads the session and home town from Game's globals, which the finally block
        // clears for the other tests.
        GameBoot.SetSession(connection, UISystem.CreateControl<UIControl_DrawCall>("ui0DrawCall"));
        Game.SetLastKnownHomeTown(server.StoredTown(alphaLeader));
        try
        {
            PopupWindow_MafiaWars.Display();
            // The first pass waits for Display's request and then asks for the "You" page; the
            // second pass waits for that page's request.
            for (int i = 0; i < 2; i++)
            {
                while (PopupWindow_MafiaWars.isRequestInProgress && errors.Count == 0)
                {
                    connection.Update();
                    Thread.Sleep(5);
                }
                Assert.True(i > 0 || PopupWindow_MafiaWars.PushCommand_ShowYourRaids(-1));
            }
            UIControl_Container row = Game.uiSafeArea.FindControl<UIControl_Container>("mafiaWars_MafiaPlayer_RaidStatus", true);
            Assert.NotNull(row.FindControl<UIControl_Container>("match_container_" + first.matchId, true));
            Assert.NotNull(row.FindControl<UIControl_Container>("match_container_" + second.matchId, true));
            Assert.NotNull(Game.uiSafeArea.FindControl<UIControl_Container>("mafiaWarsButtonLarge", true));
        }
        finally
        {
            Game.SetLastKnownHomeTown(null);
            GameBoot.SetSession(null, null);
        }
        // A match in a round that hasn't begun has no target.
        Assert.True(Send(connection, alphaLeader, "battle_mafia_wars_match", r => { r.SetInt("warId", war.id); r.SetInt("matchId", second.matchId); }).GetBool("noValidTarget"));

        DEObjectData raid = Send(connection, alphaLeader, "battle_mafia_wars_match", r => { r.SetInt("warId", war.id); r.SetInt("matchId", first.matchId); });
        Assert.Equal(first.targetId, raid.GetData("targetWorld").GetInt("worldId"));
        DEObjectData sent;
        // RaidPlay plays the battle using this point and hands back the commands that are sent
        // below.
        DEBattleSummary played = RaidPlay.Play(raid, new Vector2(10.5f, 25.5f), out sent);
        Send(connection, alphaLeader, "battle_commands", r => { r.SetString("battleId", raid.GetInt("battleId").ToString()); r.SetData("data", sent); });
        Assert.True(played.percentageDestroyed > 0);

        DEObjectData mafiaView = Send(connection, alphaMember, "mafia_wars_yourmafia", r => r.SetInt("warId", -1));
        DEMafiaWarMatch done = DEMafiaWarMatch.FromData(mafiaView.GetData("match_" + first.matchId));
        Assert.Equal(played.percentageDestroyed, done.destruction);
        // With only one match raided, the mafia's score equals that match's attacker score.
        Assert.Equal(done.AttackerScore(), DEMafiaWarMafia.FromData(mafiaView.GetData("mafia")).score);
        DEObjectData league = Send(connection, betaMember, "mafia_wars_yourleague", r => r.SetInt("warId", -1));
        List<int> ranked = new List<int>();
        // League rows are keyed league_<leagueId>_<j> from 0, and counting stops at the first
        // missing key.
        for (int j = 0; league.ContainsKey("league_" + league.GetInt("leagueId") + "_" + j); j++)
            ranked.Add(DEMafiaWarMafia.FromData(league.GetData("league_" + league.GetInt("leagueId") + "_" + j)).groupId);
        // Both mafias entered the lowest league, so it holds exactly these two.
        Assert.Equal(2, ranked.Count);
        Assert.Contains(alpha, ranked);
        Assert.Contains(beta, ranked);
    }

    // A match, fought like a raid, has no skulls at stake and moves none (the client hides them for these battles).
    [Fact]
    public void A_mafia_wars_match_neither_offers_nor_moves_skulls()
    {
        // War 11 of this run's schedule (a mafia may be one player) starts in a few seconds; the other test's is war 1.
        DateTime startTime = DateTime.UtcNow.AddSeconds(6);
        // Putting the first war 70 days back makes war 11 start now, ten wars at seven days apart.
        // A one-player mafia is allowed, so each leader enters alone.
        DEServerConnection connection = ConnectWithWarSchedule(startTime.AddDays(-70), schedule => schedule.Replace("minNumberOfPlayers\t2", "minNumberOfPlayers\t1"));
        int alpha = NewPlayer(connection, "Al", true), bravo = NewPlayer(connection, "Bo", true);
        foreach (int leader in new[] { alpha, bravo })
        {
            // Unique names keep these mafias from clashing with earlier runs on the shared server.
            Send(connection, leader, "group_create", r => r.SetString("groupName", "War" + Guid.NewGuid().ToString("N").Substring(0, 6)));
            Assert.True(Send(connection, leader, "mafia_wars_joinnextglobalwar").GetBool("success"));
        }
        DEObjectData raids = YourRaidsOnceStarted(connection, alpha, startTime);
        DEMafiaWarMatch match = DEMafiaWarMatch.FromData(raids.GetData("match_" + DEMafiaWarPlayer.FromData(raids.GetData("self_0")).outgoingMatches[0]));
        // Skulls are taken before the raid, to show the battle changes neither side's.
        int alphaSkulls = server.StoredTown(alpha).totalPoints, bravoSkulls = server.StoredTown(bravo).totalPoints;

        DEObjectData raid = Send(connection, alpha, "battle_mafia_wars_match", r => { r.SetInt("warId", match.warId); r.SetInt("matchId", match.matchId); });
        Assert.Equal(0, raid.GetInt("minSkulls"));
        Assert.Equal(0, raid.GetInt("maxSkulls"));
        DEObjectData sent;
        RaidPlay.Play(raid, new Vector2(10.5f, 25.5f), out sent);
        Send(connection, alpha, "battle_commands", r => { r.SetString("battleId", raid.GetInt("battleId").ToString()); r.SetData("data", sent); });
        Assert.Equal(alphaSkulls, server.StoredTown(alpha).totalPoints);
        Assert.Equal(bravoSkulls, server.StoredTown(bravo).totalPoints);
    }
}
