// Stands in for the Amazon GameCircle Unity plugin's AGSClient (global namespace, as in the plugin): the members
// Game.Start calls. No GameCircle service is reached: Init answers that the service is not ready.
using System;

public class AGSClient
{
    public static event Action ServiceReadyEvent;
    public static event Action<string> ServiceNotReadyEvent;

    public static void Init(bool supportsLeaderboards, bool supportsAchievements, bool supportsWhispersync)
    {
        if (ServiceNotReadyEvent != null)
            ServiceNotReadyEvent("GameCircle is not available");
    }
}
