/*
 * A 3x3 resource producer that accrues one currency over time and banks it into a
 * DECurrencyStorage. Production not yet banked is derived from the time since timeLastUpdated
 * times the hourly rate, capped so the total never passes the spreadsheet maximum.
 * UpdateInternalStorage moves that amount into storage and resets the timestamp; Update does this
 * every ten minutes, and Collect, DepleteToPercentage and the collect message call it first so
 * they act on the full amount. The timestamp is clamped to world.now before use and is persisted
 * with the storage through Save and Restore. Hits reduce storage in proportion to remaining hit
 * points.
 */
using System;
using UnityEngine;
using Priralin;


public abstract class DEObject_Extractor : DEObject_ResourceHolder
{
    private DECurrencyType _currencyType = DECurrencyType.INVALID;

    public DateTime timeLastUpdated;
    public DECurrencyStorage storage;

    /****** Construct/Destruct *****************/
    public DEObject_Extractor(DECurrencyType currencyType) { 
        shape = new FShape_Rect(new Vector2(3,3));
        // MaxValue is a future time, so the first CheckTimeLastUpdated resets it to world.now and
        // no production is counted from before the building existed.
        timeLastUpdated = DateTime.MaxValue;

        _currencyType = currencyType;
        if (_currencyType >= DECurrencyType.COUNT)
            DEDebug.LogError("Invalid currency type.");

        storage = new DECurrencyStorage(currencyType, this);
    }

    /****** Grid Footprint *****************/
    public override Vector2 gridArea { get {return new Vector2(3,3);} }

    /****** Update Funcs *****************/
    public override void Update() {
        CheckTimeLastUpdated();
        // Banks accrued production after more than 600 seconds, so the unbanked part stays small
        // between saves.
        if (world.now.Subtract(timeLastUpdated).TotalSeconds > 600) {
            UpdateInternalStorage();
        }
        base.Update();
    }

    /// <summary>
    /// Reads as zero when there is no world or when the timestamp is ahead of world.now.
    /// </summary>
    public TimeSpan timeSinceLastUpdated {
        get { 
            TimeSpan retVal = TimeSpan.Zero;
            if (world != null) {
                retVal = world.now.Subtract(this.timeLastUpdated);
                if (retVal.TotalSeconds < 0)
                    retVal = new TimeSpan(0);
            }
            return retVal;
        }
    }

    public int GetCurrentStorage() { return GetCurrentStorage(_currencyType); }
    /// <summary>
    /// Any currency other than the one this extractor produces reports zero.
    /// </summary>
    public int GetCurrentStorage(DECurrencyType currencyType) {
        if (currencyType == _currencyType)
            return ComputeNotTrasferredStorage() + storage.GetUnitsStored();
        return 0;
    }
    public int GetMaxStorage(DECurrencyType currencyType) {
        if (currencyType == _currencyType)
            return storage.maxStorage;
        return 0;
    }
    
    protected virtual int CalcHourlyProductionBonus() { return 0; }
    
    private int CalcProductionPerHour() {
        // This check is necessary because we need this function to be fast
        if (this.CalcProductionPerHour_lastLevel != this.level) {
            this.cachedCalcProductionPerHour_cachedValue = spreadsheet.productionPerHour;
            this.CalcProductionPerHour_lastLevel = this.level;
        }
        return (int)(this.cachedCalcProductionPerHour_cachedValue + CalcHourlyProductionBonus());
    }
    private int cachedCalcProductionPerHour_cachedValue = -1;
    private int CalcProductionPerHour_lastLevel = -1000;
    
    public float CalcMinutesSinceLastCollectedBasedOnCurrentStorage() {
        // Converts stored units back into elapsed minutes; e.g. 60 units at 120 per hour gives 30
        // minutes.
        return (float)(this.GetCurrentStorage() / (float)this.CalcProductionPerHour()) * 60.0f; 
    }

    private int ComputeNotTrasferredStorage() {
        int productionPerHour = CalcProductionPerHour();
        // Fractions are truncated; e.g. 30 minutes at 120 per hour gives 60, and with 950 already
        // stored and a maximum of 1000 the result is capped to 50.
        int retVal = (int)(this.timeSinceLastUpdated.TotalHours * productionPerHour);
        if (retVal + storage.GetUnitsStored() < this.spreadsheet.maxStorage)
            return retVal;
        else
            return this.spreadsheet.maxStorage - storage.GetUnitsStored();
    }

    /// <summary>
    /// Ratio of current total (banked plus unbanked) to the spreadsheet capacity, between 0 and 1
    /// while the cap above holds.
    /// </summary>
    public float percentageFull { get { return (float)GetCurrentStorage() / (float)spreadsheet.maxStorage; } }

    private void CheckTimeLastUpdated() {
        // Check for screwy time last updated
        if (timeLastUpdated.CompareTo(world.now) > 0)
            timeLastUpdated = world.now;
    }

    /****** Save/Restore *****************/
    public override DEObjectData Save()
    {
        DEObjectData retVal = base.Save();

        // Clamps the timestamp first so a future date is never written out.
        CheckTimeLastUpdated();

        retVal.SetDate("timeLastUpdated", timeLastUpdated);
        retVal.SetData("storage", storage.Save());
        return retVal;
    }
    
    public override bool Restore(DEObjectData data)
    {
        if (base.Restore(data)) {
            timeLastUpdated = data.GetDate("timeLastUpdated");
            storage.Restore(data.GetData("storage"));
            // Runs after the saved storage state is loaded, so the starting amount is applied on
            // top of it.
            storage.ObtainStartingAmount();
            return true;
        }
        return false;
    }

    public void UpdateInternalStorage() {
        int notTransferred = ComputeNotTrasferredStorage();

        // The timestamp is reset even when the amount is cut down to fit, so any surplus
        // production is discarded.
        timeLastUpdated = world.now;
        if (notTransferred + storage.GetUnitsStored() > storage.maxStorage)
            storage.Deposit(storage.maxStorage - storage.GetUnitsStored());
        else
            storage.Deposit(notTransferred);
    }
    
    public override void DepleteToPercentage(float percentage)
    {
        UpdateInternalStorage();
        storage.DepleteToPercentage(percentage);
    }

    /// <summary>
    /// Banks accrued production first, then empties storage completely and returns that amount.
    /// </summary>
    public int Collect()
    {
        UpdateInternalStorage();

        // Withdraw what is in the building and return it
        int retVal = storage.GetUnitsStored();
        storage.Withdraw(retVal);
        return retVal;
    }

    protected virtual void PlayCollectSound(float percentageCollected) {
        DEDebug.LogError("Not implemented.");
    }
    
    public void ProcessCollectMessage(DECurrencyType ct, bool doErrorMessages = true) {
        // Update the amount of resources based on time and the current upgrade level
        int collectedAmount = Collect();

        // Deposit this amount to the player world
        if (collectedAmount > 0) {
            // The value returned by DepositCurrency drives the sound, the storage messages and the
            // put-back below.
            int deposittedAmount = world.DepositCurrency(DECurrencyAmount.Create(ct, collectedAmount), "collectResource", "collectResource:"+ct.ToString());

            // Play audio sound
            if (deposittedAmount != collectedAmount) {
                float max = GetMaxStorage(ct);
                // Sound strength is the collected share of capacity, e.g. 500 of 1000 gives 0.5; a
                // zero capacity falls back to 1.
                PlayCollectSound(max > 0 ? DEMath.Clamp01((float)collectedAmount / max) : 1.0f);
            }

            // Handle error messages (but only if someone has subscribed to them for this instance)
            if (deposittedAmount == collectedAmount) { // if the count is equal, then the player didn't have room
                int capacity, onHand;
                world.CalcTotalCurrency(ct, out capacity, out onHand);
                if (doErrorMessages == true) {
                    // With some currency already on hand the player sees "not_enough_storage";
                    // with none, the subclass hook ReportNeedStorage decides what to show.
                    if (onHand > 0)
                        UserMessages.ReportId("not_enough_storage");
                    else 
                        ReportNeedStorage();
                    AudioManager.Play("ui_not_enough_storage_space_currency");
                }
            }

            // Put back into our storage whatever the player world could not store
            if (deposittedAmount > 0) {
                storage.Deposit(deposittedAmount);
            }
        }
    }

    protected virtual void ReportNeedStorage() {}

    public override void TakeHit(float points, float spreadsheetPoints, Vector2 hitDirection, DEObject attacker, bool createTakeHitEffect, bool isAreaDamage, bool forceTakeHitEffect) {
        base.TakeHit(points, spreadsheetPoints, hitDirection, attacker, createTakeHitEffect, isAreaDamage, forceTakeHitEffect);
        // The fraction of hit points left after the base hit, passed to storage so it can deduct
        // currency.
        float hitPointsPercentage = hitPoints / CalcMaxHitPoints();
        storage.DeductCurrencyFromHit(hitPointsPercentage);
    }

    public override void PopulateInfoGrid(PopulateInfoGridDelegate addContentLine, bool forUpgrade, int upgradeItemIndex) { 
        base.PopulateInfoGrid(addContentLine, forUpgrade, upgradeItemIndex);

        // The first value is read at the current level; level is bumped to read the next level's
        // value and restored right away, before addContentLine runs.
        if (forUpgrade && upgradeItemIndex < 0) {
            int newOne, oldOne;
            newOne = spreadsheet.productionPerHour;
            level++;
            oldOne = spreadsheet.productionPerHour;
            level--;
            addContentLine(UIText.Get("production_per_hour"), UpgradeDeltaDelegate(newOne, oldOne));

            newOne = CalcHourlyProductionBonus();
            level++;
            oldOne = CalcHourlyProductionBonus();
            level--;
            // The bonus row is shown only when the bumped-level bonus is positive.
            if (oldOne > 0)
                addContentLine(UIText.Get("production_bonus"), UpgradeDeltaDelegate(newOne, oldOne));

            // The call with nulls and true separates the production rows from the capacity row;
            // the other branch does the same.
            addContentLine(null, null, true);

            newOne = spreadsheet.maxStorage;
            level++;
            oldOne = spreadsheet.maxStorage;
            level--;
            addContentLine(UIText.Get("capacity"), UpgradeDeltaDelegate(newOne, oldOne));
        }
        else {
            // These delegates read values when invoked, not when added, so they reflect the level
            // at display time.
            addContentLine(UIText.Get("production_per_hour"), delegate() { return spreadsheet.productionPerHour.ToString(); });
            if (CalcHourlyProductionBonus() > 0) {
                addContentLine(UIText.Get("production_bonus"), delegate() { return "#FFFF00FF+" + CalcHourlyProductionBonus().ToString(); });
                addContentLine(UIText.Get("production_total"), delegate() { return "#55FF55FF" + CalcProductionPerHour().ToString(); });
            }
            addContentLine(null, null, true);
            addContentLine(UIText.Get("capacity"), delegate() { return spreadsheet.maxStorage.ToString(); });
        }
    }
}
