/*
 * Housing structure that stores units and reports world-wide housing space. In battle, with a
 * neighborhood watch item equipped, it can release its units when an enemy ground unit comes near.
 * Update restores housed units on its first call, then in battle polls DeployUnitsIfNecessary. On
 * success, that spawns the units at the sprite's deploy point and gives them an idle routine
 * centred on the house. Housing totals sum every house in the world,
 * CanHouseUnitUsingWorldHousingSpace picks which house takes a new unit when space is short, and
 * idle spots for housed units come from random sampling around the house.
 */
using UnityEngine;

public class DEObject_House : DEObject_UnitStorage
{
    /// <summary>
    /// Cached tri-state: 0 not yet checked, 1 no neighborhood watch, 2 has one. It is computed on
    /// the first read and not refreshed.
    /// </summary>
    int containsNeighborhoodWatch = 0;
    bool restoredUnits = false;
    bool deployedUnits = false;

    public DEObject_House()
    {
        shape = new FShape_Rect(new Vector2(3, 3));
    }

	public override bool isTargetableByGroundUnits
	{
		get {

            if (containsNeighborhoodWatch == 0)
                containsNeighborhoodWatch = (equippedItems != null && equippedItems.ContainsItemOfType<DEItem_NeighborhoodWatch>()) ? 2 : 1;
            // Only a house carrying a neighborhood watch can be targeted by ground units.
            return containsNeighborhoodWatch == 2;

        }
	}

    public override Vector2 gridArea
    {
        get { return new Vector2(3, 3); }
    }

    public override string objectTypeId
    {
        get { return "house"; }
    }

    public override string spreadsheetName
    {
        get { return "Structure_House"; }
    }

    public override bool canThrowParty
    {
        get { return true; }
    }

    public override string partyPrefabName
    {
        get { return("Party_House"); }
    }

    public override void PopulateInfoGrid(PopulateInfoGridDelegate addContentLine, bool forUpgrade, int upgradeItemIndex)
    {
        base.PopulateInfoGrid(addContentLine, forUpgrade, upgradeItemIndex);

        if (!forUpgrade)
        {
            int used, total;
            // The values are captured when the grid is populated, so the lambda returns that
            // snapshot, for example "12 / 40".
            CalcGlobalHousingSpace(out used, out total);
            addContentLine.Invoke(Priralin.UIText.Get("housing_space_world"), () => { 
                return used + " / " + total;
            }, false);
        }
    }

	public override void Update()
	{
        base.Update();

        if (!restoredUnits)
        {
            // Units are restored outside battle, or in battle only when the attacker forces
            // defenders to stay; the flag is set either way, so this runs once.
            if (!world.battleMode || (world.attacker != null && world.attacker.forceLeaveDefendingUnits))
            {
                RestoreUnits(true, -1);
            }
            restoredUnits = true;
        }

        // Deploy units accordings to 'neighbourhood watch'
        if (world.battleMode)
        {
            DeployUnitsIfNecessary();
        }
	}

    /// <summary>
    /// Counts calls to DeployUnitsIfNecessary, including those made after deployment has finished.
    /// </summary>
    int DeployUnitsIfNecessary_loadBalancer = 0;

    void DeployUnitsIfNecessary()
    {
        DeployUnitsIfNecessary_loadBalancer++;

        if (deployedUnits)
            return;

        // Without items the check is retried later rather than being marked done.
        if (equippedItems == null)
            return;

        // The counter is incremented before this check, so the scan runs on the eleventh call
        // after each reset.
        if (DeployUnitsIfNecessary_loadBalancer < 11)
            return;

        if (hitPoints <= 0f)
            return;

        DeployUnitsIfNecessary_loadBalancer = 0;

        var nw = equippedItems.GetFirstItemOfType<DEItem_NeighborhoodWatch>();
        if (nw == null)
        {
            // No neighborhood watch means nothing will deploy, so the one-shot flag is set.
            deployedUnits = true;
            return;
        }

        // Compared against squared distances, so an attackRange of 6 becomes 36.
        float sqrRange = spreadsheet.attackRange;
        sqrRange *= sqrRange;
        for (int i = 0; i < world.UnitCount(); i++)
        {
            var unit = world.GetUnitByIndex(i);
            if (unit == null)
                continue;
            if (unit.friendly)
                continue;
            // Only enemy ground units trigger deployment.
            if (unit is DEObject_Unit_Air)
                continue;
            
            float sqrDist = (unit.position2D - position2D).sqrMagnitude;
            if (sqrDist > sqrRange)
                continue;

            // The first qualifying enemy triggers it: units are restored at the neighborhood watch
            // level, each is moved to the house and deployed, and deployedUnits stops any later
            // deployment.
            RestoreUnits(false, nw.level);

            if (housedUnits != null)
                for (int j = 0; j < housedUnits.Size(); j++)
                {
                    if (housedUnits.GetAt(j) == null || housedUnits.GetAt(j).obj == null)
                        continue;
                    housedUnits.GetAt(j).obj.SetPosition(position2D);
                    DoDeployUnit(housedUnits.GetAt(j).obj);
                }

            deployedUnits = true;

            return;
        }
    }

    void DoDeployUnit(DEObject_Unit unit)
    {
        // The deploy point comes from the current level's sprite geometry as an offset from the
        // house. Without that point the unit spawns at the house position; without sprite geometry
        // nothing deploys and an error is logged.
        var s = GetTextureAtlas().FindSprite(GetSpriteIdForCurrentLevel());
        if (s != null && s.geometryData != null)
        {
            Vector3 pos = position3D;
            if (s.geometryData.GetPointById("deployPoint") != null)
                pos = s.geometryData.GetPointById("deployPoint").Get() + pos;

            pos.z = 0;
            unit.SetPosition(pos);

            // Some units such as UnitState_Factory have a State_Move. Remove it!
            unit.stateMachine.RemoveState((int)DEUnitState.Move);

            if (unit.world == null)
            {
                DEDebug.LogError("Got here: crash will happen on iOS...");
                unit.world = this.world;
            }


            // Registering and entering HouseDeploy, then redirecting IdleMove's position picker,
            // keeps deployed units wandering around this house.
            unit.stateMachine.RegisterState(new UnitState_HouseDeploy(unit), (int)DEUnitState.HouseDeploy);
            unit.SetState((int)DEUnitState.HouseDeploy);

            var state = unit.stateMachine.GetState((int)DEUnitState.IdleMove) as UnitState_IdleMove;
            if (state != null)
                state.selectIdlePositionFunc = this.DeployedIdlePositionFunc;
        }
        else
        {
            DEDebug.LogError("Unable to locate sprite data to deploy unit");
        }
    }

    bool DeployedIdlePositionFunc(DEObject_Unit o, out Vector3 pos)
    {
        // Each axis gets -2 + next × 4 added to the house position. The point is used only if
        // pathfinding from the unit returns waypoints; otherwise the unit keeps its place. Always
        // returns true.
        Vector3 targetPos = position2D + new Vector2(-2 + world.random.next * 4, -2 + world.random.next * 4);
        var wp = AStarSolver.FindWaypoints(world.navigationGrid, o.position2D, targetPos, false, false, false, true);
        if (wp != null && wp.Count > 0)
            pos = targetPos;
        else
            pos = o.position2D;
        return true;
    }

	public override bool IsEquipable(DEItem item)
	{
        // One MassSquatting and one NeighborhoodWatch are always accepted; a second of either is
        // left to the base rule.
        if (item is DEItem_MassSquatting)
        {
            if (equippedItems == null || equippedItems.CountItemsOfType<DEItem_MassSquatting>() <= 0)
                return true;
        }

        if (item is DEItem_NeighborhoodWatch)
        {
            if (equippedItems == null || equippedItems.CountItemsOfType<DEItem_NeighborhoodWatch>() <= 0)
                return true;
        }

		return base.IsEquipable(item);
	}

	public void CalcGlobalHousingSpace(out int used, out int total)
	{
        used = 0;
        total = 0;
        DEObject_House[] houses = world.GetObjects<DEObject_House>();
        for (var i = 0; houses != null && i < houses.Length; i++)
        {
            var house = houses[i];
            if (house == null)
                continue;
            // used and total accumulate over every house in the world, not just this one.
            used += house.usedHousingSpace;
            total += house.CalcHousingSpace();
        }

    }

    public override Vector3 GetRelativeIdlePositionForHousedUnit(DEObject_Unit unit)
    {
        return SafeGetRelativeIdlePositionForHousedUnit(this, unit);
    }

    public static Vector3 SafeGetRelativeIdlePositionForHousedUnit(DEObject_UnitStorage house, DEObject_Unit unit)
    {
        if (house == null || house.world == null || unit == null)
        {
            DEDebug.LogError("house == null || house.world == null || unit == null");
            return Vector3.zero;
        }

        // Half-width of the sampling box: 2 while a party is going on, 7.5 otherwise.
        float dist = house.isThereAPartyGoingOn ? 2f : 7.5f;
        Vector2 relPos;
        int watchdog = 0;
        do
        {
            // Allows 200 samples; on the next pass it logs and returns the zero offset.
            if (watchdog++ == 200)
            {
                DEDebug.LogError("Unable to find a new idle position for unit. WorldId=" + house.world.worldId + " housePosition=" + house.position2D);
                return Vector3.zero;
            }
            Vector2 rnd = new Vector2(house.world.random.next, house.world.random.next);
            // Maps each random value r to -dist + 2·r·dist, e.g. r 0.25 with dist 7.5 gives -3.75.
            relPos = - (Vector2.one * dist) + rnd * dist * 2;

        } while (!house.world.IsWalkable(house.position2D + relPos) || !Map.IsWithinBuildableBounds(house.position2D + relPos));
        // The result is relative to the house; samples are rejected until the absolute point is
        // walkable and within buildable bounds.
        return relPos;
    }

    public bool CanHouseUnitUsingWorldHousingSpace(int housingSpaceRequired)
    {
        // With no world, the remaining world space counts as 0, so any positive requirement is
        // refused.
        int housingSpaceLeftWorld = world != null ? world.CalcWorldHousingSpaceLeftForNewUnitsCached() : 0;
        if (housingSpaceLeftWorld < housingSpaceRequired)
        {
            return false;
        }

        int housingSpaceLeft = GetHousingSpaceLeft();
        // If this house's own space suffices, accept without looking at other houses.
        if (housingSpaceLeft >= housingSpaceRequired)
        {
            return true;
        }

        if (housingSpaceLeft <= 0 || housingSpaceLeftWorld < housingSpaceRequired)
        {
            return false;
        }

        // Otherwise this house accepts only if it has the most space left of all houses. On a tie
        // the earliest house in the world's object list wins, because only a strictly larger value
        // replaces the current pick.
        DEObject_House target = null;
        for (int i = 0; i < world.ObjectCount(); i++)
        {
            DEObject_House house = world.GetObjectByIndex(i) as DEObject_House;
            if (house == null)
                continue;

            if (target == null || target.GetHousingSpaceLeft() < house.GetHousingSpaceLeft())
                target = house;
        }

        return target != null && target == this ? true : false;
    }

    public override int ComputeAttackPower(float unitUpgradesMultiplier)
    {
        // Example: housingSpace 20, mass squatting adds 5, multiplier 1.5 gives (int)37.5 = 37.
        return (int)((spreadsheet.housingSpace + CalcMassSquattingHousingSpace()) * unitUpgradesMultiplier);
    }
}
