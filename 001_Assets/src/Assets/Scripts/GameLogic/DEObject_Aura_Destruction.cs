using UnityEngine;

/// <summary>
/// The flash around a hero's power attack: shown for its duration, the damage itself is dealt by the attack.
/// </summary>
public class DEObject_Aura_Destruction : DEObject_Aura
{
	public DEObject_Aura_Destruction() : this(null, 0f, 0f) { }

	public DEObject_Aura_Destruction(DEObject owner, float duration, float radius) : base(owner, duration, radius)
	{
		theTintColor = new Color(1f, 0.3f, 0.1f, 1f);
	}

	public override string objectTypeId { get { return "aura_destruction"; } }

	protected override void ApplyTo(DEObject_Unit unit)
	{
	}
}
