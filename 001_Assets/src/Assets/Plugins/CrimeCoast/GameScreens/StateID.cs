namespace SelmebexGames.Base
{
	/// <summary>
	/// Unit state ids by the names the intro battle uses (same slots as StateId).
	/// </summary>
	public enum StateID
	{
		IDLE = StateId.Idle,
		PURSUE_DIST = StateId.Pursue_Distance,
		SOLDIER_FLEE = StateId.Retreat,
		SOLDIER_RARE_SHOOT_RANGE = StateId.Retreat_Attack,
		CELEBRATE = StateId.Victorious,
	}
}
