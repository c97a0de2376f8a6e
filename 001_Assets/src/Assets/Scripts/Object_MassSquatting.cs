/// <summary>
/// Defines a chain of item levels in which each class derives from the one before and overrides
/// only what changes, so any property it leaves alone comes from its parent. additionalHousingSpace
/// equals the class suffix at every level from 2 to 30. Rarity, canBeDrawn and
/// forgeCombinationUsesPreviousLevelItems are set at a few levels and carried down the chain. _10
/// restarts the chain from _3 rather than _9, so it takes nothing that _4 through _9 set.
/// itemTypeId is a fixed string at 2, 3, 10 and 11 and is built from level at 4 and 12.
/// </summary>
public class DEItem_MassSquatting_2 : DEItem_MassSquatting_1
{
	
	
	
	#region Properties
	/// <summary>
	/// Extra housing this level grants; every class in the chain overrides it with its own suffix
	/// value, e.g. _7 returns 7.
	/// </summary>
	public override int additionalHousingSpace
	{
		get
		{
			return 2;
		}
	}
	
	public override DEItem.Rarity rarity
	{
		get
		{
			return DEItem.Rarity.Epic;
		}
	}
	
	public override string itemTypeId
	{
		get
		{
			return "masssquatting_2";
		}
	}
	#endregion
}

/// <summary>
/// The Legendary rarity and false canBeDrawn set here are inherited by _4 through _9, and _10 also
/// derives from this class.
/// </summary>
public class DEItem_MassSquatting_3 : DEItem_MassSquatting_2
{
	
	
	
	#region Properties
	public override int additionalHousingSpace
	{
		get
		{
			return 3;
		}
	}
	
	public override DEItem.Rarity rarity
	{
		get
		{
			return DEItem.Rarity.Legendary;
		}
	}
	
	public override string itemTypeId
	{
		get
		{
			return "masssquatting_3";
		}
	}
	
	/// <summary>
	/// Stays false for every class derived from this one, since none of them overrides it back to
	/// true (_10 restates false).
	/// </summary>
	public override bool canBeDrawn
	{
		get
		{
			return false;
		}
	}
	#endregion
}

public class DEItem_MassSquatting_4 : DEItem_MassSquatting_3
{
	
	
	
	#region Properties
	/// <summary>
	/// Turns on forge combining from previous-level items for _4 through _9, which inherit it; _10
	/// does not derive from here and sets false itself.
	/// </summary>
	public override bool forgeCombinationUsesPreviousLevelItems
	{
		get
		{
			return true;
		}
	}
	
	public override int additionalHousingSpace
	{
		get
		{
			return 4;
		}
	}
	
	public override string itemTypeId
	{
		get
		{
			// Unlike the fixed ids at _2 and _3, this id is built from level, and _5 through _9
			// inherit this getter, so their ids follow the level each reports.
			return "masssquatting_" + level;
		}
	}
	#endregion
}

public class DEItem_MassSquatting_5 : DEItem_MassSquatting_4
{
	
	
	
	#region Properties
	public override int additionalHousingSpace
	{
		get
		{
			return 5;
		}
	}
	#endregion
}

public class DEItem_MassSquatting_6 : DEItem_MassSquatting_5
{
	
	
	
	#region Properties
	public override int additionalHousingSpace
	{
		get
		{
			return 6;
		}
	}
	#endregion
}

public class DEItem_MassSquatting_7 : DEItem_MassSquatting_6
{
	
	
	
	#region Properties
	public override int additionalHousingSpace
	{
		get
		{
			return 7;
		}
	}
	#endregion
}

public class DEItem_MassSquatting_8 : DEItem_MassSquatting_7
{
	
	
	
	#region Properties
	public override int additionalHousingSpace
	{
		get
		{
			return 8;
		}
	}
	#endregion
}

public class DEItem_MassSquatting_9 : DEItem_MassSquatting_8
{
	
	
	
	#region Properties
	public override int additionalHousingSpace
	{
		get
		{
			return 9;
		}
	}
	#endregion
}

/// <summary>
/// Derives from _3, skipping _4 to _9, so it starts from _3's id, rarity and canBeDrawn, then
/// overrides all three plus the forge flag.
/// </summary>
public class DEItem_MassSquatting_10 : DEItem_MassSquatting_3
{
	
	
	
	#region Properties
	public override bool forgeCombinationUsesPreviousLevelItems
	{
		get
		{
			// Explicitly false here; _13 turns it back on for itself and every class after it.
			return false;
		}
	}
	
	public override int additionalHousingSpace
	{
		get
		{
			return 10;
		}
	}
	
	
	public override DEItem.Rarity rarity
	{
		get
		{
			return DEItem.Rarity.Notorious;
		}
	}
	
	public override string itemTypeId
	{
		get
		{
			return "masssquatting_10";
		}
	}
	
	public override bool canBeDrawn
	{
		get
		{
			return false;
		}
	}
	#endregion
}

public class DEItem_MassSquatting_11 : DEItem_MassSquatting_10
{
	
	
	
	#region Properties
	public override int additionalHousingSpace
	{
		get
		{
			return 11;
		}
	}
	
	/// <summary>
	/// Repeats the Notorious value _10 already returns; _12 repeats it again.
	/// </summary>
	public override DEItem.Rarity rarity
	{
		get
		{
			return DEItem.Rarity.Notorious;
		}
	}
	
	public override string itemTypeId
	{
		get
		{
			return "masssquatting_11";
		}
	}
	#endregion
}

public class DEItem_MassSquatting_12 : DEItem_MassSquatting_11
{
	
	
	
	#region Properties
	public override int additionalHousingSpace
	{
		get
		{
			return 12;
		}
	}
	
	public override DEItem.Rarity rarity
	{
		get
		{
			return DEItem.Rarity.Notorious;
		}
	}
	
	public override string itemTypeId
	{
		get
		{
			// From here the id follows level, and _13 through _30 inherit this getter.
			return "masssquatting_" + level;
		}
	}
	#endregion
}

public class DEItem_MassSquatting_13 : DEItem_MassSquatting_12
{
	
	
	
	#region Properties
	public override bool forgeCombinationUsesPreviousLevelItems
	{
		get
		{
			// True for _13 and inherited by every class up to _30.
			return true;
		}
	}
	
	public override int additionalHousingSpace
	{
		get
		{
			return 13;
		}
	}
	#endregion
}

public class DEItem_MassSquatting_14 : DEItem_MassSquatting_13
{
	
	
	
	#region Properties
	public override int additionalHousingSpace
	{
		get
		{
			return 14;
		}
	}
	#endregion
}

public class DEItem_MassSquatting_15 : DEItem_MassSquatting_14
{
	
	
	
	#region Properties
	public override int additionalHousingSpace
	{
		get
		{
			return 15;
		}
	}
	#endregion
}

public class DEItem_MassSquatting_16 : DEItem_MassSquatting_15
{
	
	
	
	#region Properties
	public override int additionalHousingSpace
	{
		get
		{
			return 16;
		}
	}
	#endregion
}

public class DEItem_MassSquatting_17 : DEItem_MassSquatting_16
{
	
	
	
	#region Properties
	public override int additionalHousingSpace
	{
		get
		{
			return 17;
		}
	}
	#endregion
}

public class DEItem_MassSquatting_18 : DEItem_MassSquatting_17
{
	
	
	
	#region Properties
	public override int additionalHousingSpace
	{
		get
		{
			return 18;
		}
	}
	#endregion
}

public class DEItem_MassSquatting_19 : DEItem_MassSquatting_18
{
	
	
	
	#region Properties
	public override int additionalHousingSpace
	{
		get
		{
			return 19;
		}
	}
	#endregion
}

public class DEItem_MassSquatting_20 : DEItem_MassSquatting_19
{
	
	
	
	#region Properties
	public override int additionalHousingSpace
	{
		get
		{
			return 20;
		}
	}
	#endregion
}

public class DEItem_MassSquatting_21 : DEItem_MassSquatting_20
{
	
	
	
	#region Properties
	public override int additionalHousingSpace
	{
		get
		{
			return 21;
		}
	}
	#endregion
}

public class DEItem_MassSquatting_22 : DEItem_MassSquatting_21
{
	
	
	
	#region Properties
	public override int additionalHousingSpace
	{
		get
		{
			return 22;
		}
	}
	#endregion
}

public class DEItem_MassSquatting_23 : DEItem_MassSquatting_22
{
	
	
	
	#region Properties
	public override int additionalHousingSpace
	{
		get
		{
			return 23;
		}
	}
	#endregion
}

public class DEItem_MassSquatting_24 : DEItem_MassSquatting_23
{
	
	
	
	#region Properties
	public override int additionalHousingSpace
	{
		get
		{
			return 24;
		}
	}
	#endregion
}

public class DEItem_MassSquatting_25 : DEItem_MassSquatting_24
{
	
	
	
	#region Properties
	public override int additionalHousingSpace
	{
		get
		{
			return 25;
		}
	}
	#endregion
}

public class DEItem_MassSquatting_26 : DEItem_MassSquatting_25
{
	
	
	
	#region Properties
	public override int additionalHousingSpace
	{
		get
		{
			return 26;
		}
	}
	#endregion
}

public class DEItem_MassSquatting_27 : DEItem_MassSquatting_26
{
	
	
	
	#region Properties
	public override int additionalHousingSpace
	{
		get
		{
			return 27;
		}
	}
	#endregion
}

public class DEItem_MassSquatting_28 : DEItem_MassSquatting_27
{
	
	
	
	#region Properties
	public override int additionalHousingSpace
	{
		get
		{
			return 28;
		}
	}
	#endregion
}

public class DEItem_MassSquatting_29 : DEItem_MassSquatting_28
{
	
	
	
	#region Properties
	public override int additionalHousingSpace
	{
		get
		{
			return 29;
		}
	}
	#endregion
}

/// <summary>
/// Last level in the chain: 30 housing space, with Notorious rarity and false canBeDrawn from _10,
/// the level-based id from _12 and the forge flag from _13.
/// </summary>
public class DEItem_MassSquatting_30 : DEItem_MassSquatting_29
{
	
	
	
	#region Properties
	public override int additionalHousingSpace
	{
		get
		{
			return 30;
		}
	}
	#endregion
}
