using System.Runtime.CompilerServices;

// What Game.Awake joins before anything reads a spreadsheet: spreadsheets come through DERemoteSpreadsheets
// (the downloaded bundle, else Resources/Spreadsheets), read by the game through SpreadsheetCache. Done once,
// before any test, since the game keeps what it read in statics (e.g. DEInAppPurchases' catalog).
static class GameBoot
{
    [ModuleInitializer]
    internal static void JoinSpreadsheets()
    {
        Middleware.InitSpreadsheetSystem();
        Priralin.Spreadsheet.loadStringFromResource = DERemoteSpreadsheets.LoadStringFromResource;
    }
}
