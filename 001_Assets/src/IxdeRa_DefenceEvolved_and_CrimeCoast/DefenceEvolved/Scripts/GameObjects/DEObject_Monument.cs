/*
 * Provides an abstract 1x1 decoration that can only be built near the top of the leaderboard. It
 * shows a full statue (level 1) while the rank is within requiredLeaderboardPosition and a partial
 * statue (level 2) otherwise. It also accumulates how long the full statue has been held. Save and
 * Restore persist the state, the time it was obtained and the earlier time held. Outside battle
 * mode, Update runs the rank check only on the first pass of each instance, because
 * updatedMonument is set then and never cleared here.
 */
using System;

public abstract class DEObject_Monument : DEObject_Decoration
{
	public abstract int requiredLeaderboardPosition { get; }

	public DEObject_Monument() : base()
	{
		shape = new FShape_Rect(new UnityEngine.Vector2(1, 1));
	}

	public override UnityEngine.Vector2 gridArea
	{
		get { return new UnityEngine.Vector2(1f, 1f); }
	}

	public override DEObjectData Save()
	{
		DEObjectData data = base.Save();
		data.SetInt("monumentState", (int)monumentState);
		data.SetDate("dateObtained", dateObtained);
		data.SetTimeSpan("previousTimeHeld", previousTimeHeld);
		return data;
	}

	public override bool Restore(DEObjectData data)
	{
		if (!base.Restore(data))
		{
			return false;
		}

		monumentState = (MonumentState)data.GetInt("monumentState");
		// A missing date restores as DateTime.MaxValue, meaning the full statue was never
		// obtained.
		dateObtained = data.GetDate("dateObtained", DateTime.MaxValue);
		previousTimeHeld = data.GetTimeSpan("previousTimeHeld");

		return true;
	}

	/// <summary>
	/// Returns true, meaning building is blocked, if one already exists, if trophies are below the
	/// minimum, or if the rank is unknown (negative) or worse than required. Example: with required
	/// rank 10, a rank of 12 blocks it.
	/// </summary>
	public override bool HasMaxQuantityBeenReached()
	{
		if (world.CountObjectsWithId(objectTypeId) > 0)
		{
			return true;
		}

		if (world.totalTrophies < DE.settings.minimumScoreToBuildStatues)
		{
			return true;
		}

		int leaderboardPosition = world.lastKnownLeaderboardPosition;
		if (leaderboardPosition < 0 || leaderboardPosition > requiredLeaderboardPosition)
		{
		    return true;
		}
		
		return false;
	}

	public override string GetShopWindowText()
	{
		if (world.CountObjectsWithId(objectTypeId) > 0)
		{
			return Priralin.UIText.Get("monument_already_acquired");
		}
		return null;
	}
	
	/// <summary>
	/// An owned monument shows no text, and an unowned one shows "locked" whenever any build gate
	/// fails.
	/// </summary>
	public override string GetBottomWindowText()
	{
		if (world.CountObjectsWithId(objectTypeId) > 0)
		{
			return ""; // No-op
		}

		if (HasMaxQuantityBeenReached())
		{
			return Priralin.UIText.Get("locked");
		}
		return "";
	}

	private MonumentState monumentState = MonumentState.NotSet;

	/// <summary>
	/// MaxValue stands for "never obtained"; subtracting it from now gives a negative span, which
	/// UpdateMonumentState checks for.
	/// </summary>
	private DateTime dateObtained = DateTime.MaxValue;
	private TimeSpan previousTimeHeld = TimeSpan.Zero;
	private bool updatedMonument = false;

	private TimeSpan totalTimeHeld
	{
	    get
	    {
	        if (monumentState == MonumentState.FullStatue)
	        {
	            // Time held is live only in the full state, where the current stretch since
	            // dateObtained is added to the stored total.
	            return previousTimeHeld.Add(world.now.Subtract(dateObtained));
	        }
	        else
	        {
	            return previousTimeHeld; 
	        }  
	    }
	}

	protected virtual bool displayTimeHeld { get { return true; } }

	public override void Update()
	{
	    base.Update();
	    
	    // In battle mode we don't know the score
	    if (world.battleMode)
	    {
	        return;
	    }
	    
	    UpdateMonumentState();
	}

	protected virtual void UpdateMonumentState()
	{
		MonumentState currentState = MonumentState.FullStatue; // always start with a default status

		if (updatedMonument == false)
		{
			int rank = world.lastKnownLeaderboardPosition;
			if (rank < 0 || rank > requiredLeaderboardPosition) //must be top X to get the full statue
			{
				currentState = MonumentState.PartialStatue;
			}
			else
			{
				currentState = MonumentState.FullStatue;
			}


			// On the first run monumentState is NotSet, so a transition always happens and sets
			// the level and full hitpoints.
			if (currentState != monumentState)
			{
				// This code is run once on load and once every time we change state from one to another.
				if (currentState == MonumentState.FullStatue)
				{
					dateObtained = world.now;
					level = 1;
					SetHitpoints(CalcMaxHitPoints());
				}

				if (currentState == MonumentState.PartialStatue)
				{
					// If the full statue was never held, dateObtained is MaxValue and the span is
					// negative, so nothing is added.
					TimeSpan span = world.now.Subtract(dateObtained);
					if (span.TotalMinutes > 0)
					{
						previousTimeHeld = previousTimeHeld.Add(span);
					}
					level = 2;
					SetHitpoints(CalcMaxHitPoints());
				}
				monumentState = currentState;
			}
			updatedMonument = true;
		}
	}

	enum MonumentState
	{
		NotSet,
		FullStatue,
		PartialStatue
	}

	public override void PopulateInfoGrid(PopulateInfoGridDelegate addContentLine, bool forUpgrade, int upgradeItemIndex)
	{
	    base.PopulateInfoGrid(addContentLine, forUpgrade, upgradeItemIndex);
	    
	    if (displayTimeHeld)
	    {
	        // The lambda is evaluated each time the line is shown, so the displayed time keeps
	        // growing while the full statue is held.
	        addContentLine(Priralin.UIText.Get("time_held"), () => { return RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(totalTimeHeld, true); }, false);
	    }
	}
}
