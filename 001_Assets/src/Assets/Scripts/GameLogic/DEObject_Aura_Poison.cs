using UnityEngine;

/// <summary>
/// Damages the units of the other side inside it by damagePerSecond (the lab's contamination).
/// </summary>
public class DEObject_Aura_Poison : DEObject_Aura
{
	public static readonly Color poisonAuraColor = new Color(0.4f, 1f, 0.1f, 1f);

	public float damagePerSecond;

	public DEObject_Aura_Poison() : this(null, 0f, 0) { }

	public DEObject_Aura_Poison(DEObject owner, float duration, int damagePerSecond) : base(owner, duration, 1f)
	{
		this.damagePerSecond = damagePerSecond;
		theTintColor = poisonAuraColor;
	}

	public override string objectTypeId { get { return "aura_poison"; } }

	protected override void ApplyTo(DEObject_Unit unit)
	{
		if (!IsOnOwnersSide(unit))
		{
			float damage = damagePerSecond * DEGameState.cycleTime;
			unit.TakeHit(damage, damage, unit.position2D - position2D, this, true, true, false);
		}
	}
}
