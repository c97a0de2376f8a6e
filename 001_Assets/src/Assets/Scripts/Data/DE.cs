using System;
using Priralin;

/// <summary>
/// Engine-wide state shared by the game rules: the game settings the server sends with the time check,
/// the server's clock, a random source for things outside the deterministic simulation, and the ids of the
/// states every unit registers.
/// </summary>
public static class DE
{
	private static DEGameSettings _settings;

	/// <summary>
	/// The settings installed by InitSettings; until the server has sent any, the defaults DEGameSettings reads from empty data.
	/// </summary>
	public static DEGameSettings settings
	{
		get
		{
			if (_settings == null)
			{
				InitSettings(DEGameSettings.FromData(new DEObjectData()));
			}
			return _settings;
		}
	}

	public static void InitSettings(DEGameSettings newSettings)
	{
		if (newSettings == null)
		{
			DEDebug.LogError("DE.InitSettings - settings are null");
			return;
		}
		newSettings.KeepValuesSafe();
		_settings = newSettings;
	}

	/// <summary>
	/// The server's time when it is known (ServerTime), else the device's.
	/// </summary>
	public static DateTime serverNow
	{
		get
		{
			DateTime now;
			ServerTime.Get(out now);
			return now;
		}
	}

	public static readonly Random random = new Random();

	/// <summary>
	/// This assembly is the client; the server runs the same rules with this set.
	/// </summary>
	public static bool isServer = false;

	public static TimeSpan snitchTimeInterval
	{
		get { return TimeSpan.FromHours(settings.snitchTimeIntervalHours); }
	}

	/// <summary>
	/// Reward for liking or following the game (facebook_liked, twitter_followed, ... commands).
	/// </summary>
	public static DECurrencyAmount currencyToLikeOrFollow
	{
		get { return DECurrencyAmount.Create(DECurrencyType.Gold, 10); }
	}

	// State ids the shared unit states switch to (see StateId).
	public const int STATE_IDLE = StateId.Idle_WithDelay;
	public const int STATE_IDLE_STAND = StateId.Idle;
	public const int STATE_PURSUE = StateId.Pursue;
	public const int STATE_MELEE_PURSUE = StateId.Pursue;
	public const int STATE_ATTACK = StateId.Attack;
	public const int STATE_MELEE_ATTACK = StateId.Attack;
	public const int STATE_DIE = StateId.Dead;
}
