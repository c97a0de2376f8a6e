/*
 * Keeps players in a List and finds them by a linear scan on gameStateId, so one entry per id
 * holds as long as entries are only added through AddOrUpdate. ToData writes the entries under
 * "0", "1", ... in list order, and FromData reads consecutive keys back until one is missing.
 */
using System.Collections.Generic;

/// <summary>
/// An ordered list of chat players, newest first, one entry per game state id; kept in the game state
/// (chatMutedList, chatOpenTabList) and sent by the server as p2pTabsToOpen.
/// </summary>
public class DEChatPlayerList
{
	private List<DEChatPlayerDescriptor> players = new List<DEChatPlayerDescriptor>();

	public int Count()
	{
		return players.Count;
	}

	public bool IsEmpty()
	{
		return players.Count == 0;
	}

	/// <summary>
	/// Out of range gives null instead of throwing.
	/// </summary>
	public DEChatPlayerDescriptor GetByIndex(int index)
	{
		if (index < 0 || index >= players.Count)
		{
			return null;
		}
		return players[index];
	}

	public bool Contains(int gameStateId)
	{
		return IndexOf(gameStateId) >= 0;
	}

	/// <summary>
	/// A known id is renamed in place and keeps its position; only a new id goes to the front. From
	/// [7, 3], AddOrUpdate(3, ...) leaves [7, 3], and AddOrUpdate(5, ...) gives [5, 7, 3].
	/// </summary>
	public void AddOrUpdate(int gameStateId, string name)
	{
		int index = IndexOf(gameStateId);
		if (index >= 0)
		{
			players[index].name = name;
		}
		else
		{
			players.Insert(0, new DEChatPlayerDescriptor(gameStateId, name));
		}
	}

	public void RemoveGameState(int gameStateId)
	{
		int index = IndexOf(gameStateId);
		if (index >= 0)
		{
			players.RemoveAt(index);
		}
	}

	public void RemoveByIndex(int index)
	{
		if (index >= 0 && index < players.Count)
		{
			players.RemoveAt(index);
		}
	}

	private int IndexOf(int gameStateId)
	{
		for (int i = 0; i < players.Count; i++)
		{
			if (players[i].gameStateId == gameStateId)
			{
				return i;
			}
		}
		return -1;
	}

	public DEObjectData ToData()
	{
		DEObjectData data = new DEObjectData();
		for (int i = 0; i < players.Count; i++)
		{
			data.SetData(i.ToString(), players[i].ToData());
		}
		return data;
	}

	public static DEChatPlayerList FromData(DEObjectData data)
	{
		if (data == null)
		{
			return null;
		}

		DEChatPlayerList result = new DEChatPlayerList();
		// Stops at the first missing index; an entry that reads as null is skipped, so later
		// entries move up one place.
		for (int i = 0; data.ContainsKey(i.ToString()); i++)
		{
			DEChatPlayerDescriptor player = DEChatPlayerDescriptor.FromData(data.GetData(i.ToString()));
			if (player != null)
			{
				result.players.Add(player);
			}
		}
		return result;
	}
}
