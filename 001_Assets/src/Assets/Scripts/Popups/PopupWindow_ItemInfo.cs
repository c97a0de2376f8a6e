/*
 * Builds and shows a popup describing one item, adding a purchase panel, a sell panel or a forge
 * recipe depending on the chosen mode. Display gets its contents from BuildItemInfoContents, wraps
 * them in a popup titled "forge" or "info", adds a back button when backHistory has entries, and
 * places the popup in the safe area. BuildItemInfoContents fills the shared labels and icon,
 * clears the combination grid, then hands off to one of three setup methods. Each buy, sell or
 * forge confirmation sends a message with an "id" and the item type through
 * GameScreen_Town_Home.sendMessageFunc, and only acts further when that call returns true. Forge
 * popups opened from one another share a single backHistory list, which acts as a stack of ways
 * back.
 */
using Priralin;
using System;
using System.Collections.Generic;
using UnityEngine;

public static class PopupWindow_ItemInfo
{
    /// <summary>
    /// Chooses which extra panel BuildItemInfoContents adds; Info matches no branch there, so it
    /// shows only the name, description, rarity and icon.
    /// </summary>
    public enum DisplayMode
    {
        Info = 0,
        InfoWithSellOption = 1,
        ForgeDialog = 2,
        PurchaseItemDialog = 3,
        PurchaseKeyDialog = 4,
    }

    /// <summary>
    /// customButtonAction only reaches a button in PurchaseKeyDialog mode. backHistory is used as a
    /// stack: each entry closes the popups and reopens an earlier one.
    /// </summary>
    public static void Display(DEItem item, DisplayMode displayMode, Func<bool> customButtonAction = null, List<Action> backHistory = null)
    {
        // All counts and prices are read from Game.lastKnownHomeTown when the popup is built.
        UIControl_Container popupContent = BuildItemInfoContents(Game.lastKnownHomeTown, item, displayMode, customButtonAction, backHistory);
        string popupTitle;
        if (displayMode == DisplayMode.ForgeDialog) popupTitle = UIText.Get("forge");
        else popupTitle = UIText.Get("info");

        UIControl_Container popUp = PopupWindows.CreatePopUpWindowWithContents(popupTitle, 90, 90, popupContent);

        // The list BuildItemInfoContents creates for a null backHistory never comes back here, so
        // a forge popup opened with null history gets no back button.
        if (backHistory != null && backHistory.Count > 0)
        {
            // Starts from the close button's look, gives it its own id, and swaps its sprite for a
            // left arrow.
            UIControl_Container backButton = PopupWindows.CreateCloseButton();
            backButton.MakeInfoUnique().id = "backButton";
            backButton.info.align = "top right";
            backButton.info.offset = "-12.5%ss, 5.5%ss";
            backButton.info.zOffset = -2.1f;
            backButton.FindControl<UIControl_Sprite>("closeSprite", true).MakeInfoUnique().spriteId = "mw_arrow_left";
            backButton.FindControl<UIControl_Sprite>("closeSprite", true).info.align = "center";
            backButton.FindControl<UIControl_Sprite>("closeSprite", true).info.preserveAspect = true;
            backButton.FindControl<UIControl_Sprite>("closeSprite", true).info.height = "50%";
            backButton.FindControl<UIControl_Sprite>("closeSprite", true).info.offset = "0,0%";

            // Pops the newest entry before running it. With history [A, B], a click runs B and
            // leaves [A], so the popup B reopens sees the shorter list and shows a back button
            // only if A remains.
            backButton.FindControl<UIControl_Button>(true).AddHandler(null,
                delegate (UIControl cw)
                {
                    Action action = backHistory[backHistory.Count - 1];
                    backHistory.RemoveAt(backHistory.Count - 1);
                    action();
                });
            popUp.FindControl<UIControl_Container>("popup_frame", true).Add(backButton);
        }

        Game.uiSafeArea.Add(popUp);
    }

    private static UIControl_Container BuildItemInfoContents(DEGameState gameState, DEItem item, DisplayMode displayMode, Func<bool> customButtonAction, List<Action> backHistory)
    {
        UIControl_Container contents = UISystem.CreateControl<UIControl_Container>("item_info");

        contents.FindControl<UIControl_Label>("itemName", true).text = item.titleText;
        // Only the forge view limits the description, to 145 characters with an ellipsis.
        contents.FindControl<UIControl_Label>("itemDescription", true).text = (displayMode == DisplayMode.ForgeDialog ? UIText.ConstrainToLengthWithEllipse(item.descriptionText, 145) : item.descriptionText);
        // The rarity string is prefixed with the item's card colour.
        contents.FindControl<UIControl_Label>("rarity", true).text = UIText.Get("rarity", item.GetCardUIColour() + item.GetRarityString());

        UIControl_Container inventoryButtonContainer = contents.FindControl<UIControl_Container>("iconContainer", true);
        // The template's icon is replaced by the item's inventory button, with its button disabled
        // so the icon does not react to clicks.
        inventoryButtonContainer.RemoveAll();

        UIControl_Container inventoryButton = PopupWindow_Inventory.CreateInventoryButton(item, false);
        inventoryButton.MakeInfoUnique().size = "100%,130%";
        inventoryButtonContainer.Add(inventoryButton).FindControl<UIControl_Button>(true).enabled = false;

        //setup forge dialog
        UIControl_Grid combinationGrid = contents.FindControl<UIControl_Grid>("combination", true);
        // Cleared in every mode; only the forge branch refills it.
        combinationGrid.RemoveAll();

        if (displayMode == DisplayMode.ForgeDialog)
        {
            // The new list is captured by the forge closures, so every popup reached by forge
            // navigation shares it.
            if (backHistory == null) backHistory = new List<Action>();
            SetupForgeDialog(item, combinationGrid, backHistory);
        }
        else if (displayMode == DisplayMode.PurchaseItemDialog)
        {
            // Item and key purchases differ only in template id and the custom action; passing
            // null here means no handler is added to any custom button.
            SetupBuyItemDialog(gameState, item, contents.FindControl<UIControl_Container>("bottom_container", true), "item_info_purchase_item", null);
        }
        else if (displayMode == DisplayMode.PurchaseKeyDialog)
        {
            SetupBuyItemDialog(gameState, item, contents.FindControl<UIControl_Container>("bottom_container", true), "item_info_purchase_key", customButtonAction);
        }
        else if (displayMode == DisplayMode.InfoWithSellOption)
        {
            SetupSellItemDialog(gameState, item, contents.FindControl<UIControl_Container>("bottom_container", true));
        }

        return contents;
    }

    private static void SetupBuyItemDialog(DEGameState gameState, DEItem item, UIControl_Container container, string buyContainerControlId, Func<bool> customButtonAction)
    {
        // Any earlier panel in the bottom container is removed before the new one is added.
        container.RemoveAll();
        UIControl_Container buyContainer = UISystem.CreateControl<UIControl_Container>(buyContainerControlId);

        // The handler counts copies in the inventory each time it is invoked, rather than once at
        // build time; it shows -1 when there is no game state.
        buyContainer.FindControl<UIControl_Label>("item_quantity", true).AddHandler(delegate (UIControl cw)
        {
            (cw as UIControl_Label).text = (gameState != null ? gameState.inventory.CountItemsOfTypeId(item.itemTypeId) : -1).ToString();
            return true;
        });

        buyContainer.FindControl<UIControl_Label>("currencyAmount", true).text = item.cost.amount.ToString();
        buyContainer.FindControl<UIControl_Sprite>("currencySprite", true).MakeInfoUnique().spriteId = item.cost.iconName;

        //Hook up button
        buyContainer.FindControl<UIControl_Container>("buy_button", true).FindControl<UIControl_Button>(true).AddHandler(null,
            delegate (UIControl cw)
            {
                string confirm_text = UIText.Get("confirm_buy_item", item.titleText);
                PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("confirm"), confirm_text, delegate ()
                {
                    // The purchase message is only sent from inside the callback handed to
                    // DoActionWithCurrencyOffer, together with the item's cost. The shop callback
                    // is its route when gold is lacking.
                    PopupWindows.DoActionWithCurrencyOffer(
						Game.lastKnownHomeTown, 
						item.cost, 
						delegate () {
							DEObjectData purchaseItemMessage = new DEObjectData();
							purchaseItemMessage.SetString ("id", "purchase_item");
							purchaseItemMessage.SetString ("itemTypeId", item.itemTypeId);
							// The session counter goes up only when sendMessageFunc reports
							// success.
							if (GameScreen_Town_Home.sendMessageFunc (purchaseItemMessage, false)) {
								//purchase success! Keep track of how many items have been purchased this session
								DEItem.purchasedItemsThisSession++;
							}
                        }, analyticsOfferId:"Buy gold for item",
                        customOpenShopAction:delegate() {
                            //When no gold is possessed, the buy dialog will route player back to shop
                            PopupWindow_Shop.Display(true);
                        }
                    );
                });
            }
        );

        UIControl_Container customButtonContainer = buyContainer.FindControl<UIControl_Container>("custom_button", true);
        // Both are needed: the template may have no custom button, and without an action the
        // button is left without a handler.
        if (customButtonContainer != null && customButtonAction != null)
        {
            //Hook up custom button
            customButtonContainer.FindControl<UIControl_Button>(true).AddHandler(null,
                delegate (UIControl cw)
                {
                    // The popup closes only when the action returns true; on false it stays open.
                    // The closer is found on the "popUpWindow" ancestor of the bottom container.
                    if (customButtonAction())
                    {
                        // trigger closing of dialog
                        UIHandler_PopUpCloser closeHandler = container.FindParent<UIControl_Container>("popUpWindow").FindHandler<UIHandler_PopUpCloser>();
                        closeHandler.StartClosingAnimation(false);
                    }
                }
            );
        }

        container.Add(buyContainer);
    }

    private static void SetupSellItemDialog(DEGameState gameState, DEItem item, UIControl_Container container)
    {
        container.RemoveAll();

        // An item with no sell price, or with an INVALID currency, leaves the bottom container
        // empty.
        if (item.sellPrice == null || item.sellPrice.currencyType == DECurrencyType.INVALID) return;

        // The quantity is read once here and captured by the closures below, so the label and the
        // sell-all total use this build-time count.
        int itemQuantity = gameState.inventory.CountItemsOfTypeId(item.itemTypeId);
        string id = "item_info_sell_item";
        // A single copy uses the plain sell template. Two or more copies switch to the template
        // that also offers selling all of them.
        if (itemQuantity > 1) id = "item_info_sell_all_items";

        UIControl_Container sellItemContainer = UISystem.CreateControl<UIControl_Container>(id);
        sellItemContainer.FindControl<UIControl_Label>("item_quantity", true).AddHandler(delegate (UIControl cw)
        {
            (cw as UIControl_Label).text = itemQuantity.ToString();
            return true;
        });

        sellItemContainer.FindControl<UIControl_Label>("currencyAmount", true).text = item.sellPrice.amount.ToString();
        sellItemContainer.FindControl<UIControl_Sprite>("currencySprite", true).MakeInfoUnique().spriteId = item.sellPrice.iconName;
        sellItemContainer.FindControl<UIControl_Label>("pricetext", true).text = UIText.Get("sale_price");

        sellItemContainer.FindControl<UIControl_Container>("sell_button", true).FindControl<UIControl_Button>(true).AddHandler(null,
            delegate (UIControl cw)
            {
                // Confirms selling one copy. The message names both the type and this copy's
                // inventoryId.
                string confirm_text = UIText.Get("confirm_sell_item", "#00FFFFFF" + item.titleText, item.sellPrice.currencyColorString + item.sellPrice.amount + " " + item.sellPrice.currencyName);
                PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("confirm"), confirm_text, delegate ()
                {
                    DEObjectData sellItemMessage = new DEObjectData();
                    sellItemMessage.SetString("id", "sell_item");
                    sellItemMessage.SetString("itemTypeId", item.itemTypeId);
                    sellItemMessage.SetLong("inventoryId", item.inventoryId);
                    // All popups close only after a successful send; on failure the confirm closes
                    // and the info popup stays open.
                    if (GameScreen_Town_Home.sendMessageFunc(sellItemMessage, false))
                    {
                        //Close all popups after an item is sold
                        PopupWindows.CloseAllPopUpWindows();
                    }
                });
            }
        );

        // Only the sell-all template is expected to contain this button, so the null check skips
        // the handler for the single-copy template.
        if (sellItemContainer.FindControl<UIControl_Container>("sell_all_button", true) != null)
        {
            sellItemContainer.FindControl<UIControl_Container>("sell_all_button", true).FindControl<UIControl_Button>(true).AddHandler(null,
                delegate (UIControl cw)
                {
                    // The shown total is the unit price times the captured quantity. For example,
                    // a price of 5 with 3 copies shows 15.
                    string confirm_text = UIText.Get("confirm_sell_all_items", "#00FFFFFF" + item.titleText, item.sellPrice.currencyColorString + (item.sellPrice.amount * itemQuantity) + " " + item.sellPrice.currencyName);
                    PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("confirm"), confirm_text, delegate ()
                    {
                        DEObjectData sellItemMessage = new DEObjectData();
                        sellItemMessage.SetString("id", "sell_all_items");
                        sellItemMessage.SetString("itemTypeId", item.itemTypeId);
                        sellItemMessage.SetLong("inventoryId", item.inventoryId);
                        if (GameScreen_Town_Home.sendMessageFunc(sellItemMessage, false))
                        {
                            //Close all popups after an item is sold
                            PopupWindows.CloseAllPopUpWindows();
                        }
                    });
                }
            );
        }

        container.Add(sellItemContainer);
    }

    private static void SetupForgeDialog(DEItem item, UIControl_Grid grid, List<Action> backHistory)
    {
        // The recipe ingredients, in the order they are laid out.
        ImmutableList<DEItem> itemsToForge = item.ItemsToFormThis();

        // With no recipe or no inventory, the grid stays empty and no forge button is added.
        if (itemsToForge == null || itemsToForge.Count <= 0 || Game.lastKnownHomeTown.inventory == null) return;

        // Matched entries are removed from this list so each owned entry covers only one
        // ingredient. For a recipe needing two of X with one X owned, only the first X slot counts
        // as owned.
        List<DEItem> playerItems = Game.lastKnownHomeTown.inventory.GetItemList();

        UIControl_Container previousButton = null;

        for (int i = 0; i < itemsToForge.Count; ++i)
        {
            DEItem requiredItem = itemsToForge[i];

            bool hasItem = false;
            for (int j = 0; playerItems != null && j < playerItems.Count; ++j)
            {
                if (playerItems[j].itemTypeId == itemsToForge[i].itemTypeId)
                {
                    hasItem = true;
                    playerItems.RemoveAt(j);
                    break;
                }
            }

            // previousButton holds the current ingredient's button. After the loop it holds the
            // result button, which is greyed out if forging is impossible.
            previousButton = PopupWindow_Inventory.CreateInventoryButton(requiredItem, false);
            previousButton.MakeInfoUnique().size = "100%h,130%h";

            //clicking on an item sends you to it's info
            if (DEABTestManager.GetBoolValue(Game.lastKnownHomeTown.worldId, "forge_navigation", true)) {
                previousButton.FindControl<UIControl_Button>(true).AddHandler(null,
                    delegate (UIControl cw) {
                        PopupWindows.CloseAllPopUpWindows();
                        // Pushes a way back to this item's forge view before opening the
                        // ingredient's view with the same list. requiredItem is declared inside
                        // the loop, so each handler opens its own ingredient.
                        backHistory.Add(delegate () {
                            PopupWindows.CloseAllPopUpWindows();
                            Display(item, DisplayMode.ForgeDialog, null, backHistory);
                        });
                        Display(requiredItem, DisplayMode.ForgeDialog, null, backHistory);
                    }
                );
            }
            // Forge display
            else
            {
                previousButton.FindControl<UIControl_Button>(true).enabled = false;
            }

            grid.Add(previousButton);

            // A plus sign follows every ingredient but the last, which gets an equals sign, so a
            // two-ingredient recipe reads A + B = result.
            if (i != itemsToForge.Count - 1)
            {
                grid.Add(UISystem.CreateControl("combine_plus"));
            }
            else
            {
                grid.Add(UISystem.CreateControl("combine_equals"));
            }


            // Ingredients not matched in the inventory are shown in black and white.
            if (!hasItem)
            {
                UIHandler_BlackAndWhiteOnIAP.SetShaderRecursively(previousButton, "UITransparentBW");
                UIHandler_BlackAndWhiteOnIAP.SetLabelColoursRecursively(previousButton, Color.white);
            }
        }

        previousButton = PopupWindow_Inventory.CreateInventoryButton(item, false);
        // The result icon is display only.
        previousButton.FindControl<UIControl_Button>(true).enabled = false;
        previousButton.MakeInfoUnique().size = "100%h,130%h";
        grid.Add(previousButton);

        UIControl_Container button = UIGroup.CreateTextButton(UIText.Get("forge"), Color.green, "26%ss, 8%ss");
        button.MakeInfoUnique().align = "bottom";
        button.info.offset = "0,5%ss";
        // The forge button goes on the grid's parent, not the grid, so grid.RemoveAll does not
        // remove it.
        grid.parent.Add(button);

        // Whether the button works is decided by CanForgeItem, not by the per-ingredient matches
        // above.
        if (!Game.lastKnownHomeTown.inventory.CanForgeItem(item))
        {
            //Disable the button and darken the icon and text if player doesn't have required items
            UIHandler_BlackAndWhiteOnIAP.SetShaderRecursively(previousButton, "UITransparentBW");
            UIHandler_BlackAndWhiteOnIAP.SetShaderRecursively(button, "UITransparentBW");
            UIHandler_BlackAndWhiteOnIAP.SetLabelColoursRecursively(previousButton, Color.white);
            UIHandler_BlackAndWhiteOnIAP.SetLabelColoursRecursively(button, Color.white);
            button.FindControl<UIControl_Button>(true).enabled = false;
        }
        else
        {
            button.FindControl<UIControl_Button>(true).AddHandler(null,
                delegate (UIControl cw)
                {
                    //display a popup asking player to confirm if they really want to forge
                    PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("confirm"), UIText.Get("confirm_forge", item.titleText), delegate ()
                    {
                        //Defer the consuming of resources until the message from server indicates that forging was successfull
                        DEObjectData forgeItemMessage = new DEObjectData();
                        forgeItemMessage.SetString("id", "forge_item");
                        forgeItemMessage.SetString("itemTypeId", item.itemTypeId);
                        // Resources are consumed only after the server reports that forging
                        // succeeded, so the view is rebuilt only when the send succeeds.
                        if (GameScreen_Town_Home.sendMessageFunc(forgeItemMessage, false))
                        {
                            //Clean up the forge array before we attempt to rebuild it
                            button.RemoveFromTree();
                            grid.RemoveAll();

                            //Refresh the forge dialog
                            SetupForgeDialog(item, grid, backHistory);
                            // The grid is realigned after being refilled.
                            grid.Realign();

                            // Find the inventory window and fade it out
                            Game.uiSafeArea.Accept(delegate (UIControl ccw, int depth)
                            {
                                if (ccw != null && ccw.info != null && ccw.info.metadata != null
                                    && ccw.info.metadata == "inventory_window")
                                {
                                    ccw.AddHandler<UIHandler_FadeOutSubtreeAndDie>();
                                    return VisitResult.Stop;
                                }
                                return VisitResult.Continue;
                            });
                        }
                    });
                }
            );
        }
    }
}
