/// <summary>
/// Kinds of damage, as the hit recorder counts them (the numbers are the ones the explosions pass).
/// </summary>
public enum DEDamageType
{
	Explosion_Friendly = 18,
	Explosion_Enemy = 37,
}
