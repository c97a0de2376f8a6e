/*
 * Holds one group's standing in a war (ids, score, raid counts, member game-state ids, icon and
 * name) and converts it to and from a keyed DEObjectData record. ToData writes each member under a
 * numbered "player" key. FromData reads those keys back in order until one is missing and rebuilds
 * the list through AddGameState, so zero, negative and repeated ids are dropped. ranking uses -1
 * for unset: it is written only when non-negative, and FromData restores -1 when the key is
 * absent.
 */
using UnityEngine;
using System.Collections.Generic;

public class DEMafiaWarMafia
{
	// a mafia is a group of players
	private DEMafiaWarMafia() {}

	public DEMafiaWarMafia(int groupId, int warId, int leagueId)
	{
		this._groupId = groupId;
		this._warId = warId;
		this._leagueId = leagueId;
	}

	private int _groupId;
	public int warId{ get{ return this._warId; } }
	private int _warId;
	public int groupId{ get{ return this._groupId; } }
	public int leagueId{ get{ return this._leagueId; } }
	private int _leagueId;
	private int _score;
	public int score{ get{ return this._score; } set{ this._score = value; } }

	public int totalRaids;
	public int raidsDone;

	public List<int> gameStateIds; // these are the players

	public DEIconDescriptor iconDescriptor;
	public string name;
	/// <summary>
	/// -1 means no ranking; ToData leaves the key out in that case.
	/// </summary>
	public int ranking = -1;

	public DEObjectData ToData()
	{
		DEObjectData data = new DEObjectData();
		data.SetInt("_groupId",this._groupId);
		data.SetInt("_warId",this._warId);
		data.SetInt("_leagueId",this._leagueId);
		data.SetInt("_score",this._score);
		data.SetInt("totalRaids",this.totalRaids);
		data.SetInt("raidsDone",this.raidsDone);
		data.SetString("name",this.name);

		if( this.ranking >= 0 )
		{
			data.SetInt("ranking",this.ranking);
		}

		// A null list writes no player keys, and the keys run from player0 with no gaps, matching
		// how FromData reads them.
		for( int i=0; this.gameStateIds != null && i < this.gameStateIds.Count; i++ )
		{
			data.SetInt("player"+i,this.gameStateIds[i]);
		}

		data.SetData("iconDescriptor",iconDescriptor != null ? iconDescriptor.ToData() : null);

		return data;
	}

	public static DEMafiaWarMafia FromData(DEObjectData data)
	{
		if( data == null )
		{
			DEDebug.LogErrorWithStackTrace("data is null");
			return null;
		}

		DEMafiaWarMafia result = new DEMafiaWarMafia();
		result._groupId = data.GetInt("_groupId");
		result._warId = data.GetInt("_warId");
		result._leagueId = data.GetInt("_leagueId");
		result._score = data.GetInt("_score");
		result.ranking = data.GetInt("ranking",-1);
		result.name = data.GetString("name");
		result.totalRaids = data.GetInt("totalRaids");
		result.raidsDone = data.GetInt("raidsDone");

		// Reading stops at the first missing index; for example, keys player0, player1 and player3
		// yield two ids.
		for( int i=0; data.ContainsKey("player"+i); i++ )
		{
			result.AddGameState(data.GetInt("player"+i));
		}

		result.iconDescriptor = DEIconDescriptor.FromData(data.GetData("iconDescriptor"));

		return result;
	}

	public void AddGameState(int gameStateId)
	{
		// The list is created lazily, so gameStateIds stays null until the first call, including
		// after FromData when there are no player keys.
		if( this.gameStateIds == null )
		{
			this.gameStateIds = new List<int>();
		}

		// Ids at or below zero and repeats are ignored; adding 5, 0 and 5 leaves [5].
		if( gameStateId > 0 && !this.gameStateIds.Contains(gameStateId) )
		{
			this.gameStateIds.Add(gameStateId);
		}
	}
}
