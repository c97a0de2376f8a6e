/// <summary>
/// Celeste's state ids (same slots as StateId).
/// </summary>
public enum E_CelesteState
{
	Idle = StateId.Idle,
	Die = StateId.Dead,
	Retreat = StateId.Retreat,
}
