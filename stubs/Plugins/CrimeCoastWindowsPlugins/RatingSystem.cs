// Stands in for the game's Windows Store plugin (CrimeCoastWindowsPlugins.RatingSystem), reached only on Windows
// Store platforms: Go would open the store's rating page; there is no store here, so the request goes nowhere.
namespace CrimeCoastWindowsPlugins
{
    public static class RatingSystem
    {
        public static void Go()
        {
            // no store to open a rating page in
        }
    }
}
