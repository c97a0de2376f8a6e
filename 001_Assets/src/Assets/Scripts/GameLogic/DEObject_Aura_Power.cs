using UnityEngine;

/// <summary>
/// Makes the owner's side invincible (and larger) while inside.
/// </summary>
public class DEObject_Aura_Power : DEObject_Aura
{
	public DEObject_Aura_Power() : this(null, 0f, 0f) { }

	public DEObject_Aura_Power(DEObject owner, float duration, float radius) : base(owner, duration, radius)
	{
		theTintColor = new Color(1f, 0.85f, 0.2f, 1f);
	}

	public override string objectTypeId { get { return "aura_power"; } }

	protected override void ApplyTo(DEObject_Unit unit)
	{
		if (IsOnOwnersSide(unit))
		{
			unit.powerAuraFrames = 2;
		}
	}
}
