/*
 * Gives placed structures their shared behaviour: grid alignment and footprint, upgrades of the
 * structure or of its upgradable items, equipped items, cloaking, hitpoint recovery,
 * navigation-grid occupancy and the connection roads that surround some structures. Update drives
 * the per-frame work: it finishes an upgrade whose time has run out, rewrites the structure's
 * navigation-grid cells, counts down the road-connection timer and heals while recovery is on.
 * ProcessMessage is the entry point for player actions, and each action id is checked against
 * world currency, inventory and the mansion's limits before it changes state. Save and Restore
 * write and read the upgrade, cloak, item and position state. Upgrade progress is kept as a start
 * time measured against world.now, so no running timer is stored.
 */
using System;
using System.Collections.Generic;
using Priralin;
using UnityEngine;

public abstract class DEObject_Structure : DEObject
{
    /// <summary>
    /// Moment the cloak ends, where MinValue means not cloaked. cloakedTimeLeft compares it with
    /// world.now, so any value at or before the current time counts as uncloaked.
    /// </summary>
    private DateTime cloakingExpiresOn = DateTime.MinValue;

    protected bool _upgrading = false;
    private DEInventory _equippedItems;
    protected DEStructureUpgradableItems _upgradableItems;
    /// <summary>
    /// Holds -1 when the structure itself is upgrading or nothing is. A non-negative value is the
    /// index into upgradableItems of the item being upgraded, and it selects which timing, cost and
    /// completion path the upgrade members use.
    /// </summary>
    public int upgradingItemIndex = -1;

    /// <summary>
    /// StartRecoveringHitpoints sets this, and Update_RecoverHitpoints clears it once hitpoints
    /// reach the maximum. While it is set, every Update heals one step.
    /// </summary>
    protected bool recoveringHitpoints = false;

    /// <summary>
    /// Dirty flag for this structure's navigation-grid cells. It starts true so the first Update
    /// writes the footprint, and SetPosition, ForceUpdateNavigationGrid and overlapping structures
    /// set it again.
    /// </summary>
    public bool _navigationGridNeedsUpdate = true;
    /// <summary>
    /// Enabled state last written to the grid. A mismatch with the requested state forces a
    /// rewrite.
    /// </summary>
    protected bool _navigationGridWasOn = false;

    /// <summary>
    /// Set to world.now when the upgrade begins. Speedups move it earlier instead of shortening the
    /// duration.
    /// </summary>
    protected DateTime upgradeStartTime;

    /// <summary>
    /// Footprint in tiles as width by height, used for bounds, alignment and the rings of tiles
    /// scanned around the structure. Both parts are expected to be whole numbers.
    /// </summary>
    public abstract Vector2 gridArea
    {
        get;
    }

    public DEObject_Structure()
    {
        // This only logs, and the object is still built with the fractional footprint.
        if ((DEMath.IsRound(gridArea.x) == false) || (DEMath.IsRound(gridArea.y) == false))
        {
            DEDebug.LogError("Object " + this + " has non-round grid area");
        }
    }

    public bool upgrading
    {
        get
        {
            return _upgrading;
        }
    }

    public virtual bool isDefensive
    {
        get
        {
            return false;
        }
    }

    public virtual bool allowBuildMultiple
    {
        get
        {
            return false;
        }
    }

    public virtual bool canCoExistWithConnection
    {
        get
        {
            return false;
        }
    }

    public virtual bool hasTarget
    {
        get
        {
            return false;
        }
    }

    public virtual bool isCloakable
    {
        get
        {
            return false;
        }
    }

    public override bool ignoredByDeathRecorder
    {
        get
        {
            return false;
        }
    }

    public DEInventory equippedItems
    {
        get
        {
            return _equippedItems;
        }
    }

    /// <summary>
    /// equippedItems stays null until this runs, and EquipItem and ProcessMessage_EquipItem call it
    /// lazily on the first equip. Restore sets the inventory directly instead.
    /// </summary>
    public void CreateEquippedItems()
    {
        _equippedItems = new DEInventory();
        _equippedItems.owner = this;
    }

    public virtual int itemSlots
    {
        get
        {
            return spreadsheet.itemSlots;
        }
    }

    public DEStructureUpgradableItems upgradableItems
    {
        get
        {
            return _upgradableItems;
        }
    }

    /// <summary>
    /// Returns null when nothing is equipped or the index is at or past the item count.
    /// </summary>
    public DEItem GetEquippedItemByIndex(int index)
    {
        if ((equippedItems != null) && (index < equippedItems.Count()))
        {
            return equippedItems.GetByIndex(index);
        }
        return null;
    }

    public int CountEquippedItems()
    {
        return equippedItems != null ? equippedItems.Count() : 0;
    }

    /// <summary>
    /// Cloak enhancers fit only structures whose isCloakable is true, and fortify items fit any
    /// structure. Every other item, and null, is refused, and overrides can widen this.
    /// </summary>
    public virtual bool IsEquipable(DEItem item)
    {
        if (item == null)
        {
            return false;
        }
        if (isCloakable && (item is DEItem_CloakEnhance))
        {
            return true;
        }
        if (item is DEItem_Fortify)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Equips without touching the world inventory; ProcessMessage_EquipItem is the path that also
    /// takes the item out of it. The slot check counts the new item: with itemSlots 2 and two items
    /// equipped, 2 + 1 &gt; 2 refuses it.
    /// </summary>
    public bool EquipItem(DEItem item)
    {
        if (equippedItems == null)
        {
            CreateEquippedItems();
        }
        
        if ((equippedItems == null) || (equippedItems.Count() + 1 > itemSlots) || (IsEquipable(item) == false))
        {
            return false;
        }

        equippedItems.AddItem(item);
        item.OnEquip(this);
        return true;
    }

    /// <summary>
    /// OnUnequip is called only if the item was actually removed from equippedItems, and the
    /// inventory is expected to exist.
    /// </summary>
    public bool UnequipItem(DEItem item)
    {
        if (equippedItems.RemoveItem(item))
        {
            item.OnUnequip(this);
            return true;
        }
        return false;
    }

    public int UnequipItemsOfType<T>() where T : DEItem
    {
        int itemCountRemoved = 0;
        for (int i=0; equippedItems != null && i<equippedItems.Count(); i++)
        {
            if (equippedItems.GetByIndex(i) is T)
            {
                equippedItems.RemoveItem(equippedItems.GetByIndex(i));
                // Removing shifts later items down one index, so i is stepped back to re-check the
                // same position. Example: items [F, X, F] with T = F: F at 0 is removed, i returns
                // to 0 and finds X, then F at 1 is removed, and 2 is returned.
                i--;
                itemCountRemoved++;
            }
        }
        return itemCountRemoved;
    }

    public TimeSpan cloakedTimeLeft
    {
        get
        {
            // Without a world the expiry is measured from DateTime.MinValue. Negative spans are
            // clamped, so an expired cloak reads as zero time left.
            TimeSpan tmSpan = cloakingExpiresOn.Subtract(world != null ? world.now : DateTime.MinValue);
            return tmSpan > TimeSpan.Zero ? tmSpan : TimeSpan.Zero;
        }
    }

    public bool isCloaked
    {
        get
        {
            return cloakedTimeLeft > TimeSpan.Zero;
        }
    }

    public bool surroundWithConnections
    {
        get
        {
            return spreadsheet.GetBool("surroundWithConnections", false, false);
        }
    }

    /// <summary>
    /// Moves the expiry earlier to shorten the remaining cloak, and does nothing once the cloak has
    /// expired.
    /// </summary>
    public void DeductCloakingTime(TimeSpan time)
    {
        if (isCloaked)
        {
            cloakingExpiresOn = cloakingExpiresOn.Subtract(time);
        }
    }

    public virtual bool isNavigable
    {
        get
        {
            return false;
        }
    }

    public override FShape_Rect outerBounds
    {
        get
        {
            // The rectangle uses position2D with gridArea as its size, and topLeftTile and
            // bottomRightTile below treat position2D as the footprint's centre.
            return new FShape_Rect(position2D, gridArea);
        }
    }

    public int structureSize
    {
        get
        {
            // Width of the footprint in tiles, truncated to an int. Only the x size is used.
            return (int)outerBounds.size.x;
        }
    }

    public override bool isSavedWithGameState
    {
        get
        {
            return true;
        }
    }

    public Vector2 topLeftTile
    {
        get
        {
            // Centre of the top-left tile. Example: position 4.5 and gridArea 3 give 4.5 - 1.5 +
            // 0.5 = 3.5, and bottomRightTile gives 4.5 + 1.5 - 0.5 = 5.5, so the footprint covers
            // tiles 3.5, 4.5 and 5.5.
            return position2D - gridArea * 0.5f + new Vector2(0.5f, 0.5f);
        }
    }

    public Vector2 bottomRightTile
    {
        get
        {
            return position2D + gridArea * 0.5f - new Vector2(0.5f, 0.5f);
        }
    }

    /// <summary>
    /// Snaps the centre so the footprint lands on whole tiles: an odd size needs its centre on a
    /// half coordinate, an even size on a whole one. Example: size 3 at x 4.2 gives Round(4.7) -
    /// 0.5 = 4.5, and size 2 at x 4.2 gives 4.
    /// </summary>
    public override void AlignToGrid()
    {
        Vector2 alignedPos = position2D;

        if (gridArea.x % 2 != 0)
        {
            alignedPos.x = (DEMath.Round(alignedPos.x + 0.5f) - 0.5f);
        }
        else
        {
            alignedPos.x = DEMath.Round(alignedPos.x);
        }

        if (gridArea.y % 2 != 0)
        {
            alignedPos.y = (DEMath.Round(alignedPos.y + 0.5f) - 0.5f);
        }
        else
        {
            alignedPos.y = DEMath.Round(alignedPos.y);
        }

        SetPosition(alignedPos);
    }

    public TimeSpan timeUpgrading
    {
        get
        {
            // Elapsed time runs from upgradeStartTime to world.now. It is zero when not upgrading
            // and is clamped to zero if the start lies in the future.
            TimeSpan timeUpgrading;
            if (upgrading)
            {
                timeUpgrading = world.now.Subtract(upgradeStartTime);
            }
            else
            {
                timeUpgrading = new TimeSpan(0);
            }

            if (timeUpgrading.TotalSeconds < 0)
            {
                timeUpgrading = new TimeSpan(0);
            }
            return timeUpgrading;
        }
    }

    /// <summary>
    /// Total time of the upgrade in progress minus elapsed time. The total is the next structure
    /// level's build time or the selected item's next upgrade time. The value goes negative once
    /// the upgrade is overdue, and Update treats that as finished.
    /// </summary>
    public TimeSpan timeLeftToUpgrade
    {
        get
        {
            if (upgradingItemIndex < 0)
            {
                return GetUpgradeTime(level + 1).Subtract(timeUpgrading);
            }
            else
            {
                return upgradableItems.GetNextUpgradeTime(upgradingItemIndex).Subtract(timeUpgrading);
            }
        }
    }

    public float upgradePercentage
    {
        get
        {
            // Progress is 1 minus time left over total time. Example: a 100 s total with 25 s
            // elapsed leaves 75 s and gives 1 - 75/100 = 0.25. The result is clamped to 0..1 for
            // overdue or future start times.
            float pct = 1f - (float)(timeLeftToUpgrade.TotalSeconds / (upgradingItemIndex < 0 ? GetUpgradeTime(level + 1) : upgradableItems.GetNextUpgradeTime(upgradingItemIndex)).TotalSeconds);
            if (pct < 0)
            {
                pct = 0;
            }
            if (pct > 1)
            {
                pct = 1;
            }
            return pct;
        }
    }

    /// <summary>
    /// spreadsheet.timeToBuildOrUpgrade is read for whatever level _level holds, so _level is set
    /// to the requested level for the read and put back afterwards. The structure's own level is
    /// unchanged on return.
    /// </summary>
    public TimeSpan GetUpgradeTime(int level)
    {
        int currentLevel = _level;
        _level = level;
        TimeSpan ts = spreadsheet.timeToBuildOrUpgrade;
        _level = currentLevel;
        return ts;
    }

    public override void Update()
    {
        base.Update();

        if (upgrading)
        {
            // Finishing can leave the object marked as removed, and then the remaining per-frame
            // work is skipped.
            if (timeLeftToUpgrade.TotalSeconds <= 0)
            {
                FinishUpgrade();
                if (_markedAsRemoved)
                {
                    return;
                }
            }
        }
        
        UpdateNavigationGrid();
        UpdateRoadConnection();

        if (recoveringHitpoints)
        {
            Update_RecoverHitpoints();
        }
    }

    public void ForceUpdateNavigationGrid()
    {
        _navigationGridNeedsUpdate = true;
        UpdateNavigationGrid();
    }

    /// <summary>
    /// Shared by every structure instance. GetSpriteIdForCurrentLevel keys it on the type id's hash
    /// plus the level.
    /// </summary>
    static Dictionary<int, string> spriteIdForLevelCache = new Dictionary<int, string>();

    /// <summary>
    /// Each equipped fortify item adds its percentage of BaseHitpoints, truncated item by item.
    /// Example: a base of 1000 with items at 0.1 and 0.25 gives 100 + 250 = 350 extra.
    /// </summary>
    public override int AdditionalHitpoints()
    {
        int additionalHP = 0;

        for (int i = 0; equippedItems != null && i < equippedItems.Count(); i++)
        {
            DEItem_Fortify fortItem = equippedItems.GetByIndex(i) as DEItem_Fortify;
            if (fortItem != null)
            {
                additionalHP += (int)(BaseHitpoints() * fortItem.AdditionalHitpointPercentage());
            }
        }
        return additionalHP;
    }

    /// <summary>
    /// Each call heals one 300th of the maximum, at least 1, and stops at the maximum. Example: a
    /// max of 1200 heals 4 per call, and from 1198 the next call clamps to 1200 and clears
    /// recoveringHitpoints. A max of 100 gives 100/300 = 0, which is raised to 1.
    /// </summary>
    protected void Update_RecoverHitpoints()
    {
        int maxHitpoints = CalcMaxHitPoints();

        int recoveryPerFrame = maxHitpoints / 300;

        if (recoveryPerFrame < 1)
        {
            recoveryPerFrame = 1;
        }

        if (hitPoints + recoveryPerFrame >= maxHitpoints)
        {
            SetHitpoints(maxHitpoints);
            recoveringHitpoints = false;
        }
        else
        {
            SetHitpoints(hitPoints + recoveryPerFrame);
        }
    }

    public virtual void StartRecoveringHitpoints()
    {
        recoveringHitpoints = true;
    }

    /// <summary>
    /// Cached network power and its dirty flag. GetNetworkPower recomputes only while the flag is
    /// set, and moves, SetPosition and the road-connection timer set it again.
    /// </summary>
    protected bool _cnNeedsUpdate = true;
    private int _cnCachedNetworkPower;

    /// <summary>
    /// Level 0 means the first construction, so that text wins even when an item index is set.
    /// Otherwise it names the upgraded item and its next level, or the structure and its next
    /// level.
    /// </summary>
    public string GetUpgradeCompleteMessage()
    {
        if (level == 0)
        {
            return UIText.Get("construction_complete", spreadsheet.niceName);
        }
        else if (upgradingItemIndex >= 0)
        {
            return UIText.Get("upgrade_complete", UIText.Get(upgradableItems.GetItemTitleId(upgradingItemIndex)), (upgradableItems.GetCurrentLevel(upgradingItemIndex) + 1).ToString());
        }

        return UIText.Get("upgrade_complete", spreadsheet.niceName, (level + 1).ToString());
    }

    /// <summary>
    /// Does nothing unless upgrading. A structure upgrade raises level and refills hitpoints to the
    /// new maximum, while an item upgrade is handed to upgradableItems. Either way the upgrade
    /// state goes back to not upgrading with index -1, the world housing cache is reset and any
    /// free item upgrades now allowed are granted.
    /// </summary>
    protected virtual void FinishUpgrade()
    {
        if (upgrading)
        {
            UserMessages.Report(GetUpgradeCompleteMessage());

            if (upgradingItemIndex < 0)
            {
                level++;
                _upgrading = false;
                upgradingItemIndex = -1;
                SetHitpoints(CalcMaxHitPoints());
            }
            else
            {
                upgradableItems.FinishUpgrade(upgradingItemIndex);
                _upgrading = false;
                upgradingItemIndex = -1;
            }

            if (world != null)
            {
                world.ResetWorldHousingSpaceLeftCache();
            }

            if (upgradableItems != null)
            {
                upgradableItems.GiveAllowedFreeUpgrades();
            }
        }
    }

    /// <summary>
    /// A structure with hitpoints left occupies its cells, and a destroyed one clears them.
    /// </summary>
    public void UpdateNavigationGrid()
    {
        UpdateNavigationGrid(hitPoints > 0);
    }

    /// <summary>
    /// Writes this structure, or null when disabled, into every navigation-grid cell under its
    /// shape. Work happens only while the flag is dirty, the structure is within map bounds and the
    /// grid exists, and a change of enabled state since the last write makes it dirty.
    /// </summary>
    public virtual void UpdateNavigationGrid(bool enabled)
    {
        if (enabled != _navigationGridWasOn)
        {
            _navigationGridNeedsUpdate = true;
        }

        if (_navigationGridNeedsUpdate == false || Map.IsWithinBounds(this) == false ||
            world == null || world.navigationGrid == null)
        {
            return;
        }
        
        if (canCoExistWithConnection)
        {
            List<DEObject_Road> enemies = world.GetObjectsInArea<DEObject_Road>(outerBounds, true);
            if (enemies != null && enemies.Count > 0)
            {
                // When a cold road exists for a cooexisting structure, we keep the structure in the
                // navigation grid
                _navigationGridWasOn = enabled;
                _navigationGridNeedsUpdate = false;
                return;
            }
        }

        // The cells covered come from the bounding rectangle of shape, with x running from minX up
        // to but not including maxX, and y likewise.
        DEObject_Structure newValue = enabled ? this : null;
        FShape_Rect bounds = FShape_Rect.CreateBoundingRect(shape);

        int minX = (int)bounds.topLeft.x;
        int minY = (int)bounds.topLeft.y;
        int maxX = (int)bounds.bottomRight.x;
        int maxY = (int)bounds.bottomRight.y;

        for (int x = minX; x < maxX; x++)
        {
            for (int y = minY; y < maxY; y++)
            {
                // Row-major index with 50 cells per row.
                int index = y * 50 + x;

                DEObject_Structure structAtIndex = world.navigationGrid[index];
                if ((structAtIndex != null) && (structAtIndex != this))
                {
                    // Another structure sharing the cell is told to rewrite its own cells on its
                    // next update. Clearing or overwriting the cell here therefore does not
                    // permanently erase that structure.
                    structAtIndex._navigationGridNeedsUpdate = true;
                }

                if ((structAtIndex != null) && (this is DEObject_Removable))
                {
                    // We don't update the navigationGrid with removed objects,
                    // because there may be an object already at navigationGrid there.
                    continue;
                }

                world.navigationGrid[index] = newValue;
            }
        }

        // The flag is cleared only after a full write. The early returns above leave it set, so a
        // later call retries.
        _navigationGridNeedsUpdate = false;
        _navigationGridWasOn = enabled;
    }

    /// <summary>
    /// Dispatches on the message's id string, and unknown ids fall through to the base class. Each
    /// branch returns true only when the action took effect.
    /// </summary>
    public override bool ProcessMessage(DEObjectData message)
    {
        if (message.GetString("id") == "upgrade")
        {
            // -1 selects an upgrade of the structure itself. A non-negative index in the message
            // selects an item upgrade, and that item must be able to reach its next level.
            int upgradeItemIndex = -1;

            if (upgradableItems != null && message.ContainsKey("upgradeItemIndex"))
            {
                upgradeItemIndex = message.GetInt("upgradeItemIndex");
                if (upgradeItemIndex >= 0)
                {
                    if (upgradableItems.CanUpgradeToNextLevel(upgradeItemIndex) == false)
                    {
                        DEDebug.LogError("Cannot upgrade upgradeItemIndex=" + upgradeItemIndex + " to next level");
                        return false;
                    }
                }
            }

            DEObject_Mansion mansion = world.RetrieveFirst<DEObject_Mansion>();

            if (mansion == null)
            {
                UserMessages.ReportId("cannot_upgrade_high_command_not_found");
                return false;
            }

            // The mansion's level limit applies only to structure upgrades, so item upgrades skip
            // it.
            if (upgradeItemIndex < 0 && mansion.CanUpgrade(objectTypeId, level + 1) == false)
            {
                UserMessages.ReportId("high_command_upgrade_required");
                return false;
            }

            if (world.HasBuildersToBuildOrUpgrade(this) == false)
            {
                UserMessages.ReportId("not_enough_builders");
                return false;
            }

            if (upgrading == false)
            {
                bool spentCurrency = false;

                if (upgradeItemIndex < 0)
                {
                    // Since upgrades may be free based on time, we must tweak the time calculation to perform it correctly
                    _level = _level + 1;
                    // _level is raised by one only for this call and lowered straight after,
                    // whether or not the deduction succeeds.
                    if (world.DeductCurrencyForBuildOrUpgrade(this))
                    {
                        spentCurrency = true;
                    }
                    _level = _level - 1;
                }
                else
                {
                    DECurrencyAmount nextUpgradeCost = upgradableItems.GetNextUpgradeCost(upgradeItemIndex);
                    if (world.DeductCurrency(nextUpgradeCost, "upgrade", "upgrade_structure_item"))
                    {
                        spentCurrency = true;
                    }
                }

                if (spentCurrency)
                {
                    StartUpgrading(upgradeItemIndex);
                    if (upgrading) // Just-in-case StartUpgrading fails, then we don't want to send *extra*
                    {
                        // An upgrade whose time is zero or less completes here instead of waiting
                        // for the next Update.
                        if (timeLeftToUpgrade.TotalSeconds <= 0)
                        {
                            FinishUpgrade();
                        }
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                UserMessages.ReportId("structure_already_upgrading");
                return false;
            }
        }
        else if (message.GetString("id") == "moveStructure")
        {
            // The structure is moved first so the placement checks run at the new spot. If they
            // fail, the old position is put back and nothing else changes.
            Vector2 prevPosition = position2D;
            SetPosition(message.GetVector2("position"));
            if (CanExistAtCurrentPosition())
            {
                // After a valid move, the network-power cache is marked stale, hitpoints are
                // restored, surrounding connections are rebuilt and world road caches are
                // invalidated. The result is whether the connections could be placed.
                _cnNeedsUpdate = true;
                RestoreHitpoints();
                bool retval = SurroundWithConnectionsIfNecessary();
                world.InvalidateRoadConnectionCaches();
                return retval;
            }
            else
            {
                SetPosition(prevPosition);
                return false;
            }
        }
        else if (message.GetString("id") == "finishUpgrade")
        {
            if (CanFinishUpgradeNow())
            {
                // The gold cost comes from the remaining time, and the upgrade finishes only if
                // the world spends it. Any failure falls through to the message that shows the
                // cost.
                int costInGold = ComputeRunesForFinishingUpgradeNow();
                if (world.SpendGold(costInGold, "speedupUpgrade", objectTypeId))
                {
                    FinishUpgrade();
                    return true;
                }
            }
            string upgradeOrBuildNow = level == 0 ? "crystals_needed_for_build" : "crystals_needed_for_upgrade";
            UserMessages.Report(UIText.Get(upgradeOrBuildNow, ComputeRunesForFinishingUpgradeNow().ToString()));
            DEDebug.LogError("Can't finish upgrade now.");
            return false;
        }
        else if (message.GetString("id") == "use_speedup")
        {
            return ProcessMessage_UseSpeedup(message);
        }
        else if (message.GetString("id") == "cloak")
        {
            // Pays the configured cloak cost from world currency. The cloak is counted in game
            // stats only on success.
            if (ProcessCloakMessage())
            {
                if (world != null)
                {
                    world.gameStats1.structuresCloaked++;
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        else if (message.GetString("id") == "cloak_with_item")
        {
            return ProcessMessage_CloakWithItem(message);
        }
        else if (message.GetString("id") == "remove")
        {
            bool retval = base.ProcessMessage(message);
            if (retval)
            {
                RemoveRelatedConnections();
            }
            return retval;
        }
        else if (message.GetString("id") == "cloak_remote_structure")
        {
            // Cloaks for free at another player's request, and true is returned whatever Cloak
            // returns.
            UserMessages.Report(UIText.Get("cloak_building_for_you", message.GetString("actorName")));
            Cloak();
            return true;
        }
        else if (message.GetString("id") == "equip_item")
        {
            return ProcessMessage_EquipItem(message);
        }
        else if (message.GetString("id") == "unequip_item")
        {
            return ProcessUnequipItemMessage(message);
        }
        return base.ProcessMessage(message);
    }

    /// <summary>
    /// Looks up the item by inventoryId in the world inventory and requires its itemTypeId to match
    /// the message. It returns null and logs on any mismatch, and leaves the item in the inventory.
    /// </summary>
    protected DEItem GetItemFromInventoryMessage(DEObjectData message)
    {
        if (world.inventory == null || message.ContainsKey("inventoryId") == false || string.IsNullOrEmpty(message.GetString("itemTypeId")))
        {
            DEDebug.LogError("Missing inventoryId or itemTypeId");
            return null;
        }
        long inventoryId = message.GetLong("inventoryId");
        DEItem item = world.inventory.GetByInventoryId(inventoryId);
        if (item == null)
        {
            DEDebug.LogError("GetItemFromInventoryMessage - missing item! inventoryId=" + inventoryId);
            return null;
        }
        if (message.GetString("itemTypeId") != item.itemTypeId)
        {
            DEDebug.LogError("itemTypeIds don't match!");
            return null;
        }
        return item;
    }

    /// <summary>
    /// Every check runs before the item leaves the world inventory, so a refused equip leaves the
    /// inventory unchanged.
    /// </summary>
    public bool ProcessMessage_EquipItem(DEObjectData message)
    {
        DEItem item = GetItemFromInventoryMessage(message);
        if (item == null)
        {
            return false;
        }
        if (IsEquipable(item) == false)
        {
            DEDebug.LogError("Item is not equippable.");
            return false;
        }
        if (equippedItems != null && equippedItems.Count() >= itemSlots)
        {
            DEDebug.LogError("All slots are used!");
            return false;
        }
        if (equippedItems == null)
        {
            CreateEquippedItems();
        }
        if (world.inventory.RemoveItem(item) == false)
        {
            DEDebug.LogError("failed removing item from inventory");
            return false;
        }
        equippedItems.AddItem(item);
        item.OnEquip(this);
        return true;
    }

    /// <summary>
    /// Finds the speedup item named by the message and removes it from the world inventory. It
    /// returns null, consuming nothing, if the item is missing, is not a speedup or cannot be
    /// removed.
    /// </summary>
    protected DEItem_Speedup UseSpeedupFromFromMessage(DEObjectData message)
    {
        DEItem_Speedup speedupItem = GetItemFromInventoryMessage(message) as DEItem_Speedup;
        if (speedupItem == null)
        {
            DEDebug.LogError("Unable to find speedup.");
            return null;
        }
        if (world == null || world.inventory == null || world.inventory.RemoveItem(speedupItem) == false)
        {
            DEDebug.LogError("failed removing item from inventory");
            return null;
        }
        return speedupItem;
    }

    /// <summary>
    /// Only valid while upgrading. The speedup moves upgradeStartTime earlier, which raises
    /// timeUpgrading and lowers timeLeftToUpgrade by the same span, and if that reaches zero the
    /// next Update finishes the upgrade.
    /// </summary>
    public bool ProcessMessage_UseSpeedup(DEObjectData message)
    {
        if (upgrading == false)
        {
            DEDebug.LogError("Structure is not upgrading!");
            return false;
        }
        DEItem_Speedup speedupItem = UseSpeedupFromFromMessage(message);
        if (speedupItem == null)
        {
            return false;
        }

        upgradeStartTime = upgradeStartTime.Subtract(speedupItem.speedup);
        UserMessages.Report(UIText.Get("upgrade_sped_up_by", speedupItem.speedup.ToString()));
        return true;
    }

    /// <summary>
    /// Reverse of ProcessMessage_EquipItem: it finds the item among the equipped items by
    /// inventoryId, checks its type id, unequips it and puts it back in the world inventory. When
    /// the item is missing, every equipped item is logged to help trace the mismatch.
    /// </summary>
    public bool ProcessUnequipItemMessage(DEObjectData message)
    {
        if (message.ContainsKey("inventoryId") == false || string.IsNullOrEmpty(message.GetString("itemTypeId")))
        {
            DEDebug.LogError("Missing inventoryId or itemTypeId");
            return false;
        }

        long inventoryId = message.GetLong("inventoryId");
        DEItem item = equippedItems.GetByInventoryId(inventoryId);

        if (item == null)
        {
            DEDebug.LogError("ProcessUnequipItemMessage - missing item! inventoryId=" + inventoryId);
            DEDebug.LogError("Listing equipped items:");
            for (int i=0; i<equippedItems.Count(); i++)
            {
                DEDebug.LogError("(" + i + ") " + equippedItems.GetByIndex(i) + 
                    " type=" + equippedItems.GetByIndex(i).itemTypeId + 
                    " inventoryId=" + equippedItems.GetByIndex(i).inventoryId);
            }
            return false;
        }
        if (message.GetString("itemTypeId") != item.itemTypeId)
        {
            DEDebug.LogError("itemTypeIds don't match!");
            return false;
        }
        if (UnequipItem(item) == false)
        {
            DEDebug.LogError("failed removing item from inventory");
            return false;
        }
        world.inventory.AddItem(item);
        return true;
    }

    public bool ProcessCloakMessage()
    {
        if (world.DeductCurrency(DE.settings.costToCloakStructure, "cloaking", "single_structure"))
        {
            return Cloak();
        }
        return false;
    }

    /// <summary>
    /// Cloaks with an inventory item instead of currency, and is refused while upgrading. The item
    /// is consumed only if it can be removed from the inventory.
    /// </summary>
    public bool ProcessMessage_CloakWithItem(DEObjectData message)
    {
        DEItem_Cloak cloakItem = GetItemFromInventoryMessage(message) as DEItem_Cloak;
        if (cloakItem == null || world.inventory == null)
        {
            // Item is not was not removed from inventory, because
            // GetItemFromInventoryMessage already reports an error in the debug console
            return false;
        }
        if (upgrading)
        {
            DEDebug.LogError("Structure is  upgrading!");
            return false;
        }
        if (world.inventory.RemoveItem(cloakItem))
        {
            Cloak();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Sets the expiry to DE.serverNow plus the configured cloak time plus each equipped enhancer's
    /// extra time. Example: a one-hour base and two enhancers of 30 minutes each give two hours.
    /// Cloaking again replaces the expiry rather than adding to it. It fails and logs when the
    /// structure is not cloakable or the setting does not parse.
    /// </summary>
    public bool Cloak()
    {
        if (isCloakable == false)
        {
            DEDebug.LogErrorWithStackTrace("Structure is not cloakable");
            return false;
        }

        TimeSpan timeToCloak;
        if (TimeSpan.TryParse(DE.settings.cloaking_Time, out timeToCloak) == false)
        {
            DEDebug.LogErrorWithStackTrace("Unable to parse DE.settings.cloaking_Time");
            return false;
        }

        if (equippedItems != null && equippedItems.ContainsItemOfType<DEItem_CloakEnhance>())
        {
            TimeSpan timeToAdd = TimeSpan.Zero;
            for (int i=0; i<equippedItems.Count(); i++)
            {
                DEItem_CloakEnhance cloakEnhance = equippedItems.GetByIndex(i) as DEItem_CloakEnhance;
                if (cloakEnhance != null)
                {
                    timeToAdd = timeToAdd.Add(cloakEnhance.additionalCloakTime);
                }
            }
            timeToCloak = timeToCloak.Add(timeToAdd);
        }
        cloakingExpiresOn = DE.serverNow.Add(timeToCloak);

        AudioManager.Play("cloak_structure");
        
        return true;
    }

    /// <summary>
    /// Any move marks both the navigation-grid cells and the cached network power as stale.
    /// </summary>
    public override void SetPosition(Vector2 pos)
    {
        base.SetPosition(pos);
        _navigationGridNeedsUpdate = true;
        _cnNeedsUpdate = true;
    }

    public bool CanFinishUpgradeNow()
    {
        return world.gold >= ComputeRunesForFinishingUpgradeNow();
    }

    /// <summary>
    /// Converts the hours left into premium currency, and an overdue upgrade passes negative hours.
    /// </summary>
    public int ComputeRunesForFinishingUpgradeNow()
    {
        return DECurrencyCalculator.TimeToPremiumCurrency(timeLeftToUpgrade.TotalHours);
    }

    /// <summary>
    /// Allowed inside buildable bounds when nothing overlaps and no connections are needed. It is
    /// also allowed when connections are needed, only connections overlap and the ring for them is
    /// free. In any other case it is allowed only for a structure that can coexist with connections
    /// and has nothing but connections underneath.
    /// </summary>
    public bool CanExistAtCurrentPosition()
    {
        if (world != null && Map.IsWithinBuildableBounds(this))
        {
            if ((surroundWithConnections || world.HasOverlappingStructures(this)))
            {
                if (surroundWithConnections == false ||
                    HasNonConnectionOverlappingStructures() ||
                    CanBuildRequiredConnections() == false)
                {
                    return canCoExistWithConnection && HasNothingOrOnlyConnectionsUnderneath();
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// True if anything other than a connection or this structure overlaps the footprint.
    /// HasNothingOrOnlyConnectionsUnderneath runs the same test and returns the opposite.
    /// </summary>
    private bool HasNonConnectionOverlappingStructures()
    {
        List<DEObject_Structure> overlappingStructures = world.GetObjectsInArea<DEObject_Structure>(outerBounds, true);
        if (overlappingStructures != null)
        {
            for (int overlapI = 0; overlapI < overlappingStructures.Count; overlapI++)
            {
                DEObject_Structure overlapping = overlappingStructures[overlapI];
                if ((overlapping is DEObject_Road) == false && (overlapping != this))
                {
                    return true;
                }
            }
        }
        return false;
    }

    private bool HasNothingOrOnlyConnectionsUnderneath()
    {
        List<DEObject_Structure> overlappingStructures = world.GetObjectsInArea<DEObject_Structure>(outerBounds, true);
        for (int overlapI = 0; overlappingStructures != null && overlapI < overlappingStructures.Count; overlapI++)
        {
            if ((overlappingStructures[overlapI] is DEObject_Road) == false && (overlappingStructures[overlapI] != this))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Starts the clock at world.now. ProcessMessage deducts the cost before calling this.
    /// </summary>
    public void StartUpgrading(int itemIndex)
    {
        _upgrading = true;
        upgradeStartTime = world.now;
        upgradingItemIndex = itemIndex;
    }

    /// <summary>
    /// Upgrade fields are written only while upgrading, the cloak expiry only while time is left
    /// and equipped items only when there are any.
    /// </summary>
    public override DEObjectData Save()
    {
        DEObjectData objectData = base.Save();
        if (upgrading)
        {
            objectData.SetBool("upgrading", upgrading);
            objectData.SetString("upgradeStartTime", ServerTime.DateTimeToString(upgradeStartTime));
        }
        Vector2 pos = position2D;
        // A centre on half coordinates within 0..100 is stored as two doubled integers instead of
        // "pos". Example: (12.5, 3.5) is saved as 25 and 7 and restored by halving them.
        if (DEMath.Abs(pos.x % 1 - 0.5f) < 0.0001 && DEMath.Abs(pos.y % 1 - 0.5f) < 0.0001)
        {
            if (0 <= pos.x && pos.x <= 100f && 0 <= pos.y && pos.y <= 100f)
            {
                int xTimesTwo = (int)(pos.x * 2);
                int yTimesTwo = (int)(pos.y * 2);
                objectData.RemoveKey("pos");
                objectData.SetInt("pos__XT2", xTimesTwo);
                objectData.SetInt("pos__YT2", yTimesTwo);
            }
        }
        if (cloakedTimeLeft > TimeSpan.Zero)
        {
            objectData.SetDate("cloakingExpiresOn", cloakingExpiresOn);
        }
        if (equippedItems != null && equippedItems.Count() > 0)
        {
            objectData.SetData("inventory", equippedItems.ToData());
        }
        if (upgradableItems != null)
        {
            objectData.SetData("upgradableItems", upgradableItems.ToData());
        }
        if (upgradingItemIndex >= 0)
        {
            objectData.SetInt("upgradingItemIndex", upgradingItemIndex);
        }
        return objectData;
    }

    public override bool Restore(DEObjectData data)
    {
        // Save drops "pos" when it writes the doubled keys, so the position is set from them here,
        // before the base restore runs.
        if (data.ContainsKey("pos__XT2"))
        {
            Vector2 pos = new Vector2(data.GetInt("pos__XT2") * 0.5f, data.GetInt("pos__YT2") * 0.5f);
            SetPosition(pos);
        }
            
        if (base.Restore(data) == false)
        {
            return false;
        }

        DateTime upgradeStartTime;
        // Upgrade state is restored only when both keys are present and the time parses. Otherwise
        // the structure loads as not upgrading.
        if (data.ContainsKey("upgrading") && data.ContainsKey("upgradeStartTime") && 
            ServerTime.ParseDateTimeFromString(data.GetString("upgradeStartTime"), out upgradeStartTime))
        {
            _upgrading = data.GetBool("upgrading");
            this.upgradeStartTime = upgradeStartTime;
        }

        cloakingExpiresOn = data.GetDate("cloakingExpiresOn", DateTime.MinValue);

        DEObjectData inventoryData = data.GetData("inventory");
        if (inventoryData != null)
        {
            _equippedItems = DEInventory.FromData(inventoryData);
            _equippedItems.owner = this;
        }

        if (data.ContainsKey("upgradableItems"))
        {
            _upgradableItems = DEStructureUpgradableItems.FromData(data.GetData("upgradableItems"), this);
        }

        // A missing key means the structure itself, which matches the -1 default.
        upgradingItemIndex = data.GetInt("upgradingItemIndex", -1);

        return true;
    }

    /// <summary>
    /// Clears this structure's cells from the navigation grid before the base shutdown.
    /// </summary>
    public override void Shutdown()
    {
        UpdateNavigationGrid(false);
        // world.navigationGrid hasn't been allocated yet when restoring an object
        base.Shutdown();
    }

    /// <summary>
    /// Without a mansion no limit applies. Otherwise the number of objects of this type in the
    /// world is compared with the mansion's maximum.
    /// </summary>
    public override bool HasMaxQuantityBeenReached()
    {
        DEObject_Mansion mansion = world != null ? world.RetrieveFirst<DEObject_Mansion>() : null;
        if (mansion == null)
        {
            return false;
        }
        int maxQtyInWorld = mansion.MaxNumberOfObjects(objectTypeId);
        int numOnWorld = world.CountObjectsWithId(objectTypeId);
        return (numOnWorld >= maxQtyInWorld);
    }

    public override string GetShopWindowText()
    {
        return spreadsheet.niceName;
    }

    /// <summary>
    /// Shows "count/max", for example "2/3". At or above the maximum, when no later mansion level
    /// allows more, it shows the locked text for a monument whose maximum is 0 and the max-quantity
    /// text otherwise. Without a world or mansion both numbers are 0.
    /// </summary>
    public virtual string GetBottomWindowText()
    {
        DEObject_Mansion mansion = world != null ? world.RetrieveFirst<DEObject_Mansion>() : null;
        int maxQtyInWorld = mansion != null ? mansion.MaxNumberOfObjects(objectTypeId) : 0;
        int numOnWorld = world != null ? world.CountObjectsWithId(objectTypeId) : 0;
        string objectName = spreadsheet.niceName;
        if (objectName == null || objectName.Length == 0)
        {
            objectName = objectTypeId;
        }

        string levelLabel = numOnWorld + "/" + maxQtyInWorld;

        if (numOnWorld >= maxQtyInWorld)
        {
            int nextMaxLevel = mansion != null ? mansion.LevelWhenMoreIsAvailable(objectTypeId) : 0;
            if (nextMaxLevel < 0)
            {
                if ((maxQtyInWorld == 0) && (this is DEObject_Monument))
                {
                    levelLabel = UIText.Get("locked");
                }
                else
                {
                    levelLabel = UIText.Get("max_quantity_reached");
                }
            }
        }
        return levelLabel;
    }

    public string GetBaseSpriteId()
    {
        return spreadsheet.spritePrefix + "_L_";
    }

    /// <summary>
    /// One result is kept per type and level and shared by all instances. A later level misses the
    /// cache and is computed once.
    /// </summary>
    public string GetSpriteIdForCurrentLevel()
    {
        int cacheHash = objectTypeId.GetHashCode() + level;
        if (spriteIdForLevelCache.ContainsKey(cacheHash))
        {
            return spriteIdForLevelCache[cacheHash];
        }
        string sprite = _GetSpriteIdForCurrentLevel();
        spriteIdForLevelCache[cacheHash] = sprite;
        return sprite;
    }

    /// <summary>
    /// A fixed sprite name wins. Otherwise it walks down from the current level to the highest
    /// level that has a sprite in the atlas, so level 4 with only _L_2 present tries 4 and 3, then
    /// returns the prefix with _L_2. If even level 0 is missing, level 1 is used when it exists.
    /// Without an atlas the current level's id is returned unchecked.
    /// </summary>
    private string _GetSpriteIdForCurrentLevel()
    {
        string fixedSpriteName = spreadsheet.spriteName;
        if (fixedSpriteName != null && fixedSpriteName.Length > 0)
        {
            return fixedSpriteName;
        }

        string spriteId = GetBaseSpriteId() + level;

        UITextureAtlas atlas = GetTextureAtlas();
        if (atlas == null)
        {
            GetTextureAtlas();
            return spriteId;
        }

        int sprLevel = level;
        while (atlas.FindSprite(spriteId) == null && sprLevel > 0)
        {
            sprLevel--;
            spriteId = spreadsheet.spritePrefix + "_L_" + sprLevel;
        }

        if (sprLevel == 0 && atlas.FindSprite(spriteId) == null)
        {
            // If we don't have even level 0,  force return level 1
            string spriteIdWithOne = spreadsheet.spritePrefix + "_L_" + 1;
            if (atlas.FindSprite(spriteIdWithOne) != null)
            {
                spriteId = spriteIdWithOne;
            }
        }

        return spriteId;
    }

    public override string ToString()
    {
        string retval = base.ToString();
        retval += "timeUpgrading=" + timeUpgrading + "\n";
        retval += "timeLeftToUpgrade=" + timeLeftToUpgrade + "\n";
        return retval;
    }

    /// <summary>
    /// Takes its power from the first connection network of at least one tile found around the
    /// structure. The mansion counts as powered, and so does every structure when no mansion
    /// exists, while a missing world gives 0.
    /// </summary>
    private int ComputeNetworkPower()
    {
        if (this is DEObject_Mansion)
        {
            return 1;
        }

        if (world == null)
        {
            DEDebug.LogError("world is null!");
            return 0;
        }

        if (world.RetrieveFirst<DEObject_Mansion>() == null)
        {
            return 1;
        }

        // Start of a ring two tiles wide around the footprint. Example: centre 4.5 and size 3 give
        // 4.5 - 1.5 - 1.5 = 1.5, and rX from 0 to 6 covers 1.5 to 7.5, which is two tiles on each
        // side of 3.5..5.5.
        Vector2 bounds = position2D - gridArea * 0.5f - new Vector2(1.5f, 1.5f);
        float totalX = gridArea.x;
        float totalY = gridArea.y;

        for (float rX=0; rX<(totalX + 4); rX++)
        {
            for (float rY = 0; rY < (totalY + 4); rY++)
            {
                // Skips the 2 by 2 squares at the ring's corners, so only tiles straight beside
                // the footprint count.
                if ((rX < 2 && rY < 2) || (rX < 2 && rY >= (totalY + 2)) || (rX >= (totalX + 2) && rY < 2) || (rX >= (totalX + 2) && rY >= (totalY + 2)))
                {
                    continue;
                }
                Vector2 pos = bounds + new Vector2(rX, rY);
                // Tiles outside 0..50 on either axis are skipped before the navigation grid is
                // indexed.
                if (pos.x >= 0 && pos.y >= 0 && pos.x < 50f && pos.y < 50f)
                {
                    DEObject_Road object_at_pos = world.navigationGrid[Map.PositionToTileIndex(pos)] as DEObject_Road;
                    if (object_at_pos != null)
                    {
                        int netPower;
                        int netSize;
                        object_at_pos.ComputeNetworkPowerAndSize(out netPower, out netSize);
                        if (netSize > 0)
                        {
                            return netPower;
                        }
                    }
                }
            }
        }

        return 0;
    }

    /// <summary>
    /// Number of Update calls left before the network-power cache is marked stale, where zero means
    /// idle.
    /// </summary>
    private int Update_RoadConnection_Timer = 0;

    public void InvalidateRoadConnectionCache(int framesFromNow)
    {
        Update_RoadConnection_Timer = framesFromNow;
    }

    /// <summary>
    /// Counts down once per Update and marks the cache stale on the call that brings the timer to
    /// zero. Example: InvalidateRoadConnectionCache(3) marks it stale on the third Update.
    /// </summary>
    protected void UpdateRoadConnection()
    {
        if (Update_RoadConnection_Timer <= 0)
        {
            return;
        }
        Update_RoadConnection_Timer--;
        if (Update_RoadConnection_Timer > 0)
        {
            return;
        }
        _cnNeedsUpdate = true;
    }

    public int GetNetworkPower()
    {
        if (_cnNeedsUpdate == false)
        {
            return _cnCachedNetworkPower;
        }
        _cnCachedNetworkPower = ComputeNetworkPower();
        _cnNeedsUpdate = false;
        return _cnCachedNetworkPower;
    }

    public bool IsConnectedToNetwork()
    {
        return GetNetworkPower() > 0;
    }

    /// <summary>
    /// Returns true without changes when no connections are needed or they cannot be built.
    /// Otherwise it removes or hands off the connections this structure owns, then builds or claims
    /// one on every tile of the one-tile ring around the footprint, and finally removes any
    /// connection left inside the footprint. It returns false as soon as a ring tile cannot take a
    /// connection.
    /// </summary>
    public bool SurroundWithConnectionsIfNecessary()
    {
        if (surroundWithConnections == false || CanBuildRequiredConnections() == false)
        {
            return true;
        }

        RemoveRelatedConnections();

        // Applies pending removals before new connections are placed, so the lookups below see the
        // cleared tiles.
        world.ProcessAddAndRemoveLists();

        // The ring's corners are the footprint's corner tiles pushed out by one, and tiles inside
        // outerBounds are skipped.
        Vector2 topLeft = topLeftTile + new Vector2(-1, -1);
        Vector2 bottomRight = bottomRightTile + new Vector2(1, 1);

        for (float x = topLeft.x; x <= bottomRight.x; x++)
        {
            for (float y = topLeft.y; y <= bottomRight.y; y++)
            {
                Vector2 pos = new Vector2(x, y);
                if (outerBounds.ContainsPoint(pos) == false)
                {
                    if (BuildConnectionOwnedByThis(pos) == false)
                    {
                        return false;
                    }
                }
            }
        }

        List<DEObject_Road> remainingRoads = world.GetObjectsInArea<DEObject_Road>(outerBounds, true); // Just-in-case remove any remaining connections
        for (int i=0; remainingRoads != null && i<remainingRoads.Count; i++)
        {
            remainingRoads[i].RemoveFromWorld();
        }

        return true;
    }

    /// <summary>
    /// Each ring tile may hold only connections or structures that can coexist with connections.
    /// </summary>
    private bool CanBuildRequiredConnections()
    {
        Vector2 topLeft = topLeftTile + new Vector2(-1, -1);
        Vector2 bottomRight = bottomRightTile + new Vector2(1, 1);

        for (float x = topLeft.x; x <= bottomRight.x; x++)
        {
            for (float y = topLeft.y; y <= bottomRight.y; y++)
            {
                Vector2 pos = new Vector2(x, y);
                if (outerBounds.ContainsPoint(pos) == false)
                {
                    List<DEObject_Structure> overlappingItems = world.GetObjectsAtPosition<DEObject_Structure>(pos, 0.999f);
                    for (int i=0; overlappingItems != null && i<overlappingItems.Count; i++)
                    {
                        if (overlappingItems[i] is DEObject_Road == false)
                        {
                            if (overlappingItems[i].canCoExistWithConnection == false)
                            {
                                return false;
                            }
                        }
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// For each connection this structure owns, neighbouring road sprites are first marked for
    /// redraw. It then searches the ring around that connection for another structure that
    /// surrounds itself with connections and hands the connection to it. A connection no other
    /// structure takes is removed.
    /// </summary>
    private void RemoveRelatedConnections()
    {
        for (int i=0; i<world.ObjectCount(); i++)
        {
            DEObject_Road road = world.GetObjectByIndex(i) as DEObject_Road;
            if (road != null && road.ownerId == id)
            {
                if (road.renderObject != null)
                {
                    (road.renderObject as RenderObject_Road).MarkNeighboringSpritesAsNeedingUpdate();
                }

                bool foundCopy = false;

                Vector2 topLeft = road.topLeftTile + new Vector2(-1, -1);
                Vector2 bottomRight = road.bottomRightTile + new Vector2(1, 1);
                for (float x = topLeft.x; x <= bottomRight.x; x++)
                {
                    for (float y = topLeft.y; y <= bottomRight.y; y++)
                    {
                        Vector2 pos = new Vector2(x, y);
                        if (road.outerBounds.ContainsPoint(pos) == false)
                        {
                            List<DEObject_Structure> xobjects = world.GetObjectsAtPosition<DEObject_Structure>(pos, 1f);
                            for (int xI=0; xobjects != null && xI<xobjects.Count; xI++)
                            {
                                if (xobjects[xI] != this && xobjects[xI].surroundWithConnections)
                                {
                                    road.ownerId = xobjects[xI].id;
                                    foundCopy = true;
                                    break;
                                }
                            }
                        }
                    }
                    if (foundCopy)
                    {
                        break;
                    }
                }

                if (foundCopy == false)
                {
                    road.RemoveFromWorld();
                    road = null;
                }
            }
        }
    }

    /// <summary>
    /// An existing connection on the tile is claimed, structures that coexist with connections are
    /// passed over and any other structure stops the build. When no connection is found, a new
    /// level-1 connection owned by this structure is created with a fixed object id.
    /// </summary>
    private bool BuildConnectionOwnedByThis(Vector2 pos)
    {
        List<DEObject_Structure> objectsAtPosition = world.GetObjectsAtPosition<DEObject_Structure>(pos, 1);
        for (int i=0; objectsAtPosition != null && i<objectsAtPosition.Count; i++)
        {
            if (objectsAtPosition[i] is DEObject_Road)
            {
                (objectsAtPosition[i] as DEObject_Road).ownerId = id;
                return true;
            }
            if (objectsAtPosition[i].canCoExistWithConnection)
            {
                continue;
            }
            DEDebug.LogError("Cannot build here - there's an object that is not a connection");
            return false;
        }

        DEObject_Road newRoad = DEObjectFactory.Create<DEObject_Road>("connection");
        newRoad.level = 1;
        newRoad.SetPosition(pos);
        newRoad.ownerId = id;
        newRoad.RestoreHitpoints();

        newRoad.id = world.NextFixedObjectId();
        world.AddObject(newRoad);

        return true;
    }

    /// <summary>
    /// Sums additionalPowerGiven over the equipped items, skipping null entries.
    /// </summary>
    protected int ComputePowerGivenByEquippedItems()
    {
        int power = 0;
        for (int i=0; equippedItems != null && i<equippedItems.Count(); i++)
        {
            if (equippedItems.GetByIndex(i) != null)
            {
                power += equippedItems.GetByIndex(i).additionalPowerGiven;
            }
        }
        return power;
    }

    /// <summary>
    /// Ten per level plus item power. Example: level 4 with items worth 5 gives 45.
    /// </summary>
    public virtual int ComputeDefensePower()
    {
        return level * 10 + ComputePowerGivenByEquippedItems();
    }

    public virtual int ComputeAttackPower(float unitUpgradesMultiplier)
    {
        return 0;
    }

    /// <summary>
    /// After the base lines it lists the upgradable items. The item previewed for upgrade shows its
    /// level and each property as current-to-next deltas. Other items show current values and are
    /// skipped at level 0.
    /// </summary>
    public override void PopulateInfoGrid(PopulateInfoGridDelegate addContentLine, bool forUpgrade, int upgradeItemIndex)
    {
        base.PopulateInfoGrid(addContentLine, forUpgrade, upgradeItemIndex);

        if (upgradableItems == null)
        {
            return;
        }

        int upgradableItemCount = upgradableItems.Count();
        for (int i = 0; i < upgradableItemCount; i++)
        {
            // To avoid C# compiler closure issues inside the loop!
            int _itemIndex = i;

            if (upgradeItemIndex == _itemIndex)
            {
                int upgradeItemLevelNow = upgradableItems.GetCurrentLevel(upgradeItemIndex);

                addContentLine(UIText.Get(upgradableItems.GetItemTitleId(i)) + " " + UIText.Get("level").ToLower(),
                    UpgradeDeltaDelegate(upgradeItemLevelNow, upgradeItemLevelNow + 1), false);

                int upgradablePropertiesCount = upgradableItems.CountProperties(i);
                for (int j = 0; j < upgradablePropertiesCount; j++)
                {
                    // To avoid C# compiler closure issues inside the loop!
                    int _propertyIndex = j;

                    int currentValue = upgradableItems.GetPropertyIntValue(i, _propertyIndex, false);
                    int upgradedValue = upgradableItems.GetPropertyIntValue(i, _propertyIndex, true);

                    addContentLine(UIText.Get(upgradableItems.GetItemTitleId(i)) + " " + UIText.Get(upgradableItems.GetPropertyTitleId(i, j)).ToLower(),
                        UpgradeDeltaDelegate(currentValue, upgradedValue), false);
                }
            }
            else
            {
                int level = upgradableItems.GetCurrentLevel(i);
                if (level == 0)
                {
                    continue;
                }

                addContentLine(UIText.Get(upgradableItems.GetItemTitleId(i)) + " " + UIText.Get("level").ToLower(),
                    () => level.ToString(), false);

                int upgradablePropertiesCount = upgradableItems.CountProperties(i);
                for (int j = 0; j < upgradablePropertiesCount; j++)
                {
                    // To avoid C# compiler closure issues inside the loop!
                    int _propertyIndex = j;

                    int currentValue = upgradableItems.GetPropertyIntValue(i, _propertyIndex, false);

                    addContentLine(UIText.Get(upgradableItems.GetItemTitleId(i)) + " " + UIText.Get(upgradableItems.GetPropertyTitleId(i, j).ToLower()),
                        () => currentValue.ToString(), false);
                }
            }
        }
    }

    /// <summary>
    /// True only when a mansion exists and allows this type at the next level, and false without a
    /// world.
    /// </summary>
    public bool CanUpgrade()
    {
        if (world != null)
        {
            DEObject_Mansion mansion = world.RetrieveFirst<DEObject_Mansion>();
            if (mansion != null && mansion.CanUpgrade(objectTypeId, level + 1))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Damage multiplier for this structure, where a negative value means not yet computed. TakeHit
    /// computes it on the first hit and reuses it afterwards.
    /// </summary>
    private float difficultyTweak = -1f;

    public override void TakeHit(float points, float spreadsheetPoints, Vector2 hitDirection, DEObject attacker, bool createTakeHitEffect, bool isAreaDamage, bool forceTakeHitEffect)
    {
        if (difficultyTweak < 0f)
        {
            if (world != null)
            {
                int maxLevel = spreadsheet.maxLevel;
                // Single-level structures take damage unscaled.
                if (maxLevel <= 1)
                {
                    difficultyTweak = 1f;
                }
                else
                {
                    // This is an increasing difficulty curve that replaces the old decreasing curve
                    // that was rather broken to begin with i.e. ~0-1-2-2-2-2-2-2-1-1-1-0-0-0-0-0-... to boss
                    // We'll rather blend from bosses won to level that the structure is n
                    // However, as not to break balance further, we'll start at level 5
                    if (level <= 5)
                    {
                        // Levels 1 to 5 blend from 1 toward the world's level-5 factor, and damage
                        // is scaled by the inverse. Example: level 3 gives lerp 0.5, so with a
                        // factor of 2 the blend is 1.5 and damage is multiplied by about 0.67.
                        float lerp5 = DEMath.Clamp01((float)(level - 1) / 4f);
                        difficultyTweak = DEMath.Interpolate(1f, world.difficultyTweak_Level5Buildings, lerp5);
                        difficultyTweak = 1f / difficultyTweak;
                    }
                    else
                    {
                        if (maxLevel < 7)
                        {
                            maxLevel = 7; // We always do meaningful progression to at least level 7
                        }
                        // Above level 5 the blend runs from the level-5 factor at level 6 to the
                        // max-level factor at maxLevel, which is at least 7. Example: maxLevel 10
                        // and level 8 give lerp 2/4 = 0.5.
                        float lerpMax = DEMath.Clamp01((float)(level - 6) / (float)(maxLevel - 6));
                        difficultyTweak = DEMath.Interpolate(world.difficultyTweak_Level5Buildings, world.difficultyTweak_LevelMaxBuildings, lerpMax);
                        difficultyTweak = 1f / difficultyTweak;
                    }
                }
            }
            else
            {
                DEDebug.LogError("Unable to compute difficulty tweak! Using default=1");
                difficultyTweak = 1f;
            }
        }

        // Damage is scaled before the base class applies it, and the battle summary records the
        // new hitpoints afterwards.
        points = points * difficultyTweak;

        base.TakeHit(points, spreadsheetPoints, hitDirection, attacker, createTakeHitEffect, isAreaDamage, forceTakeHitEffect);

        if (world != null)
        {
            world.battleSummary.SetStructureHitpoints(this);
        }
    }
}
