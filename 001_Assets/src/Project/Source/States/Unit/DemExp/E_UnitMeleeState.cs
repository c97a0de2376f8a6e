/// <summary>
/// State ids of the melee units (same slots as StateId).
/// </summary>
public enum E_UnitMeleeState
{
	Idle = StateId.Idle,
	Die = StateId.Dead,
}
