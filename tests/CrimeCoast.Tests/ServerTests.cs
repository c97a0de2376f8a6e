/*
 * Starts a GameServer.dll process with a fresh data folder, waits for its ready line on standard
 * output, and kills it and deletes the folder afterwards. The test classes share that process
 * through an xUnit collection, while one test starts a second server on another port. Tests write
 * town files straight into the data folder and send requests through a real DEServerConnection,
 * pumping it on the test thread. Any message passed to the ClientSession error callback lands in
 * the test's errors list, which ends the pumping and fails the test. Requests that act on the
 * player's own town need PlayerPrefs HomeTownID and playerKey set first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Priralin;
using UnityEngine;
using Xunit;

// Starts the game-server stand-in (stubs/GameServer) on the address the client's Config names, with its towns in a
// fresh folder, and stops it after the tests; or, given a port and settings lines, another one on that port whose data
// folder has them as its GameSettings.txt.
public class GameServerFixture : IDisposable
{
    /// <summary>
    /// Killed and awaited in Dispose.
    /// </summary>
    readonly Process server;
    /// <summary>
    /// A Guid in "N" format gives 32 hex digits with no dashes, so the shared server and the extra
    /// server in the maintenance test never share a folder.
    /// </summary>
    public readonly string dataFolder = Path.Combine(Path.GetTempPath(), "CrimeCoastServerTests_" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// xUnit calls this for the collection fixture; port 0 passes no port argument and writes no
    /// settings file.
    /// </summary>
    public GameServerFixture() : this(0) { }

    internal GameServerFixture(int port, params string[] settings)
    {
        // Runs the host named by DOTNET_HOST_PATH when that variable is set, otherwise dotnet from
        // the PATH.
        ProcessStartInfo info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet");
        // GameServer.dll is expected beside the test assembly.
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "GameServer.dll"));
        if (port > 0)
        {
            info.ArgumentList.Add(port.ToString());
            // Created before Start so the server finds GameSettings.txt when it starts; each
            // settings string becomes one line.
            Directory.CreateDirectory(dataFolder);
            File.WriteAllLines(Path.Combine(dataFolder, "GameSettings.txt"), settings);
        }
        info.Environment["CRIMECOAST_SERVER_DATA"] = dataFolder;
        // Must be false for the output redirection and the Environment entry to take effect.
        info.UseShellExecute = false;
        info.RedirectStandardOutput = true;

        // Set from the output handler's thread, while the constructor blocks on it below.
        ManualResetEventSlim listening = new ManualResetEventSlim();
        server = new Process { StartInfo = info };
        server.OutputDataReceived += (sender, e) =>
        {
            // e.Data is null when the stream closes, so that case is skipped rather than matched.
            if (e.Data != null && e.Data.StartsWith("Game server stand-in on"))
                listening.Set();
        };
        server.Start();
        // Without this call the handler never fires and the wait below times out.
        server.BeginOutputReadLine();
        // A failure here fails every test that uses this fixture.
        Assert.True(listening.Wait(TimeSpan.FromSeconds(60)), "the game server did not start");
    }

    // A player's town as the server stand-in keeps it (town_<worldId>.txt: the player key, then the town).
    public string TownPath(int worldId)
    {
        // For worldId 7 this is town_7.txt inside dataFolder.
        return Path.Combine(dataFolder, "town_" + worldId + ".txt");
    }

    public DEGameState StoredTown(int worldId)
    {
        // Index 0 holds the player key and index 1 the town text; fewer than two lines throws.
        return DEGameState.FromData(DEObjectData.FromString(File.ReadAllLines(TownPath(worldId))[1]));
    }

    public void Dispose()
    {
        // Waiting for exit before the recursive delete lets the process let go of its files.
        server.Kill();
        server.WaitForExit();
        Directory.Delete(dataFolder, true);
    }
}

// A structure added to a test's town at a level, as a player's build leaves it.
static class TestTown
{
    public static DEObject_Structure AddStructure(DEGameState town, string objectTypeId, int level, Vector2 position)
    {
        DEObject_Structure structure = DEObjectFactory.Create<DEObject_Structure>(objectTypeId);
        structure.level = level;
        // The id is drawn from the town before AddObject, and the position is set only after the
        // structure is in the town.
        structure.id = town.NextFixedObjectId();
        town.AddObject(structure);
        structure.SetPosition(position);
        // Called once level is set, so the structure starts at whatever CalcMaxHitPoints gives for
        // that state.
        structure.SetHitpoints(structure.CalcMaxHitPoints());
        return structure;
    }
}

// A request sent through the client's connection as the game sends it, the connection pumped until the server's
// answer comes: no error reported on the way, and an answer given.
static class ServerRequest
{
    /// <summary>
    /// fill adds fields after the action is set; seconds caps the wait.
    /// </summary>
    public static DEObjectData Send(DEServerConnection connection, List<string> errors, string action, Action<DEServerRequest> fill = null, int seconds = 120)
    {
        DEServerRequest request = new DEServerRequest();
        request.SetString("action", action);
        if (fill != null)
            fill(request);
        return Send(connection, errors, request, seconds);
    }

    public static DEObjectData Send(DEServerConnection connection, List<string> errors, DEServerRequest request, int seconds = 120)
    {
        DEObjectData response = null;
        request.SetResponseCallback(r => response = r);
        connection.Enqueue(request);
        // The loop ends on the first of three things: an answer, any reported error, or the
        // deadline.
        DateTime giveUp = DateTime.Now.AddSeconds(seconds);
        while (response == null && errors.Count == 0 && DateTime.Now < giveUp)
        {
            // Requests move forward only while the connection is updated, and nothing else does it
            // here.
            connection.Update();
            Thread.Sleep(5);
        }
        // Checking errors first means a failure shows the reported messages rather than just a
        // missing response.
        Assert.Empty(errors);
        Assert.NotNull(response);
        return response;
    }
}

// The test classes that talk to the server share one (it listens on the configured port) and run one at a time.
[CollectionDefinition("GameServer")]
public class GameServerCollection : ICollectionFixture<GameServerFixture> { }

// The client's connection to the game server: the secure session, and requests answered from the stored towns.
[Collection("GameServer")]
public class ServerTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own errors list.
    /// </summary>
    readonly List<string> errors = new List<string>();
    readonly GameServerFixture server;

    public ServerTests(GameServerFixture server)
    {
        this.server = server;
    }

    DEServerConnection Connect()
    {
        // Only the message half of the (title, message) error is kept.
        DEServerConnection connection = new DEServerConnection(new ClientSession((title, message) => errors.Add(message)));
        connection.Reset();
        connection.Start();
        return connection;
    }

    /// <summary>
    /// Waits until done, the first error, or 60 seconds, whichever comes first, then fails unless
    /// done holds.
    /// </summary>
    void Pump(DEServerConnection connection, Func<bool> done)
    {
        DateTime giveUp = DateTime.Now.AddSeconds(60);
        while (!done() && errors.Count == 0 && DateTime.Now < giveUp)
        {
            connection.Update();
            Thread.Sleep(5);
        }
        Assert.Empty(errors);
        Assert.True(done());
    }

    DEObjectData Send(DEServerConnection connection, DEServerRequest request)
    {
        DEObjectData response = null;
        request.SetResponseCallback(r => response = r);
        connection.Enqueue(request);
        Pump(connection, () => response != null);
        return response;
    }

    static DEServerRequest Request(string action)
    {
        DEServerRequest request = new DEServerRequest();
        request.SetString("action", action);
        return request;
    }

    [Fact]
    public void Handshake_completes_and_timecheck_sets_the_server_time()
    {
        DEServerConnection connection = Connect();
        new DEBootProcess(connection).RequestTimeFromServer();
        Send(connection, Request("request_messages")); // answered after the timecheck

        Assert.True(connection.SessionEstablished());
        Assert.True(ServerTime.hasTime);
        // ServerTime.now only moves forward on Update.
        ServerTime.Update(); // as every frame of the game does
        // Passes when the server time is within one minute of UTC.
        Assert.True(Math.Abs((ServerTime.now - DateTime.UtcNow).TotalMinutes) < 1);
        Assert.NotNull(DE.settings);
    }

    // The boot's server_status from the settings the server read from its data folder: maintenance on.
    [Fact]
    public void Server_status_answers_maintenance_from_the_data_folders_settings_file()
    {
        // This dictionary is shared state, so the URL is put back in finally for the tests that
        // follow.
        Dictionary<string, string> config = Game.configFileContents.dictionary;
        string configured = config["local_server_url"];
        // For a configured port of 5000 the second server listens on 5001, clear of the shared
        // one.
        int port = new Uri(configured).Port + 1;
        // Disposing at the end of the using kills the second server and deletes its folder.
        using (new GameServerFixture(port, "maintenanceMode true"))
        {
            // Changed before Connect, so the new session is created with the second server's
            // address.
            config["local_server_url"] = "http://127.0.0.1:" + port;
            try
            {
                Assert.True(Send(Connect(), Request("server_status")).GetBool("maintenance"));
            }
            finally
            {
                config["local_server_url"] = configured;
            }
        }
    }

    [Fact]
    public void A_command_sent_in_an_edit_action_batch_is_in_the_next_retrieved_town()
    {
        DEServerConnection connection = Connect();
        DEObjectData newGame = Send(connection, Request("new_game"));
        int worldId = newGame.GetInt("worldId");
        // Later requests take the player's identity from these PlayerPrefs.
        PlayerPrefs.SetInt("HomeTownID", worldId);
        PlayerPrefs.SetString("playerKey", newGame.GetString("playerKey"));

        DEObjectData command = new DEObjectData();
        command.SetString("id", "setPlayerName");
        command.SetString("playerName", "Tester");
        DEObjectData batch = new DEObjectData();
        // The batch maps the key "0" to its first command.
        batch.SetData("0", command);
        DEServerRequest edit = Request("edit_action");
        edit.SetString("worldId", worldId.ToString());
        edit.SetData("data", batch);
        Send(connection, edit);

        DEServerRequest retrieve = Request("retrieve_for_editing");
        retrieve.SetInt("worldId", worldId);
        DEGameState town = DEGameState.FromData(Send(connection, retrieve));

        Assert.Equal(worldId, town.worldId);
        Assert.Equal("Tester", town.playerName);
    }

    [Fact]
    public void An_RC4_message_with_a_wrong_checksum_is_refused()
    {
        // A random 204-character key drawn from the alphanumeric alphabet.
        RC4 rc4 = new RC4(RC4.CreateSecret(204));
        DEObjectData data = new DEObjectData();
        data.SetString("action", "timecheck");
        // Object data version -1 and request index 5.
        DEObjectData encoded = rc4.EncodeWithChecksum(data, -1, 5);
        string checksum;

        Assert.Equal("timecheck", rc4.DecodeWithChecksum(encoded, out checksum, -1).GetString("action"));
        // Each message has a keystream of its own, and the checksum is keyed with the session's secret.
        Assert.NotEqual(encoded.GetBytes("D"), rc4.EncodeWithChecksum(data, -1, 6).GetBytes("D"));
        Assert.NotEqual(encoded.GetString("C"), new RC4(RC4.CreateSecret(204)).EncodeWithChecksum(data, -1, 5).GetString("C"));
        // Under another secret both the per-message key and the checksum differ, so decoding
        // returns null.
        Assert.Null(new RC4(RC4.CreateSecret(204)).DecodeWithChecksum(encoded, out checksum, -1));

        // Index 6 decrypts with a different key and checks a different checksum input, so the
        // message is refused.
        encoded.SetInt("I", 6);
        Assert.Null(rc4.DecodeWithChecksum(encoded, out checksum, -1));

        encoded.SetInt("I", 5);
        // 32 characters is the length of a hex HMAC-MD5, 16 bytes at two digits each.
        encoded.SetString("C", new string('0', 32));
        Assert.Null(rc4.DecodeWithChecksum(encoded, out checksum, -1));

        // The server refuses a request of an established session whose checksum does not match.
        DEServerConnection connection = Connect();
        // The session has to be set up before its private fields are read.
        Send(connection, Request("request_messages"));
        ClientSession session = connection.GetClientSession();
        // Reflection reads ClientSession's private localRC4 and sessionId; if a field is renamed,
        // GetField returns null and the test throws.
        DEObjectData tampered = ((RC4)Field(session, "localRC4")).EncodeWithChecksum(data, -1, 100);
        tampered.SetString("C", new string('0', 32));
        DEObjectData request = new DEObjectData();
        request.SetString(DESessionIds.sessionIdIdentifier, (string)Field(session, "sessionId"));
        request.SetData("E", tampered);
        request.SetInt("requestIndex", 100);
        MWWW www = new MWWW(ClientSession.GetServerAddress() + "/game.aspx?r=0", request.ToBytes());
        // Waits with no deadline.
        while (!www.isDone)
            Thread.Sleep(5);
        Assert.Contains("400", www.error);
    }

    [Fact]
    public void A_visitor_retrieves_another_players_town_and_pays_for_a_party_and_cloaking_there()
    {
        DEServerConnection connection = Connect();
        DEObjectData owner = Send(connection, Request("new_game"));
        DEObjectData visitor = Send(connection, Request("new_game"));
        int ownerId = owner.GetInt("worldId"), visitorId = visitor.GetInt("worldId");

        // The owner's stored town has a house and two mortars; the visitor has 60 gold.
        DEObjectData ownerTown = DEDefaultGameState.Create().ToData();
        ownerTown.SetInt("worldId", ownerId);
        // Object ids 1, 2 and 3 are the objectId values used by the requests below.
        ownerTown.SetData("object0", GameObjectTests.ObjectData("house", 1, new Vector2(10.5f, 10.5f), 1));
        ownerTown.SetData("object1", GameObjectTests.ObjectData("mortar", 2, new Vector2(20.5f, 20.5f), 1));
        ownerTown.SetData("object2", GameObjectTests.ObjectData("mortar", 3, new Vector2(30.5f, 30.5f), 1));
        File.WriteAllLines(Path.Combine(server.dataFolder, "town_" + ownerId + ".txt"), new[] { owner.GetString("playerKey"), ownerTown.ToString() });
        DEObjectData visitorTown = DEDefaultGameState.Create().ToData();
        visitorTown.SetInt("worldId", visitorId);
        visitorTown.SetInt("gold", 60);
        File.WriteAllLines(Path.Combine(server.dataFolder, "town_" + visitorId + ".txt"), new[] { visitor.GetString("playerKey"), visitorTown.ToString() });
        PlayerPrefs.SetInt("HomeTownID", visitorId);
        PlayerPrefs.SetString("playerKey", visitor.GetString("playerKey"));

        DEGameState visited = DEGameState.FromData(Send(connection, GameScreen_Town_Visit.CreateRetrieveRequest(ownerId)));
        Assert.Equal(ownerId, visited.worldId);
        Assert.Equal(3, visited.ObjectCount());
        // An unknown world is answered with a town whose worldId is -1.
        Assert.Equal(-1, DEGameState.FromData(Send(connection, GameScreen_Town_Visit.CreateRetrieveRequest(ownerId + 100))).worldId);

        // As the structure panel sends them: party in the house (25 gold: half its 50), cloak mortar 2 (1), cloak all (mortar 3: 1).
        Assert.Equal("OK", Send(connection, RemoteRequest("throw_remote_party", ownerId, 1)).GetString("status"));
        Assert.Equal("OK", Send(connection, RemoteRequest("cloak_remote_structure", ownerId, 2)).GetString("status"));
        // The second cloak of mortar 2 fails, and so does the second party below.
        Assert.Equal("failed", Send(connection, RemoteRequest("cloak_remote_structure", ownerId, 2)).GetString("status"));
        Assert.Equal("OK", Send(connection, RemoteRequest("cloak_all_remote_structures", ownerId, -1)).GetString("status"));
        Assert.Equal("failed", Send(connection, RemoteRequest("throw_remote_party", ownerId, 1)).GetString("status"));

        visited = DEGameState.FromData(Send(connection, GameScreen_Town_Visit.CreateRetrieveRequest(ownerId)));
        // Object 1 is the house, read as a DEObject_UnitStorage.
        Assert.True((visited.RetrieveObject(1) as DEObject_UnitStorage).isThereAPartyGoingOn);
        Assert.True((visited.RetrieveObject(2) as DEObject_Structure).isCloaked);
        Assert.True((visited.RetrieveObject(3) as DEObject_Structure).isCloaked);
        // 60 − 25 for the party − 1 − 1 for the two cloaks gives 33; the failed requests cost
        // nothing.
        Assert.Equal(33, DEGameState.FromData(Send(connection, Request("retrieve_for_editing"))).gold);
    }

    [Fact]
    public void A_player_name_held_by_another_stored_town_is_not_available()
    {
        DEServerConnection connection = Connect();
        DEObjectData other = Send(connection, Request("new_game"));
        DEObjectData otherTown = DEDefaultGameState.Create().ToData();
        otherTown.SetInt("worldId", other.GetInt("worldId"));
        otherTown.SetString("playerName", "Vito");
        // The other stored town now holds the name Vito.
        File.WriteAllLines(Path.Combine(server.dataFolder, "town_" + other.GetInt("worldId") + ".txt"), new[] { other.GetString("playerKey"), otherTown.ToString() });
        DEObjectData player = Send(connection, Request("new_game"));
        PlayerPrefs.SetInt("HomeTownID", player.GetInt("worldId"));
        PlayerPrefs.SetString("playerKey", player.GetString("playerKey"));

        // As the tutorial's name dialog asks.
        DEServerRequest taken = Request("player_name_available");
        taken.SetString("playerName", "Vito");
        Assert.False(Send(connection, taken).GetBool("available"));
        DEServerRequest free = Request("player_name_available");
        free.SetString("playerName", "Luca");
        Assert.True(Send(connection, free).GetBool("available"));
    }

    /// <summary>
    /// A negative objectId leaves the field out, as cloak_all_remote_structures needs; "id" repeats
    /// the action.
    /// </summary>
    static DEServerRequest RemoteRequest(string action, int targetGameStateId, int objectId)
    {
        DEServerRequest request = Request(action);
        request.SetString("id", action);
        request.SetInt("targetGameStateId", targetGameStateId);
        if (objectId >= 0)
            request.SetInt("objectId", objectId);
        request.SetString("actorName", "Visitor");
        return request;
    }

    static object Field(ClientSession session, string name)
    {
        // Returns the field's value as object, boxed for value types.
        return typeof(ClientSession).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(session);
    }
}
