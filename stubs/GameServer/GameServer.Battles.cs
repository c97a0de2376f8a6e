// The battles part of the game-server stand-in: multiplayer raids (new_bigheist_raid, new_multiplayer_raid,
// battle_revenge), the shield check, reinforcements, the battle's commands and its result worked out with the game's
// own DEBattleSimulator, the battle log, replays (retrieve_replay, retrieve_last_replay, battle_stream_replay) and the
// "being attacked" push in request_messages.
// Each battle is kept in battle_<id>.txt: both towns as they were when it began (targetData, attackerData), the
// commands the attacker's client sent (battleData: "<frame>_<index>" commands, liveBattleFrame, the client's
// battleSummary), reinforcementsData, and once it has ended the server's summary. battles.txt keeps the last battle id
// and, for each battle, who fought and whether it has ended (what the log and the live push look up).
using System;
using System.Collections.Generic;
using Priralin;

public partial class GameServer
{
    // A battle from whose attacker nothing has come for this long is over: its attacker left. The client sends nothing
    // during the countdown and then its commands every 4 s of battle, however slowly it runs (a battle's frames are the
    // client's, not wall-clock time).
    static readonly TimeSpan battleTimeout = TimeSpan.FromSeconds(DEBattleSimulator.maxPreWaitCycles / 60 + 60);
    const int battleLogLength = 30;
    const int skullsAtStake = 20;
    const int maxSkullsAtStake = 40;

    readonly Random targetRandom = new Random();

    partial void AddBattleActions()
    {
        actions.Add("new_bigheist_raid", NewRaid);
        actions.Add("new_multiplayer_raid", NewRaid);
        actions.Add("battle_revenge", BattleRevenge);
        actions.Add("gamestate_has_active_shield", HasActiveShield);
        actions.Add("battle_request_reinforcements", RequestReinforcements);
        actions.Add("battle_commands", BattleCommands);
        actions.Add("battle_log", BattleLog);
        actions.Add("retrieve_replay", RetrieveReplay);
        actions.Add("retrieve_last_replay", RetrieveLastReplay);
        actions.Add("battle_stream_replay", StreamReplay);
    }

    // Called when a battle's result is stored (its "summary" is the server's DEBattleSummary data).
    partial void MafiaWarsBattleEnded(DEObjectData battle);
    partial void ChallengeBattleEnded(DEObjectData battle);

    DEObjectData NewRaid(DEObjectData request)
    {
        return StartBattle(request, request.GetInt("targetId", -1));
    }

    // A new battle of the requesting player against targetWorldId (-1: any town that may be raided): the attacker's
    // shield drops (a showdown raid keeps it) and the raid's cost is paid; both towns are answered and kept as they
    // are now, the target's structures whole (as its owner's home screen makes them). noValidTarget when no town may
    // be raided. anyShield: the named target is fought whatever its shield, and the attacker keeps their own (a
    // challenge, a bully card for one player, a teach-a-lesson, a Mafia Wars match: the client asks before dropping it
    // only for a raid, a revenge and a plain bully card).
    DEObjectData StartBattle(DEObjectData request, int targetWorldId, bool anyShield = false)
    {
        if (LoadTown(request) == null)
            return null;
        EndAbandonedBattles(request.GetInt("worldId")); // one battle at a time
        DEGameState attacker = DEGameState.FromData(LoadTown(request));
        attacker.Update(); // as the client's home town runs: crew trained since its last command join their houses
        bool showdownRaid = request.GetString("action") == "new_multiplayer_raid";
        bool noSkulls = request.GetString("action") == "battle_mafia_wars_match" || request.GetString("action") == "battle_teachlesson";

        string targetKey;
        DEObjectData targetData = PickTarget(attacker.worldId, targetWorldId, anyShield, out targetKey);
        DEObjectData response = new DEObjectData();
        if (targetData == null)
        {
            response.SetBool("noValidTarget", true);
            return response;
        }

        if (!showdownRaid && !anyShield)
            attacker.shieldExpiresOn = DateTime.MinValue;
        if (!attacker.DeductCurrencyForAttack())
            Console.WriteLine("Battle: world " + attacker.worldId + " can't pay the raid cost " + attacker.raidCost);
        DEObjectData attackerData = attacker.ToData();
        SaveTown(attacker.worldId, request.GetString("playerKey"), attackerData);

        // The skulls at stake: the more points the target has than the attacker, the more to win and the less to lose;
        // a showdown raid's crowns go from none to the most; a Mafia Wars match and a teach-a-lesson have none at stake.
        DEGameState target = DEGameState.FromData(targetData);
        target.RestoreStructureHitpoints(); // fired traps stay fired
        int difference = (target.totalPoints - attacker.totalPoints) / 10;
        int maxSkulls = noSkulls ? 0 : Math.Max(1, Math.Min(maxSkullsAtStake, skullsAtStake + difference));
        int minSkulls = showdownRaid || noSkulls ? 0 : -Math.Max(1, Math.Min(maxSkullsAtStake, skullsAtStake - difference));
        target.battleMode = true;
        target.battleDateTime = ServerTime.now;
        target.battleMinPoints = minSkulls;
        target.battleMaxPoints = maxSkulls;
        target.isShowdownRaid = showdownRaid;
        targetData = target.ToData();

        DEObjectData index = LoadKept("battles");
        int battleId = index.GetInt("lastBattleId") + 1;
        index.SetInt("lastBattleId", battleId);
        SaveKept("battles", index);

        DEObjectData battle = new DEObjectData();
        battle.SetInt("battleId", battleId);
        battle.SetInt("attackerId", attacker.worldId);
        battle.SetInt("targetId", target.worldId);
        battle.SetInt("minSkulls", minSkulls);
        battle.SetInt("maxSkulls", maxSkulls);
        battle.SetBool("isShowdownRaid", showdownRaid);
        battle.SetBool("isRevenge", request.GetString("action") == "battle_revenge");
        battle.SetDate("startTime", ServerTime.now);
        battle.SetData("targetData", targetData);
        battle.SetData("attackerData", attackerData);
        battle.SetData("battleData", new DEObjectData());
        SaveBattle(battle);
        Console.WriteLine("Battle " + battleId + ": world " + attacker.worldId + " raids world " + target.worldId);

        response.SetInt("battleId", battleId);
        response.SetInt("minSkulls", minSkulls);
        response.SetInt("maxSkulls", maxSkulls);
        response.SetBool("isShowdownRaid", showdownRaid);
        response.SetData("targetWorld", targetData);
        response.SetData("attackerWorld", attackerData);
        return response;
    }

    // Another player's stored town that may be raided now: not shielded and not in a battle already; targetWorldId
    // names it, or -1 picks any; anyShield takes a shielded one too.
    DEObjectData PickTarget(int attackerId, int targetWorldId, bool anyShield, out string targetKey)
    {
        HashSet<int> underAttack = new HashSet<int>();
        foreach (DEObjectData entry in BattleIndexEntries())
        {
            if (!entry.GetBool("ended"))
                underAttack.Add(entry.GetInt("targetId"));
        }

        List<int> candidates = new List<int>();
        foreach (DEObjectData town in AllTowns())
        {
            int worldId = town.GetInt("worldId");
            if (worldId != attackerId && (targetWorldId < 0 || worldId == targetWorldId) && !underAttack.Contains(worldId)
                && (anyShield || DEGameState.FromData(town).shieldTimeLeft <= TimeSpan.Zero))
                candidates.Add(worldId);
        }

        targetKey = null;
        return candidates.Count > 0 ? LoadOtherTown(candidates[targetRandom.Next(candidates.Count)], out targetKey) : null;
    }

    // Revenge on the attacker of one of the player's defences, once a battle.
    DEObjectData BattleRevenge(DEObjectData request)
    {
        if (LoadTown(request) == null)
            return null;
        DEObjectData battle = LoadBattle(request.GetInt("battleId"));
        if (battle == null || battle.GetInt("targetId") != request.GetInt("worldId") || battle.GetBool("revengeTaken"))
        {
            DEObjectData refused = new DEObjectData();
            refused.SetBool("noValidTarget", true);
            return refused;
        }

        DEObjectData response = StartBattle(request, battle.GetInt("attackerId"));
        if (response != null && response.ContainsKey("battleId"))
        {
            battle = LoadBattle(battle.GetInt("battleId"));
            battle.SetBool("revengeTaken", true);
            SaveBattle(battle);
        }
        return response;
    }

    DEObjectData HasActiveShield(DEObjectData request)
    {
        string playerKey;
        DEObjectData townData = LoadOtherTown(request.GetInt("gameStateId"), out playerKey);
        TimeSpan shieldLeft = townData != null ? DEGameState.FromData(townData).shieldTimeLeft : TimeSpan.Zero;

        DEObjectData response = new DEObjectData();
        response.SetBool("hasShield", shieldLeft > TimeSpan.Zero);
        response.SetTimeSpan("shieldLeft", shieldLeft);
        return response;
    }

    // The units the defender's protector sends (DEObjectDescriptorList data, empty when there is none); they join the
    // battle and its replays.
    DEObjectData RequestReinforcements(DEObjectData request)
    {
        DEObjectData battle = LoadBattle(request.GetInt("battleId"));
        if (battle == null || battle.GetInt("attackerId") != request.GetInt("worldId"))
            return new DEObjectData();

        DEObjectData reinforcements = new DEObjectDescriptorList<DEObjectDescriptor>().Save();
        string protectorKey;
        DEObjectData protectorData = LoadOtherTown(DEGameState.FromData(battle.GetData("targetData")).protectorId, out protectorKey);
        if (protectorData != null)
        {
            DEGameState protector = DEGameState.FromData(protectorData);
            protector.Update(); // its units come out of their houses
            reinforcements = protector.CalcUnitsToSendToProtect();
        }
        battle.SetData("reinforcementsData", reinforcements);
        SaveBattle(battle);
        return reinforcements;
    }

    // The attacker's commands, live frames and, at the end, the client's summary; that ends the battle.
    DEObjectData BattleCommands(DEObjectData request)
    {
        if (LoadTown(request) == null)
            return null;
        int battleId;
        int.TryParse(request.GetString("battleId"), out battleId);
        DEObjectData battle = LoadBattle(battleId);
        if (battle == null || battle.GetInt("attackerId") != request.GetInt("worldId") || battle.GetBool("ended"))
            return new DEObjectData();

        DEObjectData battleData = battle.GetData("battleData");
        DEObjectData messages = request.GetData("data");
        for (int i = 0; messages != null && messages.ContainsKey(i.ToString()); i++)
            battleData.MergeWith(messages.GetData(i.ToString()), false);
        battle.SetData("battleData", battleData);
        SaveBattle(battle);

        if (battleData.ContainsKey("battleSummary"))
            EndBattle(battle);
        return new DEObjectData();
    }

    // Plays the battle through from the towns as they were and the commands, and stores what it did: the loot moves
    // from the defender's town to the attacker's, the killed units (and missiles fired) leave their houses, the
    // defender's structures keep the hit points the battle left them, the skulls change hands, and a defender who lost
    // gets the shortest shield of the Protection sheet.
    void EndBattle(DEObjectData battle)
    {
        int battleId = battle.GetInt("battleId");
        int minSkulls = battle.GetInt("minSkulls"), maxSkulls = battle.GetInt("maxSkulls");
        DEObjectData attackerData = battle.GetData("attackerData");
        DEBattleSimulator simulator = new DEBattleSimulator(battleId, battle.GetData("targetData"), battle.GetData("battleData"),
            attackerData, battle.GetData("reinforcementsData"), minSkulls, maxSkulls);
        simulator.DoSimulation();

        battle.SetBool("ended", true);
        if (simulator.battleResult == null)
        {
            Console.WriteLine("Battle " + battleId + ": could not be played through; no result");
            SaveBattle(battle);
            return;
        }

        DEGameState result = simulator.battleResult;
        result.attacker = DEGameState.FromData(attackerData);
        result.attacker.ProcessAddAndRemoveLists();
        DEBattleSummary summary = result.GetFinalBattleSummary(result.attacker, battleId, minSkulls, maxSkulls);
        DEBattleSummary clientSummary = DEBattleSimulator.RetrieveClientProvidedBattleSummarySt(battle.GetData("battleData"));
        summary.defendersPointChange = summary.isShowdownRaid ? 0 : -summary.attackersPointChange;
        summary.lastCycle = clientSummary != null ? clientSummary.lastCycle : result.updateCount;
        summary.lastCommandTime = ServerTime.now;
        summary.socialSharingSucceeded = battle.GetData("battleData").GetBool("socialSharingSucceeded");
        summary.replayAvailable = true;

        string attackerKey, defenderKey;
        DEObjectData attackerTownData = LoadOtherTown(summary.attackerId, out attackerKey);
        DEObjectData defenderTownData = LoadOtherTown(summary.defenderId, out defenderKey);
        if (attackerTownData != null)
        {
            DEGameState attacker = DEGameState.FromData(attackerTownData);
            attacker.ProcessAddAndRemoveLists();
            attacker.DepositLoot(summary);
            if (summary.attackerWon)
                CountWin(battle, attacker, true);
            attacker.ExtractKilledUnits(summary.killedAttackingHousedUnits);
            if (!summary.isShowdownRaid)
            {
                attacker.totalPoints = Math.Max(0, attacker.totalPoints + summary.attackersPointChange);
                attacker.totalTrophies = Math.Max(0, attacker.totalTrophies + summary.attackersPointChange);
            }
            SaveTown(attacker.worldId, attackerKey, attacker.ToData());
        }
        if (defenderTownData != null)
        {
            DEGameState defender = DEGameState.FromData(defenderTownData);
            defender.ProcessAddAndRemoveLists();
            defender.ExtractLoot(summary);
            if (!summary.attackerWon)
                CountWin(battle, defender, false);
            defender.ExtractKilledUnits(summary.killedDefendingHousedUnits);
            for (int i = 0; i < defender.ObjectCount(); i++)
            {
                DEObject_Structure structure = defender.GetObjectByIndex(i) as DEObject_Structure;
                DEObject_Structure fought = structure != null ? result.RetrieveObject(structure.id) as DEObject_Structure : null;
                if (fought != null)
                    structure.SetHitpoints(fought.hitPoints); // fired traps stay fired; the home screen restores the rest
            }
            defender.totalPoints = Math.Max(0, defender.totalPoints + summary.defendersPointChange);
            defender.totalTrophies = Math.Max(0, defender.totalTrophies + summary.defendersPointChange);
            if (summary.attackerWon && !summary.isShowdownRaid)
                defender.AddShieldTime(TimeSpan.FromDays(DEProtectionTypes.Get(0).days));
            SaveTown(defender.worldId, defenderKey, defender.ToData());
        }

        battle.SetData("summary", summary.ToData());
        SaveBattle(battle);
        Console.WriteLine("Battle " + battleId + ": " + (int)(summary.percentageDestroyed * 100) + "% destroyed, " + summary.currencyATaken
            + " cash and " + summary.currencyBTaken + " bad blue taken, " + summary.attackersPointChange + " skulls");
        MafiaWarsBattleEnded(battle);
        ChallengeBattleEnded(battle);
    }

    // A won battle in its winner's stats, by the kind of battle it is: a Mafia Wars match, a showdown raid or a raid
    // (a revenge or not for its attacker).
    static void CountWin(DEObjectData battle, DEGameState winner, bool asAttacker)
    {
        bool mafiaWars = battle.GetInt("mafiaWarsMatchId", 0) > 0, showdown = battle.GetBool("isShowdownRaid"), revenge = battle.GetBool("isRevenge");
        if (mafiaWars && asAttacker)
            winner.gameStats1.mafiaWarsAttacksWon++;
        else if (mafiaWars)
            winner.gameStats1.mafiaWarsDefensesWon++;
        else if (showdown && !asAttacker)
            winner.gameStats1.showdownDefensesWon++;
        else if (showdown && revenge)
            winner.gameStats1.showdownRevengesWon++;
        else if (showdown)
            winner.gameStats1.showdownRaidsWon++;
        else if (!asAttacker)
            winner.gameStats.defensesWon++;
        else if (revenge)
            winner.gameStats.revengesWon++;
        else
            winner.gameStats.attacksWon++;
    }

    // Ends the battles whose attacker left without sending their end (those of newAttackerId, who starts another now,
    // and any whose client has gone silent): played through with the commands they sent.
    void EndAbandonedBattles(int newAttackerId = -1)
    {
        foreach (DEObjectData entry in BattleIndexEntries())
        {
            if (entry.GetBool("ended") || (entry.GetInt("attackerId") != newAttackerId && ServerTime.now - entry.GetDate("lastMessageTime") < battleTimeout))
                continue;
            DEObjectData battle = LoadBattle(entry.GetInt("battleId"));
            if (battle.GetData("battleData").GetInt("liveBattleFrame") > 0)
            {
                EndBattle(battle);
            }
            else
            {
                battle.SetBool("ended", true); // left during the countdown: nothing happened
                SaveBattle(battle);
            }
        }
    }

    // The player's latest battles, as attacker and as defender, newest first.
    DEObjectData BattleLog(DEObjectData request)
    {
        if (LoadTown(request) == null)
            return null;
        EndAbandonedBattles();
        int worldId = request.GetInt("worldId");

        DEBattleSummaryList log = new DEBattleSummaryList();
        List<DEObjectData> entries = BattleIndexEntries();
        for (int i = entries.Count - 1; i >= 0 && log.count < battleLogLength; i--)
        {
            DEObjectData entry = entries[i];
            if (!entry.GetBool("hasSummary") || (entry.GetInt("attackerId") != worldId && entry.GetInt("targetId") != worldId))
                continue;
            DEObjectData battle = LoadBattle(entry.GetInt("battleId"));
            DEBattleSummary summary = DEBattleSummary.FromData(battle.GetData("summary"));
            summary.revengeTaken = battle.GetBool("revengeTaken");
            log.Add(summary);
        }
        return log.ToData();
    }

    DEObjectData RetrieveReplay(DEObjectData request)
    {
        return ReplayAnswer(LoadBattle(request.GetInt("battleId")), request);
    }

    // The latest battle made by attackerId, or against targetId; -1: anybody's (TV mode).
    DEObjectData RetrieveLastReplay(DEObjectData request)
    {
        EndAbandonedBattles();
        bool byAttacker = request.ContainsKey("attackerId");
        int townId = byAttacker ? request.GetInt("attackerId") : request.GetInt("targetId", -1);
        List<DEObjectData> entries = BattleIndexEntries();
        for (int i = entries.Count - 1; i >= 0; i--)
        {
            DEObjectData entry = entries[i];
            if (entry.GetBool("hasSummary") && (townId < 0 || entry.GetInt(byAttacker ? "attackerId" : "targetId") == townId))
                return ReplayAnswer(LoadBattle(entry.GetInt("battleId")), request);
        }
        return ReplayAnswer(null, request);
    }

    // A replay: the towns as they were when the battle began and what was commanded; a battle still being fought is
    // live (its liveBattleFrame: how far the attacker has got). With no such battle, the requester's own town without an
    // attacker, which the replay screen leaves for home.
    DEObjectData ReplayAnswer(DEObjectData battle, DEObjectData request)
    {
        DEObjectData response = new DEObjectData();
        if (battle == null)
        {
            response.SetData("targetData", LoadTown(request));
            response.SetData("battleData", new DEObjectData());
            return response;
        }

        response.SetInt("battleId", battle.GetInt("battleId"));
        response.SetData("targetData", battle.GetData("targetData"));
        response.SetData("attackerData", battle.GetData("attackerData"));
        if (battle.ContainsKey("reinforcementsData"))
            response.SetData("reinforcementsData", battle.GetData("reinforcementsData"));
        AddReplayFrames(battle, response);
        DEObjectData clientSummary = battle.GetData("battleData").GetData("battleSummary");
        if (clientSummary != null)
            response.SetData("clientProvidedSummary", clientSummary);
        return response;
    }

    DEObjectData StreamReplay(DEObjectData request)
    {
        DEObjectData battle = LoadBattle(request.GetInt("battleId"));
        DEObjectData response = new DEObjectData();
        if (battle == null)
        {
            response.SetBool("finalFrame", true);
            response.SetData("battleData", new DEObjectData());
            return response;
        }
        if (request.GetBool("fetchReinforcementsData") && battle.ContainsKey("reinforcementsData"))
            response.SetData("reinforcementsData", battle.GetData("reinforcementsData"));
        AddReplayFrames(battle, response);
        return response;
    }

    // battleData, liveBattleFrame and finalFrame: an ended battle is replayed whole (liveBattleFrame 0); a running one
    // up to the attacker's last frame.
    static void AddReplayFrames(DEObjectData battle, DEObjectData response)
    {
        DEObjectData battleData = battle.GetData("battleData").GetCopy();
        bool ended = battle.GetBool("ended");
        int liveBattleFrame = ended ? 0 : Math.Max(1, battleData.GetInt("liveBattleFrame"));
        battleData.SetInt("liveBattleFrame", liveBattleFrame);
        response.SetData("battleData", battleData);
        response.SetInt("liveBattleFrame", liveBattleFrame);
        response.SetBool("finalFrame", ended);
    }

    // A player whose town is being raided right now is told so: "liveBattle" with the battle's id.
    partial void AddBattleMessages(DEObjectData request, List<DEObjectData> messages)
    {
        EndAbandonedBattles();
        int worldId = request.GetInt("worldId");
        foreach (DEObjectData entry in BattleIndexEntries())
        {
            if (!entry.GetBool("ended") && entry.GetBool("started") && entry.GetInt("targetId") == worldId)
            {
                DEObjectData message = new DEObjectData();
                message.SetString("messageType", "liveBattle");
                message.SetInt("battleId", entry.GetInt("battleId"));
                messages.Add(message);
            }
        }
    }

    DEObjectData LoadBattle(int battleId)
    {
        DEObjectData battle = battleId > 0 ? LoadKept("battle_" + battleId) : null;
        return battle != null && battle.GetInt("battleId") == battleId ? battle : null;
    }

    // Keeps the battle and its line in the index, with when its attacker's client was last heard from.
    void SaveBattle(DEObjectData battle)
    {
        int battleId = battle.GetInt("battleId");
        SaveKept("battle_" + battleId, battle);

        DEObjectData entry = new DEObjectData();
        entry.SetInt("battleId", battleId);
        entry.SetInt("attackerId", battle.GetInt("attackerId"));
        entry.SetInt("targetId", battle.GetInt("targetId"));
        entry.SetDate("startTime", battle.GetDate("startTime"));
        entry.SetDate("lastMessageTime", ServerTime.now);
        entry.SetBool("started", battle.GetData("battleData").GetInt("liveBattleFrame") > 0);
        entry.SetBool("ended", battle.GetBool("ended"));
        entry.SetBool("hasSummary", battle.ContainsKey("summary"));
        DEObjectData index = LoadKept("battles");
        index.SetData(battleId.ToString(), entry);
        SaveKept("battles", index);
    }

    // The index lines of every battle, oldest first.
    List<DEObjectData> BattleIndexEntries()
    {
        DEObjectData index = LoadKept("battles");
        List<DEObjectData> entries = new List<DEObjectData>();
        for (int battleId = 1; battleId <= index.GetInt("lastBattleId"); battleId++)
        {
            DEObjectData entry = index.GetData(battleId.ToString());
            if (entry != null)
                entries.Add(entry);
        }
        return entries;
    }
}
