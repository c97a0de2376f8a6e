/*
 * Builds the unit-training popup: a horizontal list of training cards under a top bar that holds
 * the training queue and its controls. Display creates the window, fills both parts and ties it to
 * UIGroupState.trainWindow. CreateTrainUnitButton builds one card, and clicking it sends a "train"
 * message. Every handler reads the producer through currentlySelectedProducer, which is the first
 * selected structure. As a result, the cards, queue buttons and title follow the current selection
 * while the window stays open. The arrow buttons change that selection by walking the home town's
 * objects by index.
 */
using UnityEngine;
using System;
using Priralin;


/// <summary>
/// Display train units panel.
/// </summary>
public class PopupWindow_Train : PopUpWindow_HorizontalScroll<DEObject_Structure>
{
    /// <summary>
    /// Null when nothing is selected or when the first selected structure is not a
    /// DEObject_UnitProducer. The handlers read it again each time they run, so changing the
    /// selection retargets them without rebuilding the window.
    /// </summary>
    public static DEObject_UnitProducer currentlySelectedProducer
    {
        get { 
            return Input_StructureMovement.GetSelectedStructures().Count > 0 ? Input_StructureMovement.GetSelectedStructures()[0] as DEObject_UnitProducer : null;
        }
    }

	/// <summary>
	/// Display_Start comes first and Display_End last. Everything between them builds the window
	/// and adds it to Game.uiSafeArea.
	/// </summary>
	public static void Display()
	{
		Display_Start();

		UIControl_Container window = PopupWindows.CreateWindowWithTopBar(UIText.Get("train_units"), false);

		window.FindControl<UIControl_Container>("popUpContents",true).Add(
			CreateHorizoltalListContainer(true));

		// The top bar's height and the contents' size deduction both use 17.5%ss, so changing one
		// means changing the other.
		window.FindControl<UIControl_Container>("topBar",true).MakeInfoUnique().size = "100%ss,17.5%ss";
		window.FindControl<UIControl_Container>("popUpContents",true).MakeInfoUnique().sizeDeduction = "0,17.5%ss";

		window.FindControl<UIControl_Grid>("horizontal_list_grid",true).AddHandler(new UIHandler_TrainingCardList());

		AddTrainingQueueControls(window);

		PopupWindows.BindPopupToVariable(window,()=>UIGroupState.trainWindow,(bool b)=> UIGroupState.trainWindow = b);

		Game.uiSafeArea.Add(window);

        Display_End(window, 65);
	}

	private static void AddTrainingQueueControls(UIControl_Container window) {
		UIControl_Container container = UISystem.CreateControl<UIControl_Container>("trainingQueueControls");

		UIControl_Container navigationButtons = container.FindControl<UIControl_Container>("navigationButtons",true);

		// Switching producers needs at least two producers in the home town. With one or none, the
		// arrows are hidden and their buttons disabled.
		bool shouldNavigationButtonsBeEnabled = Game.lastKnownHomeTown.CountObjectsOfType<DEObject_UnitProducer>() > 1;

		navigationButtons.visible = shouldNavigationButtonsBeEnabled;

		navigationButtons.Accept(delegate(UIControl c, int depth) {
			if(c is UIControl_Button) {
				(c as UIControl_Button).enabled = shouldNavigationButtonsBeEnabled;
				return VisitResult.stopSearchSuccess;
			}
			return VisitResult.visitSubTree_depthFirstOrder;
		});

		// The previous button passes +1 and the next button passes -1. A forward walk in
		// SelectNextUnitProducer picks the producer just before the current one.
		navigationButtons.FindControl<UIControl_Container>("previousButton",true).FindControl<UIControl_Button>(true).AddHandler(null, delegate(UIControl owner) {
			SelectNextUnitProducer(1);
		});

		navigationButtons.FindControl<UIControl_Container>("nextButton",true).FindControl<UIControl_Button>(true).AddHandler(null, delegate(UIControl owner) {
			SelectNextUnitProducer(-1);
		});

		// The two visitors are reused by the centralControls handler to disable or enable the
		// buttons they reach depth-first.
		UIControlVisitorDel disableAllVisitor = new UIControlVisitorDel(
			(UIControl cw, int depth) => {

				if(cw is UIControl_Button)
				{
					(cw as UIControl_Button).enabled = false;
					return VisitResult.stopSearchSuccess;
				}
				return VisitResult.visitSubTree_depthFirstOrder;

			});

		UIControlVisitorDel enableAllVisitor = new UIControlVisitorDel(
			(UIControl cw, int depth) => {

				if(cw is UIControl_Button)
				{
					(cw as UIControl_Button).enabled = true;
					return VisitResult.stopSearchSuccess;
				}
				return VisitResult.visitSubTree_depthFirstOrder;

			});

		UIControl_Container centralControls = container.FindControl<UIControl_Container>("centralControls",true);
		// Shows and enables the central queue controls only when a producer is selected and its
		// capacityUsed is above zero. Otherwise it hides them and disables their buttons.
		centralControls.AddHandler((a) => {
			bool shouldControlsBeActive = false;
			if(Input_StructureMovement.GetSelectedStructures().Count > 0 && currentlySelectedProducer != null && currentlySelectedProducer.capacityUsed > 0) {
				shouldControlsBeActive = true;
			}

			centralControls.visible = shouldControlsBeActive;

			if(shouldControlsBeActive)  {
				centralControls.Accept(enableAllVisitor);
			} else {
				centralControls.Accept(disableAllVisitor);
			}

			return true;
		});
   
       
	
		UIControl_Container clearButton = container.FindControl<UIControl_Container>("clear_button",true);


		UIGroup.TintButton(clearButton,Color.cyan);
		clearButton.FindControl<UIControl_Label>(true).MakeInfoUnique();
		// The clear button reuses the card layout, so its top text and currency icon are emptied
		// or removed, and its icon is tinted red.
		clearButton.FindControl<UIControl_Label>("upperText",true).text = string.Empty;
           
        clearButton.FindControl<UIControl_Sprite>("currencyIcon",true).RemoveFromTree();
		clearButton.FindControl<UIControl_Sprite>("icon",true).MakeInfoUnique().SetColor(Color.red);
        clearButton.FindControl<UIControl_Sprite>("icon",true).info.offset = "-3%,0";
        

		clearButton.FindControl<UIControl_Button>(true).AddHandler(
			new UIButtonClickHandler_Delegate(delegate(UIControl_Button c) {
				PopupWindows.DisplayConfirmPopUp(UIText.Get("confirm"),UIText.Get("confirm_clear_training_queue"),delegate() {
					// The producer is checked again on confirm, because the selection can change
					// while the confirm popup is open.
					if(currentlySelectedProducer != null) {
						DEObjectData sendData = new DEObjectData();
						sendData.SetString("id","clearTrainingQueue");
						sendData.SetInt("objectId",currentlySelectedProducer.id);

						// The cancel sound plays only when sendMessageFunc returns true.
						if(GameScreen_Town_Home.sendMessageFunc(sendData,false)) {
							AudioManager.Play("ui_training_cancelled");
						}
					}
				});
			}));

		UIControl_Container finishNowButton = container.FindControl<UIControl_Container>("finish_now_button",true);

		finishNowButton.FindControl<UIControl_Sprite>("icon",true).MakeInfoUnique();
		finishNowButton.FindControl<UIControl_Sprite>("icon",true).info.spriteId = "icon_speedup";

		// Each time this handler runs, the label shows the current gold cost to finish, or keeps
		// its last value when no producer is selected.
		finishNowButton.FindControl<UIControl_Label>("upperText",true).AddHandler((a)=> {

			if(currentlySelectedProducer != null) {
				finishNowButton.FindControl<UIControl_Label>("upperText",true).text = 
					currentlySelectedProducer.CalcGoldToFinishProducingNow().ToString();
			}
			return true;
		});
       
		finishNowButton.FindControl<UIControl_Button>(true).AddHandler(null, delegate(UIControl owner) {
          
			// The cost in the confirm text is computed at click time. The finish message targets
			// whichever producer is selected when the user confirms.
			PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("confirm"), UIText.Get("rush_bail_confirm",
				currentlySelectedProducer.CalcGoldToFinishProducingNow().ToString()),
				delegate() {
					UIGroup_StructureOptionsPanel.SendFinishNowMessage(currentlySelectedProducer);
				}
			);
		});

		UIGroup.TintButton(finishNowButton,UIColor.green);

		// The video-ad speed-up button stays only when settings allow it, ads are allowed and the
		// home town has views left today. Otherwise it is removed and the queue grid container
		// gets its own offset.
		if(DE.settings.videoAds_AllowInBailOutWindow && VideoAds.allowVideoAds && 
			Game.lastKnownHomeTown != null && Game.lastKnownHomeTown.VideoAdsLeftToday() > 0)
		{
			UIControl_Container speedUpButtonContainer = container.FindControl<UIControl_Container>("speed_up_button",true);

			VideoAds.AddButtonHandlers(speedUpButtonContainer,delegate() {
				
				DEObjectData sendData = new DEObjectData();
				sendData.SetString("id","speedup_training_video_ad");
				sendData.SetInt("objectId",currentlySelectedProducer.id);

				if(GameScreen_Town_Home.sendMessageFunc(sendData,false)) {
					AudioManager.Play("ui_spend_gold");
				}

			});

			speedUpButtonContainer.FindControl<UIControl>("currencyIcon",true).RemoveFromTree();

			speedUpButtonContainer.FindControl<UIControl_Label>("upperText",true).MakeInfoUnique().offset = 
				"0,10%";

			speedUpButtonContainer.FindControl<UIControl_Label>("upperText",true).text = string.Empty;

			speedUpButtonContainer.FindControl<UIControl_Label>("lowerText",true).MakeInfoUnique().align = "top";
			speedUpButtonContainer.FindControl<UIControl_Label>("lowerText",true).MakeInfoUnique().offset = 
				"0,10%";

			string speedUpTimeLabel = 
				RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(DE.settings.videoAds_speedUpTimePerView,true);

			// Removes a zero-seconds part from the time text; for example, "5m 0s" would become
			// "5m".
			speedUpTimeLabel = speedUpTimeLabel.Replace(" 0s",string.Empty);

			speedUpButtonContainer.FindControl<UIControl_Label>("lowerText",true).text = 
			speedUpTimeLabel;

			speedUpButtonContainer.FindControl<UIControl_Sprite>("icon",true).MakeInfoUnique();
			speedUpButtonContainer.FindControl<UIControl_Sprite>("icon",true).info.spriteId = "icon_speed_up";

			speedUpButtonContainer.FindControl<UIControl_Sprite>("icon",true).info.size = "90%, 90%";
			speedUpButtonContainer.FindControl<UIControl_Sprite>("icon",true).info.maxHeight = "90%";
			UIGroup.TintButton(speedUpButtonContainer, new Color(.5f,0,.5f,1) );

			}
		else 
		{
			container.FindControl<UIControl_Container>("speed_up_button",true).RemoveFromTree();
			container.FindControl<UIControl_Container>("queueGridContainer",true).MakeInfoUnique().offset = "208%h,0";
		}

		window.FindControl<UIControl_Container>("topBarContents",true).Add(container);

		// The title is "train_units", or "train_vehicles" for a DEObject_Scrapyard. While units
		// are queued it gets used/capacity appended; for example, capacityUsed 3 and capacity 10
		// add " 3/10".
		window.AddHandler((a)=> {
			string windowTitle = UIText.Get("train_units");
			if(currentlySelectedProducer is DEObject_Scrapyard) {
				windowTitle = UIText.Get("train_vehicles");
			}

			if(currentlySelectedProducer != null && currentlySelectedProducer.capacityUsed > 0) {
				windowTitle += " " + currentlySelectedProducer.capacityUsed + "/" + currentlySelectedProducer.spreadsheet.capacity;
			}
							
			PopupWindows.SetTitle(window, windowTitle);

			return true;
		});

		window.FindControl<UIControl_Grid>("queueGrid",true).AddHandler(new UIHandler_TrainingQueue());
		
		
	}

	/// <summary>
	/// Walks the home town's objects by index, starting at index 0, and remembers the last producer
	/// passed. It selects that producer when it reaches the current one. Example: producers at 2, 5
	/// and 8, current 5, direction +1: index 2 is remembered, and at 5 producer 2 is selected. If
	/// the current producer is 2, it is only remembered on the first pass. The walk then wraps past
	/// 8 and selects 8.
	/// </summary>
	static void SelectNextUnitProducer(int direction) {
		int index = 0;
		DEObject_UnitProducer firstUnitProducer = null;

		while(currentlySelectedProducer != null) {
			// Objects that are not unit producers become null here and are passed over.
			DEObject_UnitProducer candidateProducer = Game.lastKnownHomeTown.GetObjectByIndex(index) as DEObject_UnitProducer;


			if(candidateProducer == currentlySelectedProducer && firstUnitProducer != null) {
				Input_StructureMovement.SelectStructure(firstUnitProducer);
				break;
			} 
			else {
				if(candidateProducer != null) {
					firstUnitProducer = candidateProducer;
				}

				// The index wraps both ways: past the end it goes to 0, and below 0 it goes to the
				// last object.
				index += direction;
				if(index >= Game.lastKnownHomeTown.ObjectCount()) {
					index = 0;
				}

				if(index < 0) {
					index = Game.lastKnownHomeTown.ObjectCount() - 1;
				}
			}
		}
	}

    /// <summary>
    /// Returns null and logs an error when the factory cannot create the type. Otherwise the card
    /// shows the unit at its researched tech level, with the cost that level gives.
    /// </summary>
    public static UIControl_Container CreateTrainUnitButton(string objectTypeId)
    {
        DEObject obj = DEObjectFactory.Create(objectTypeId);

        if(obj == null)
        {
            DEDebug.LogError("Unable to create button for object with type id=" + objectTypeId);
            return null;
        }

        obj.level = 1;


        // The level is overwritten with the research tech level from the current GameScreen_Town's
        // world. That level drives the name label, the cost and the info popup.
        obj.level = DEObject_ResearchFacility.GetTechLevel(objectTypeId, (Game.currentScreen as GameScreen_Town).world);

        DECurrencyAmount cost = DEObject.GetCost(obj);

		UIControl_Container button = CreateCardButton("card_character",obj.spreadsheet.niceName,UIText.Get("level") + " " + obj.level,
                cost.amount.ToString(),string.Empty,
				cost.iconName_Horizontal,
                PopupWindows.CreateUnitIconDrawCall(obj),new UIControlHandler_Delegate(null,
                    delegate(UIControl c) {
                        
						// The currency offer wraps the training action.
						// TrainUnitButtonClickHandler runs only when the offer calls back.
						PopupWindows.DoActionWithCurrencyOffer(Game.lastKnownHomeTown,cost,
							delegate() { 
							TrainUnitButtonClickHandler(objectTypeId);
                            },"trainUnit"
							
						);
                    }));


		SetupButtonDimensions(button);
        SetupButtonScaler(button);

		button.FindControl<UIControl_Button>(true).MakeInfoUnique();
		button.FindControl<UIControl_Button>(true).info.autoRepeat = true;
		button.FindControl<UIControl_Button>(true).info.incrementalAutoRepeat = true;

        // A card is enabled only while the selected producer can produce this type. EnableButton
        // and DisableButton are called only on a change of state, and text_topleft shows only
        // while the card is disabled.
        button.AddHandler((a)=> {
            bool shouldBeEnabled = false;
			if(currentlySelectedProducer != null && currentlySelectedProducer.CanProduceUnit(objectTypeId)) {
                shouldBeEnabled= true;
            }

			if(!button.FindControl<UIControl_Button>(true).enabled && shouldBeEnabled) {
				UIGroup.EnableButton(button);
			}

			if(button.FindControl<UIControl_Button>(true).enabled && !shouldBeEnabled) {
				UIGroup.DisableButton(button);
			}

			button.FindControl<UIControl_Label>("text_topleft",true).visible = !shouldBeEnabled;

            return true;
        });

        // The henchman icon is opaque white only when the unit is blocked without the protector's
        // henchman but the henchman unlocks it. Otherwise it is fully transparent.
        button.FindControl<UIControl_DrawCall>("henchmanUnlockedIcon",true).AddHandler(delegate(UIControl owner) {
            bool shouldBeEnabled = false;
            if(PopupWindow_Train.currentlySelectedProducer != null 
                && !PopupWindow_Train.currentlySelectedProducer.CanProduceUnitIgnoreProtectorsHenchman(objectTypeId) 
                && PopupWindow_Train.currentlySelectedProducer.ProtectorsHenchmanUnlocksUnit(objectTypeId)) {
                shouldBeEnabled= true;
            }


            // The alpha checks make the color change only when the icon switches state.
            if(shouldBeEnabled && (owner as UIControl_DrawCall).uniqueMaterial.color.a != 1) {
                (owner as UIControl_DrawCall).uniqueMaterial.color = Color.white;
            }
            if(!shouldBeEnabled && (owner as UIControl_DrawCall).uniqueMaterial.color.a != 0) {
                (owner as UIControl_DrawCall).uniqueMaterial.color = new Color(0,0,0,0);
            }
            return true;
        });

        AddHandlerToInfoButton(button,()=>PopupWindows.DisplayInfoPopUp(obj));

        // The card id is the type id plus "_TrainButton", for example "x_TrainButton" for type
        // "x".
        button.MakeInfoUnique().id =  obj.objectTypeId + "_TrainButton";
        return button;
    }

    static void TrainUnitButtonClickHandler(string objectTypeId) {
		// Reads the selection the same way currentlySelectedProducer does. It logs an error and
		// sends nothing if no producer is selected.
		DEObject_UnitProducer currentProducer = Input_StructureMovement.GetSelectedStructures().Count > 0 ? Input_StructureMovement.GetSelectedStructures()[0] as DEObject_UnitProducer : null ;

		if(currentProducer == null) {
            DEDebug.LogError("A training camp is not selected.");
            return;
        }

        DEObjectData sendData = new DEObjectData();
        sendData.SetString("id","train");
        sendData.SetInt("objectId",currentProducer.id);
        sendData.SetString("objectTypeId",objectTypeId);

        // The send result is ignored here, so no sound plays on training.
        GameScreen_Town_Home.sendMessageFunc(sendData,false);
    }
}
