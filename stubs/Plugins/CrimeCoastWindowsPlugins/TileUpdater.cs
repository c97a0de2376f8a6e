// Stands in for the game's Windows Store plugin (CrimeCoastWindowsPlugins.TileUpdater), reached only on Windows
// Store platforms: it would put the town's news on the app's live tile; there is no Start screen here, so the
// content is accepted and shown nowhere.
namespace CrimeCoastWindowsPlugins
{
    public static class TileUpdater
    {
        public static void UpdateTileWithContent(string content)
        {
            // no live tile to show it on
        }

        public static void InitTileUpdateFor(int worldId, string serverAddress)
        {
            // no live tile to keep up to date
        }
    }
}
