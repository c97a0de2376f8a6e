/// <summary>
/// Pumps the messages that native platform plugins post to the game, once a frame (Middleware.Update).
/// This build has no native plugin, so there is nothing to deliver.
/// </summary>
public static class Messaging
{
	/// <summary>
	/// An empty body, so each per-frame call returns at once.
	/// </summary>
	public static void Update()
	{
	}
}
