// The game server stand-in's leaderboards, searches, showdown tournament, referrals and device links, computed from
// the stored towns and what this part keeps (showdown entries, referral rewards claimed, link codes).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Priralin;

public partial class GameServer
{
    const int leaderboardLength = 100;
    const int searchResultsLength = 50;
    static readonly TimeSpan linkCodeLifetime = TimeSpan.FromMinutes(10);
    const string linkCodeLetters = "ABCDEFGHJKLMNPQRSTUVWXYZ";

    partial void AddLeaderboardActions()
    {
        actions.Add("top_players_1", TopPlayers);
        actions.Add("local_leaderboard", LocalLeaderboard);
        actions.Add("player_search", PlayerSearch);
        actions.Add("group_topgroups1", TopGroups);
        actions.Add("group_search", GroupSearch);
        actions.Add("tourney_top_players", TourneyTopPlayers);
        actions.Add("showdown_join", ShowdownJoin);
        actions.Add("tourney_switch_hoods", TourneySwitchHoods);
        actions.Add("player_referrals", PlayerReferrals);
        actions.Add("use_referral_code", UseReferralCode);
        actions.Add("request_link_code", RequestLinkCode);
        actions.Add("enter_link_code", EnterLinkCode);
    }

    // The players ranked by trophies, the skulls their rows show (then points), each with its place.
    List<PlayerSummary> RankedPlayers(IEnumerable<DEObjectData> towns)
    {
        List<PlayerSummary> ranked = towns.Select(PlayerSummaryOf)
            .OrderByDescending(p => p.totalTrophies).ThenByDescending(p => p.totalPoints).ThenBy(p => p.id).ToList();
        for (int i = 0; i < ranked.Count; i++)
            ranked[i].leaderboardPosition = i;
        return ranked;
    }

    // The top of a ranking, and the asking player's own place below it when it is further down.
    static DEObjectData Leaderboard(List<PlayerSummary> ranked, int worldId)
    {
        DataItemList<PlayerSummary> list = new DataItemList<PlayerSummary>();
        foreach (PlayerSummary player in ranked.Take(leaderboardLength))
            list.Add(player);
        PlayerSummary asker = ranked.Skip(leaderboardLength).FirstOrDefault(p => p.id == worldId);
        if (asker != null)
            list.Add(asker);
        return list.ToData();
    }

    DEObjectData TopPlayers(DEObjectData request)
    {
        if (LoadTown(request) == null)
            return null;
        return Leaderboard(RankedPlayers(AllTowns()), request.GetInt("worldId"));
    }

    // The players of the asking player's country: a town's own countryCode, else the one timecheck gives.
    DEObjectData LocalLeaderboard(DEObjectData request)
    {
        DEObjectData townData = LoadTown(request);
        if (townData == null)
            return null;
        string country = CountryOf(townData);
        return Leaderboard(RankedPlayers(AllTowns().Where(t => CountryOf(t) == country)), request.GetInt("worldId"));
    }

    static string CountryOf(DEObjectData townData)
    {
        return DEGameState.FromData(townData).countryCode ?? RegionInfo.CurrentRegion.TwoLetterISORegionName;
    }

    // The players whose name holds the search term, in their ranking order.
    DEObjectData PlayerSearch(DEObjectData request)
    {
        if (LoadTown(request) == null)
            return null;
        string term = request.GetString("searchTerm").Trim();
        DataItemList<PlayerSummary> list = new DataItemList<PlayerSummary>();
        if (term.Length > 0)
        {
            foreach (PlayerSummary player in RankedPlayers(AllTowns()).Where(p => p.playerName != null
                && p.playerName.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0).Take(searchResultsLength))
                list.Add(player);
        }
        DEObjectData response = list.ToData();
        response.SetBool("isPlayerList", true);
        return response;
    }

    // The mafias ranked by their trophies (then points), each with its place.
    List<GroupSummary> RankedMafias()
    {
        List<GroupSummary> ranked = AllMafias().Select(GroupSummaryOf)
            .OrderByDescending(g => g.totalTrophies).ThenByDescending(g => g.totalPoints).ThenBy(g => g.id).ToList();
        for (int i = 0; i < ranked.Count; i++)
            ranked[i].leaderboardPosition = i;
        return ranked;
    }

    static GroupSummary GroupSummaryOf(DEGroupState mafia)
    {
        GroupSummary summary = new GroupSummary();
        summary.id = mafia.id;
        summary.name = mafia.name;
        summary.iconDescriptor = mafia.iconDescriptor;
        summary.reputation = mafia.reputation;
        summary.totalTrophies = mafia.totalTrophies;
        foreach (PlayerSummary member in mafia.playerSummaryList.list)
        {
            summary.totalPoints += member.totalPoints;
            if (member.id == mafia.leaderGameStateId)
                summary.leaderName = member.playerName;
        }
        return summary;
    }

    // The top mafias, with the big heist (the mafias' tournament) of the running showdown season.
    DEObjectData TopGroups(DEObjectData request)
    {
        if (LoadTown(request) == null)
            return null;
        DataItemList<GroupSummary> list = new DataItemList<GroupSummary>();
        foreach (GroupSummary mafia in RankedMafias().Take(leaderboardLength))
            list.Add(mafia);

        ShowdownSeason season = ShowdownSeason.Load(dataFolder);
        DEObjectData response = list.ToData();
        response.SetDate("bigHeistEndDate", season.Current().endDate);
        response.SetString("bigHeistPrizes", season.bigHeistPrizes);
        response.SetInt("bigHeistTopPlayersToDividePrizesWith", season.bigHeistTopPlayersToDividePrizesWith);
        return response;
    }

    // The mafias whose name holds the search term, in their ranking order.
    DEObjectData GroupSearch(DEObjectData request)
    {
        if (LoadTown(request) == null)
            return null;
        string term = request.GetString("searchTerm").Trim();
        DataItemList<GroupSummary> list = new DataItemList<GroupSummary>();
        if (term.Length > 0)
        {
            foreach (GroupSummary mafia in RankedMafias().Where(g => g.name != null
                && g.name.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0).Take(searchResultsLength))
                list.Add(mafia);
        }
        DEObjectData response = list.ToData();
        response.SetBool("isPlayerList", false);
        return response;
    }

    // The showdown players of one hood of one arena (-1, -1: the asking player's own, or where joining would put them).
    DEObjectData TourneyTopPlayers(DEObjectData request)
    {
        DEObjectData townData = LoadTown(request);
        if (townData == null)
            return null;
        return ShowdownAnswer(DEGameState.FromData(townData), request.GetInt("hoodId"), request.GetInt("arenaId"), false);
    }

    // Joins the running season in the arena of the player's power (paying what it costs to join), in the hood of that
    // arena with the fewest players; a player already in, or who can't join, gets the standings unchanged.
    DEObjectData ShowdownJoin(DEObjectData request)
    {
        DEObjectData townData = LoadTown(request);
        if (townData == null)
            return null;
        DEGameState town = DEGameState.FromData(townData);
        ShowdownSeason season = ShowdownSeason.Load(dataFolder);
        DEShowdown tourney = season.Current();
        DEObjectData entries = ShowdownEntries(tourney);
        int power = town.CalcBestAttainedDefense();

        bool joined = false;
        DEShowdownArena arena = season.ArenaForPower(power);
        if (EntryOf(entries, town.worldId) == null && tourney.PlayersCanJoin() && power >= season.minPower
            && town.DeductCurrency(arena.GetCostToJoin(), "join_showdown", "join_showdown"))
        {
            DEShowdownHood hood = season.hoods.OrderBy(h => Entries(entries).Count(e => e.GetInt("arenaId") == arena.id
                && e.GetInt("hoodId") == h.id)).First();
            DEObjectData entry = new DEObjectData();
            entry.SetInt("worldId", town.worldId);
            entry.SetInt("arenaId", arena.id);
            entry.SetInt("hoodId", hood.id);
            entry.SetDate("joined", ServerTime.now);
            entries.SetData(entries.GetInt("count").ToString(), entry);
            entries.SetInt("count", entries.GetInt("count") + 1);
            SaveKept("showdown", entries);
            SaveTown(town.worldId, request.GetString("playerKey"), town.ToData());
            Console.WriteLine("showdown_join: world " + town.worldId + " in arena " + arena.id + ", hood " + hood.id);
            joined = true;
        }
        return ShowdownAnswer(town, -1, -1, joined);
    }

    // Moves a player of the running season to another hood of their arena.
    DEObjectData TourneySwitchHoods(DEObjectData request)
    {
        if (LoadTown(request) == null)
            return null;
        ShowdownSeason season = ShowdownSeason.Load(dataFolder);
        DEObjectData entries = ShowdownEntries(season.Current());
        DEObjectData entry = EntryOf(entries, request.GetInt("worldId"));
        int hoodId = request.GetInt("hoodId");

        DEObjectData response = new DEObjectData();
        if (entry != null && season.hoods.Any(h => h.id == hoodId))
        {
            entry.SetInt("hoodId", hoodId);
            SaveKept("showdown", entries);
            response.SetString("status", "OK");
        }
        else
        {
            response.SetString("status", "failed");
        }
        return response;
    }

    DEObjectData ShowdownAnswer(DEGameState town, int hoodId, int arenaId, bool justJoined)
    {
        ShowdownSeason season = ShowdownSeason.Load(dataFolder);
        DEShowdown tourney = season.Current();
        DEObjectData entries = ShowdownEntries(tourney);
        DEObjectData own = EntryOf(entries, town.worldId);
        DEShowdownArena targetArena = season.ArenaForPower(town.CalcBestAttainedDefense());

        DEShowdownArena arena = season.arenas.FirstOrDefault(a => a.id == arenaId)
            ?? season.arenas.FirstOrDefault(a => own != null && a.id == own.GetInt("arenaId")) ?? targetArena;
        DEShowdownHood hood = season.hoods.FirstOrDefault(h => h.id == hoodId)
            ?? season.hoods.FirstOrDefault(h => own != null && h.id == own.GetInt("hoodId")) ?? season.hoods[0];

        List<PlayerSummary> players = new List<PlayerSummary>();
        foreach (DEObjectData entry in Entries(entries))
        {
            string key;
            DEObjectData player = entry.GetInt("arenaId") == arena.id && entry.GetInt("hoodId") == hood.id
                ? LoadOtherTown(entry.GetInt("worldId"), out key) : null;
            if (player == null)
                continue;
            PlayerSummary summary = PlayerSummaryOf(player);
            summary.totalPoints = ShowdownSkulls(entry, tourney);
            players.Add(summary);
        }
        players = players.OrderByDescending(p => p.totalPoints).ThenBy(p => p.id).ToList();
        DataItemList<PlayerSummary> list = new DataItemList<PlayerSummary>();
        for (int i = 0; i < players.Count; i++)
        {
            players[i].leaderboardPosition = i;
            list.Add(players[i]);
        }

        DEObjectData tourneyData = new DEObjectData();
        tourneyData.SetData("tourney", DEObjectData.ToObjectData(tourney));
        tourneyData.SetData("arena", DEObjectData.ToObjectData(arena));
        tourneyData.SetData("hood", DEObjectData.ToObjectData(hood));
        for (int i = 0; i < season.hoods.Count; i++)
            tourneyData.SetData("hood" + i, DEObjectData.ToObjectData(season.hoods[i]));
        for (int i = 0; i < season.arenas.Count; i++)
            tourneyData.SetData("arena" + i, DEObjectData.ToObjectData(season.arenas[i]));

        DEObjectData response = list.ToData();
        response.SetData("tourneyData", tourneyData);
        response.SetInt("playersHoodId", own != null ? own.GetInt("hoodId") : -1);
        response.SetInt("playersArenaId", own != null ? own.GetInt("arenaId") : -1);
        response.SetBool("justJoined", justJoined);
        if (own == null && town.CalcBestAttainedDefense() >= season.minPower)
            response.SetBytes("targetArena", DESerializer.ToBytes(targetArena));
        response.SetDate("shieldExpiry", town.shieldExpiresOn);
        response.SetInt("requiredPower", season.RequiredPower(arena));
        return response;
    }

    // A showdown player's skulls: the season's starting skulls and what their showdown raids since joining won or
    // lost (the battles part keeps each raid's summary).
    int ShowdownSkulls(DEObjectData entry, DEShowdown tourney)
    {
        int skulls = tourney.startingSkulls;
        foreach (DEObjectData line in BattleIndexEntries())
        {
            if (line.GetInt("attackerId") != entry.GetInt("worldId") || !line.GetBool("hasSummary")
                || line.GetDate("startTime") < entry.GetDate("joined"))
                continue;
            DEObjectData battle = LoadBattle(line.GetInt("battleId"));
            if (battle != null && battle.GetBool("isShowdownRaid"))
                skulls += DEBattleSummary.FromData(battle.GetData("summary")).attackersPointChange;
        }
        return skulls;
    }

    // The entries of the running season ("0".."count-1", one a player: worldId, arenaId, hoodId, the date they
    // joined); a new season starts empty.
    DEObjectData ShowdownEntries(DEShowdown tourney)
    {
        DEObjectData entries = LoadKept("showdown");
        if (entries.GetInt("seasonNumber") != tourney.seasonNumber)
        {
            entries = new DEObjectData();
            entries.SetInt("seasonNumber", tourney.seasonNumber);
        }
        return entries;
    }

    static IEnumerable<DEObjectData> Entries(DEObjectData entries)
    {
        for (int i = 0; i < entries.GetInt("count"); i++)
            yield return entries.GetData(i.ToString());
    }

    static DEObjectData EntryOf(DEObjectData entries, int worldId)
    {
        return Entries(entries).FirstOrDefault(e => e.GetInt("worldId") == worldId);
    }

    // The players who entered this player's referral code, with the mansion level of the last reward collected.
    DEObjectData PlayerReferrals(DEObjectData request)
    {
        if (LoadTown(request) == null)
            return null;
        int worldId = request.GetInt("worldId");
        DEObjectData claims = LoadKept("referrals");
        DataItemList<PlayerSummary> list = new DataItemList<PlayerSummary>();
        foreach (DEObjectData townData in AllTowns())
        {
            DEGameState town = DEGameState.FromData(townData);
            if (!IsReferredBy(town, worldId))
                continue;
            PlayerSummary referred = PlayerSummaryOf(townData);
            referred.referralLastClaimedMansionLevel = claims.GetInt(ClaimKey(worldId, town.worldId), -1);
            list.Add(referred);
        }
        return list.ToData();
    }

    static bool IsReferredBy(DEGameState town, int referrerId)
    {
        string code = town.referralCodeUsed;
        return code != null && code != DEReferralCode.NO_REFERRAL_CODE_USED && DEReferralCode.InverseTransform(code) == referrerId;
    }

    static string ClaimKey(int referrerId, int referredId)
    {
        return referrerId + "_" + referredId;
    }

    // The code a new player enters in the tutorial: another stored player's referral code, or none ("* No referral
    // code used *"); it is kept in the player's town. An unknown code, the player's own, a promo code (the stand-in
    // has none) or a second code is refused with the text the client shows.
    DEObjectData UseReferralCode(DEObjectData request)
    {
        DEObjectData townData = LoadTown(request);
        if (townData == null)
            return null;
        DEGameState town = DEGameState.FromData(townData);
        string code = request.GetString("code").Trim();

        bool known = code == DEReferralCode.NO_REFERRAL_CODE_USED;
        if (!known && DEReferralCode.IsValidReferralCode(code))
        {
            string key;
            int referrerId = DEReferralCode.InverseTransform(code);
            known = referrerId != town.worldId && LoadOtherTown(referrerId, out key) != null;
        }

        DEObjectData response = new DEObjectData();
        if (known && string.IsNullOrEmpty(town.referralCodeUsed))
        {
            town.referralCodeUsed = code;
            SaveTown(town.worldId, request.GetString("playerKey"), town.ToData());
            Console.WriteLine("use_referral_code: world " + town.worldId + " used " + code);
            response.SetString("error_message_text_id", null);
        }
        else
        {
            response.SetString("error_message_text_id", "invalid_referral_code");
        }
        return response;
    }

    // A collect_referral_reward command (edit_action) is applied only when the referred player (referralId) entered
    // this player's code, has the mansion level of the next reward not yet collected, and the command asks exactly
    // that reward; then that level is kept as collected. Other commands pass unchanged.
    partial void CheckReferralRewards(DEGameState town, DEObjectData editRequest)
    {
        DEObjectData commands = editRequest.GetData("data");
        if (commands == null)
            return;
        DEObjectData claims = null;
        List<DEObjectData> kept = new List<DEObjectData>();
        for (int i = 0; commands.ContainsKey(i.ToString()); i++)
        {
            DEObjectData command = commands.GetData(i.ToString());
            if (command.GetString("id") == "collect_referral_reward")
            {
                claims = claims ?? LoadKept("referrals");
                if (!ClaimReferralReward(town.worldId, command, claims))
                {
                    Console.WriteLine("collect_referral_reward refused: world " + town.worldId + ", referral " + command.GetInt("referralId"));
                    continue;
                }
            }
            kept.Add(command);
        }
        if (claims != null)
            SaveKept("referrals", claims);

        DEObjectData checkedCommands = new DEObjectData();
        for (int i = 0; i < kept.Count; i++)
            checkedCommands.SetData(i.ToString(), kept[i]);
        editRequest.SetData("data", checkedCommands);
    }

    bool ClaimReferralReward(int referrerId, DEObjectData command, DEObjectData claims)
    {
        string key;
        DEObjectData referredData = LoadOtherTown(command.GetInt("referralId"), out key);
        DEGameState referred = DEGameState.FromData(referredData);
        if (referred == null || !IsReferredBy(referred, referrerId))
            return false;

        string claimKey = ClaimKey(referrerId, referred.worldId);
        Pair<int, DECurrencyAmount> next = DEReferralRewards.GetNextReward(claims.GetInt(claimKey, -1));
        DEObject_Mansion mansion = referred.RetrieveFirst<DEObject_Mansion>();
        DECurrencyAmount asked = DEObjectDataExtensions.GetCurrency(command, "currency");
        if (next == null || mansion == null || mansion.level < next.first || asked == null
            || asked.currencyType != next.second.currencyType || asked.amount != next.second.amount)
            return false;

        claims.SetInt(claimKey, next.first);
        return true;
    }

    // A code (12 letters, valid for a while) that moves this player's town to another device.
    DEObjectData RequestLinkCode(DEObjectData request)
    {
        DEObjectData response = new DEObjectData();
        if (LoadTown(request) == null)
            return null;
        int worldId = request.GetInt("worldId");
        if (request.GetInt("gameStateId") != worldId)
            return response;

        DEObjectData codes = LoadKept("linkcodes");
        Random random = new Random();
        char[] letters = new char[12];
        for (int i = 0; i < letters.Length; i++)
            letters[i] = linkCodeLetters[random.Next(linkCodeLetters.Length)];
        string code = new string(letters);

        DEObjectData link = new DEObjectData();
        link.SetInt("worldId", worldId);
        link.SetDate("expirationTime", ServerTime.now.Add(linkCodeLifetime));
        codes.SetData(code, link);
        SaveKept("linkcodes", codes);

        response.SetString("linkCode", code.Substring(0, 4) + " " + code.Substring(4, 4) + " " + code.Substring(8, 4));
        response.SetDate("expirationTime", link.GetDate("expirationTime"));
        return response;
    }

    // The player a link code was given to, with the key that makes the entering device theirs; an unknown or expired
    // code gets an empty answer (the client says the code is invalid). A code links once.
    DEObjectData EnterLinkCode(DEObjectData request)
    {
        DEObjectData response = new DEObjectData();
        if (LoadTown(request) == null)
            return null;
        string code = request.GetString("linkCode").Replace(" ", string.Empty).ToUpperInvariant();
        DEObjectData codes = LoadKept("linkcodes");
        DEObjectData link = codes.GetData(code);
        if (link == null || link.GetDate("expirationTime") <= ServerTime.now)
            return response;

        string playerKey;
        DEGameState town = DEGameState.FromData(LoadOtherTown(link.GetInt("worldId"), out playerKey));
        if (town == null)
            return response;
        codes.RemoveKey(code);
        SaveKept("linkcodes", codes);

        response.SetString("playerKey", playerKey);
        response.SetInt("gameStateId", town.worldId);
        response.SetString("playerName", town.playerName);
        response.SetString("mafiaName", town.groupName);
        Console.WriteLine("enter_link_code: world " + town.worldId + " linked to another device");
        return response;
    }
}
