/*
 * Keeps the ordered list of units waiting to be trained by one producer, and only the front item
 * is timed. Each item stores the time its training started. Update compares that time with the
 * world clock, houses finished units in barracks, and chains the next item's start to the moment
 * the previous one finished. Speedups and instant finishing work by moving the front item's start
 * time earlier. All training times are scaled by the owner's ProductionTimeMultiplier.
 */
using System;
using UnityEngine;

internal class TrainingQueue : DEObjectDescriptorList<TrainingQueueItem> {
    private DEObject_UnitProducer owner;
    /// <summary>
    /// Passed back into world.GetObjects on each scan and replaced by its result.
    /// </summary>
    private DEObject_House[] barracksList;

    public TrainingQueue(DEObject_UnitProducer owner) {
        this.owner = owner;
    }

    private float ProductionTimeMultiplier() {
        return owner.ProductionTimeMultiplier();
    }

    /// <summary>
    /// Spends one elapsed-time budget, measured from the front item's start, item by item. E.g. two
    /// 60-second items started at T and checked at T+150: the first is housed and 90 seconds are
    /// left, the second gets start T+60 and is housed, 30 seconds are left, and the queue is empty.
    /// </summary>
    public void Update(DEGameState world, Vector2 unitProducerPosition) {
        if (this.Size() == 0) {
            return;
        }

        var it = GetAt(0);
        // A null front item falls back to now, which gives zero elapsed time.
        var then = it != null ? it.dateTimeStarted : world.now;
        var timePassed = world.now.Subtract(then);

        barracksList = world.GetObjects<DEObject_House>(barracksList, (int)DEObject_BuildingType.Barracks);

        while (this.Size() > 0) {
            it = GetAt(0);

            if (it == null) {
                DEDebug.LogError("item is null at (0)");
                this.RemoveAt(0);
                continue;
            }

            var timeToTrain = DEObject_Unit.GetTimeToTrain(it.objectTypeId, it.level).TotalSeconds * ProductionTimeMultiplier();

            if (timeToTrain > timePassed.TotalSeconds) {
                break;
            }

            bool builtUnit = false;

            // The scan stops at the first null entry of the barracks array.
            for (var barracksIndex = 0; barracksIndex < barracksList.Length && barracksList[barracksIndex] != null;
                barracksIndex++) {
                var barracks = barracksList[barracksIndex];

                if (barracks != null && barracks.CanHouseUnitUsingWorldHousingSpace(DEObject_Unit.GetHousingSpace(it.objectTypeId, it.level))) {
                    var unit = DEObjectFactory.Create<DEObject_Unit>(it.objectTypeId);
                    // The default spawn position of a unit is the (x,y) - no - must not use 
                    // extraZ of defenses.
                    unit.SetPosition(unitProducerPosition);
                    // this is used to track the units 'upgrade' level within the stats spread-sheets, the tech
                    // spread sheet being a related one
                    unit.level = it.level;

                    if (barracks.HouseUnit(unit, true)) {
                        builtUnit = true;
                    }
                    
                    if (builtUnit) {
                        AudioManager.Play("game_training_complete", unitProducerPosition);

                        // The leftover time is what remains for the following items. Under one
                        // second means the unit has only just finished, so it goes to the prison
                        // if it is a character and a prison exists, or is placed 3 units off the
                        // producer; otherwise it walks to an idle spot.
                        timePassed = timePassed.Subtract(unit.spreadsheet.timeToTrain.MultiplyBy(ProductionTimeMultiplier()));
                        RemoveAt(0);

                        if (timePassed.TotalSeconds < 1) {
                            var prison = world.RetrieveFirst<DEObject_Prison>();
                            if (unit is DEObject_Unit_Character && prison != null) {
                                prison.CommissionUnit(unit);
                            } else {
                                unit.SetPosition(unitProducerPosition + new Vector2(0, 3));
                            }
                        } else {
                            unit.GoToNewIdlePosition();
                        }

                        // The next item's start becomes the moment this one finished, so its
                        // progress counts from there and not from when it was queued.
                        if (this.Size() > 0) {
                            then = then.Add(unit.spreadsheet.timeToTrain.MultiplyBy(ProductionTimeMultiplier()));
                            GetAt(0).dateTimeStarted = then;
                        }

                        break;
                    }
                }
            }

            if (builtUnit) {
                continue;
            } else {
                // we get here if no barracks has housing space for the unit in-front-of the queue
                it.dateTimeStarted = world.now.Subtract(
                        DEObject_Unit.GetTimeToTrain(it.objectTypeId, it.level).MultiplyBy(ProductionTimeMultiplier()));

                break;
            }
        }
    }

    /// <summary>
    /// An empty queue counts as having space. Null entries are skipped here instead of ending the
    /// scan.
    /// </summary>
    public bool WorldHasSpaceForNextUnit(DEGameState world) {
        int len = Size();
        if (len == 0) {
            return true;
        }
        var it = GetAt(0);
        barracksList = world.GetObjects<DEObject_House>(barracksList, (int)DEObject_BuildingType.Barracks);

        for (var idx = 0; barracksList != null && idx < barracksList.Length; idx++) {
            if (barracksList[idx] != null &&
                barracksList[idx].GetHousingSpaceLeft() >= DEObject_Unit.GetHousingSpace(it.objectTypeId, it.level)) {
                return true;
            }
        }

        return false;
    }

    public float CalcPercentageCompleteNextItem(DEGameState world) {
        if (this.Size() == 0) {
            return 0.0f;
        }

        var it = GetAt(0);

        if (it == null) {
            return 0.0f;
        }

        var timeToTrain = (float)DEObject_Unit.GetTimeToTrain(it.objectTypeId, it.level).TotalSeconds
                          * ProductionTimeMultiplier();

        var then = it.dateTimeStarted;
        var now = world.now;
        var timePassed = now.Subtract(then);
        float timePassedSeconds = (float)timePassed.TotalSeconds;

        // Elapsed times up to a millisecond, negative ones included, report 0. Otherwise, e.g., 30
        // seconds into a 60-second item gives 0.5, and overdue items give more than 1.
        if (timePassedSeconds <= 0.001f) {
            return 0.0f;
        }

        return timePassedSeconds / timeToTrain;
    }

    // This value is only meaningful when (this.Size() > 0).
    public TimeSpan TimeLeftNextItem(DEGameState world) {
        if (this.Size() == 0) {
            return TimeSpan.Zero;
        }

        var it = GetAt(0);
        var then = it.dateTimeStarted;
        var now = world.now;
        var timePassed = now.Subtract(then);

        // Negative once the front item is overdue.
        return DEObject_Unit.GetTimeToTrain(it.objectTypeId, it.level).MultiplyBy(ProductionTimeMultiplier()).Subtract(timePassed);
    }

    /// <summary>
    /// Adds each item's full scaled training time; progress already made on the front item is not
    /// subtracted, and null items add nothing.
    /// </summary>
    public TimeSpan CalcTimeLeftForAllQueuedUnits(DEGameState world) {
        TimeSpan totalTime = TimeSpan.Zero;

        for (int i = 0; i < this.Size(); i++) {
            var it = GetAt(i);

            if (it != null) {
                totalTime = totalTime.Add(DEObject_Unit.GetTimeToTrain(it.objectTypeId, it.level).MultiplyBy(ProductionTimeMultiplier()));
            }
        }

        return totalTime;
    }

    /// <summary>
    /// Searches from the back, so the most recently queued item of that type is removed, and its
    /// cost is priced from a new unit instance. Returns null when no item matches.
    /// </summary>
    public DECurrencyAmount CancelTraining(string objectTypeId) {
        for (var i = this.Size() - 1; i >= 0; i--) {
            var it = GetAt(i);

            if (it.objectTypeId == objectTypeId) {
                this.RemoveAt(i);

                DEObject_Unit unit = it.InstantiateAsUnit();

                return DEObject.GetCost(unit);
            }
        }

        return null;
    }

    // Trains the unit at the front of the queue at once (when a barracks has room for it); timeLeft is the
    // training time that was skipped.
    public bool FinishTrainingCurrentItemNow(DEGameState world, Vector2 unitProducerPosition, out TimeSpan timeLeft) {
        timeLeft = TimeSpan.Zero;
        if (this.Size() == 0 || !WorldHasSpaceForNextUnit(world)) {
            return false;
        }

        timeLeft = TimeLeftNextItem(world);
        // An overdue item is clamped to zero so that it adds no skipped time.
        if (timeLeft < TimeSpan.Zero) {
            timeLeft = TimeSpan.Zero;
        }

        int sizeBefore = this.Size();
        SpeedUpProduction(timeLeft);
        Update(world, unitProducerPosition);
        // Success is judged by the queue shrinking, because Update can still fail to house the
        // unit.
        return this.Size() < sizeBefore;
    }

    /// <summary>
    /// Only the front item moves; later items get their start times from Update as each one
    /// finishes. An empty queue is left unchanged.
    /// </summary>
    public void SpeedUpProduction(TimeSpan amount) {
        if (this.Size() > 0) {
            var it = GetAt(0);

            it.dateTimeStarted = it.dateTimeStarted.Subtract(amount);
        }
    }

    public int CountQueuedUnitsOfType(string objectTypeId) {
        int count = 0;

        for (int i = 0; i < this.Size(); i++) {
            var item = GetAt(i);
            if (item != null && item.objectTypeId == objectTypeId) {
                count++;
            }
        }

        return count;
    }
}
