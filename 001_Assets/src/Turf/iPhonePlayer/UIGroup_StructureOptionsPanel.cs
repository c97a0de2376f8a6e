/*
 * Builds and maintains the floating menu of action buttons for the town structure the player has
 * selected. RepopulateMenu takes the first selected structure, fades out any earlier panel,
 * creates a new container and asks a long series of Create* factories for buttons. Each factory
 * returns null when its action does not apply, and AddToGrid places and counts only the buttons
 * that are not null. ShouldBeVisible combines shared UIGroupState flags with the current
 * selection, and Update rebuilds the menu when the selection moves to a different structure. Many
 * buttons carry delegate handlers that grey them out through SetButtonEnabled or call
 * RepopulateMenu again once the state they watch changes.
 */
using System;
using System.Collections.Generic;
using Priralin;

public class UIGroup_StructureOptionsPanel : UIGroup
{
	/// <summary>
	/// Structure the current buttons were built for. It is the first entry of the selection at the
	/// last rebuild, and null when nothing was selected then or the panel is hidden.
	/// </summary>
	protected DEObject_Structure currentStructure;
	/// <summary>
	/// Root control of the menu that is currently live. A retired panel is detached from this field
	/// as soon as its fade-out starts, so a non-null value always means a live menu.
	/// </summary>
	protected UIControl_Container currentPanel;
	/// <summary>
	/// Time.frameCount of the most recent ShouldBeVisible call that returned false. It is used to
	/// hold the panel back for a few frames after it becomes allowed again.
	/// </summary>
	private int lastInvisibleFrame;

	public UIGroup_StructureOptionsPanel()
	{
		
	}
	
	/// <summary>
	/// Tears the panel down at once with RemoveFromTree, without the fade-out that Hide and
	/// RepopulateMenu use.
	/// </summary>
	public override void Shutdown()
	{
		if(currentPanel != null)
		{
			currentPanel.RemoveFromTree();
		}
		currentStructure = null;
	}
	
	/// <summary>
	/// Decides whether the group may be shown. It requires no blocking window flag, permission for
	/// the options bar and at least one selected structure, and it also waits out a short frame
	/// delay.
	/// </summary>
	public override bool ShouldBeVisible()
	{
	    // Every blocking flag in UIGroupState must be clear, allowOptionsBar must be set, and the
	    // selection must be non-empty. Any other window that sets one of these flags therefore
	    // hides this panel.
	    bool shouldBeVisible = !(UIGroupState.popUpWindowOpen) && 
	                             !(UIGroupState.chatPanelOpen) && 
	                             !(UIGroupState.fullScreenUIOpen)&& 
	                             !(UIGroupState.populateBuildingPanelOpen) &&
	                             !(UIGroupState.allianceWindow) &&
	                             !(UIGroupState.leaderboardWindow) &&
	                             !(UIGroupState.trainWindow) &&
	                             !(UIGroupState.shopWindow) &&
	                             !(UIGroupState.researchWindow) &&
	                             !(UIGroupState.selectBossWindow) &&
	                             UIGroupState.allowOptionsBar && 
	                             !(UIGroupState.rewardsScreen) && 
	                             Input_StructureMovement.GetSelectedStructures().Count > 0;
	    
	    // Debounce: the panel shows only after more than two frames in a row have qualified. For
	    // example, if the check fails at frame 100, frames 101 and 102 give 1 and 2 and return
	    // false, and frame 103 gives 3 and returns true.
	    if (shouldBeVisible)
	    {
	        int framesSinceLastInvisible = UnityEngine.Time.frameCount - this.lastInvisibleFrame;
	        return framesSinceLastInvisible > 2;
	    }
	    else
	    {
	        // Each failing frame restarts the delay, so a flag that flickers on for a single frame
	        // pushes the panel's appearance back again.
	        this.lastInvisibleFrame = UnityEngine.Time.frameCount;
	        return false;
	    }
	}
	
	/// <summary>
	/// Visibility here means that a panel control exists, which is separate from whether
	/// ShouldBeVisible currently allows one.
	/// </summary>
	public override bool IsVisible()
	{
		return currentPanel != null;
	}
	
	public override void Update()
	{
		base.Update();

		// Rebuilds when the selection no longer contains the structure the buttons were made for.
		// This covers selecting a different building and, because Contains(null) fails on a list
		// of structures, a panel that was built while currentStructure was null.
		if(ShouldBeVisible() && !Input_StructureMovement.GetSelectedStructures().Contains(currentStructure))
		{
			RepopulateMenu();
		}
	}
	
	public override void Show()
	{
		base.Show();
		// The menu is rebuilt on every Show, so the buttons reflect the structure's state at the
		// moment the panel appears.
		RepopulateMenu();
	}
	
	public override void Hide()
	{
		if(currentPanel != null)
		{
			// Click handlers are stripped first so the fading panel cannot trigger actions while
			// it disappears.
			currentPanel.RemoveHandlersOfTypeRecursively<UIButtonClickHandler>();
			// The old panel is handed to a fade-out handler instead of being removed at once. Then
			// the field is cleared so later code treats the menu as gone.
			currentPanel.AddHandler(new UIHandler_FadeOutSubtreeAndDie());
			currentPanel = null;
		}
		currentStructure = null;
		// Resets the shared button count so anything reading UIGroupState sees zero buttons while
		// the panel is hidden.
		UIGroupState.structureOptionsPanelButtonCount = 0;

		base.Hide();
	}
	
	/// <summary>
	/// Rebuilds the whole menu from scratch for the first selected structure. It is called on Show,
	/// from Update when the selection changes, and from many button handlers after their action may
	/// have changed which buttons apply.
	/// </summary>
	public virtual void RepopulateMenu()
	{
		// The count is reset before anything else, so it stays 0 if no structure is selected and
		// no panel is built.
		UIGroupState.structureOptionsPanelButtonCount = 0;

		// Only the first selected structure drives the buttons, although some handlers (finish
		// training, finish research) act on every selected structure.
		currentStructure = Input_StructureMovement.GetSelectedStructures().Count > 0 ? Input_StructureMovement.GetSelectedStructures()[0] : null;

		// destroy old panel
		if(currentPanel != null)
		{
			// Same retirement sequence as Hide: disable clicks, fade the old panel out, drop the
			// reference. A new panel can then be built without two live menus at once.
			currentPanel.RemoveHandlersOfTypeRecursively<UIButtonClickHandler>();
			currentPanel.AddHandler(new UIHandler_FadeOutSubtreeAndDie());
			currentPanel = null;
		}

		// With no selected structure the method ends here, leaving currentPanel null so IsVisible
		// reports false.
		if(currentStructure != null)
		{
			// create a new one
			currentPanel = UISystem.CreateControl<UIControl_Container>("structureOptionsPanel");
			// The "structureOptionsPanel" template may be a grid itself or contain one. The root
			// is used directly when it is a grid, and otherwise the first grid found inside it is
			// used.
			UIControl_Grid grid = currentPanel as UIControl_Grid;
			if(grid == null)
			{
				grid = currentPanel.FindControl<UIControl_Grid>();
			}

			// The name label is optional in the template, so every use of it is guarded by the
			// null check.
			UIControl_Label structureNameLabel = currentPanel.FindControl<UIControl_Label>("structureName");
			if(structureNameLabel != null)
			{
				// The name is shown only for a single selection. With several structures selected
				// the label is removed from the tree instead of being left empty.
				if(Input_StructureMovement.GetSelectedStructures().Count == 1)
				{
					// Falls back to the raw objectTypeId when the spreadsheet has no display name.
					string structureName = currentStructure.spreadsheet.niceName != null ? currentStructure.spreadsheet.niceName : currentStructure.objectTypeId;
					// A level suffix is added only for structures with more than one level that
					// have reached level 1. For example, maxLevel 10 and level 3 gives the name
					// plus a space, the localized "level" text, a space and "3". With maxLevel 1
					// or level 0 nothing is appended.
					structureName += currentStructure.spreadsheet.maxLevel > 1 && currentStructure.level > 0 ? (" " + UIText.Get("level") + " " + (currentStructure.level+(currentStructure.upgrading && currentStructure.level == 0 ? 1 : 0))) : "";
					// A structure rendered as cloaked overrides the whole name with the localized
					// "unknown" text, so the level does not leak either.
					if(RenderObject_Structure.ShouldRenderCloakedVersion(currentStructure)) structureName = UIText.Get("unknown");
					structureNameLabel.text = structureName;
				}
				else
				{
					structureNameLabel.RemoveFromTree();
				}
			}
			
			// Counts buttons actually placed. AddToGrid returns 1 for a placed control and 0 for a
			// null one, so inapplicable factories add nothing.
			int buttonCount = 0;
			// The home town gets the full action set. Any other screen, such as visiting another
			// town, only gets the info, henchman, remote party, remote cloak, remote cloak-all and
			// inventory buttons built in the else branch.
			if(Game.currentScreen is GameScreen_Town_Home)
			{
				buttonCount += AddToGrid(grid, CreateInfoButton(currentStructure));
				buttonCount += AddToGrid(grid, CreateCollectVaultContentsButton(currentStructure));
				buttonCount += AddToGrid(grid, CreateHenchmanButton(currentStructure));
				buttonCount += AddToGrid(grid, CreateUpgradeButton(currentStructure));
				// One upgrade button is requested per upgradable item, using its index.
				// CreateUpgradeUpgradableItemButton drops the indexes with no next level.
				int upgradableItemsCount = currentStructure.upgradableItems != null ? currentStructure.upgradableItems.Count() : 0;
				// The order of these AddToGrid calls is the left-to-right or top-to-bottom order
				// of the buttons in the grid. Reordering the calls reorders the menu.
				for(int i = 0; i < upgradableItemsCount; i++)
				{
					buttonCount += AddToGrid(grid, CreateUpgradeUpgradableItemButton(currentStructure, i));
				}
				buttonCount += AddToGrid(grid, CreateCollectButton(currentStructure));
				buttonCount += AddToGrid(grid, CreateTrainButton(currentStructure));
				buttonCount += AddToGrid(grid, CreateResearchButton(currentStructure));
				buttonCount += AddToGrid(grid, CreateFinishUpgradeNowButton(currentStructure));
				buttonCount += AddToGrid(grid, CreateUseSpeedupOnUpgradeButton(currentStructure));
				buttonCount += AddToGrid(grid, CreateFinishTrainingNowButton(currentStructure));
				buttonCount += AddToGrid(grid, CreateUseSpeedupOnTrainingButton(currentStructure));
				buttonCount += AddToGrid(grid, CreateFinishResearchNowButton(currentStructure));
				buttonCount += AddToGrid(grid, CreateUseSpeedupOnResearchButton(currentStructure));
				buttonCount += AddToGrid(grid, CreateAlliancesButton(currentStructure));
				buttonCount += AddToGrid(grid, CreateRemoveButton(currentStructure));
				buttonCount += AddToGrid(grid, CreatePopulateMenu(currentStructure));
				buttonCount += AddToGrid(grid, CreateEmptyMenu(currentStructure));
				buttonCount += AddToGrid(grid, CreateRequestTroopsButton(currentStructure));
				buttonCount += AddToGrid(grid, CreateRearmButton(currentStructure));
				buttonCount += AddToGrid(grid, CreateRearmAllButton(currentStructure));
				buttonCount += AddToGrid(grid, CreateSelectMultipleVerticalButton(currentStructure));
				buttonCount += AddToGrid(grid, CreateSelectMultipleHorizontalButton(currentStructure));
				buttonCount += AddToGrid(grid, CreateFinishRearmingNowButton(currentStructure, this));
				buttonCount += AddToGrid(grid, CreateRearmMissileButton(currentStructure, this, forClusterBomb: false));
				buttonCount += AddToGrid(grid, CreateRearmMissileButton(currentStructure, this, forClusterBomb: true));
				buttonCount += AddToGrid(grid, CreateThrowPartyButton(currentStructure, this));
				buttonCount += AddToGrid(grid, CreateThrowPartyWithTicketButton(currentStructure, this));
				buttonCount += AddToGrid(grid, CreateCloakButton(currentStructure, this));
				buttonCount += AddToGrid(grid, CreateCloakAllButton(currentStructure, this));
				buttonCount += AddToGrid(grid, CreateCloakWithItemButton(currentStructure, this));
				buttonCount += AddToGrid(grid, CreateInventoryButton(currentStructure));

				// Mansions get one regeneration button per hero item type. CreateOneOfEachType
				// supplies every item type, and only the ones that are DEItem_Hero are passed on.
				if (currentStructure is DEObject_Mansion)
				{
					List<DEItem> itemTypes = DEItem.CreateOneOfEachType();
					for(int i = 0; i < itemTypes.Count; i++)
					{
						if(itemTypes[i] is DEItem_Hero)
						{
							buttonCount += AddToGrid(grid, CreateHeroRegenerationButton(currentStructure, itemTypes[i].itemTypeId, this));
						}
					}
				}
			}
			else
			{
				buttonCount += AddToGrid(grid, CreateInfoButton(currentStructure));
				buttonCount += AddToGrid(grid, CreateHenchmanButton(currentStructure));
				buttonCount += AddToGrid(grid, CreateThrowPartyOnAnotherTownButton(currentStructure, this));
				buttonCount += AddToGrid(grid, CreateCloakOnAnotherTownButton(currentStructure, this));
				buttonCount += AddToGrid(grid, CreateCloakAllOnAnotherTownButton(currentStructure, this));
				buttonCount += AddToGrid(grid, CreateInventoryButton(currentStructure));
			}
			// Publishes the final number of placed buttons through shared UIGroupState once all
			// factories have run.
			UIGroupState.structureOptionsPanelButtonCount = buttonCount;
			
			// The panel is attached to the safe area only after it has been fully populated.
			Game.uiSafeArea.Add<UIControl_Container>(currentPanel);
		}
	}
	
	/// <summary>
	/// Appends a control to the grid and reports whether it did. A padding control goes before
	/// every control except the first, so three buttons give button, pad, button, pad, button.
	/// </summary>
	public static int AddToGrid(UIControl_Grid grid, UIControl control)
	{
		// Factories return null when their action does not apply. Null controls are skipped and
		// count as 0.
		if(control == null) return 0;
		
		if(grid.ChildCount() > 0)
		{
			grid.Add(UISystem.CreateControl("smallPadding"));
		}
		grid.Add(control);
		return 1;
	}
	
	/// <summary>
	/// Info button: shown only for a single selection and opens the structure's info popup.
	/// </summary>
	public static UIControl CreateInfoButton(DEObject_Structure structure)
	{
        if (structure == null || Input_StructureMovement.GetSelectedStructures().Count > 1)
        {
            return null;
        }

		UIControlHandler handlerInfo = new UIButtonClickHandler_Delegate(() =>
			{
				// ownerVersion is decided at click time. It is false only while visiting a town,
				// and an A/B flag or the forceShowInventory player preference set to 1 forces it
				// back to true.
				bool ownerVersion = !(Game.currentScreenId == GameScreenId.Town_Visit);
				if (DEABTestManager.GetBoolValue(Game.lastKnownHomeTown.worldId, "show_equipped_items", false) ||
                    UnityEngine.PlayerPrefs.GetInt("forceShowInventory") == 1)
				{
				    ownerVersion = true;
				}

				PopupWindows.DisplayInfoPopUp(structure, ownerVersion);
			}
		);
        // The label reads "options" instead of "info" when the structure has item slots.
        UIControl_Container retv = CreateIconButton(structure.itemSlots > 0 ? UIText.Get("options") : UIText.Get("info"), null, "icon_info", null, handlerInfo, UnityEngine.Color.white, false);

        // Cloaked structures get a greyed, non-clickable info button unless the forceShowInventory
        // preference is set to 1.
        if (RenderObject_Structure.ShouldRenderCloakedVersion(structure) && UnityEngine.PlayerPrefs.GetInt("forceShowInventory") != 1)
        {
            // wasEnabled starts as true so that SetButtonEnabled sees a change to false and
            // actually applies the disabled look.
            bool wasEnabled = true;
            SetButtonEnabled(retv, false, ref wasEnabled);
        }

        return retv;
	}

	/// <summary>
	/// Offers to finish a missile silo's rearm at once for a price. It is built only for a silo
	/// that is rearming, is not upgrading and has housing space left.
	/// </summary>
	public static UIControl_Container CreateFinishRearmingNowButton(DEObject_Structure structure, UIGroup_StructureOptionsPanel panel)
	{
		DEObject_MissileSilo silo = structure as DEObject_MissileSilo;
        if (silo == null || silo.GetHousingSpaceLeft() == 0 || !silo.isRearming || silo.upgrading)
		{
			return null;
		}

        // The price is taken once when the button is built and is also the amount passed to the
        // currency offer.
        DECurrencyAmount cost = silo.CalcCostToRearmNow();
        return CreateIconButton(UIText.Get("acquire_now"), cost.amount.ToString(), "icon_speedup", cost.iconName, new UIButtonClickHandler_Delegate(() =>
        {
            PopupWindows.DoActionWithCurrencyOffer(Game.lastKnownHomeTown, cost, () =>
            {
                DEObjectData messageData = new DEObjectData();
                messageData.SetString("id", "rearm_now");
                messageData.SetInt("objectId", structure.id);
                // The sound plays only when sendMessageFunc reports success.
                if (GameScreen_Town_Home.sendMessageFunc(messageData, false))
                {
                    AudioManager.Play("ui_rearm_missile_silo");
                }
            }, "Acquire Missile");
            // RepopulateMenu runs right after the offer is started, outside its completion
            // callback, so the menu is rebuilt whether or not the purchase goes through.
            panel.RepopulateMenu();
        }), UnityEngine.Color.red);
	}

    /// <summary>
    /// Builds either the regular missile rearm button or, with forClusterBomb set, the cluster bomb
    /// variant. Each has its own label, icon and atlas.
    /// </summary>
    public static UIControl_Container CreateRearmMissileButton(DEObject_Structure structure, UIGroup_StructureOptionsPanel panel, bool forClusterBomb)
    {
        DEObject_MissileSilo silo = structure as DEObject_MissileSilo;
        // Hidden for non-silos, full silos, silos already rearming and upgrading silos. The
        // cluster bomb variant also needs upgradable item 0 to be above level 0.
        if (silo == null || silo.GetHousingSpaceLeft() == 0 || silo.isRearming || silo.upgrading || (forClusterBomb && (structure.upgradableItems == null || structure.upgradableItems.GetCurrentLevel(0) <= 0)))
        {
            return null;
        }

        // The cluster bomb price comes from upgradable item 0, property 1. The regular missile
        // uses the silo's own rearm cost.
        DECurrencyAmount cost = forClusterBomb && silo.upgradableItems != null ? silo.upgradableItems.GetPropertyCurrencyValue(0, 1, false) : silo.CalcCostToRearm();

        return CreateIconButton(UIText.Get(forClusterBomb ? "cluster_bomb" : "mini_nuke"), cost.amount.ToString(), forClusterBomb ? "clusterbomb_icon" : "icon_rearm_missile_silo", cost.iconName, new UIButtonClickHandler_Delegate(() =>
        {
            PopupWindows.DoActionWithCurrencyOffer(Game.lastKnownHomeTown, cost, () =>
            {
                DEObjectData messageData = new DEObjectData();
                messageData.SetString("id", "rearm_silo");
                messageData.SetInt("objectId", structure.id);
                // The flag tells the receiver which munition to load. Both variants otherwise send
                // the same "rearm_silo" message.
                messageData.SetBool("forClusterBomb", forClusterBomb);
                if (GameScreen_Town_Home.sendMessageFunc(messageData, false))
                {
                    AudioManager.Play("ui_rearm_missile_silo");
                }
            }, "Acquire Missile");
            panel.RepopulateMenu();
        }), UnityEngine.Color.red, forClusterBomb ? "unitConceptsAtlas" : "unitConcepts1Atlas");
    }

	/// <summary>
	/// Party button for a building in another player's town. The shared builder halves the price on
	/// the visit screen, and this action charges the visiting player and sends a server request.
	/// </summary>
	public static UIControl_Container CreateThrowPartyOnAnotherTownButton(DEObject_Structure structure, UIGroup_StructureOptionsPanel panel)
	{
        // Needs a world, a known home town, a structure with non-zero hit points and a network
        // connection. The action below reads building.world and Game.lastKnownHomeTown.
        if (structure == null || structure.world == null || Game.lastKnownHomeTown == null || structure.hitPoints == 0f || !structure.IsConnectedToNetwork())
        {
            return null;
        }
		return _CreateThrowPartyButton(structure, panel, (DEObject_UnitStorage building, DECurrencyAmount partyCost) =>
		    {
		        // Currency is deducted locally before the request is sent. If the deduction fails,
		        // no request is made and the "need more" popup is shown instead.
		        if (Game.lastKnownHomeTown.DeductCurrency(partyCost, "throw_party", "another_city"))
		        {
		            DEServerRequest request = new DEServerRequest();
		            request.SetString("action", "throw_remote_party");
		            request.SetString("id", "throw_remote_party");
		            // targetGameStateId identifies the visited town's world, and objectId the
		            // building within it.
		            request.SetInt("targetGameStateId", building.world.worldId);
		            request.SetInt("objectId", building.id);
		            request.SetString("actorName", Game.lastKnownHomeTown.playerName);
					request.SetResponseCallback(responseData =>
			           {
			               if(responseData.GetString("status") == "OK")
			               {
			                   // The party starts locally only after the server answers with
			                   // status "OK". Any other status reports a failure message.
			                   building.StartParty();
			               }
			               else
			               {
			                   UserMessages.ReportId("sorry_couldnt_start_party");
			               }
			           });
		            Game.serverConnection.Enqueue(request);
		            // Clears the current structure action and selection, which hides this panel
		            // through ShouldBeVisible.
		            Input_StructureMovement.CancelStructureActions();
		            Input_StructureMovement.SelectStructure((DEObject_Structure)null, false);
		        }
		        else
		        {
		            PopupWindows.DisplayConfirmPopUp(UIText.Get("info"), UIText.Get("party_you_need_more_moolah"), null, 60, 60, "okay_exclamation", null);
		        }
		    }
		);
	}

	/// <summary>
	/// Cloak button for a structure in another town. The shared builder requires enough currency up
	/// front, and this action sends a server request and then charges the home town.
	/// </summary>
	public static UIControl_Container CreateCloakOnAnotherTownButton(DEObject_Structure structure, UIGroup_StructureOptionsPanel panel)
	{
		Action<DECurrencyAmount> cloakStructureAction = (DECurrencyAmount cost) =>
		    {
		        DEServerRequest request = new DEServerRequest();
		        request.SetString("action", "cloak_remote_structure");
		        request.SetString("id", "cloak_remote_structure");
		        request.SetInt("targetGameStateId", structure.world.worldId);
		        request.SetInt("objectId", structure.id);
		        request.SetString("actorName", Game.lastKnownHomeTown.playerName);
				request.SetResponseCallback(responseData =>
				    {
				        if(responseData.GetString("status") == "OK")
				        {
				            structure.Cloak();
				        }
				        else
				        {
				            UserMessages.ReportId("sorry_couldnt_cloak");
				        }
				    }
			    );
		        // The request is queued and the cost is deducted straight after, without waiting
		        // for the server's reply. The local Cloak call happens only on an "OK" response.
		        Game.serverConnection.Enqueue(request);
		        Input_StructureMovement.CancelStructureActions();
		        if(Game.lastKnownHomeTown != null)
		        {
		            Game.lastKnownHomeTown.DeductCurrency(cost, "cloak_remote", "cloak_remote");
		        }
		    };

        return _CreateCloakButton(structure, panel, cloakStructureAction);
	}

    /// <summary>
    /// Home-town cloak: sends a "cloak" message for the structure. The action ignores the cost
    /// argument it receives.
    /// </summary>
    public static UIControl_Container CreateCloakButton(DEObject_Structure structure, UIGroup_StructureOptionsPanel panel)
    {
        Action<DECurrencyAmount> cloakStructureAction = (DECurrencyAmount cost) =>
        {
            DEObjectData messageData = new DEObjectData();
            messageData.SetString("id", "cloak");
            messageData.SetInt("objectId", structure.id);
            GameScreen_Town_Home.sendMessageFunc(messageData, false);
        };

        return _CreateCloakButton(structure, panel, cloakStructureAction);
    }

    /// <summary>
    /// Shared builder for the two single-structure cloak buttons. It sets the price, the enablement
    /// and the click chain, and the caller supplies only the final action.
    /// </summary>
    public static UIControl_Container _CreateCloakButton(DEObject_Structure structure, UIGroup_StructureOptionsPanel panel, Action<DECurrencyAmount> cloakStructureAction)
    {
        // Structures that cannot be cloaked or have no hit points left get no button.
        if (structure == null || !structure.isCloakable || structure.hitPoints <= 0f)
        {
            return null;
        }

        // The price comes from a settings string parsed into a currency amount.
        DECurrencyAmount cost = DECurrencyAmount.FromString(DE.settings.cloaking_SingleStructureCost);

        // Off the home screen the button is hidden entirely when the home town cannot afford it.
        // On the home screen it stays and the currency offer deals with the shortfall.
        if (Game.currentScreenId != GameScreenId.Town_Home && Game.lastKnownHomeTown != null && !Game.lastKnownHomeTown.HasCurrencyAmount(cost))
        {
            return null;
        }

        bool wasEnabled = true;
        // The handler keeps the button enabled only while the structure is not cloaked, and it
        // returns true.
        UIControl_Container retv = CreateIconButton(UIText.Get("cloak"), cost.amount.ToString(), "icon_cloak", cost.iconName, new UIControlHandler_Delegate(c =>
                {
                    SetButtonEnabled(c as UIControl_Container, !structure.isCloaked, ref wasEnabled);
                    return true;
                },
                c => PopupWindows.DisplayDismissableTipPopUp("cloak", UIText.Get("tip"), UIText.Get("cloak_tip"), () => PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("cloak"), UIText.Get("cloak_confirm", cost.ToUIString()), () => PopupWindows.DoActionWithCurrencyOffer(Game.lastKnownHomeTown, cost, () =>
                {
                    cloakStructureAction(cost);
                    panel.RepopulateMenu();
                    ForceCloseSelectedDefensiveStructure(structure);
                }, "cloak_structure")), 81, 81, "okay_exclamation", null)
                ), UIColor.lightDarkBlue, false, "unitConcepts1Atlas");

        // While a cloak is still running when the button is built, a countdown label is drawn over
        // the button's text area.
        if (structure.cloakedTimeLeft > TimeSpan.Zero)
        {
            UIControl_DrawCall drawCall = UISystem.CreateControl<UIControl_DrawCall>("ui0DrawCall");
            UIControl_Label label = UISystem.CreateControl<UIControl_Label>("verySmallText");
            label.MakeInfoUnique();
            label.text = RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(structure.cloakedTimeLeft);
            label.info.align = "top";
            label.info.offset = "0%,10%";
            drawCall.Add(label);
            retv.FindControl<UIControl_DrawCall>("textDrawCall").Add(drawCall);
            // While time remains, the price text and currency icon are hidden and the countdown is
            // refreshed. When the cloak expires they are shown again, the label is removed and the
            // handler returns false.
            drawCall.AddHandler(c =>
            {
                if (structure.cloakedTimeLeft > TimeSpan.Zero)
                {
                    retv.FindControl<UIControl_Label>("upperText").visible = false;
                    retv.FindControl<UIControl_Sprite>("currencyIcon").visible = false;
                    label.text = RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(structure.cloakedTimeLeft);
                    label.info.SetColor(UnityEngine.Color.white);
                    label.info.dropShadowColor = "0,0,0,255";
                    return true;
                }
                else
                {
                    retv.FindControl<UIControl_Label>("upperText").visible = true;
                    retv.FindControl<UIControl_Sprite>("currencyIcon").visible = true;
                    label.RemoveFromTree();
                    return false;
                }
            });
        }
        return retv;
    }

    /// <summary>
    /// Cloak-all button for another player's town. It sends a server request for the whole target
    /// world and then charges the home town.
    /// </summary>
    public static UIControl_Container CreateCloakAllOnAnotherTownButton(DEObject_Structure structure, UIGroup_StructureOptionsPanel panel)
    {
        Action<DECurrencyAmount> cloakAllAction = (DECurrencyAmount cost) =>
		    {
		        DEServerRequest request = new DEServerRequest();
		        request.SetString("action", "cloak_all_remote_structures");
		        request.SetString("id", "cloak_all_remote_structures");
		        request.SetInt("targetGameStateId", structure.world.worldId);
		        request.SetString("actorName", Game.lastKnownHomeTown.playerName);
				request.SetResponseCallback(responseData =>
			           {
			               if(responseData.GetString("status") == "OK")
			               {
			                   // On "OK" the target world applies the cloak-all locally, with a
			                   // null message, and the player gets a confirmation naming the
			                   // town's owner.
			                   structure.world.ProcessMessage_CloakAll((DEObjectData)null, false);
			                   UserMessages.Report(UIText.Get("cloak_you_did_single", structure.world.playerName));
			               }
			               else
			               {
			                   UserMessages.ReportId("sorry_couldnt_cloak");
			               }
			           }
			    );
		        // As with the single remote cloak, the charge follows the queuing of the request
		        // and does not wait for the response.
		        Game.serverConnection.Enqueue(request);
		        Input_StructureMovement.CancelStructureActions();
		        if(Game.lastKnownHomeTown != null)
		        {
		            Game.lastKnownHomeTown.DeductCurrency(cost, "cloak_remote", "cloak_remote");
		        }
		    };

        return _CreateCloakAllButton(structure, panel, cloakAllAction);
    }

	/// <summary>
	/// Home-town cloak-all: sends a "cloak_all" message that carries no object id. The cost
	/// argument is ignored.
	/// </summary>
	public static UIControl_Container CreateCloakAllButton(DEObject_Structure structure, UIGroup_StructureOptionsPanel panel)
	{
        Action<DECurrencyAmount> cloakAllAction = (DECurrencyAmount cost) =>
		    {
		        DEObjectData messageData = new DEObjectData();
		        messageData.SetString("id", "cloak_all");
		        GameScreen_Town_Home.sendMessageFunc(messageData, false);
		    };
		
        return _CreateCloakAllButton(structure, panel, cloakAllAction);
	}

    /// <summary>
    /// Shared builder for both cloak-all buttons. The price scales with how many structures in the
    /// selected structure's world can still be cloaked.
    /// </summary>
    public static UIControl_Container _CreateCloakAllButton(DEObject_Structure structure, UIGroup_StructureOptionsPanel panel, Action<DECurrencyAmount> cloakAllAction)
    {
        if (structure == null || !structure.isCloakable || structure.hitPoints <= 0f)
        {
            return null;
        }

        // Counts structures in the world that are cloakable and not yet cloaked.
        int cloakableCount = 0;
        for (int i = 0; i < structure.world.ObjectCount(); i++)
        {
            DEObjectBase obj = structure.world.GetObjectByIndex(i);

            if ((obj as DEObject_Structure) != null && ((DEObject_Structure)obj).isCloakable && !((DEObject_Structure)obj).isCloaked)
            {
                cloakableCount += 1;
            }
        }

        // No button when nothing is left to cloak.
        if (cloakableCount <= 0)
        {
            return null;
        }

        DECurrencyAmount costOfSingle = DECurrencyAmount.FromString(DE.settings.cloaking_SingleStructureCost);
        // The total is the single-structure price times the count. For example, a single price of
        // 100 with 7 eligible structures gives 700 in the same currency.
        DECurrencyAmount cost = DECurrencyAmount.Create(costOfSingle.currencyType, costOfSingle.amount * cloakableCount);

        // The affordability rule matches the single cloak: off the home screen an unaffordable
        // total hides the button.
        if (Game.currentScreenId != GameScreenId.Town_Home && Game.lastKnownHomeTown != null && !Game.lastKnownHomeTown.HasCurrencyAmount(cost))
        {
            return null;
        }

        bool wasEnabled = true;
        return CreateIconButton(UIText.Get("cloak_all"), cost.amount.ToString(), "icon_cloak_all", cost.iconName, new UIControlHandler_Delegate(c =>
        {
            SetButtonEnabled(c as UIControl_Container, cloakableCount > 0, ref wasEnabled);
            return true;
        },
                c => PopupWindows.DisplayDismissableTipPopUp("cloak_all", UIText.Get("tip"), UIText.Get("cloak_tip"), () => PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("cloak_all"), UIText.Get("cloak_all_confirm", cost.ToUIString()), () => PopupWindows.DoActionWithCurrencyOffer(Game.lastKnownHomeTown, cost, () =>
                {
                    cloakAllAction(cost);
                    panel.RepopulateMenu();
                    ForceCloseSelectedDefensiveStructure(structure);
                }, "cloak_all")), 81, 81, "okay_exclamation", null)
                ), UIColor.lightDarkBlue, false, "unitConcepts1Atlas");
    }

    /// <summary>
    /// Hands the structure to its defensive render object. The existing inline comment gives the
    /// effect, and structures with other render object types are left alone.
    /// </summary>
    public static void ForceCloseSelectedDefensiveStructure(DEObject_Structure structure)
    {
        if (structure != null && structure.renderObject is RenderObject_DefensiveStructure)
        {
            ((RenderObject_DefensiveStructure)structure.renderObject).cloakedStructure = structure; // this causes it to close when it is cloaked
        }
    }

	/// <summary>
	/// Home-town party button. It pays through a currency offer and sends "start_party". The action
	/// uses the building's own cost and ignores the cost passed in, which on the home screen is the
	/// same unhalved amount.
	/// </summary>
	public static UIControl_Container CreateThrowPartyButton(DEObject_Structure structure, UIGroup_StructureOptionsPanel panel)
	{
		return _CreateThrowPartyButton(structure, panel, (DEObject_UnitStorage building, DECurrencyAmount partyCost) =>
                PopupWindows.DoActionWithCurrencyOffer(Game.lastKnownHomeTown, building.costToThrowParty, () =>
                    {
                        DEObjectData messageData = new DEObjectData();
                        messageData.SetString("id", "start_party");
                        messageData.SetInt("objectId", structure.id);
                        GameScreen_Town_Home.sendMessageFunc(messageData, false);
                    },
                    
                    "Start Party")
			);
	}

    /// <summary>
    /// Offers to start a party by spending a party ticket from the home inventory instead of
    /// currency. It is an instance method so a successful use can rebuild this panel.
    /// </summary>
    public UIControl_Container CreateThrowPartyWithTicketButton(DEObject_Structure structure, UIGroup_StructureOptionsPanel panel)
    {
        // Needs a unit storage building on the home screen, a ticket in the inventory, a building
        // that can throw parties and has none running, no upgrade in progress, and a network
        // connection.
        bool showThrowPartyWithTicket = structure is DEObject_UnitStorage &&
                                        Game.currentScreenId == GameScreenId.Town_Home &&
                                        Game.lastKnownHomeTown.inventory != null &&
                                        Game.lastKnownHomeTown.inventory.ContainsItemOfType<DEItem_ThrowParty>() &&
                                        ((DEObject_UnitStorage)structure).canThrowParty &&
                                        !((DEObject_UnitStorage)structure).isThereAPartyGoingOn &&
                                        !structure.upgrading && structure.IsConnectedToNetwork();

        if (!showThrowPartyWithTicket)
        {
            return null;
        }

        // Built without a click handler. The item chooser is attached to the inner button below
        // instead.
        UIControl_Container partyButton = CreateIconButton(UIText.Get("party"), null, "icon_party_ticket", null, null, new UnityEngine.Color(0.0f, 0.0f, 0.5f), false, "unitConcepts1Atlas");

        // The ticket list is taken when the menu is built and is what the chooser later displays.
        List<DEItem> tickets = Game.lastKnownHomeTown.inventory.GetSubset(item => item is DEItem_ThrowParty);

        partyButton.FindControl<UIControl_Button>().AddHandler(null, cw => PopupWindow_UseItem.Display(tickets, ticket =>
        {
            DEObjectData messageData = new DEObjectData();
            messageData.SetString("id", "use_party_ticket");
            messageData.SetInt("objectId", structure.id);
            // The chosen ticket's inventoryId and itemTypeId tell the receiver which item to
            // consume.
            messageData.SetLong("inventoryId", ticket.inventoryId);
            messageData.SetString("itemTypeId", ticket.itemTypeId);
            if (GameScreen_Town_Home.sendMessageFunc(messageData, false))
            {
                RepopulateMenu();
            }
            // All popups close after a choice whether or not the message was accepted. The menu is
            // rebuilt only on success.
            PopupWindows.CloseAllPopUpWindows();
		}), 
		(c) => {});


        return partyButton;
    }


    /// <summary>
    /// Cloak using a cloak item from the inventory. Eligibility mirrors the ticket button: home
    /// screen, an item present, a cloakable structure that is not cloaked and not upgrading.
    /// </summary>
    public UIControl_Container CreateCloakWithItemButton(DEObject_Structure structure, UIGroup_StructureOptionsPanel panel)
    {
        bool showCloakWithItem = structure != null &&
                                    Game.currentScreenId == GameScreenId.Town_Home &&
                                    Game.lastKnownHomeTown.inventory != null &&
                                    Game.lastKnownHomeTown.inventory.ContainsItemOfType<DEItem_Cloak>() &&
                                    structure.isCloakable &&
                                    !structure.isCloaked && !structure.upgrading;

        if (!showCloakWithItem)
        {
            return null;
        }

        UIControl_Container cloakWithItemButton = CreateIconButton(UIText.Get("cloak"), null, "icon_cloak", null, null, UIColor.lightDarkBlue, false, "unitConcepts1Atlas");

        List<DEItem> cloakItems = Game.lastKnownHomeTown.inventory.GetSubset(item => item is DEItem_Cloak);

        cloakWithItemButton.FindControl<UIControl_Button>().AddHandler(null, cw => PopupWindow_UseItem.Display(cloakItems, cloakItem =>
        {
            DEObjectData messageData = new DEObjectData();
            messageData.SetString("id", "cloak_with_item");
            messageData.SetInt("objectId", structure.id);
            messageData.SetLong("inventoryId", cloakItem.inventoryId);
            messageData.SetString("itemTypeId", cloakItem.itemTypeId);
            if (GameScreen_Town_Home.sendMessageFunc(messageData, false))
            {
                RepopulateMenu();
            }
            PopupWindows.CloseAllPopUpWindows();
		}), 
		(c) => {});


        return cloakWithItemButton;
    }

	/// <summary>
	/// Shared builder for both party buttons. The caller's action receives the building and the
	/// final price.
	/// </summary>
	public static UIControl_Container _CreateThrowPartyButton(DEObject_Structure structure, UIGroup_StructureOptionsPanel panel, Action<DEObject_UnitStorage, DECurrencyAmount> throwPartyAction)
	{
		DEObject_UnitStorage building = structure as DEObject_UnitStorage;
        // Parties must be enabled in settings, and the building must be a unit storage that can
        // throw parties, is not upgrading and is connected.
        if (building == null || !building.canThrowParty || building.upgrading || !(DE.settings).enableParty || !building.IsConnectedToNetwork())
		{
			return null;
		}
		
		DECurrencyAmount cost = building.costToThrowParty;

		// On the visit screen the price is halved, for example 1000 becomes 500. The halved amount
		// is what the confirm text shows and what the action receives.
		if(Game.currentScreen is GameScreen_Town_Visit)
		{
			cost = DECurrencyAmount.Create(cost.currencyType, cost.amount / 2);
		}
		
		bool wasEnabled = true;
		UIControl_Container button = CreateIconButton(UIText.Get("party"), cost.amount.ToString(), "icon_party_ticket", cost.iconName, new UIControlHandler_Delegate(c =>
		       {
		           // The button greys out while a party is already going on.
		           SetButtonEnabled(c as UIControl_Container, !building.isThereAPartyGoingOn, ref wasEnabled);
		           return true;
		       }, c => 
               	   PopupWindows.DisplayDismissableTipPopUp("throw_party", UIText.Get("tip"), UIText.Get("party_tip"), () => PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("party"), UIText.Get("party_confirm", cost.ToUIString()), () =>
                {
                    // The menu is rebuilt after the action in the confirmation callback, which
                    // reflects the party state.
                    throwPartyAction(building, cost);
                    panel.RepopulateMenu();                   
                })
            , 80, 70, "okay_exclamation", null)), new UnityEngine.Color(0.0f, 0.0f, 0.5f), false, "unitConcepts1Atlas");
		
		return button;
	}

	/// <summary>
	/// Upgrade button for the whole structure. It is shown only when one more level is possible,
	/// and greyed out when CanUpgrade says the upgrade cannot start now.
	/// </summary>
	public static UIControl CreateUpgradeButton(DEObject_Structure structure)
	{
		// upgrade* 
		if(structure == null ||	structure.hitPoints <= 0f || structure.world == null || structure is DEObject_Road || Input_StructureMovement.GetSelectedStructures().Count > 1)
		{
			return null;
		}
		
		int maxLevel = structure.spreadsheet.maxLevel;
		// A maxLevel of -1 leads to no upgrade button at all.
		if(maxLevel == -1)
		{
			return null;
		}
		
		if(structure.level >= maxLevel || structure.upgrading)
		{
			return null;
		}

		DEObject_Mansion mansion = structure.world.RetrieveFirst<DEObject_Mansion>();
		// For structures other than the mansion, the mansion sets a level cap. For example, a cap
		// of 5 means a level-5 structure gets no upgrade button.
		if(!(structure is DEObject_Mansion) && mansion != null)
		{
			int mansionLevelNeededToUpgradeNext = mansion.CalcMaxPossibleLevelForStructure(structure.objectTypeId);

			if(structure.level >= mansionLevelNeededToUpgradeNext)
			{
				return null;
			}
		}
		
		// A research facility that is busy researching cannot be offered an upgrade.
		if(structure is DEObject_ResearchFacility && ((DEObject_ResearchFacility)structure).researching)
		{
			return null;
		}

		// show the cost of the NEXT level, not the current stat of the building!
		int tempLevel = structure.level;
		// The level is bumped temporarily so GetCost prices the next level, then restored. For
		// example, level 4 is priced at 5 and put back to 4. Without the restore, the structure
		// would keep the wrong level.
		structure.level++;
		DECurrencyAmount buildCost = DEObject.GetCost(structure);
		structure.level = tempLevel;

		UIControl_Container upgradeButton = CreateIconButton(
			UIText.Get("upgrade"), buildCost.amount.ToString(), "icon_upgrade", buildCost.iconName, 
			new UIButtonClickHandler_Delegate(() =>
		    {
				PopupWindows.DisplayStructureUpgradePopUp(structure);
			}), 
			UnityEngine.Color.white, false, "unitConcepts1Atlas");

	    upgradeButton.MakeInfoUnique().id = "upgradeButton";

		// When the upgrade is not currently possible the button stays visible but disabled, so the
		// player still sees the price.
		if(!structure.CanUpgrade())
		{
			bool wasEnabled = true;
			SetButtonEnabled(upgradeButton, false, ref wasEnabled);
		}
		
		return upgradeButton;
	}

	/// <summary>
	/// Upgrade button for one upgradable item, selected by index. It has the same single-selection
	/// and structure checks as the structure upgrade, plus a next level for that item.
	/// </summary>
	public static UIControl CreateUpgradeUpgradableItemButton(DEObject_Structure structure, int itemIndex)
	{
		// upgradeItem* 
		if(structure == null ||	structure.hitPoints <= 0f || structure.world == null || structure is DEObject_Road || Input_StructureMovement.GetSelectedStructures().Count > 1 || structure.upgradableItems == null)
		{
			return null;
		}
		
		if(structure.upgrading || !structure.upgradableItems.HasNextLevel(itemIndex))
		{
			return null;
		}
		
		DECurrencyAmount buildCost = structure.upgradableItems.GetNextUpgradeCost(itemIndex);

		UIControl_Container button = CreateIconButton(
			UIText.Get(structure.upgradableItems.GetItemTitleId(itemIndex)), buildCost.amount.ToString(), "icon_upgrade", buildCost.iconName, 
			new UIButtonClickHandler_Delegate(() =>
			{
				PopupWindows.DisplayStructureUpgradePopUp(structure, itemIndex);
		    }), 
			UnityEngine.Color.white, false, "unitConcepts1Atlas");

		// Every item button gets the same id, "upgradeItemButton".
		button.MakeInfoUnique().id = "upgradeItemButton";

		// When the item cannot be upgraded yet, the button is disabled and its price text and
		// currency icon are removed rather than dimmed.
		if(!structure.upgradableItems.CanUpgradeToNextLevel(itemIndex))
		{
			bool wasEnabled = true;
			SetButtonEnabled(button, false, ref wasEnabled);
			button.FindControl<UIControl>("upperText").RemoveFromTree();
			button.FindControl<UIControl>("currencyIcon").RemoveFromTree();
		}

		return button;
	}

	/// <summary>
	/// Remove button for removable structures that are not upgrading. It shows the structure's cost
	/// and uses red text with a slight offset.
	/// </summary>
	public static UIControl CreateRemoveButton(DEObject_Structure structure)
	{
		if (!(structure is DEObject_Removable))
		{
			return null;
		}
		
		if(structure.upgrading)
		{
			return null;
		}

		DECurrencyAmount cost = DEObject.GetCost(structure);
		return CreateIconButton(UIText.Get("remove"), cost.amount.ToString(), "icon_close", cost.iconName, new UIButtonClickHandler_Upgrade(true, true), UnityEngine.Color.white, false, null, UnityEngine.Color.red, "-3%,0");
	}

	/// <summary>
	/// Opens the populate panel for a populatable structure with room for at least one more unit.
	/// Clubs qualify only when the debug preference "Debug.PopulateClubs" is 1.
	/// </summary>
	public UIControl CreatePopulateMenu(DEObject_Structure structure)
	{
		DEObject_PopulatableStructure populateStructure = structure as DEObject_PopulatableStructure;
		if(populateStructure == null || !populateStructure.HasHousingSpace(1) ||
            (populateStructure is DEObject_Club && UnityEngine.PlayerPrefs.GetInt("Debug.PopulateClubs", 0) != 1) ||
            !structure.IsConnectedToNetwork())
		{
			return null;
		}
		
		if(structure.upgrading)
		{
			return null;
		}
		
		UIControlHandler handler = new UIButtonClickHandler_Delegate(() =>
			{
				// Setting this shared flag also makes ShouldBeVisible false, so the options panel
				// hides while the populate panel is open.
				UIGroupState.populateBuildingPanelOpen = true;
			}
		);
		return CreateIconButton(UIText.Get("populate"), null, "icon_defend", null, handler, UnityEngine.Color.white, false, "unitConcepts1Atlas");
	}

	/// <summary>
	/// Disperse button: empties a populatable structure that currently houses something.
	/// </summary>
	public UIControl CreateEmptyMenu(DEObject_Structure structure)
	{
		DEObject_PopulatableStructure populatableStructure = structure as DEObject_PopulatableStructure;
		if(populatableStructure == null || populatableStructure.usedHousingSpace <= 0 || !structure.IsConnectedToNetwork())
		{
			return null;
		}
		
		if(structure.upgrading)
		{
			return null;
		}

		// The panel is captured explicitly so the click handler can rebuild it.
		UIGroup_StructureOptionsPanel panel = this;
		UIControlHandler handler = new UIButtonClickHandler_Delegate(() =>
			{
                DEObjectData messageData = new DEObjectData();
                messageData.SetString("id", "empty");
                messageData.SetInt("objectId", populatableStructure.id);
				// Whether space was left is recorded before sending, because the send may change
				// the housing figures.
				bool barracksHadMoreThanZeroHousingSpaceLeft = populatableStructure.GetHousingSpaceLeft() > 0;
                GameScreen_Town_Home.sendMessageFunc(messageData, false);
                // Rebuilds if the structure is now empty, which makes the disperse button
                // obsolete. It also rebuilds if the structure had been full, because the populate
                // button needs free space and would now appear. In any other case the existing
                // buttons stay valid.
                if (populatableStructure.usedHousingSpace == 0 || !barracksHadMoreThanZeroHousingSpaceLeft)
                {
                    panel.RepopulateMenu();
                }
			}
		);
		return CreateIconButton(UIText.Get("disperse"), null, "icon_unguard", null, handler, UnityEngine.Color.white, false, "unitConcepts1Atlas");
	}

	/// <summary>
	/// Finish-now button for an upgrade in progress. It is hidden when less than one second
	/// remains.
	/// </summary>
	public UIControl CreateFinishUpgradeNowButton(DEObject_Structure structure)
	{
		if(structure == null)
		{
			return null;
		}

		if(!structure.upgrading || structure.timeLeftToUpgrade.TotalSeconds < 1)
		{
			return null;
		}

		UIControl_Container button = CreateIconButton(
				UIText.Get("finish"), structure.ComputeRunesForFinishingUpgradeNow().ToString(), "icon_speedup", "icon_gold", 
				new UIButtonClickHandler_FinishUpgradeNow(), 
				UIColor.green
			);
		button.MakeInfoUnique().id = "finishNowButton";
		// Watches the upgrade. Once it finishes, the menu is rebuilt and the handler returns
		// false.
		button.AddHandler(
		    owner =>
		    {
		        if (!structure.upgrading)
		        {
		            this.RepopulateMenu();
		            return false;
		        }
		        return true;
		    }
		);

		return button;
	}

	/// <summary>
	/// Speed-up button for an upgrade in progress, limited to the home screen and to inventories
	/// holding at least one speedup item.
	/// </summary>
	public UIControl CreateUseSpeedupOnUpgradeButton(DEObject_Structure structure)
	{
		if(Game.currentScreenId != GameScreenId.Town_Home ||
		   Game.lastKnownHomeTown == null ||
		   Game.lastKnownHomeTown.inventory == null || 
		   structure == null)
		{
			return null;
		}

		if(!structure.upgrading || structure.timeLeftToUpgrade.TotalSeconds < 1)
		{
			return null;
		}

		List<DEItem> speedups = Game.lastKnownHomeTown.inventory.GetSubset((item) => item is DEItem_Speedup);
		if(speedups == null || speedups.Count <= 0)
		{
			return null;
		}

		UIControl_Container button = CreateIconButton(UIText.Get("speed_up"), null, "icon_speedup", null, null, UIColor.green, false, "UI0Atlas");
		button.AddHandler(owner =>
		{
			if (!structure.upgrading)
			{
				this.RepopulateMenu();
				return false;
			}
			return true;
		});

		// Picking a speedup sends "use_speedup" with the item's ids. On success a sound plays and
		// the menu is rebuilt, and popups close either way.
		button.FindControl<UIControl_Button>().AddHandler(null, cw => PopupWindow_UseItem.Display(speedups, speedup=>
		    {
				DEObjectData messageData = new DEObjectData();
				messageData.SetString("id", "use_speedup");
				messageData.SetInt("objectId", structure.id);
				messageData.SetLong("inventoryId", speedup.inventoryId);
				messageData.SetString("itemTypeId", speedup.itemTypeId);
				if (GameScreen_Town_Home.sendMessageFunc(messageData, false))
				{
					AudioManager.Play("use_speedup");
					RepopulateMenu();
				}
		        PopupWindows.CloseAllPopUpWindows();
		    }), 
		    (c) => {});
		
		return button;
	}
	
	/// <summary>
	/// Finish-training-now button. It is shown when the selected producer has a positive gold cost
	/// to finish, and the displayed price is that first structure's cost only.
	/// </summary>
	public UIControl CreateFinishTrainingNowButton(DEObject_Structure structure)
	{
		DEObject_UnitProducer producer = structure as DEObject_UnitProducer;
		if(producer == null || !structure.IsConnectedToNetwork() || structure.upgrading)
		{
			return null;
		}
		
		int goldCost = producer.CalcGoldToFinishProducingNow();
		if(goldCost <= 0)
		{
			return null;
		}
		
		UIControlHandler handleSelectMorePanel = new UIButtonClickHandler_Delegate(()=>
			{
				// Sends a finish message for every selected structure. Entries that are not unit
				// producers become null through the cast and SendFinishNowMessage skips them.
				for(int i = 0; i < Input_StructureMovement.GetSelectedStructures().Count; i++)
				{
					SendFinishNowMessage(Input_StructureMovement.GetSelectedStructures()[i] as DEObject_UnitProducer);
				}
				RepopulateMenu();
			}
		);

		UIControl_Container retv = CreateIconButton(UIText.Get("finish"), goldCost.ToString(), "icon_speedup", "icon_gold", handleSelectMorePanel, UIColor.green);

		return retv;
	}

	/// <summary>
	/// Speed-up button for unit training, on the home screen only. It needs a producer with time
	/// left on its next item.
	/// </summary>
	public UIControl CreateUseSpeedupOnTrainingButton(DEObject_Structure structure)
	{
		DEObject_UnitProducer camp = structure as DEObject_UnitProducer;
		if(Game.currentScreenId != GameScreenId.Town_Home ||
		   Game.lastKnownHomeTown == null ||
		   camp == null ||
			camp.upgrading ||
		   camp.timeLeftNextItem <= TimeSpan.Zero ||
		   !camp.IsConnectedToNetwork())
		{
			return null;
		}
		
		List<DEItem> speedups = Game.lastKnownHomeTown.inventory.GetSubset((item) => item is DEItem_Speedup);
		if(speedups == null || speedups.Count <= 0)
		{
			return null;
		}

		UIControl_Container button = CreateIconButton(UIText.Get("speed_up"), null, "icon_speedup", null, null, UIColor.green, false, "UI0Atlas");
		// Once the current item's time reaches zero, the menu is rebuilt and this handler returns
		// false.
		button.AddHandler(owner =>
		{
			if (camp.timeLeftNextItem <= TimeSpan.Zero)
			{
				this.RepopulateMenu();
				return false;
			}
			return true;
		});
		button.FindControl<UIControl_Button>().AddHandler(null, cw => PopupWindow_UseItem.Display(speedups, speedup=>
		    {
				DEObjectData messageData = new DEObjectData();
				messageData.SetString("id", "use_speedup_on_training");
				messageData.SetInt("objectId", camp.id);
				messageData.SetLong("inventoryId", speedup.inventoryId);
				messageData.SetString("itemTypeId", speedup.itemTypeId);
				if (GameScreen_Town_Home.sendMessageFunc(messageData, false))
				{
					AudioManager.Play("use_speedup");
					RepopulateMenu();
				}
		        PopupWindows.CloseAllPopUpWindows();
		    }), 
		    (c) => {});
				
		return button;
	}

	/// <summary>
	/// Sends "finishTrainingNow" for one producer. A null producer is ignored, and the gold sound
	/// plays only when the send succeeds.
	/// </summary>
	public static void SendFinishNowMessage(DEObject_UnitProducer producer)
	{
		if(producer != null)
		{
			DEObjectData messageData = new DEObjectData();
			messageData.SetString("id", "finishTrainingNow");
			messageData.SetInt("objectId", producer.id);
			if(GameScreen_Town_Home.sendMessageFunc(messageData, false))
			{
				AudioManager.Play("ui_spend_gold");
			}
		}
	}

	/// <summary>
	/// Finish-research-now button for a researching facility. The price shown is that facility's
	/// cost, but the click sends "finishResearch" for every selected structure's id.
	/// </summary>
	public UIControl CreateFinishResearchNowButton(DEObject_Structure structure)
	{
		if(structure == null || !structure.IsConnectedToNetwork())
		{
			return null;
		}

		DEObject_ResearchFacility facility = structure as DEObject_ResearchFacility;
		if(facility != null && facility.researching)
		{
			UIControlHandler handleSelectMorePanel = new UIButtonClickHandler_Delegate(()=>
			{
				for(int count = 0; count < Input_StructureMovement.GetSelectedStructures().Count; count++)
				{          
					DEObjectData messageData = new DEObjectData();
					messageData.SetString("id", "finishResearch");
					messageData.SetInt("objectId", Input_StructureMovement.GetSelectedStructures()[count].id);
					if(GameScreen_Town_Home.sendMessageFunc(messageData, false))
					{
						AudioManager.Play("ui_spend_gold");
					}		
				}
				RepopulateMenu();
			} );					
			
			return CreateIconButton(UIText.Get("finish"), facility.ComputeGoldForFinishingResearchNow().ToString(), "icon_speedup", "icon_gold", handleSelectMorePanel, UIColor.green);
		}

		return null;
	}

	/// <summary>
	/// Speed-up button for research in progress, on the home screen only. It needs a facility that
	/// is researching, is not upgrading and has research time left.
	/// </summary>
	public UIControl CreateUseSpeedupOnResearchButton(DEObject_Structure structure)
	{
		DEObject_ResearchFacility researchFacility = structure as DEObject_ResearchFacility;
		if(Game.currentScreenId != GameScreenId.Town_Home ||
		   Game.lastKnownHomeTown == null ||
		   researchFacility == null ||
		   researchFacility.upgrading ||
		   !researchFacility.researching ||
		   !researchFacility.IsConnectedToNetwork() ||
		   researchFacility.researchTimeLeft <= TimeSpan.Zero)
		{
			return null;
		}
		
		List<DEItem> speedups = Game.lastKnownHomeTown.inventory.GetSubset((item) => item is DEItem_Speedup);
		if(speedups == null || speedups.Count <= 0)
		{
			return null;
		}

		UIControl_Container button = CreateIconButton(UIText.Get("speed_up"), null, "icon_speedup", null, null, UIColor.green, false, "UI0Atlas");
		// Watches the research timer. When it runs out, the menu is rebuilt and the handler
		// returns false.
		button.AddHandler(owner =>
		{
			if (researchFacility.researchTimeLeft <= TimeSpan.Zero)
			{
				this.RepopulateMenu();
				return false;
			}
			return true;
		});
        button.FindControl<UIControl_Button>().AddHandler(null, cw => PopupWindow_UseItem.Display(speedups, speedup=>
		    {
		        DEObjectData messageData = new DEObjectData();
		        messageData.SetString("id", "use_speedup_on_research");
		        messageData.SetInt("objectId", researchFacility.id);
		        messageData.SetLong("inventoryId", speedup.inventoryId);
		        messageData.SetString("itemTypeId", speedup.itemTypeId);
		        if (GameScreen_Town_Home.sendMessageFunc(messageData, false))
		        {
					AudioManager.Play("use_speedup");
					RepopulateMenu();
				}
		        PopupWindows.CloseAllPopUpWindows();
		    }),
		    (c) => {});
				
		return button;
	}

	/// <summary>
	/// Alliance button for a club that has been built up past level 0. It opens the group view for
	/// the home town's group.
	/// </summary>
	public static UIControl CreateAlliancesButton(DEObject_Structure structure)
	{ 
		if(structure == null || structure.level == 0 || !structure.IsConnectedToNetwork())
		{
			return null;
		}
		
		DEObject_Club club = structure as DEObject_Club;
		
		if(club != null)
		{
			UIControlHandler handler = new UIButtonClickHandler_Delegate(() =>
				{
					PopupWindow_GroupView.Display(Game.lastKnownHomeTown.groupId);
				}
			);
			return CreateIconButton(UIText.Get("alliance"), null, "icon_mafia", null, handler, UnityEngine.Color.white, false, "unitConcepts1Atlas");
		}
		
		return null;
	}

	/// <summary>
	/// Opens the research window from a research facility that is not upgrading.
	/// </summary>
	public static UIControl CreateResearchButton(DEObject_Structure structure)
	{
		DEObject_ResearchFacility facility = structure as DEObject_ResearchFacility;
		if(facility == null || facility.upgrading || !structure.IsConnectedToNetwork())
		{
			return null;
		}

        UIButtonClickHandler_Delegate handler = new UIButtonClickHandler_Delegate(() =>
                {
                    PopupWindow_Research.Display();
                }
            );
		return CreateIconButton(UIText.Get("research"), string.Empty, "icon_research", null, handler, new UnityEngine.Color(0.8f, 0.8f, 1.0f), false, "unitConcepts1Atlas");
	}

	/// <summary>
	/// Henchman button for a mansion. It shows the hired henchman's own icon, or a generic icon
	/// when none is hired.
	/// </summary>
	public static UIControl CreateHenchmanButton(DEObject_Structure structure)
	{
		DEObject_Mansion mansion = structure as DEObject_Mansion;
		if(mansion == null || !structure.IsConnectedToNetwork())
		{
			return null;
		}
			
		// The henchman is looked up once when the button is built. The current screen is cast to
		// GameScreen_Town here.
		DEHenchman henchman = ((GameScreen_Town)Game.currentScreen).world.henchman;
        UIButtonClickHandler_Delegate clickHandler = new UIButtonClickHandler_Delegate(() =>
        {
			// With no henchman, the home screen opens boss selection, while another town shows an
			// info popup naming its player. With a henchman, a tip leads to the boss info popup,
			// whose second argument is true only on the home screen.
			if(henchman == null)
			{
				if (Game.currentScreen is GameScreen_Town_Home)
				{
					PopupWindow_BossSelect.Display();
				}
				else
				{
					PopupWindows.DisplayConfirmPopUp(UIText.Get("info"), UIText.Get("henchmen_none_hired", ((GameScreen_Town)Game.currentScreen).world.playerName), null, 60, 60, "okay_exclamation", null);
				}
			}
			else
			{
                PopupWindows.DisplayDismissableTipPopUp("tip_henchmen_sharing", UIText.Get("tip"), UIText.Get("hint_35"), () =>
                    PopupWindow_BossSelect.DisplayBossInfoPopUp(henchman, Game.currentScreen is GameScreen_Town_Home, false)
                , 70, 70, "okay_exclamation", null);
            }
        });

		UIControl_Container iconButton = null;
		if (henchman != null)
		{
			iconButton = CreateIconButton(UIText.Get("henchman"), string.Empty, henchman.iconSpriteId, null, clickHandler, new UnityEngine.Color(0.8f, 0.8f, 1.0f), false, "unitConceptsAtlas");
		}
		else
		{
			iconButton = CreateIconButton(UIText.Get("henchman"), string.Empty, "icon_henchman", null, clickHandler, new UnityEngine.Color(0.8f, 0.8f, 1.0f), false, "unitConcepts1Atlas");
		}
		
		iconButton.MakeInfoUnique().id = "henchmenButton";
		return iconButton;
	}

	/// <summary>
	/// Collect button for extractors that are not upgrading. Shops use the cash icon in yellow, and
	/// other extractors a reddish icon.
	/// </summary>
	public static UIControl CreateCollectButton(DEObject_Structure structure)
	{
		DEObject_Extractor extractor = structure as DEObject_Extractor;
        if (extractor == null || extractor.upgrading || !structure.IsConnectedToNetwork())
        {
			return null;
		}

		string iconId = "icon_badblue";
        UnityEngine.Color iconColor = new UnityEngine.Color(1, .5f, .5f);
		if(extractor is DEObject_Shop)
		{
			iconId = "icon_cash";
            iconColor = UnityEngine.Color.yellow;
		}

		UIButtonClickHandler_Delegate handler = new UIButtonClickHandler_Delegate(() =>
                SendCollectMessage(extractor)
            );
		
		UIControl_Container retv = CreateIconButton(UIText.Get("collect_currency"), extractor.GetCurrentStorage().ToString(), iconId, iconId, handler, iconColor);

		// only let the player collect if greater than 0
		bool wasEnabled = true;
		// Keeps the button enabled only while stored currency is above zero. wasEnabled makes
		// repeated calls with the same result do nothing.
		retv.AddHandler(c =>
		{
			SetButtonEnabled(retv, extractor.GetCurrentStorage() > 0, ref wasEnabled);
			return true;
		});
		// Keeps the price label in step with current storage. The text is assigned only when the
		// string changed.
		retv.FindControl<UIControl_Label>("upperText").AddHandler(new UIControlHandler_Delegate(c =>
			   {
				   UIControl_Label label = c as UIControl_Label;
				   string valueStr = extractor.GetCurrentStorage().ToString();
				   if(label.text != valueStr)
				   {
					   label.text = valueStr;
				   }
				   return true;
			   }));

		// The standard click sound is removed from this button.
		retv.RemoveHandlersOfTypeRecursively<UIHandler_ButtonClickSound>();
		
		return retv;
	}

	/// <summary>
	/// Vault collection button for a club on the home screen. It asks for confirmation and then
	/// sends "collect_vault_contents".
	/// </summary>
	public static UIControl CreateCollectVaultContentsButton(DEObject_Structure structure)
	{
		DEObject_Club club = structure as DEObject_Club;
		if(club == null || Game.currentScreenId != GameScreenId.Town_Home || !structure.IsConnectedToNetwork())
		{
			return null;
		}
		
		UIButtonClickHandler_Delegate handler = new UIButtonClickHandler_Delegate(() =>
			{
				PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("confirm"), UIText.Get("collect_vault_contents"), () =>
                                                               {
                                                                   DEObjectData messageData = new DEObjectData();
                                                                   messageData.SetString("id", "collect_vault_contents");
                                                                   messageData.SetInt("objectId", club.id);
                                                                   GameScreen_Town_Home.sendMessageFunc(messageData, false);
                                                               });
			}
		);
		
		UIControl_Container retv = CreateIconButton(UIText.Get("collect_currency"), string.Empty, "icon_vault", string.Empty, handler, new UnityEngine.Color(0.5f, 0.0f, 0.5f), false, "UI1Atlas");
		
		// A multi-currency breakdown of the vault is attached inside the icon draw call, offset
		// toward a corner.
		UIControl_Container indiContainer = CreateMultiCurrencyDescriptor(club.GetVaultContents());
		indiContainer.MakeInfoUnique().offset = "-1.25%ss, 1.25%ss";
		retv.FindControl<UIControl_Container>("iconDrawCall").Add(indiContainer);
		
		bool wasEnabled = true;
		// The enabled state is set once at build time from VaultHasAnyContents. It is not
		// re-evaluated while the menu stays open.
		SetButtonEnabled(retv, club.VaultHasAnyContents(), ref wasEnabled);
		
		return retv;
	}

	/// <summary>
	/// Switches a button between enabled and dimmed. wasEnabled holds the state last applied, and
	/// work happens only when the requested state differs. For example, with wasEnabled true,
	/// passing false dims the button and sets wasEnabled to false, and passing false again does
	/// nothing.
	/// </summary>
	private static void SetButtonEnabled(UIControl_Container button, bool enabled, ref bool wasEnabled)
	{
		if(button == null)
		{
			return;
		}

		if((enabled && !wasEnabled) || (!enabled && wasEnabled))
		{
			List<UIControl> controls = button.FindControls<UIControl>();
			for(int i = 0; i < controls.Count; i++)
			{
				// Each control keeps its own colour, defaulting to white, and only the alpha
				// changes.
				UnityEngine.Color origColor = controls[i].info.GetColor(UnityEngine.Color.white);
				if(enabled)
				{
					origColor.a = 1f;
				}
				else if(controls[i].id == "square_button_shadow")
				{
					origColor.a = 0f;
				}
				else
				{
					origColor.a = .5f;
				}
				controls[i].MakeInfoUnique().SetColor(origColor);
			}

			// The first inner button's enabled flag is what actually blocks clicks, so the colour
			// changes are only visual.
			button.FindControl<UIControl_Button>().enabled = enabled;
			// Label drop shadows are dimmed to alpha 50 when disabled and restored to 255.
			// DrawCallChanged is called after each change.
			button.Accept((control, depth) =>
            {
                if (control is UIControl_Label)
                {
                    control.MakeInfoUnique().dropShadowColor = "0,0,0," + (enabled ? "255" : "50");
                    control.DrawCallChanged();
                }
                return VisitResult.CONTINUE;
            });

			// Writing back through ref keeps the caller's captured local in step, so the next call
			// compares against the state just applied.
			wasEnabled = enabled;

			// Realigns the enclosing grid if there is one, otherwise the button itself.
			UIControl_Grid pGrid = button.FindParent<UIControl_Grid>();
			if(pGrid != null)
			{
				pGrid.Realign();
			}
			else
			{
				button.Realign();
			}
		}
	}

	/// <summary>
	/// Sends "collect" for the extractor. A click while storage is zero sends nothing.
	/// </summary>
	public static void SendCollectMessage(DEObject_Extractor extractor)
	{
        // only let the player collect if above 0
        if(extractor.GetCurrentStorage() == 0)
        {
            return;
        }

		DEObjectData messageData = new DEObjectData();
		messageData.SetString("id", "collect");
		messageData.SetInt("objectId", extractor.id);
		GameScreen_Town_Home.sendMessageFunc(messageData, false);
	}

	/// <summary>
	/// Train button for unit producers that are not upgrading. Scrapyards use vehicle-specific text
	/// and icon.
	/// </summary>
	public static UIControl CreateTrainButton(DEObject_Structure structure)
	{		
		DEObject_UnitProducer barracks = structure as DEObject_UnitProducer;
		if(barracks == null || barracks.upgrading || !structure.IsConnectedToNetwork())
		{
			return null;
		}

		UIButtonClickHandler_Delegate handler = new UIButtonClickHandler_Delegate(() =>
			{
				PopupWindow_Train.Display();
			}
		);

		string textId = "train_units";
		string iconId = "icon_bailout";

		if(barracks is DEObject_Scrapyard)
		{
			textId = "train_vehicles";
			iconId = "icon_order_vehicle";
		}
		
		UIControl_Container retv = CreateIconButton(UIText.Get(textId), null, iconId, null, handler, UnityEngine.Color.white, false, "unitConcepts1Atlas");

		retv.MakeInfoUnique().id = "trainButton";

		return retv;
	}

	/// <summary>
	/// Regeneration button for one hero type equipped in the mansion. It returns the first matching
	/// hero's button, or null when no hero of that type is waiting to regenerate.
	/// </summary>
	public static UIControl CreateHeroRegenerationButton(DEObject_Structure structure, string itemTypeId, UIGroup_StructureOptionsPanel panel)
	{			
		DEObject_Mansion mansion = structure as DEObject_Mansion;
		if(Game.currentScreenId != GameScreenId.Town_Home || mansion == null || mansion.upgrading || !structure.IsConnectedToNetwork())
		{
			return null;
		}

		for(int i = 0; mansion.equippedItems != null && i < mansion.equippedItems.Count(); i++)
		{
			DEItem_Hero hero = mansion.equippedItems.GetByIndex(i) as DEItem_Hero;
			// Heroes are skipped if they are of another type, are contained in the mansion, or
			// have a next regeneration time already at or before the server's current time.
			if(hero == null || hero.itemTypeId != itemTypeId || hero.StructureContainsUnit(mansion) || hero.nextRegenerationTime <= DE.serverNow)
			{
				continue;
			}

			DECurrencyAmount cost = hero.CostToRegenerateNow();
			// iconPath holds the sprite id and the atlas name separated by '@'. The part before it
			// becomes the icon, and the part after it becomes the atlas.
			string[] pathSplit = hero.iconPath.Split(new char[] {'@'});
			UIControl_Container button = CreateIconButton(null, cost.amount.ToString(), pathSplit[0],
                                                          cost.iconName_Horizontal, null, UIColor.green, false, pathSplit[1]);
			button.MakeInfoUnique().id = "regenerateButton_" + hero.itemTypeId;

			// The lower label counts down to regeneration. Once the hero is ready, the menu is
			// rebuilt and the handler returns false.
			button.FindControl<UIControl_Label>("lowerText").AddHandler(new UIControlHandler_Delegate(cw =>
				{
					((UIControl_Label)cw).text = UIText.ToStandardTimeString(hero.timeLeftToRegenerate);
					if(hero.readyToRegenerate)
					{
						panel.RepopulateMenu();
						return false;
					}
					return true;
				}
			));

			// Click asks for confirmation with the hero's title and cost, goes through the
			// currency offer, and sends "regenerate_hero" with the hero's inventory id.
			button.FindControl<UIControl_Button>().AddHandler(null, cw => PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("confirm"), UIText.Get("confirm_regenerate_hero", hero.titleText, cost.ToUIString()), () => PopupWindows.DoActionWithCurrencyOffer(Game.lastKnownHomeTown, cost, () =>
                {
                    DEObjectData messageData = new DEObjectData();
                    messageData.SetString("id", "regenerate_hero");
                    messageData.SetInt("objectId", mansion.id);
                    messageData.SetLong("inventoryId", hero.inventoryId);
                    GameScreen_Town_Home.sendMessageFunc(messageData, false);
                }, "Regenerate " + itemTypeId)), (c) => {});

			return button;
		}

		return null;
	}

	/// <summary>
	/// Inventory button for a connected mansion. It appears on the home screen, or on any screen
	/// when the forceShowInventory preference is 1.
	/// </summary>
	public static UIControl CreateInventoryButton(DEObject_Structure structure)
	{
		DEObject_Mansion mansion = structure as DEObject_Mansion;
        if ((Game.currentScreenId != GameScreenId.Town_Home && UnityEngine.PlayerPrefs.GetInt("forceShowInventory") != 1) ||
            mansion == null || !structure.IsConnectedToNetwork())
		{
			return null;
		}

		UIButtonClickHandler_Delegate handler = new UIButtonClickHandler_Delegate(() =>
			{
				PopupWindow_Inventory.Display();
			}
		);
		
		string textId = "inventory";
		string iconId = "icon_inventory";

		
		UIControl_Container retv = CreateIconButton(UIText.Get(textId), null, iconId, null, handler, UnityEngine.Color.white, false, "UI1Atlas");
		
		retv.MakeInfoUnique().id = "inventoryButton";
		
		return retv;
	}

	/// <summary>
	/// Rearm button for a single trap, shown only once the trap's hit points have dropped to zero
	/// or below.
	/// </summary>
	public UIControl CreateRearmButton(DEObject_Structure structure)
	{		
		DEObject_Trap trap = structure as DEObject_Trap;
		if(trap == null || trap.upgrading || trap.hitPoints > 0) 
		{
			return null;
		}
		
		UIButtonClickHandler_Delegate handler = new UIButtonClickHandler_Delegate(() =>
				PopupWindows.DoActionWithCurrencyOffer(structure.world, DECurrencyAmount.Create(DECurrencyType.Cash, trap.CalcCostToRearm()), () =>
				{
					if(SendRearmMessage(trap))
                    {
						RepopulateMenu();
					}
				}, "Rearm Trap")
			);
		
		return CreateIconButton(UIText.Get("rearm"), trap.CalcCostToRearm().ToString(), "icon_rearm", "icon_cash", handler, UnityEngine.Color.white, false, "unitConcepts1Atlas");
	}

	/// <summary>
	/// Rearm-all button shown on any selected trap. Its price is the sum of the rearm costs of all
	/// traps in the world.
	/// </summary>
	public UIControl CreateRearmAllButton(DEObject_Structure structure)
	{		
		if(!(structure is DEObject_Trap))
		{
			return null;
		}
		
		int totalCost = 0;
		DEObject_Trap[] allTraps = structure.world.GetObjects<DEObject_Trap>();
		for(int i = 0; allTraps != null && i < allTraps.Length; i++)
		{
			if(allTraps[i] != null)
			{
				// For example, traps costing 0, 150 and 300 give a total of 450. A total of 0
				// hides the button.
				totalCost += allTraps[i].CalcCostToRearm();
			}
		}
		
		if(totalCost <= 0)
		{
			return null;
		}
		
		UIButtonClickHandler_Delegate handler = new UIButtonClickHandler_Delegate(() =>
				PopupWindows.DoActionWithCurrencyOffer(structure.world, DECurrencyAmount.Create(DECurrencyType.Cash, totalCost), () =>
				{
					// Only traps whose current rearm cost is above zero get a message, so traps
					// that are already armed are skipped.
					for(int i = 0; allTraps != null && i < allTraps.Length; i++)
					{
						if(allTraps[i] != null && allTraps[i].CalcCostToRearm() > 0)
						{
							SendRearmMessage(allTraps[i]);
						}
					}

					RepopulateMenu();
				}, "Rearm All Traps")
			);
		
		return CreateIconButton(UIText.Get("rearm_all"), totalCost.ToString(), "icon_rearm_all", "icon_cash", handler, UnityEngine.Color.white, false, "unitConcepts1Atlas");
	}

	/// <summary>
	/// Sends "rearm" for one trap and returns whether the send succeeded. A null trap returns
	/// false.
	/// </summary>
	private static bool SendRearmMessage(DEObject_Trap trap)
	{
		if(trap != null)
		{
			DEObjectData messageData = new DEObjectData();
			messageData.SetString("id", "rearm");
			messageData.SetInt("objectId", trap.id);
			return GameScreen_Town_Home.sendMessageFunc(messageData, false);
		}

		return false;
	}

	/// <summary>
	/// Troop request button for a built, connected club with housing space left that is not
	/// upgrading.
	/// </summary>
	public static UIControl CreateRequestTroopsButton(DEObject_Structure structure)
	{
		DEObject_Club embassy = structure as DEObject_Club;
		if(embassy == null || embassy.upgrading || embassy.GetHousingSpaceLeft() == 0 || embassy.upgrading || embassy.level == 0 || !structure.IsConnectedToNetwork())
		{
			return null;
		}

		UIButtonClickHandler_Delegate handleRequest = new UIButtonClickHandler_Delegate(() =>
			{
				// Players outside any group, shown by a negative groupId, get a message and no
				// request.
				if(Game.lastKnownHomeTown.groupId < 0)
				{
					UserMessages.ReportId("request_troops_needtobelong", false);
					return;
				}
				// A positive cost to request now requires confirmation before DoTroopRequest.
				// Otherwise the request starts at once.
				if(embassy.totalCostToRequestNow > 0)
				{
					PopupWindows.DisplayConfirmPopUp(UIText.Get("request_troops_nobreak"), UIText.Get("request_troops_confirmnow", embassy.totalCostToRequestNow.ToString()), DoTroopRequest, 60, 60, "okay_exclamation", null);
				}
				else
				{
					DoTroopRequest();
				}
		});
		
		// The price label and gold icon appear only when requesting costs something.
		string labelText = embassy.totalCostToRequestNow == 0 ? null : embassy.totalCostToRequestNow.ToString();
		string iconId = labelText != null ? "icon_gold" : null;

		UIControl_Container retv = CreateIconButton(UIText.Get("request_troops"), labelText, "icon_trooprequest", iconId, handleRequest, UnityEngine.Color.white, false, "unitConcepts1Atlas");

		return retv;
	}

	/// <summary>
	/// Asks for a request message and sends it. The club is looked up again from the home town
	/// instead of coming from the button.
	/// </summary>
	private static void DoTroopRequest()
	{
		DEObject_Club embassy = Game.lastKnownHomeTown.RetrieveFirst<DEObject_Club>();
		// The last text the player used is offered as the default, falling back to the localized
		// default text when none is stored or it is empty.
		string prevText = UnityEngine.PlayerPrefs.GetString("request_troops_default_text", null);
		if(prevText == null || prevText.Length == 0)
		{
			prevText = UIText.Get("request_troops_default_text");
		}

        PopupWindows.DisplayTextEntryPopUp(UIText.Get("request_troops_nobreak"), UIText.Get("request_troops_text"), prevText, requestText =>
            {
                if (requestText == null || requestText.Length == 0)
                {
                    requestText = UIText.Get("request_troops_default_text");
                }
                // When the cost exceeds the gold on hand, the shortfall is shown. For example, a
                // cost of 50 with 20 gold shows 30.
                if (embassy.totalCostToRequestNow > Game.lastKnownHomeTown.gold)
                {
                    PopupWindows.DisplayNeedMoreGoldPopUp(embassy.totalCostToRequestNow - Game.lastKnownHomeTown.gold);
                }
                else
                {
                    DEObjectData messageData = new DEObjectData();
                    messageData.SetString("id", "request_troops");
                    messageData.SetInt("objectId", embassy.id);
                    messageData.SetString("requestText", requestText);
                    if (GameScreen_Town_Home.sendMessageFunc(messageData, false))
                    {
                        AudioManager.Play(embassy.spreadsheet.upgradeAudioId, embassy);
                    }
                    // The entered text is stored as the next default even if the send reported
                    // failure.
                    UnityEngine.PlayerPrefs.SetString("request_troops_default_text", requestText);
                }
            },
			null, 30);
	}

	/// <summary>
	/// Offers to select the run of same-type structures above and below this one. It is shown only
	/// for one selected structure that allows multiple selection, and only if the run has more than
	/// one member.
	/// </summary>
	public UIControl CreateSelectMultipleVerticalButton(DEObject_Structure structure)
	{
		if(!structure.spreadsheet.allowMultipleSelection || Input_StructureMovement.GetSelectedStructures().Count > 1)
		{
			return null;
		}

		List<DEObject_Structure> structsInVGrow = new List<DEObject_Structure>();
		// Two passes from the same start, one per direction, fill one list. The vertical pass
		// moves the flat tile index by 50 per step.
		SelectMultipleContiguous(structsInVGrow, structure, (step) => step * 50);
		SelectMultipleContiguous(structsInVGrow, structure, (step) => -step * 50);
		
		// A list holding only the start structure means there are no neighbours, so no button.
		if(structsInVGrow.Count <= 1)
		{
			return null;
		}
	
		UIButtonClickHandler_Delegate handler = new UIButtonClickHandler_Delegate(() =>
			{
				Input_StructureMovement.SelectMany(structsInVGrow);
				RepopulateMenu();
			}
		);
	

		return CreateIconButton(UIText.Get("select_multiple"), null, "icon_multipleselect_vertical", null, handler, UnityEngine.Color.white, false, "unitConcepts1Atlas");
	}

	public UIControl CreateSelectMultipleHorizontalButton(DEObject_Structure structure)
	{	
		if(!structure.spreadsheet.allowMultipleSelection || Input_StructureMovement.GetSelectedStructures().Count > 1)
		{
			return null;
		}
		
		
		List<DEObject_Structure> structsInHGrow = new List<DEObject_Structure>();
		// The horizontal pass moves the flat tile index by 1 per step in each direction.
		SelectMultipleContiguous(structsInHGrow, structure, (step) => step);
		SelectMultipleContiguous(structsInHGrow, structure, (step) => -step);
		
		if(structsInHGrow.Count <= 1)
		{
			return null;
		}
	
		UIButtonClickHandler_Delegate handler = new UIButtonClickHandler_Delegate(() =>
	    {
			Input_StructureMovement.SelectMany(structsInHGrow);
			RepopulateMenu();
	    });

		return CreateIconButton(UIText.Get("select_multiple"), null, "icon_multipleselect_horizontal", null, handler, UnityEngine.Color.white, false, "unitConcepts1Atlas");
    }

	/// <summary>
	/// Offers to select every structure in the world with the same objectTypeId. It requires
	/// exactly one selected or moving structure, multiple selection allowed, and a structure that
	/// is not a road.
	/// </summary>
	public UIControl CreateSelectAllButton(DEObject_Structure structure)
	{
		if(!structure.spreadsheet.allowMultipleSelection || structure is DEObject_Road || Input_StructureMovement.GetSelectedOrMovingStructures().Count != 1)
		{
			return null;
		}

		List<DEObject_Structure> allStructsSameType = new List<DEObject_Structure>();
		for(int i = 0; i < structure.world.ObjectCount(); i++)
		{
			DEObject_Structure row = structure.world.GetObjectByIndex(i) as DEObject_Structure;
			if(row != null && row.objectTypeId == structure.objectTypeId)
			{
				allStructsSameType.Add(row);
			}
		}
		
		if(allStructsSameType.Count <= 1)
		{
			return null;
		}

		UIButtonClickHandler_Delegate handler = new UIButtonClickHandler_Delegate(() =>
			{
				Input_StructureMovement.SelectMany(allStructsSameType);
				RepopulateMenu();
			}
		);

		return CreateIconButton(UIText.Get("select_all"), null, "icon_select_all", null, handler, UnityEngine.Color.white, false, "unitConcepts1Atlas");
    }
	
	/// <summary>
	/// Maps a step number (1, 2, 3, ...) to an offset from the start tile's flat index.
	/// </summary>
	private delegate int SelectMultipleContiguousIndex(int step);
	/// <summary>
	/// Walks outward from s in one direction, adding each consecutive same-type neighbour to the
	/// list. The Contains checks keep the list free of duplicates when two passes share it.
	/// </summary>
	private void SelectMultipleContiguous(List<DEObject_Structure> list, DEObject_Structure s, SelectMultipleContiguousIndex selectIndex)
	{			
		DEObject_Structure[] objs = s.world.navigationGrid;

		if(!list.Contains(s))
		{
			list.Add(s);
		}

		// Starts from the tile index of the structure's 2D position. For example, from index 120
		// the horizontal pass checks 121, 122 and so on, and the vertical pass checks 170, 220 and
		// so on.
		int initialGrandIndex = Map.PositionToTileIndex(s.position2D);
		for(int i = 1; true; i++)
		{			
			int grandIndex = initialGrandIndex + selectIndex(i);

			// The walk continues only while the index lies in 0 to 2499 and the tile holds a
			// different object of exactly the same runtime type. An empty tile, another type or a
			// tile holding s itself ends it.
			if(0 <= grandIndex && grandIndex < 2500 && objs[grandIndex] != null && objs[grandIndex] != s && objs[grandIndex].GetType() == s.GetType())
			{
				DEObject_Road road = objs[grandIndex] as DEObject_Road;
				// A road with a non-negative ownerId also ends the walk and is not added.
				if(road != null && (road).ownerId >= 0)
				{
					DEDebug.Log("reached dead end");
					break;
				}

				if(!list.Contains(objs[grandIndex]))
				{
					list.Add(objs[grandIndex]);
				}
			}
			else
			{
				break;
			}
		}	
	}
}
