/*
 * Keeps a grid of training-queue entries in step with the producer selected in the train popup.
 * Update polls that producer and its queue size on each call and rebuilds only when either has
 * changed; it returns false while no producer is selected. A rebuild walks the queue, reuses or
 * creates one container per run of same-type items, and then drops grid children it did not touch.
 */
using System.Collections.Generic;
using Priralin;

public class UIHandler_TrainingQueue : UIControlHandler 
{
	DEObject_UnitProducer currentProducer;
	bool needsUpdate = true;
	/// <summary>
	/// -1 matches no real queue size.
	/// </summary>
	int currentSize = -1;
	
	public override bool Update()
	{
		if (currentProducer != PopupWindow_Train.currentlySelectedProducer || (currentProducer != null && currentProducer.trainingQueueSize != currentSize))
		{
			needsUpdate = true;
		}
		if (needsUpdate)
		{
			UpdateQueueControls();
			// The producer and size are recorded only after the rebuild. This lets the next Update
			// compare against what is actually shown.
			currentProducer = PopupWindow_Train.currentlySelectedProducer;
			if (currentProducer == null)
				return false;
			currentSize = currentProducer.trainingQueueSize;
			needsUpdate = false;
		}
		return true;
	}
	
	void UpdateQueueControls()
	{
		UIControl_Grid grid = owner as UIControl_Grid;
		if (grid == null)
		{
			DEDebug.LogError("grid is null");
			return;
		}
		DEObject_UnitProducer producer = PopupWindow_Train.currentlySelectedProducer;
		if (producer == null)
			return;
		List<UIControl> addedControls = new List<UIControl>();
		
		string lastObjectTypeId = null;
		int inQuantity = 0;
		UIControl_Container inCont = null;
		for (int i=0; i<producer.trainingQueueSize; i++)
		{
			TrainingQueueItem item = producer.GetTrainingQueueItem(i);
			
			// Only adjacent items of the same type share a container. For example, a queue of A,
			// A, B gives two containers showing "x2" and "x1".
			if (lastObjectTypeId != item.objectTypeId)
			{
				lastObjectTypeId = item.objectTypeId;
				inQuantity = 0;
				inCont = grid.FindControl<UIControl_Container>(lastObjectTypeId + "_trainingQueueItem", true);
				if (inCont == null)
				{
					inCont = UISystem.CreateControl<UIControl_Container>("trainingQueueItem");
					inCont.MakeInfoUnique().id = lastObjectTypeId + "_trainingQueueItem";
					grid.Add(inCont);
					UIControl_Button cancelButton = inCont.FindControl<UIControl_Button>(true);
					if (cancelButton != null)
					{
						// The handler reads currentProducer when it is clicked, not when it is
						// created. It sends a cancel request for this container's unit type.
						cancelButton.AddHandler(null, delegate(UIControl a) {
							DEObjectData userData = new DEObjectData();
							userData.SetString("id", "cancelTraining");
							userData.SetInt("objectId", currentProducer.id);
							userData.SetString("objectTypeIdToCancel", item.objectTypeId);
							if (GameScreen_Town_Home.sendMessageFunc(userData, false))
								AudioManager.Play("ui_training_cancelled");
						});
						cancelButton.MakeInfoUnique().autoRepeat = true;
						cancelButton.MakeInfoUnique().incrementalAutoRepeat = true;
					}
				}
				if (!addedControls.Contains(inCont))
					addedControls.Add(inCont);
				
				UIControl_Label timeLeftLabel = inCont.FindControl<UIControl_Label>("time_left", true);
				if (timeLeftLabel != null)
				{
					// Only the container holding the queue's first item gets a live countdown
					// label. Every other container's time label is cleared.
					if (i == 0)
					{
						timeLeftLabel.AddHandler(delegate(UIControl a) {
							timeLeftLabel.text = RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(producer.timeLeftNextItem, true);
							timeLeftLabel.DrawCallChanged();
							return true;
						});
					}
					else
					{
						timeLeftLabel.text = "";
						timeLeftLabel.DrawCallChanged();
					}
				}
				
				DEObject obj = item.InstantiateAsUnit();
				UIControl unitIcon = PopupWindows.CreateUnitIconDrawCall(obj);
				unitIcon.MakeInfoUnique();
				unitIcon.info.maxHeight = "100%";
				unitIcon.info.maxWidth = "100%";
				unitIcon.info.zOffset = -0.5f;
				unitIcon.info.zOffsetId = "";
				// Removes any earlier icon with the same id, so a reused container does not build
				// up duplicate icons.
				while (inCont.FindControl<UIControl_Container>("trainingQueueInner", true).FindControl<UIControl>(unitIcon.id, true) != null)
					inCont.FindControl<UIControl_Container>("trainingQueueInner", true).FindControl<UIControl>(unitIcon.id, true).RemoveFromTree();
				inCont.FindControl<UIControl_Container>("trainingQueueInner", true).Add(unitIcon, true);
			}
		
			inQuantity++;
			inCont.FindControl<UIControl_Label>("quantity", true).text = "x" + inQuantity;
		}
		
		for (int i=0; i<grid.ChildCount (); i++)
		{
			UIControl a = grid.GetChildByIndex(i);
			if (!addedControls.Contains(a))
			{
				grid.Remove (a, true);
				// Steps back because removing a child shifts the later children down one index.
				i--;
			}
		}
		grid.Realign();
	}
}
