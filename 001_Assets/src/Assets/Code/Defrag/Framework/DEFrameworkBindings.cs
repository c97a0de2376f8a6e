/// <summary>
/// Static startup hook whose Init forwards to GCDefaultGameState.Init.
/// </summary>
public static class DEFrameworkBindings
{
    public static void Init()
    {
        GCDefaultGameState.Init();
    }
}
