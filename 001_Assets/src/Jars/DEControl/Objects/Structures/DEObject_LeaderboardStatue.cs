/*
 * Monument variant tied to a leaderboard position of 50, with its own shop window text.
 */
using UnityEngine;

public class DEObject_LeaderboardStatue : DEObject_Monument
{
    public DEObject_LeaderboardStatue()
    { 
    }

	public override string objectTypeId
	{
		get
		{
			return "leaderboardStatue";
		}
	}

	public override string spreadsheetName
	{
		get
		{
			return "Structure_LeaderboardStatue";
        }
	}

    public override int requiredLeaderboardPosition
    {
        get { return 50; }
    }

    /// <summary>
    /// When the base gives no text, reaching the maximum quantity selects the leaderboard-only
    /// message, otherwise an empty string.
    /// </summary>
    public override string GetShopWindowText()
    {
        var ret = base.GetShopWindowText();
        if (ret == null)
        {
            if (this.HasMaxQuantityBeenReached())
            {
                ret = Priralin.UIText.Get("available_to_leaderboard_players_only");
            }
            else
                ret = string.Empty; // no extra text required
        }

        ret = Priralin.UIText.Get("leaderboard_statue_short");

        return ret;
    }

}
