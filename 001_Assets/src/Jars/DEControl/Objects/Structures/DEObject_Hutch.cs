/*
 * Builder hut that spawns the NPC builder unit. Outside battle it periodically checks whether any
 * upgrading structure lacks a builder and, if so, creates a friendly builder in builder mode. In
 * battle, a BuilderDefense item makes it spawn a battle-mode builder instead. The builder's level
 * comes from the highest equipped BuilderDefense item, and the same descriptor is what the hutch
 * reports as a deployable housed unit and matches in HasUnit.
 */
using System.Collections.Generic;
using UnityEngine;

public class DEObject_Hutch : DEObject_UnitStorage
{
    /// <summary>
    /// The one builder tied to this hutch; a new one is spawned only while this is null.
    /// </summary>
    public DEObject_Unit_NPC_Builder builder;
    DEObject_Unit_NPC_Builder[] wnb_allBuilders;

    public DEObject_Hutch()
    {
        shape = new FShape_Rect(new Vector2(3, 3));
    }

    public override bool isTargetableByGroundUnits
    {
        get { return false; }
    }
    
    public override Vector2 gridArea
    {
        get { return new Vector2(3, 3); }
    }

    public override string objectTypeId
    {
        get { return "hutch"; }
    }

    public override string spreadsheetName
    {
        get { return "Structure_Hutch"; }
    }


    public override bool IsEquipable(DEItem item)
    {
        return base.IsEquipable(item) || item is DEItem_BuilderDefense;
    }

    /// <summary>
    /// Starts high so the first Update runs the builder check at once.
    /// </summary>
    int worldNeedsBuilderCounter = 1000;

	public override void Update()
	{

        base.Update();

        if (worldNeedsBuilderCounter++ >= 30)
        {
            if (builder == null && WorldNeedsBuilder())
            {
                builder = this.CreateBuilderUnitDescriptor().InstantiateAsUnit() as DEObject_Unit_NPC_Builder;
                builder.SetPosition(position2D);
                builder.house = this;
                builder.friendly = true;
                builder.SetBuilderMode();
                world.AddObject(builder);
                builder.Update();
            }
            // Resets to id % 5, so the next check comes 31 - id % 5 calls later (id 7 gives 29),
            // putting hutches on different frames.
            worldNeedsBuilderCounter = id % 5;
        }

        else if (world != null && world.battleMode && builder == null && equippedItems != null && equippedItems.CountItemsOfType<DEItem_BuilderDefense>() > 0)
        {
            // Reached only on updates where the periodic check did not run; spawns a battle-mode
            // builder when BuilderDefense is equipped and none exists.
            var builderObjDescriptor = CreateBuilderUnitDescriptor();
            if (builderObjDescriptor != null)
            {
                builder = builderObjDescriptor.InstantiateAsUnit() as DEObject_Unit_NPC_Builder;
                if (builder != null)
                {
                    builder.SetPosition(position2D);
                    builder.house = this;
                    builder.friendly = true;
                    builder.SetBattleMode();
                    world.AddObject(builder);
                }
            }
        }

	}

    public HousedUnit CreateBuilderUnitDescriptor()
    {
        var ret = new HousedUnit();
        ret.objectTypeId = "builder";
        ret.houseId = id;
        // Level starts at 1 and is raised to the highest BuilderDefense level equipped, e.g. items
        // at levels 2 and 4 give 4.
        ret.level = 1;

        if (equippedItems != null && equippedItems.ContainsItemOfType<DEItem_BuilderDefense>())
        {
            for (int i = 0; i < equippedItems.Count(); i++)
            {
                var idef = equippedItems.GetByIndex(i) as DEItem_BuilderDefense;
                if (idef != null && idef.level > ret.level)
                    ret.level = idef.level;
            }
        }
        return ret;
    }

    bool WorldNeedsBuilder()
    {
        // In battle, only the first few world updates may ask for a builder.
        if (world.battleMode && world.updateCount > 3)
            return false;

        // Reuses the array between calls; the loop below stops at the first null slot.
        wnb_allBuilders = world.GetObjects<DEObject_Unit_NPC_Builder>(wnb_allBuilders, 4);

        for (int i = 0; i < world.ObjectCount(); i++)
        {
            var targ = world.GetObjectByIndex(i) as DEObject_Structure;
            if (targ == null)
                continue;
            if (!targ.upgrading)
                continue;

            bool hasBuilder = false;
            for (int j = 0; j < wnb_allBuilders.Length && wnb_allBuilders[j] != null; j++)
            {
                var b = wnb_allBuilders[j];
                if (b.targetObject == targ)
                {
                    hasBuilder = true;
                    break;
                }
            }

            // True as soon as one upgrading structure has no builder targeting it.
            if (!hasBuilder)
                return true;
        }

        return false;
    }

    public override int AddDeployableHousedUnitsToList(List<HousedUnit> list)
    {
        if (list != null && equippedItems != null && equippedItems.ContainsItemOfType<DEItem_BuilderDefense>())
        {
            var descriptor = CreateBuilderUnitDescriptor();
            if (descriptor != null)
            {
                list.Add(descriptor);
                // Returns how many descriptors were added: 1 with BuilderDefense, otherwise 0.
                return 1;
            }
        }
        return 0;
    }

    public override bool HasUnit(DEObjectDescriptor d, bool removeIt)
    {
        if (equippedItems == null || !equippedItems.ContainsItemOfType<DEItem_BuilderDefense>())
            return false;

        var descriptor = CreateBuilderUnitDescriptor();
        if (descriptor == null)
            return false;

        // Matches on type id and level only.
        return descriptor.objectTypeId == d.objectTypeId && descriptor.level == d.level;
    }
}
