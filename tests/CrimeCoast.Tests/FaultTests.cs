using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Xunit;

// Faults that stopped the home screen, and what the game does when it goes to the background and comes back.
[Collection("GameServer")]
public class FaultTests : IDisposable
{
    /// <summary>
    /// A fresh folder for each test instance, removed in Dispose.
    /// </summary>
    readonly string dataFolder = Path.Combine(Path.GetTempPath(), "CrimeCoastFaultTests_" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(dataFolder)) Directory.Delete(dataFolder, true);
    }

    // The lines of the next dump the Player prints (its log lines come before).
    static List<string> ReadDump(StreamReader output)
    {
        List<string> dump = new List<string>();
        string line;
        // Skips log lines up to "dump frame", then collects up to "dump end". If the output ends
        // first, whatever was read is returned.
        while ((line = output.ReadLine()) != null && !line.StartsWith("dump frame")) { }
        while ((line = output.ReadLine()) != null && line != "dump end") dump.Add(line);
        return dump;
    }

    // A guard tower asked its atlas for a sprite it lacked ("transparent_pixel"); the render object then threw every
    // frame, so the home screen never reached its input and UI groups: the shop stayed open over the new tower.
    [Fact]
    public void PlacingAGuardTowerFromTheShopLeavesTheHomeScreenRunning()
    {
        Directory.CreateDirectory(dataFolder);
        // Written before the Player starts, so it boots with tutorials disabled.
        File.WriteAllText(Path.Combine(dataFolder, "PlayerPrefs.txt"), "i\tdisableTutorials\t1\n");
        ProcessStartInfo info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet");
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
        // Points the Player's data, including the prefs file above, at the test folder.
        info.Environment["UNITY_DATA_DIR"] = dataFolder;
        info.UseShellExecute = false;
        info.RedirectStandardInput = true;
        info.RedirectStandardOutput = true;
        info.RedirectStandardError = true;
        List<string> errors = new List<string>();
        List<string> dump = new List<string>();
        using (Process player = Process.Start(info))
        {
            player.ErrorDataReceived += (sender, e) => { if (e.Data != null) lock (errors) errors.Add(e.Data); };
            // Standard error is read asynchronously so a full error pipe cannot block the Player
            // while standard output is read here.
            player.BeginErrorReadLine();
            DateTime giveUp = DateTime.Now.AddSeconds(60);
            // Runs until the home screen shows a town, 60 seconds pass, or the Player exits.
            while (!(dump.Contains("screen GameScreen_Town_Home") && dump.Exists(l => l.StartsWith("town "))) && DateTime.Now < giveUp && !player.HasExited)
            {
                if (dump.Exists(l => l.StartsWith("control skip_intro_button"))) // a new player's intro battle
                    player.StandardInput.WriteLine("tap skip_intro_button");
                // Each round runs 30 frames, then asks for a dump that ReadDump waits for.
                player.StandardInput.WriteLine("frames 30");
                player.StandardInput.WriteLine("dump");
                dump = ReadDump(player.StandardOutput);
            }
            player.StandardInput.WriteLine("frames 120");
            player.StandardInput.WriteLine("tap closeButton"); // the special offer a town may open with
            player.StandardInput.WriteLine("frames 60");
            player.StandardInput.WriteLine("tap buildButton");
            player.StandardInput.WriteLine("frames 60");
            player.StandardInput.WriteLine("tap defensiveTabButton");
            player.StandardInput.WriteLine("frames 60");
            player.StandardInput.WriteLine("tap guardtower_Button");
            player.StandardInput.WriteLine("frames 60");
            player.StandardInput.WriteLine("dump");
            dump = ReadDump(player.StandardOutput);
            player.StandardInput.WriteLine("quit");
            player.StandardInput.Close();
            // Output is drained before WaitForExit so the Player is never stuck writing to a full
            // pipe.
            player.StandardOutput.ReadToEnd();
            player.WaitForExit();
        }
        string report;
        // The error handler runs on another thread, so reads of the list take the lock.
        lock (errors) report = string.Join("\n", dump) + "\n" + string.Join("\n", errors);
        // the shop closed and the tower waits on the map with its build and cancel buttons
        Assert.False(dump.Exists(l => l.StartsWith("control popup_title") && l.EndsWith("\"Build\"")), report);
        Assert.True(dump.Exists(l => l.StartsWith("control lowerText") && l.EndsWith("\"Build\"")), report);
        Assert.True(dump.Exists(l => l.StartsWith("control lowerText") && l.EndsWith("\"Cancel\"")), report);
        lock (errors) Assert.DoesNotContain(errors, l => l.Contains("Couldn't locate sprite") || l.Contains("Exception"));
    }

    static DEGameState TownWithACannon(bool cannon)
    {
        var data = DEDefaultGameState.Create().ToData();
        // Object ids run from 1, so id 4 is the cannon or the guard tower.
        string[] types = cannon ? new[] { "mansion", "hutch", "bank", "cannon" } : new[] { "mansion", "hutch", "bank", "guardtower" };
        for (int i = 0; i < types.Length; i++)
            data.SetData("object" + i, GameObjectTests.ObjectData(types[i], i + 1, new Vector2(10.5f + 8 * i, 10.5f), 1));
        DEGameState town = DEGameState.FromData(data);
        town.RetrieveFirst<DEObject_Bank>().Deposit(DECurrencyType.Cash, 100000);
        var upgrade = new DEObjectData();
        upgrade.SetString("id", "upgrade");
        upgrade.SetInt("objectId", 4);
        // Upgrading object 4 puts something under way for the reminders to cover.
        Assert.True(town.ProcessMessage(upgrade));
        return town;
    }

    // Going to the background (OnApplicationPause(true) to the Game object) schedules reminders for what the home
    // town has under way, once the town has a cannon (the tutorial's end); coming back cancels them.
    [Fact]
    public void PauseSchedulesTheHomeTownsRemindersOnceItHasACannonAndResumeCancelsThem()
    {
        // the game's session with the server (Game.Start opens it; the reminders follow the user_offline it sends)
        List<string> errors = new List<string>();
        DEServerConnection connection = new DEServerConnection(new ClientSession((title, message) => errors.Add(message)));
        connection.Reset();
        connection.Start();
        DateTime giveUp = DateTime.Now.AddSeconds(60);
        // Polls every 5 ms until the session is up, an error arrives, or 60 seconds pass.
        while (!connection.SessionEstablished() && errors.Count == 0 && DateTime.Now < giveUp)
        {
            connection.Update();
            System.Threading.Thread.Sleep(5);
        }
        Assert.True(connection.SessionEstablished(), string.Join("\n", errors));
        // Game's private static connection is set by reflection and cleared in finally.
        System.Reflection.FieldInfo session = typeof(Game).GetField("_serverConnection", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        session.SetValue(null, connection);
        GameObject scripts = new GameObject("GameScripts", typeof(Game));
        try
        {
            Game.SetLastKnownHomeTown(TownWithACannon(false));
            PlayerLoop.SendApplicationMessage("OnApplicationPause", true);
            // Without a cannon, pausing schedules no reminders.
            Assert.Equal(0, LocalNotifications.count);

            Game.SetLastKnownHomeTown(TownWithACannon(true));
            PlayerLoop.SendApplicationMessage("OnApplicationPause", true);
            Assert.True(LocalNotifications.count > 0);

            // Resuming cancels every scheduled reminder.
            PlayerLoop.SendApplicationMessage("OnApplicationPause", false);
            Assert.Equal(0, LocalNotifications.count);
        }
        finally
        {
            UnityEngine.Object.DestroyImmediate(scripts);
            // Cleared so the town does not carry over into other tests.
            Game.SetLastKnownHomeTown(null);
            session.SetValue(null, null);
        }
    }
}
