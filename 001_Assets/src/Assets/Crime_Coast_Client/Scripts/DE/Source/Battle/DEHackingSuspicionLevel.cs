/// <summary>
/// How sure the battle check is that a client cheated, from none to certain.
/// </summary>
public enum DEHackingSuspicionLevel
{
	None,
	Low,
	Moderate,
	Certain,
}
