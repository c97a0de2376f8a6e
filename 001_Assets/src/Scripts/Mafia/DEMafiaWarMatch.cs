/*
 * Records one raid in a war (attacker, target, round, battle and a destruction fraction) and
 * derives its lock state and scores. destruction is -1 until the raid is played, and any value of
 * zero or more counts as done. Unlock checks and timing are delegated to the war's currentRound
 * and TimeToRoundStart. ToData and FromData persist it through DEObjectData.
 */
using System;
using UnityEngine;

public class DEMafiaWarMatch
{
	private DEMafiaWarMatch()
	{
		// FromData builds on this constructor and then replaces destruction with the stored value.
		this.destruction = -1;
	}

	public DEMafiaWarMatch(int matchId, int attackerId, int targetId, int warId, int leagueId)
	{
		this._matchId = matchId;
		this._attackerId = attackerId;
		this._targetId = targetId;
		this.destruction = -1;
		this.warId = warId;
		this.leagueId = leagueId;
	}

	private int _matchId;
	public int matchId{ get{ return this._matchId; } }
	private int _attackerId;
	public int attackerId{ get{ return this._attackerId; } }
	private int _targetId;
	public int targetId{ get{ return this._targetId; } }

	public int warId;
	public int leagueId;
	public int round;
	public int battleId;
	public float destruction = -1;

	public bool IsUnlocked(DEMafiaWar war)
	{
		return this.round <= war.currentRound;
	}

	public TimeSpan TimeToUnlock(DEMafiaWar war)
	{
		return war.TimeToRoundStart(this.round);
	}

	public bool IsDone()
	{
		return this.destruction >= 0;
	}

	public int AttackerScore()
	{
		// The attacker's score is destruction clamped to 0..1, times the maximum victory points,
		// truncated. For example, 0.75 with a maximum of 100 gives 75; an unplayed raid gives 0.
		return this.destruction >= 0 ? (int)(DEMath.Clamp01(this.destruction) * DE.settings.mafiaWars_maxVictoryPoints) : 0;
	}

	public int DefenderScore()
	{
		// The defender scores only below half destruction, falling linearly to zero at 0.5. With a
		// maximum of 10, a destruction of 0 gives 10 and 0.25 gives 5; 0.5 or more, or an unplayed
		// raid, gives 0.
		return 0.0f <= this.destruction && this.destruction < 0.5f ? (int)((1.0f-DEMath.Clamp01(2.0f*this.destruction))*DE.settings.mafiaWars_maxDefensePoints) : 0;
	}

	public static DEMafiaWarMatch FromData(DEObjectData data)
	{
		if( data == null )
		{
			return null;
		}
		
		// Absent leagueId and warId keys read back as -1.
		return new DEMafiaWarMatch
		{
			_matchId = data.GetInt("_matchId"),
			_attackerId = data.GetInt("_attackerId"),
			_targetId = data.GetInt("_targetId"),
			battleId = data.GetInt("battleId"),
			destruction = data.GetFloat("destruction"),
			round = data.GetInt("round"),
			leagueId = data.GetInt("leagueId",-1),
			warId = data.GetInt("warId",-1),
		};
	}
	
	public DEObjectData ToData()
	{
		DEObjectData data = new DEObjectData();
		data.SetInt("_matchId",this._matchId);
		data.SetInt("_attackerId",this._attackerId);
		data.SetInt("_targetId",this._targetId);
		data.SetInt("battleId",this.battleId);
		data.SetFloat("destruction",this.destruction);
		data.SetInt("round",this.round);
		data.SetInt("warId",this.warId);
		
		// A negative leagueId is left out, so -1 survives a round trip through FromData's default.
		if( this.leagueId >= 0 )
		{
			data.SetInt("leagueId",this.leagueId);
		}
		return data;
	}
}
