/*
 * Builds a fresh DEGameState whose lastRemovableGiven is stamped with the current server time.
 */
using System.Collections.Generic;
using Priralin;

using WorldDict = System.Collections.Generic.Dictionary<uint, UnityEngine.Vector2>;
using AttackInfo = Priralin.Pair<uint, UnityEngine.Vector2>;

public class DEDefaultGameState
{
    public static string defaultGameState = string.Empty;
    public static DEGameState Create()
    {
        DEGameState defaultGameState = new DEGameState();

        defaultGameState.lastRemovableGiven = DE.serverNow;

        return defaultGameState;
    }
}
