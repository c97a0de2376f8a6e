// Mafia Wars as the game server stand-in runs them: one war after another on the schedule of MafiaWars.txt (shipped
// beside the program; a copy in the data folder takes its place), in the game's DEMafiaWar, DEMafiaWarLeague,
// DEMafiaWarMafia, DEMafiaWarPlayer and DEMafiaWarMatch. A mafia's leader enters it into the next war (in the league
// its power reaches); when the war starts, each player of an enrolled mafia gets a match a round against a player
// of another mafia of the same league. A match is raided as any battle (GameServer.Battles); its destruction gives
// the scores. Each war is kept under the data folder (mafiawar_<id>.txt).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Priralin;

public partial class GameServer
{
    // A war with what the stand-in keeps of it: the mafias entered, their players and the matches.
    class MafiaWarRecord
    {
        public DEMafiaWar war;
        public List<DEMafiaWarMafia> mafias = new List<DEMafiaWarMafia>();
        public List<DEMafiaWarPlayer> players = new List<DEMafiaWarPlayer>();
        public List<DEMafiaWarMatch> matches = new List<DEMafiaWarMatch>();

        public DEMafiaWarMafia Mafia(int groupId) { return mafias.Find(m => m.groupId == groupId); }
        public DEMafiaWarPlayer Player(int gameStateId) { return players.Find(p => p.gameStateId == gameStateId); }
        public DEMafiaWarMatch Match(int matchId) { return matches.Find(m => m.matchId == matchId); }
    }

    partial void AddMafiaWarsActions()
    {
        actions.Add("mafia_wars_overview", MafiaWarsOverview);
        actions.Add("mafia_wars_leaguedata", MafiaWarsLeague);
        actions.Add("mafia_wars_yourleague", MafiaWarsLeague);
        actions.Add("mafia_wars_mafiadata", MafiaWarsMafia);
        actions.Add("mafia_wars_yourmafia", MafiaWarsMafia);
        actions.Add("mafia_wars_yourraids", MafiaWarsYourRaids);
        actions.Add("mafia_wars_recentmatches", MafiaWarsRecentMatches);
        actions.Add("mafia_wars_getlivebattleframe", MafiaWarsLiveBattles);
        actions.Add("mafia_wars_joinnextglobalwar", MafiaWarsJoinNextWar);
        actions.Add("battle_mafia_wars_match", MafiaWarsMatchBattle);
    }

    // The schedule and leagues of MafiaWars.txt (read at each request): key, value lines, and league/prize lines.
    Dictionary<string, string> mafiaWarsSettings;
    List<DEMafiaWarLeague> mafiaWarsLeagues;

    void LoadMafiaWarsSettings()
    {
        string path = Path.Combine(dataFolder, "MafiaWars.txt");
        if (!File.Exists(path))
            path = Path.Combine(AppContext.BaseDirectory, "MafiaWars.txt");
        mafiaWarsSettings = new Dictionary<string, string>();
        mafiaWarsLeagues = new List<DEMafiaWarLeague>();
        foreach (string line in File.ReadAllLines(path))
        {
            if (line.Length == 0 || line.StartsWith("#"))
                continue;
            string[] f = line.Split('\t');
            if (f[0] == "league")
                mafiaWarsLeagues.Add(new DEMafiaWarLeague(int.Parse(f[1]), f[2], f[3], int.Parse(f[4])));
            else if (f[0] == "prize")
                mafiaWarsLeagues.Find(l => l.id == int.Parse(f[1])).prizes.Add(new DEMafiaWarLeague.Prize
                {
                    ranking = int.Parse(f[2]),
                    currencyPrize = DECurrencyAmount.FromString(f[3]),
                    distributedAmongTopPlayers = int.Parse(f[4]),
                    mafiaReputationGain = int.Parse(f[5]),
                });
            else
                mafiaWarsSettings[f[0]] = f[1];
        }
    }

    TimeSpan MafiaWarsTime(string key)
    {
        return TimeSpan.Parse(mafiaWarsSettings[key], CultureInfo.InvariantCulture);
    }

    // The number of the war started last (-1 before the first), counted from firstWarStart every period.
    int CurrentMafiaWarNumber()
    {
        DateTime first = DateTime.Parse(mafiaWarsSettings["firstWarStart"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
        return ServerTime.now < first ? -1 : (int)((ServerTime.now - first).Ticks / MafiaWarsTime("period").Ticks);
    }

    // War number n (id n + 1) as kept, or as the schedule makes it; once started, its matches are made.
    MafiaWarRecord LoadMafiaWar(int warId)
    {
        if (warId <= 0)
            return null;
        MafiaWarRecord record = new MafiaWarRecord();
        DEObjectData kept = LoadKept("mafiawar_" + warId);
        if (kept.ContainsKey("war"))
        {
            record.war = DEMafiaWar.FromData(kept.GetData("war"));
            for (int i = 0; kept.ContainsKey("mafia" + i); i++)
                record.mafias.Add(DEMafiaWarMafia.FromData(kept.GetData("mafia" + i)));
            for (int i = 0; kept.ContainsKey("player" + i); i++)
                record.players.Add(DEMafiaWarPlayer.FromData(kept.GetData("player" + i)));
            for (int i = 0; kept.ContainsKey("match" + i); i++)
                record.matches.Add(DEMafiaWarMatch.FromData(kept.GetData("match" + i)));
        }
        else
        {
            DateTime first = DateTime.Parse(mafiaWarsSettings["firstWarStart"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
            record.war = new DEMafiaWar(warId, first.AddTicks((warId - 1) * MafiaWarsTime("period").Ticks),
                int.Parse(mafiaWarsSettings["rounds"]), MafiaWarsTime("roundDuration"));
            record.war.leagues.AddRange(mafiaWarsLeagues);
        }

        if (!record.war.clearedToStart && record.war.startDate <= ServerTime.now)
        {
            MakeMafiaWarMatches(record);
            record.war.clearedToStart = true;
            SaveMafiaWar(record);
        }
        UpdateMafiaWarScores(record);
        return record;
    }

    void SaveMafiaWar(MafiaWarRecord record)
    {
        DEObjectData kept = new DEObjectData();
        kept.SetData("war", record.war.ToData());
        for (int i = 0; i < record.mafias.Count; i++)
            kept.SetData("mafia" + i, record.mafias[i].ToData());
        for (int i = 0; i < record.players.Count; i++)
            kept.SetData("player" + i, record.players[i].ToData());
        for (int i = 0; i < record.matches.Count; i++)
            kept.SetData("match" + i, record.matches[i].ToData());
        SaveKept("mafiawar_" + record.war.id, kept);
    }

    // Each player of a mafia gets one match a round, against the players of the league's other mafias in turn.
    void MakeMafiaWarMatches(MafiaWarRecord record)
    {
        foreach (DEMafiaWarMafia mafia in record.mafias)
        {
            List<int> opponents = record.mafias.Where(m => m.leagueId == mafia.leagueId && m.groupId != mafia.groupId)
                .SelectMany(m => m.gameStateIds).ToList();
            for (int p = 0; opponents.Count > 0 && p < mafia.gameStateIds.Count; p++)
            {
                DEMafiaWarPlayer attacker = record.Player(mafia.gameStateIds[p]);
                for (int round = 0; round < record.war.rounds; round++)
                {
                    DEMafiaWarPlayer target = record.Player(opponents[(p + round) % opponents.Count]);
                    DEMafiaWarMatch match = new DEMafiaWarMatch(record.war.id * 10000 + record.matches.Count + 1,
                        attacker.gameStateId, target.gameStateId, record.war.id, mafia.leagueId);
                    match.round = round;
                    record.matches.Add(match);
                    attacker.AddOutgoingMatch(match.matchId);
                    target.AddIncomingMatch(match.matchId);
                    attacker.targetMatches++;
                }
            }
            mafia.totalRaids = record.matches.Count(m => mafia.gameStateIds.Contains(m.attackerId));
        }
    }

    // The scores as the matches give them: a player's raids and defences, a mafia's players, its place in its league.
    static void UpdateMafiaWarScores(MafiaWarRecord record)
    {
        foreach (DEMafiaWarPlayer player in record.players)
            player.score = record.matches.Where(m => m.attackerId == player.gameStateId).Sum(m => m.AttackerScore())
                + record.matches.Where(m => m.targetId == player.gameStateId).Sum(m => m.DefenderScore());
        foreach (DEMafiaWarMafia mafia in record.mafias)
        {
            mafia.score = record.players.Where(p => p.groupId == mafia.groupId).Sum(p => p.score);
            mafia.raidsDone = record.matches.Count(m => mafia.gameStateIds.Contains(m.attackerId) && m.IsDone());
        }
        foreach (IGrouping<int, DEMafiaWarMafia> league in record.mafias.GroupBy(m => m.leagueId))
        {
            List<DEMafiaWarMafia> ranked = league.OrderByDescending(m => m.score).ThenBy(m => m.groupId).ToList();
            for (int i = 0; i < ranked.Count; i++)
                ranked[i].ranking = i;
        }
    }

    // What every Mafia Wars view reads: the current and next wars and whether the player's mafia is in them.
    DEObjectData MafiaWarsStatus(DEObjectData request, out MafiaWarRecord current, out DEGameState town)
    {
        LoadMafiaWarsSettings();
        DEObjectData townData = LoadTown(request);
        town = townData != null ? DEGameState.FromData(townData) : null;
        int number = CurrentMafiaWarNumber();
        current = LoadMafiaWar(number + 1);
        MafiaWarRecord next = LoadMafiaWar(number + 2);

        DEObjectData response = new DEObjectData();
        if (current != null)
            response.SetData("currentWar", current.war.ToData());
        response.SetData("nextWar", next.war.ToData());
        response.SetBool("currentWarPlayerMafiaEnrolled", current != null && town != null && current.Mafia(town.groupId) != null);
        response.SetBool("nextWarPlayerMafiaEnrolled", town != null && next.Mafia(town.groupId) != null);
        return response;
    }

    // The war a view asks for: warId, or -1 for the current one.
    MafiaWarRecord RequestedMafiaWar(DEObjectData request, MafiaWarRecord current)
    {
        int warId = request.GetInt("warId", -1);
        return warId > 0 && (current == null || warId != current.war.id) ? LoadMafiaWar(warId) : current;
    }

    DEObjectData MafiaWarsOverview(DEObjectData request)
    {
        MafiaWarRecord current;
        DEGameState town;
        DEObjectData response = MafiaWarsStatus(request, out current, out town);
        MafiaWarRecord record = RequestedMafiaWar(request, current);
        if (record == null)
            return response;
        response.SetData("war", record.war.ToData());
        foreach (DEMafiaWarLeague league in record.war.leagues)
            AddMafiaWarLeague(response, record, league.id);
        AddRecentMafiaWarMatches(response, record);
        return response;
    }

    // league_<leagueId>_<j>: the league's mafias in the order of their ranking.
    static void AddMafiaWarLeague(DEObjectData response, MafiaWarRecord record, int leagueId)
    {
        List<DEMafiaWarMafia> ranked = record.mafias.Where(m => m.leagueId == leagueId).OrderBy(m => m.ranking).ToList();
        for (int j = 0; j < ranked.Count; j++)
            response.SetData("league_" + leagueId + "_" + j, ranked[j].ToData());
    }

    DEObjectData MafiaWarsLeague(DEObjectData request)
    {
        MafiaWarRecord current;
        DEGameState town;
        DEObjectData response = MafiaWarsStatus(request, out current, out town);
        MafiaWarRecord record = RequestedMafiaWar(request, current);
        if (record == null)
            return response;
        int leagueId = request.GetInt("leagueId", -1);
        if (request.GetString("action") == "mafia_wars_yourleague")
        {
            DEMafiaWarMafia own = town != null ? record.Mafia(town.groupId) : null;
            leagueId = own != null ? own.leagueId : -1;
        }
        response.SetData("war", record.war.ToData());
        response.SetInt("leagueId", leagueId);
        AddMafiaWarLeague(response, record, leagueId);
        return response;
    }

    DEObjectData MafiaWarsMafia(DEObjectData request)
    {
        MafiaWarRecord current;
        DEGameState town;
        DEObjectData response = MafiaWarsStatus(request, out current, out town);
        MafiaWarRecord record = RequestedMafiaWar(request, current);
        if (record == null)
            return response;
        int groupId = request.GetString("action") == "mafia_wars_yourmafia" ? (town != null ? town.groupId : -1) : request.GetInt("groupId");
        DEMafiaWarMafia mafia = record.Mafia(groupId);
        response.SetData("war", record.war.ToData());
        if (mafia == null)
            return response;
        response.SetData("mafia", mafia.ToData());
        List<DEMafiaWarPlayer> players = record.players.Where(p => p.groupId == groupId).OrderByDescending(p => p.score).ToList();
        for (int i = 0; i < players.Count; i++)
        {
            response.SetData("player_" + i, players[i].ToData());
            AddMafiaWarPlayerMatches(response, record, players[i]);
        }
        return response;
    }

    DEObjectData MafiaWarsYourRaids(DEObjectData request)
    {
        MafiaWarRecord current;
        DEGameState town;
        DEObjectData response = MafiaWarsStatus(request, out current, out town);
        DEMafiaWarPlayer self = current != null && town != null ? current.Player(town.worldId) : null;
        if (self != null)
        {
            response.SetData("self_0", self.ToData());
            AddMafiaWarPlayerMatches(response, current, self);
        }
        return response;
    }

    // match_<id> for each of the player's matches, and the names and icons of the player and their opponents.
    void AddMafiaWarPlayerMatches(DEObjectData response, MafiaWarRecord record, DEMafiaWarPlayer player)
    {
        AddMafiaWarPlayerName(response, player.gameStateId);
        foreach (DEMafiaWarMatch match in record.matches.Where(m => m.attackerId == player.gameStateId || m.targetId == player.gameStateId))
        {
            response.SetData("match_" + match.matchId, match.ToData());
            AddMafiaWarPlayerName(response, match.attackerId == player.gameStateId ? match.targetId : match.attackerId);
        }
    }

    void AddMafiaWarPlayerName(DEObjectData response, int gameStateId)
    {
        string key;
        DEObjectData townData = LoadOtherTown(gameStateId, out key);
        if (townData == null || response.ContainsKey("playername_" + gameStateId))
            return;
        PlayerSummary summary = PlayerSummaryOf(townData);
        response.SetString("playername_" + gameStateId, summary.playerName);
        if (summary.iconDescriptor != null)
            response.SetData("playericon_" + gameStateId, summary.iconDescriptor.ToData());
    }

    DEObjectData MafiaWarsRecentMatches(DEObjectData request)
    {
        MafiaWarRecord current;
        DEGameState town;
        DEObjectData response = MafiaWarsStatus(request, out current, out town);
        MafiaWarRecord record = RequestedMafiaWar(request, current);
        if (record != null)
            AddRecentMafiaWarMatches(response, record);
        return response;
    }

    // recentmatch_<i>: the matches raided last, newest first, with both players, their mafias' names and, for a
    // battle still running, liveBattleFrame_<battleId>.
    void AddRecentMafiaWarMatches(DEObjectData response, MafiaWarRecord record)
    {
        List<DEMafiaWarMatch> recent = record.matches.Where(m => m.battleId > 0).OrderByDescending(m => m.battleId).Take(3).ToList();
        for (int i = 0; i < recent.Count; i++)
        {
            DEMafiaWarMatch match = recent[i];
            response.SetData("recentmatch_" + i, match.ToData());
            foreach (int gameStateId in new[] { match.attackerId, match.targetId })
            {
                DEMafiaWarPlayer player = record.Player(gameStateId);
                response.SetData("player_" + gameStateId, player.ToData());
                response.SetString("groupName_" + player.groupId, record.Mafia(player.groupId).name);
                AddMafiaWarPlayerName(response, gameStateId);
            }
            DEObjectData battle = LoadBattle(match.battleId);
            if (battle != null && !battle.GetBool("ended"))
                response.SetInt("liveBattleFrame_" + match.battleId, Math.Max(1, battle.GetData("battleData").GetInt("liveBattleFrame")));
        }
    }

    // match_battleId_<matchId>: the battle of each asked match that is being fought now (0 for none).
    DEObjectData MafiaWarsLiveBattles(DEObjectData request)
    {
        MafiaWarRecord current;
        DEGameState town;
        MafiaWarsStatus(request, out current, out town);
        DEObjectData response = new DEObjectData();
        for (int i = 0; request.ContainsKey("matchId_" + i); i++)
        {
            int matchId = request.GetInt("matchId_" + i);
            MafiaWarRecord record = LoadMafiaWar(matchId / 10000);
            DEMafiaWarMatch match = record != null ? record.Match(matchId) : null;
            DEObjectData battle = match != null ? LoadBattle(match.battleId) : null;
            response.SetInt("match_battleId_" + matchId, battle != null && !battle.GetBool("ended") ? match.battleId : 0);
        }
        return response;
    }

    // A leader (or co-leader) enters the mafia into the next war, in the highest league its power reaches; a mafia of
    // fewer players than minNumberOfPlayers is refused.
    DEObjectData MafiaWarsJoinNextWar(DEObjectData request)
    {
        MafiaWarRecord current;
        DEGameState town;
        MafiaWarsStatus(request, out current, out town);
        MafiaWarRecord next = LoadMafiaWar(CurrentMafiaWarNumber() + 2);
        DEGroupState group = town != null ? AllMafias().Find(g => g.id == town.groupId) : null;

        DEObjectData response = new DEObjectData();
        int minNumberOfPlayers = int.Parse(mafiaWarsSettings["minNumberOfPlayers"]);
        if (group == null || !DEMafiaWar.HasAuthorityToJoinWar(town))
        {
            response.SetBool("success", false);
            return response;
        }
        if (group.playerSummaryList.count < minNumberOfPlayers)
        {
            response.SetBool("success", false);
            response.SetInt("minNumberOfPlayers", minNumberOfPlayers);
            return response;
        }

        if (next.Mafia(group.id) == null)
        {
            int power = group.CalcPowerFromSummaryList();
            DEMafiaWarLeague league = next.war.leagues.Where(l => l.requiredPower <= power).OrderByDescending(l => l.requiredPower).FirstOrDefault()
                ?? next.war.leagues.OrderBy(l => l.requiredPower).First();
            DEMafiaWarMafia mafia = new DEMafiaWarMafia(group.id, next.war.id, league.id);
            mafia.name = group.name;
            mafia.iconDescriptor = group.iconDescriptor;
            for (int i = 0; i < group.playerSummaryList.count; i++)
            {
                PlayerSummary member = group.playerSummaryList.GetAt(i);
                mafia.AddGameState(member.id);
                next.players.Add(new DEMafiaWarPlayer(member.id, next.war.id, group.id, member.power));
            }
            next.mafias.Add(mafia);
            SaveMafiaWar(next);
            Console.WriteLine("Mafia Wars: " + group.name + " joins war " + next.war.id + " in league " + league.id);
        }
        response.SetBool("success", true);
        return response;
    }

    // The player raids the target of one of their matches of the current war: unlocked, not yet done and not being
    // fought; answered as a raid.
    DEObjectData MafiaWarsMatchBattle(DEObjectData request)
    {
        MafiaWarRecord current;
        DEGameState town;
        MafiaWarsStatus(request, out current, out town);
        if (town == null)
            return null;
        DEMafiaWarMatch match = current != null && current.war.id == request.GetInt("warId") ? current.Match(request.GetInt("matchId")) : null;
        DEObjectData running = match != null ? LoadBattle(match.battleId) : null;
        if (match == null || match.attackerId != town.worldId || match.IsDone() || !current.war.isInProgress
            || !match.IsUnlocked(current.war) || (running != null && !running.GetBool("ended")))
        {
            DEObjectData refused = new DEObjectData();
            refused.SetBool("noValidTarget", true);
            return refused;
        }

        DEObjectData response = StartBattle(request, match.targetId, true);
        if (response != null && response.ContainsKey("battleId"))
        {
            match.battleId = response.GetInt("battleId");
            SaveMafiaWar(current);
            DEObjectData battle = LoadBattle(match.battleId);
            battle.SetInt("mafiaWarsMatchId", match.matchId);
            SaveBattle(battle);
        }
        return response;
    }

    // A match's battle has ended: its destruction is the match's result.
    partial void MafiaWarsBattleEnded(DEObjectData battle)
    {
        int matchId = battle.GetInt("mafiaWarsMatchId", 0);
        if (matchId <= 0)
            return;
        LoadMafiaWarsSettings();
        MafiaWarRecord record = LoadMafiaWar(matchId / 10000);
        DEMafiaWarMatch match = record.Match(matchId);
        match.destruction = DEBattleSummary.FromData(battle.GetData("summary")).percentageDestroyed;
        SaveMafiaWar(record);
        Console.WriteLine("Mafia Wars: match " + match.matchId + " ends with " + (int)(match.destruction * 100) + "% destroyed");
    }
}
