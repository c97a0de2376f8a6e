// Stands in for the game's server (game.aspx): answers the client's protocol over HTTP on 127.0.0.1 with the
// game's own DEObjectData, RSA, RC4 and DEGameState classes. Each player's town is kept in a file under the data
// folder (town_<worldId>.txt: the player key, then the town as base64 DEObjectData).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using Priralin;

// The actions of each part of the game (battles, chat and mafias, ...) are added in its own file of this class.
public partial class GameServer
{
    const int firstWorldId = 1000; // above the single-player level ids
    const int startingGold = 500;
    const string bundlePath = "/spreadsheets.bundle";

    class Session
    {
        public System.Security.Cryptography.RSAParameters privateKey;
        public RC4 serverRC4;
        public RC4 clientRC4;
        public int lastRequestIndex = -1;
        public byte[] lastResponse;
    }

    readonly int port;
    readonly string dataFolder;
    readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
    readonly Dictionary<string, Func<DEObjectData, DEObjectData>> actions;
    DEGameSettings settings;
    byte[] spreadsheetBundle;
    int clientGameVersion;

    public GameServer(int port, string dataFolder)
    {
        this.port = port;
        this.dataFolder = dataFolder;
        actions = new Dictionary<string, Func<DEObjectData, DEObjectData>>
        {
            { "new_game", NewGame },
            { "server_status", ServerStatus },
            { "timecheck", TimeCheck },
            { "retrieve_for_editing", RetrieveForEditing },
            { "edit_action", EditAction },
            { "retrieve_for_visit", RetrieveForVisit },
            { "throw_remote_party", ThrowRemoteParty },
            { "cloak_remote_structure", CloakRemoteStructure },
            { "cloak_all_remote_structures", CloakAllRemoteStructures },
            { "player_name_available", PlayerNameAvailable },
            { "request_messages", RequestMessages },
            { "user_offline", UserOffline },
        };
        AddBattleActions();
        AddSinglePlayerActions();
        AddLeaderboardActions();
        AddCityPlannerActions();
        AddChatAndMafiaActions();
        AddMafiaWarsActions();
        AddItemActions();
    }

    partial void AddBattleActions();
    partial void AddSinglePlayerActions();
    partial void AddLeaderboardActions();
    partial void AddCityPlannerActions();
    partial void AddChatAndMafiaActions();
    partial void AddMafiaWarsActions();
    partial void AddItemActions();
    partial void CheckReferralRewards(DEGameState town, DEObjectData editRequest);

    public void Run()
    {
        Directory.CreateDirectory(dataFolder);

        // The game systems that town processing uses, set up as Game.Start does.
        ServerTime.InitServerDateTime(DateTime.UtcNow);
        Middleware.InitSpreadsheetSystem();
        Spreadsheet.loadStringFromResource = DERemoteSpreadsheets.LoadStringFromResource;
        settings = LoadSettings();
        DE.InitSettings(settings);
        DEFrameworkBindings.Init();
        RenderObjectManager.enabled = false; // nothing is drawn or played here (removing a removable places an effect)
        AudioManager.enabled = false;
        DEBootProcess.RegisterAtlases(); // the map the battle's objects draw on, as the boot, Game and Map set it up (a toucan marks its target there)
        UISystem.RegisterConfig("UI/MapUI");
        Map.mapRoot = UISystem.CreateControl<UIControl_DrawCall>("mapDrawCall");
        spreadsheetBundle = BuildSpreadsheetBundle();

        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine("Game server stand-in on http://127.0.0.1:" + port + "/, towns in " + dataFolder);

        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            int status = 200;
            byte[] body;
            try
            {
                ServerTime.Update();
                body = Handle(context.Request, ref status);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                status = 500;
                body = Encoding.UTF8.GetBytes(e.Message);
            }
            context.Response.StatusCode = status;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }

    byte[] Handle(HttpListenerRequest request, ref int status)
    {
        if (request.Url.AbsolutePath == bundlePath)
            return spreadsheetBundle;

        if (request.QueryString["lb_cmd"] == "get")
        {
            int.TryParse(request.QueryString["gameVersion"], out clientGameVersion);
            return Encoding.UTF8.GetBytes("127.0.0.1:" + port);
        }

        DEObjectData payload = ReadPayload(request);
        if (payload == null)
            return Refuse(ref status, 400, "unreadable request");

        if (payload.ContainsKey(DESessionIds.newSessionIdentifier))
            return NewSession(payload.GetData(DESessionIds.newSessionIdentifier)).ToBytes();

        Session session;
        if (!sessions.TryGetValue(payload.GetString(DESessionIds.sessionIdIdentifier), out session))
            return Refuse(ref status, 403, "unknown session");

        if (payload.ContainsKey("____CR-4"))
        {
            DEObjectData secret = RSA.DecryptFromTransferrableData(payload.GetData("____CR-4"), session.privateKey);
            session.clientRC4 = new RC4(secret.GetString("rc4Secret"));
            DEObjectData ok = new DEObjectData();
            ok.SetString("status", "ok");
            return ok.ToBytes();
        }

        // A re-sent request (the client timed out) gets the answer it missed.
        int requestIndex = payload.GetInt("requestIndex");
        if (requestIndex == session.lastRequestIndex)
            return session.lastResponse;

        string checksum;
        DEObjectData inner = session.clientRC4 != null ? session.clientRC4.DecodeWithChecksum(payload.GetData("E"), out checksum, -1) : null;
        if (inner == null)
            return Refuse(ref status, 400, "request refused: not encoded with this session's secret");

        string action = inner.GetString("action");
        Func<DEObjectData, DEObjectData> answer;
        DEObjectData response;
        if (actions.TryGetValue(action, out answer))
        {
            response = answer(inner);
            if (response == null)
                return Refuse(ref status, 403, "wrong player key for world " + inner.GetInt("worldId"));
        }
        else
        {
            Console.WriteLine("Action not answered yet: " + action);
            response = new DEObjectData();
        }

        session.lastRequestIndex = requestIndex;
        session.lastResponse = session.serverRC4.EncodeWithChecksum(response, -1, requestIndex).ToBytes();
        return session.lastResponse;
    }

    static byte[] Refuse(ref int status, int code, string reason)
    {
        Console.WriteLine("Refused: " + reason);
        status = code;
        return Encoding.UTF8.GetBytes(reason);
    }

    // The DEObjectData in the multipart field "d" that MWWW posts.
    static DEObjectData ReadPayload(HttpListenerRequest request)
    {
        byte[] body;
        using (MemoryStream stream = new MemoryStream())
        {
            request.InputStream.CopyTo(stream);
            body = stream.ToArray();
        }

        string contentType = request.ContentType ?? "";
        int boundaryAt = contentType.IndexOf("boundary=", StringComparison.Ordinal);
        if (boundaryAt < 0)
            return null;
        string boundary = contentType.Substring(boundaryAt + 9).Trim('"');

        string text = Encoding.Latin1.GetString(body);
        int start = text.IndexOf("\r\n\r\n", StringComparison.Ordinal) + 4;
        int end = text.LastIndexOf("\r\n--" + boundary + "--", StringComparison.Ordinal);
        if (start < 4 || end <= start)
            return null;

        byte[] payload = new byte[end - start];
        Array.Copy(body, start, payload, 0, payload.Length);
        return DEObjectData.FromBytes(payload);
    }

    // Answers the client's public key with this session's secret and id and the server's public key.
    DEObjectData NewSession(DEObjectData clientPublicKey)
    {
        DEObjectData serverPublicKey;
        Session session = new Session();
        RSA.GenerateKeyPair(1024, out serverPublicKey, out session.privateKey);

        string rc4Secret = RC4.CreateSecret(204);
        string sessionId = RC4.CreateSecret(32);
        session.serverRC4 = new RC4(rc4Secret);
        sessions[sessionId] = session;

        DEObjectData info = new DEObjectData();
        info.SetString("rc4Secret", rc4Secret);
        info.SetString("sessionId", sessionId);
        info.SetData("publicRSA", serverPublicKey);
        return RSA.EncryptToTransferrableData(info, clientPublicKey, -1);
    }

    DEObjectData NewGame(DEObjectData request)
    {
        int worldId = firstWorldId;
        while (File.Exists(TownPath(worldId)))
            worldId++;
        string playerKey = RC4.CreateSecret(32);
        SaveTown(worldId, playerKey, NewTown(worldId));

        DEObjectData response = new DEObjectData();
        response.SetInt("worldId", worldId);
        response.SetString("playerKey", playerKey);
        response.SetBool("isPlayersFirstSession", true);
        return response;
    }

    DEObjectData ServerStatus(DEObjectData request)
    {
        DEObjectData response = storeUrls.GetCopy();
        response.SetBool("maintenance", settings.maintenanceMode);
        int newest = Math.Max(newestGameVersion, settings.minimumSupportedClientVersion);
        response.SetInt("gameVersion", newest > 0 ? newest : clientGameVersion);
        response.SetInt("minimumSupportedClientVersion", settings.minimumSupportedClientVersion);
        response.SetString("spreadsheet_android", "http://127.0.0.1:" + port + bundlePath);
        response.SetString("spreadsheet_crc_android", Crc32(spreadsheetBundle).ToString(CultureInfo.InvariantCulture));
        return response;
    }

    DEObjectData TimeCheck(DEObjectData request)
    {
        DEObjectData response = new DEObjectData();
        response.SetDate("serverDateTime", ServerTime.now);
        response.SetData("gameSettings_new", settings.ToData());
        response.SetData("abtestdata", abTests);
        response.SetString("countryCode", RegionInfo.CurrentRegion.TwoLetterISORegionName);
        return response;
    }

    DEObjectData RetrieveForEditing(DEObjectData request)
    {
        if (LoadTown(request) != null)
            EndAbandonedBattles(request.GetInt("worldId")); // a battle the player left ends first: home comes after it
        GiveOfferAndRemovable(request);
        return LoadTown(request);
    }

    partial void GiveOfferAndRemovable(DEObjectData request);

    // Applies the batched commands to the stored town the way the client applied them.
    DEObjectData EditAction(DEObjectData request)
    {
        DEObjectData townData = LoadTown(request);
        if (townData == null)
            return null;

        DEGameState town = DEGameState.FromData(townData);
        CheckReferralRewards(town, request);
        if (!town.ProcessMessages(request.GetData("data")))
            Console.WriteLine("edit_action: not every command applied to world " + town.worldId);
        town.Update(); // as the client's next frame does: objects the commands created join the town
        SaveTown(town.worldId, request.GetString("playerKey"), town.ToData());

        DEObjectData response = new DEObjectData();
        response.SetData("currencySummary", town.CreateCurrencySummary());
        return response;
    }

    // Another player's stored town as retrieve_for_editing gives it; an unknown id gets an empty answer (no town).
    DEObjectData RetrieveForVisit(DEObjectData request)
    {
        string playerKey;
        DEObjectData townData = LoadOtherTown(request.GetInt("targetGameStateId"), out playerKey);
        return townData ?? new DEObjectData();
    }

    // The visitor pays half the building's party cost (as the visit screen's party button shows); the party starts in the visited town.
    DEObjectData ThrowRemoteParty(DEObjectData request)
    {
        return RemoteAction(request, target =>
        {
            DEObject_UnitStorage building = target.RetrieveObject(request.GetInt("objectId")) as DEObject_UnitStorage;
            return building != null && !building.isThereAPartyGoingOn && !building.upgrading
                ? DECurrencyAmount.Create(building.costToThrowParty.currencyType, building.costToThrowParty.amount / 2) : null;
        }, stats => stats.partiesThrownForOthers++);
    }

    // The visitor pays one structure's cloaking; that structure of the visited town is cloaked.
    DEObjectData CloakRemoteStructure(DEObjectData request)
    {
        return RemoteAction(request, target =>
        {
            DEObject_Structure structure = target.RetrieveObject(request.GetInt("objectId")) as DEObject_Structure;
            return structure != null && structure.isCloakable && !structure.isCloaked && structure.hitPoints > 0f
                ? DECurrencyAmount.FromString(DE.settings.cloaking_SingleStructureCost) : null;
        }, stats => stats.structuresCloakedForOthers++);
    }

    // The visitor pays one structure's cloaking for each cloakable structure not yet cloaked; all get cloaked.
    DEObjectData CloakAllRemoteStructures(DEObjectData request)
    {
        int cloakableCount = 0;
        return RemoteAction(request, target =>
        {
            for (int i = 0; i < target.ObjectCount(); i++)
            {
                DEObject_Structure structure = target.GetObjectByIndex(i) as DEObject_Structure;
                if (structure != null && structure.isCloakable && !structure.isCloaked)
                    cloakableCount++;
            }
            DECurrencyAmount single = DECurrencyAmount.FromString(DE.settings.cloaking_SingleStructureCost);
            return cloakableCount > 0 ? DECurrencyAmount.Create(single.currencyType, single.amount * cloakableCount) : null;
        }, stats => stats.structuresCloakedForOthers += cloakableCount);
    }

    // The visitor pays what the action costs in the town targetGameStateId (null: it can't be done there), then the
    // request is processed by that town as the message it is (its id names the change) and counted in the visitor's
    // stats; both towns are stored.
    DEObjectData RemoteAction(DEObjectData request, Func<DEGameState, DECurrencyAmount> cost, Action<DEGameStats1> count)
    {
        DEObjectData visitorData = LoadTown(request);
        if (visitorData == null)
            return null;

        string targetKey;
        DEObjectData targetData = LoadOtherTown(request.GetInt("targetGameStateId"), out targetKey);
        DEGameState visitor = DEGameState.FromData(visitorData);
        DEGameState target = DEGameState.FromData(targetData);

        DECurrencyAmount price = target != null && target.worldId != visitor.worldId ? cost(target) : null;

        DEObjectData response = new DEObjectData();
        if (price != null && visitor.DeductCurrency(price, request.GetString("action"), "another_city") && target.ProcessMessage(request))
        {
            count(visitor.gameStats1);
            SaveTown(visitor.worldId, request.GetString("playerKey"), visitor.ToData());
            SaveTown(target.worldId, targetKey, target.ToData());
            Console.WriteLine(request.GetString("action") + ": " + request.GetString("actorName") + " in world " + target.worldId);
            response.SetString("status", "OK");
        }
        else
        {
            response.SetString("status", "failed");
        }
        return response;
    }

    // A name is available when no other player's stored town has it (the client checks its length, characters and
    // vulgarity itself and trims it before asking).
    DEObjectData PlayerNameAvailable(DEObjectData request)
    {
        string playerName = request.GetString("playerName");
        bool available = true;
        foreach (DEObjectData town in AllTowns())
        {
            if (town.GetInt("worldId") != request.GetInt("worldId") && town.GetString("playerName", null) == playerName)
                available = false;
        }

        DEObjectData response = new DEObjectData();
        response.SetBool("available", available);
        return response;
    }

    // The messages pushed to the polling player ("0".."n", each with its messageType): from the battles part (a
    // live battle against this player) and the chat and mafia part (what other players sent this player).
    DEObjectData RequestMessages(DEObjectData request)
    {
        List<DEObjectData> messages = new List<DEObjectData>();
        AddBattleMessages(request, messages);
        AddPlayerMessages(request, messages);

        DEObjectData response = new DEObjectData();
        response.SetInt("lastSentId", request.GetInt("lastSentId"));
        response.SetDate("toTime", ServerTime.now);
        for (int i = 0; i < messages.Count; i++)
            response.SetData(i.ToString(), messages[i]);
        return response;
    }

    partial void AddBattleMessages(DEObjectData request, List<DEObjectData> messages);
    partial void AddPlayerMessages(DEObjectData request, List<DEObjectData> messages);

    DEObjectData UserOffline(DEObjectData request)
    {
        Console.WriteLine("Player " + request.GetInt("worldId") + " went offline");
        return new DEObjectData();
    }

    string TownPath(int worldId)
    {
        return Path.Combine(dataFolder, "town_" + worldId + ".txt");
    }

    // A new player's town: the game's default state, with what the client reads of every home town: a level-1
    // mansion (it sets how many of each building may stand), a house for the tutorial's first crew, a hutch (the
    // building co: one builder, so one structure built or upgraded at a time), a road along the mansion that both
    // stand beside (a structure works only when a road joins it to the mansion), and a record for each
    // single-player level, the loot its town holds (kept by the server; the tutorial reads the first ones). The player starts with the
    // mansion's vault full of cash (bad blue needs a warehouse), and some gold: the tutorial builds a law office,
    // bails out its crew and finishes both now with gold.
    static DEObjectData NewTown(int worldId)
    {
        DEGameState town = DEDefaultGameState.Create();
        town.worldId = worldId;
        town.totalTrophies = town.totalPoints; // the skulls the client shows start as the game's points do
        DEObject_Storage mansion = AddStructure(town, "mansion", new UnityEngine.Vector2(25, 25)) as DEObject_Storage;
        AddStructure(town, "house", new UnityEngine.Vector2(25.5f, 19.5f));
        AddStructure(town, "hutch", new UnityEngine.Vector2(20.5f, 19.5f));
        for (int x = 19; x <= 27; x++)
            AddStructure(town, "connection", new UnityEngine.Vector2(x + 0.5f, 21.5f));
        mansion.Deposit(DECurrencyType.Cash, mansion.GetMaxStorage(DECurrencyType.Cash));
        AddFirstRemovables(town);
        town.GiveGold(startingGold, "new_game", "new_game");
        town.gameStats.singlePlayerLevelInfo = new DESinglePlayerLevelInfo[DESinglePlayerLevelInfo.maxSinglePlayerLevels];
        for (int i = 0; i < town.gameStats.singlePlayerLevelInfo.Length; i++)
            town.gameStats.singlePlayerLevelInfo[i] = NewSinglePlayerLevelInfo(i);
        town.Update();
        return town.ToData();
    }

    public static DEObject_Structure AddStructure(DEGameState town, string objectTypeId, UnityEngine.Vector2 position)
    {
        DEObject_Structure structure = DEObjectFactory.Create<DEObject_Structure>(objectTypeId);
        structure.level = 1;
        structure.id = town.NextFixedObjectId();
        town.AddObject(structure);
        structure.SetPosition(position);
        structure.SetHitpoints(structure.CalcMaxHitPoints());
        return structure;
    }

    // The requesting player's stored town (a new one if it has none), or null when the player key is not theirs.
    DEObjectData LoadTown(DEObjectData request)
    {
        int worldId = request.GetInt("worldId");
        string playerKey = request.GetString("playerKey");
        string path = TownPath(worldId);
        if (!File.Exists(path))
            SaveTown(worldId, playerKey, NewTown(worldId));

        string[] lines = File.ReadAllLines(path);
        return lines[0] == playerKey ? DEObjectData.FromString(lines[1]) : null;
    }

    // Any player's stored town and its player key, or null when there is no such town.
    DEObjectData LoadOtherTown(int worldId, out string playerKey)
    {
        playerKey = null;
        string path = TownPath(worldId);
        if (!File.Exists(path))
            return null;

        string[] lines = File.ReadAllLines(path);
        playerKey = lines[0];
        return DEObjectData.FromString(lines[1]);
    }

    void SaveTown(int worldId, string playerKey, DEObjectData town)
    {
        File.WriteAllLines(TownPath(worldId), new[] { playerKey, town.ToString() });
    }

    // Every stored town, in world id order.
    IEnumerable<DEObjectData> AllTowns()
    {
        string[] paths = Directory.GetFiles(dataFolder, "town_*.txt");
        Array.Sort(paths, StringComparer.Ordinal);
        foreach (string path in paths)
            yield return DEObjectData.FromString(File.ReadAllLines(path)[1]);
    }

    // The game's PlayerSummary of a stored town, as the leaderboards, searches and mafia lists show a player: its
    // points, trophies, mafia (with troops donated and received and who watches its back), icon, power and mansion level; online when its town was stored in the last minutes
    // (every few of a player's actions store it), hidden when the player hides it. leaderboardPosition is left to
    // the list that ranks it.
    PlayerSummary PlayerSummaryOf(DEObjectData townData)
    {
        DEGameState town = DEGameState.FromData(townData);
        DEObject_Mansion mansion = town.RetrieveFirst<DEObject_Mansion>();
        PlayerSummary summary = new PlayerSummary();
        summary.id = town.worldId;
        summary.playerName = town.playerName;
        summary.totalPoints = town.totalPoints;
        summary.totalTrophies = town.totalTrophies;
        summary.groupId = town.groupId;
        summary.groupName = town.groupName;
        summary.groupStatus = town.groupStatus;
        summary.troopsDonated = town.gameStats.donatedTroops;
        summary.troopsReceived = town.gameStats.receivedTroops;
        summary.protectorId = town.protectorId;
        summary.iconDescriptor = town.playerIcon;
        summary.power = town.CalcPower();
        summary.mansionLevel = mansion != null ? mansion.level : 0;
        if (!town.onlineIndicator)
            summary.onlineStatus = PlayerSummary.OnlineStatus.Hidden;
        else if (File.GetLastWriteTimeUtc(TownPath(town.worldId)) > DateTime.UtcNow.AddMinutes(-5))
            summary.onlineStatus = PlayerSummary.OnlineStatus.Online;
        else
            summary.onlineStatus = PlayerSummary.OnlineStatus.Offline;
        return summary;
    }

    // What the stand-in keeps besides the towns (battles, messages, mafias, layouts...), one file a name under the
    // data folder: the DEObjectData as base64; an empty one when nothing is kept yet.
    DEObjectData LoadKept(string name)
    {
        string path = Path.Combine(dataFolder, name + ".txt");
        return File.Exists(path) ? DEObjectData.FromString(File.ReadAllText(path)) : new DEObjectData();
    }

    void SaveKept(string name, DEObjectData data)
    {
        File.WriteAllText(Path.Combine(dataFolder, name + ".txt"), data.ToString());
    }

    // Resources/Spreadsheets as an asset bundle in the Unity stand-in's format: a zip of Spreadsheets/<name>.txt.
    static byte[] BuildSpreadsheetBundle()
    {
        using (MemoryStream stream = new MemoryStream())
        {
            using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", "Spreadsheets")))
                    zip.CreateEntryFromFile(file, "Spreadsheets/" + Path.GetFileName(file));
            }
            return stream.ToArray();
        }
    }

    static uint Crc32(byte[] data)
    {
        uint crc = 0xFFFFFFFF;
        foreach (byte b in data)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++)
                crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
        }
        return ~crc;
    }
}
