/// <summary>
/// Unit state ids by the names the shared character states switch to (same slots as StateId).
/// </summary>
public enum StateType
{
	StandIdle = StateId.Idle,
	IdleSheltered = StateId.Idle_Sheltered,
	ReturnToWork = StateId.IdleMove,
	StandDistanceAttackFormation = StateId.Attack,
	StandDistanceAttack = StateId.EffectiveAttack,
	MoveToAttack = StateId.Pursue,
	MoveIntoIdle = StateId.Pursue,
	Dead = StateId.Dead,
	Retreat = StateId.Retreat,
	Jailed = StateId.Jailed,
	JailedMove = StateId.JailedMove,
}
