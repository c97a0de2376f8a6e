/*
 * Defines items that, when used, add one unit of a set object type at the item's level to the
 * town, with a car bomb line and a ram raider line of six levels each. Using the item builds the
 * unit and checks the world housing space. It then places the unit in the first house that can
 * take it, handing character units to the first prison when one exists. Drawing is limited to a
 * window of mansion levels derived from the item level.
 */
using System;

/// <summary>
/// Represents a non-special unit item.
/// </summary>
public abstract class DEItem_BailUnit : DEItem
{
	protected abstract string objectTypeIdToCreate { get; }

	protected DEItem_BailUnit()
	{
	}
	
	public override DEItem.Rarity rarity { get { return DEItem.Rarity.Common; } }
	public override bool isFullIcon { get { return false; } }
	
	/// <summary>
	/// Levels 1 to 3 use the common background, and 4 and above use the rare one.
	/// </summary>
	public override string customBackgroundSprite { get { return (level <= 3 ? "item_background_common" : "item_background_rare"); } }
	
	public override string bottomText { get { return Priralin.UIText.Get("level_n_abbreviated", level.ToString()); } }
	
	/// <summary>
	/// Builds an object through the factory on each read just to take its spreadsheet's display
	/// name, which both the title and the description use.
	/// </summary>
	private string niceName { get { return DEObjectFactory.Create(objectTypeIdToCreate).spreadsheet.niceName; } }
	
	public override string titleText { get { return niceName + " " + level.ToString(); } }
	public override string descriptionText { get { return Priralin.UIText.Get("adds_to_town", level.ToString(), niceName); } }
	
	/// <summary>
	/// Every concrete class below replaces this id with its own bailunit_ id.
	/// </summary>
	public override string itemTypeId { get { return "throw_party"; } }
	
	public override string iconPath { get { return "icon_party_ticket@unitConcepts1Atlas"; } }
	
	public override Func<DEGameState, DEObjectData, bool> useOnGameState
	{
		get {
			return (gameState, message) => {
				DEObject_Unit unit = DEObjectFactory.Create<DEObject_Unit>(objectTypeIdToCreate);
				if (unit == null)
				{
					DEDebug.LogError("DEItem_BailUnit.useOnGameState - unit == null");
					return false;
				}

				unit.level = level;
				
				// World space is checked once before the house scan; the scan still needs a house
				// to accept the unit, and if none does, the same message is reported.
				int worldHousingSpaceLeft = gameState.CalcWorldHousingSpaceLeftForNewUnitsCached();

				if (worldHousingSpaceLeft < unit.spreadsheet.housingSpace)
				{
					UserMessages.ReportId("housing_space_not_enough");
					return false;
				}
				
				for (int i = 0; i < gameState.ObjectCount(); i++)
				{
					DEObject_House house = gameState.GetObjectByIndex(i) as DEObject_House;
					if (house != null)
					{
						// The first house in object index order that can fit the unit's
						// housingSpace receives it, and the function returns at once, so at most
						// one unit is placed per use.
						if (house.CanHouseUnitUsingWorldHousingSpace(unit.spreadsheet.housingSpace))
						{
							house.HouseUnit(unit);
							DEObject_Prison prison = gameState.RetrieveFirst<DEObject_Prison>();
							// Character units go to the first prison found; other units, or
							// characters when there is no prison, are placed 3 units along y from
							// the house position.
							if (unit is DEObject_Unit_Character && prison != null)
								prison.CommissionUnit(unit);
							else
								unit.SetPosition(house.position2D + new UnityEngine.Vector2(0f, 3f));
							// true reports a successful use; each failure path, whether there is
							// no unit, too little space or no fitting house, returns false.
							return true;
						}
					}
				}
				
				UserMessages.ReportId("housing_space_not_enough");

				return false;
			};
		}
	}

	public override bool removeFromForgePreReqs { get { return true; } }

	public override bool IsDrawableAtMansionLevel(int mansionLevel)
	{
		// Both ends are inclusive, with min at 2×level−3 and max at 2×level, so level 5 fits
		// mansion levels 7 to 10 and level 6 fits 9 to 12. A mansion level of 9 therefore allows
		// both, and level 1 covers mansion levels up to 2.
		return minMansionLevel <= mansionLevel && mansionLevel <= maxMansionLevel;
	}
	
	protected virtual int minMansionLevel { get { return level * 2 - 3; } }
	protected virtual int maxMansionLevel { get { return level * 2; } }
}

/// <summary>
/// Represents a car bomb unit item.
/// </summary>
public class DEItem_BailUnit_CarBomb_1 : DEItem_BailUnit
{
	public DEItem_BailUnit_CarBomb_1() {}

	protected override string objectTypeIdToCreate { get { return "carbomb"; } }
	
	public override string iconPath { get { return "carbomb_icon@unitConceptsAtlas"; } }
	/// <summary>
	/// The car bomb line overrides the base's non-full icon.
	/// </summary>
	public override bool isFullIcon { get { return true; } }
	/// <summary>
	/// Car bombs sell for 125 BadBlue per level, for example 750 at level 6; the ram raider line
	/// uses Cash at the same rate.
	/// </summary>
	public override DECurrencyAmount sellPrice { get { return DECurrencyAmount.Create(DECurrencyType.BadBlue, 125 * level); } }
	public override string itemTypeId { get { return "bailunit_carbomb_1"; } }
	public override DEItem.Rarity rarity { get { return DEItem.Rarity.Common; } }
	public override int level { get { return 1; } }
	/// <summary>
	/// Levels 2 to 4 inherit this, and CarBomb_5 turns drawing back on for levels 5 and 6.
	/// </summary>
	public override bool canBeDrawn { get { return false; } }
}

/// <summary>
/// Represents a car bomb unit item.
/// </summary>
public class DEItem_BailUnit_CarBomb_2 : DEItem_BailUnit_CarBomb_1
{
	public DEItem_BailUnit_CarBomb_2() {}
	
	public override string itemTypeId { get { return "bailunit_carbomb_2"; } }
	public override DEItem.Rarity rarity { get { return DEItem.Rarity.Common; } }
	public override int level { get { return 2; } }
}

/// <summary>
/// Represents a car bomb unit item.
/// </summary>
public class DEItem_BailUnit_CarBomb_3 : DEItem_BailUnit_CarBomb_2
{
	public DEItem_BailUnit_CarBomb_3() {}
	
	public override string itemTypeId { get { return "bailunit_carbomb_3"; } }
	public override DEItem.Rarity rarity { get { return DEItem.Rarity.Common; } }
	public override int level { get { return 3; } }
}

/// <summary>
/// Represents a car bomb unit item.
/// </summary>
public class DEItem_BailUnit_CarBomb_4 : DEItem_BailUnit_CarBomb_3
{
	public DEItem_BailUnit_CarBomb_4() {}
	
	public override string itemTypeId { get { return "bailunit_carbomb_4"; } }
	public override DEItem.Rarity rarity { get { return DEItem.Rarity.Common; } }
	public override int level { get { return 4; } }
}

/// <summary>
/// Represents a car bomb unit item.
/// </summary>
public class DEItem_BailUnit_CarBomb_5 : DEItem_BailUnit_CarBomb_4
{
	public DEItem_BailUnit_CarBomb_5() {}
	
	public override string itemTypeId { get { return "bailunit_carbomb_5"; } }
	public override DEItem.Rarity rarity { get { return DEItem.Rarity.Common; } }
	public override int level { get { return 5; } }
	public override bool canBeDrawn { get { return true; } }
}

/// <summary>
/// Represents a car bomb unit item.
/// </summary>
public class DEItem_BailUnit_CarBomb_6 : DEItem_BailUnit_CarBomb_5
{
	public DEItem_BailUnit_CarBomb_6() {}
	
	public override string itemTypeId { get { return "bailunit_carbomb_6"; } }
	public override DEItem.Rarity rarity { get { return DEItem.Rarity.Common; } }
	public override int level { get { return 6; } }
}

/// <summary>
/// Represents a ram raider unit item.
/// </summary>
public class DEItem_BailUnit_RamRaider_1 : DEItem_BailUnit
{
	public DEItem_BailUnit_RamRaider_1() {}

	/// <summary>
	/// The ram raider line creates bbvan units.
	/// </summary>
	protected override string objectTypeIdToCreate { get { return "bbvan"; } }
	
	public override string iconPath { get { return "bbvan_icon@unitConceptsAtlas"; } }
	public override bool isFullIcon { get { return true; } }
	public override DECurrencyAmount sellPrice { get { return DECurrencyAmount.Create(DECurrencyType.Cash, 125 * level); } }
	
	public override string itemTypeId { get { return "bailunit_ramraider_1"; } }
	public override DEItem.Rarity rarity { get { return DEItem.Rarity.Common; } }
	public override int level { get { return 1; } }
	/// <summary>
	/// Every ram raider level inherits this, since none of them overrides canBeDrawn.
	/// </summary>
	public override bool canBeDrawn { get { return false; } }
}

/// <summary>
/// Represents a ram raider unit item.
/// </summary>
public class DEItem_BailUnit_RamRaider_2 : DEItem_BailUnit_RamRaider_1
{
	public DEItem_BailUnit_RamRaider_2() {}
	
	public override string itemTypeId { get { return "bailunit_ramraider_2"; } }
	public override DEItem.Rarity rarity { get { return DEItem.Rarity.Common; } }
	public override int level { get { return 2; } }
}

/// <summary>
/// Represents a ram raider unit item.
/// </summary>
public class DEItem_BailUnit_RamRaider_3 : DEItem_BailUnit_RamRaider_2
{
	public DEItem_BailUnit_RamRaider_3() {}
	
	public override string itemTypeId { get { return "bailunit_ramraider_3"; } }
	public override DEItem.Rarity rarity { get { return DEItem.Rarity.Common; } }
	public override int level { get { return 3; } }
}

/// <summary>
/// Represents a ram raider unit item.
/// </summary>
public class DEItem_BailUnit_RamRaider_4 : DEItem_BailUnit_RamRaider_3
{
	public DEItem_BailUnit_RamRaider_4() {}
	
	public override string itemTypeId { get { return "bailunit_ramraider_4"; } }
	public override DEItem.Rarity rarity { get { return DEItem.Rarity.Common; } }
	public override int level { get { return 4; } }
}

/// <summary>
/// Represents a ram raider unit item.
/// </summary>
public class DEItem_BailUnit_RamRaider_5 : DEItem_BailUnit_RamRaider_4
{
	public DEItem_BailUnit_RamRaider_5() {}
	
	public override string itemTypeId { get { return "bailunit_ramraider_5"; } }
	public override DEItem.Rarity rarity { get { return DEItem.Rarity.Common; } }
	public override int level { get { return 5; } }
}

/// <summary>
/// Represents a ram raider unit item.
/// </summary>
public class DEItem_BailUnit_RamRaider_6 : DEItem_BailUnit_RamRaider_5
{
	public DEItem_BailUnit_RamRaider_6() {}
	
	public override string itemTypeId { get { return "bailunit_ramraider_6"; } }
	public override DEItem.Rarity rarity { get { return DEItem.Rarity.Common; } }
	public override int level { get { return 6; } }
}
