/*
 * Base for structures that train units. Each structure holds its own TrainingQueue, takes game
 * messages that add, cancel, clear, speed up or instantly finish training, and advances the queue
 * on each Update. Training a unit runs a fixed chain of checks before it deducts any currency and
 * appends a queue item. Cancelling or clearing refunds the cost of each removed item. Instant
 * finishing prices the queued time in premium currency and charges only for the time actually
 * skipped. The queue is saved under the "trainingQueue" key and rebuilt on Restore.
 */
using System;
using System.Collections.Generic;

public abstract class DEObject_UnitProducer : DEObject_PopulatableStructure {
	/// <summary>
	/// Created in the constructor and replaced on Restore; some members guard against null and
	/// others use it directly.
	/// </summary>
	private TrainingQueue trainingQueue;

	public DEObject_UnitProducer() : base() {
		trainingQueue = new TrainingQueue(this);
	}

	public int trainingQueueSize {
		get {
			return (trainingQueue == null) ? 0 : trainingQueue.Size();
		}
	}

	public TrainingQueueItem GetTrainingQueueItem(int index) {
		return (trainingQueue == null) ? null : trainingQueue.GetAt(index);
	}

	/// <summary>
	/// Dispatches on the message's "id" string; any id not matched here goes to the base class,
	/// whose result is returned.
	/// </summary>
	public override bool ProcessMessage(DEObjectData message) {
		if (message.GetString("id") == "train") {
			return ProcessMessage_Train(message);
		}

		if (message.GetString("id") == "clearTrainingQueue") {
			return ProcessMessage_ClearTrainingQueue(message);
		}

		if (message.GetString("id") == "cancelTraining") {
			return ProcessMessage_CancelTraining(message);
		}

		if (message.GetString("id") == "finishTrainingNow") {
            return ProcessMessage_FinishTrainingNow(message);
		}

        if (message.GetString("id") == "speedup_training_video_ad") {
            return ProcessMessage_SpeedupTrainingVideoAd(message);
        }

        if (message.GetString("id") == "use_speedup_on_training") {
            return ProcessMessage_UseSpeedupOnTraining(message);
        }

		return base.ProcessMessage(message);
	}

    /// <summary>
    /// Refused unless the front item still has time left; timeLeftNextItem is zero for an empty
    /// queue, so an empty queue is refused too. The speedup amount is subtracted from the front
    /// item's start time.
    /// </summary>
    public bool ProcessMessage_UseSpeedupOnTraining(DEObjectData message) {
        if (timeLeftNextItem <= TimeSpan.Zero) {
            DEDebug.LogError(string.Format("Training is not in progress."));
            return false;
        }

        var speedup = UseSpeedupFromFromMessage(message);

        // A null result stops here, before the queue is touched.
        if (speedup == null) {
            return false;
        }

        trainingQueue.SpeedUpProduction(speedup.speedup);

        UserMessages.Report(Priralin.UIText.Get("bailing_out_sped_up_time", speedup.speedup.ToString()));

        return true;
    }

	/// <summary>
	/// The checks run in a fixed order: a house exists, the unit fits in the remaining capacity,
	/// the per-type limit is not reached, and the unit is unlocked. Currency is deducted and the
	/// item queued only after all of them pass.
	/// </summary>
	private bool ProcessMessage_Train(DEObjectData message) {
        if (!world.HasObjectsOfType<DEObject_House>()) {
            UserMessages.ReportId("barracks_needed");
            return false;
        }

        var newUnit = DEObjectFactory.Create<DEObject_Unit>(message.GetString("objectTypeId"));

		if (newUnit == null) {
			DEDebug.LogError("Cannot create unit: " + message.GetString("objectTypeId"));
			return false;
		}

		// The new unit's housing space plus the space already taken by queued items; e.g. capacity
		// 20, queued 18 and a unit of 3 gives 21, which is refused.
		var totalHousingSpaceCapacity = newUnit.spreadsheet.housingSpace + trainingQueue.totalHousingSpaceUsed;

		if (totalHousingSpaceCapacity > this.spreadsheet.capacity) {
			UserMessages.ReportId("training_queue_capacity_exceeded", false); // This is a normal thing.

			// On the server this case returns true even though nothing is queued; elsewhere it
			// returns false.
			if (DE.isServer) {
				return true;
			}

			return false;
		}

		// The level comes from the world's research state and is copied onto the queue item below.
		newUnit.level = DEObject_ResearchFacility.GetTechLevel(message.GetString("objectTypeId"), world);

		if (UnitLimitReached(newUnit.objectTypeId)) {
			UserMessages.ReportId("limit_reached");
			return false;
		}

		if (!CanProduceUnit(newUnit.objectTypeId)) {
			UserMessages.ReportId("training_camp_upgrade_needed");
			return false;
		}

		// BadBlue is charged before Cash; if the Cash deduction then fails, the BadBlue already
		// taken is deposited back, so a refused order costs nothing.
		if (newUnit.spreadsheet.currencyBCost > 0) {
			var cost = DECurrencyAmount.Create(DECurrencyType.BadBlue, newUnit.spreadsheet.currencyBCost, false);

			if (!world.DeductCurrency(cost, "train_unit", "train_unit")) {
				UserMessages.ReportId("not_enough_life_force");
				return false;
			}
		}

		if (newUnit.spreadsheet.currencyACost > 0) {
			var cost = DECurrencyAmount.Create(DECurrencyType.Cash, newUnit.spreadsheet.currencyACost, false);

			if (!world.DeductCurrency(cost, "train_unit", "train_unit")) {
				if (newUnit.spreadsheet.currencyBCost > 0) {
					world.DepositCurrency(DECurrencyAmount.Create(DECurrencyType.BadBlue, newUnit.spreadsheet.currencyBCost, false), "train_unit", "train_unit");
				}

				UserMessages.ReportId("not_enough_currency_a");
				return false;
			}
		}

		TrainingQueueItem item = new TrainingQueueItem();
		item.objectTypeId = message.GetString("objectTypeId");
		item.level = newUnit.level;
		// The start time is re-chained by TrainingQueue.Update when the items ahead of it finish.
		item.dateTimeStarted = world.now;

		trainingQueue.AddGrouped(item);

		return true;
	}

	/// <summary>
	/// Refunds each queued item's full cost, priced from a freshly instantiated unit, then removes
	/// every item.
	/// </summary>
	private bool ProcessMessage_ClearTrainingQueue(DEObjectData message) {
		for (int i = 0; i < trainingQueue.Size(); i++) {
			var item = trainingQueue.GetAt(i);
			
			var unitForPrice = item.InstantiateAsUnit();
			var cost = DEObject.GetCost(unitForPrice);
			
			world.DepositCurrency(cost, "clearTrainingQueue", "clearTrainingQueue");
		}

		trainingQueue.RemoveAll();
		return true;
	}

	/// <summary>
	/// Removes one queued item of the requested type and refunds its cost when the amount is
	/// positive and the currency is valid. It returns true even when nothing matched.
	/// </summary>
	private bool ProcessMessage_CancelTraining(DEObjectData message) {
		if (trainingQueue != null) {
			if (trainingQueue.Size() > 0) {
                var cost = trainingQueue.CancelTraining(message.GetString("objectTypeIdToCancel"));

				if ((cost != null) && (cost.amount > 0 && cost.currencyType != DECurrencyType.INVALID)) {
					world.DepositCurrency(DECurrencyAmount.Create(cost.currencyType, cost.amount, false), 
                                          "cancelTraining", "cancelTraining");
				}
			}
		}

		return true;
	}

    /// <summary>
    /// Needs a non-empty queue, video ads enabled for this window and at least one view left today.
    /// A view is then recorded, and the front item is moved forward by the configured time per
    /// view.
    /// </summary>
    private bool ProcessMessage_SpeedupTrainingVideoAd(DEObjectData message) {
        if (trainingQueue == null || trainingQueue.Size() <= 0) {
            UserMessages.ReportId("not_possible_to_finish_training_now");
            DEDebug.LogError("Training queue is null!");
            return false;
        }

        if (!DE.settings.videoAds_AllowInBailOutWindow) {
            DEDebug.LogError("Video ads are disabled!");
            return false;
        }

        var left = world.VideoAdsLeftToday();

        if (left <= 0) {
            return false;
        }

        world.IncrementVideoAdsSeenToday();
        trainingQueue.SpeedUpProduction(DE.settings.videoAds_speedUpTimePerView);

        UserMessages.Report(Priralin.UIText.Get("bailing_out_sped_up_time", DE.settings.videoAds_speedUpTimePerView.ToString()));

        return true;
    }

	private bool ProcessMessage_FinishTrainingNow(DEObjectData message) {
		if (trainingQueue == null || trainingQueue.Size() <= 0) {
			UserMessages.ReportId("not_possible_to_finish_training_now");
			return false;
		}

        if (!CanFinishTrainingNow()) {
            UserMessages.ReportId("not_enough_crystals_for_training");
            return false;
        }

        return FinishTrainingNow();
	}

	/// <summary>
	/// A unit can be produced when this building unlocks it directly or when the world's protector
	/// henchman unlocks it.
	/// </summary>
	public bool CanProduceUnit(string objectTypeId) {
		return CanProduceUnitIgnoreProtectorsHenchman(objectTypeId) || 
			   ProtectorsHenchmanUnlocksUnit(objectTypeId);
	}

	public int CountQueuedUnitsOfType(string objectTypeId) {
		if (trainingQueue != null) {
			return trainingQueue.CountQueuedUnitsOfType(objectTypeId);
		}

		return 0;
	}

	/// <summary>
	/// Only the "toucan" type is limited; every other type returns false. The count adds units in
	/// the world to units queued in every producer, e.g. max 2 with 1 trained and 1 queued anywhere
	/// gives true.
	/// </summary>
	public bool UnitLimitReached(string objectTypeId) {
		if (objectTypeId == "toucan") {
			DEObject obj = DEObjectFactory.Create(objectTypeId);
			// Only a positive maxCount is enforced, so zero also leaves the type unlimited.
			var max = obj.spreadsheet.maxCount;

			// Max count of -1 means unlimited.
			if (max > 0) {
				var alreadyTrained = world.CountUnitsOfType(objectTypeId);
				var alreadyQueued = 0;

				for (int i = 0; i < world.ObjectCount(); i++) {
					var producer = world.GetObjectByIndex(i) as DEObject_UnitProducer;

					if (producer != null) {
						alreadyQueued += producer.CountQueuedUnitsOfType(objectTypeId);
					}
				}

				if (alreadyTrained + alreadyQueued >= max) {
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// A type is unlocked when this building's spreadsheet has "&lt;type&gt;_unlocked" set to 1,
	/// when the world's henchman unlocks it, or when the world unlocks all units.
	/// </summary>
	public bool CanProduceUnitIgnoreProtectorsHenchman(string objectTypeId) {
		string name = null;

		// Each key string is built once per type and kept in the static map that all producers
		// share; the lock guards that shared map.
		lock (cpuiph_stringMap) {
			if (cpuiph_stringMap.ContainsKey(objectTypeId)) {
				name = cpuiph_stringMap[objectTypeId];
			} else {
				name = objectTypeId + "_unlocked";
				cpuiph_stringMap.Add(objectTypeId, name);
			}
		}

		var val = spreadsheet.GetInt(name, 0);

		return (val == 1) ||
			   ((world.henchman != null) && world.henchman.UnlocksObjectTypeId(objectTypeId)) ||
			   world.unlockAllUnits;
	}

	public bool ProtectorsHenchmanUnlocksUnit(string objectTypeId) {
		// A negative protectorHenchmanId means no protector is set; null or empty type ids are
		// also refused.
		if (world == null || world.protectorHenchmanId < 0 || objectTypeId == null || objectTypeId.Length <= 0) {
			return false;
		}

		var henchman = DEHenchmen.Get(world.protectorHenchmanId);

		if (henchman == null) {
			DEDebug.LogErrorWithStackTrace(string.Format("Unable to locate henchmanId={0}", world.protectorHenchmanId));
			return false;
		}

		return henchman.UnlocksObjectTypeId(objectTypeId);
	}

    /// <summary>
    /// Prices the sum of every queued item's full scaled training time, converted from hours,
    /// without subtracting progress on the front item; it is 0 when the queue is absent.
    /// </summary>
    public int CalcGoldToFinishProducingNow() {
        int crystals = 0;

        if (trainingQueue != null) {
            // convert time spans into $G in proportion to the time it would take 
            // to produce the units held in the training queue
            crystals = DECurrencyCalculator.TimeToPremiumCurrency(trainingQueue.CalcTimeLeftForAllQueuedUnits(world).TotalHours);
        }

        return crystals;
    }

    public bool CanFinishTrainingNow() {
        return 
            trainingQueue != null && 
            trainingQueue.Size() > 0 &&
            !(world.gold < CalcGoldToFinishProducingNow());
    }

    /// <summary>
    /// Checks gold against the full estimate, then finishes front items one by one until the queue
    /// empties or a unit cannot be housed, summing the time skipped. The charge covers only that
    /// skipped time, e.g. an item that is 40 of 60 minutes done costs 20 minutes' worth. A total
    /// that converts to zero or less is reported as no housing space, and nothing is charged.
    /// </summary>
    private bool FinishTrainingNow() {
        int goldToFinishProducingNow = CalcGoldToFinishProducingNow();

        if (world.gold >= goldToFinishProducingNow) {
            TimeSpan timeSpanRemoved = TimeSpan.Zero;

            while (trainingQueue.Size() > 0) {
                TimeSpan timeLeft;

                if (trainingQueue.FinishTrainingCurrentItemNow(world, this.position2D, out timeLeft)) {
                    timeSpanRemoved = timeSpanRemoved.Add(timeLeft);
                    continue;
                }

                break;
            }

            var goldFinalCost = DECurrencyCalculator.TimeToPremiumCurrency(timeSpanRemoved.TotalHours);

            if (goldFinalCost <= 0) {
                UserMessages.ReportId("no_housing_space_left");
                return false;
            }

            UserMessages.ReportId("training_complete");
            world.SpendGold(goldFinalCost, "speedupTraining", this.objectTypeId);

            return true;
        }

        return false;
    }

	/////////////////////////////////////////////////////////////////
	// Saving and restoring.
	/////////////////////////////////////////////////////////////////

	public override DEObjectData Save() {
		DEObjectData data = base.Save();

		// Nothing is written when base Save returns null.
		if (data != null && trainingQueue != null) {
			data.SetData("trainingQueue", trainingQueue.Save());
		}

		return data;
	}

	public override bool Restore(DEObjectData data) {
		if (! base.Restore(data)) {
			return false;
		}

		// A fresh queue replaces the one made in the constructor, so restored items never join
		// existing ones; the method returns the queue's own restore result.
		trainingQueue = new TrainingQueue(this);
		return trainingQueue.Restore(data.GetData("trainingQueue"));
	}
	
	public override void Update() {
		base.Update();

		// Training advances only outside battle mode and while the structure is connected to the
		// network. Start times stay as they are meanwhile, so the elapsed time still counts once
		// updates resume.
		if (!world.battleMode) {
			if (this.IsConnectedToNetwork()) {
				trainingQueue.Update(world, position2D);
			}
		}
	}

	/// <summary>
	/// Fraction of the front item done; above 1 once it is overdue.
	/// </summary>
	public float percentageCompleteNextItem {
		get {
			return trainingQueue.CalcPercentageCompleteNextItem(world);
		}
	}

	public TimeSpan timeLeftNextItem {
		get {
			return trainingQueue.TimeLeftNextItem(world);
		}
	}

	public int capacityUsed {
		get {
			return trainingQueue.totalHousingSpaceUsed;
		}
	}

	public override string ToString() {
		var s = base.ToString();
		s += "trainingQueue (size=" + trainingQueue.Size() + ") follows:" + "\n";
		s += trainingQueue.ToString();

		return s;
	}

	/// <summary>
	/// Also true when the queue is non-empty but no barracks has room for the front unit, so a
	/// blocked queue counts as complete.
	/// </summary>
	public bool IsTrainingComplete() {
		return (trainingQueue == null) || (trainingQueue.Size() == 0) ||
				! trainingQueue.WorldHasSpaceForNextUnit(world);
	}

	public override void PopulateInfoGrid(PopulateInfoGridDelegate addContentLine, bool forUpgrade, int upgradeItemIndex) {
		base.PopulateInfoGrid(addContentLine, forUpgrade, upgradeItemIndex);

		// For the upgrade preview, level is raised by one just long enough to read the next
		// level's capacity from the spreadsheet and then put back; both values are captured for
		// the line's text.
		if (forUpgrade && upgradeItemIndex < 0) {
			int current = this.spreadsheet.capacity;
			level = level + 1;
			int next = this.spreadsheet.capacity;
			level = level - 1;

			addContentLine(Priralin.UIText.Get("training_capacity"),
								() => {return current.ToString() + "#FFFF00FF + " + (next - current).ToString();}, false);

		} else {
			addContentLine(Priralin.UIText.Get("training_capacity"),
								() => {return this.spreadsheet.capacity.ToString();}, false);
		}
	}

	/// <summary>
	/// Every training time in TrainingQueue is scaled by this value; 1.0 keeps the spreadsheet
	/// times, and an override returning 0.5 would halve them.
	/// </summary>
	public virtual float ProductionTimeMultiplier() {
		return 1.0f;
	}

    /// <summary>
    /// Caches "&lt;type&gt;_unlocked" key strings by type id; it is static, so every producer
    /// shares it, and it grows by one entry per distinct type queried.
    /// </summary>
    private static Dictionary<string, string> cpuiph_stringMap = new Dictionary<string, string>();
}
