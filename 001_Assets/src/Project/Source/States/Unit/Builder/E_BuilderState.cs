/// <summary>
/// The builder's state ids (same slots as StateId; building and repairing are the one Build state).
/// </summary>
public enum E_BuilderState
{
	Idle = StateId.Idle,
	Build = StateId.Build,
	Repair = StateId.Build,
	Die = StateId.Dead,
}
