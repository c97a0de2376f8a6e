// The showdown tournament the game server stand-in runs: the plain data of ShowdownSeason.txt (the data folder's copy if
// there is one, else the one shipped beside it), one season after another from the first start, in the game's
// DEShowdown, DEShowdownHood and DEShowdownArena.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

public class ShowdownSeason
{
    public DateTime firstSeasonStart;
    public TimeSpan duration;
    public TimeSpan timeToJoin;
    public int startingSkulls;
    public int powerStepAtEnd;
    public int minPower;
    public string bigHeistPrizes;
    public int bigHeistTopPlayersToDividePrizesWith;
    public List<DEShowdownHood> hoods = new List<DEShowdownHood>();
    public List<DEShowdownArena> arenas = new List<DEShowdownArena>(); // by maxPower

    public static ShowdownSeason Load(string dataFolder)
    {
        ShowdownSeason season = new ShowdownSeason();
        string path = Path.Combine(dataFolder, "ShowdownSeason.txt");
        if (!File.Exists(path))
            path = Path.Combine(AppContext.BaseDirectory, "ShowdownSeason.txt");
        foreach (string line in File.ReadAllLines(path))
        {
            if (line.Length == 0 || line.StartsWith("#"))
                continue;
            string[] f = line.Split('\t');
            switch (f[0])
            {
                case "firstSeasonStart": season.firstSeasonStart = DateTime.Parse(f[1], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal); break;
                case "duration": season.duration = TimeSpan.Parse(f[1], CultureInfo.InvariantCulture); break;
                case "timeToJoin": season.timeToJoin = TimeSpan.Parse(f[1], CultureInfo.InvariantCulture); break;
                case "startingSkulls": season.startingSkulls = int.Parse(f[1]); break;
                case "powerStepAtEnd": season.powerStepAtEnd = int.Parse(f[1]); break;
                case "minPower": season.minPower = int.Parse(f[1]); break;
                case "bigHeistPrizes": season.bigHeistPrizes = f[1]; break;
                case "bigHeistTopPlayersToDividePrizesWith": season.bigHeistTopPlayersToDividePrizesWith = int.Parse(f[1]); break;
                case "hood":
                    season.hoods.Add(new DEShowdownHood { id = int.Parse(f[1]), titleTextId = f[2] });
                    break;
                case "arena":
                    season.arenas.Add(new DEShowdownArena { id = int.Parse(f[1]), maxPower = int.Parse(f[2]), titleTextId = f[3], prizesDesc = f[4], costToJoin = f[5] });
                    break;
            }
        }
        season.arenas = season.arenas.OrderBy(a => a.maxPower).ToList();
        return season;
    }

    // The season running now (the last one once past the first start).
    public DEShowdown Current()
    {
        long number = Math.Max(0L, (DE.serverNow - firstSeasonStart).Ticks / duration.Ticks);
        DEShowdown tourney = new DEShowdown();
        tourney.startDate = firstSeasonStart.AddTicks(number * duration.Ticks);
        tourney.duration = duration;
        tourney.timeToJoin = timeToJoin;
        tourney.startingSkulls = startingSkulls;
        tourney.powerStepAtEnd = powerStepAtEnd;
        tourney.seasonNumber = (int)number + 1;
        return tourney;
    }

    // The arena a player of this power plays in: the first whose maxPower it doesn't pass (else the last).
    public DEShowdownArena ArenaForPower(int power)
    {
        return arenas.FirstOrDefault(a => power <= a.maxPower) ?? arenas[arenas.Count - 1];
    }

    // The power a player needs for an arena: above the one before it, and the showdown's minimum.
    public int RequiredPower(DEShowdownArena arena)
    {
        int index = arenas.IndexOf(arena);
        return index > 0 ? arenas[index - 1].maxPower + 1 : minPower;
    }
}
