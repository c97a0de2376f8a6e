using System;
using System.Collections.Generic;
using System.Threading;
using Priralin;
using UnityEngine;
using Xunit;

// The intro battle's rules through the client's connection and the server stand-in.
[Collection("GameServer")]
public class IntroBattleTests
{
    readonly List<string> errors = new List<string>();

    public IntroBattleTests(GameServerFixture server)
    {
    }

    DEObjectData Send(DEServerConnection connection, string action)
    {
        return ServerRequest.Send(connection, errors, action);
    }

    // A sniper's shot takes its sheet's damage from the intro's guard tower, which outlasts it: at 99999 a shot
    // the snipers razed the town and the intro's battle ended before its van step.
    [Fact]
    public void A_sniper_shot_takes_its_sheets_damage_and_the_intro_guard_tower_outlasts_it()
    {
        DEServerConnection connection = new DEServerConnection(new ClientSession((title, message) => errors.Add(message)));
        connection.Reset();
        connection.Start();
        // Server time is requested before the first action, as the boot process does.
        new DEBootProcess(connection).RequestTimeFromServer();
        DEObjectData newGame = Send(connection, "new_game");
        // The world id and player key are stored the way the game stores them after a new game.
        PlayerPrefs.SetInt("HomeTownID", newGame.GetInt("worldId"));
        PlayerPrefs.SetString("playerKey", newGame.GetString("playerKey"));

        DEObjectData intro = Send(connection, "load_intro");
        // The frame callback returns null, so no frames are supplied to the battle.
        DEBattle battle = new DEBattle(intro.GetData("targetWorld"), intro.GetData("attackerWorld"), (frame, index) => null);
        DEObject_ShootingDefensiveStructure tower = battle.gameState.RetrieveFirst<DEObject_ShootingDefensiveStructure>();
        DEObject_Unit sniper = DEObjectFactory.Create<DEObject_Unit>("sniper");
        sniper.level = 1;
        float hitPoints = tower.hitPoints;

        tower.TakeHit(sniper.CalcDamagePerAttack(tower), sniper.spreadsheet.damagePerAttack, Vector2.zero, sniper, false, false, false);

        // An exact match means the hit takes the sheet's damagePerAttack with nothing added or
        // taken away.
        Assert.Equal(hitPoints - sniper.spreadsheet.damagePerAttack, tower.hitPoints);
        // A single shot must leave the tower standing, or the intro battle ends early.
        Assert.True(tower.hitPoints > 0);
    }
}
