/*
 * Shows the henchman selection popup and the per-henchman info, hire and fire popups. Display
 * follows the base class sequence and fills the card grid with every henchman in display order
 * except the one the home town already has. Clicking a card opens the hire popup, and each card's
 * info button opens the info popup. Both are built through CreateBossInfoPopUpBase with different
 * bottom panels. Hiring and firing send "hire_henchman" or "fire_henchman" messages through
 * GameScreen_Town_Home.sendMessageFunc, and a result is reported to the player only when the send
 * returns true.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Priralin;


public class PopupWindow_BossSelect : PopUpWindow_HorizontalScroll<DEObject_Structure>
{

	public PopupWindow_BossSelect()
	{
	}

	/// <summary>
	/// Returns the first DEObject_Mansion found in the last known home town.
	/// </summary>
	public static DEObject_Mansion highCommand { get { return Game.lastKnownHomeTown.RetrieveFirst<DEObject_Mansion>(); } }

	// -----------

	public static void Display()
	{
		// Must run first: it closes any open popup and arms the fade for the cards added below.
		Display_Start();

		UIControl_Container window = PopupWindows.CreateWindowWithTopBar( UIText.Get("henchmen"), false );
		window.FindControl<UIControl_Container>("popUpContents", true).Add( CreateHorizoltalListContainer(true), true );

		// The top bar takes 17.5%ss, and the contents area deducts the same 17.5%ss, so the two
		// together fill the window height.
		window.FindControl<UIControl_Container>("topBar", true).MakeInfoUnique().size = "100%ss,17.5%ss";
		window.FindControl<UIControl_Container>("popUpContents", true).MakeInfoUnique().sizeDeduction = "0,17.5%ss";
		window.FindControl<UIControl_Container>("topBarContents", true).Add( CreateDescriptionLabel(), true );

		CreateAndAddCards( window.FindControl<UIControl_Grid>("horizontal_list_grid", true) );

		// Ties the popup's open state to UIGroupState.selectBossWindow; the hire action clears
		// this flag to close the selection.
		PopupWindows.BindPopupToVariable( window, () => UIGroupState.selectBossWindow, b => UIGroupState.selectBossWindow = b );
		Game.uiSafeArea.Add(window, true);

		// A height of 65 makes the closer "100%sw,85%ss".
		Display_End(window, 65);
	}

	private static UIControl_Label CreateDescriptionLabel()
	{
		UIControl_Label descriptionLabel = UISystem.CreateControl<UIControl_Label>( "mediumCleanText" );
		descriptionLabel.MakeInfoUnique();
		descriptionLabel.info.fitToParentWidth = true;
		descriptionLabel.info.align = "centre";
		descriptionLabel.info.textAlign = "centre";
		descriptionLabel.info.textId = "henchmen_description";
		descriptionLabel.text = UIText.Get("henchmen_description");
		return descriptionLabel;
	}

	private static void CreateAndAddCards( UIControl_Grid grid )
	{
		// Clears any earlier cards so that repeated calls do not duplicate them.
		grid.RemoveAll();

		List<DEHenchman> sortedHenchmen = DEHenchmen.GetSortedByDisplayOrder();

		for (int i = 0; i < sortedHenchmen.Count; i++)
		{
			// The henchman the home town already has is left out of the list.
			if (sortedHenchmen[i] == Game.lastKnownHomeTown.henchman) { continue; }

			grid.Add(CreateBossInfoButton(sortedHenchmen[i]), true);
		}

		// The grid is realigned before the fade so that children are positioned. The grid's parent
		// is passed because AddFadeInCardsEffect looks up "horizontal_list_grid" from the
		// container downward.
		grid.Realign();
		AddFadeInCardsEffect(grid.parent);
	}

	// -----------

	public static UIControl_Container CreateBossInfoButton(DEHenchman boss)
	{
		UIControl_Container button = CreateCardButton(
			"card_henchmen",
			UIText.Get(boss.nameTextId),
			string.Empty,
			boss.cost.amount.ToString(),
			string.Empty,
			boss.cost.iconName,
			PopupWindows.CreateUnitIconDrawCall(boss.iconSpriteId),
			new UIButtonClickHandler_Delegate( () => DisplayBossHirePopUp(boss) ));

		// work out sizes
		SetupButtonDimensions(button);

		// Button Scaler controls scale when pressing and hovering
		SetupButtonScaler(button);

		// when player gets enough money, this button becomes clickable - styled to remind players that they can now hire this boss
		button.AddHandler( (UIControl a) =>
			{
				// Re-evaluated each time the handler runs, so the card enables or disables itself
				// as the town comes to meet or lose the henchman's unlock condition.
				bool unlockMet = boss.UnlockConditionMet(Game.lastKnownHomeTown);
				
				// flicker in the unlock
				if ( !(button.FindControl<UIControl_Button>(true).enabled) && unlockMet )
				{
					UIGroup.EnableButton(button);
				}

				// flicker out the unlock?
				if (button.FindControl<UIControl_Button>(true).enabled && !(unlockMet))
				{
					UIGroup.DisableButton(button, true);
				}
				return true;
			});

		AddHandlerToInfoButton( button, () => DisplayBossInfoPopUp(boss, false, false) );

		// Gives each card a distinct id built from the henchman's name text id plus "_button".
		button.MakeInfoUnique().id = boss.nameTextId + "_button";
		return button;
	}

	// -----------

	private static string PercentageStringFromMultiplier(float multiplier)
	{
		string displayText = String.Empty;
		if (multiplier > 0) { displayText = "+"; }
		if (multiplier < 0) { displayText = "-"; }

		// Turns a multiplier into a signed percentage; for example, 1.25 gives "+" and then 25,
		// producing "+25%". The callers only pass multipliers above 1.
		return displayText + (int)Math.Round( (multiplier - 1) * 100 ) + "%";
	}

	private static UIControl_Grid CreateBossInfoGridControl(DEHenchman boss)
	{
		UIControl_Grid rightGrid = UISystem.CreateControl<UIControl_Grid>("double_column_grid");
		rightGrid.MakeInfoUnique().align = "top left";
		
		// Bonus lines appear only for multipliers above 1, and the unlocked-units row appears only
		// when the list is non-empty.
		if (boss.cashProductionBonusMultiplier > 1)
		{
			PopupWindows.AddContentLine(rightGrid, UIText.Get("silver"), () => PercentageStringFromMultiplier( boss.cashProductionBonusMultiplier ));
		}

		if (boss.badBlueProductionBonusMultiplier > 1)
		{
			PopupWindows.AddContentLine(rightGrid, UIText.Get("life_force"), () => PercentageStringFromMultiplier( boss.badBlueProductionBonusMultiplier ));
		}

		if ( boss.objectsUnlocked.Length > 0)
		{
			PopupWindows.AddVerticalSpace(rightGrid);
			UIControl_Container troopsGrid = UnlockedTroopsGrid( boss );
			PopupWindows.AddContentLineWithControl(rightGrid, UIText.Get("henchmaninfo_unlock_units"), troopsGrid );
		}

		return rightGrid;
	}

	private static UIControl_Container UnlockedTroopsGrid( DEHenchman boss )
	{
		// The list is keyed by object type id. Dictionary.Add throws on a repeated key, so the ids
		// in objectsUnlocked must be distinct.
		Dictionary<string, DEObjectQuantity> troopList = new Dictionary<string, DEObjectQuantity>();

		for (int i = 0; i < boss.objectsUnlocked.Length; i++)
		{
			DEObjectDescriptor d = new DEObjectDescriptor();
			DEObjectQuantity q = new DEObjectQuantity();
			d.houseId = -1;
			d.objectTypeId = boss.objectsUnlocked[i];
			
			q.Add(d);
			troopList.Add(boss.objectsUnlocked[i], q);
		}

		return PopupWindows.CreateAvailableTroopsGrid(troopList, "popup_henchman_unlocked_troops", false);
	}

	// -----------

	public static UIControl_Container DisplayBossInfoPopUp(DEHenchman boss, bool showHireNewButton = false, bool forceDisplayUnlockedText = false)
	{
		UIControl_Container bottomContents = UISystem.CreateControl<UIControl_Container>("info_bottom_text");
		bottomContents.SetTextInChildLabels(UIText.Get(boss.descriptionTextId));
		return Game.uiSafeArea.Add( CreateBossInfoPopUpBase(boss, bottomContents, showHireNewButton, forceDisplayUnlockedText), true );
	}

	// -----------

	public static UIControl_Container DisplayBossHirePopUp(DEHenchman boss)
	{
		UIControl_Container bottomContents = UISystem.CreateControl<UIControl_Container>("upgrade_panel_bottom");

		// hire button
		bottomContents.FindControl<UIControl_Button>(true).AddHandler
		(null, (UIControl c) =>
			{
				// The hire action sends the message and reports the result only on success. It
				// always clears selectBossWindow afterwards, which closes the selection popup even
				// when the send fails.
				Action hire = () =>
				{
					DEObjectData messageContents = new DEObjectData();
					messageContents.SetString("id", "hire_henchman");
					messageContents.SetInt("henchmanId", boss.id);

					if (GameScreen_Town_Home.sendMessageFunc(messageContents, false))
						{
							UserMessages.Report(UIText.Get("you_have_hired_henchman_name", UIText.Get(boss.nameTextId)));
							AudioManager.Play("hired_henchman");
							Analytics.LogEvent("featureUsage", "henchmanHired", boss.nameTextId, 1L);
						}
					UIGroupState.selectBossWindow = false;
				};

				// The hire action runs through the currency offer for the henchman's cost and is
				// not called directly.
				PopupWindows.DoActionWithCurrencyOffer(Game.lastKnownHomeTown, boss.cost, hire, "Hire Henchman", null );
			});
		
		bottomContents.FindControl<UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(() =>
   			{
				// A second click handler on the same button starts closing the enclosing
				// "popUpWindow".
				bottomContents.FindParent<UIControl_DrawCall>("popUpWindow").FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(false);
			}));

		//upgradeButton set text to "hire", id to "hire_henchman_button"
		UIControl_Container upgradeButton = bottomContents.FindControl<UIControl_Container>("upgradeButton", true);
		upgradeButton.SetTextIdInChildLabels( "hire" );
		upgradeButton.MakeInfoUnique().id = "hire_henchman_button";

		//time label set to "cost to hire" text
		bottomContents.FindControl<UIControl_Label>("time", true).text = UIText.Get("cost_to_hire");
		
		//set currency icon for boss cost
		bottomContents.FindControl<UIControl_Sprite>("currency", true).MakeInfoUnique().spriteId = boss.cost.iconName;

		//cost label set boss cost
		bottomContents.FindControl<UIControl_Label>("cost", true).text = boss.cost.amount.ToString();

		// The hire popup never shows the fire and hire-new buttons and never forces the unlocked
		// text.
		return Game.uiSafeArea.Add( CreateBossInfoPopUpBase(boss, bottomContents, false, false), true );
	}

	// -----------

	public static UIControl_Container CreateBossInfoPopUpBase(DEHenchman boss, UIControl_Container bottomContents, bool showHireNewButton, bool forceDisplayUnlockedText)
	{
		UIControl_Container rightContents = CreateBossInfoGridControl(boss);

		UIControl iconDrawCall = PopupWindows.CreateUnitIconDrawCall(boss.iconSpriteId);
			iconDrawCall.info.zOffset = -0.5f;
		// Shrinks the icon to 75% of its slot and sets zOffset to -0.5.
		iconDrawCall.MakeInfoUnique().size = "75%,75%";

		string gridLayoutTemplateToUse = "popup_contents_infolayout"; //used to adjust sizing of rightLayout and leftLayout

		UIControl_Container infoPopUpBase = PopupWindows.CreateInfoOrUpgradeLayoutPopUp(
				(showHireNewButton) ? UIText.Get("henchman_current") : UIText.Get("henchman"),
				99,
				95,
				rightContents,
				iconDrawCall,
				bottomContents,
				gridLayoutTemplateToUse,
				UIText.Get(boss.nameTextId)
			);

		UIControl_Container bottomContentsContainer = infoPopUpBase.FindControl<UIControl_Container>("bottom_panel", true);
		if (bottomContentsContainer != null)
		{
			bottomContentsContainer.MakeInfoUnique();
			// The bottom panel is set to 80% wide and 40% high, anchored at the bottom.
			bottomContentsContainer.info.size = "80%,40%";
			bottomContentsContainer.info.align = "bottom";
		}
		UIControl_Container rightPanel = infoPopUpBase.FindControl<UIControl_Container>("right_panel", true);

		// The fire and hire-new buttons appear only in this mode. Otherwise the unlock status text
		// is shown, either on the home screen or when forced.
		if (showHireNewButton)
		{
			UIControl_Container fireBtn = UIGroup.CreateTextButton(UIText.Get("henchman_fire"), Color.red, "20%ss, 6%ss");
			UIControl_Container hireNewBtn = UIGroup.CreateTextButton(UIText.Get("henchman_hire_new"), Color.cyan, "20%ss, 6%ss");

			fireBtn.MakeInfoUnique().align = "left bottom";
			hireNewBtn.MakeInfoUnique().align = "left bottom";

			fireBtn.info.offset = "0,    -5%ss";
			// The hire-new button's offset of 22%ss equals the 20%ss button width plus a 2%ss gap
			// beside the fire button.
			hireNewBtn.info.offset = "22%ss,-5%ss";

			rightPanel.Add( fireBtn, true );
			rightPanel.Add( hireNewBtn, true );

			fireBtn.FindControl<UIControl_Button>(true).AddHandler(null, (UIControl owner) =>
				{
					PopupWindows.DisplayConfirmPopUp(
					UIText.Get("confirm"),
					UIText.Get("henchman_fire_confirm", UIText.Get(boss.nameTextId) ),
					() =>
						{
							DEObjectData firingParams = new DEObjectData();
							firingParams.SetString("id", "fire_henchman");

							// The popup closes only when the fire message is accepted; on failure
							// it stays open.
							if ( GameScreen_Town_Home.sendMessageFunc(firingParams, false) )
							{
								UserMessages.Report(UIText.Get("henchman_fired", UIText.Get(boss.nameTextId) ));
								AudioManager.Play("fired_henchman");
								rightContents.FindParent<UIControl_DrawCall>("popUpWindow").FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(false);
							}
						}
					, 60, 60, "okay_exclamation", null, true, true, null, null );
				});

			hireNewBtn.FindControl<UIControl_Button>(true).AddHandler(null, (UIControl owner) =>
				{
					// Closes this info popup and reopens the selection. Display_Start would also
					// close any tracked selection window that is still open.
					rightContents.FindParent<UIControl_DrawCall>("popUpWindow").FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(false);
					Display();
				});
		}
		else if ((Game.currentScreen is GameScreen_Town_Home) || forceDisplayUnlockedText)
		{
			// The forced flag shows "unlocked" regardless of whether the unlock condition is met.
			if (boss.UnlockConditionMet(Game.lastKnownHomeTown) || forceDisplayUnlockedText)
			{
				PopupWindows.AddHighlightTextToRightPanel(rightPanel, UIText.Get("henchman_unlocked"), UIColor.green);
			}
			else if (boss.unlockOnLevel >= 0)
			{
				// Names the level where the henchman is found; for example, unlockOnLevel 3 looks
				// up "level_3_title". A negative value falls through to the unknown-whereabouts
				// text.
				PopupWindows.AddHighlightTextToRightPanel(rightPanel, UIText.Get("henchman_found_in_town", UIText.Get("level_" + boss.unlockOnLevel + "_title")), Color.yellow );
			}
			else
			{
				PopupWindows.AddHighlightTextToRightPanel(rightPanel, UIText.Get("henchman_whereabouts_unknown"), Color.yellow );
			}
		}
		return infoPopUpBase;
	}
}
