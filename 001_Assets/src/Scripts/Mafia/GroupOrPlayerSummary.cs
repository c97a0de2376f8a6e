/*
 * Two summary records used in listings. Each converts to and from DEObjectData, which lets
 * DataItemList carry them. PlayerSummary also maps its group rank to a text id and to localized
 * text through Priralin.UIText, and computes the remaining snitching cool-down from
 * DE.snitchTimeInterval and DE.serverNow. Several optional fields use a sentinel (-1,
 * DateTime.MinValue or OnlineStatus.Hidden) that ToData omits and FromData restores as the
 * default, so unset values survive a round trip.
 */
using System;

public class PlayerSummary : DataConvertible
{
	public int id;
	public int totalPoints;
	public int totalTrophies;
	public int power;
	public string playerName;
	public int groupId;
	public string groupName;
	public GroupStatus groupStatus;
	public int troopsDonated;
	public int troopsReceived;
	public DEIconDescriptor iconDescriptor;
	public OnlineStatus onlineStatus;
	/// <summary>
	/// MinValue means never caught; ToData leaves the date out in that case.
	/// </summary>
	public DateTime lastCaughtSnitching = DateTime.MinValue;
	public int protectorId = -1;
	public int leaderboardPosition = -1;
	public int mansionLevel = -1;
	public int referralLastClaimedMansionLevel = -1;

	public TimeSpan caughtSnitchingCoolDownTime
	{
		get
		{
			// The result is last caught plus the interval minus now: positive while cooling down,
			// negative once over. With a one-hour interval and a catch twenty minutes ago, it is
			// forty minutes. For MinValue it is far below zero.
			return this.lastCaughtSnitching.Add(DE.snitchTimeInterval).Subtract(DE.serverNow);
		}
	}

	public enum GroupStatus
	{
		/// <summary>
		/// _Min and _Max alias Member and Leader, bounding the four real ranks 0 to 3. Invalid
		/// follows _Max and so takes the value 4, outside that range.
		/// </summary>
		_Min=Member,
		Member=0,
		Senior,
		CoLeader,
		Leader,
		_Max=Leader,
		Invalid,
	}

	public enum OnlineStatus
	{
		/// <summary>
		/// Hidden is 0, the default value; ToData omits it and FromData falls back to it.
		/// </summary>
		Hidden,
		Offline,
		Online,
	}

	public string TextIdForGroupStatus()
	{
		return TextIdForGroupStatus(this.groupStatus);
	}

	public string TextForGroupStatus()
	{
		return TextForGroupStatus(this.groupStatus);
	}

	/// <summary>
	/// The aliases _Min and _Max match the Member and Leader cases. Any other value, such as an
	/// out-of-range number cast in by FromData, logs an error and returns "invalid".
	/// </summary>
	public static string TextIdForGroupStatus(GroupStatus groupStatus)
	{
		switch( groupStatus )
		{
		case GroupStatus.Member:
			return "status_member";
		case GroupStatus.Senior:
			return "status_senior";
		case GroupStatus.CoLeader:
			return "status_coleader";
		case GroupStatus.Leader:
			return "status_leader";
		case GroupStatus.Invalid:
			return "status_invalid";
		}

		DEDebug.LogError("Unable to retrieve text id for group status="+groupStatus);
		return "invalid";
	}

	public static string TextForGroupStatus(GroupStatus groupStatus)
	{
		// An unknown status looks up the "invalid" id.
		return Priralin.UIText.Get(TextIdForGroupStatus(groupStatus));
	}

	public DEObjectData ToData()
	{
		DEObjectData result = new DEObjectData();
		result.SetInt("id",this.id);
		result.SetInt("totalPoints",this.totalPoints);
		result.SetInt("totalTrophies",this.totalTrophies);
		result.SetString("playerName",this.playerName);
		result.SetString("groupName",this.groupName);
		result.SetInt("groupId",this.groupId);
		// Stored as an int. FromData casts it back without a range check, so unknown numbers
		// survive as out-of-range enum values.
		result.SetInt("groupStatus",(int)this.groupStatus);
		result.SetInt("troopsDonated",this.troopsDonated);
		result.SetInt("troopsReceived",this.troopsReceived);
		// protectorId and leaderboardPosition are always written, even at -1.
		result.SetInt("protectorId",this.protectorId);
		result.SetInt("power",this.power);
		result.SetData("iconDescriptor",iconDescriptor != null ? iconDescriptor.ToData() : null);
		result.SetInt("leaderboardPosition",this.leaderboardPosition);
		if( this.onlineStatus != OnlineStatus.Hidden )
		{
			result.SetInt("onlineStatus",(int)this.onlineStatus);
		}
		if( this.lastCaughtSnitching != DateTime.MinValue )
		{
			result.SetDate("lastCaughtSnitching",this.lastCaughtSnitching);
		}
		// Both mansion levels are written only when set, that is zero or more.
		if( this.mansionLevel >= 0 )
		{
			result.SetInt("mansionLevel",this.mansionLevel);
		}
		if( this.referralLastClaimedMansionLevel >= 0 )
		{
			result.SetInt("referralLastClaimedMansionLevel",this.referralLastClaimedMansionLevel);
		}
		return result;
	}
    
	public static PlayerSummary FromData(DEObjectData data)
	{
		PlayerSummary result = null;
		if( data != null )
		{
			result = new PlayerSummary();
			result.id = data.GetInt("id");
			result.totalPoints = data.GetInt("totalPoints");
			result.totalTrophies = data.GetInt("totalTrophies");
			result.playerName = data.GetString("playerName");
			// Older or partial records fall back to no group (-1), a null group name, the Member
			// rank and zero troop counts.
			result.groupId = data.GetInt("groupId",-1);
			result.groupName = data.GetString("groupName",null);
			result.groupStatus = (GroupStatus)data.GetInt("groupStatus",(int)GroupStatus.Member);
			result.troopsDonated = data.GetInt("troopsDonated",0);
			result.troopsReceived = data.GetInt("troopsReceived",0);
			result.lastCaughtSnitching = data.GetDate("lastCaughtSnitching",DateTime.MinValue);
			result.protectorId = data.GetInt("protectorId",-1);
			result.power = data.GetInt("power",0);
			result.iconDescriptor = DEIconDescriptor.FromData(data.GetData("iconDescriptor"));
			result.leaderboardPosition = data.GetInt("leaderboardPosition",-1);
			// A missing key gives Hidden, matching ToData's omission.
			result.onlineStatus = (OnlineStatus)data.GetInt("onlineStatus",(int)OnlineStatus.Hidden);
			result.mansionLevel = data.GetInt("mansionLevel",-1);
			result.referralLastClaimedMansionLevel = data.GetInt("referralLastClaimedMansionLevel",-1);
		}
		return result;
	}
}

/// <summary>
/// Group counterpart to PlayerSummary. leaderboardPosition and reputation use -1 as unset; unlike
/// PlayerSummary's optional fields they are always written, and they read back with -1 as the
/// default.
/// </summary>
public class GroupSummary : DataConvertible
{
	public int id;
	public int totalPoints;
	public int totalTrophies;
	public string name;
	public string leaderName;
	public DEIconDescriptor iconDescriptor;
	public int leaderboardPosition = -1;
    public int reputation = -1;

	public DEObjectData ToData()
	{
		DEObjectData result = new DEObjectData();
		result.SetInt("id",this.id);
		result.SetInt("totalPoints",this.totalPoints);
		result.SetInt("totalTrophies",this.totalTrophies);
		result.SetString("leaderName",this.leaderName);
		result.SetString("name",this.name);
		result.SetData("iconDescriptor",iconDescriptor != null ? iconDescriptor.ToData() : null);
		result.SetInt("leaderboardPosition",this.leaderboardPosition);
        result.SetInt("reputation", this.reputation);
		return result;
	}

	public static GroupSummary FromData(DEObjectData data)
	{
		GroupSummary result = null;
		if( data != null )
		{
			result = new GroupSummary();
			result.id = data.GetInt("id");
			result.totalPoints = data.GetInt("totalPoints");
			result.totalTrophies = data.GetInt("totalTrophies");
			result.name = data.GetString("name");
			result.leaderName = data.GetString("leaderName");
			// A missing icon record is passed to DEIconDescriptor.FromData as is.
			result.iconDescriptor = DEIconDescriptor.FromData(data.GetData("iconDescriptor"));
			result.leaderboardPosition = data.GetInt("leaderboardPosition",-1);
            result.reputation = data.GetInt("reputation", -1);
		}
		return result;
	}
}
