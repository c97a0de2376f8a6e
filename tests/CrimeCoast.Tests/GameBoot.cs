using System.Reflection;
using System.Runtime.CompilerServices;
using Priralin;

// What Game.Awake joins before anything reads a spreadsheet: spreadsheets come through DERemoteSpreadsheets
// (the downloaded bundle, else Resources/Spreadsheets), read by the game through SpreadsheetCache. Done once,
// before any test, since the game keeps what it read in statics (e.g. DEInAppPurchases' catalog).
static class GameBoot
{
    /// <summary>
    /// A module initializer runs once, before any test in this assembly, so no test reads a sheet
    /// before the loader is set.
    /// </summary>
    [ModuleInitializer]
    internal static void JoinSpreadsheets()
    {
        Middleware.InitSpreadsheetSystem();
        // The loader is set after InitSpreadsheetSystem, in the same order Game.Awake joins them,
        // so every later sheet read goes through DERemoteSpreadsheets.
        Priralin.Spreadsheet.loadStringFromResource = DERemoteSpreadsheets.LoadStringFromResource;
    }

    // What Game.Start holds once the player is in, for a test that opens the game's UI without it: the server session
    // and the UI's safe area (null, null: let them go again).
    internal static void SetSession(DEServerConnection connection, UIControl_DrawCall safeArea)
    {
        // The fields are found by name. If either is renamed in Game, GetField returns null and
        // SetValue throws NullReferenceException.
        BindingFlags statics = BindingFlags.NonPublic | BindingFlags.Static;
        typeof(Game).GetField("_serverConnection", statics).SetValue(null, connection);
        typeof(Game).GetField("_safeArea", statics).SetValue(null, safeArea);
    }
}
