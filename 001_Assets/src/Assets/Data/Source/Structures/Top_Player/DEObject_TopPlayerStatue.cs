/// <summary>
/// Defines the top-player statue monument by giving it a fixed type id and spreadsheet name,
/// setting its required leaderboard position to 0 and returning the localized text under
/// "top_player_statue_short" for the shop window.
/// </summary>
public class DEObject_TopPlayerStatue : DEObject_Monument {

	// ------------------------------------------------------------
	// identification
	// ------------------------------------------------------------

	public		override	string	objectTypeId
	{
		get { return "topPlayerStatue"; }
	}

	public		override	string	spreadsheetName
	{
		get { return "Structure_TopPlayerStatue"; }
	}

	// ------------------------------------------------------------
	// requirements (e.g. being top clan in country)
	// ------------------------------------------------------------

	public		override	int	requiredLeaderboardPosition
	{
		get { return 0; }
	}

	// ------------------------------------------------------------
	// UIShop and store window
	// ------------------------------------------------------------

	public		override	string	GetShopWindowText()		{ return Priralin.UIText.Get("top_player_statue_short"); }
}
