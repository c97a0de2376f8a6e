/// <summary>
/// Unit state ids by the names the housing structures use (same slots as StateId).
/// </summary>
public enum DEUnitState
{
	Move = StateId.Pursue_Position,
	IdleMove = StateId.IdleMove,
	HouseDeploy = StateId.HouseDeploy,
}
