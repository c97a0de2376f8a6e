/// <summary>
/// Game-client binding of the default game state: keeps the data of a new player's town
/// (DEDefaultGameState.Create) in DEDefaultGameState.defaultGameState.
/// </summary>
public static class GCDefaultGameState
{
    public static void Init()
    {
        DEDefaultGameState.defaultGameState = DEDefaultGameState.Create().ToData().ToString();
    }
}
