/**
 *   Concrete class for a UIControlHandler which set which will display data from DataEagle.
 *
 *   @see the source code for the way in which container and controls need to be named. 
 */

using System;
using System.Text;
using UnityEngine;
using Priralin;

/// <summary>
/// Wires up the rewards screen. Update calls InitHandlers and returns false. The static members
/// carry a single use_crew_cards request from SendUseCrewCardsMessage through the server callback
/// to GetItemsRewardedRemotely, which a caller polls until the response is stored.
/// </summary>
public class UIHandler_RewardsScreen : UIControlHandler {
    /// <summary>
    /// The buy-multiple button shows only once DEItem.purchasedItemsThisSession reaches this count;
    /// for example, 5 purchases this session shows it and 4 do not.
    /// </summary>
    public const int PurchasedCardsToDisplayBuyMultipleButton = 5;
    /// <summary>
    /// Number of purchase_item messages one buy-multiple confirmation sends, and the multiplier on
    /// the single-item cost used for the affordability check.
    /// </summary>
    public const int PurchasedCardsQuantityToBuyMultiples = 10;
    /// <summary>
    /// Set when a request is queued and cleared only when GetItemsRewardedRemotely consumes its
    /// response, so at most one use_crew_cards request is outstanding.
    /// </summary>
    private static bool requestsForRewardsPending = false;
    
    // ----------------
    // Initialisation, called by Update
    // ----------------
 
    void InitHandlers() {

        // Close the window.
        UIControl_Container closeButtonControl = Game.uiSafeArea.FindControl<UIControl_Container>("closeRewardsScreenButton");
        // Both the container and its button must be found; otherwise no close handler is attached
        // and nothing throws.
        if (closeButtonControl != null && closeButtonControl.FindControl<UIControl_Button>() != null) {
            closeButtonControl.FindControl<UIControl_Button>().AddHandler(null, delegate(UIControl cw) {
                // Clearing this group flag is the only thing the click does.
                UIGroupState.rewardsScreen = false;
            });
        }

        // Key timers.
        UIControl_Container outerIronContainer = Game.uiSafeArea.FindControl<UIControl_Container>("key_container_iron");
        // The iron timer is shown unconditionally; its textButton container is removed so only the
        // countdown label remains.
        if (outerIronContainer != null) {
            UIControl_Container ironTextButtonContainer = outerIronContainer.FindControl<UIControl_Container>("textButton", true);
            if (ironTextButtonContainer != null) {
                ironTextButtonContainer.RemoveFromTree();
            }
            // The handler recomputes the text each time it runs from nextIronKey minus server
            // time, falling back to 00:00:00 when there is no home town or the key time has
            // passed.
            outerIronContainer.FindControl<UIControl_Label>("timer", true).AddHandler(delegate(UIControl cw) {
                if (Game.lastKnownHomeTown != null && Game.lastKnownHomeTown.nextIronKey > DE.serverNow) {
                    (cw as UIControl_Label).text = UIText.ToStandardTimeString(Game.lastKnownHomeTown.nextIronKey.Subtract(DE.serverNow), true);
                } else {
                    (cw as UIControl_Label).text = "00:00:00";
                }
                return true;
            });
        }

        // Same layout and countdown as iron, driven by nextSilverKey.
        UIControl_Container outerSilverContainer = Game.uiSafeArea.FindControl<UIControl_Container>("key_container_silver");
        if (outerSilverContainer != null) {
            UIControl_Container silverTextButtonContainer = outerSilverContainer.FindControl<UIControl_Container>("textButton", true);
            if (silverTextButtonContainer != null) {
                silverTextButtonContainer.RemoveFromTree();
            }
            outerSilverContainer.FindControl<UIControl_Label>("timer", true).AddHandler(delegate(UIControl cw) {
                if (Game.lastKnownHomeTown != null && Game.lastKnownHomeTown.nextSilverKey > DE.serverNow) {
                    (cw as UIControl_Label).text = UIText.ToStandardTimeString(Game.lastKnownHomeTown.nextSilverKey.Subtract(DE.serverNow), true);
                } else {
                    (cw as UIControl_Label).text = "00:00:00";
                }
                return true;
            });
        }

        UIControl_Container outerGoldContainer = Game.uiSafeArea.FindControl<UIControl_Container>("key_container_gold");
        if (outerGoldContainer != null) {
            // Without a home town or a mansion, mansion stays null and the locked branch below is
            // taken.
            DEObject_Mansion mansion = Game.lastKnownHomeTown != null ? Game.lastKnownHomeTown.RetrieveFirst<DEObject_Mansion>() : null;
            // For example, with minMansionLevelForGoldTimer at 5, a level 5 mansion gets the live
            // countdown and a level 4 mansion gets the locked state.
            if (mansion != null && mansion.level >= DE.settings.minMansionLevelForGoldTimer) {
                UIControl_Container goldTextButtonContainer = outerGoldContainer.FindControl<UIControl_Container>("textButton", true);
                if (goldTextButtonContainer != null) {
                    goldTextButtonContainer.RemoveFromTree();
                }
                outerGoldContainer.FindControl<UIControl_Label>("timer", true).AddHandler(delegate(UIControl cw) {
                    if (Game.lastKnownHomeTown != null && Game.lastKnownHomeTown.nextGoldenKey > DE.serverNow) {
                        (cw as UIControl_Label).text = UIText.ToStandardTimeString(Game.lastKnownHomeTown.nextGoldenKey.Subtract(DE.serverNow), true);
                    } else {
                        (cw as UIControl_Label).text = "00:00:00";
                    }
                    return true;
                });
            } else {
                // Locked state: tapping the timer's button opens an info popup naming the required
                // mansion level, the label is blanked and any button_shadow is removed.
                outerGoldContainer.FindControl<UIControl_Label>("timer", true).FindControl<UIControl_Button>(true).AddHandler(null, delegate(UIControl cw) {
                    PopupWindows.DisplayConfirmPopUp(UIText.Get("info"), UIText.Get("unlocks_at_mansion_level_n", DE.settings.minMansionLevelForGoldTimer.ToString()), null, 60, 60, "okay_exclamation");
                });
                outerGoldContainer.FindControl<UIControl_Label>("timer", true).text = String.Empty;
                if (outerGoldContainer.FindControl<UIControl_Container>("button_shadow", true) != null) {
                    outerGoldContainer.FindControl<UIControl_Container>("button_shadow", true).RemoveFromTree();
                }
            }
        }


        // One call per key type; T supplies the item type id, title text and cost that the panel's
        // handlers use.
        InitGetMultipleAndUseAllButtons<DEItem_Key_Iron>("key_iron_buttonpanel");
        InitGetMultipleAndUseAllButtons<DEItem_Key_Silver>("key_silver_buttonpanel");
        InitGetMultipleAndUseAllButtons<DEItem_Key_Gold>("key_gold_buttonpanel");
    }

    /// <summary>
    /// Raw server response for the pending request; null means nothing has arrived yet or it was
    /// already consumed.
    /// </summary>
    private static DEObjectData SendUseCrewCardsMessage_response = null;

    /// <summary>
    /// Returns false and sends nothing while a request is pending. Otherwise it queues the request,
    /// deducts the cards locally and returns true; the result must then be polled with
    /// GetItemsRewardedRemotely.
    /// </summary>
    public static bool SendUseCrewCardsMessage(string itemTypeId, int quantity) {
        // See if any requests are currently pending. If so, return false.
        if (requestsForRewardsPending) {
            DEDebug.LogError("Cannot request a new card while a request is pending!");
             return false;
        }
        
        // Ensure that any changes to inventory are preserved.
        GameScreen_Town_Editor.FlushConnection();
        
        // Set these marker variables for the start.
        SendUseCrewCardsMessage_response = null;
        
        // Send the message requesting rewards from each of the key locks.
        DEServerRequest req = new DEServerRequest();
        req.SetString("action", "use_crew_cards");
        req.SetString("card_type", itemTypeId);
        req.SetInt("quantity", quantity);
        // The callback only stores the data; parsing and inventory updates happen later, when
        // GetItemsRewardedRemotely is polled.
        req.SetResponseCallback(delegate(DEObjectData responseData) {
            SendUseCrewCardsMessage_response = responseData;
        });
        // Raised before the request is queued, so any further call is refused until the response
        // has been consumed.
        requestsForRewardsPending = true;
        Game.serverConnection.Enqueue(req);

        // Adjust the item quantities in our *local* copy of the data.
        for (int i = 0; i < quantity; ++i) {
            // Removes one item of this type per card used; for example, quantity 3 removes three
            // keys locally before the server answers.
            Game.lastKnownHomeTown.inventory.RemoveItem(Game.lastKnownHomeTown.inventory.GetItemByTypeId(itemTypeId));
        }

        return true;
    }

    // If a successful request has been made, return the items rewarded by this request.
    // Otherwise, returns null. Asynchronous use by callers - callers must poll regularly until a
    // response is received. Only one reward request can be enqueued at a time.
    //
    //   returns - null if the reward is not available yet. Otherwise, returns
    //   the items rewarded by the request.
    public static DEItemQuantityList GetItemsRewardedRemotely() {
        if (SendUseCrewCardsMessage_response == null) {
            return null;
        }
        DEItemQuantityList rewardedCards = new DEItemQuantityList();
        
        // Response entries are keyed "0", "1", "2" and so on, and the loop stops at the first
        // missing index. For example, keys "0" and "1" with no "2" yield two cards, each counted
        // once.
        for (int i = 0; SendUseCrewCardsMessage_response.ContainsKey(i.ToString()); ++i) {
            string key = SendUseCrewCardsMessage_response.GetString(i.ToString());
            DEItem rewardedCard = DEItem.FromItemTypeId(key);
            rewardedCards.AddItemQuantity(rewardedCard, 1);
            // Each rewarded card is also added to the local inventory, mirroring the local removal
            // made when the request was sent.
            Game.lastKnownHomeTown.inventory.AddItem(rewardedCard);
        }
        
        // Clearing both releases the one-request lock, and further polls return null until a new
        // response is stored.
        SendUseCrewCardsMessage_response = null;
        requestsForRewardsPending = false;
        
        return rewardedCards;
    }

    public static bool AreRequestsForRewardsPending() {
        return requestsForRewardsPending;
    }

    /// <summary>
    /// Attaches visibility and click handlers to the panel's useAllButton and buyMultipleButton.
    /// gameState is captured here, so the handlers keep using the home town object that was current
    /// at setup even if Game.lastKnownHomeTown changes later.
    /// </summary>
    void InitGetMultipleAndUseAllButtons<T>(string containerId) where T : DEItem, new() {
        DEGameState gameState = Game.lastKnownHomeTown;
        T item = new T();

        // First let's set up the buttons.
        UIControl_Container testButtons = Game.uiSafeArea.FindControl<UIControl_Container>(containerId);
        // With no panel of this name, this key type gets no extra buttons.
        if (testButtons == null) {
            return;
        }

        UIControl_Container useAllButton = testButtons.FindControl<UIControl_Container>("useAllButton", true);
        if (useAllButton != null) {
            // Runs repeatedly and only touches visible and enabled when the wanted state differs
            // from the current one.
            useAllButton.AddHandler(delegate(UIControl cw) {
                if (gameState == null) return false;
                // Only show that button if you have at least 2 of the relevant key.
                bool showUseAllButton = gameState.inventory.CountItemsOfTypeId(item.itemTypeId) >= 2 && DEABTestManager.GetBoolValue(Game.lastKnownHomeTown.worldId, "rewards_buyusemultiple", true);
                if (showUseAllButton && !useAllButton.visible) {
                    useAllButton.visible = true;
                    useAllButton.FindControl<UIControl_Button>(true).enabled = true;
                } else if (!showUseAllButton && useAllButton.visible) {
                    useAllButton.visible = false;
                    useAllButton.FindControl<UIControl_Button>(true).enabled = false;
                }
                return true;
            });
            // On confirmation, one request uses the keys in a single batch and a wait overlay is
            // added that shows the results once they arrive.
            useAllButton.FindControl<UIControl_Button>().AddHandler(null, delegate(UIControl cw) {
                PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("confirm"), UIText.Get("confirm_use_all_items", item.titleText), delegate() {
                    int numToClick = gameState.inventory.CountItemsOfTypeId(item.itemTypeId);
                    // Caps one request at 30 keys; for example, holding 45 uses 30 and leaves 15.
                    if (numToClick > 30) {
                        numToClick = 30;
                    }

                    SendUseCrewCardsMessage(item.itemTypeId, numToClick);

                    UIControl_Container pleaseWaitOverlay = UISystem.CreateControl<UIControl_Container>("rewards_screen_wait_for_multiple");
                    // The overlay's handler polls for the reward and returns true while
                    // GetItemsRewardedRemotely still gives null.
                    pleaseWaitOverlay.AddHandler(delegate(UIControl parent) {
                        DEItemQuantityList items = GetItemsRewardedRemotely();
                        if (items == null) {
                            return true;
                        }
                        // Once the items arrive, the overlay fades out and a results window opens
                        // with a header showing the disabled key button and plays that key's
                        // jingle.
                        pleaseWaitOverlay.AddHandler<UIHandler_FadeOutSubtreeAndDie>(); 
                        UIControl_Container header = UISystem.CreateControl<UIControl_Container>("multipleRaidResultsHeader");
                        UIControl_Container itemButton = PopupWindow_Inventory.CreateInventoryButton(item);
                        itemButton.FindControl<UIControl_Button>(true).enabled = false;
                        itemButton.FindControl<UIControl_Button>(true).MakeInfoUnique().align = "top";
                        itemButton.FindControl<UIControl_Button>(true).MakeInfoUnique().size = "20%ss,26%ss";
                        itemButton.FindControl<UIControl_Button>(true).MakeInfoUnique().offset = "0,-15%ss";
                        header.Add(itemButton);
                        UIHandler_RewardSafe.PlayJingleForKey(item.itemTypeId);

                        PopupWindow_SpecialOffer.DisplayItemQuantityListWindow(items, UIText.Get("raid_results"), header);
                        // Returns false once the results window has been opened.
                        return false;
                    });
                    // The wait overlay is placed inside the rewards_screen container.
                    Game.uiSafeArea.FindControl<UIControl_Container>("rewards_screen", true).Add(pleaseWaitOverlay);

                    },60,60,"okay","cancel");

            });
        }

        UIControl_Container buyMultipleButton = testButtons.FindControl<UIControl_Container>("buyMultipleButton", true);
        if (buyMultipleButton != null) {
            buyMultipleButton.AddHandler(delegate(UIControl cw) {
                // Needs at least PurchasedCardsToDisplayBuyMultipleButton purchases this session
                // plus the same A/B value as the use-all button.
                bool showBuyMultipleButton = DEItem.purchasedItemsThisSession >= PurchasedCardsToDisplayBuyMultipleButton && DEABTestManager.GetBoolValue(Game.lastKnownHomeTown.worldId, "rewards_buyusemultiple", true);

                if (showBuyMultipleButton && !buyMultipleButton.visible) {
                    buyMultipleButton.visible = true;
                    buyMultipleButton.FindControl<UIControl_Button>(true).enabled = true;
                }
                if (!showBuyMultipleButton && buyMultipleButton.visible) {
                    buyMultipleButton.visible = false;
                    buyMultipleButton.FindControl<UIControl_Button>(true).enabled = false;
                }
                return true;
            });
            buyMultipleButton.FindControl<UIControl_Button>().AddHandler(null, delegate(UIControl cw) {

                // Any open popups are closed before the purchase confirmation appears.
                PopupWindows.CloseAllPopUpWindows();
                PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("confirm"), UIText.Get("purchase_n_card_type", PurchasedCardsQuantityToBuyMultiples.ToString(), new T().titleText), delegate() {
                    DECurrencyAmount amount = item.cost;
                    // The cost of the whole batch; for example, a key costing 20 of a currency is
                    // checked against 200.
                    amount = DECurrencyAmount.Create(amount.currencyType, amount.amount * PurchasedCardsQuantityToBuyMultiples);
                    bool canBuyCards = DE.random.NextDouble() > 0.5;
                    // With a home town present, affordability comes from HasCurrencyAmount for the
                    // full batch cost.
                    if (gameState != null) {
                        canBuyCards = gameState.HasCurrencyAmount(amount);
                    }

                    // If the batch is not affordable, an info popup offers the shop and nothing is
                    // bought.
                    if (!canBuyCards) {
                        PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("info"), UIText.Get("not_enough_gold_buy_more"), delegate() {
                            PopupWindow_Shop.Display(true);
                        });
                        return;
                    }
                    bool spentGold = false;
                    // Sends one purchase_item message per card with per-item audio suppressed; a
                    // failed send stops the loop, and purchases already sent stand.
                    for (int i = 0; i < PurchasedCardsQuantityToBuyMultiples; ++i) {
                        DEObjectData req = new DEObjectData();
                        req.SetString("id", "purchase_item");
                        req.SetString("itemTypeId", item.itemTypeId);
                        req.SetBool("dontPlayAudio", true);
                        if (GameScreen_Town_Home.sendMessageFunc != null) {
                            if (!GameScreen_Town_Home.sendMessageFunc.Invoke(req, false)) {
                                DEDebug.LogError("Unable to send purchase_item message");
                                break;
                            }
                            // True once any message went out, so the spend sound plays and the
                            // connection is flushed once for the batch rather than per item.
                            spentGold = true;
                        }
                    }
                    if (spentGold) {
                        AudioManager.Play("ui_spend_gold");
                        GameScreen_Town_Editor.FlushConnection();
                    }
                });
            });
        }

    }

    // ----------------
    // Main processing, called by DrawCall
    // ----------------

    public override bool Update() {
        InitHandlers();
        return false;
        // No continuous function required. This is a static screen layout, and surely the world is waiting for the door
        // to close before doing any ticking. So nothing changes here...
    }
}
