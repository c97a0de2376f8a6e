using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

// The boot job: the start (stubs/Player) runs the game from Game.Start through the player loop against the
// game-server stand-in. A first start boots as a new player and ends on the home screen with the new player's
// town; a second start with the same data folder is the same player with the same town.
[Collection("GameServer")]
public class BootTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own folder, and both starts
    /// inside one test share it.
    /// </summary>
    readonly string dataFolder = Path.Combine(Path.GetTempPath(), "CrimeCoastBootTests_" + Guid.NewGuid().ToString("N"));
    readonly List<string> errors = new List<string>();

    public void Dispose()
    {
        if (Directory.Exists(dataFolder)) Directory.Delete(dataFolder, true);
    }

    // Starts the Player and runs it until a dump shows the home screen with its town (or a minute has passed);
    // returns that dump, or, given commands, runs them there and returns the dump after them. The game's errors and
    // warnings (standard error) are kept in `errors`.
    List<string> StartToHomeTown(params string[] thenCommands)
    {
        // The dotnet CLI sets DOTNET_HOST_PATH for the processes it runs; without it, "dotnet" is
        // looked up on PATH.
        ProcessStartInfo info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet");
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
        // The Player's saved data goes here, so a second start in the same test finds the first
        // start's player.
        info.Environment["UNITY_DATA_DIR"] = dataFolder;
        info.UseShellExecute = false;
        info.RedirectStandardInput = true;
        info.RedirectStandardOutput = true;
        info.RedirectStandardError = true;

        using (Process player = Process.Start(info))
        {
            // Standard error is read on another thread while this one reads standard output, so a
            // full error pipe cannot stall the game. The lock is there because Report reads the
            // list from the test thread.
            player.ErrorDataReceived += (sender, e) => { if (e.Data != null) lock (errors) errors.Add(e.Data); };
            player.BeginErrorReadLine();
            List<string> dump = new List<string>();
            DateTime giveUp = DateTime.Now.AddSeconds(60);
            // The loop also stops if the Player exits. The dump then stays the last one read,
            // possibly empty.
            while (!IsHomeTown(dump) && DateTime.Now < giveUp && !player.HasExited)
            {
                // This looks at the previous round's dump, so the tap goes out one round after the
                // button first shows.
                if (dump.Exists(l => l.StartsWith("control skip_intro_button "))) // a new player's intro battle
                    player.StandardInput.WriteLine("tap skip_intro_button");
                player.StandardInput.WriteLine("frames 30");
                player.StandardInput.WriteLine("dump");
                // This blocks until the dump asked for above has been written in full.
                dump = ReadDump(player.StandardOutput);
            }
            // If the home town was never reached, the commands are skipped and the last dump read
            // is returned.
            if (thenCommands.Length > 0 && IsHomeTown(dump))
            {
                foreach (string command in thenCommands)
                    player.StandardInput.WriteLine(command);
                player.StandardInput.WriteLine("dump");
                dump = ReadDump(player.StandardOutput);
            }
            // The order matters. Quit, then close input, then drain output so the Player never
            // blocks on a full pipe, and only then wait for the exit.
            if (!player.HasExited) player.StandardInput.WriteLine("quit");
            player.StandardInput.Close();
            player.StandardOutput.ReadToEnd();
            player.WaitForExit();
            return dump;
        }
    }

    static bool IsHomeTown(List<string> dump)
    {
        // Both lines must be in the same dump: the home screen alone is not enough.
        return dump.Contains("screen GameScreen_Town_Home") && dump.Exists(l => l.StartsWith("town "));
    }

    // The lines between "dump frame N" and "dump end" (the game's own log lines come before).
    static List<string> ReadDump(StreamReader output)
    {
        List<string> dump = new List<string>();
        string line;
        // The game's log lines before the header are thrown away. If output ends first, the result
        // is empty.
        while ((line = output.ReadLine()) != null && !line.StartsWith("dump frame")) { }
        while ((line = output.ReadLine()) != null && line != "dump end") dump.Add(line);
        return dump;
    }

    string Report(List<string> dump)
    {
        // Same lock as the standard error handler, which may still be adding lines.
        lock (errors) return string.Join("\n", dump) + "\n" + string.Join("\n", errors);
    }

    // The objects kept with the town (id above 0; the tutorial's arriving van and crew are the client's own, below 0),
    // by id: type, id and level; the screen position follows the camera.
    static List<string> TownObjects(List<string> dump)
    {
        // Everything from " at " on is cut, so the camera-dependent position does not stop two
        // starts from comparing equal.
        List<string> kept = dump.FindAll(l => l.StartsWith("object ")).ConvertAll(l => l.Substring(0, l.IndexOf(" at ")));
        kept.RemoveAll(l => Id(l) <= 0);
        // Sorted by id, so the order of lines in a dump does not matter when two towns are
        // compared.
        kept.Sort((a, b) => Id(a).CompareTo(Id(b)));
        return kept;
    }

    static int Id(string objectLine)
    {
        string[] w = objectLine.Split(' ');
        // This is the word after "id": a line with "... id 12 level 1" gives 12.
        return int.Parse(w[Array.IndexOf(w, "id") + 1]);
    }

    [Fact]
    public void A_first_start_boots_a_new_player_to_the_home_town_and_a_second_start_is_the_same_player()
    {
        List<string> first = StartToHomeTown();
        Assert.True(IsHomeTown(first), "the first start did not reach the home town:\n" + Report(first));
        string town = first.Find(l => l.StartsWith("town "));
        // The town line's second word is the town id, which is 0 or more for a booted player.
        Assert.True(int.Parse(town.Split(' ')[1]) >= 0, town);
        Assert.NotEmpty(TownObjects(first));

        List<string> second = StartToHomeTown();
        Assert.True(IsHomeTown(second), "the second start did not reach the home town:\n" + Report(second));
        Assert.Equal(town, second.Find(l => l.StartsWith("town ")));
        // The same kept objects, compared type, id and level, show the second start loaded the
        // first start's town.
        Assert.Equal(TownObjects(first), TownObjects(second));
    }

    // Leaving a screen goes through the transition screen and the Load screen: closing the city planner sends the
    // home town's request again and ends on the home screen with the server's answer, the transition screen gone.
    [Fact]
    public void Closing_the_city_planner_goes_through_the_load_screen_back_to_the_home_town()
    {
        Directory.CreateDirectory(dataFolder);
        // Written before the Player starts, so the setting is in place at boot.
        File.WriteAllText(Path.Combine(dataFolder, "PlayerPrefs.txt"), "i\tdisableTutorials\t1\n");
        // The frame counts give the planner time to open, and the way back through the Load screen
        // time to finish.
        List<string> home = StartToHomeTown("tap cityPlannerButton", "frames 120", "tap sps_close_button", "frames 300");
        Assert.True(IsHomeTown(home), "closing the city planner did not end at the home town:\n" + Report(home));
        Assert.DoesNotContain(home, l => l.StartsWith("control transitionScreen "));
        Assert.NotEmpty(TownObjects(home));
    }
}
