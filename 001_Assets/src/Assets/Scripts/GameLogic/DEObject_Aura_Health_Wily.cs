/// <summary>
/// The biker's healing aura: a health aura as wide as the power aura.
/// </summary>
public class DEObject_Aura_Health_Wily : DEObject_Aura_Health
{
	public DEObject_Aura_Health_Wily(DEObject owner, float duration, int healingPerSecond) : base(owner, duration, healingPerSecond, 3.5f) { }
}
