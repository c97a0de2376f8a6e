/*
 * Handles the special offer in two ways: Update opens the offer window once per offer, and the
 * group shows a button with a live countdown that reopens it. The automatic popup waits until a
 * store price is known for the offer's product, no tutorial is running and no popup window is
 * open. It then closes any other popups first. The static hasShownWindow flag is shared by all
 * instances and resets only when the home town has no offer.
 */
using System;
using Priralin;
using UnityEngine;

public class UIGroup_SpecialOfferButton : UIGroup {
	private UIControl_Container container;
	static bool hasShownWindow = false;
	private DateTime lastInvisibleAt = DateTime.MinValue;

	public override void Update () {
		base.Update ();
		DESpecialOffer specialOffer = Game.lastKnownHomeTown.currentSpecialOffer;
		if (!hasShownWindow && Map.mapRoot.FindHandler<UIHandler_TutorialController>() == null && Game.uiSafeArea.FindControl<UIControl_Container>("popUpWindow", true) == null && specialOffer != null) {
			InAppPurchaseItemData itemData = InAppPurchaseManager.Get ().GetAvailableItemData (specialOffer.GetResolvedProductId());
			if (itemData != null && !string.IsNullOrEmpty (itemData.price)) {
				PopupWindows.CloseAllPopUpWindows ();
				PopupWindow_SpecialOffer.Display (specialOffer);
				hasShownWindow = true;
			}
		}
		if (specialOffer == null)
			hasShownWindow = false;
	}
	public override void Shutdown () {
		if (container != null) {
			container.RemoveFromTree ();
			container = null;
		}
	}
	public override bool IsVisible () {
		return container != null;
	}
	public override bool ShouldBeVisible () {
		bool shouldBeVisible = ShouldLeftAndRightBottomButtonsBeVisible () && UIGroupState.allowRightPanel && (Input_StructureMovement.GetSelectedStructures () == null || Input_StructureMovement.GetSelectedStructures ().Count == 0) && Game.lastKnownHomeTown.currentSpecialOffer != null && !Game.lastKnownHomeTown.currentSpecialOffer.hasExpired && Map.mapRoot != null && Map.mapRoot.FindHandler <UIHandler_TutorialController> () == null;
		if (shouldBeVisible && UIGroupState.chatPanelOpen)
			shouldBeVisible = false;
		// Apply a small delay when switching visibility on
		if (shouldBeVisible) {
			// While hidden, lastInvisibleAt is refreshed on every call, so the button appears only
			// after the conditions have held for more than half a second. Starting from
			// DateTime.MinValue lets the first check show it at once.
			if (DateTime.Now.Subtract (lastInvisibleAt).TotalSeconds > 0.5) {
				return true;
			}
		} else {
			lastInvisibleAt = DateTime.Now;
		}
		return false;
	}
	public override void Hide () {
		if (container != null) {
			FadeOutAndDie (container);
			container = null;
		}
	}
	public override void Show () {
		if (container != null)
			return;
	
		container = UISystem.CreateControl <UIControl_Container> ("special_offer_button");
		if (container != null) {
			container.FindControl <UIControl_Button> (true).AddHandler (null, delegate (UIControl cw) {
				PopupWindow_SpecialOffer.Display (Game.lastKnownHomeTown.currentSpecialOffer);
			});
			UIControl_Label timerLabel = container.FindControl <UIControl_Label> ("timer", true);
			// The handler sets the label to the time until the offer expires, or zero when no
			// offer is present, and returns true.
			timerLabel.AddHandler (delegate (UIControl cw) {
				TimeSpan t = TimeSpan.Zero;
				DESpecialOffer specialOffer = Game.lastKnownHomeTown.currentSpecialOffer;
				if (specialOffer != null) {
					t = specialOffer.timeToExpiry;
				}
				timerLabel.text = UIText.ToStandardTimeString (t);
				return true;
			});
		}

		container.AddHandler <UIHandler_AlphaFadeIn> ();
		Game.uiSafeArea.Add (container);
	}
}
