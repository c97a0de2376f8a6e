/*
 * Builds popup windows that list rewards in a grid of cards. One is a special-offer window with a
 * live expiry countdown, currency and item cards, a banner image and a store-priced purchase
 * button. The other is a plain item-list window whose bottom button only closes popups. Each
 * window is built in two steps: a Create...Contents method fills a "specialOfferContents"
 * template, then a Display method wraps it in a generic popup, adds it to the safe-area root,
 * removes four named frame controls and wires the close button. Item cards open an item-info popup
 * when tapped, and the purchase button orders the offer's product through the in-app purchase
 * manager.
 */
using System;
using System.Runtime.CompilerServices;
using Priralin;
using UnityEngine;

public static class PopupWindow_SpecialOffer {
	public static void Display(DESpecialOffer offer) {
		if (offer != null) {
			// Any open popups are closed before the offer window is built, so the offer is the
			// only popup left on screen.
			PopupWindows.CloseAllPopUpWindows();
			UIControl_Container contents = CreateSpecialOfferContents(offer);
			UIControl_Container popUp = PopupWindows.CreatePopUpWindowWithContents(UIText.Get("options"), 100, 100, contents, null, false, 0x1e, -1048f, 0, false, true, null, true);
			Game.uiSafeArea.Add(popUp, true, -1);
			// The same four named controls are also removed in DisplayItemQuantityListWindow, so
			// both windows end up with the same stripped frame around their contents.
			UIControl.TryRemove(popUp, "stone_sd");
			UIControl.TryRemove(popUp, "popup_background_contents");
			UIControl.TryRemove(popUp, "stone_image_drawcall");
			UIControl.TryRemove(popUp, "popUpHeadingBgDrawCall");
			// The title is set on the contents control, not on the popup frame, from the offer's
			// text id.
			contents.FindControl<UIControl_Label>("titleBarText", true).text = UIText.Get(offer.offerTitleTextId);
			UIControl_Container closeButtonContainer = popUp.FindControl<UIControl_Container>("closeButton", true);
			UIControl_Button closeButton = closeButtonContainer.FindControl<UIControl_Button>(true);
			Action<UIControl> closeAction = delegate(UIControl cw) {
				PopupWindows.CloseAllPopUpWindows();
			};
			closeButton.AddHandler(null, closeAction, null);
		} else {
			DEDebug.LogError("No invalid offer to display");
		}
	}

	public static UIControl_Container CreateSpecialOfferContents(DESpecialOffer offer) {
		UIControl_Container contents = UISystem.CreateControl<UIControl_Container>("specialOfferContents");
		if (UISystem.hasSafeArea) {
			// The bottom bar's size is overridden only when the UI system reports a safe area;
			// otherwise the template's own size stays.
			var bottomBarInfo = contents.FindControl<UIControl_Container>("bottom_bar", true).MakeInfoUnique();
			bottomBarInfo.size = "100%, 18%ss";
		}
		UIControl_Label timerText = contents.FindControl<UIControl_Label>("timerText", true);
		// The handler rebuilds the text from offer.timeToExpiry on every call, so the countdown
		// follows the offer's remaining time rather than a value fixed at build time.
		Func<UIControl, bool> updateTimer = delegate(UIControl cw) {
			timerText.text = UIText.Get("offer_ends_in", UIText.ToStandardTimeString(offer.timeToExpiry, false));
			return true;
		};
		timerText.AddHandler(updateTimer, null, null);
		// Currency cards are added to the grid first, then item cards, then three spacers, and
		// that is the order they appear in.
		for (int i = 0; i < offer.CountCurrencies(); i++) {
			UIControl_Container currencyCard = UISystem.CreateControl<UIControl_Container>("specialOfferCurrency");
			var iconInfo = currencyCard.FindControl<UIControl_Sprite>("iconSprite", true).MakeInfoUnique();
			iconInfo.spriteId = offer.GetCurrency(i).iconName;
			currencyCard.FindControl<UIControl_Label>("quantityText", true).text = "x #FF0000FF" + offer.GetCurrency(i).amount;
			contents.FindControl<UIControl_Grid>("itemsGrid", true).Add(currencyCard, true, -1);
		}
		// The offer itself is passed as the item list, so its item quantities become the item
		// cards.
		PopupWindow_SpecialOffer.AddItemsToGrid(contents, offer);
		for (int i = 0; i < 3; i++) {
			contents.FindControl<UIControl_Grid>("itemsGrid", true).Add(UISystem.CreateControl("specialOfferSpacer"), true, -1);
		}
		UIControl_Container bannerImage = contents.FindControl<UIControl_Container>("www_image", true);
		// The banner URL is set only if the template actually contains a "www_image" control.
		if (bannerImage != null) {
			var bannerInfo = bannerImage.MakeInfoUnique();
			bannerInfo.url = offer.bannerURL;
		}
		// The price goes through three steps: the store price for the resolved product id, then
		// currency-symbol formatting, then insertion into the "only_xxx" text.
		string productPrice = GameInAppPurchaseManager.GetProductPrice(offer.GetResolvedProductId());
		productPrice = DECurrencySymbols.FormatPrice(productPrice);
		productPrice = UIText.Get("only_xxx", productPrice);
		contents.FindControl<UIControl_Container>("purchaseButton", true).SetTextInChildLabels(productPrice);
		UIControl_Button purchaseButton = contents.FindControl<UIControl_Container>("purchaseButton", true).FindControl<UIControl_Button>(true);
		if (purchaseButton != null) {
			// Runs as the button's update handler and disables the button while the purchase
			// manager is busy, so a second order cannot be placed while one is pending.
			Func<UIControl, bool> updateEnabled = delegate(UIControl cw) {
				purchaseButton.enabled = !GameInAppPurchaseManager.IsBusy();
				return true;
			};
			Action<UIControl> action = delegate(UIControl cw) {
				// The product id is resolved again at click time instead of reusing the id used
				// for the price label.
				GameInAppPurchaseManager.OrderPurchase(offer.GetResolvedProductId());
			};
			purchaseButton.AddHandler(updateEnabled, action, null);
		}
		return contents;
	}

	/// <summary>
	/// Fills the grid with one card per item quantity. The template's icon sprite is replaced by an
	/// inventory button that shows the item, and a tap on that button opens the item's info popup.
	/// </summary>
	private static void AddItemsToGrid(UIControl_Container container, DEItemQuantityList itemList) {
		for (int i = 0; i < itemList.CountItemQuantities(); i++) {
			UIControl_Container itemCard = UISystem.CreateControl<UIControl_Container>("specialOfferCard");
			UIControl_Sprite iconSprite = itemCard.FindControl<UIControl_Sprite>("iconSprite", true);
			iconSprite.RemoveFromTree();
			UIControl_Container inventoryButton = PopupWindow_Inventory.CreateInventoryButton(itemList.GetItemQuantity(i).first, true, null, null);
			itemCard.FindControl<UIControl_Container>("iconContainer", true).Add(inventoryButton, true, -1);
			itemCard.FindControl<UIControl_Label>("quantityText", true).text = "x #50FF50FF" + itemList.GetItemQuantity(i).second;
			container.FindControl<UIControl_Grid>("itemsGrid", true).Add(itemCard, true, -1);
			// The item is copied into a local inside the loop, so each closure captures its own
			// item; capturing i instead would leave every button reading the loop's final value.
			DEItem itemToDisplay = itemList.GetItemQuantity(i).first;
			UIControl_Button itemButton = inventoryButton.FindControl<UIControl_Button>(true);
			Action<UIControl> action = delegate(UIControl cw) {
				PopupWindow_ItemInfo.Display(itemToDisplay, PopupWindow_ItemInfo.DisplayMode.Info, null, null);
			};
			itemButton.AddHandler(null, action, null);
		}
	}

	/// <summary>
	/// Unlike Display, this method does not close existing popups first, and it leaves the title to
	/// CreateMultipleItemQuantityWindowContents.
	/// </summary>
	public static void DisplayItemQuantityListWindow(DEItemQuantityList offer, string titleBarText, UIControl_Container header) {
		UIControl_Container contents = PopupWindow_SpecialOffer.CreateMultipleItemQuantityWindowContents(offer, titleBarText, header);
		UIControl_Container popUp = PopupWindows.CreatePopUpWindowWithContents(UIText.Get("options"), 100, 100, contents, null, false, 0x1e, -1048f, 0, false, true, null, true);
		Game.uiSafeArea.Add(popUp, true, -1);
		UIControl.TryRemove(popUp, "stone_sd");
		UIControl.TryRemove(popUp, "popup_background_contents");
		UIControl.TryRemove(popUp, "stone_image_drawcall");
		UIControl.TryRemove(popUp, "popUpHeadingBgDrawCall");
		UIControl_Container closeButtonContainer = popUp.FindControl<UIControl_Container>("closeButton", true);
		UIControl_Button closeButton = closeButtonContainer.FindControl<UIControl_Button>(true);
		Action<UIControl> closeAction = delegate(UIControl cw) {
			PopupWindows.CloseAllPopUpWindows();
		};
		closeButton.AddHandler(null, closeAction, null);
	}

	/// <summary>
	/// Reuses the special-offer template for a plain list. The timer is blanked, the title comes
	/// from the argument, the banner is removed, the optional header is inserted into a grid, and
	/// the purchase button becomes an "okay" button that closes all popups.
	/// </summary>
	public static UIControl_Container CreateMultipleItemQuantityWindowContents(DEItemQuantityList offer, string titleBarText, UIControl_Container header) {
		UIControl_Container contents = UISystem.CreateControl<UIControl_Container>("specialOfferContents");
		if (UISystem.hasSafeArea) {
			var bottomBarInfo = contents.FindControl<UIControl_Container>("bottom_bar", true).MakeInfoUnique();
			bottomBarInfo.size = "100%, 18%ss";
		}
		// The timer is blanked because this window has no expiry to count down.
		contents.FindControl<UIControl_Label>("timerText", true).text = string.Empty;
		contents.FindControl<UIControl_Label>("titleBarText", true).text = titleBarText;
		var titleInfo = contents.FindControl<UIControl_Label>("titleBarText", true).MakeInfoUnique();
		titleInfo.offset = "0,0";
		for (int i = 0; i < offer.CountItemQuantities(); i++) {
			UIControl_Container itemCard = UISystem.CreateControl<UIControl_Container>("specialOfferCard");
			UIControl_Sprite iconSprite = itemCard.FindControl<UIControl_Sprite>("iconSprite", true);
			iconSprite.RemoveFromTree();
			UIControl_Container inventoryButton = PopupWindow_Inventory.CreateInventoryButton(offer.GetItemQuantity(i).first, true, null, null);
			itemCard.FindControl<UIControl_Container>("iconContainer", true).Add(inventoryButton, true, -1);
			itemCard.FindControl<UIControl_Label>("quantityText", true).text = "x #50FF50FF" + offer.GetItemQuantity(i).second;
			contents.FindControl<UIControl_Grid>("itemsGrid", true).Add(itemCard, true, -1);
			DEItem itemToDisplay = offer.GetItemQuantity(i).first;
			UIControl_Button itemButton = inventoryButton.FindControl<UIControl_Button>(true);
			Action<UIControl> action = delegate(UIControl cw) {
				PopupWindow_ItemInfo.Display(itemToDisplay, PopupWindow_ItemInfo.DisplayMode.Info, null, null);
			};
			itemButton.AddHandler(null, action, null);
		}
		for (int i = 0; i < 3; i++) {
			contents.FindControl<UIControl_Grid>("itemsGrid", true).Add(UISystem.CreateControl("specialOfferSpacer"), true, -1);
		}
		contents.FindControl<UIControl_Container>("www_image", true).RemoveFromTree();
		if (header != null) {
			// The header goes in at index 1 of the first grid found under contents, which is not
			// looked up by name as "itemsGrid" is.
			contents.FindControl<UIControl_Grid>(true).Add(header, false, 1);
		}
		contents.FindControl<UIControl_Container>("purchaseButton", true).SetTextInChildLabels(UIText.Get("okay"));
		UIControl_Button okayButton = contents.FindControl<UIControl_Container>("purchaseButton", true).FindControl<UIControl_Button>(true);
		if (okayButton != null) {
			Action<UIControl> closeAction = delegate(UIControl cw) {
				PopupWindows.CloseAllPopUpWindows();
			};
			okayButton.AddHandler(null, closeAction, null);
		}
		return contents;
	}
}
