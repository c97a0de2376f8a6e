/// <summary>
/// Handles "ogsm" messages by passing each numbered sub-message, keyed "0", "1", … up to the first
/// missing key, to the last known home town. Failures are only logged, and it always returns true.
/// </summary>
public class DEMessageHandler_OnlineGameStateMessages : DEMessageHandler
{
	public string messageType
	{
		get
		{
			return "ogsm";
		}
	}

	public bool HandleMessage(DEObjectData data)
	{
		if (data == null)
		{
			DEDebug.LogError("DEMessageHandler_OnlineGameStateMessages - data is null!");
		}
		for (int i = 0; data.ContainsKey(string.Concat(i)); i++)
		{
			DEObjectData message = data.GetData(string.Concat(i));
			if (message == null)
			{
				DEDebug.LogError("Unable to get message index " + i);
			}
			else if (!Game.lastKnownHomeTown.ProcessMessage(message))
			{
				DEDebug.LogWarning("Unable to handle online gamestate message: " + message);
			}
		}
		return true;
	}
}
