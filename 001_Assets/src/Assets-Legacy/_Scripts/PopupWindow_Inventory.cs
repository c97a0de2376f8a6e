/*
 * Builds the inventory popup, a tabbed window with an "available" tab for the town's own items, an
 * "in use" tab for equipped items, and a forge tab that appears only once the mansion level
 * reaches a threshold. Each tab builder records its index in lastOpenTab, so the next Display
 * opens on the same tab. Every tab passes an item list to SetupInnerGrid, which sorts it, can
 * merge duplicates by type id, builds one card per entry with CreateInventoryButton and routes
 * card clicks to that tab's callback. Actions that change state (use, use all, unequip) send a
 * DEObjectData message through GameScreen_Town_Home.sendMessageFunc and close or refresh the UI
 * only when the send reports success.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Priralin;

public static class PopupWindow_Inventory {

    /// <summary>
    /// Index of the tab most recently built: 0 is available, 1 is in use and 2 is forge. Because
    /// the field is static, the value carries over from one opening of the window to the next.
    /// </summary>
    static int lastOpenTab = 0;

    public static void Display() {
        // The forge threshold comes from a test value keyed by the home town's world id and
        // defaults to 4, so with the default a mansion at level 4 or higher gets the forge tab.
        bool hasForge = (GameScreen_Town_Home.GetMansionLevel() >= DEABTestManager.GetIntValue(Game.lastKnownHomeTown.worldId, "forge_mansion_level", 4));
        // The tabs' size string depends on whether a third tab will be shown.
        string contentHeight =  (hasForge) ?  "25%ss,100%" : "45%ss,100%";

        // Display must only be called while the current screen is a GameScreen_Town, because the
        // cast would give null and reading .world from it would throw.
        var gameState = (Game.currentScreen as GameScreen_Town).world;
        // The content builders are passed as delegates, so each one runs, and updates lastOpenTab,
        // only when its tab's contents are actually built.
        var normalTab = PopUpTab.Create(UIText.Get("available"), () => BuildInventoryContents(gameState), sizeString: contentHeight, enabledByDefault: (lastOpenTab == 0));
        var inUseTab = PopUpTab.Create(UIText.Get("in_use"), () => BuildItemsInUseContents(gameState), sizeString: contentHeight, enabledByDefault: (lastOpenTab == 1));
        var forgeTab = PopUpTab.Create(UIText.Get("forge"), () => BuildForgeItemsContents(gameState), sizeString: contentHeight, enabledByDefault: (lastOpenTab == 2));
        
        // The forge tab object is always created, but it is only handed to the window when
        // hasForge is true.
        var window = (hasForge) ? PopupWindow_Tabbed.Display(UIText.Get("inventory"), true, normalTab, inUseTab, forgeTab) : PopupWindow_Tabbed.Display(UIText.Get("inventory"), true, normalTab, inUseTab);
        // Strips these named parts of the standard popup frame from this window.
        window.TryRemove("stone_sd");
        window.TryRemove("popup_background_contents");
        window.TryRemove("stone_image_drawcall");
        // Tags the window with the "inventory_window" metadata after making its info unique to
        // this control.
        window.MakeInfoUnique().metadata = "inventory_window";
    }

    private static UIControl_Container BuildInventoryContents(DEGameState gameState) {
        lastOpenTab = 0;

        var contents = UISystem.CreateControl<UIControl_Container>("inventory_contents");
        // The menu always starts with an Info button that includes the sell option. Use is added
        // when the item has useOnGameState, and Use All is added when the inventory holds several
        // of that type.
        Action<DEItem> onClickCallback = (item) => {
            var buttonsBuilder = CreatePopUpBuilderWithItemInfo(item, PopupWindow_ItemInfo.DisplayMode.InfoWithSellOption); 
            
            if (item != null && item.useOnGameState != null) {

                buttonsBuilder.AddButton(UIText.Get("use"), (cw) => {
                    // Keys send no message: they close every popup and set the rewards screen
                    // flag.
                    if (item is DEItem_Key) {
                        PopupWindows.CloseAllPopUpWindows();
                        UIGroupState.rewardsScreen = true;
                    } else {
                        // Other items ask for confirmation and then send use_item. Popups close
                        // only if the send succeeded; otherwise they stay open.
                        PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("confirm"), UIText.Get("are_you_sure_youd_like_to_use_item", item.titleText), () => {
                            var message = CreateUseItemMessage(item);
                            var success = GameScreen_Town_Home.sendMessageFunc(message);
                            if (success) {
                                PopupWindows.CloseAllPopUpWindows();
                            }
                        }, 60, 60, confirmTextId: "okay", cancelTextId: "cancel");
                    }
                });

                // For example, with 3 items of one type id this button is shown, but with a single
                // item it is not. Keys never get it.
                if (gameState.inventory.CountItemsOfTypeId(item.itemTypeId) > 1  && !(item is DEItem_Key)) {
                    buttonsBuilder.AddButton(UIText.Get("use_all"), (cw) => {
                        PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("confirm"), UIText.Get("confirm_use_all_items", item.titleText), () => {
                            var message = CreateUseAllItemsMessage(item);
                            var success = GameScreen_Town_Home.sendMessageFunc(message);
                            if (success) {
                                PopupWindows.CloseAllPopUpWindows();
                            }
                        }, 60, 60, confirmTextId: "okay", cancelTextId: "cancel");
                    }); 
                }		
            }
				// An option count of 1 means only the Info button from
				// CreatePopUpBuilderWithItemInfo was added, so the menu is skipped and the item
				// info opens directly.
				if (buttonsBuilder.optionCount==1) //no buttons
					PopupWindow_ItemInfo.Display(item, PopupWindow_ItemInfo.DisplayMode.InfoWithSellOption, null, null); //bypass popup menu 
				else
            	buttonsBuilder.Display(34, RenderZOffsets.POP_UP_MENUS);
        };
        var gridControl = contents.FindControl<UIControl_Grid>("items", true);
        var gridInventory = gameState.inventory.GetItemList();
        // Stacking is on here, so several items of one type show as a single card with a count.
        SetupInnerGrid(gridControl, gridInventory, true, onClickCallback);
        return contents;
    }

    /// <summary>
    /// Both message builders carry the clicked item's inventoryId and itemTypeId and differ only in
    /// their "id" string.
    /// </summary>
    public static DEObjectData CreateUseItemMessage(DEItem item) {
        var data = new DEObjectData();
        data.SetString("id", "use_item");
        data.SetLong("inventoryId", item.inventoryId);
        data.SetString("itemTypeId", item.itemTypeId);
        return data;
    }

    public static DEObjectData CreateUseAllItemsMessage(DEItem item) {
        var data = new DEObjectData();
        data.SetString("id", "use_all_items");
        data.SetLong("inventoryId", item.inventoryId);
        data.SetString("itemTypeId", item.itemTypeId);
        return data;
    }

    private static UIControl_Container BuildItemsInUseContents(DEGameState gameState) {
        lastOpenTab = 1;

        var contents = UISystem.CreateControl<UIControl_Container>("inventory_contents");
        // The setup is kept separate so the unequip callback can rebuild this same container in
        // place.
        BuildItemsInUseContents_Setup(contents, gameState);

        return contents;
    }

    private static void BuildItemsInUseContents_Setup(UIControl_Container contents, DEGameState gameState) {
        contents.FindControl<UIControl_Label>("top_text", true).text = UIText.Get("items_in_use");
        Action<DEItem> onClickCallback = (item) => {
            var buttonsBuilder = CreatePopUpBuilderWithItemInfo(item, PopupWindow_ItemInfo.DisplayMode.Info); 

            // Show and Unequip both need the structure that owns the item's inventory, so items
            // without one get only the Info button.
            if (item != null && item.inventory != null && item.inventory.owner != null) {
                buttonsBuilder.AddButton(UIText.Get("show"), (cw) => {
                    PopupWindows.CloseAllPopUpWindows();

                    // Zooms to the midpoint of the allowed range, e.g. a minimum of 1 and a
                    // maximum of 5 gives 3, before centring on the owning structure and selecting
                    // it.
                    Map.zoom = (Map.maxZoom + Map.minZoom) / 2;
                    Map.SetCameraWorldPos(item.inventory.owner.position2D);
                    Input_StructureMovement.SelectStructure(item.inventory.owner);
                    PopupWindows.DisplayInfoPopUp(item.inventory.owner, true);
                }); 
                
                // Unequipping is offered only on the home town screen.
                if (Game.currentScreenId == GameScreenId.Town_Home) {
                    AddUnequipButton(buttonsBuilder, item, item.inventory.owner, () => {
                        // Refresh the contents of the window.
                        BuildItemsInUseContents_Setup(contents, gameState);
                        contents.Realign();
                    });
                }
            }
            buttonsBuilder.Display(34, RenderZOffsets.POP_UP_MENUS); 
        }; 
        
        var gridControl = contents.FindControl<UIControl_Grid>("items", true); 
        var gridInventory = DEInventory.GetAllEquippedItems(gameState);
        // Stacking is off here, so every equipped item gets its own card.
        SetupInnerGrid(gridControl, gridInventory, false, onClickCallback); 
    }

    private static UIControl_Container BuildForgeItemsContents(DEGameState gameState) {
        lastOpenTab = 2;

        var contents = UISystem.CreateControl<UIControl_Container>("inventory_contents");
        contents.FindControl<UIControl_Label>("top_text", true).text = UIText.Get("forge_items");
        Action<DEItem> onClickCallback = item => {
            PopupWindow_ItemInfo.Display(item, PopupWindow_ItemInfo.DisplayMode.ForgeDialog);
        };
        
        var gridControl = contents.FindControl<UIControl_Grid>("items", true);
        var gridInventory = gameState.inventory.GetItemList(); 
        // Starts from one instance of each item type and removes the types that cannot be forged
        // from this inventory. The loop below walks backwards so that RemoveAt does not shift
        // items still waiting to be checked.
        var list = DEItem.CreateOneOfEachType();

        // Filter out the list - we only want items that can be made from 
        // the raw object items in this inventory.
        for (int i = list.Count - 1; i >= 0; --i) {
            DEItem item = list[i];
            var requiredRawObjectItems = item.ItemsToFormThis();
				// Types with no forging recipe are dropped.
				if (requiredRawObjectItems == null || requiredRawObjectItems.Count == 0) {
					list.RemoveAt(i);
					continue;
				}
			
            bool hasAtLeastOne = false;
            // A single required raw type present in the inventory is enough to keep the item; the
            // code does not require all of them.
            for (int j = 0; j < requiredRawObjectItems.Count; ++j) { 
                if (DEItem.ContainsItemOfType(gridInventory, requiredRawObjectItems[j].itemTypeId)) {
                    hasAtLeastOne = true;
                    break;
                }
            }
            // For these items the previous level is the base class of the item's type. That item
            // must also be in the inventory, or the item is dropped even if the raw check passed.
            if (item.forgeCombinationUsesPreviousLevelItems) {
                var previousLevelType = item.GetType().BaseType;
                var previousLevelItem = MWActivator.CreateInstance(previousLevelType) as DEItem;
            
                // We want to require the previous level item to be dispayed even if the above condition succeeded.
                if (!DEItem.ContainsItemOfType(gridInventory, previousLevelItem.itemTypeId)) {
                    hasAtLeastOne = false;
                }
            }

            if (hasAtLeastOne) {
                continue;
            }
            list.RemoveAt(i);
        }

        // Items the home town's inventory cannot forge yet stay listed and clickable, but they are
        // drawn in black and white with white labels.
        Action<DEItem, UIControl_Container> onCardCreate = (DEItem item, UIControl_Container c) => {
            if (!Game.lastKnownHomeTown.inventory.CanForgeItem(item)) {
                UIHandler_BlackAndWhiteOnIAP.SetShaderRecursively(c, "UITransparentBW (ClipTop)");
                UIHandler_BlackAndWhiteOnIAP.SetLabelColoursRecursively(c, Color.white);
            }
        };
        SetupInnerGrid(gridControl, list, false, onClickCallback, onCardCreate); 

        return contents;
    }

    /// <summary>
    /// Every menu starts with exactly one button, labelled "forge" in ForgeDialog mode and "info"
    /// otherwise; callers rely on this when they test optionCount.
    /// </summary>
    public static PopUpMenuBuilder CreatePopUpBuilderWithItemInfo(DEItem item, PopupWindow_ItemInfo.DisplayMode displayMode) {
        var buttonsBuilder = new PopUpMenuBuilder();
        buttonsBuilder.AddButton((displayMode == PopupWindow_ItemInfo.DisplayMode.ForgeDialog) ? UIText.Get("forge") : UIText.Get("info"), (cw) => { 
            PopupWindow_ItemInfo.Display(item, displayMode); 
        });
        return buttonsBuilder;
    }

    public static void SetupInnerGrid(UIControl_Grid grid, List<DEItem> inventory, bool stackDuplicates, Action<DEItem> buttonClickedHandler = null, Action<DEItem, UIControl_Container> postProcessControl = null) {
        grid.RemoveAll();

        // Sorts the given list in place, and does so before the null check below. Two ids are
        // scanned while they match; if both have a digit at the same position after the first
        // character, the rest from that position is compared as a number. For example, "gem2"
        // against "gem10" compares 2 with 10, so gem2 comes first, whereas a plain string
        // comparison would put gem10 first.
        inventory.Sort((DEItem a, DEItem b) => {
            //if my type is higher grade then we always want the items at the bottom
            //so that the comparison is numeric instead of alphabetical e.g. with 10 items
            int lastCommonCharecterIndex = -1; 
            for (int i = 0; i < a.itemTypeId.Length && i < b.itemTypeId.Length; i++) {
                // The i > 0 condition means a digit in the first character never triggers the
                // numeric comparison.
                if (i > 0 && char.IsDigit(a.itemTypeId[i])==true && char.IsDigit(b.itemTypeId[i])==true) {
                    lastCommonCharecterIndex = i;
                    break;
                }
                else if (a.itemTypeId[i] != b.itemTypeId[i]) {
                    break;
                }
            }
            if (lastCommonCharecterIndex >= 0) {
                //we need to compare the string with its leading numbers intact
                string aa = a.itemTypeId.Substring(lastCommonCharecterIndex);
                string bb = b.itemTypeId.Substring(lastCommonCharecterIndex);
                Int32 aaNumeric = 0;
                Int32 bbNumeric = 0;
                // If a remainder is not a whole integer, such as "2a", TryParse leaves the value
                // at 0, so that id sorts as 0.
                Int32.TryParse(aa, out aaNumeric);
                Int32.TryParse(bb, out bbNumeric);
                return aaNumeric.CompareTo(bbNumeric);
            }
            else {
                // If the ids differ before any shared digit position, or contain no such digit,
                // the plain string comparison decides.
                return a.itemTypeId.CompareTo(b.itemTypeId);
            }
        });


        if (inventory != null) {
            if (stackDuplicates) {
                // Quantities are keyed by type id. For each key, the first item of that type in
                // the sorted list stands in as the card.
                var quantities = DEInventory.ComputeItemQuantities(inventory);
                if (quantities != null && quantities.Count > 0) {
                    // Setup each inventory slot
                    foreach (var kvp in quantities) {
                        // Locate the item in the inventory to display.
                        DEItem item = null;
                        for (int i = 0; i < inventory.Count; ++i) {
                            if (inventory[i].itemTypeId == kvp.Key) {
                                item = inventory[i];
                                break;
                            }
                        }
                        if (item == null) continue;
                        int quantity = kvp.Value;

                        // The count label appears only for stacks, e.g. "x3" for 3 items; a single
                        // item gets no top-right text.
                        var button = CreateInventoryButton(item, /* clipShader */ true, (quantity > 1) ? "x" + quantity : null);
                        
                        // The tolerance is a negative tenth of the screen height, e.g. -108 on a
                        // 1080-pixel-high screen.
                        button.FindControl<UIControl_DrawCall>(true).AddHandler<UIHandler_DisableWhenInvisible>().bottomTolerance = -(int)(Screen.height * 0.1f);

                        if (postProcessControl != null) {
                            postProcessControl(item, button); 
                        }

                        grid.Add<UIControl_Container>(button);
                        if (buttonClickedHandler != null) { 
                            button.FindControl<UIControl_Button>(true).AddHandler(null, (cw) => {
                                buttonClickedHandler(item);
                            });
                        }
                    } 
                }
            } else {
                for (int i = 0; i < inventory.Count; ++i) {
                    // item is declared inside the loop body, so each click handler captures its
                    // own item rather than the last one.
                    var item = inventory[i];
                    var button = CreateInventoryButton(item, /* clipShader */ true);
                    button.FindControl<UIControl_DrawCall>(true).AddHandler<UIHandler_DisableWhenInvisible>().bottomTolerance = -(int)(Screen.height * 0.1f);

                    if (postProcessControl != null) {
                        postProcessControl(item, button);
                    }

                    grid.Add<UIControl_Container>(button);
                    if (buttonClickedHandler != null) { 
                        button.FindControl<UIControl_Button>(true).AddHandler(null, (cw) => {
                            buttonClickedHandler(item);
                        });
                    }
                } 
            }
        }

        // Assumes 6 cards per row, with 14 per row plus 4. For example, 13 cards gives ceil(13/6)
        // = 3 rows, so 4 + 42 = 46, written as "100%,46%ss"; an empty grid gives 4.
        int height = 4 + 14 * (int) Mathf.Ceil((float)grid.ChildCount() / (float)6);
        grid.MakeInfoUnique().size = "100%," + height + "%ss";
    }

    public static UIControl_Container CreateInventoryButton(DEItem item, bool useClippingShader, Func<string> topRightTextFunc) {
        // A placeholder " " is passed so the top-right label is kept. Then a handler is attached
        // that sets the label text from topRightTextFunc each time the handler runs.
        var c = CreateInventoryButton(item, useClippingShader, (topRightTextFunc != null) ? " " : null, null);
        if (c != null && topRightTextFunc != null) c.FindControl<UIControl_Label>("top_right_text", true).AddHandler((cw) => { (cw as UIControl_Label).text = topRightTextFunc(); return true; }, null);
        return c;
    }

    public static UIControl_Container CreateInventoryButton(DEItem item, bool useClippingShader = false, string topRightText = null, string bottomLeftText = null) { 
        var control = UISystem.CreateControl<UIControl_Container>("item_button"); 

        var itemBackgound = control.FindControl<UIControl_Sprite>("item_background", true);
        itemBackgound.MakeInfoUnique(); 
        // Background sprite by rarity; any rarity not listed falls back to the common background.
        switch (item.rarity) { 
            case DEItem.Rarity.Common:
                itemBackgound.info.spriteId = "item_background_common";
                break;
            case DEItem.Rarity.Rare:
                itemBackgound.info.spriteId = "item_background_rare";
                break;
            case DEItem.Rarity.SuperRare:
                itemBackgound.info.spriteId = "item_background_superrare";
                break;
            case DEItem.Rarity.Epic:
                itemBackgound.info.spriteId = "item_background_epic";
                break;
            case DEItem.Rarity.Legendary:
                itemBackgound.info.spriteId = "item_background_legendary";
                break;
            default:
                itemBackgound.info.spriteId = "item_background_common";
                break;        
        }

        //Custom background control overrides the background.
        if ((item.customBackgroundSprite != null) && (item.customBackgroundSprite.Length > 0)) {
             itemBackgound.info.spriteId = item.customBackgroundSprite;
        }

        if ((item.customBackgroundSprite != null) && (item.customBackgroundSprite.Length == 0)) {
            itemBackgound.info.SetColor(new Color(1f,1f,1f,0f));
        }

        // Determine the colour of the card and it's associated labels.
        var cardColour = item.GetCardColour();
     
        // Remove/adapt any elements 
        if (item.rarity >= DEItem.Rarity.SuperRare) {
            var bgHighlight = control.FindControl<UIControl_NineSlice>("bghighlight", true);
            if (bgHighlight != null) bgHighlight.MakeInfoUnique().SetColor(cardColour);
        } else {
            //remove highlights
            var highlights = control.FindControl<UIControl_Container>("highlights", true);
            if (highlights != null) highlights.RemoveFromTree();
        }

        // Each label's info is made unique before it is coloured.
        var bottomTextInfo = control.FindControl<UIControl_Label>("bottom_text", true).MakeInfoUnique();
        var bottomLeftTextInfo = control.FindControl<UIControl_Label>("bottom_left_text", true).MakeInfoUnique();
        var topRightTextInfo = control.FindControl<UIControl_Label>("top_right_text", true).MakeInfoUnique();

        // set colours
        bottomTextInfo.SetColor(cardColour);
        bottomLeftTextInfo.SetColor(cardColour);
        topRightTextInfo.SetColor(cardColour);
       
        var itemIcon = control.FindControl<UIControl_Container>("atlas_image", true).MakeInfoUnique();
        itemIcon.url = item.iconPath;

        var itemSpriteIcon = control.FindControl<UIControl_Sprite>("icon_sprite", true);
        itemSpriteIcon.MakeInfoUnique();
        // Full icons span the card width, aligned to the bottom or the centre. Other icons are
        // centred at 90% width with their height capped and their aspect ratio kept.
        if (item.isFullIcon)
        {
            itemSpriteIcon.info.width = "100%"; 
            if (item.bottomAlignIcon)
            {
                itemSpriteIcon.info.align = "bottom"; 
            }
            else
            {
                itemSpriteIcon.info.align = "center"; 
            } 
        }
        else
        {
            itemSpriteIcon.info.width = "90%";
            itemSpriteIcon.info.align = "center";
            itemSpriteIcon.info.offset = "0,0%";
            itemSpriteIcon.info.maxHeight = "90%";
            itemSpriteIcon.info.preserveAspect = true;
        }
        
        if (item.additionalIconControl!=null)
        {
            // The extra control is created from the item's control name and nested under the icon
            // sprite, but only if creation returns a control.
            var additionalIcon = UISystem.CreateControl<UIControl>(item.additionalIconControl);
            if (additionalIcon != null) itemSpriteIcon.Add<UIControl>(additionalIcon);
        }

        // A null or empty top-right text removes that label's draw call entirely, which is why the
        // Func overload passes " ".
        if (topRightText != null && topRightText.Length > 0) {
            var topRightTextLabel = control.FindControl<UIControl_Label>("top_right_text", true);
            topRightTextLabel.text = topRightText; 
        } else {
            var topRightTextDrawCall = control.FindControl<UIControl>("top_right_text_drawcall", true);
            topRightTextDrawCall.RemoveFromTree();
        }
        control.FindControl<UIControl_Label>("bottom_text", true).text = item.bottomText;

        // As with the top-right text, a missing bottom-left text removes its label from the tree.
        if (bottomLeftText != null && bottomLeftText.Length > 0) {
            var bottomLeftTextLabel = control.FindControl<UIControl_Label>("bottom_left_text", true); 
            bottomLeftTextLabel.text = bottomLeftText; 
        } else {
            var bottomLeftTextLabel = control.FindControl<UIControl>("bottom_left_text", true); 
            bottomLeftTextLabel.RemoveFromTree(); 
        }

        return control; 
    } 

    /// <summary>
    /// Sends unequip_item with the structure's id and the item's inventory and type ids. On success
    /// it plays the unequip sound and invokes successCallback if one was given; if the send fails,
    /// nothing else happens.
    /// </summary>
    public static void AddUnequipButton(PopUpMenuBuilder builder, DEItem equippedItem, DEObject_Structure structure, Action successCallback) {
        builder.AddButton(UIText.Get("unequip"), (cw) => {
            var message = new DEObjectData();
            message.SetString("id", "unequip_item"); 
            message.SetInt("objectId", structure.id);
            message.SetLong("inventoryId", equippedItem.inventoryId);
            message.SetString("itemTypeId", equippedItem.itemTypeId);
            bool success = GameScreen_Town_Home.sendMessageFunc(message);

            if (success) {
                AudioManager.Play("unequip_item");
                if (successCallback != null) successCallback();
            }
        });
    }
}
