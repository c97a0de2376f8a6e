/*
 * Tracks one player's part in a war: ids, power, score, a targetMatches count, and match ids of
 * raids against them (incoming) and raids they made (outgoing). The Add methods create their list
 * lazily and refuse duplicates with a logged error. ToData writes each list as numbered keys
 * ("incomingMatch_0", and so on). FromData reads them back until the first missing index and
 * creates both lists even when empty, whereas a constructed player's lists stay null until the
 * first add.
 */
using UnityEngine;
using System.Collections.Generic;

public class DEMafiaWarPlayer
{
	/// <summary>
	/// Used only by FromData, which sets every field directly.
	/// </summary>
	private DEMafiaWarPlayer() {}
	
	public DEMafiaWarPlayer(int gameStateId, int warId, int groupId, int power)
	{
		this._gameStateId = gameStateId;
		this._warId = warId;
		this._groupId = groupId;
		this._power = power;
	}

	private int _gameStateId;
	public int gameStateId{ get{ return this._gameStateId; } }
	public int score;
	private int _warId;
	public int warId{ get{ return this._warId; } }
	private int _groupId;
	public int groupId{ get{ return this._groupId; } }
	private int _power;
	public int power{ get{ return this._power; } }
	/// <summary>
	/// A plain persisted count; nothing here derives it from the match lists.
	/// </summary>
	public int targetMatches;

	public List<int> incomingMatches; // these are raids that are done against us
	public List<int> outgoingMatches; // raids we have done

	public void AddOutgoingMatch(int matchId)
	{
		if( this.outgoingMatches == null )
		{
			this.outgoingMatches = new List<int>();
		}
		
		// A repeat is logged with a stack trace and leaves the list unchanged. The id's value is
		// not checked, so zero or negative ids are accepted.
		if( this.outgoingMatches.Contains(matchId) )
		{
			DEDebug.LogErrorWithStackTrace("matchId="+matchId+" already added!");
			return;
		}
		
		this.outgoingMatches.Add(matchId);
	}
	
	/// <summary>
	/// Same rules as AddOutgoingMatch, applied to the incoming list.
	/// </summary>
	public void AddIncomingMatch(int matchId)
	{
		if( this.incomingMatches == null )
		{
			this.incomingMatches = new List<int>();
		}
		
		if( this.incomingMatches.Contains(matchId) )
		{
			DEDebug.LogErrorWithStackTrace("matchId="+matchId+" already added!");
			return;
		}
		
		this.incomingMatches.Add(matchId);
	}

	public DEObjectData ToData()
	{
		DEObjectData data = new DEObjectData();
		data.SetInt("_gameStateId",this._gameStateId);
		data.SetInt("_warId",this._warId);
		data.SetInt("_groupId",this._groupId);
		data.SetInt("_power",this._power);
		data.SetInt("score",this.score);
		data.SetInt("targetMatches",this.targetMatches);

		// Null lists write no keys; list order becomes the key index, with no gaps.
		for( int i=0; this.incomingMatches != null && i < this.incomingMatches.Count; i++ )
		{
			data.SetInt("incomingMatch_"+i,this.incomingMatches[i]);
		}

		for( int i=0; this.outgoingMatches != null && i < this.outgoingMatches.Count; i++ )
		{
			data.SetInt("outgoingMatch_"+i,this.outgoingMatches[i]);
		}

		return data;
	}

	public static DEMafiaWarPlayer FromData(DEObjectData data)
	{
		if( data == null )
		{
			return null;
		}

		DEMafiaWarPlayer result = new DEMafiaWarPlayer();
		result._gameStateId = data.GetInt("_gameStateId");
		result._warId = data.GetInt("_warId");
		result._groupId = data.GetInt("_groupId");
		result._power = data.GetInt("_power");
		result.score = data.GetInt("score");
		result.targetMatches = data.GetInt("targetMatches");

		// incomingMatch_0,incomingMatch_1,...
		result.incomingMatches = new List<int>();
		// This loop bypasses AddIncomingMatch, so duplicate ids already in the data are kept.
		for( int i=0; data.ContainsKey("incomingMatch_"+i); i++ )
		{
			result.incomingMatches.Add(data.GetInt("incomingMatch_"+i));
		}

		result.outgoingMatches = new List<int>();
		// The outgoing list is read the same way, independent of how many incoming keys were
		// found.
		for( int i=0; data.ContainsKey("outgoingMatch_"+i); i++ )
		{
			result.outgoingMatches.Add(data.GetInt("outgoingMatch_"+i));
		}

		return result;
	}
}
