using System;

/// <summary>
/// Crew keys (iron, silver, gold): open reward safes. The home screen claims a key whose timer has run out
/// and starts the timers again once the keys are used.
/// </summary>
public abstract class DEItem_Key : DEItem
{
	public bool alwaysAwardsHighlyDesirableItem;

	public abstract string GetDrawProbabilities();

	public virtual bool DrawsHighlyDesirableItems()
	{
		return alwaysAwardsHighlyDesirableItem;
	}

	public override bool canBeSent
	{
		get { return false; }
	}

	public override DEObjectData ToData()
	{
		DEObjectData data = base.ToData();
		if (alwaysAwardsHighlyDesirableItem)
		{
			data.SetBool("alwaysAwardsHighlyDesirableItem", true);
		}
		return data;
	}

	public override void Restore(DEObjectData data)
	{
		base.Restore(data);
		alwaysAwardsHighlyDesirableItem = data.GetBool("alwaysAwardsHighlyDesirableItem", false);
	}

	/// <summary>
	/// Time until the next key timer runs out; zero when no timer runs.
	/// </summary>
	public static TimeSpan NextAvailableKeyTime(DEGameState gameState)
	{
		TimeSpan next = TimeSpan.MaxValue;
		DateTime threshold = new DateTime(2000, 1, 1);
		DateTime[] timers = { gameState.nextIronKey, gameState.nextSilverKey, gameState.nextGoldenKey };
		for (int i = 0; i < timers.Length; i++)
		{
			if (timers[i] > threshold && timers[i].Subtract(DE.serverNow) < next)
			{
				next = timers[i].Subtract(DE.serverNow);
			}
		}
		return next == TimeSpan.MaxValue ? TimeSpan.Zero : next;
	}

	/// <summary>
	/// Claims a key whose timer has run out, or starts the key timers when no key is pending.
	/// </summary>
	public static void UpdateKeyClaim()
	{
		DEGameState gameState = Game.lastKnownHomeTown;
		if (gameState == null || GameScreen_Town_Home.sendMessageFunc == null)
		{
			return;
		}

		string claimableKey = gameState.GetClaimableKeyItemId();
		if (claimableKey != null)
		{
			DEObjectData message = new DEObjectData();
			message.SetString("id", "claim_key");
			message.SetString("itemTypeId", claimableKey);
			GameScreen_Town_Home.sendMessageFunc(message, false);
		}
		else if (gameState.canStartKeyTimer)
		{
			DEObjectData message = new DEObjectData();
			message.SetString("id", "start_key_timers");
			GameScreen_Town_Home.sendMessageFunc(message, false);
		}
	}
}
