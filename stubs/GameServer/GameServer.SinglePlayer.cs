// The single-player part of the server stand-in: the single-player levels' towns and the intro battle's towns,
// shipped as plain data files in Levels/ (one structure a line), and the player's record of each level kept in
// the player's town (gameStats.singlePlayerLevelInfo).
using System;
using System.Globalization;
using System.IO;
using Priralin;

public partial class GameServer
{
    const int introWorldId = 1; // the intro's target town; below the single-player level ids

    partial void AddSinglePlayerActions()
    {
        actions.Add("new_battle_singleplayer", NewBattleSinglePlayer);
        actions.Add("battle_singleplayer_missionsummary", SinglePlayerMissionSummary);
        actions.Add("load_intro", LoadIntro);
    }

    // The level's town as its target and the player's town as the attacker; a level the stand-in has no town for
    // is no valid target (the client says so and goes home).
    DEObjectData NewBattleSinglePlayer(DEObjectData request)
    {
        DEObjectData townData = LoadTown(request);
        if (townData == null)
            return null;

        int levelId = request.GetInt("levelId");
        DEGameState level = DESinglePlayerLevelInfo.IsValidLevelId(levelId) ? LevelTown(levelId) : null;

        DEObjectData response = new DEObjectData();
        if (level == null)
        {
            response.SetBool("noValidTarget", true);
            return response;
        }
        response.SetData("targetWorld", level.ToData());
        response.SetData("attackerWorld", townData);
        response.SetInt("battleId", -1); // a single-player battle is kept by no battle id
        response.SetInt("minSkulls", 0);
        response.SetInt("maxSkulls", 0);
        response.SetBool("isShowdownRaid", false);
        return response;
    }

    // The player's record of the level takes the battle's best destruction and the currency taken; the loot goes
    // to the player's storages and the crew killed in the battle leaves its houses.
    DEObjectData SinglePlayerMissionSummary(DEObjectData request)
    {
        DEObjectData townData = LoadTown(request);
        if (townData == null)
            return null;

        int levelId = request.GetInt("levelId");
        DEBattleSummary summary = DEBattleSummary.FromData(request.GetData("battleSummary"));
        DEGameState town = DEGameState.FromData(townData);
        DESinglePlayerLevelInfo[] levels = town.gameStats.singlePlayerLevelInfo;
        if (summary == null || !DESinglePlayerLevelInfo.IsValidLevelId(levelId) || levels == null || levelId >= levels.Length)
        {
            Console.WriteLine("battle_singleplayer_missionsummary: no level " + levelId + " or no summary for world " + town.worldId);
            return new DEObjectData();
        }

        DESinglePlayerLevelInfo info = levels[levelId] ?? NewSinglePlayerLevelInfo(levelId);
        info.bestDestruction = Math.Max(info.bestDestruction, summary.percentageDestroyed);
        info.currency0Taken = Math.Min(info.currency0Available, info.currency0Taken + summary.currencyATaken);
        info.currency1Taken = Math.Min(info.currency1Available, info.currency1Taken + summary.currencyBTaken);
        levels[levelId] = info;
        town.DepositLoot(summary);
        town.ExtractKilledUnits(summary.killedAttackingHousedUnits);
        SaveTown(town.worldId, request.GetString("playerKey"), town.ToData());
        Console.WriteLine("Single-player level " + levelId + " by world " + town.worldId + ": " + info);
        return new DEObjectData();
    }

    // The intro battle: the intro town as the target, the intro crew (snipers and the van's club) as the player's.
    DEObjectData LoadIntro(DEObjectData request)
    {
        DEObjectData townData = LoadTown(request);
        if (townData == null)
            return null;

        DEGameState target = LoadPlainTown("intro_target", introWorldId);
        DEGameState attacker = LoadPlainTown("intro_attacker", request.GetInt("worldId"));
        attacker.playerName = DEGameState.FromData(townData).playerName;

        DEObjectData response = new DEObjectData();
        response.SetData("targetWorld", target.ToData());
        response.SetData("attackerWorld", attacker.ToData());
        return response;
    }

    // A new player's record of a level: the currency its town holds for the taking.
    static DESinglePlayerLevelInfo NewSinglePlayerLevelInfo(int levelId)
    {
        DESinglePlayerLevelInfo info = new DESinglePlayerLevelInfo();
        DEGameState level = LevelTown(levelId);
        if (level != null)
        {
            int storage;
            level.CalcTotalCurrencyAvailableForLoot(DECurrencyType.Cash, out info.currency0Available, out storage);
            level.CalcTotalCurrencyAvailableForLoot(DECurrencyType.BadBlue, out info.currency1Available, out storage);
        }
        return info;
    }

    // Level levelId's town (Levels/level_<levelId>.txt), or null when the stand-in ships none.
    static DEGameState LevelTown(int levelId)
    {
        return File.Exists(PlainTownPath("level_" + levelId))
            ? LoadPlainTown("level_" + levelId, DESinglePlayerLevelInfo.LevelIdToGameStateId(levelId))
            : null;
    }

    static string PlainTownPath(string name)
    {
        return Path.Combine(AppContext.BaseDirectory, "Levels", name + ".txt");
    }

    // A town from its plain data file: "name <player name>", then one structure a line, "objectTypeId level x y",
    // followed by the units it houses as "unitTypeId:level", and roads as "road x1 y1 x2 y2" (a straight run of
    // road tiles from one tile to the other); '#' starts a comment. Its storages are full.
    static DEGameState LoadPlainTown(string name, int worldId)
    {
        DEGameState town = DEDefaultGameState.Create();
        town.worldId = worldId;
        foreach (string line in File.ReadAllLines(PlainTownPath(name)))
        {
            string[] words = line.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                continue;
            if (words[0] == "name")
            {
                town.playerName = line.Substring(line.IndexOf("name", StringComparison.Ordinal) + 4).Trim();
                continue;
            }
            if (words[0] == "road")
            {
                int x1 = int.Parse(words[1]), y1 = int.Parse(words[2]), x2 = int.Parse(words[3]), y2 = int.Parse(words[4]);
                for (int x = Math.Min(x1, x2); x <= Math.Max(x1, x2); x++)
                    for (int y = Math.Min(y1, y2); y <= Math.Max(y1, y2); y++)
                        AddStructure(town, "connection", new UnityEngine.Vector2(x + 0.5f, y + 0.5f));
                continue;
            }

            DEObject_Structure structure = AddStructure(town, words[0], new UnityEngine.Vector2(Number(words[2]), Number(words[3])));
            structure.level = int.Parse(words[1], CultureInfo.InvariantCulture);
            structure.SetHitpoints(structure.CalcMaxHitPoints());
            for (int i = 4; i < words.Length; i++)
            {
                string[] unit = words[i].Split(':');
                DEObject_Unit housed = DEObjectFactory.Create<DEObject_Unit>(unit[0]);
                housed.level = int.Parse(unit[1], CultureInfo.InvariantCulture);
                ((DEObject_UnitStorage)structure).HouseUnit(housed, true);
            }

            DEObject_Storage storage = structure as DEObject_Storage;
            foreach (DECurrencyType currency in new[] { DECurrencyType.Cash, DECurrencyType.BadBlue })
            {
                if (storage != null)
                    storage.Deposit(currency, storage.GetMaxStorage(currency));
            }
        }
        town.Update();
        return town;
    }

    static float Number(string s)
    {
        return float.Parse(s, CultureInfo.InvariantCulture);
    }
}
