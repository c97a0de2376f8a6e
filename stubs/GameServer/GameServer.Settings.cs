// The game settings (DEGameSettings) and A/B tests that timecheck sends, read from GameSettings.txt when the server
// starts: the data folder's copy if it has one, else the one shipped beside the program (the game's own defaults).
// A line is "setting value" (a DEGameSettings field; a setting left out keeps the game's default) or
// "abtest name value..." (an A/B test's variants 0, 1, ... as whole numbers; a player gets variant worldId modulo
// their count); "gameVersion N" (the newest client version) and "url_... address" (the store pages of the update popup)
// are what server_status sends besides maintenanceMode and minimumSupportedClientVersion; '#' starts a comment.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;

public partial class GameServer
{
    DEObjectData abTests = new DEObjectData();
    DEObjectData storeUrls = new DEObjectData();
    int newestGameVersion;

    DEGameSettings LoadSettings()
    {
        DEGameSettings loaded = DEGameSettings.FromData(new DEObjectData());
        string path = Path.Combine(dataFolder, "GameSettings.txt");
        if (!File.Exists(path))
            path = Path.Combine(AppContext.BaseDirectory, "GameSettings.txt");
        if (!File.Exists(path))
            return loaded;
        foreach (string raw in File.ReadAllLines(path))
        {
            string line = raw.Split('#')[0].Trim();
            if (line.Length == 0)
                continue;
            string[] words = line.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
            string value = words.Length > 1 ? words[1] : "";
            try
            {
                if (words[0] == "abtest")
                {
                    AddAbTest(value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
                    continue;
                }
                if (words[0] == "gameVersion")
                {
                    newestGameVersion = int.Parse(value, CultureInfo.InvariantCulture);
                    continue;
                }
                if (words[0].StartsWith("url_"))
                {
                    storeUrls.SetString(words[0], value);
                    continue;
                }
                FieldInfo field = typeof(DEGameSettings).GetField(words[0]);
                if (field == null)
                    Console.WriteLine(path + ": no setting '" + words[0] + "'");
                else
                    field.SetValue(loaded, ParseSetting(field.FieldType, value));
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is IndexOutOfRangeException)
            {
                Console.WriteLine(path + ": can't read '" + line + "'");
            }
        }
        Console.WriteLine("Game settings from " + path);
        return loaded;
    }

    static object ParseSetting(Type type, string value)
    {
        if (type == typeof(bool)) return bool.Parse(value);
        if (type == typeof(int)) return int.Parse(value, CultureInfo.InvariantCulture);
        if (type == typeof(float)) return float.Parse(value, CultureInfo.InvariantCulture);
        if (type == typeof(TimeSpan)) return TimeSpan.Parse(value, CultureInfo.InvariantCulture);
        return value;
    }

    // abtest NAME V0 [V1 ...]: the test's variants, each {value}, as DEABTestManager reads them
    void AddAbTest(string[] words)
    {
        DEObjectData test = new DEObjectData();
        for (int i = 1; i < words.Length; i++)
        {
            DEObjectData variant = new DEObjectData();
            variant.SetInt("value", int.Parse(words[i], CultureInfo.InvariantCulture));
            test.SetData((i - 1).ToString(CultureInfo.InvariantCulture), variant);
        }
        abTests.SetData(words[0], test);
    }
}
