/// <summary>
/// Unit state ids by the names the vehicles and explosions use (same slots as StateId).
/// </summary>
public static class UnitStates
{
	public const int Idle = StateId.Idle;
	public const int IdleEditMode = StateId.Idle_Home;
	public const int IdleMove = StateId.IdleMove;
	public const int Dead = StateId.Dead;
	public const int Deploy = StateId.Deploy;
	public const int PursueTarget = StateId.Pursue;
	public const int PursuePosition = StateId.Pursue_Position;
	public const int AttackingWithFacing = StateId.Attack;
	public const int AttackPose = StateId.Attack;
	public const int RetreatWait = StateId.Retreat;
	public const int RetreatPursue = StateId.Retreat_Pursue;
	public const int WavingOff = StateId.Defeated;
	public const int Emoting = StateId.Victorious;
	public const int KNOCKED_BACK = StateId.Knockback;
	public const int BITTEN = StateId.Bitten;
	public const int POISONED = StateId.Poisoned;
}
