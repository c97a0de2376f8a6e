/*
 * Requests the tournament top-players list for a hood and arena, and caches the latest parsed list
 * in a static field. The request is only queued, so the cache and the callback are filled later,
 * when the response arrives. Until then HasReceivedLeaderboard returns false and Get returns null.
 */
using UnityEngine;


public static class Leaderboard
{
	static DataItemList<PlayerSummary> playerSummaryList = null;
	
	public delegate void ReceivedLeadeboardCallback(DataItemList<PlayerSummary> leaderboard, DEObjectData responseData);

	public static void Request(ReceivedLeadeboardCallback callback, int hoodId, int arenaId)
	{
		DEServerRequest serverRequest = new DEServerRequest();
		
		serverRequest.SetString("action", "tourney_top_players");
		serverRequest.SetInt("hoodId", hoodId);
		serverRequest.SetInt("arenaId", arenaId);
		
		serverRequest.SetResponseCallback( (DEObjectData responseData) =>
		{
			DataItemList<PlayerSummary> leaderboard = DataItemList<PlayerSummary>.FromData(responseData);
			// When the conversion fails, the previously cached list is kept and the callback is
			// not called.
			if (leaderboard == null)
			{
				DEDebug.LogError("Unable to convert leaderboard");
				return;
			}
			
			Leaderboard.playerSummaryList = leaderboard;
			
			if (callback != null)
				callback(Leaderboard.playerSummaryList, responseData);
			
			return;
		});
		
		Game.serverConnection.Enqueue(serverRequest);
	}
	
	public static bool HasReceivedLeaderboard()
	{
		return Leaderboard.playerSummaryList != null;
	}
	
	public static DataItemList<PlayerSummary> Get()
	{
		return Leaderboard.playerSummaryList;
	}

	
}
