// Stands in for the game's server (game.aspx): started as `GameServer [port] [dataFolder]`.
using System;
using System.IO;
using Priralin;

public static class Program
{
    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : DefaultPort();
        string dataFolder = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("CRIMECOAST_SERVER_DATA");
        if (string.IsNullOrEmpty(dataFolder))
            dataFolder = Path.Combine(AppContext.BaseDirectory, "ServerData");
        Environment.SetEnvironmentVariable("UNITY_DATA_DIR", dataFolder); // the game code's PlayerPrefs, apart from a client's

        new GameServer(port, dataFolder).Run();
    }

    // The port of the address the client is configured to use (Resources/Config/Config.txt).
    static int DefaultPort()
    {
        ConfigFileContents config = ConfigFileParser.ParseTextResource("Config/Config");
        string prefix = config.GetString("default_server_prefix");
        return new Uri(config.GetString(prefix + "_server_url")).Port;
    }
}
