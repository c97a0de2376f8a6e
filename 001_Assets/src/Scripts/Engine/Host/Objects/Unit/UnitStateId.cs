/// <summary>
/// Unit state ids by the names the character units register their states under (same slots as StateId).
/// </summary>
public static class UnitStateId
{
	/// <summary>
	/// Each constant aliases a StateId value, so a state registered under a UnitStateId is found
	/// under the matching StateId and vice versa.
	/// </summary>
	public const int Idle = StateId.Idle;
	public const int IdleWithDelay = StateId.Idle_WithDelay;
	public const int IdleSheltered = StateId.Idle_Sheltered;
	/// <summary>
	/// Standby shares the Idle_Home slot.
	/// </summary>
	public const int Standby = StateId.Idle_Home;
	public const int AttackMelee = StateId.Attack;
	/// <summary>
	/// AttackDistance maps to the EffectiveAttack slot rather than a separate distance id.
	/// </summary>
	public const int AttackDistance = StateId.EffectiveAttack;
	public const int PursueMelee = StateId.Pursue;
	public const int IdleMove = StateId.IdleMove;
	public const int Die = StateId.Dead;
	public const int Build = StateId.Build;
	public const int Defeated = StateId.Defeated;
	public const int Victorious = StateId.Victorious;
	public const int Retreat = StateId.Retreat;
	public const int RetreatAttack = StateId.Retreat_Attack;
	public const int RetreatPursue = StateId.Retreat_Pursue;
	public const int KnockedBack = StateId.Knockback;
	public const int Jailed = StateId.Jailed;
	public const int JailedMove = StateId.JailedMove;
	public const int SpecialAbilityTrigger = StateId.SpecialAbility;
	public const int Toucan_PlanNextStep = StateId.Planning_Step;
	public const int Toucan_PursuePosition = StateId.Toucan_Pursue;
	/// <summary>
	/// Toucan_Retreat equals Retreat, so both names address the same registered state.
	/// </summary>
	public const int Toucan_Retreat = StateId.Retreat;
}
