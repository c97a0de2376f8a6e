/*
 * Runs a club building on top of the bunker behaviour: it manages troop requests with a 30-minute
 * cooldown, a currency vault, and defence by sending housed units out during battles. Troop
 * requests can be made early for a gold price. The vault has one slot per currency and each slot
 * is capped by spreadsheet capacity. ProcessMessage routes incoming messages by their "id" string
 * to handlers for requesting, dispatching, receiving and collecting vault contents. In battle
 * mode, Update checks every 45th tick whether an unfriendly unit is within attack range and, if
 * so, releases one eligible housed unit. Save and Restore store the last request time and each
 * non-null vault slot under the key "vault_<index>".
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Priralin;

public class DEObject_Club : DEObject_Bunker
{
    /****** Construct/Destruct *****************/
    public DEObject_Club() { shape = new FShape_Rect(new Vector2(4,4)); }
    
    /****** Data *****************/
    public List<HousedUnit> forcesToDeploy;
    /// <summary>
    /// Height on z that marks the ground floor. UnitDeploymentCriteria and DoDeployUnit compare a
    /// unit's idle or current z against it to tell ground-floor units from upper-floor ones.
    /// </summary>
    private const float groundFloorHeight = 0.2f;
    
    /****** OBJECT TYPE *****************/
    public override string objectTypeId { get { return "embassy"; } }
    public override string spreadsheetName { get { return "Structure_Club"; } }
    public override bool isCloakable { get { return false; } }

    /****** Requesting Troops *****************/
    private DateTime lastTroopRequestTime = DateTime.MinValue;
    /// <summary>
    /// Gives the 30-minute wait minus the time elapsed since the last request, so it goes negative
    /// once the cooldown has passed. For example, a request 10 minutes ago leaves 20 minutes.
    /// Starting from DateTime.MinValue, the result is hugely negative.
    /// </summary>
    public TimeSpan timeToNextRequest {
        get {
            TimeSpan waitTime = new TimeSpan(0, minutesBetweenTroopRequests, 0);
            return waitTime.Subtract(world.now.Subtract(lastTroopRequestTime));
        }
    }
    /// <summary>
    /// Elapsed minutes are truncated to an int and the result is clamped to 0..30. For example,
    /// 12.7 minutes elapsed gives 30 - 12 = 18. Any elapsed time of 30 minutes or more gives 0.
    /// </summary>
    public int minutesUntilFreeRequest { get { return DEMath.Clamp(minutesBetweenTroopRequests - (int)world.now.Subtract(lastTroopRequestTime).TotalMinutes, 0, minutesBetweenTroopRequests); } }
    public int totalCostToRequestNow {
        get { 
            if (minutesUntilFreeRequest == 0)
                return 0;
            // The price is housing space left times 2, with a floor of 10 gold. For example, 3
            // free spaces gives 6, which is raised to 10, and 12 free spaces gives 24.
            int retVal = GetHousingSpaceLeft() * specialCurrencyCostToRequestNowPerHousingSpace;
            if (retVal < 10)
                retVal = 10;
            return retVal;
        } 
    }
    /// <summary>
    /// The per-space price and cooldown length are used by totalCostToRequestNow, timeToNextRequest
    /// and minutesUntilFreeRequest.
    /// </summary>
    public const int specialCurrencyCostToRequestNowPerHousingSpace = 2;
    public const int minutesBetweenTroopRequests = 30;

    /****** Party *****************/
    public override bool canThrowParty { get { return true; } }
    public override string partyPrefabName { get { return "Party_Club"; } }

    /// <summary>
    /// Reports a 5x5 grid area, while the constructor gives the shape a 4x4 rectangle.
    /// </summary>
    public override UnityEngine.Vector2 gridArea { get { return new Vector2(5, 5); } }

    public DECurrencyAmount requiredCurrencyMafiaCreation { get { return DECurrencyAmount.Create(DECurrencyType.Cash, 40000); } }
    /// <summary>
    /// Charges the fixed 40000 cash group-creation cost through the world. If the deduction fails,
    /// it reports a message that includes the required amount and returns false.
    /// </summary>
    public bool DeductCurrencyForGroupCreation() {
        if (!world.DeductCurrency(requiredCurrencyMafiaCreation, "mafia_create", "mafia_create")) {
            UserMessages.Report(UIText.Get("cost_create_alliance", (requiredCurrencyMafiaCreation).ToString()));
            return false;
        }
        return true;
    }

    public bool hasUsedAttack = false;
    
    public override void PopulateInfoGrid(PopulateInfoGridDelegate addContentLine, bool forUpgrade, int upgradeItemIndex) { 
        base.PopulateInfoGrid(addContentLine, forUpgrade, upgradeItemIndex);      
        // The upgrade layout shows changes between levels. Otherwise the lines are given as
        // delegates that show the current range and each vault slot as stored/capacity, for
        // example "1200/5000".
        if (forUpgrade && upgradeItemIndex < 0) {
            // Attack Range
            int newOne = (int)this.spreadsheet.attackRange;
            // The level is raised by one only to read the next level's spreadsheet value, then
            // lowered straight back. newOne holds the current level's value and oldOne the value
            // one level up. Skipping the decrement would leave the building one level higher.
            this.level++;
            int oldOne = (int)this.spreadsheet.attackRange; 
            this.level--;
            addContentLine(UIText.Get("attack_range"), UpgradeDeltaDelegate(newOne, oldOne));

            // Vault Capacity
            newOne = (int)this.spreadsheet.vaultCapacity_Cash;
            this.level++;
            oldOne = (int)this.spreadsheet.vaultCapacity_Cash; 
            this.level--;
            addContentLine(UIText.Get("vault_capacity_cash"), UpgradeDeltaDelegate(newOne, oldOne));

            // Vault Capacity
            newOne = (int)this.spreadsheet.vaultCapacity_BadBlue;
            this.level++;
            oldOne = (int)this.spreadsheet.vaultCapacity_BadBlue; 
            this.level--;
            addContentLine(UIText.Get("vault_capacity_bad_blue"), UpgradeDeltaDelegate(newOne, oldOne));

            // Vault Capacity
            newOne = (int)this.spreadsheet.vaultCapacity_Gold;
            this.level++;
            oldOne = (int)this.spreadsheet.vaultCapacity_Gold; 
            this.level--;
            addContentLine(UIText.Get("vault_capacity_gold"), UpgradeDeltaDelegate(newOne, oldOne));
        }
        else {
            // Attack Range
            addContentLine(UIText.Get("attack_range"), delegate() { return spreadsheet.attackRange.ToString(); });

            // Vault Capacity
            addContentLine(UIText.Get("vault_stored_cash"), delegate() { return GetVaultAmount(DECurrencyType.Cash) + "/" + spreadsheet.vaultCapacity_Cash; });

            // Vault Capacity
            addContentLine(UIText.Get("vault_stored_bad_blue"), delegate() { return GetVaultAmount(DECurrencyType.BadBlue) + "/" + spreadsheet.vaultCapacity_BadBlue; });

            // Vault Capacity
            addContentLine(UIText.Get("vault_stored_gold"), delegate() { return GetVaultAmount(DECurrencyType.Gold) + "/" + spreadsheet.vaultCapacity_Gold; });
        }
    }

    /****** Save/Restore *****************/
    public override DEObjectData Save() { 
        DEObjectData retVal = base.Save();
        retVal.SetDate("lastTroopRequestTime", lastTroopRequestTime);
        // Null vault slots are not written, which is why Restore treats a missing key as an empty
        // slot.
        for (int i = 0; i < vault.Length; ++i) {
            if (vault[i] != null)
                retVal.SetCurrency("vault_"+i, vault[i]);
        }
        return retVal;
    }
    public override bool Restore(DEObjectData data) { 
        // If base restore fails, this returns before any of this object's state is touched.
        if (!base.Restore(data))
            return false;
        // The MinValue default means an object with no saved request time starts with no cooldown.
        lastTroopRequestTime = data.GetDate("lastTroopRequestTime", DateTime.MinValue);
        for (int i = 0; i < vault.Length; ++i) {
            string key = "vault_"+i;
            if (data.ContainsKey(key))
                vault[i] = data.GetCurrency(key);
            else
                vault[i] = null;
        }

        // forcesToDeploy is rebuilt from housedUnits on each restore. A null housedUnits gives an
        // empty list.
        forcesToDeploy = new List<HousedUnit>();
        for (int i = 0; housedUnits != null && i < housedUnits.Size(); ++i) {
            forcesToDeploy.Add(housedUnits.GetAt(i));
        }

        // Return value
        return true;
    }

    public DECurrencyAmount[] vault = new DECurrencyAmount[3] { null, null, null };

    /****** Messaging *****************/
    public override bool ProcessMessage(DEObjectData message) {
        if (message.GetString("id") == "request_troops") {
            // The && chain short-circuits, so gold is spent only when the world has a group id and
            // the building is not upgrading. During the cooldown the charge is
            // totalCostToRequestNow, and once it has passed the charge is 0.
            if (world.groupId > 0 && upgrading == false && world.SpendGold(totalCostToRequestNow, "requestTroops", "requestTroops"))
                return DoTroopRequest(message.GetString("requestText"));
            else
                DEDebug.LogError("Unable to complete troop request!");
            return false;
        }
        else if (message.GetString("id") == "dispatch_units") {
            return ProcessDispatchUnitsMessage(message);
        } 
        else if (message.GetString("id") == "receive_troops") {
            return ProcessReceiveTroopsMessage(message);
        }
        else if (message.GetString("id") == "collect_vault_contents") {
            return ProcessCollectVaultContentsMessage(message);
        }
        return base.ProcessMessage(message);
    }

    /// <summary>
    /// Only stamps the current world time, which restarts the 30-minute cooldown used by the cost
    /// and timer properties.
    /// </summary>
    private bool DoTroopRequest(string requestText) {
        // Update timer
        lastTroopRequestTime = world.now;

        return true;
    }

    /// <summary>
    /// Messages are keyed "0", "1", and so on in sequence. Adjacent dispatch_units messages with
    /// the same troopRequestId are merged into the first, and the later entries shift down one key.
    /// The index does not advance after a merge, so runs collapse. For example, keys 3, 4 and 5 for
    /// request 7 become key 3 holding units "0", "1" and "2". The loop stops when index or index+1
    /// is missing.
    /// </summary>
    public static void GroupDispatchUnitsMessages(DEObjectData messages, int startingIndex) {
        int index = startingIndex;
        while (messages.ContainsKey(index.ToString()) && messages.ContainsKey((index+1).ToString())) {
            DEObjectData message1 = messages.GetData(index.ToString());
            DEObjectData message2 = messages.GetData((index+1).ToString());
            if (message1.GetString("id") == "dispatch_units" && message2.GetString("id") == "dispatch_units" 
                && message1.GetInt("troopRequestId") == message2.GetInt("troopRequestId")) {

                // Compress the two messages
                int count = 1;
                // Finds the first free numeric key in message1, starting from 1 on the assumption
                // that "0" holds its first unit. For example, keys "0" and "1" give count 2.
                while (message1.ContainsKey(count.ToString()))
                    ++count;
                message1.SetData(count.ToString(), message2.GetData("0")); // NOTE: there should only ever be one unit sent per message
                messages.SetData(index.ToString(), message1);
                
                // Delete message
                messages.RemoveKey((index+1).ToString());

                // Update index keys
                int updateIndex = index+2;
                while (messages.ContainsKey(updateIndex.ToString())) {
                    messages.SetData((updateIndex-1).ToString(), messages.GetData(updateIndex.ToString()));
                    ++updateIndex;
                }
                // After shifting, the last key still holds a copy of the entry above it, so it is
                // removed.
                messages.RemoveKey((updateIndex-1).ToString());
            }
            else {
                ++index;
            }
        }
    }

    /// <summary>
    /// Checks every unit entry against candidateUnits by objectTypeId and level. Each match is
    /// removed from the list, so two entries of the same type and level need two available units.
    /// Returns false on the first entry that has a bad descriptor or no match.
    /// </summary>
    private bool WorldContainsUnitsToDispatch(DEObjectData dispatchUnitsMessage) {
        List<HousedUnit> candidateUnits = world.ListAvailableUnits(false);
        for (int i = 0; dispatchUnitsMessage.ContainsKey(i.ToString()); ++i) {
            // Find the unit we want to send
            DEObjectData unitMessage = dispatchUnitsMessage.GetData(i.ToString());
            DEObjectDescriptor unitDesc = DEObjectDescriptor.FromData(unitMessage);
            if (unitDesc == null) {
                DEDebug.LogError("Unable to restore unit descriptor");
                return false;
            }

            // Search available units and remove the target
            bool success = false;
            for (int j = 0; j < candidateUnits.Count; ++j) {
                if (candidateUnits[j].objectTypeId == unitDesc.objectTypeId && candidateUnits[j].level == unitDesc.level) {
                    candidateUnits.RemoveAt(j);
                    success = true;
                    break;
                }
            }

            // If we didn't find the target unit, then abort :(
            if (!success) {
                DEDebug.LogError("Unable to find unit to be sent! " + unitDesc.ToString());
                return false;
            }
        }
        return true;
    }

    private bool ProcessDispatchUnitsMessage(DEObjectData dispatchUnitsMessage) {
        if (!WorldContainsUnitsToDispatch(dispatchUnitsMessage)) {
            DEDebug.LogError("ProcessDispatchUnitsMessage - Unable to verify that world contains units to be sent. Request to send troops failed.");
            return false;
        }

        // Units are donated one entry at a time. A result of 0 or less stops the loop with false,
        // but units already donated still count toward the stats, and the housing cache is still
        // reset.
        int count = 0;
        bool retVal = true;
        for (int i = 0; dispatchUnitsMessage.ContainsKey(i.ToString()); ++i) {
            DEObjectData unitMessage = dispatchUnitsMessage.GetData(i.ToString());

            int sent = DEObject_UnitStorage.DonateUnitLocal(world, unitMessage);

            if (sent <= 0) {
                retVal = false;
                break;
            }

            count += sent;
        }

        world.gameStats.donatedTroops += count;

        // Donating changes how much housing the world has left, so the cached value is cleared.
        world.ResetWorldHousingSpaceLeftCache();

        return retVal;
    }

    private bool ProcessReceiveTroopsMessage(DEObjectData receiveUnitsMessage) {
        int count = 0;
        // An entry that fails to instantiate or be housed is removed from the message, and i is
        // decremented so that the entry moved into its index is checked next. A null descriptor is
        // only logged and skipped. The method returns true in every case.
        for (int i = 0; receiveUnitsMessage.ContainsKey(i.ToString()); ++i) {
            DEObjectDescriptor unitDesc = DEObjectDescriptor.FromData(receiveUnitsMessage.GetData(i.ToString()));
            if (unitDesc == null) {
                DEDebug.LogError("ProcessReceiveTroopsMessage - error deserializing descriptor");
            }
            else {
                DEObject_Unit unit = unitDesc.InstantiateAsUnit();
                if (unit == null || HouseUnit(unit, false) == false) {
                    DEDebug.LogWarning("Error housing unit: " + (unit!=null ? unit.ToString () : null));
                    receiveUnitsMessage.RemoveIndexedDataItem(i);
                    --i;
                }
                else {
                    // Places the received unit at a random offset from (0, 49) and starts it
                    // idling. Its housing space, not a unit count, is added to receivedTroops.
                    var postion = new Vector2(world.random.next*2, 49 - world.random.next*2);
                    unit.SetPosition(postion);
                    unit.stateMachine.SetState(UnitState.ENUM.IdleMove);
                    UserMessages.Report(UIText.Get("request_troops_receive", receiveUnitsMessage.GetString("sender"), unit.spreadsheet.niceName));

                    count += unit.spreadsheet.housingSpace;
                }
            }
        }

        world.gameStats.receivedTroops += count;

        return true;
    }

    /****** Update Funcs *****************/
    public override void Update() { 
        base.Update();
        // The counter starts at 1 and increases on every update, whether or not battle mode is on,
        // so checks fall on counter values 45, 90, 135 and so on.
        if (world.battleMode && (deployUnitsLoadBalancer % 45) == 0) {
            Update_DeployUnits();
        }
        ++deployUnitsLoadBalancer;
    }
    int deployUnitsLoadBalancer = 1;

    private void Update_DeployUnits() {
        // Squared values are compared to avoid a square root. For example, a range of 6 gives 36,
        // so a unit 5 away (25) triggers a deploy. The first qualifying enemy causes one deploy
        // and then the method returns.
        float rangeSq = this.spreadsheet.attackRange;
        rangeSq *= rangeSq;
        for (int i = 0; i < world.UnitCount(); ++i) {
            DEObject_Unit unit = world.GetUnitByIndex(i);
            if (unit != null && !unit.friendly && unit.isTargetableByGroundUnits) {
                float distSq = (unit.position2D - this.position2D).sqrMagnitude;
                if ( distSq <= rangeSq ) {
                    DoDeployUnits();
                    return;
                }
            }
        }
    }

    private bool UnitDeploymentCriteria(DEObject_Unit unit) {
        // Range attackers qualify only when they are in the default idle position or their idle z
        // is below the ground-floor height.
        if (!(unit is DEObject_Unit_RangeAttack)) // All non range attackers can deploy
            return true;
        bool outDefaultPos;
        Vector3 pos = GetRelativeIdlePositionForHousedUnit(unit, out outDefaultPos);
        return outDefaultPos || pos.z < groundFloorHeight;
    }
    private void DoDeployUnits() {
        // Deploy random housed units
        for (int i = 0; i < housedUnits.Size(); ++i) {
            DEObject_Unit unit = housedUnits.GetAt(i).obj;
            // Picks the first housed unit in order that is alive, still has a TakeHit state
            // registered and meets UnitDeploymentCriteria. Deploying removes that state, so the
            // same unit is not picked again.
            if (unit != null && unit.hitPoints > 0 && unit.stateMachine.GetState(UnitState.ENUM.TakeHit) != null && UnitDeploymentCriteria(unit)) {
                DoDeployUnit(unit);
                break;
            }
        }
    }
    /// <summary>
    /// The target is the sprite's "deployPoint" offset added to the building position, or the
    /// building position alone if the point is missing. Upper-floor units and units in the default
    /// idle position go there, while ground-floor units drop straight to their own 2D spot. If the
    /// sprite or its geometry is missing, the error is logged and the unit is left as it was.
    /// </summary>
    private void DoDeployUnit(DEObject_Unit unit) {
        string spriteName = GetSpriteIdForCurrentLevel();
        Priralin.UISprite sprite = GetTextureAtlas().FindSprite(spriteName);
        if (sprite != null && sprite.geometryData != null) {
            Vector3 pos = position3D;
            if (sprite.geometryData.GetPointById("deployPoint") != null)
                pos = sprite.geometryData.GetPointById("deployPoint").Get() + pos;

            // Fix the z because we can't leave it at one
            pos.z = 0;
            if (unit.position3D.z >= groundFloorHeight || IsInDefaultIdlePosition(unit)) {
                unit.SetPosition(pos);
            }
            else {
                unit.SetPosition((Vector3)unit.position2D);
            }

            // Restore idle state
            unit.stateMachine.RemoveState(UnitState.ENUM.TakeHit);
            // The deploy state is registered under GENERIC_USE_1 plus its own state value, and the
            // unit then enters that state.
            unit.stateMachine.RegisterState(new UnitState_NightClubDeploy(unit), UnitState.GENERIC_USE_1 + UnitState_NightClubDeploy.state);
            unit.SetState(UnitState.GENERIC_USE_1 + UnitState_NightClubDeploy.state);

            // Get his behavior right
            UnitState_IdleMove uselessPleaseRemove = unit.stateMachine.GetState(UnitState.ENUM.IdleMove) as UnitState_IdleMove;
            // Replaces the idle-position chooser so that later idling uses
            // DeployedIdlePositionFunc.
            if (uselessPleaseRemove != null)
                uselessPleaseRemove.selectIdlePositionFunc = DeployedIdlePositionFunc;
        }
        else {
            DEDebug.LogError("Unable to locate sprite data to deploy unit. spriteId=" + spriteName + " " + SafeGetPlayerNameAndIdString());
        }
    }

    // Tell deployed unit to go somewhere to stand
    private bool DeployedIdlePositionFunc(DEObject_Unit o, out Vector3 pos) {
        // Tries a random offset from the unit's 2D position and accepts it only if A* returns a
        // non-empty path. Otherwise the unit stays where it is. It returns true either way.
        Vector3 candidate = (Vector3)(o.position2D + new Vector2(world.random.next*2, world.random.next*2));
        List<Waypoint> waypoints = AStarSolver.FindWaypoints(world.navigationGrid, o.position2D, candidate, false, true, true, true);
        if (waypoints != null && waypoints.Count > 0)
            pos = candidate;
        else
            pos = o.position2D;
        return true;
    }

    public override bool AbsorbHit(DEObject_Unit unit, float points, float spreadsheetPoints, Vector2 hitDirection, DEObject attacker, bool createTakeHitEffect, bool isAreaDamage) {
        // Only units in the default idle position take hits through DefaultAbsorbHit. For any
        // other unit, the method returns false.
        if (IsInDefaultIdlePosition(unit))
            return DefaultAbsorbHit(unit, points, spreadsheetPoints, hitDirection, attacker, createTakeHitEffect, isAreaDamage);
        return false;
    }

    public void StoreInVault(DECurrencyAmount amount) {
        // The slot index is the currency type cast to int. An empty slot is first given a zero
        // amount so the addition has an operand.
        if (vault[(int)amount.currencyType] == null)
            vault[(int)amount.currencyType] = DECurrencyAmount.Create(amount.currencyType, 0);

        // Store goods
        vault[(int)amount.currencyType] = vault[(int)amount.currencyType] + amount;
        int limit = 0;
        switch (amount.currencyType) {
            case DECurrencyType.Cash:       limit = this.spreadsheet.vaultCapacity_Cash; break;
            case DECurrencyType.BadBlue:    limit = this.spreadsheet.vaultCapacity_BadBlue; break;
            case DECurrencyType.Gold:       limit = this.spreadsheet.vaultCapacity_Gold; break;
            default: { DEDebug.LogErrorWithStackTrace("Unhandled currency!!!"); break; }
        }
        // Anything over capacity is lost. For example, 4800 stored plus 500 with a capacity of
        // 5000 ends at 5000. An unhandled currency leaves the limit at 0, so its slot is clamped
        // to 0.
        if (vault[(int)amount.currencyType].amount > limit)
            vault[(int)amount.currencyType] = DECurrencyAmount.Create(amount.currencyType, limit);
    }
    public int GetVaultAmount(DECurrencyType ct) {
        if (vault[(int)ct] != null)
            return vault[(int)ct].amount;
        return 0;
    }
    public bool VaultHasAnyContents() {
        for (int i = 0; i < vault.Length; ++i) {
            if (vault[i] != null && vault[i].amount > 0)
                return true;
        }
        return false;
    }
    /// <summary>
    /// Returns the slot objects themselves, and only those with a positive amount.
    /// </summary>
    public List<DECurrencyAmount> GetVaultContents() {
        List<DECurrencyAmount> retVal = new List<DECurrencyAmount>();
        for (int i = 0; i < vault.Length; ++i) {
            if (vault[i] != null && vault[i].amount > 0)
                retVal.Add(vault[i]);
        }
        return retVal;
    }
    private bool ProcessCollectVaultContentsMessage(DEObjectData message) {
        List<DECurrencyAmount> contents = GetVaultContents();
        for (int i = 0; i < contents.Count; ++i)
            world.DepositCurrency(contents[i], "vault_contents", "vault_contents");

        // Every slot is cleared after depositing, so the vault starts empty again.
        for (int i = 0; i < vault.Length; ++i)
            vault[i] = null;
            
        AudioManager.Play("collect_vault_contents");

        return true;
    }

    public override bool IsEquipable(DEItem item)
    {
        // A celebrity host is accepted when none is equipped yet. In every other case the decision
        // is left to the base class.
        if (item is DEItem_CelebrityHost) {
            if (this.equippedItems == null || !this.equippedItems.ContainsItemOfType<DEItem_CelebrityHost>())
                return true;
        }
        return base.IsEquipable(item);
    }

    public override int CalcBonusHousingSpace()
    {
        int extraHousing = 0;
        if (this.equippedItems != null) {
            // Only the first equipped celebrity host adds housing, and its bonus is added to the
            // base bonus.
            DEItem_CelebrityHost item = this.equippedItems.GetFirstItemOfType<DEItem_CelebrityHost>();
            if (item != null)
                extraHousing = item.AdditionalHousingSpace();
        }
        return extraHousing + base.CalcBonusHousingSpace();
    }

}
