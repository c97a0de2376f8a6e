/*
 * Holds a group's identity, settings, leader, standing and member summaries on the client. ToData
 * and FromData convert it to and from DEObjectData, and FromData also sorts the members by
 * totalPoints, highest first. CalcPowerFromSummaryList and HasMember read the member list.
 * SubmitChangeGroupDataRequest is static, sends a settings change to the server and reports
 * success when the response arrives.
 */
using System;

public class DEGroupState
{
	public int								id = -1;
	public string							name;
	public string							groupInfo;
	public bool								approvalNeeded;
	public DEIconDescriptor					iconDescriptor;
	public int								leaderGameStateId = -1;
	public int 								reputation;
	public int 								totalTrophies;
	public bool 							disqualifiedFromWar;
	public DataItemList<PlayerSummary>		playerSummaryList	= new DataItemList<PlayerSummary>( );

	/// <summary>
	/// Returns the integer average of member power, with the fraction dropped, or -1 when the list
	/// is null or empty. For example, powers of 10 and 11 give 21 / 2 = 10.
	/// </summary>
	public int CalcPowerFromSummaryList()
	{
		if ( playerSummaryList == null || playerSummaryList.count <= 0 )
		{
			return -1;
		}

		int summedPoints = 0;
		for ( int i = 0; i < playerSummaryList.count; i++ )
		{
			summedPoints += playerSummaryList.GetAt( i ).power;
		}

		return summedPoints / playerSummaryList.count;
	}

	public DEObjectData ToData()
	{
		DEObjectData returnValue = new DEObjectData();
		
		returnValue.SetInt("id", id);
		returnValue.SetString("name", name);
		returnValue.SetString("groupInfo", groupInfo);
		returnValue.SetBool("approvalNeeded", approvalNeeded);
		// A missing icon is stored as null data. FromData passes whatever GetData returns straight
		// to DEIconDescriptor.FromData.
		returnValue.SetData("_iconDescriptor", iconDescriptor != null ? iconDescriptor.ToData() : null);
		returnValue.SetInt("leaderGameStateId", leaderGameStateId);
		returnValue.SetInt("reputation", reputation);
		returnValue.SetInt("totalTrophies", totalTrophies);
		returnValue.SetBool("disqualifiedFromWar", disqualifiedFromWar);
		returnValue.SetData("playerSummaryList", playerSummaryList.ToData());
		
		return returnValue;
	}

	public override string ToString()
	{
		return ToData().ToString();
	}

	public static DEGroupState FromData(DEObjectData data)
	{
		// Null or empty data gives null rather than a group with default values.
		if (data == null || data.isEmpty) { return null; }
		
		DEGroupState returnValue = new DEGroupState();
		
		returnValue.name = data.GetString("name");
		returnValue.id = data.GetInt("id");
		// Only groupInfo, approvalNeeded and disqualifiedFromWar pass defaults here, an empty
		// string or false. The other fields rely on the getter's own handling of a missing key.
		returnValue.groupInfo = data.GetString("groupInfo", String.Empty);
		returnValue.approvalNeeded = data.GetBool("approvalNeeded", false);
		returnValue.iconDescriptor = DEIconDescriptor.FromData(data.GetData("_iconDescriptor"));
		returnValue.leaderGameStateId = data.GetInt("leaderGameStateId");
		returnValue.reputation = data.GetInt("reputation");
		returnValue.totalTrophies = data.GetInt("totalTrophies");
		returnValue.disqualifiedFromWar = data.GetBool("disqualifiedFromWar", false);
		returnValue.playerSummaryList = DataItemList<PlayerSummary>.FromData(data.GetData("playerSummaryList"));

		// Sort list by total points descending
		returnValue.playerSummaryList.list.Sort(delegate (PlayerSummary x, PlayerSummary y)
		{
			// Subtracting x from y sorts in descending order. With x = 50 and y = 80 the result is
			// 30, which is positive, so x goes after y.
			return y.totalPoints - x.totalPoints;
		});

		return returnValue;
	}

	/// <summary>
	/// Scans the list in order and compares each PlayerSummary id with worldId. It returns at the
	/// first match.
	/// </summary>
	public bool HasMember(int worldId)
	{
		for (int i = 0; i < playerSummaryList.list.Count; i++)
		{
			PlayerSummary ps = playerSummaryList.list[i];
			if (ps.id == worldId)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// The callback ignores the response data and does not update any local DEGroupState. It only
	/// shows a message and plays a sound.
	/// </summary>
	public static void SubmitChangeGroupDataRequest(string groupInfo, bool approvalNeededState, DEIconDescriptor iconDescriptor)
	{
		DEServerRequest request = new DEServerRequest();
		request.SetString("action", "group_change_info");
		request.SetBool("approvalNeeded", approvalNeededState);
		request.SetData("iconDescriptor", iconDescriptor != null ? iconDescriptor.ToData() : null);
		request.SetString("info", groupInfo);
			
		request.SetResponseCallback(delegate(DEObjectData responseData)
		{
			// Report success
			UserMessages.ReportId("group_info_changed");
			AudioManager.Play("game_training_complete");
		});
		
		// enqueue request AFTER settings callback
		Game.serverConnection.Enqueue(request);
	}
}
