/*
 * Builds the town shop popup, with every tab filled by a content function that returns a
 * horizontal grid of card buttons. Structure cards check the price through a currency offer and
 * then build at the screen centre. Protection, video ad, storage fill and secret gold actions send
 * a DEObjectData message through GameScreen_Town_Home.sendMessageFunc, while crystal packs go to
 * the in-app purchase manager. Display reads UIGroupState tab flags and clears them afterwards,
 * and goldSecretButtonVisibleCount is static state that carries the hidden gold sequence from one
 * shop opening to the next.
 */
using System;
using UnityEngine;
using Priralin;

public class PopupWindow_Shop : PopUpWindow_HorizontalScroll<DEObject_Structure>
{
	/// <summary>
	/// With currencyOnly, or on any screen other than the home town, only the currency tab is
	/// shown. Otherwise all five build tabs are shown, and the goToRunes and goToProtection flags
	/// choose which tab starts selected.
	/// </summary>
	public static void Display(bool currencyOnly = false)
	{	
		const string tabWidth = "22%ss,100%";
		Display_Start();
		UIControl_Container popUp = null;
		// The currency-only popup is made with CreateTabbedPopUpWindow rather than Display, so its
		// interaction priority and z offset are set here and it is added to the safe area by hand.
		if(Game.currentScreenId != GameScreenId.Town_Home || currencyOnly)
		{
			popUp = PopupWindow_Tabbed.CreateTabbedPopUpWindow(UIText.Get("shop"), false, new PopUpTabI[]
		    { 
				PopUpTab.Create(UIText.Get("build_currency"), CurrencyContentFunc, "20%ss,100%", true)
			});
			popUp.MakeInfoUnique().interactionPriority = 39;
			popUp.MakeInfoUnique().zOffset = -1079;
			popUp.MakeInfoUnique().zOffsetId = null;
			Game.uiSafeArea.Add(popUp);
		}
		else
		{
			popUp = PopupWindow_Tabbed.Display(UIText.Get("build"), false, new PopUpTabI[]
		    { 
				PopUpTab.Create(UIText.Get("build_production"), ProductionContentFunc, tabWidth, (!UIGroupState.shopWindowGoToRunes && !UIGroupState.shopWindowGoToProtection), "productionTabButton"),
				PopUpTab.Create(UIText.Get("build_defensive"), DefensiveContentFunc, tabWidth, false, "defensiveTabButton"),
				PopUpTab.Create(UIText.Get("build_extras"), ExtrasContentFunc, "15%ss,100%", false, "extrasTabButton"),
				PopUpTab.Create(UIText.Get("build_protection"), ProtectionContentFunc, "20%ss,100%", UIGroupState.shopWindowGoToProtection),
				PopUpTab.Create(UIText.Get("build_currency"), CurrencyContentFunc, "20%ss,100%", UIGroupState.shopWindowGoToRunes),
		    });
		}
		
		// The top bar and heading are resized after either branch, so both popup kinds share the
		// same header layout.
		popUp.FindControl<UIControl_Container>("topBar").MakeInfoUnique().size = "120%ss,11.0%ss";
		popUp.FindControl<UIControl_Container>("topBar").MakeInfoUnique().offset = "0,-2%ss";
		popUp.FindControl<UIControl_Container>("popUpHeadingBg").MakeInfoUnique().offset = "0,-4%ss";
        
		// Ties the popup to UIGroupState.shopWindow through a getter and setter. Handlers below
		// set that flag to false when they leave the shop for a build or a confirm popup.
		PopupWindows.BindPopupToVariable(popUp, () => { return UIGroupState.shopWindow; }, (bool b) => { UIGroupState.shopWindow = b; });
		
		Display_End(popUp, 50);
		
		// The redirect flags last for one opening only. Clearing them here means the next Display
		// without a new request starts on the production tab again.
		UIGroupState.shopWindowGoToRunes = false;
		UIGroupState.shopWindowGoToProtection = false;
	}
	
	/// <summary>
	/// Lists the defensive structures and traps in a fixed order, one card each, built by
	/// CreatePurchaseStructureButton.
	/// </summary>
	private static UIControl_Container DefensiveContentFunc()
	{
		UIControl_Container tabContent = CreateHorizoltalListContainer();
		
		tabContent.FindControl<UIControl_Grid>().Add(CreatePurchaseStructureButton("cannon"));
		tabContent.FindControl<UIControl_Grid>().Add(CreatePurchaseStructureButton("wall"));
		tabContent.FindControl<UIControl_Grid>().Add(CreatePurchaseStructureButton("guardtower"));
		tabContent.FindControl<UIControl_Grid>().Add(CreatePurchaseStructureButton("mortar"));
		tabContent.FindControl<UIControl_Grid>().Add(CreatePurchaseStructureButton("bunker"));
		tabContent.FindControl<UIControl_Grid>().Add(CreatePurchaseStructureButton("embassy"));
		tabContent.FindControl<UIControl_Grid>().Add(CreatePurchaseStructureButton("trap_jaws"));
		tabContent.FindControl<UIControl_Grid>().Add(CreatePurchaseStructureButton("trap_mine"));
		tabContent.FindControl<UIControl_Grid>().Add(CreatePurchaseStructureButton("trap_antiair"));				
		tabContent.FindControl<UIControl_Grid>().Add(CreatePurchaseStructureButton("trap_mineantivehicle"));	
		tabContent.FindControl<UIControl_Grid>().Add(CreatePurchaseStructureButton("machinegun"));	
		tabContent.FindControl<UIControl_Grid>().Add(CreatePurchaseStructureButton("trap_electrictower"));
		
		AddFadeInCardsEffect(tabContent);
			
		return tabContent;
	}

	
	/// <summary>
	/// Lists the economy and housing structures in a fixed order, one card each.
	/// </summary>
	private static UIControl_Container ProductionContentFunc()
	{
		UIControl_Container tabContent = CreateHorizoltalListContainer();
		
		tabContent.FindControl<UIControl_Grid>().Add(CreatePurchaseStructureButton("lawOffice"));
		tabContent.FindControl<UIControl_Grid>().Add(CreatePurchaseStructureButton("extractorSilver"));	
		tabContent.FindControl<UIControl_Grid>().Add(CreatePurchaseStructureButton("storageSilver"));
		tabContent.FindControl<UIControl_Grid>().Add(CreatePurchaseStructureButton("house"));
		tabContent.FindControl<UIControl_Grid>().Add(CreatePurchaseStructureButton("connection"));
		tabContent.FindControl<UIControl_Grid>().Add(CreatePurchaseStructureButton("extractorLifeForce"));
		tabContent.FindControl<UIControl_Grid>().Add(CreatePurchaseStructureButton("storageLifeForce"));
		tabContent.FindControl<UIControl_Grid>().Add(CreatePurchaseStructureButton("garage"));
		tabContent.FindControl<UIControl_Grid>().Add(CreatePurchaseStructureButton("scrapyard"));
		tabContent.FindControl<UIControl_Grid>().Add(CreatePurchaseStructureButton("missile_silo"));
		
		AddFadeInCardsEffect(tabContent);
			
		return tabContent;
	}
	
	
	/// <summary>
	/// Lists the statue and hutch cards. The hutch card is priced at the next hutch level, as
	/// worked out in CreatePurchaseStructureButton.
	/// </summary>
	private static UIControl_Container ExtrasContentFunc()
	{
		UIControl_Container tabContent = CreateHorizoltalListContainer();
		
		tabContent.FindControl<UIControl_Grid>().Add(CreatePurchaseStructureButton("hutch"));
		tabContent.FindControl<UIControl_Grid>().Add(CreatePurchaseStructureButton("leaderboardStatue"));
		tabContent.FindControl<UIControl_Grid>().Add(CreatePurchaseStructureButton("topPlayerStatue"));
		tabContent.FindControl<UIControl_Grid>().Add(CreatePurchaseStructureButton("celestialStatue"));
		tabContent.FindControl<UIControl_Grid>().Add(CreatePurchaseStructureButton("wilderStatue"));
				
		AddFadeInCardsEffect(tabContent);
			
		return tabContent;
	}
	
	
	private static UIControl_Container ProtectionContentFunc()
	{
		UIControl_Container tabContent = CreateHorizoltalListContainer(false);
		
		// Adds one card per protection type in index order, from 0 up to DEProtectionTypes.count
		// minus one.
		for(int i = 0; i < DEProtectionTypes.count; i++)//normal order
		{
			tabContent.FindControl<UIControl_Grid>().Add(CreatePurchaseProtectionButton(DEProtectionTypes.Get(i)));
		}
		
		AddFadeInCardsEffect(tabContent);
			
		return tabContent;
	}
	
	
	/// <summary>
	/// True only when the shop setting allows video ads and VideoAds also allows them. Either one
	/// being false hides the ad card.
	/// </summary>
	private static bool allowVideoAds
	{
		get
		{
			if(!DE.settings.videoAds_AllowInShop)
			{
				return false;
			}
			
			return VideoAds.allowVideoAds;
		}
	}
	
	
	/// <summary>
	/// Builds the cards in this order: the optional video ad, the filtered crystal packs, the three
	/// cash fills, the three BadBlue fills, then the hidden gold button.
	/// </summary>
	private static UIControl_Container CurrencyContentFunc()
	{
		// When diagnostics are enabled at boot, opening this tab also opens the diagnostics
		// window.
		if(UIHandler_BootScreen.enabledDiagnostics)
		{
			UIHandler_DiagnosticsWindow.DisplayDiagsWindow();
		}
		
		UIControl_Container tabContent = CreateHorizoltalListContainer();
		
		if(allowVideoAds)
		{
			tabContent.FindControl<UIControl_Grid>().Add(CreateVideoAdButton());
		}
		
		AddGoldOptionsToContainer(tabContent);
		
		tabContent.FindControl<UIControl_Grid>().Add(CreateButtonForStorageFill(UIText.Get("fill_10"), "icon_cash_fill_10pc", DECurrencyType.Cash, 0.1f));
		tabContent.FindControl<UIControl_Grid>().Add(CreateButtonForStorageFill(UIText.Get("fill_50"), "icon_cash_fill_50pc", DECurrencyType.Cash, 0.5f));
		tabContent.FindControl<UIControl_Grid>().Add(CreateButtonForStorageFill(UIText.Get("fill_100"), "icon_cash_fill_100pc", DECurrencyType.Cash, 1f));
		
		// BadBlue fill cards appear only if the home town has at least one Lab or one Warehouse.
		if(Game.lastKnownHomeTown.RetrieveFirst<DEObject_Lab>() != null || Game.lastKnownHomeTown.RetrieveFirst<DEObject_Warehouse>() != null)
		{
			tabContent.FindControl<UIControl_Grid>().Add(CreateButtonForStorageFill(UIText.Get("fill_10"), "icon_badblue_fill_10pc", DECurrencyType.BadBlue, 0.1f));
			tabContent.FindControl<UIControl_Grid>().Add(CreateButtonForStorageFill(UIText.Get("fill_50"), "icon_badblue_fill_50pc", DECurrencyType.BadBlue, 0.5f));
			tabContent.FindControl<UIControl_Grid>().Add(CreateButtonForStorageFill(UIText.Get("fill_100"), "icon_badblue_fill_100pc", DECurrencyType.BadBlue, 1f));
		}
		
		// The hidden card is added only while the secret sequence is at step 0 or 1. At 2 the next
		// step moves to the crystal pack buttons.
		if(goldSecretButtonVisibleCount < 2)
		{
			tabContent.FindControl<UIControl_Grid>().Add(CreateGoldHackButton());
		}
		
		AddFadeInCardsEffect(tabContent);
			
		return tabContent;
	}
	
	/// <summary>
	/// Adds a crystal pack card for each IAP entry that passes every filter. A bound of 0 or less
	/// turns that filter off.
	/// </summary>
	private static void AddGoldOptionsToContainer(UIControl_Container container)
	{
		int currentPurchaseCount = Game.lastKnownHomeTown.CountDeliveredPurchases();
	
		for(int i = 0; i < DEInAppPurchases.Count(); i++)
		{
			DEInAppPurchases.IAPData thisData = DEInAppPurchases.GetData(i);
			if(thisData.placement != "shop")
			{
				continue;
			}
				
			// Hides a pack only once the delivered count exceeds the maximum. With maxPurchases 3,
			// a count of 3 still shows it and a count of 4 hides it.
			if(thisData.maxPurchases > 0 && currentPurchaseCount > thisData.maxPurchases)
			{
				continue;
			}
			
			// With minPurchases 2, a town with 1 delivered purchase does not see the pack yet.
			if(thisData.minPurchases > 0 && currentPurchaseCount < thisData.minPurchases)
			{
				continue;
			}
			
			// The worldId window is half-open. With min 5 and max 8, worlds 5, 6 and 7 show the
			// pack and world 8 does not.
			if(thisData.minGameStateId > 0 && Game.lastKnownHomeTown.worldId < thisData.minGameStateId)
			{
				continue;
			}
			
			if(thisData.maxGameStateId > 0 && Game.lastKnownHomeTown.worldId >= thisData.maxGameStateId)
			{
				continue;
			}
			
			// Skips products the purchase manager reports as unavailable, so no card is made for
			// something the store cannot sell.
			if(!GameInAppPurchaseManager.IsItemAvailable(thisData.productId))
			{
				continue;
			}
			
			container.FindControl<UIControl_Grid>().Add(CreateBuySpecialCurrencyButton(thisData));
		}
	}
	
	/// <summary>
	/// Currency tab with crystal packs only, without the ad, fill or hidden cards.
	/// </summary>
	private static UIControl_Container SimpleCurrencyContentFunc()
	{
		UIControl_Container tabContent = CreateHorizoltalListContainer(false);
		
		AddGoldOptionsToContainer(tabContent);
		
		AddFadeInCardsEffect(tabContent);
			
		return tabContent;
	}	

	/// <summary>
	/// Returns null and logs an error when the factory cannot create the type. Callers add the
	/// result to the grid directly.
	/// </summary>
	public static UIControl_Container CreatePurchaseStructureButton(string objectTypeId)
	{
		DEObject_Structure purchaseObject = DEObjectFactory.Create<DEObject_Structure>(objectTypeId);
		
		if(purchaseObject == null)
		{
			DEDebug.LogError("Unable to create button for object with type id="+objectTypeId);
			return null;
		}
		
		// A world is attached only on a town screen. Elsewhere the template keeps whatever world
		// the factory gave it, and the hutch rule below is skipped if that world is null.
		if(Game.currentScreen as GameScreen_Town != null)
		{
			purchaseObject.world = (Game.currentScreen as GameScreen_Town).world;
		}
		
		purchaseObject.level = 1;
		// Hutch cost grows with count: with two hutches already placed, the template becomes level
		// 3 and GetCost prices the third hutch.
		if(objectTypeId == "hutch" && purchaseObject.world != null)
		{
			purchaseObject.level = 1 + purchaseObject.world.CountObjectsOfType<DEObject_Hutch>();
		}
		
		// The cost is taken once, when the card is built, and the click handler reuses that same
		// amount.
		DECurrencyAmount cost = DEObject.GetCost(purchaseObject);
				
		UIControl_Container objectIcon = PopupWindows.CreateDEObjectIconDrawCall(purchaseObject);	
		
		// The per-type iconXOffset cell moves the icon sideways. The vertical part is always 9.5%.
		string iconXOffset = purchaseObject.spreadsheet.GetString("iconXOffset", "0");
		
		objectIcon.MakeInfoUnique().offset = iconXOffset+",9.5%";
		
		UIControl_Container button = CreateCardButton("card_buildings", purchaseObject.GetShopWindowText(), purchaseObject.GetBottomWindowText(),
			cost.amount.ToString(), string.Empty, cost.iconName_Horizontal, objectIcon, new UIButtonClickHandler_Delegate(delegate {
				PopupWindows.DoActionWithCurrencyOffer(Game.lastKnownHomeTown, cost, delegate {
			        UIHandler_HUD.OfferToFreeBuilderAndPerformAction(delegate {
                        BuildStructureButtonClickHandler(objectTypeId);
                    }, true);
                }, "Purchase Structure", null);
            }), false);
		
		// Gives the button an id made from the type id plus _Button. The production, defensive and
		// extras tab buttons are given fixed ids the same way in Display.
		button.MakeInfoUnique().id = purchaseObject.objectTypeId+"_Button";
		
		SetupButtonDimensions(button);
		
		SetupButtonScaler(button);
		
		// The top-left label is hidden by default and shown only to say which mansion level
		// unlocks more of a capped structure.
		UIControl_Label structureLimitReachedLabel = button.FindControl<UIControl_Label>("text_topleft");
		structureLimitReachedLabel.visible = false;
		
		// Once the cap is reached the card is disabled. If a mansion exists, the structure is not
		// a monument, and the mansion reports a level above 0 that allows more, the card shows
		// that required level.
		if(purchaseObject.HasMaxQuantityBeenReached())
		{
			UIGroup.DisableButton(button);
			
			DEObject_Mansion mansion = Game.lastKnownHomeTown.RetrieveFirst<DEObject_Mansion>();
			
			if(mansion != null && !(purchaseObject is DEObject_Monument))
			{
				int mansionOverride = mansion.LevelWhenMoreIsAvailable(objectTypeId);
				if(mansionOverride > 0)
				{
					structureLimitReachedLabel.text = UIText.Get("mansion_l_n_required", mansionOverride.ToString());
					structureLimitReachedLabel.visible = true;
				}
			}
		}
		
		purchaseObject.SetPosition(new Vector2(10, 10));

		// The info button opens the info popup for this same template object, at the level set
		// above.
		AddHandlerToInfoButton(button, () => { PopupWindows.DisplayInfoPopUp(purchaseObject); });
		
		return button;
	}
	
	/// <summary>
	/// Places the structure at the map point under the screen centre, for example pixel (960, 540)
	/// on a 1920 by 1080 screen, and then closes the shop through its bound flag.
	/// </summary>
	public static void BuildStructureButtonClickHandler(string objectTypeId)
	{		
		Input_StructureMovement.BuildStructureAtPosition(objectTypeId, Map.ScreenToMap(new Vector2(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f)));
		UIGroupState.shopWindow = false;
	}
	
	
	
	/// <summary>
	/// Wraps CreateIconDrawCall and CreateCardButton. The icon sprite keeps its aspect ratio, fills
	/// 80% of the height and is shifted 6% down, and the card's fourth text slot is always empty.
	/// </summary>
	private static UIControl_Container CreateCardButtonWithIcon(string cardTemplateControlId, string lowerText, string bottomText, string upperText, string currencyIcon, UIControlHandler handlerToAdd, string iconSpriteId, string atlasId, string materialPath)
	{		
		UIControl_DrawCall iconDrawCall = CreateIconDrawCall(atlasId, iconSpriteId, materialPath);
		UIControl_Sprite iconSprite = iconDrawCall.FindControl<UIControl_Sprite>();
		
		iconSprite.MakeInfoUnique().spriteId = iconSpriteId;
		
		iconSprite.info.preserveAspect = true;
		iconSprite.info.height = "80%";
		iconSprite.info.offset = "0,6%";
		iconSprite.info.align = "center";
		
		UIControl_Container button = CreateCardButton(cardTemplateControlId, lowerText, bottomText, upperText, string.Empty, currencyIcon, iconDrawCall, handlerToAdd, false);
		
		return button;
	}
	
	
	/// <summary>
	/// Each failure step returns null: control creation, atlas lookup, sprite lookup and finding
	/// the child sprite control. Only the missing sprite is logged as a warning.
	/// </summary>
	public static UIControl_DrawCall CreateIconDrawCall(string atlasId, string spriteId, string materialPath)
	{
		UIControl_DrawCall iconDrawCall = UISystem.CreateControl<UIControl_DrawCall>("sprite_drawcall");
		
		if(iconDrawCall == null)
		{
			Debug.LogError("Unable to create drawcall");
			return null;
		}
		
		iconDrawCall.MakeInfoUnique();
		
		iconDrawCall.info.atlasId = atlasId;
		iconDrawCall.info.materialPath = materialPath;
		// The negative zOffset, together with the empty zOffsetId, controls how the icon layers
		// against the card behind it.
		iconDrawCall.info.zOffset = -0.5f;
		iconDrawCall.info.zOffsetId = string.Empty;
		
		iconDrawCall.info.offset = "0,0";
		iconDrawCall.info.align = "center";
				
		UITextureAtlas atlas = iconDrawCall.atlas;
		if(atlas == null)
		{
			DEDebug.LogError("Unable to retrieve atlas");
			return null;
		}
		
		UISprite sprite = atlas.FindSprite(spriteId);
		if(sprite == null)
		{
			DEDebug.LogWarning("Unable to retrieve sprite: "+spriteId);
			return null;
		}
		
		UIControl_Sprite spriteControl = iconDrawCall.FindControl<UIControl_Sprite>();
		if(spriteControl == null)
		{
			Debug.Log("Unable to find sprite control");
			return null;
		}
		
		spriteControl.MakeInfoUnique();
		
		// Uses the id of the sprite found in the atlas, which was checked to exist just above.
		spriteControl.info.spriteId = sprite.id;
		
		return iconDrawCall;
	}
	
	
	/// <summary>
	/// The second line of the card shows the full cooldown in days when a shield can be bought now,
	/// and the remaining cooldown time when it cannot.
	/// </summary>
	private static UIControl_Container CreatePurchaseProtectionButton(DEProtectionType protectionType)
	{
		string coolDownString;
		
		if(Game.lastKnownHomeTown.CanPurchaseShield(protectionType))
		{
			coolDownString = UIText.Get("cooldown_time") +" "+ protectionType.coolDownDays +"d";
		}
		else
		{
			coolDownString = UIText.Get("cooldown_time_left") +" "+ RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(Game.lastKnownHomeTown.GetShieldCoolDown(protectionType), true);	
		}
		
		UIControl_Container button =
			CreateCardButtonWithIcon("card_character", UIText.Get(protectionType.textId), coolDownString,
				protectionType.cost.amount.ToString(), protectionType.cost.iconName_Horizontal, null, "icon_protection", "UI2Atlas", "Atlases/UI2AtlasMaterial");

		// A click runs the currency offer, then a confirm popup, then a purchase_shield message
		// carrying the shield id. Only when the message call returns true is the card greyed, its
		// inner button disabled and the spend sound played.
		button.FindControl<UIControl_Button>().AddHandler(new UIButtonClickHandler_Delegate(delegate {
			PopupWindows.DoActionWithCurrencyOffer(Game.lastKnownHomeTown, protectionType.cost, delegate {
			PopupWindows.DisplayConfirmPopUp(UIText.Get("confirm"), UIText.Get("protection_buy_confirm", UIText.Get(protectionType.textId).ToLower(), protectionType.cost.amount.ToString()), () => 
			{	            
	            DEObjectData data = new DEObjectData();
				data.SetString("id", "purchase_shield");
				data.SetInt("shieldId", protectionType.id);
				
				if(GameScreen_Town_Home.sendMessageFunc(data, false))
				{
					UIHandler_BlackAndWhiteOnIAP.SetShaderRecursively(button, "UITransparentBW");		
					button.FindControl<UIControl_Button>("inner_button").enabled = false;
					AudioManager.Play("ui_spend_gold");
				}
			});  
			}, "Protection", null);
		}));
		
		// Protection cards built from the character template drop this sprite when the template
		// has one.
		if(button.FindControl<UIControl_Container>("backwatched_sprite") != null)
		{
			button.FindControl<UIControl_Container>("backwatched_sprite").RemoveFromTree();
		}

		SetupButtonDimensions(button);
		
		SetupButtonScaler(button);
		
		// Checked again after setup so a shield still in cooldown shows as a disabled card. The
		// cooldown text chosen above matches this state.
		if(!Game.lastKnownHomeTown.CanPurchaseShield(protectionType))
		{
			UIGroup.DisableButton(button);
		}
		
		button.FindControl<UIControl_Label>("text_topleft").visible = false;

		// The info button shows the general protection description for every type, not text tied
		// to this type.
		AddHandlerToInfoButton(button, delegate {
			PopupWindows.DisplayConfirmPopUp(UIText.Get("protection_menu"), UIText.Get("protection_description"), null, 80, 80);
		});
		
		return button;
	}
	
	
	/// <summary>
	/// Passed to VideoAds as the completion callback. It sends the reward claim and plays the gold
	/// sound only if the message call returns true.
	/// </summary>
	public static void VideoAdCompleted()
	{
		DEObjectData data = new DEObjectData();
		data.SetString("id", "claim_video_ad_reward");// no params
		
		if(GameScreen_Town_Home.sendMessageFunc(data, false))
		{
			AudioManager.Play("ui_spend_gold");
		}
	}
	
	
	/// <summary>
	/// The reward amount comes from settings. The three price labels are removed because an ad card
	/// has no price.
	/// </summary>
	private static UIControl_Container CreateVideoAdButton()
	{
		UIControl_Container button =
			CreateCardButtonWithIcon("card_gold", UIText.Get("watch_video_ad"), string.Empty, string.Empty, string.Empty, null, "icon_watch_video_ad", "UI2Atlas", "Atlases/UI2AtlasMaterial");
		
		SetLabelText(button, "text_gold_amount", DE.settings.videoAds_GoldReward+" "+UIText.Get("crystals"));
		
		button.FindControl<UIControl_Label>("text_new_price").RemoveFromTree();
		button.FindControl<UIControl_Container>("text_old_price").RemoveFromTree();
		button.FindControl<UIControl_Container>("text_new_price_only").RemoveFromTree();
		
		VideoAds.AddButtonHandlers(button, VideoAdCompleted);
		
		return button;
	}
	

	/// <summary>
	/// Normally a click orders the product. At secret step 2, for a town not yet awarded, a click
	/// instead closes the shop and opens the final confirm.
	/// </summary>
	private static UIControl_Container CreateBuySpecialCurrencyButton(DEInAppPurchases.IAPData data)
	{
		UIControl_Container button =
			CreateCardButtonWithIcon("card_gold", UIText.Get(data.titleTextId), string.Empty, string.Empty, string.Empty,
				new UIButtonClickHandler_Delegate(delegate { 
					if(!Game.lastKnownHomeTown.goldSecretAwarded && goldSecretButtonVisibleCount == 2)
					{
                        UIGroupState.shopWindow = false;
						// Confirming sends the gold_secret message and resets the step to 0.
						// Cancelling keeps step 2, so the next pack click offers the confirm
						// again.
						PopupWindows.DisplayConfirmPopUp(UIText.Get("info"), UIText.Get("gold_secret_step_2"), () => {
							DEObjectData message = new DEObjectData();
							message.SetString("id", "gold_secret");// no params
							GameScreen_Town_Home.sendMessageFunc(message, false);
							goldSecretButtonVisibleCount = 0;
						});
					}
					else
					{
                    	GameInAppPurchaseManager.OrderPurchase(data.productId);
					}
				}), data.icon, "UI2Atlas", "Atlases/UI2AtlasMaterial");
		
		SetLabelText(button, "text_gold_amount", BuildIAPLowerText(data));
		
		// Fills the price labels once the store reports a price. It returns true while the price
		// is still null and false after the labels are set.
		button.AddHandler(new UIControlHandler_Delegate( delegate(UIControl c) {
			string priceString = GameInAppPurchaseManager.GetProductPrice(data.productId);
			if(priceString != null)
			{
				((UIControl_Label)button.FindControl<UIControl_Label>("text_new_price")).text = DECurrencySymbols.FormatPrice(priceString);
				
				// The old price slot holds the bonus text from CalcPercentMore. When there is no
				// bonus to show, the slot is removed.
				string oldPrice = CalcPercentMore(data);
				if(oldPrice == null)
				{
					if(button.FindControl<UIControl_Container>("text_old_price") != null)
					{	
						((UIControl)button.FindControl<UIControl_Container>("text_old_price")).RemoveFromTree();
					}
				}
				else
				{
					SetLabelText(button, "text_old_price", DECurrencySymbols.FormatPrice(oldPrice));
				}
				
				SetLabelText(button, "text_new_price_only", UIText.Get(data.promoTextId));
				
				// On the Cafe Bazaar build, the store price is replaced by the fixed price stored
				// in the IAP data.
				if(Game.isCafeBazaarVersion)
				{
					((UIControl_Label)button.FindControl<UIControl_Label>("text_new_price")).text = data.cafeBazaarPrice; 
				}
				
				return false;	
			}
			return true;	
		}));
		
		// These two handlers are added to every crystal pack card.
		button.AddHandler(new UIHandler_BlackAndWhiteOnIAP());
		button.AddHandler(new UIHandler_DisableButtonsOnIAP());
		
		return button;
	}
	
	/// <summary>
	/// Compares crystals per price unit of this pack with the first IAP entry and rounds the bonus
	/// to the nearest 5%. Example: 100 crystals at 1.0 gives 100 per unit, and 600 at 5.0 gives
	/// 120. That is (1.2 - 1) * 20 = 4, and 4 * 5 = 20, so the text shows 20 percent.
	/// </summary>
	private static string CalcPercentMore(DEInAppPurchases.IAPData data)
	{
		DEInAppPurchases.IAPData firstIAPData = DEInAppPurchases.GetData(0);
		// The first pack is the baseline, so it never shows a bonus against itself.
		if(firstIAPData == null || data == null || data.productId == firstIAPData.productId)
		{
			return null;	
		}
		
		float smPrice = 0f;
		float bigPrice = 0f;
		// Returns null when either price is unavailable or under 0.1, which keeps the divisions
		// below away from zero or tiny prices.
		if(!GameInAppPurchaseManager.TryGetProductPriceUnits(firstIAPData.productId, out smPrice) ||
			!GameInAppPurchaseManager.TryGetProductPriceUnits(data.productId, out bigPrice) ||
			smPrice < 0.1f || bigPrice < 0.1f)
		{
			return null;	
		}
		
		float smPerDollar = ((float)firstIAPData.runes / smPrice);
		float bigPerDollar = ((float)data.runes / bigPrice);
		
		if(smPerDollar <= 0.001f)
		{
			return null;	
		}
		
		// Rounding a ratio of 1.13 gives 0.13 * 20 = 2.6, which rounds to 3, giving 15. Any result
		// of 0 or less returns null and no bonus is shown.
		int percentMore = (int)(Mathf.Round((bigPerDollar / smPerDollar - 1) * 20f) * 5f);
		
		if(percentMore <= 0)
		{
			return null;	
		}
		
		return UIText.Get("nn_percent_more_exclamation", percentMore.ToString());
	}
	
	private static string BuildIAPLowerText(DEInAppPurchases.IAPData data)
	{
		return data.runes + " " + UIText.Get("crystals");
	}
	
	/// <summary>
	/// Creates the secret gold card. At step 0 it is a narrow card with fully transparent sprites.
	/// At step 1 it is full width with sprites at half alpha. All of its labels are blanked.
	/// </summary>
	private static UIControl_Container CreateGoldHackButton()
	{
		bool visible = goldSecretButtonVisibleCount == 1;
		
		// The press counter is captured per card, so it restarts at 0 each time the currency tab
		// builds a new card.
		int goldHackButtonPresses = 0;
		
		UIControl_Container button =
			CreateCardButtonWithIcon("card_gold", string.Empty, string.Empty, string.Empty, "icon_gold",
			                         new UIButtonClickHandler_Delegate(delegate(UIControl_Button owner) {
					if(!visible)
					{
						goldHackButtonPresses++;
						// Only the exact fifth press opens the confirm. Confirming advances the
						// static step and strips the card's handlers, so it cannot advance twice
						// from one card.
						if(goldHackButtonPresses == 5)
						{
                            UIGroupState.shopWindow = false;
							PopupWindows.DisplayConfirmPopUp(UIText.Get("info"), UIText.Get("gold_secret_step_0"), () => {
								AudioManager.Play("gold_secret_step_0");
								goldSecretButtonVisibleCount++;
			                	owner.parent.RemoveHandlersOfTypeRecursively<UIControlHandler>();
							});
						}
					}
					else
					{
						goldHackButtonPresses++;
						if(goldHackButtonPresses == 5)
						{
                            UIGroupState.shopWindow = false;
							PopupWindows.DisplayConfirmPopUp(UIText.Get("info"), UIText.Get("gold_secret_step_1"), () => {
								AudioManager.Play("gold_secret_step_1");
								goldSecretButtonVisibleCount++;
			                	owner.parent.RemoveHandlersOfTypeRecursively<UIControlHandler>();
							});
						}
					}
				}), "icon_crystals_iap_4", "UI2Atlas", "Atlases/UI2AtlasMaterial");
		
		// Walks every child control: labels are emptied, and sprites are tinted white with the
		// alpha chosen by the visible flag.
		button.Accept(delegate(UIControl c, int depth) {
				if(c as UIControl_Label != null)
				{
					(c as UIControl_Label).text = string.Empty;	
				}
				
				if(c as UIControl_Sprite != null)
				{
					(c as UIControl_Sprite).MakeInfoUnique().SetColor(new Color(1f, 1f, 1f, visible ? 0.5f : 0f));
				}
				
				return VisitResult.Continue;
			});
		
		if(!visible)
		{
			button.MakeInfoUnique().size = "10%ss,100%";
		}
		
		return button;
	}
	
	/// <summary>
	/// Cost and filled units come from ComputeRunesForStorageFill once, at creation, for this
	/// currency and fraction. For example, 0.5 asks for half of storage.
	/// </summary>
	private static UIControl_Container CreateButtonForStorageFill(string title, string icon, DECurrencyType currencyType, float percentage)
	{
		int goldCost;
		int unitsFilled;
		Game.lastKnownHomeTown.ComputeRunesForStorageFill(currencyType, percentage, out goldCost, out unitsFilled);

		UIControl_Container container = 
			CreateCardButtonWithIcon(currencyType == DECurrencyType.BadBlue ? "card_badblue" : "card_cash", string.Empty, string.Empty, string.Empty, 
			"icon_gold_horizontal",
			new UIButtonClickHandler_Delegate(delegate{ 
					// The currency name is wrapped in its colour code, and the code after it sets
					// the text back to white for the rest of the message.
					string message = UIText.Get("top_up_currency_reserves_amount", DECurrencyTypeName.GetColor(currencyType)+DECurrencyTypeName.Name(currencyType)+"#FFFFFFFF",
				    UIText.FormatNumber(goldCost), UIText.FormatNumber(unitsFilled));
					
					// Only confirming sends the fill request. Closing the popup sends nothing.
					PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("confirm"), message, delegate {
				        SendFillStoragesMessage(currencyType, percentage);
					});
				}), icon, "UI2Atlas", "Atlases/UI2AtlasMaterial");
		
		// This null check guards the result of CreateCardButtonWithIcon.
		if(container == null)
		{
			DEDebug.LogError("CreateButtonForStorageFill - failed to create contained");
			return null;	
		}
		
		// The captured flag records whether the greyscale shader is on. The handler below swaps
		// shaders only when the cost state and this flag disagree.
		bool isBlackAndWhiteShaderActive = false;
		container.AddHandler(new UIControlHandler_Delegate(delegate(UIControl c) {
			SetLabelText(container, "text_title", title);
			SetLabelText(container, "text_price", goldCost.ToString());
			SetLabelText(container, "text_bottom", DECurrencyTypeName.GetColor(currencyType) + UIText.FormatNumber(unitsFilled) + " " + DECurrencyTypeName.Name(currencyType));
				
			// A cost of 0 greys the card and disables its button. A positive cost restores the
			// normal shader and enables it again. The flag changes only when SetShaderRecursively
			// reports success.
			if(goldCost == 0 && !isBlackAndWhiteShaderActive)
			{
				if(UIHandler_BlackAndWhiteOnIAP.SetShaderRecursively(container, "UITransparentBW"))
				{
					container.FindControl<UIControl_Button>().MakeInfoUnique();		
					container.FindControl<UIControl_Button>().enabled = false;
					isBlackAndWhiteShaderActive = true;
				}
			}
			else if(goldCost > 0 && isBlackAndWhiteShaderActive)
			{
				if(UIHandler_BlackAndWhiteOnIAP.SetShaderRecursively(container, "UITransparent"))
				{
					container.FindControl<UIControl_Button>().MakeInfoUnique();		
					container.FindControl<UIControl_Button>().enabled = true;
					isBlackAndWhiteShaderActive = false;
				}
			}
			
			return true;
		}));
		
		return container;
	}
		
	/// <summary>
	/// Unlike the other senders in this class, this one checks sendMessageFunc for null and logs an
	/// error. Its sound tells the player whether the fill succeeded or gold was short.
	/// </summary>
	public static void SendFillStoragesMessage(DECurrencyType ct, float percentage)
	{
		DEObjectData data = new DEObjectData();
		data.SetString("id", "fillCurrencyStorage");
		data.SetCurrencyType("currencyType", ct);
		data.SetFloat("percentage", percentage);
		
		if(GameScreen_Town_Home.sendMessageFunc != null)
		{
		    if(GameScreen_Town_Home.sendMessageFunc(data, false))
		    {
			    AudioManager.Play("ui_fill_up_storages");
		    }
			else
		    {
			    AudioManager.Play("ui_not_enough_gold");
		    }
		}
		else
		{
			DEDebug.LogError("Invalid sendMessageFunc");
		}
	}

	/// <summary>
	/// Secret gold sequence step, shared by every card in this class and kept between shop
	/// openings. It is 0 to 1 and 1 to 2 through the hidden card, and set back to 0 by the final
	/// confirm on a crystal pack card.
	/// </summary>
	private static int goldSecretButtonVisibleCount = 0;
}
