/// <summary>
/// A player as the chat lists them (muted players, open private tabs): the game state id and the name shown.
/// </summary>
public class DEChatPlayerDescriptor
{
	public int gameStateId = -1;
	public string name;

	public DEChatPlayerDescriptor(int gameStateId, string name)
	{
		this.gameStateId = gameStateId;
		this.name = name;
	}

	public DEObjectData ToData()
	{
		DEObjectData data = new DEObjectData();
		data.SetInt("gameStateId", this.gameStateId);
		data.SetString("name", this.name);
		return data;
	}

	public static DEChatPlayerDescriptor FromData(DEObjectData data)
	{
		if (data == null)
		{
			return null;
		}
		return new DEChatPlayerDescriptor(data.GetInt("gameStateId", -1), data.GetString("name", null));
	}
}
