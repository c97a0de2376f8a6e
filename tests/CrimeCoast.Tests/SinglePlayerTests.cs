/*
 * Tests of single-player raids, the intro battle and hiring a henchman, run against the shared
 * GameServerFixture in the "GameServer" collection. Each test opens its own connection and creates
 * a new player. It then overwrites that player's town file in the fixture's data folder with an
 * edited town, sends actions and reads the result back with retrieve_for_editing. Errors reported
 * by the session or by requests are gathered in the instance's errors list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Priralin;
using UnityEngine;
using Xunit;

// Single-player levels, the intro battle and the henchman a level unlocks through the client's connection and the
// server stand-in.
[Collection("GameServer")]
public class SinglePlayerTests
{
    /// <summary>
    /// Filled both by the session's error callback and by each Send; xUnit creates a new instance
    /// per test, so the list is per test.
    /// </summary>
    readonly List<string> errors = new List<string>();
    readonly GameServerFixture server;

    public SinglePlayerTests(GameServerFixture server)
    {
        this.server = server;
    }

    DEServerConnection Connect()
    {
        // Reset comes before Start, and the time request is made before any action is sent.
        DEServerConnection connection = new DEServerConnection(new ClientSession((title, message) => errors.Add(message)));
        connection.Reset();
        connection.Start();
        new DEBootProcess(connection).RequestTimeFromServer();
        return connection;
    }

    DEObjectData Send(DEServerConnection connection, string action, Action<DEServerRequest> fill = null)
    {
        // Passes this test's errors list to the shared request helper.
        return ServerRequest.Send(connection, errors, action, fill);
    }

    // A new player (HomeTownID and playerKey set as the client keeps them) with hammers in the house, no cash.
    int NewPlayerWithHammers(DEServerConnection connection, int hammers)
    {
        DEObjectData newGame = Send(connection, "new_game");
        int worldId = newGame.GetInt("worldId");
        // The world id and player key are stored in PlayerPrefs under the keys the client uses.
        PlayerPrefs.SetInt("HomeTownID", worldId);
        PlayerPrefs.SetString("playerKey", newGame.GetString("playerKey"));
        string path = Path.Combine(server.dataFolder, "town_" + worldId + ".txt");
        DEGameState town = DEGameState.FromData(Send(connection, "retrieve_for_editing"));
        town.ProcessAddAndRemoveLists();
        // With cash emptied, the raid test can compare the town's cash directly with the loot
        // taken.
        town.EmptyCurrencyStorages(DECurrencyType.Cash);
        DEObject_UnitStorage house = town.RetrieveFirst<DEObject_House>();
        for (int i = 0; i < hammers; i++)
        {
            DEObject_Unit hammer = DEObjectFactory.Create<DEObject_Unit>("derHammer");
            hammer.level = 1;
            house.HouseUnit(hammer, true);
        }
        // The file has two lines, the player key and then the town data; the henchman test writes
        // the same shape.
        File.WriteAllLines(path, new[] { newGame.GetString("playerKey"), town.ToData().ToString() });
        return worldId;
    }

    [Fact]
    public void The_tutorials_raid_on_level_0_is_stored_in_the_home_town()
    {
        DEServerConnection connection = Connect();
        // Eleven level-1 hammers are housed for the raid.
        int worldId = NewPlayerWithHammers(connection, 11);
        DESinglePlayerLevelInfo before = DEGameState.FromData(Send(connection, "retrieve_for_editing")).gameStats.singlePlayerLevelInfo[0];
        Assert.True(before.currency0Left > 0); // the loot level 0's town holds, shown on the map

        DEObjectData raid = Send(connection, "new_battle_singleplayer", r => r.SetInt("levelId", 0));
        // The raid's target is level 0's game state and the attacker is the player's home.
        Assert.Equal(DESinglePlayerLevelInfo.LevelIdToGameStateId(0), raid.GetData("targetWorld").GetInt("worldId"));
        Assert.Equal(worldId, raid.GetData("attackerWorld").GetInt("worldId"));

        // Played as GameScreen_Town_Battle_Attack_SinglePlayer does: the commands stay local, the summary is sent.
        List<DEObjectData> input = new List<DEObjectData>();
        // The input callback returns the create commands only while the list holds them; clearing
        // it after each Update issues each command once.
        DEBattle battle = new DEBattle(raid.GetData("targetWorld"), raid.GetData("attackerWorld"), (frame, index) => index < input.Count ? input[index] : null);
        foreach (HousedUnit unit in battle.gameState.attacker.ListAvailableUnits(false))
        {
            DEObjectData create = new DEObjectData();
            create.SetString("id", "create");
            create.SetString("objectTypeId", unit.objectTypeId);
            create.SetInt("level", unit.level);
            // Every housed unit is dropped at the same point.
            create.SetVector2("pos", new Vector2(25.5f, 18.5f));
            create.SetInt("houseId", unit.houseId);
            input.Add(create);
        }
        // The rendering switch is static, so it is turned back on after the loop.
        RenderObjectManager.enabled = false;
        while (!battle.HasEnded())
        {
            battle.Update();
            input.Clear();
        }
        RenderObjectManager.enabled = true;
        // The battle id and the skull range come from the raid response.
        DEBattleSummary summary = battle.gameState.GetFinalBattleSummary(battle.gameState.attacker, raid.GetInt("battleId"), raid.GetInt("minSkulls"), raid.GetInt("maxSkulls"));
        Send(connection, "battle_singleplayer_missionsummary", r => { r.SetInt("levelId", 0); r.SetData("battleSummary", summary.ToData()); });

        DEGameState home = DEGameState.FromData(Send(connection, "retrieve_for_editing"));
        DESinglePlayerLevelInfo level0 = home.gameStats.singlePlayerLevelInfo[0];
        Assert.Equal(1f, summary.percentageDestroyed); // what the tutorial asks before it moves on
        Assert.Equal(summary.percentageDestroyed, level0.bestDestruction);
        Assert.True(summary.currencyATaken > 0);
        Assert.Equal(summary.currencyATaken, level0.currency0Taken);
        int cash, storage;
        home.CalcTotalCurrency(DECurrencyType.Cash, out cash, out storage);
        // Cash was emptied before the raid, so the total cash equals the loot.
        Assert.Equal(summary.currencyATaken, cash);
        // Level 1 is now unlocked, while level 2 stays locked.
        Assert.True(DESinglePlayerLevelInfo.IsLevelUnlocked(home, 1));
        Assert.False(DESinglePlayerLevelInfo.IsLevelUnlocked(home, 2));
    }

    [Fact]
    public void A_level_with_no_town_or_an_invalid_id_is_no_valid_target()
    {
        DEServerConnection connection = Connect();
        NewPlayerWithHammers(connection, 1);

        // maxSinglePlayerLevels is the first id past the valid range, and level 3 is within the
        // range but has no town.
        Assert.True(Send(connection, "new_battle_singleplayer", r => r.SetInt("levelId", DESinglePlayerLevelInfo.maxSinglePlayerLevels)).GetBool("noValidTarget"));
        Assert.True(Send(connection, "new_battle_singleplayer", r => r.SetInt("levelId", 3)).GetBool("noValidTarget"));
    }

    [Fact]
    public void Level_ids_map_to_game_states_that_are_never_a_players_home()
    {
        Assert.Equal(DESinglePlayerLevelInfo.firstLevelId, DESinglePlayerLevelInfo.LevelIdToGameStateId(0));
        Assert.True(DESinglePlayerLevelInfo.IsSinglePlayerLevel(DESinglePlayerLevelInfo.LevelIdToGameStateId(DESinglePlayerLevelInfo.maxSinglePlayerLevels - 1)));
        Assert.False(DESinglePlayerLevelInfo.IsValidLevelId(-1));
        Assert.False(DESinglePlayerLevelInfo.IsSinglePlayerLevel(DESinglePlayerLevelInfo.firstLevelId - 1));
        // Level 0 is open even with no town at all.
        Assert.True(DESinglePlayerLevelInfo.IsLevelUnlocked(null, 0));
    }

    [Fact]
    public void The_intro_gives_a_town_with_a_bank_and_a_crew_of_snipers_and_a_van()
    {
        DEServerConnection connection = Connect();
        int worldId = NewPlayerWithHammers(connection, 0);

        DEObjectData intro = Send(connection, "load_intro");
        // The callback always returns null, so no commands are played.
        DEBattle battle = new DEBattle(intro.GetData("targetWorld"), intro.GetData("attackerWorld"), (frame, index) => null);

        Assert.Equal(worldId, battle.gameState.attacker.worldId);
        Assert.NotNull(battle.gameState.RetrieveFirst<DEObject_Bank>());
        Assert.NotNull(battle.gameState.RetrieveFirst<DEObject_Mansion>());
        Assert.NotNull(battle.gameState.RetrieveFirst<DEObject_ShootingDefensiveStructure>());
        Assert.Contains(battle.attackersAvailableUnits.Keys, key => key.Contains("sniper"));
        Assert.Contains(battle.attackersAvailableUnits.Keys, key => key.Contains("forcesdeployer"));
    }

    [Fact]
    public void A_henchman_announced_for_a_level_raided_to_exactly_its_destruction_can_be_hired()
    {
        DEServerConnection connection = Connect();
        int worldId = NewPlayerWithHammers(connection, 0);
        DEGameState town = DEGameState.FromData(Send(connection, "retrieve_for_editing"));
        DEHenchman henchman = DEHenchmen.Get(1);
        // The raid's end (UIHandler_RaidEnded) announces the henchman whose level was raided to its destruction;
        // the level keeps that destruction.
        Assert.Same(henchman, DEHenchmen.GetUnlockedHenchman(town, henchman.unlockOnLevel, henchman.unlockOnLevelDestruction));
        // Sets the level's best destruction to exactly the henchman's threshold, and deposits the
        // henchman's cost so the hire can be paid.
        town.gameStats.singlePlayerLevelInfo[henchman.unlockOnLevel].bestDestruction = henchman.unlockOnLevelDestruction;
        town.DepositCurrency(henchman.cost, "test", "test");
        File.WriteAllLines(Path.Combine(server.dataFolder, "town_" + worldId + ".txt"), new[] { PlayerPrefs.GetString("playerKey"), town.ToData().ToString() });

        // As the boss hire popup sends it (PopupWindow_BossSelect).
        DEObjectData hire = new DEObjectData();
        hire.SetString("id", "hire_henchman");
        hire.SetInt("henchmanId", henchman.id);
        // Checks that the hire is accepted locally before the same message goes to the server.
        Assert.True(town.ProcessMessage(hire));
        DEObjectData batch = new DEObjectData();
        // The batch holds the messages under index keys, here just "0".
        batch.SetData("0", hire);
        Send(connection, "edit_action", r => { r.SetString("worldId", worldId.ToString()); r.SetData("data", batch); });

        // The town the server stores now names the hired henchman.
        Assert.Equal(henchman.id, DEGameState.FromData(Send(connection, "retrieve_for_editing")).henchmanId);
    }
}
