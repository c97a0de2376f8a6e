/// <summary>
/// The game's currencies. Their values index per-currency arrays (storages, stock); COUNT is how many there are.
/// </summary>
public enum DECurrencyType
{
	INVALID = -1,
	Cash = 0,
	BadBlue = 1,
	Gold = 2,
	COUNT = 3,
}
