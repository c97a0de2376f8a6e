/*
 * Models a timed mafia war: a start date, a number of fixed-length rounds, its leagues and a flag
 * for created matches. Every timing property compares these values against DE.serverNow, so they
 * follow the server clock. ToData and FromData round-trip the fields and each league under the
 * keys league0, league1, and so on. FromData reads leagues until the first missing index, so
 * leagues after a gap are not read.
 */
using System;
using System.Collections.Generic;

public class DEMafiaWar
{
	// a war is fought in rounds of equal length from its start date; each round unlocks more matches
	private DEMafiaWar() {}

	public DEMafiaWar(int id, DateTime startDate, int rounds, TimeSpan roundDuration)
	{
		this._id = id;
		this.startDate = startDate;
		this.rounds = rounds;
		this.roundDuration = roundDuration;
	}

	private int _id;
	public int id{ get{ return this._id; } }
	public DateTime startDate;
	public int rounds;
	public TimeSpan roundDuration;
	public bool clearedToStart; // set once the matches of the war have been created

	public List<DEMafiaWarLeague> leagues = new List<DEMafiaWarLeague>();

	/// <summary>
	/// The end is the start plus roundDuration times rounds, multiplied in ticks. For example, 3
	/// one-day rounds from noon end at noon three days later.
	/// </summary>
	private DateTime endDate{ get{ return this.startDate.Add(TimeSpan.FromTicks(this.roundDuration.Ticks * this.rounds)); } }

	public bool isInProgress
	{
		get
		{
			DateTime now = DE.serverNow;
			// The start is inclusive and the end is exclusive.
			return this.startDate <= now && now < this.endDate;
		}
	}

	public int currentRound
	{
		get
		{
			// A zero or negative duration would make the division below invalid, so round 0 is
			// reported instead.
			if( this.roundDuration.Ticks <= 0 )
			{
				return 0;
			}
			// Counts whole rounds elapsed and clamps the result to 0..rounds-1. With one-day
			// rounds, 2.5 days in gives 2, and any time before the start clamps to 0. After the
			// end the value stays at the last round; with rounds 0 the result is still 0.
			long round = DE.serverNow.Subtract(this.startDate).Ticks / this.roundDuration.Ticks;
			return (int)Math.Max(0, Math.Min(round, this.rounds - 1));
		}
	}

	/// <summary>
	/// Negative once the war has started.
	/// </summary>
	public TimeSpan timeToStart{ get{ return this.startDate.Subtract(DE.serverNow); } }

	/// <summary>
	/// In the last round this is the time until endDate. After the end it is negative, because
	/// currentRound stays clamped.
	/// </summary>
	public TimeSpan timeToEndCurrentRound{ get{ return TimeToRoundStart(this.currentRound + 1); } }

	public TimeSpan TimeToRoundStart(int round)
	{
		return this.startDate.Add(TimeSpan.FromTicks(this.roundDuration.Ticks * round)).Subtract(DE.serverNow);
	}

	public DEMafiaWarLeague GetLeagueById(int leagueId)
	{
		for( int i=0; i < this.leagues.Count; i++ )
		{
			if( this.leagues[i].id == leagueId )
			{
				return this.leagues[i];
			}
		}
		return null;
	}

	public List<DEMafiaWarLeague> GetLeaguesOrderedByRequiredPowerDesc()
	{
		List<DEMafiaWarLeague> result = new List<DEMafiaWarLeague>(this.leagues);
		// Sorts a copy, so leagues keeps its order. Comparing b to a puts the highest required
		// power first.
		result.Sort((a, b) => b.requiredPower.CompareTo(a.requiredPower));
		return result;
	}

	// only a mafia's leaders may enter it into a war
	public static bool HasAuthorityToJoinWar(DEGameState gameState)
	{
		// Requires a group id above 0 and a status at or above CoLeader in the GroupStatus order.
		return gameState != null && gameState.groupId > 0 && gameState.groupStatus >= PlayerSummary.GroupStatus.CoLeader;
	}

	public DEObjectData ToData()
	{
		DEObjectData data = new DEObjectData();
		data.SetInt("_id",this._id);
		data.SetDate("startDate",this.startDate);
		data.SetInt("rounds",this.rounds);
		data.SetTimeSpan("roundDuration",this.roundDuration);
		data.SetBool("clearedToStart",this.clearedToStart);

		for( int i=0; i < this.leagues.Count; i++ )
		{
			data.SetData("league"+i,this.leagues[i].ToData());
		}

		return data;
	}

	public static DEMafiaWar FromData(DEObjectData data)
	{
		if( data == null )
		{
			return null;
		}

		DEMafiaWar result = new DEMafiaWar();
		result._id = data.GetInt("_id");
		result.startDate = data.GetDate("startDate");
		result.rounds = data.GetInt("rounds");
		result.roundDuration = data.GetTimeSpan("roundDuration");
		result.clearedToStart = data.GetBool("clearedToStart");

		for( int i=0; data.ContainsKey("league"+i); i++ )
		{
			result.leagues.Add(DEMafiaWarLeague.FromData(data.GetData("league"+i)));
		}

		return result;
	}
}
