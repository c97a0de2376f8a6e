using System.Collections.Generic;
using UnityEngine;

public abstract class DEObject_PopulatableStructure : DEObject_UnitStorage
{
	#region Vars
	bool unitsRestored = false;
	#endregion

	#region Constructor & destructor
	protected DEObject_PopulatableStructure()
	{

	}
	#endregion

	#region Methods
	
	/// <summary>
	/// Updates the object.
	/// </summary>
	public override void Update()
	{
		base.Update();

		if (!unitsRestored)
		{
			RestoreUnits(true);
			unitsRestored = true;
		}
	}

	/// <summary>
	/// A utility method for determining the max range of any unit housed in a defensive structure
	/// </summary>
	public float ComputeMaxAttackRange()
	{
		float maxRange = 0f;
		for (int i = 0; housedUnits != null && i < housedUnits.Size(); i++)
		{
			DEObject_Unit unit = housedUnits.GetAt(i).obj;
			if (unit != null)
			{
				if (unit.spreadsheet.shelteredAttackRange > maxRange)
					maxRange = unit.spreadsheet.shelteredAttackRange;
			}
		}
		return maxRange;
	}

	/// <summary>
	/// Processes a message.
	/// </summary>
	/// <param name="message">Message.</param>
	public override bool ProcessMessage(DEObjectData message)
	{
		if (message.GetString("id") == "populate")
		{
			// NOTE -- On this version of the game, defensive structures can ONLY be populated with ranged attack units.

			return ProcessMessage_Populate(message);

		}

		if (message.GetString("id") == "empty")
		{
			return ProcessMessage_Empty(message);
		}

		return base.ProcessMessage(message);
	}

	/// <summary>
	/// Processes the incoming "populate" message.
	/// </summary>
	/// <returns><c>true</c>, if placing harboured unit is successfull, <c>false</c> otherwise.</returns>
	/// <param name="message">Message.</param>
	bool ProcessMessage_Populate(DEObjectData message)
	{
		// Find ranged attack unit

		// NOTE -- For now only ranged attack units can be populated inside defensive structures.

		HousedUnit rangedUnit = null;

		// As we can't find out which infantry unit the player wants to move to the defensive structure, we have to set this check pretty much forcefully.
		// We cant figure out anything else but the housing space left of the object and the type of the unit.
		// The type of unit does not count if it does not fit the defensive structure
		int houseLeftSpace = GetHousingSpaceLeft();

		DEObjectData unitDescriptorData = message.GetData("unitDescriptor");
		if (unitDescriptorData == null)
		{
			DEDebug.LogError("data is null");
			return false;
		}

		DEObjectDescriptor restoredUnitDescription = new DEObjectDescriptor();
		if (restoredUnitDescription.LoadFromData(unitDescriptorData) == false)
		{
			DEDebug.LogError("Unable to restore unit descriptor");
			return false;
		}
		List<HousedUnit> availableUnits = world.ListAvailableUnits(false);
		foreach (var unit in availableUnits)
		{
			if (unit.obj != null && unit.obj.canPopulateDefensiveStructures
			    && unit.objectTypeId == restoredUnitDescription.objectTypeId
			    && unit.level == restoredUnitDescription.level)
			{
				if (unit.obj.isRangedAttackUnit == false)
				{
					UserMessages.ReportId("ranged_attack_unit_required");
					return false;
				}
				rangedUnit = unit;
				if (rangedUnit.obj.spreadsheet.housingSpace <= houseLeftSpace)
				{
					break;
				}
			}
		}

		if (rangedUnit == null || rangedUnit.obj == null)
		{
			UserMessages.ReportId("ranged_attack_unit_required");
			return false;
		}

		if (rangedUnit.obj.spreadsheet.housingSpace > houseLeftSpace)
		{
			UserMessages.ReportId("housing_space_not_enough");
			return false;
		}

		// Take the unit out of world's housing
		if (!world.HasUnit(rangedUnit, true))
		{
			DEDebug.LogError("Unable to re-house unit");
			return false;
		}

		// Add it to this structure
		
		if (!HouseUnit(rangedUnit.obj,
			false)) // For now defensive structures cannot store visible units
		{
			DEDebug.LogError("Unable to house unit");
			return false;
		}

		return true;
	}
	
	/// <summary>
	/// Processes the incoming "empty" message.
	/// </summary>
	/// <returns><c>true</c>, if empty was processed, <c>false</c> otherwise.</returns>
	/// <param name="message">Message.</param>
	bool ProcessMessage_Empty(DEObjectData message)
	{
		if (housedUnits.Size() <= 0)
		{
			DEDebug.LogError("No units to empty");
			return false;
		}

		// Find a house object (barracks or mansion) and give housed unit to that house object.
		
		var housedUnit = housedUnits.GetAt(0);
		
		// The unit might not be successfully retrieved from housed units if it wasn't completely identified as a valid unit instance.
		DEObject_Unit unitToBeHoused = housedUnit.obj;
		if(unitToBeHoused == null){
			DEDebug.LogWarning("Instantiated unit to be housed");
			unitToBeHoused = DEObjectFactory.Create<DEObject_Unit>(housedUnit.objectTypeId);
			unitToBeHoused.level = housedUnit.level;
		}
		
		DEObject_House[] houses = world.GetObjects<DEObject_House>(null, 4);
		bool housingNotSuccesfulBecauseOfLack = false;
		for (int i = 0; houses != null && i < houses.Length; i++)
		{
			DEObject_House house = houses[i];
			if (house != null)
			{
				if (house.GetHousingSpaceLeft() >= unitToBeHoused.spreadsheet.housingSpace)
				{
					if (!HasUnit(housedUnit, true))
					{
						return false;
					}
					if (!house.HouseUnit(unitToBeHoused, false))
					{
						return false;
					}

					// Commission unit
					housingNotSuccesfulBecauseOfLack = true;
					unitToBeHoused.SetPosition((Vector3)unitToBeHoused.position2D);
					unitToBeHoused.stateMachine.SetState(DEObject_Unit.State.ReturnToHouse);

					break;
				}
			}
		}
		if (!housingNotSuccesfulBecauseOfLack)
		{
			UserMessages.ReportId("no_housing_space_left");
		}

		if(world != null)
			world.ResetWorldHousingSpaceLeftCache();
		return true;
	}

	public bool IsInDefaultIdlePosition (DEObject_Unit unit)
	{
		bool isDefaultPosition;

		GetRelativeIdlePositionForHousedUnit (unit, out isDefaultPosition);

		return isDefaultPosition;
	}

	public override Vector3 GetRelativeIdlePositionForHousedUnit(DEObject_Unit unit)
	{
		bool isDefaultPosition;

		return GetRelativeIdlePositionForHousedUnit (unit, out isDefaultPosition);
	}

	public Vector3 GetRelativeIdlePositionForHousedUnit(DEObject_Unit unit, out bool isDefaultPosition)
	{
		isDefaultPosition = false;

		Priralin.UISprite sprite = GetTextureAtlas().FindSprite(GetSpriteIdForCurrentLevel());
		if (sprite != null && sprite.geometryData != null)
		{
			for (int i = 0; i < housedUnits.Size(); i++)
			{
				if (housedUnits.GetAt(i).obj == unit)
				{
					int listIndex = 0;
					for (int j = 0; j < sprite.geometryData.pointCount; j++)
					{
						if (sprite.geometryData.GetPointByIndex(j).id.Contains("slot"))
						{
							if (i == listIndex)
							{
								return sprite.geometryData.GetPointByIndex(j).Get();
							}
							listIndex++;
						}
					}
				}
			}
		}

		isDefaultPosition = true;

		return base.GetRelativeIdlePositionForHousedUnit (unit);
	}
	#endregion
}
