/*
 * Each test drives a multiplayer raid end to end. Connect boots a connection on the server's
 * clock, NewPlayer creates players with new_game and edits their stored towns on disk,
 * new_bigheist_raid (or battle_revenge) asks for a battle, RaidPlay.Play simulates it locally, and
 * battle_commands reports it; the server's stored towns, battle log or replay are then checked.
 * The player who sends a request is whichever one HomeTownID and playerKey in PlayerPrefs name.
 * NewPlayer leaves both on the player it just made, so the order of NewPlayer calls decides who
 * sends the next requests, and tests switch players by rewriting both keys. Client session errors
 * collect in the shared errors list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Priralin;
using UnityEngine;
using Xunit;

// Multiplayer raids through the client's connection and the server stand-in: the raid, its stored result, the
// battle log and the replay.
[Collection("GameServer")]
public class RaidTests
{
    /// <summary>
    /// Filled by the client session's error callback set up in Connect, and handed to
    /// ServerRequest.Send on every request.
    /// </summary>
    readonly List<string> errors = new List<string>();
    readonly GameServerFixture server;

    /// <summary>
    /// The fixture is shared by the "GameServer" collection, so xUnit runs these tests one after
    /// another against the same server data folder.
    /// </summary>
    public RaidTests(GameServerFixture server)
    {
        this.server = server;
    }

    /// <summary>
    /// Sent as whichever player PlayerPrefs names at the time of the call, not as a player chosen
    /// here.
    /// </summary>
    DEObjectData Send(DEServerConnection connection, string action, Action<DEServerRequest> fill = null)
    {
        return ServerRequest.Send(connection, errors, action, fill);
    }

    // A new player, played as the client (HomeTownID and playerKey), whose stored town gets the changes asked for.
    int NewPlayer(DEServerConnection connection, Action<DEGameState> change)
    {
        // new_game answers with the new world's id and key; these become the current player, so
        // every later Send acts as this player until the keys are rewritten.
        DEObjectData newGame = Send(connection, "new_game");
        int worldId = newGame.GetInt("worldId");
        PlayerPrefs.SetInt("HomeTownID", worldId);
        PlayerPrefs.SetString("playerKey", newGame.GetString("playerKey"));
        Send(connection, "retrieve_for_editing");
        // The stored town is loaded from the server's files, and its pending add and remove lists
        // are settled before the change is applied.
        DEGameState town = server.StoredTown(worldId);
        town.ProcessAddAndRemoveLists();
        change(town);
        // The town file is rewritten as two lines, the player key and then the town data, the
        // layout the server reads back.
        File.WriteAllLines(server.TownPath(worldId), new[] { newGame.GetString("playerKey"), town.ToData().ToString() });
        return worldId;
    }

    // A raid played as RaidPlay.Play does, its commands and summary sent in battle_commands.
    DEBattleSummary Raid(DEServerConnection connection, DEObjectData raid, Vector2 deployAt)
    {
        DEObjectData sent;
        // The battle id goes out as a string, while the raid answer holds it as an int.
        DEBattleSummary summary = RaidPlay.Play(raid, deployAt, out sent);
        Send(connection, "battle_commands", r => { r.SetString("battleId", raid.GetInt("battleId").ToString()); r.SetData("data", sent); });
        return summary;
    }

    static int Cash(DEGameState town)
    {
        int stored, storage;
        // Only the cash held in storages is returned; the storage capacity is ignored.
        town.CalcTotalCurrency(DECurrencyType.Cash, out stored, out storage);
        return stored;
    }

    static void HouseThieves(DEGameState town, int count)
    {
        // Each thief is a level-1 unit put into the first house, so ListAvailableUnits can offer
        // it for deployment in RaidPlay.
        DEObject_UnitStorage house = town.RetrieveFirst<DEObject_House>();
        for (int i = 0; i < count; i++)
        {
            DEObject_Unit thief = DEObjectFactory.Create<DEObject_Unit>("thief");
            thief.level = 1;
            house.HouseUnit(thief, true);
        }
    }

    [Fact]
    public void A_raid_takes_the_defenders_loot_to_the_attacker_and_stores_the_result()
    {
        DEServerConnection connection = Connect();
        int defenderId = NewPlayer(connection, town => town.playerName = "Defender");
        int attackerId = NewPlayer(connection, town =>
        {
            town.playerName = "Attacker";
            // Emptying the attacker's cash means that after the raid its cash equals exactly the
            // loot taken, which the assertion on the attacker's cash relies on.
            town.EmptyCurrencyStorages(DECurrencyType.Cash);
            HouseThieves(town, 8);
        });

        DEObjectData raid = Send(connection, "new_bigheist_raid", r => { r.SetInt("attackerId", attackerId); r.SetInt("targetId", defenderId); r.SetInt("battleId", -1); });
        Assert.False(raid.GetBool("noValidTarget"));
        Assert.Equal(defenderId, raid.GetData("targetWorld").GetInt("worldId"));
        Assert.True(raid.GetData("targetWorld").GetBool("battleMode"));
        // A positive maximum and a negative minimum: a win can gain skulls and a loss can cost
        // them, unlike a mafia wars match.
        Assert.True(raid.GetInt("maxSkulls") > 0 && raid.GetInt("minSkulls") < 0);
        int defenderCash = Cash(server.StoredTown(defenderId));

        DEBattleSummary played = Raid(connection, raid, new Vector2(10.5f, 25.5f));

        Assert.True(played.currencyATaken > 0);
        DEGameState attacker = server.StoredTown(attackerId);
        DEGameState defender = server.StoredTown(defenderId);
        Assert.Equal(played.currencyATaken, Cash(attacker));
        Assert.Equal(defenderCash - played.currencyATaken, Cash(defender));
        // Both towns are taken to start at 100 points, and the defender loses what the attacker
        // gains: with attackersPointChange 12, the attacker holds 112 and the defender 88.
        Assert.Equal(100 + played.attackersPointChange, attacker.totalPoints);
        Assert.Equal(100 - played.attackersPointChange, defender.totalPoints);
        Assert.Equal(100 + played.attackersPointChange, attacker.totalTrophies); // the skulls the client shows
        Assert.Equal(100 - played.attackersPointChange, defender.totalTrophies);
        // The defender gets a shield exactly when the attacker won.
        Assert.Equal(played.attackerWon, defender.shieldTimeLeft > TimeSpan.Zero);

        // The defender is not raided again while shielded; the attacker itself is never a target.
        Assert.True(Send(connection, "new_bigheist_raid", r => { r.SetInt("attackerId", attackerId); r.SetInt("targetId", attackerId); r.SetInt("battleId", -1); }).GetBool("noValidTarget"));
    }

    DEServerConnection Connect()
    {
        // Reset and then Start prepare the connection before the boot process asks the server for
        // its time, so the client's clock follows the server's before any raid is timed.
        DEServerConnection connection = new DEServerConnection(new ClientSession((title, message) => errors.Add(message)));
        connection.Reset();
        connection.Start();
        new DEBootProcess(connection).RequestTimeFromServer();
        return connection;
    }

    [Fact]
    public void A_hero_housed_in_the_attackers_mansion_is_among_its_units_for_a_raid()
    {
        DEServerConnection connection = Connect();
        int defenderId = NewPlayer(connection, town => { });
        int attackerId = NewPlayer(connection, town =>
        {
            DEObject_Unit biker = DEObjectFactory.Create<DEObject_Unit>("biker");
            biker.level = 1;
            // The biker goes into the mansion rather than a house; the test checks that units
            // housed there are still offered for a raid.
            town.RetrieveFirst<DEObject_Mansion>().HouseUnit(biker, true);
        });
        DEObjectData raid = Send(connection, "new_bigheist_raid", r => { r.SetInt("attackerId", attackerId); r.SetInt("targetId", defenderId); r.SetInt("battleId", -1); });

        // The attacker's units are read from the attackerWorld in the raid answer, as the server
        // sent them, not from the stored town.
        List<HousedUnit> units = DEGameState.FromData(raid.GetData("attackerWorld")).ListAvailableUnits(false);
        Assert.Contains(units, u => u.objectTypeId == "biker");
    }

    [Fact]
    public void A_raid_with_a_toucan_is_played_through_and_stored()
    {
        DEServerConnection connection = Connect();
        int defenderId = NewPlayer(connection, town => { });
        int attackerId = NewPlayer(connection, town =>
        {
            DEObject_Unit toucan = DEObjectFactory.Create<DEObject_Unit>("toucan");
            toucan.level = 1;
            town.RetrieveFirst<DEObject_House>().HouseUnit(toucan, true);
        });
        int defenderCash = Cash(server.StoredTown(defenderId));
        DEObjectData raid = Send(connection, "new_bigheist_raid", r => { r.SetInt("attackerId", attackerId); r.SetInt("targetId", defenderId); r.SetInt("battleId", -1); });

        // The client's map, on which a toucan marks its target.
        UISystem.RegisterConfig("UI/MapUI");
        // The finally block clears the map again, because the other tests play their raids with no
        // map drawn.
        Map.mapRoot = UISystem.CreateControl<UIControl_DrawCall>("mapDrawCall");
        DEBattleSummary played;
        try { played = Raid(connection, raid, new Vector2(10.5f, 25.5f)); }
        finally { Map.mapRoot = null; }

        // The current player is still the attacker here, so the raid it has just played should be
        // the newest entry in its battle log.
        Assert.Equal(raid.GetInt("battleId"), DEBattleSummaryList.FromData(Send(connection, "battle_log")).GetAt(0).id);
        Assert.Equal(defenderCash - played.currencyATaken, Cash(server.StoredTown(defenderId)));
    }

    [Fact]
    public void The_defenders_battle_log_has_the_raid_and_its_replay_plays_to_the_same_result()
    {
        DEServerConnection connection = Connect();
        int defenderId = NewPlayer(connection, town => town.playerName = "Defender");
        // The defender's key must be captured now, because the attacker's NewPlayer overwrites
        // playerKey.
        string defenderKey = PlayerPrefs.GetString("playerKey");
        int attackerId = NewPlayer(connection, town => HouseThieves(town, 5));
        DEObjectData raid = Send(connection, "new_bigheist_raid", r => { r.SetInt("attackerId", attackerId); r.SetInt("targetId", defenderId); r.SetInt("battleId", -1); });
        DEBattleSummary played = Raid(connection, raid, new Vector2(25.5f, 10.5f));

        // Switching back to the defender, whose log is the one that records the incoming raid.
        PlayerPrefs.SetInt("HomeTownID", defenderId);
        PlayerPrefs.SetString("playerKey", defenderKey);
        DEBattleSummaryList log = DEBattleSummaryList.FromData(Send(connection, "battle_log"));
        // The defender is a fresh player, so this raid is the only entry in its log.
        Assert.Equal(1, log.count);
        DEBattleSummary logged = log.GetAt(0);
        Assert.Equal(raid.GetInt("battleId"), logged.id);
        Assert.Equal(attackerId, logged.attackerId);
        Assert.Equal(played.currencyATaken, logged.currencyATaken);
        Assert.True(logged.replayAvailable && !logged.revengeTaken);

        DEObjectData replay = Send(connection, "retrieve_replay", r => r.SetInt("battleId", logged.id));
        DEObjectData battleData = replay.GetData("battleData");
        // The stored battle data starts at frame 0, so the replay is simulated from the first
        // frame.
        Assert.Equal(0, battleData.GetInt("liveBattleFrame"));
        // The replay reads its commands back from the stored battle data by frame and index, and
        // nothing is sent back out.
        DEBattle battle = new DEBattle(replay.GetData("targetData"), replay.GetData("attackerData"), (frame, index) => DEBattle.GetCommandFromBattleData(battleData, frame, index));
        // The last command cycle is set from the stored battle data before the replay is
        // simulated.
        battle.lastCommandCycle = DEBattleSimulator.GetLastCommandCycle(battleData);
        // Rendering is off while simulating, as in RaidPlay; destruction computed from the
        // replayed state must match what the log stored.
        RenderObjectManager.enabled = false;
        while (!battle.HasEnded())
            battle.Update();
        RenderObjectManager.enabled = true;
        Assert.Equal(logged.percentageDestroyed, battle.gameState.CalcPercentageOfDestroyedStructures(false));
    }

    [Fact]
    public void A_trap_fired_in_a_raid_is_stored_fired_in_the_defenders_town()
    {
        DEServerConnection connection = Connect();
        // Captured by the change lambda, so the trap can be looked up by id after the raid.
        int trapId = -1;
        int defenderId = NewPlayer(connection, town =>
        {
            // Placed near the deployment spot at (10.5, 25.5), so the crew walks into it.
            trapId = GameServer.AddStructure(town, "trap_jaws", new Vector2(14.5f, 25.5f)).id;
            town.Update();
        });
        int attackerId = NewPlayer(connection, town => HouseThieves(town, 5));
        DEObjectData raid = Send(connection, "new_bigheist_raid", r => { r.SetInt("attackerId", attackerId); r.SetInt("targetId", defenderId); r.SetInt("battleId", -1); });
        Raid(connection, raid, new Vector2(10.5f, 25.5f));

        DEGameState defender = server.StoredTown(defenderId);
        // As in NewPlayer, the pending add and remove lists are settled before the trap is looked
        // up by id.
        defender.ProcessAddAndRemoveLists();
        DEObject_Trap trap = defender.RetrieveObject(trapId) as DEObject_Trap;
        // A fired trap is stored with no hit points left and a nonzero cost to rearm.
        Assert.True(trap.hitPoints <= 0);
        Assert.True(trap.CalcCostToRearm() > 0);
    }

    [Fact]
    public void A_raid_its_slow_client_ends_after_five_minutes_is_stored_as_the_loss_it_showed()
    {
        // The client's frames ran slower than the wall clock: the battle began five minutes ago, its deployment came in
        // an earlier batch, another player's request comes before its last batch (End, End now: the crew all die).
        DEServerConnection connection = Connect();
        int defenderId = NewPlayer(connection, town => town.playerName = "Defender");
        string defenderKey = PlayerPrefs.GetString("playerKey");
        int attackerId = NewPlayer(connection, town => HouseThieves(town, 8));
        string attackerKey = PlayerPrefs.GetString("playerKey");
        int defenderCash = Cash(server.StoredTown(defenderId));
        DEObjectData raid = Send(connection, "new_bigheist_raid", r => { r.SetInt("attackerId", attackerId); r.SetInt("targetId", defenderId); r.SetInt("battleId", -1); });
        // The server keeps each running battle in a battle_<id>.txt file in its data folder; its
        // start time is moved back five minutes there.
        string battlePath = Path.Combine(server.dataFolder, "battle_" + raid.GetInt("battleId") + ".txt");
        DEObjectData kept = DEObjectData.FromString(File.ReadAllText(battlePath));
        kept.SetDate("startTime", kept.GetDate("startTime").AddMinutes(-5));
        File.WriteAllText(battlePath, kept.ToString());

        DEObjectData sent, deployed = new DEObjectData(), live = new DEObjectData();
        // With endAfter 60, the attacker retreats and forces the end 60 frames after deployment,
        // so the raid ends as a loss.
        DEBattleSummary played = RaidPlay.Play(raid, new Vector2(10.5f, 25.5f), out sent, 60);
        // The eight deployments of the eight thieves are the messages numbered 0 to 7; message 8
        // reports live frame 30, so this first batch tells the server the battle was only 30
        // frames in.
        for (int i = 0; i < 8; i++)
            deployed.SetData(i.ToString(), sent.GetData(i.ToString()));
        live.SetInt("liveBattleFrame", 30);
        deployed.SetData("8", live);
        Send(connection, "battle_commands", r => { r.SetString("battleId", raid.GetInt("battleId").ToString()); r.SetData("data", deployed); });
        // The defender's battle_log request arrives between the attacker's two batches, while the
        // battle is already past five minutes old.
        PlayerPrefs.SetInt("HomeTownID", defenderId);
        PlayerPrefs.SetString("playerKey", defenderKey);
        Send(connection, "battle_log");
        PlayerPrefs.SetInt("HomeTownID", attackerId);
        PlayerPrefs.SetString("playerKey", attackerKey);
        // The full message set repeats the deployments and adds the end commands and the summary;
        // the stored result must be the loss the client showed.
        Send(connection, "battle_commands", r => { r.SetString("battleId", raid.GetInt("battleId").ToString()); r.SetData("data", sent); });

        Assert.False(played.attackerWon);
        Assert.Equal(defenderCash - played.currencyATaken, Cash(server.StoredTown(defenderId)));
        Assert.Equal(100 - played.attackersPointChange, server.StoredTown(defenderId).totalPoints);
    }

    [Fact]
    public void A_raid_its_attacker_left_ends_before_the_attackers_home_town_loads()
    {
        DEServerConnection connection = Connect();
        int defenderId = NewPlayer(connection, town => town.playerName = "Defender");
        // Cash emptied so the attacker's cash after the battle equals the loot taken.
        int attackerId = NewPlayer(connection, town => { town.EmptyCurrencyStorages(DECurrencyType.Cash); HouseThieves(town, 8); });
        DEObjectData raid = Send(connection, "new_bigheist_raid", r => { r.SetInt("attackerId", attackerId); r.SetInt("targetId", defenderId); r.SetInt("battleId", -1); });
        DEObjectData sent, deployed = new DEObjectData(), live = new DEObjectData();
        DEBattleSummary played = RaidPlay.Play(raid, new Vector2(10.5f, 25.5f), out sent);
        for (int i = 0; i < 8; i++)
            deployed.SetData(i.ToString(), sent.GetData(i.ToString()));
        live.SetInt("liveBattleFrame", 30);
        deployed.SetData("8", live);
        // Only the first batch is sent: no end commands and no summary reach the server.
        Send(connection, "battle_commands", r => { r.SetString("battleId", raid.GetInt("battleId").ToString()); r.SetData("data", deployed); });

        // The attacker quits the game and starts it again: the home town comes after the battle.
        Assert.True(played.currencyATaken > 0);
        // The home town returned by retrieve_for_editing already holds the loot, so the server
        // finished the battle before answering.
        Assert.Equal(played.currencyATaken, Cash(DEGameState.FromData(Send(connection, "retrieve_for_editing"))));
        // The unfinished battle also shows up in the battle log, as the newest entry.
        Assert.Equal(raid.GetInt("battleId"), DEBattleSummaryList.FromData(Send(connection, "battle_log")).GetAt(0).id);
    }

    [Fact]
    public void Revenge_raids_the_attacker_once_a_battle()
    {
        DEServerConnection connection = Connect();
        int defenderId = NewPlayer(connection, town => HouseThieves(town, 5));
        string defenderKey = PlayerPrefs.GetString("playerKey");
        int attackerId = NewPlayer(connection, town => HouseThieves(town, 5));
        DEObjectData raid = Send(connection, "new_bigheist_raid", r => { r.SetInt("attackerId", attackerId); r.SetInt("targetId", defenderId); r.SetInt("battleId", -1); });
        Raid(connection, raid, new Vector2(10.5f, 25.5f));

        PlayerPrefs.SetInt("HomeTownID", defenderId);
        PlayerPrefs.SetString("playerKey", defenderKey);
        int battleId = raid.GetInt("battleId");
        // The defender now attacks: attackerId is the defender, the target is the original
        // attacker, and battleId names the raid being avenged.
        DEObjectData revenge = Send(connection, "battle_revenge", r => { r.SetInt("attackerId", defenderId); r.SetInt("targetId", attackerId); r.SetInt("battleId", battleId); });
        Assert.Equal(attackerId, revenge.GetData("targetWorld").GetInt("worldId"));
        // The avenged battle's log entry is marked, even though the revenge raid itself is never
        // played here.
        Assert.True(DEBattleSummaryList.FromData(Send(connection, "battle_log")).GetAt(0).revengeTaken);
        // A second revenge for the same battle finds no valid target.
        Assert.True(Send(connection, "battle_revenge", r => { r.SetInt("attackerId", defenderId); r.SetInt("targetId", attackerId); r.SetInt("battleId", battleId); }).GetBool("noValidTarget"));
    }

    [Fact]
    public void Won_raids_revenges_and_defences_are_counted_in_both_players_stats()
    {
        DEServerConnection connection = Connect();
        int defenderId = NewPlayer(connection, town => HouseThieves(town, 8));
        string defenderKey = PlayerPrefs.GetString("playerKey");
        int loserId = NewPlayer(connection, town => HouseThieves(town, 1)); // a raid its attacker ends at once: a defence won
        DEObjectData lost = Send(connection, "new_bigheist_raid", r => { r.SetInt("attackerId", loserId); r.SetInt("targetId", defenderId); r.SetInt("battleId", -1); });
        DEObjectData sent;
        // With endAfter 1, the attacker ends the raid one frame in, so the defender wins a
        // defence.
        Assert.False(RaidPlay.Play(lost, new Vector2(10.5f, 25.5f), out sent, 1).attackerWon);
        Send(connection, "battle_commands", r => { r.SetString("battleId", lost.GetInt("battleId").ToString()); r.SetData("data", sent); });

        // A third player makes the raid the defender avenges, so the first raid's loser stays out
        // of the stats compared below.
        int attackerId = NewPlayer(connection, town => HouseThieves(town, 8));
        DEObjectData raid = Send(connection, "new_bigheist_raid", r => { r.SetInt("attackerId", attackerId); r.SetInt("targetId", defenderId); r.SetInt("battleId", -1); });
        Assert.True(Raid(connection, raid, new Vector2(10.5f, 25.5f)).attackerWon);

        PlayerPrefs.SetInt("HomeTownID", defenderId);
        PlayerPrefs.SetString("playerKey", defenderKey);
        DEObjectData revenge = Send(connection, "battle_revenge", r => { r.SetInt("attackerId", defenderId); r.SetInt("targetId", attackerId); r.SetInt("battleId", raid.GetInt("battleId")); });
        Assert.True(Raid(connection, revenge, new Vector2(10.5f, 25.5f)).attackerWon);

        DEGameStats attacker = server.StoredTown(attackerId).gameStats, defender = server.StoredTown(defenderId).gameStats;
        // Attacker: one raid won and nothing else. Defender: the defence won against the first
        // raid and the revenge won against the second.
        Assert.Equal(new[] { 1, 0, 0 }, new[] { attacker.attacksWon, attacker.defensesWon, attacker.revengesWon });
        Assert.Equal(new[] { 0, 1, 1 }, new[] { defender.attacksWon, defender.defensesWon, defender.revengesWon });
    }
}

// A raid as GameScreen_Town_Battle_Attack plays it: every unit deployed at one spot on the edge, the battle run to its
// end (no map drawn: hits place no effects), or ended by the attacker endAfter frames after the deployment (End, then
// End now: the crew all die); `sent` is what its message queue sends in battle_commands, the commands and the summary.
static class RaidPlay
{
    /// <summary>
    /// Commands reach the battle through the input list: the command source returns input[index]
    /// for the current frame, or null past its end, and the list is cleared after every Update, so
    /// each command is applied only on the frame it was queued for. The send callback wraps each
    /// command under a "frame_index" key into a message numbered from 0 by sentCount, the numbering
    /// battle_commands reads.
    /// </summary>
    public static DEBattleSummary Play(DEObjectData raid, Vector2 deployAt, out DEObjectData sent, int endAfter = -1)
    {
        List<DEObjectData> input = new List<DEObjectData>();
        DEObjectData messages = new DEObjectData();
        int sentCount = 0;
        DEBattle battle = new DEBattle(raid.GetData("targetWorld"), raid.GetData("attackerWorld"),
            (frame, index) => index < input.Count ? input[index] : null,
            (frame, index, command) =>
            {
                DEObjectData message = new DEObjectData();
                message.SetData(frame + "_" + index, command);
                messages.SetData((sentCount++).ToString(), message);
            });
        // One create command for each unit the attacker's list returns, all queued for frame 0 at
        // one spot; houseId names the house the unit leaves.
        foreach (HousedUnit unit in battle.gameState.attacker.ListAvailableUnits(false))
        {
            DEObjectData create = new DEObjectData();
            create.SetString("id", "create");
            create.SetString("objectTypeId", unit.objectTypeId);
            create.SetInt("level", unit.level);
            create.SetVector2("pos", deployAt);
            create.SetInt("houseId", unit.houseId);
            input.Add(create);
        }
        // Rendering is switched off for the simulation and back on once the battle has ended.
        RenderObjectManager.enabled = false;
        for (int frame = 0; !battle.HasEnded(); frame++)
        {
            // The default endAfter of -1 never matches, since frames count up from 0; retreat is
            // queued before endBattleForcefully in the same frame.
            if (frame == endAfter)
            {
                foreach (string id in new[] { "retreat", "endBattleForcefully" })
                {
                    DEObjectData end = new DEObjectData();
                    end.SetString("id", id);
                    input.Add(end);
                }
            }
            battle.Update();
            input.Clear();
        }
        RenderObjectManager.enabled = true;

        // The summary uses the raid's battle id and skulls range, so a mafia wars match with 0 and
        // 0 moves no skulls.
        DEBattleSummary summary = battle.gameState.GetFinalBattleSummary(battle.gameState.attacker, raid.GetInt("battleId"), raid.GetInt("minSkulls"), raid.GetInt("maxSkulls"));
        DEObjectData summaryMessage = new DEObjectData();
        summaryMessage.SetData("battleSummary", summary.ToData());
        // The summary is numbered after every command, so the server receives the commands first
        // and the summary last.
        messages.SetData((sentCount++).ToString(), summaryMessage);
        sent = messages;
        return summary;
    }
}
