/*
 * Keeps the units a structure houses in a HousedUnits collection and works out how much housing
 * space the structure offers, adding a party bonus while a party runs and a bonus from an equipped
 * mass-squatting item. A party is a single end time: StartParty sets it, isThereAPartyGoingOn
 * compares it with world time, and Update resets the world's housing-space cache whenever that
 * result flips. ProcessMessage routes messages that start parties (paid, by ticket or thrown
 * remotely), regenerate heroes, or remove the structure, which is also passed on to each housed
 * unit. Save and Restore persist the units and any future party end, and RestoreUnits recreates
 * missing unit objects in the world. Static helpers take units out of their houses and send them
 * off as reinforcements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Priralin;

/// <summary>
/// This type of structure awkwardly stores housed/"equipped" units - "awkwardly" because the units are carried around by global world,
/// but in this design they're really "owned" by the their holding structure. This also makes them and the structure a bit coupled.
/// </summary>
public abstract class DEObject_UnitStorage : DEObject_Structure
{
    /// <summary>
    /// Total reported by the collection; subtracted from CalcHousingSpace to get the space left.
    /// </summary>
    public int usedHousingSpace { get { return housedUnits.totalHousingSpaceUsed; } }
    /// <summary>
    /// Restore replaces this instance with a new one instead of clearing it.
    /// </summary>
    private HousedUnits _housedUnits = new HousedUnits();
    public HousedUnits housedUnits { get { return _housedUnits; } }

    /// <summary>
    /// Read here only by IsEquipable, where it decides whether party enhancer items may be
    /// equipped.
    /// </summary>
    public virtual bool canThrowParty { get { return false; } }
    public virtual string partyPrefabName { get { return string.Empty; } }
    /// <summary>
    /// Last seen value of isThereAPartyGoingOn; Update compares against it to catch a party
    /// starting or ending.
    /// </summary>
    private bool partyState;

    /// <summary>
    /// A party counts only while world time is before the end time, the structure is not upgrading
    /// and it has hit points, so upgrading or destruction hides a party without clearing
    /// partyEndTime.
    /// </summary>
    public bool isThereAPartyGoingOn { get { return world != null && world.now < partyEndTime && upgrading == false && hitPoints > 0; } }
    /// <summary>
    /// Parsed from the spreadsheet's "partyCost" on every read, with an empty string when the entry
    /// is missing.
    /// </summary>
    public DECurrencyAmount costToThrowParty { get { return DECurrencyAmount.FromString(spreadsheet.GetString("partyCost", string.Empty)); } }
    /// <summary>
    /// Clamped to zero once the end time has passed, so it is never negative.
    /// </summary>
    public TimeSpan partyTimeLeft { get { return world.now < partyEndTime ? partyEndTime.Subtract(world.now) : TimeSpan.Zero; } }

    /// <summary>
    /// MinValue means no party has been set; Save writes this only while it lies in the future.
    /// </summary>
    private DateTime partyEndTime = DateTime.MinValue;

	protected DEObject_UnitStorage()
	{
	}

	/// <summary>
	/// Housing space depends on party state through CalcBonusHousingSpace, so the world's cached
	/// space-left total is reset on every start or end, including an end caused only by time
	/// passing.
	/// </summary>
	public override void Update()
	{
	    if (partyState != isThereAPartyGoingOn)
	    {
	        world.ResetWorldHousingSpaceLeftCache();
	        partyState = isThereAPartyGoingOn;
	    }

	    base.Update();
	}

	/// <summary>
	/// Removes units from the end of the list until usage fits capacity; e.g. capacity 15 with 20
	/// used and a last unit of size 5 takes one removal. The breaks stop the loop when nothing can
	/// be removed, as it would otherwise never end. With no network connection capacity is 0, so
	/// every unit goes.
	/// </summary>
	public void ConstrainToCurrentHousingSpace()
	{
	    while (_housedUnits.totalHousingSpaceUsed > CalcHousingSpace())
	    {
	        var unit = _housedUnits.GetAt(_housedUnits.Size() - 1);
	        if (unit == null)
	        {
	            DEDebug.LogError("Error: housed object which is not a unit!");
	            break;
	        }
	        if (_housedUnits.Remove(unit) == false)
	        {
	            DEDebug.LogError("Error: unable to remove unit from house");
	            break;
	        }
	        // The record leaves the collection first, then its live object leaves the world.
	        if (unit.obj != null && world != null)
	            unit.obj.RemoveFromWorld();
	    }
	}

	public override bool IsEquipable(DEItem item)
	{
	    if (canThrowParty && (item as DEItem_PartyEnhance) != null)
	        return true;

	    return base.IsEquipable(item);
	}

	public virtual void OnExtractKilledUnit(HousedUnit housedUnit)
	{
	}

    /// <summary>
    /// Moves the end earlier; if that passes the current time the party ends on the next check, and
    /// a negative span extends it.
    /// </summary>
    public void ReducePartyTimeBy(TimeSpan ts)
    {
        partyEndTime = partyEndTime.Subtract(ts);
    }

	public override DEObjectData Save()
	{
		DEObjectData data = base.Save();
		if (data != null && housedUnits != null)
		{
			data.SetData("housedUnits", housedUnits.Save());
		}

        // Past or unset end times are not written, so Restore falls back to MinValue for them.
        if (partyEndTime > DE.serverNow)
            data.SetDate("partyEndTime", partyEndTime);

		return data;
	}

	public override bool Restore(DEObjectData data)
	{
		// On base failure the old units stay untouched.
		if (base.Restore(data) == false)
		{
			return false;
		}

		// A fresh collection means no units from before the restore survive; the result of
		// HousedUnits.Restore becomes the return value.
		_housedUnits = new HousedUnits();

        partyEndTime = data.GetDate("partyEndTime", DateTime.MinValue);

		return housedUnits.Restore(data.GetData("housedUnits"));
	}

	public override bool ProcessMessage(DEObjectData message)
	{
		if (message.GetString("id") == "remove")
		{
			// Only if the base accepts the removal is the same message passed to each housed
			// unit's object, which is then detached while its record stays.
			if (base.ProcessMessage(message))
			{
				for (int i = 0; i < housedUnits.Size(); i++)
				{
					if (housedUnits.GetAt(i).obj != null)
					{
						housedUnits.GetAt(i).obj.ProcessMessage(message);
						housedUnits.GetAt(i).obj = null;
					}
				}

				return true;
			}

			return false;
		}

		if (message.GetString("id") == "start_party")
		{
		    return ProcessMessage_StartParty(message);
		}

		if (message.GetString("id") == "throw_remote_party")
		{
		    // A remote party costs nothing here and skips the feature, running-party and upgrade
		    // checks of a paid party.
		    UserMessages.Report(UIText.Get("party_being_thrown_for_you", message.GetString("actorName")));
		    StartParty();
			return true;
		}

		if (message.GetString("id") == "use_party_ticket")
		{
		    return ProcessMessage_UsePartyTicket(message);
		}

        if (message.GetString("id") == "regenerate_hero")
        {
            return ProcessMessage_RegenerateHero(message);
        }

		return base.ProcessMessage(message);
	}

    /// <summary>
    /// Pays the hero's CostToRegenerateNow and, only if the deduction succeeds, marks the hero as
    /// due for regeneration.
    /// </summary>
    private bool ProcessMessage_RegenerateHero(DEObjectData message)
    {
        var inventoryId = message.GetLong("inventoryId", -1);
        if (inventoryId < 0)
        {
            DEDebug.LogError("ProcessMessage_RegenerateHero - invalid inventoryId");
            return false;
        }

        if (equippedItems == null)
        {
            DEDebug.LogError("ProcessMessage_RegenerateHero - is null");
            return false;
        }

        var hero = equippedItems.GetByInventoryId(inventoryId) as DEItem_Hero;
        if (hero == null)
        {
            DEDebug.LogError("ProcessMessage_RegenerateHero - unable to retrieve hero inventoryId=" + inventoryId);
            return false;
        }

        var costToBoosInstantly = hero.CostToRegenerateNow();
        if (world.DeductCurrency(costToBoosInstantly, "heroRegenerate", hero.itemTypeId))
        {
            // Set one hour before now so that it already lies in the past.
            hero.nextRegenerationTime = world.now.Subtract(new TimeSpan(1, 0, 0));
            return true;
        }

        return false;
    }

    /// <summary>
    /// The ticket must leave the inventory before the party starts; no currency is charged.
    /// </summary>
    public bool ProcessMessage_UsePartyTicket(DEObjectData message)
    {
        var partyTicket = GetItemFromInventoryMessage(message) as DEItem_ThrowParty;
        if (partyTicket == null)
            return false;

        if (world.inventory == null)
            return false;

        if (this.upgrading)
        {
            DEDebug.LogError("Structure is  upgrading!");
            return false;
        }

        if (world.inventory.RemoveItem(partyTicket))
        {
            StartParty();
            return true;
        }

        return false;
    }

	/// <summary>
	/// Checks run in order: feature flag, no running party, not upgrading, positive cost, then the
	/// deduction. The currency is deducted before StartParty runs.
	/// </summary>
	private bool ProcessMessage_StartParty(DEObjectData message)
	{
	    if (!DE.settings.enableParty)
	    {
	        DEDebug.LogErrorWithStackTrace("Cannot start party - feature is disabled on server!");
	        return false;
	    }

        if (isThereAPartyGoingOn)
		{
			DEDebug.LogErrorWithStackTrace("Unable to start a party as there's one going on already!");
			return false;
		}

		if (upgrading)
		{
			DEDebug.LogErrorWithStackTrace("Cannot start party while upgrading building!");
			return false;
		}

		DECurrencyAmount partyCost = costToThrowParty;
		if (partyCost.amount <= 0)
		{
			DEDebug.LogErrorWithStackTrace("Invalid currency amount for party.");
			return false;
		}

		if (world.DeductCurrency(partyCost, "party", "house_party") == false)
		{
			DEDebug.LogErrorWithStackTrace("Not enough currency for party.");
			return false;
		}

		if (StartParty() == false)
		{
			return false;
		}

        // Counted only once the party has started.
        if (world != null)
            world.gameStats1.partiesThrown++;

		// if party is going on, then the unit should start dancing
		for (int i = 0; housedUnits != null && i < housedUnits.Size(); i++)
		{
		    // Records without an object, or units without a state machine, are skipped.
		    var unit = housedUnits.GetAt(i) != null ? housedUnits.GetAt(i).obj : null;
			if (unit != null && unit.stateMachine != null)
			{
				UnitState_Dancing.StartDancing(unit);
			}
		}

		return true;
	}

    /// <summary>
    /// This function doesn't care about money. It should be cared before calling this function.
    /// </summary>
    public bool StartParty()
    {
        // Missing or zero durations are rejected before the end time changes.
        var partyDuration = spreadsheet.GetTimeSpan("partyDuration", TimeSpan.Zero);
        if (partyDuration.TotalSeconds <= 0d)
        {
            DEDebug.LogErrorWithStackTrace("Invalid party length");
            return false;
        }

        // End = now + spreadsheet duration + extra time from equipped enhancers; e.g. 1 h plus 30
        // min gives now + 1.5 h. Any running party's end is overwritten, not extended.
        this.partyEndTime = world.now.Add(partyDuration);
        this.partyEndTime = this.partyEndTime.Add(DEItem_PartyEnhance.GetExtraPartyTime(this.equippedItems));

        AudioManager.Play("start_party");

		return true;
	}

	public HousedUnit GetHousedUnit(DEObject_Unit unit)
	{
		return housedUnits.GetHousedUnit(unit);
	}

	/// <summary>
	/// Party extra space counts only while a party is active; mass squatting is always added.
	/// </summary>
	public virtual int CalcBonusHousingSpace()
	{
		int bonusHousingSpace = 0;

		if (isThereAPartyGoingOn)
		{
			bonusHousingSpace = spreadsheet.GetInt("partyExtraHousingSpace", 0);
		}
        
        bonusHousingSpace += CalcMassSquattingHousingSpace();

		return bonusHousingSpace;
	}

	/// <summary>
	/// Uses the first mass-squatting item found; returns 0 when none is equipped.
	/// </summary>
	public int CalcMassSquattingHousingSpace()
	{
		if (equippedItems != null && equippedItems.ContainsItemOfType<DEItem_MassSquatting>())
		{
            var massSquatting = equippedItems.GetFirstItemOfType<DEItem_MassSquatting>();
            if (massSquatting != null)
                return massSquatting.additionalHousingSpace;
		}

		return 0;
	}

	/// <summary>
	/// Capacity is 0 without a network connection, 1000 with unlimited units, else spreadsheet
	/// space plus bonus; e.g. 20 base with a party bonus of 5 gives 25.
	/// </summary>
	public int CalcHousingSpace()
	{
		if (!IsConnectedToNetwork())
		{
			return 0;
		}

		return world.unlimitedUnits ? 1000 : (spreadsheet.housingSpace + CalcBonusHousingSpace());
	}

	/// <summary>
	/// Negative when capacity has dropped below what is already used.
	/// </summary>
	public int GetHousingSpaceLeft()
	{
		return CalcHousingSpace() - usedHousingSpace;
	}

	public bool HasHousingSpace(int space)
	{
		return GetHousingSpaceLeft() >= space;
	}

	/// <summary>
	/// force skips the capacity check. Links the unit and the structure both ways and adds the unit
	/// to the world if needed; a null unit returns false.
	/// </summary>
	public bool HouseUnit(DEObject_Unit unit, bool force = false)
	{
		if (unit != null)
		{
			if (force || CalcHousingSpace() - usedHousingSpace >= unit.spreadsheet.housingSpace)
			{
				// Type and level are copied so RestoreUnits can recreate the object later when obj
				// is null.
				var u = new HousedUnit();
				u.objectTypeId = unit.objectTypeId;
				u.level = unit.level;

				u.obj = unit;
				u.houseId = this.id;

				u.obj.house = this;
				u.obj.friendly = true;

				if (world.HasObject(u.obj) == false)
				{
					world.AddObject(u.obj);
				}

				housedUnits.Add(u);

				return true;
			}
		}

		return false;
	}

	public override string ToString()
	{
		string str = base.ToString();
		str += "housedUnits follows:\n" + housedUnits.ToString();

		return str;
	}

	#region Unit handling methods

	/// <summary>
	/// This will only restore up to housing space left;
	/// </summary>
	protected int RestoreUnits(bool restoreVehicles = true, int targetCount = -1)
	{
	    // Records the factory cannot create are gathered and removed after the loop, as removing
	    // them inside the indexed loop would shift later entries past the index.
	    List<HousedUnit> invalidUnits = null;

	    int restored = 0;
        // A negative target means no limit.
        if (targetCount < 0)
            targetCount = int.MaxValue;

		// Only records without a live object are rebuilt; live ones are neither touched nor
		// counted.
		for (int i = 0; restored < targetCount && i < housedUnits.Size(); i++)
		{
			HousedUnit u = housedUnits.GetAt(i);

            if (u.obj == null)
			{
                u.obj = DEObjectFactory.Create<DEObject_Unit>(u.objectTypeId);
			    if (u.obj != null)
				{
                    // With restoreVehicles false, vehicles and air units stay as records with a
                    // null object and are not counted.
                    if (u.obj is DEObject_Vehicle || u.obj is DEObject_Unit_Air)
                    {
                        if (restoreVehicles == false)
                        {
                            u.obj = null;
                            continue;
                        }
                    }
					u.obj.level = u.level;
				    
                    // The new object starts at the structure's position, then heads for an idle
                    // spot with full hit points.
                    world.AddObject(u.obj);
					u.obj.SetPosition(position3D);
					u.obj.friendly = true;
					u.obj.house = this;
					u.obj.GoToNewIdlePosition();
                    u.obj.RestoreHitpoints();
                    restored++;
				}
                else
                {
                    // Something invalid. Add it to a list that we will iterate over later on and remove proper units from the housedUnits list
                    if (invalidUnits == null)
                        invalidUnits = new List<HousedUnit>();
                    invalidUnits.Add(u);
                }
			}
		}

	    if (invalidUnits != null)
	    {
	        for (int i = 0; i < invalidUnits.Count; i++)
	        {
	            housedUnits.Remove(invalidUnits[i]);
	        }
	    }

	    return restored;
    }

	public virtual bool HasUnit(DEObjectDescriptor d, bool removeIt)
	{
		if (d == null || housedUnits == null)
			return false;

		return housedUnits.HasUnit(d, removeIt);
	}

	/// <summary>
	/// Compares object references, not type or level.
	/// </summary>
	public bool IsHoused(DEObject_Unit unit)
	{
		for (int i = 0; i < housedUnits.Size(); i++)
		{
			if (housedUnits.GetAt(i).obj == unit)
			{
				return true;
			}
		}

		return false;
	}

    public virtual Vector3 GetRelativeIdlePositionForHousedUnit(DEObject_Unit unit)
    {
        return new Vector3(0.1f, -0.1f, -1);
    }

	#endregion

    /// <summary>
    /// For an upgrade preview the level is raised by one to read next-level values and then lowered
    /// again; e.g. space 20 at level 3 and 25 at level 4 shows 20 to 25. Bonus and total lines
    /// appear only when the next-level bonus is positive.
    /// </summary>
    public override void PopulateInfoGrid(PopulateInfoGridDelegate addContentLine, bool forUpgrade, int upgradeItemIndex)
	{
	    base.PopulateInfoGrid(addContentLine, forUpgrade, upgradeItemIndex);

		if (forUpgrade && upgradeItemIndex < 0)
		{
			var oldHousingSpace = spreadsheet.housingSpace;
			this.level += 1;
			var newHousingSpace = spreadsheet.housingSpace;
			this.level -= 1;
			if (newHousingSpace > 0)
			{
				addContentLine(UIText.Get("housing_space"), UpgradeDeltaDelegate(oldHousingSpace, newHousingSpace), false);

				oldHousingSpace = this.CalcBonusHousingSpace();
				this.level += 1;
				newHousingSpace = this.CalcBonusHousingSpace();
				this.level -= 1;

				if (newHousingSpace > 0)
				{
					addContentLine(UIText.Get("housing_space_bonus"), UpgradeDeltaDelegate(oldHousingSpace, newHousingSpace), false);

					oldHousingSpace = this.CalcHousingSpace();
					this.level += 1;
					newHousingSpace = this.CalcHousingSpace();
					this.level -= 1;
					addContentLine(UIText.Get("housing_space_total"), UpgradeDeltaDelegate(oldHousingSpace, newHousingSpace), false);
				}
			}
		}
		else
		{
			if (spreadsheet.housingSpace > 0)
			{
				// The delegate runs when the line is shown, so it reads current values; any bonus
				// is appended after a color tag.
				addContentLine(UIText.Get("housing_space"), delegate () 
				{
					string text = spreadsheet.housingSpace.ToString();
					if (this.CalcBonusHousingSpace() > 0)
					{
						text = text + "#FFFF00FF+" + this.CalcBonusHousingSpace().ToString();
					}
					return text;
				}, false);
			}
		}

        addContentLine(null, null, true);

		// Usage is not shown in an upgrade view, at zero capacity, or for a hutch.
		if (!forUpgrade && CalcHousingSpace() > 0 && !(this is DEObject_Hutch))
		{
		    addContentLine(UIText.Get("housing_space_used"), () => { return usedHousingSpace.ToString(); }, false);
		}

        addContentLine(null, null, true);
    }

	/// <summary>
	/// Takes the first record matching the descriptor's type and level and sends its object, if
	/// any, away; returns true even when the record had no object.
	/// </summary>
	public bool SendAsReinforcement(DEObjectDescriptor descriptor)
	{
	    for (int i = 0; descriptor != null && housedUnits != null && i < housedUnits.Size(); i++)
		{
			HousedUnit u = housedUnits.GetAt(i);
			if (u != null && u.level == descriptor.level && u.objectTypeId == descriptor.objectTypeId)
			{
				housedUnits.Remove(u);

			    if (u.obj != null)
			    {
			        DoSendReinforcementAI(u.obj);

                    u.obj.houseId = -1;
			    }
				return true;
			}
		}

		return false;
	}

    /// <summary>
    /// Reuses the idle-move state: SelectOutOfVillage picks the destination and reaching it removes
    /// the unit from the world. A unit lacking that state is removed at once.
    /// </summary>
    private static void DoSendReinforcementAI(DEObject_Unit unit)
    {
        if (unit == null)
        {
            return;
        }

        var idleMoveState = unit.stateMachine.GetState(UnitState_IdleMove.instanceId) as UnitState_IdleMove;
        if (idleMoveState == null)
        {
            DEDebug.LogError("Unit (" + unit.objectTypeId + ") doesn't have the UnitState_IdleMove state! Killing it immediately.");
            unit.RemoveFromWorld();
            return;
        }

        idleMoveState.selectIdlePositionFunc = SelectOutOfVillage;

        idleMoveState.reachDestinationFunc = () =>
        {
            unit.RemoveFromWorld();
        };

        unit.stateMachine.SetState(UnitState_IdleMove.instanceId);
    }

    /// <summary>
    /// Always gives the same fixed position and reports success.
    /// </summary>
    private static bool SelectOutOfVillage(DEObject_Unit owner, out Vector3 pos)
    {
        pos = new Vector2(48.5f, 0.5f);
        return true;
    }

    /// <summary>
    /// Returns the housing space of the unit sent away, or 0 when no unit was found.
    /// </summary>
    public static int DonateUnitLocal(DEGameState world, DEObjectData descriptorData)
    {
        var unit = LocateAndUnhouseUnit(world, descriptorData);

        if (unit == null)
        {
            DEDebug.LogError("DoUnitDispatch - failed locating unit");
            return 0;
        }

        DoSendReinforcementAI(unit);

        return unit.spreadsheet.housingSpace;
    }

    /// <summary>
    /// Searches the world's available units for the first live record with matching type and level,
    /// then has the world take it out of its house and clears the unit's house link.
    /// </summary>
    protected static DEObject_Unit LocateAndUnhouseUnit(DEGameState world, DEObjectData unitDescriptorData)
    {
        HousedUnit unit = null;
        var descriptor = DEObjectDescriptor.FromData(unitDescriptorData);
        if (descriptor == null)
        {
            DEDebug.LogError("Unable to restore unit descriptor");
            return null;
        }

        var housedUnits = world.ListAvailableUnits(false);
        for (int i = 0; i < housedUnits.Count; i++)
        {
            if (housedUnits[i].obj != null && housedUnits[i].objectTypeId == descriptor.objectTypeId && housedUnits[i].level == descriptor.level)
            {
                unit = housedUnits[i];
                break;
            }
        }

        if (unit == null || unit.obj == null)
        {
            DEDebug.LogError("Unable to locate unit to dispatch!!");
            return null;
        }

        if (world.HasUnit(unit, true) == false)
        {
            DEDebug.LogError("Unable to re-house unit");
            return null;
        }

        unit.obj.house = null;

        return unit.obj;
    }

    /// <summary>
    /// Scans every world object; true as soon as any unit storage has an active party.
    /// </summary>
    public static bool IsTherePartyGoingOn(DEGameState world)
    {
        for (int i = 0; world != null && i < world.ObjectCount(); i++)
        {
            var unitStorage = world.GetObjectByIndex(i) as DEObject_UnitStorage;
            if (unitStorage != null && unitStorage.isThereAPartyGoingOn)
            {
                return true;
            }
        }
        return false;
    }

    #region Defensive structure processor methods
    public virtual bool AbsorbHit(DEObject_Unit unit, float points, float spreadsheetPoints, Vector2 hitDirection, DEObject attacker, bool createTakeHitEffect, bool isAreaDamage)
    {
        return false;
    }

    /// <summary>
    /// Returns true even for area damage, which is absorbed without any hit.
    /// </summary>
    protected bool DefaultAbsorbHit(DEObject_Unit unit, float points, float spreadsheetPoints, Vector2 hitDirection, DEObject attacker, bool createTakeHitEffect, bool isAreaDamage)
    {
        // areas damage will never reach the structure directly, so if we're looking at an area damage, we don't really need to do anything
        if (!isAreaDamage)
        {
            TakeHit(points, spreadsheetPoints, hitDirection, attacker, createTakeHitEffect, isAreaDamage, false);
        }

        return true;
    }

    /// <summary>
    /// Adds the housed units to the list if the structure allows unit deployment
    /// </summary>
    /// <param name="list">List to populate</param>
    /// <returns>Numbers of added good units</returns>
    public virtual int AddDeployableHousedUnitsToList(List<HousedUnit> list)
    {
        // Records are added even when their object is null; the count is 0 for a null list or when
        // deployment is disallowed.
        var count = 0;

        if (list != null)
        {
            if (spreadsheet.allowUnitDeployment)
            {
                int housedCount = this.housedUnits.Size();
                for (int i = 0; i < housedCount; i++)
                {
                    var housedUnit = this.housedUnits.GetAt(i);
                    if (housedUnit != null)
                    {
                        list.Add(housedUnit);
                        count++;
                    }
                }
            }
        }

        return count;
    }

    /// <summary>
    /// Rewrites records in order until maxUnitsToConvert live objects have been replaced; records
    /// without objects are rewritten but not counted, later records stay as they were, and a
    /// negative limit converts all.
    /// </summary>
    public void ConvertUnitsTo(string objectTypeId, int level, int maxUnitsToConvert = -1)
    {
        var converted = 0;
        for (int i = 0; i < housedUnits.Size(); i++)
        {
            housedUnits.GetAt(i).objectTypeId = objectTypeId;
            housedUnits.GetAt(i).level = level;
            if (housedUnits.GetAt(i).obj != null && housedUnits.GetAt(i).obj != null)
            {
                // Kept so the replacement can copy its friendliness and position after the old
                // object leaves the world.
                var oldObject = housedUnits.GetAt(i).obj;
                housedUnits.GetAt(i).obj.RemoveFromWorld();
                housedUnits.GetAt(i).obj = null;
                housedUnits.GetAt(i).obj = housedUnits.GetAt(i).Instantiate() as DEObject_Unit;
                housedUnits.GetAt(i).obj.friendly = oldObject.friendly;
                world.AddObject(housedUnits.GetAt(i).obj);
                housedUnits.GetAt(i).obj.house = this;
                housedUnits.GetAt(i).obj.houseId = this.id;
                housedUnits.GetAt(i).obj.SetPosition(oldObject.position3D);
                // Replacements start in the find-and-kill-targets state.
                housedUnits.GetAt(i).obj.SetState(DEObject_Unit.stateIdFindAndKillTargetsInRange);
                converted++;
                if (maxUnitsToConvert >= 0 && converted >= maxUnitsToConvert)
                    break;
            }
        }
    }
    #endregion
}
