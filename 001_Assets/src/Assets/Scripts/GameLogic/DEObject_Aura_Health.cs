/*
 * The base aura's Update calls ApplyTo once per cycle for each living unit within radius; this one
 * heals only wounded allies.
 */
using UnityEngine;

/// <summary>
/// Heals the wounded units of the owner's side inside it by healingPerSecond.
/// </summary>
public class DEObject_Aura_Health : DEObject_Aura
{
	public float healingPerSecond;

	public DEObject_Aura_Health() : this(null, 0f, 0) { }

	/// <summary>
	/// Public callers get radius 1; subclasses pass their own radius through the protected
	/// constructor.
	/// </summary>
	public DEObject_Aura_Health(DEObject owner, float duration, int healingPerSecond) : this(owner, duration, healingPerSecond, 1f) { }

	protected DEObject_Aura_Health(DEObject owner, float duration, int healingPerSecond, float radius) : base(owner, duration, radius)
	{
		this.healingPerSecond = healingPerSecond;
		theTintColor = new Color(0.2f, 1f, 0.2f, 1f);
	}

	public override string objectTypeId { get { return "aura_health"; } }

	protected override void ApplyTo(DEObject_Unit unit)
	{
		if (IsOnOwnersSide(unit) && !unit.IsHealthFull())
		{
			// With a cycleTime of 0.1, healingPerSecond 10 heals 1 per cycle.
			unit.Heal(healingPerSecond * DEGameState.cycleTime, Vector2.zero, owner);
		}
	}
}
