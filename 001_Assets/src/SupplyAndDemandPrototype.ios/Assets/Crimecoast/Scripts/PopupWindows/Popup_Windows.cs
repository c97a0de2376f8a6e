/*
 * Static helpers that build the game's popup windows from named UI templates, fill them with text,
 * buttons and handlers, and usually add them to Game.uiSafeArea. CreatePopUpWindowWithContents is
 * the shared frame builder: it creates a "popUpWindow" container, sizes it, wires the close button
 * and the UIHandler_PopUpCloser, and inserts caller-built contents. The confirm, text-entry, info,
 * upgrade, donate and troop windows build their inner contents and pass them to it, and their
 * buttons close the window by finding the enclosing "popUpWindow" at click time. Currency offers
 * tag their window's metadata so a shared visitor can detect an offer that is already open. The
 * info and upgrade windows share one left/right/bottom layout and raise the object's level for a
 * moment to show next-level values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Priralin;
using UI = Priralin.UISystem;

/**
 * This class includes various standard popup windows and methods to help with them.
 */
public static class PopupWindows
{
	/// <summary>
	/// Sets the heading text of a popup that contains a "popup_title" label. Nothing happens if
	/// either the popup or the label is missing.
	/// </summary>
	public static void SetTitle(UIControl_Container popUp, string titleText)
	{
		if (popUp!=null)
		{
			var title = popUp.FindControl<UIControl_Label>("popup_title");
			if (title!=null)
			{
				// The text goes into the label's info, which is made unique first, and also onto
				// the live label. Most label edits in this file follow this pattern of writing
				// both.
				title.MakeInfoUnique().text = titleText;
				title.text = titleText;
			}
		}
	}

	/// <summary>
	/// Sizes the "popup_frame" in screen-size percentages and centres it by offsetting half of each
	/// size. For example, 50 by 35 with an extra vertical offset of -15 gives a size of
	/// "50%ss,35%ss" and an offset of "-25%ss,-32%ss", because 35/2 is integer division and gives
	/// 17.
	/// </summary>
	public static void SetPopUpWindowSize(UIControl_Container popUp, int widthPercentageSS, int heightPercentageSS, int additionalVerticalOffset = 0)
	{
		popUp.FindControl<UIControl_Container>("popup_frame" ).MakeInfoUnique().size = widthPercentageSS + "%ss," + heightPercentageSS + "%ss";
		popUp.FindControl<UIControl_Container>("popup_frame" ).info.offset = -(widthPercentageSS/2) + "%ss,"+ (-(heightPercentageSS/2)+additionalVerticalOffset)+"%ss";
	}

	/// <summary>
	/// Widens the heading background to a fixed percentage and realigns the popup so the new width
	/// is laid out. A null container is ignored.
	/// </summary>
	public static void SetPopUpWindowTitleBackWidth(UIControl_Container c, int widthSS)
	{
		if (c != null)
		{
			// Make label longer.
			c.FindControl<UIControl_Container>("popUpHeadingBg").MakeInfoUnique().width = widthSS + "%ss";
			c.Realign();
		}
	}

	/// <summary>
	/// Returns the new window without attaching it, so callers must add it to a parent, usually
	/// Game.uiSafeArea. Nearly every other builder in this file ends here, so its defaults
	/// (priority 30, z offset -1048, close button on, cancel on outside tap) apply unless a caller
	/// overrides them.
	/// </summary>
	public static UIControl_Container CreatePopUpWindowWithContents(string titleText,
	                                                                int widthPercentageSS,
	                                                                int heightPercentageSS,
	                                                                UIControl contents,
	                                                                Action onCancelDelegate = null,
	                                                                bool allowOtherWindows = false,
	                                                                int interactionPriority = 30,
	                                                                float zOffset = -1048,
	                                                                int additionalVerticalOffset = 0,
	                                                                bool addCloseButton = true,
	                                                                bool cancelOnOutsideTap = true,
																	string innerId = null,
	                                                                bool largeAndTopAligned = false)
	{
		// The id "popUpWindow" is what closing code and visitors search for, with FindParent and
		// c.id comparisons, to find this window again.
		var popUp = UI.CreateControl<UIControl_Container>("popUpWindow");
        if (largeAndTopAligned)
        {
            // The large, top-aligned layout fixes the frame offset here and skips
            // SetPopUpWindowSize below, so the width and height arguments have no effect in that
            // mode.
            popUp.FindControl<UIControl_Container>("popup_frame").MakeInfoUnique().offset = "-50%ss,-50%sh";
        }
		if (innerId != null)
		{
			// Renames the template's placeholder control "innerId" so callers can find their
			// particular window by this id later.
			popUp.FindControl<UIControl_Container>("innerId" ).MakeInfoUnique().id = innerId;
		}
		SetTitle(popUp, titleText);

	    if (!largeAndTopAligned)
	    {
	        SetPopUpWindowSize(popUp, widthPercentageSS, heightPercentageSS, additionalVerticalOffset);
	    }
	    // Confirm popups pass 80 and -1180 here, and the top-bar window passes 10 and -1040. These
	    // values set how the windows rank against each other and against the default 30 and -1048.
	    popUp.MakeInfoUnique().interactionPriority = interactionPriority;
	    popUp.MakeInfoUnique().zOffset = zOffset;
	    popUp.MakeInfoUnique().zOffsetId = null;

		if (!allowOtherWindows) {
			// Only trigger handlers in popup window state class which belong to a popup window that is at the top of
			// the z order stack...lower windows will not be triggered (and appear bright)
			popUp.AddHandler(new UIHandler_PopUpWindowState());
		}
		if (addCloseButton) {
			UIControl_Container closeButton = CreateCloseButton();
			// The closer is looked up when the button is clicked, not now. Passing true starts a
			// cancelled close, the same flag CloseAllPopUpWindows and BindPopupToVariable pass as
			// "canceled".
			closeButton.FindControl<UIControl_Button>().AddHandler(new UIButtonClickHandler_Delegate( () => popUp.FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(true) ) );
			popUp.FindControl<UIControl_Container>("popup_frame").Add(closeButton);
		}
		// The closer comes from the window template. If it is absent, the cancel delegate and the
		// outside-tap setting are quietly dropped.
		var closer = popUp.FindHandler<UIHandler_PopUpCloser>( );
		if (closer!=null)
		{
			closer.onCancelDelegate = onCancelDelegate;
			closer.closeOnOutsideTap = cancelOnOutsideTap;
		}
		if (contents!=null)
		{
            if (largeAndTopAligned)
            {
                // The info is made unique once, and the following lines then edit that same info
                // object in place.
                popUp.FindControl<UIControl_Container>("popup_contents").MakeInfoUnique();
                popUp.FindControl<UIControl_Container>("popup_contents").info.align = "top";
                popUp.FindControl<UIControl_Container>("popup_contents").info.size = "100%,100%sh";
                popUp.FindControl<UIControl_Container>("popup_contents").info.sizeDeduction = "3%ss,17%ss";
                popUp.FindControl<UIControl_Container>("popup_contents").info.offset = "0,17%ss";
            }
			// Contents are only inserted when supplied. A null contents argument leaves the
			// template's "popup_contents" empty.
			popUp.FindControl<UIControl_Container>("popup_contents").Add(contents);
		}

		//Add galactica specific items to popup window
	    UIControl_Sprite additionalStone = popUp.FindControl<UIControl_Sprite>("additional_stone");
	    if (additionalStone != null)
	    {
	        // The extra stone sprite starts hidden for every window.
	        // CreateInfoOrUpgradeLayoutPopUp turns it back on for the info and upgrade layouts.
	        additionalStone.visible = false;
	    }
        // The appear sound plays when the window is built, even though the caller attaches it to
        // the tree afterwards.
        AudioManager.Play("ui_window_appear");

		return popUp;
	}

	/// <summary>
	/// Builds the body of a confirm window and wraps it in a popup frame without attaching it. The
	/// template is "popup_contents_confirm", or the same name with "_two_options" when two buttons
	/// are wanted. The cancel button is only configured when the chosen template contains one.
	/// </summary>
	private static UIControl_Container CreateConfirmPopUp(string titleText, 
	                                                      string bodyText, 
	                                                      Action onYesButtonClicked, 
 	                                                      int widthPercentageSS = 50, 
 	                                                      int heightPercentageSS = 35, 
	                                                      string confirmTextId = "okay",
														  string cancelTextId = "cancel", 
 	                                                      Action onCancelDelegate = null, 
 	                                                      bool displayTwoOptions = false, 
	                                                      bool allowCancellingByTappingOutside = true, 
	                                                      bool allowCloseButton = true,
														  string innerId = null,
														  UIControl_Container innerContents = null)
	{
		// display contents
		string contentId = "popup_contents_confirm";
		if (displayTwoOptions)
		{
			contentId += "_two_options";
		}
		var confirm = UI.CreateControl<UIControl_Container>(contentId);
		// The first label found in the template receives the body text, both in its info and on
		// the live label.
		confirm.FindControl<UIControl_Label>().MakeInfoUnique().text = bodyText;
		confirm.FindControl<UIControl_Label>().text = bodyText;

		if (innerContents != null)
		{
			// Optional extra contents go inside "text_container", under the body text.
			confirm.FindControl<UIControl_Container>("text_container").Add(innerContents);
		}

		var confirmButton = confirm.FindControl<UIControl_Container>("confirm_button");
		if (confirmButton!=null)
		{
			confirmButton.FindControl<UIControl_Button>().MakeInfoUnique().textId = confirmTextId;
			confirmButton.FindControl<UIControl_Button>().SetTextIdInChildLabels(confirmTextId);
			// The caller's action is registered before the handler that closes the window. That
			// handler finds the enclosing "popUpWindow" at click time, since the contents are not
			// yet inside a window at this point.
			confirmButton.FindControl<UIControl_Button>().AddHandler(new UIButtonClickHandler_Delegate(onYesButtonClicked));
			confirmButton.FindControl<UIControl_Button>().AddHandler(new UIButtonClickHandler_Delegate( () => 
		    {
            // This starts the close without the cancelled flag, unlike the frame's close button.
            confirm.FindParent<UIControl_DrawCall>("popUpWindow").FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation();
		    } ));
		}

		// Setup close button
		var cancelButton = confirm.FindControl<UIControl_Container>("cancel_button");
		if (cancelButton!=null)
		{
			cancelButton.FindControl<UIControl_Button>().MakeInfoUnique().textId = cancelTextId;
			cancelButton.FindControl<UIControl_Button>().SetTextIdInChildLabels(cancelTextId);
			cancelButton.FindControl<UIControl_Button>().AddHandler(new UIButtonClickHandler_Delegate(onCancelDelegate));
			cancelButton.FindControl<UIControl_Button>().AddHandler(new UIButtonClickHandler_Delegate( () => 
		    {
            confirm.FindParent<UIControl_DrawCall>("popUpWindow").FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation();
		    } ));
			// The cancel button is tinted red so it stands apart from the confirm button.
			UIGroup.TintButton(cancelButton, Color.red);
		}
		// create popup with control as contents
		UIControl_Container popUp = CreatePopUpWindowWithContents(titleText, widthPercentageSS, heightPercentageSS, confirm, onCancelDelegate, interactionPriority: 80, zOffset: -1180, addCloseButton: allowCloseButton, cancelOnOutsideTap: allowCancellingByTappingOutside, innerId:innerId);
		// The heading background is widened after the frame is built, so this overrides the
		// template width.
		popUp.FindControl<UIControl_Container>("popUpHeadingBg").MakeInfoUnique().width = "38%ss"; // This stops text wrapping when it is shorter than the stuff on the right.
		return popUp;
	}

	//Large confirm
	public static UIControl_Container DisplayConfirmPopUp(
		string titleText, 
	    string bodyText, 
		Action onYesButtonClicked = null, 
		int widthPercentageSS = 60, 
		int heightPercentageSS = 60, 
		string confirmTextId = "okay_exclamation",
		Action onCancelDelegate = null,
		bool closeOnOutsideTap = true,
		bool allowCloseButon = true,
		string innerId = null,
		UIControl_Container innerContents = null)
	{
		// The single-button variant. A null cancel text id is passed, and the one-option template
		// is used, so no cancel button is set up. The value returned is whatever uiSafeArea.Add
		// returns for the new window.
		return Game.uiSafeArea.Add(CreateConfirmPopUp(titleText,
													  bodyText,
													  onYesButtonClicked,
													  widthPercentageSS,
													  heightPercentageSS,
													  confirmTextId,
													  cancelTextId : null,
													  onCancelDelegate : onCancelDelegate,
													  allowCancellingByTappingOutside : closeOnOutsideTap,
													  allowCloseButton : allowCloseButon,
													  innerId : innerId,
													  innerContents : innerContents));
	}

	/// <summary>
	/// Same as DisplayConfirmPopUp, but it selects the "_two_options" template, so the cancel
	/// button gets cancelTextId and onCancelDelegate.
	/// </summary>
	public static UIControl_Container DisplayConfirmPopUpWithTwoOptions(
		string titleText, 
	    string bodyText, 
		Action onYesButtonClicked, 
		int widthPercentageSS = 60, 
		int heightPercentageSS = 60, 
		string confirmTextId = "okay",
		string cancelTextId = "cancel",
		Action onCancelDelegate = null,
		bool closeOnOutsideTap = true,
		bool allowCloseButon = true,
		string innerId = null)
	{
		return Game.uiSafeArea.Add(CreateConfirmPopUp(titleText,
													  bodyText,
													  onYesButtonClicked,
													  widthPercentageSS,
													  heightPercentageSS,
													  confirmTextId,
													  cancelTextId,
													  onCancelDelegate : onCancelDelegate,
													  displayTwoOptions : true,
													  allowCancellingByTappingOutside : closeOnOutsideTap,
													  allowCloseButton : allowCloseButon,
													  innerId : innerId));
	}

    /// <summary>
    /// Callback that receives the label text when the OK button of the text-entry popup is pressed.
    /// </summary>
    public delegate void TextEnteredDelegate(string text);

    /// <summary>
    /// Builds a text-entry window. OK reads the current text, hands it to the delegate and closes
    /// the window. An optional cancel button closes it and calls onCancelDelegate. The window is
    /// added to Game.uiSafeArea and lifted by an extra vertical offset of -15%ss.
    /// </summary>
    public static UIControl_Container DisplayTextEntryPopUp(
        string titleText,
        string caption,
        string defaultText,
        TextEnteredDelegate textEnteredDelegate,
        Action onCancelDelegate = null,
        int maxTextLength = 12,
        string buttonTextId = "okay_exclamation",
        int widthPercentageSS = 75,
        int heightPercentageSS = 75,
        string cancelButtonTextId = null,
        bool autoOpenKeyboard = true,
        bool disableOKButtonUntilTextEntered = false)
    {
        UIControl_Container text_entry = UI.CreateControl<UIControl_Container>("popup_contents_text_entry");
        text_entry.FindControl<UIControl_Label>("caption").text = caption;
        if (!autoOpenKeyboard)
        {
            // When autoOpenKeyboard is false, the metadata of the "textToSend" control is set to
            // an empty string in its unique info.
            text_entry.FindControl<UIControl>("textToSend").MakeInfoUnique().metadata = string.Empty;
        }
		var okButton = text_entry.FindControl<UIControl_Container>("ok_button").FindControl<UIControl_Button>();
		okButton.MakeInfoUnique().textId = buttonTextId;
		okButton.SetTextIdInChildLabels(buttonTextId);
		okButton.AddHandler(new UIButtonClickHandler_Delegate(() =>
        {
            // The text is read when the button is clicked, so it reflects whatever was typed, not
            // the default text.
            string text = text_entry.FindControl<UIControl_Container>("textToSend").FindControl<UIControl_Label>().text;
            if (textEnteredDelegate != null)
            {
                textEnteredDelegate(text);
            }
            else
            {
                // With no delegate, the entered text is only logged.
                DEDebug.Log("Text entered (no delegate!):" + text);
            }
        } ));
		okButton.AddHandler(new UIButtonClickHandler_Delegate(() => text_entry.FindParent<UIControl_DrawCall>("popUpWindow").FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation()));
        var cancelButton = text_entry.FindControl<UIControl_Container>("cancel_button");
        if (cancelButton != null)
        {
            // A null or empty cancel text id removes the template's cancel button, leaving OK
            // alone at its template position.
            if (string.IsNullOrEmpty(cancelButtonTextId))
            {
                cancelButton.RemoveFromTree();
            }
            else
            {
                // With two buttons, OK is moved right and cancel left by 10%ss each, side by side,
                // both 5%ss up.
                text_entry.FindControl<UIControl_Container>("ok_button").MakeInfoUnique().offset = "10%ss,-5%ss";
                cancelButton.MakeInfoUnique().offset = "-10%ss,-5%ss";
                cancelButton.SetTextIdInChildLabels(cancelButtonTextId);
                cancelButton.FindControl<UIControl_Button>().AddHandler(null, (owner) => { text_entry.FindParent<UIControl_DrawCall>("popUpWindow").FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(); if (onCancelDelegate != null) { onCancelDelegate(); } });
                cancelButton.FindControl<UIControl_NineSlice>("button_background").MakeInfoUnique().SetColor(new Color(0.2f, 0.2f, 1.0f, 1.0f));
            }
        }
        text_entry.FindHandler<UIHandler_TextInput>().maxPlainLength = maxTextLength;
		// The colour-coded limit is never below 150. With the default plain limit of 12 it is 150,
		// and with a plain limit of 200 it is 200.
		text_entry.FindHandler<UIHandler_TextInput>().maxColorCodedLength = Mathf.Max(150, maxTextLength);
        if (defaultText != null)
        {
            // A null defaultText keeps the template's label text.
            text_entry.FindControl<UIControl_Container>("textToSend").FindControl<UIControl_Label>().text = defaultText;
        }
        if (disableOKButtonUntilTextEntered)
        {
            UIControl_Container okButtonContainer = text_entry.FindControl<UIControl_Container>("ok_button");
            UIControl_Button okButton2 = okButtonContainer.FindControl<UIControl_Button>();
            UIControl_Label label = text_entry.FindControl<UIControl_Container>("textToSend").FindControl<UIControl_Label>();

            // This delegate handler runs repeatedly and returns true on every call. It only
            // changes the colour, realigns and toggles enabled when the state actually flips, so
            // the work is not repeated while the state stays the same.
            okButton2.AddHandler(cw =>
            {
                // Whitespace-only text counts as empty. For example, "   " trims to length 0 and
                // keeps OK grey and disabled.
                bool hasText = !string.IsNullOrEmpty(label.text) && label.text.Trim().Length > 0;
                if (!hasText)
                {
                    if (okButton2.enabled)
                    {
                        okButtonContainer.FindControl<UIControl_NineSlice>("button_background").MakeInfoUnique().SetColor(Color.gray);
                        okButtonContainer.Realign();
                        okButton2.enabled = false;
                    }
                }
                else
                {
                    if (!okButton2.enabled)
                    {
                        okButtonContainer.FindControl<UIControl_NineSlice>("button_background").MakeInfoUnique().SetColor(Color.green);
                        okButtonContainer.Realign();
                        okButton2.enabled = true;
                    }
                }
                return true;
            });
        }
        return Game.uiSafeArea.Add(CreatePopUpWindowWithContents(titleText, widthPercentageSS, heightPercentageSS, text_entry, onCancelDelegate, additionalVerticalOffset: -15));
    }

	#region Info Window

	/**
	 * Create basic layout with left and right panels for info and upgrade popups.
	 */
	public static UIControl_Container CreateInfoOrUpgradeLayoutPopUp(string title, int height, int width, UIControl rightContents, UIControl leftContents, UIControl bottomContents, string layoutContainerId, string levelText)
	{
		UIControl_Container layoutContainer = UI.CreateControl<UIControl_Container>(layoutContainerId);

		// Set right control.
		if (rightContents != null)
		{
			layoutContainer.FindControl<UIControl_Container>("right_panel").Add(rightContents);
		}

		// Set left control.
		if (leftContents != null)
		{
			layoutContainer.FindControl<UIControl_Container>("left_panel").Add(leftContents);
		}

		// Set bottom control.
		if (bottomContents != null)
		{
			layoutContainer.FindControl<UIControl_Container>("bottom_panel").Add(bottomContents);
		}

		// The level label is optional in the layout. When it is absent, levelText is ignored.
		var levelLabel = layoutContainer.FindControl<UIControl_Label>("level_text");
		if (levelLabel!=null) 
		{
			levelLabel.text = levelText;
		}

		UIControl_Container popup = PopupWindows.CreatePopUpWindowWithContents(title, height, width, layoutContainer, onCancelDelegate : null);
		//Add galactica specific items to popup window
		UIControl_Sprite additionalStone = popup.FindControl<UIControl_Sprite>("additional_stone");
		if (additionalStone != null)
		{
			// This re-shows the stone sprite that CreatePopUpWindowWithContents hides by default.
			additionalStone.visible = true;
		}
		return popup;
	}

	/**
	 * Create basic communal info or upgrade popup with an object on the left, bottom contents and topContents in the right pane.
	 */
	private static UIControl_Container CreateInfoOrUpgradePopUp(DEObject obj, string popUpTitle, UIControl_Container bottomContents, bool forUpgrade, int upgradeItemIndex)
    {
		// The right panel is built before the level bump below, so PopulateInfoGrid sees the
		// current level and works out upgrade values from its own forUpgrade and index arguments.
		UIControl_Container rightContents = CreateInfoOrUpgradePopUpRightPanelContents(obj, forUpgrade, upgradeItemIndex);

		// General.
		if (forUpgrade && upgradeItemIndex < 0)
		{
			obj.level++;
		}
		UIControl objControl = null;
		int popUpWidth = 99;
		int popUpHeight = 95;
		// Units show their icon at 75% size. Structures use the structure icon, with an offset
		// read from the spreadsheet row "iconOffset" that defaults to "0,5%ss".
		if (obj is DEObject_Unit)
		{
			objControl = PopupWindows.CreateUnitIconDrawCall(obj);
			objControl.MakeInfoUnique().size = "75%,75%";
		}
		if (obj is DEObject_Structure)
		{
			objControl = PopupWindows.CreateDEObjectIconDrawCall(obj as DEObject_Structure, false);
			string offset = obj.spreadsheet.GetString("iconOffset", "0,5%ss", false);
			objControl.MakeInfoUnique().offset = offset;
		}
		objControl.MakeInfoUnique().align = "center";
		objControl.MakeInfoUnique().zOffset = 0;
		UIControl_Container popUp = CreateInfoOrUpgradeLayoutPopUp(popUpTitle, popUpWidth, popUpHeight, rightContents, objControl, bottomContents, "popup_contents_infolayout",
            (obj is DEObject_Removable || obj is DEObject_Monument) ? string.Empty : UIText.Get("level") + " " + obj.level);
		if (forUpgrade && upgradeItemIndex < 0)
		{
			obj.level--;
		}
		return popUp;
    }

	/**
	 * Highlight text appears in top right of contents
	 */
	public static UIControl_Label AddHighlightTextToRightPanel(UIControl_Container rightPanel, string text, Color color)
	{
		var label = rightPanel.Add(UI.CreateControl<UIControl_Container>("infoRightPanelHighlightText")).FindControl<UIControl_Label>();
		label.MakeInfoUnique();
		label.info.zOffset = -1;
		label.info.align = "bottom";
        label.info.fitToParentWidth = true;
        label.info.size = "100%,1%";
        label.info.textAlign = "left bottom";
		label.text = text;
		label.info.SetColor(color);
        label.info.dropShadow = true;
        label.info.dropShadowOffset = "-1,1";
		return label;
	}

	/**
	 * These are the contents to the right of the info window.
	 */
	private static UIControl_Container CreateInfoOrUpgradePopUpRightPanelContents(DEObject obj, bool forUpgrade, int upgradeItemIndex)
	{
		// The grid is filled in triples (caption, spacer, value) by AddContentLine, which gives a
		// two-column layout with a gap between the columns.
		UIControl_Grid contents = UI.CreateControl<UIControl_Grid>("double_column_grid");
		contents.MakeInfoUnique().align = "top left";

		// Display info and upgrade.
		obj.PopulateInfoGrid((text, getTextFunc, addVerticalSpace) =>
		{
			// Vertical-space requests from PopulateInfoGrid are dropped here; only text lines
			// become rows.
			if (!addVerticalSpace)
			{
				AddContentLine(contents, text, getTextFunc);
			}
		}, forUpgrade, upgradeItemIndex);

		return contents;
	}

	/// <summary>
	/// Adds three spacer cells, which fill one full grid row like a content line does. Only the
	/// first spacer gets a height of 5% of the grid, so that row is taller than an empty one.
	/// </summary>
	public static void AddVerticalSpace(UIControl_Grid contents)
	{
		UIControl_Container spacer = UI.CreateControl<UIControl_Container>("double_column_grid_spacer");
		spacer.MakeInfoUnique().size = "1, 5%h";

		UIControl_Container leftSpacer = UI.CreateControl<UIControl_Container>("double_column_grid_spacer");
		UIControl_Container rightSpacer = UI.CreateControl<UIControl_Container>("double_column_grid_spacer");

		contents.Add(spacer);
		contents.Add(rightSpacer);
		contents.Add(leftSpacer);
	}

	public static void AddContentLine(UIControl_Grid contents, string captionText, UIHandler_SetLabelFunc.GetTextDelegate getTextFunc)
	{
		var row = UI.CreateControl<UIControl_Label>("smallCleanText");
        row.MakeInfoUnique();
		row.info.align = "left";
		row.info.color = "255,255,255,255";
		row.info.text = "#0099FFFF" + getTextFunc();
		row.text = "#0099FFFF" + getTextFunc();

		// UIHandler_SetLabelFunc calls getTextFunc again later, so the value can change while the
		// window is open. getTextFunc is already called twice above for the first text.
		row.AddHandler(new UIHandler_SetLabelFunc(() => "#0099FFFF" + getTextFunc()));

		AddContentLineWithControl(contents, captionText, row);
	}

	public static void AddContentLineWithControl(UIControl_Grid contents, string captionText, UIControl rightControl)
	{
		var leftCaption = UI.CreateControl<UIControl_Label>("smallCleanText");
		leftCaption.MakeInfoUnique();
		leftCaption.info.align = "left top";
		leftCaption.info.color = "255,255,255,255";
		leftCaption.info.text = captionText;
		leftCaption.text = captionText;

		AddContentLineControls(contents, leftCaption, rightControl);
	}

	/// <summary>
	/// Each row takes exactly three grid cells, in the order left, spacer, right. Cells added in
	/// any other count would shift every later row.
	/// </summary>
	public static void AddContentLineControls(UIControl_Grid contents, UIControl left, UIControl right)
	{
		UIControl_Container spacer = UI.CreateControl<UIControl_Container>("double_column_grid_spacer");
		contents.Add(left);
		contents.Add(spacer);
		contents.Add(right);
	}

	/**
	 *  Creates an confirmation box with an option to always cancel it if user doesn't wish to see them again
	 */
	public static UIControl_Container DisplayDismissableTipPopUp( 
		string tipId, 
		string titleText, 
		string bodyText, 
		Action onYesButtonClicked, 
		int widthPercentageSS = 60, 
		int heightPercentageSS = 60, 
		string confirmTextId = "okay_exclamation",
		Action onCancelDelegate = null,
		bool closeOnOutsideTap = true, bool allowCloseButon = true, string innerId = null)
	{
		// The "don't show again" choice is stored per tip in PlayerPrefs under this prefix plus
		// the tip id. GetInt returns 0 for a key that was never set, so a new tip is shown.
		string playerPrefsKey = "DisplayDismissableTipPopUp_" + tipId;
		// A null or empty tip id, or a stored 1, skips the window entirely. The yes action then
		// runs at once and null is returned, so callers must allow for a null result.
		if (tipId == null || tipId.Length == 0 || PlayerPrefs.GetInt(playerPrefsKey) == 1)
		{
			// User does not wish to see them again.
			if (onYesButtonClicked != null)
			{
				onYesButtonClicked();
			}
			return null;
		}
		// Built with the single-option template, so the checkbox can be added to the control found
		// below as "popup_contents_confirm".
		UIControl_Container popup = CreateConfirmPopUp(titleText, bodyText, onYesButtonClicked, widthPercentageSS, heightPercentageSS, confirmTextId, cancelTextId: null, onCancelDelegate: onCancelDelegate,
			allowCancellingByTappingOutside: closeOnOutsideTap, allowCloseButton: allowCloseButon, innerId: innerId);

		// Make text a bit higher to allow for checkbox.
		popup.FindControl<UIControl_Container>("text_container").MakeInfoUnique().offset = "0,-6%ss";

		// The handler copies the checkbox state to PlayerPrefs each time it runs and returns true.
		// Unticking it again writes 0, so the tip will show next time.
		popup.FindControl<UIControl_Container>("popup_contents_confirm").Add(UI.CreateControl("dont_show_this_again_checkbox")).AddHandler ( c => {
			if (c != null && c.FindHandler<UIHandler_Checkbox>() != null) {
				if (c.FindHandler<UIHandler_Checkbox>().isChecked) {
					PlayerPrefs.SetInt(playerPrefsKey, 1);
				} else {
					PlayerPrefs.SetInt(playerPrefsKey, 0);
				}
			}
			return true;});
		return Game.uiSafeArea.Add(popup);
	}

	public static UIControl_Container DisplayNeedMoreGoldPopUp(int amountNeeded, Action customOpenShopAction = null)
	{
		// Logs an analytics event, then offers a two-button window with the shortfall in the text.
		Analytics.LogEvent("uiInteraction", "displayNeedMoreCrystalsPopUp", "display", 1);
		UIControl_Container popup = DisplayConfirmPopUpWithTwoOptions(UIText.Get("info"), UIText.Get("you_need_n_additional_crystals_get_more", amountNeeded.ToString()),
			() =>
			{
				if (customOpenShopAction != null)
				{
					customOpenShopAction();
				}
				else
				{
					// Without a custom action, the confirm button closes every popup, flags the
					// shop to open on the runes view, and opens the shop limited to currency.
					CloseAllPopUpWindows();
					UIGroupState.shopWindowGoToRunes = true;
					PopupWindow_Shop.Display( currencyOnly: true );
				}
			});
		return popup;
	}

	/// <summary>
	/// Runs the action when the stored amount covers the cost. Otherwise it offers to buy the
	/// shortfall, and only one offer window is allowed at a time. Every offer window is tagged with
	/// "currencyOfferWindow" metadata so the shared visitor can find it.
	/// </summary>
	public static void DoActionWithCurrencyOffer(DEGameState world, DECurrencyAmount cost, Action action, string analyticsOfferId, Action customOpenShopAction = null)
	{
		int totalStored;
		int totalStorage;
		// Gets the stored and capacity totals for the cost's currency type through the out
		// parameters.
		world.CalcTotalCurrency(cost.currencyType, out totalStored, out totalStorage);
		if (totalStored >= cost.amount)
		{
			// NOTE: Client currently assumes any spending is valid and sends a command without regard to amount in bank.
			action();
		}
		else
		{
			// Make sure another window isn't already trying to buy this currency [fixes a bug where it would appear multiple times with mines on]
			isCurrencyOfferPopUpActiveVisitor.hasWindow = false;
			Game.uiSafeArea.Accept(isCurrencyOfferPopUpActiveVisitor);
			if (isCurrencyOfferPopUpActiveVisitor.hasWindow)
			{
				DEDebug.LogError("Aborting: window already shown!");
				return;
			}

			// Ok, now its definitely impossible, we need to ask the user to buy some.
			if (cost.currencyType == DECurrencyType.Gold)
			{
				// For Gold, the shortfall is cost minus world.gold rather than the computed stored
				// total. The window is tagged so it counts as an offer.
				DisplayNeedMoreGoldPopUp(cost.amount - world.gold, customOpenShopAction).MakeInfoUnique().metadata = "currencyOfferWindow";
				return;
			}

			// Calculate amount needed of currency.
			int difference = cost.amount - totalStored;
			// Display buy offer.
			int specialCurrencyCost = DECurrencyCalculator.CurrencyToPremiumCurrency(cost);
			DisplayConfirmPopUpWithTwoOptions(UIText.Get("info"), UIText.Get("you_need_soft_currency_offer", difference.ToString(), cost.currencyColorString + cost.currencyName + "#FFFFFFFF", specialCurrencyCost.ToString()), () =>
			{
				// Check how much gold we have, display more gold if needed.
				if (world.gold < specialCurrencyCost)
				{
					DisplayNeedMoreGoldPopUp(specialCurrencyCost - world.gold, customOpenShopAction).MakeInfoUnique().metadata = "currencyOfferWindow";
					return;
				}
				// Check storage space.
				else if (difference + totalStored > totalStorage)
				{
					UserMessages.Report(UIText.Get("not_enough_space_for_currency", (difference + totalStored).ToString(), cost.currencyName));
					return;
				}
				// Buy currency.
				DEObjectData data = new DEObjectData();
				data.SetString("id", "buySoftCurrency");
				data.SetCurrencyType("currencyType", cost.currencyType);
				data.SetInt("amount", difference);
				// Only a successful send re-reads the totals. The original action runs only if the
				// new stored amount now covers the cost.
				if (GameScreen_Town_Home.sendMessageFunc(data, false))
				{
					// Check that worked properly and then execute the original action.
					world.CalcTotalCurrency(cost.currencyType, out totalStored, out totalStorage);
					if (totalStored < cost.amount)
					{
						DEDebug.LogError("Purchase currency function didn't work as intended.");
						return;
					}
					action();
				}
			}).MakeInfoUnique().metadata = "currencyOfferWindow";
		}
	}

	/// <summary>
	/// Builds a donate window with one button per available unit type, skipping vehicles and
	/// missiles. Each tap dispatches one unit while housing space remains. When there are no units,
	/// only a message is shown and no window is created.
	/// </summary>
	public static void DisplayDonateTroopsPopUp(string user, DETroopRequestData requestData)
	{
		UIControl_Container donate = UI.CreateControl<UIControl_Container>("popup_contents_donate");
		donate.FindControl<UIControl_Label>("donate_text" ).text = UIText.Get("request_troops_dispatch_select", user);

		// These scroll handlers are set up by the chat panel and linked to the request data.
		UI_ChatPanel.AddUpdateScrollbarHandlers(donate, requestData);

		UIControl_Grid scrollButtonWrapper = donate.FindControl<UIControl_Grid>();

		var list = DEObjectQuantity.MakeAvailableUnitsList(Game.lastKnownHomeTown, false, true, true);
		if (list.Count == 0)
		{
			UserMessages.ReportId("request_troops_train");
			return;
		}
		foreach (var item in list)
		{
			// One unit is made from the first descriptor in the quantity, for type checks and its
			// housing size. Peek leaves the descriptor in the queue.
			var unit = item.Value.Peek().InstantiateAsUnit();

			if (unit is DEObject_Vehicle)
			{
				continue;
			}
			if (unit is DEObject_Unit_Missile)
			{
				continue;
			}
			// The variable is declared before it is assigned so the tap closure can refer to it.
			// That closure runs only after the assignment has happened.
			UIControl_Container control = null;
			control = UIGroup_ObjectSelectionBar.CreateObjectTypeButton(
				item.Value,
				(unitQuantity, button) => // OnButtonTap
				{
					if (unit != null)
					{
						// A tap only dispatches when the unit fits the space left, and the donated
						// total grows by the unit's housing size. The flash and sound below play
						// whether or not anything was sent.
						if (unit.spreadsheet.housingSpace <= requestData.housingSpaceLeft)
						{
							requestData.totalTroopsDonated += unit.spreadsheet.housingSpace;
							SendDispatchUnitMessage(unitQuantity, button, requestData);
						}
					}
					UIControl_DrawCall dg = control.FindControl<UIControl_DrawCall>();
					if (dg != null)
					{
						dg.RemoveHandlersOfType<UIHandler_ColorFlashEffect>();
						UIHandler_ColorFlashEffect handler = new UIHandler_ColorFlashEffect();
						handler.flashColor = new Color(0.8f, 0.8f, 1.0f, 1.0f);
						handler.timer = 0.25f;
						dg.AddHandler(handler);
						AudioManager.Play("ui_unit_donate");
					}
				},
				null, null, null, false);

			control.FindControl<UIControl_Button>().MakeInfoUnique().autoRepeat = true;
			// Each update checks the remaining space. When none is left, or this unit is too big,
			// the button is force-disabled and the delegate returns false; otherwise it returns
			// true.
			control.AddHandler(new UIControlHandler_Delegate( owner =>
            {               
                if (requestData.housingSpaceLeft <= 0 || unit.spreadsheet.housingSpace > requestData.housingSpaceLeft)
                {
                    UIGroup_ObjectSelectionBar.ForceDisableButton(control, true);
                    return false;
                }
                return true;
            }));
			scrollButtonWrapper.Add(control);
		}
		donate.Realign();		

		// Positional arguments: 100 by 80, no cancel delegate, other windows allowed (so no
		// popup-state handler), priority 30, z offset -1048, no extra offset, close button on,
		// cancel on outside tap.
		Game.uiSafeArea.Add(CreatePopUpWindowWithContents(UIText.Get("request_troops_dispatch_troops"), 100, 80, donate, null, true, 30, -1048, 0, true, true));
	}
	
	/// <summary>
	/// Sends a "dispatch_units" message for a single unit, taken from the quantity. Each call uses
	/// up one descriptor.
	/// </summary>
	private static void SendDispatchUnitMessage(DEObjectQuantity unitQuantity, UIControl_Container button, DETroopRequestData requestData)
	{
		// GetAndRemoveNext takes the descriptor out of the quantity, so repeated taps use up the
		// stack. A null result means nothing is left, and that is only logged.
		DEObjectDescriptor unitDescriptor = unitQuantity.GetAndRemoveNext();
		if (unitDescriptor == null )
		{
			DEDebug.LogError("unitDescriptor is null!");
			return;
		}
		DEObjectData data = new DEObjectData();
		// The message is addressed to the first Club object in the last known home town and
		// carries the troop request id.
		data.SetInt("objectId", Game.lastKnownHomeTown.RetrieveFirst<DEObject_Club>().id);
		data.SetString("id", "dispatch_units");
		data.SetInt("troopRequestId", requestData.troopRequestId);
		// The single unit's descriptor data is stored under the key "0".
		data.SetData("0", unitDescriptor.ToData());
		if (!GameScreen_Town_Home.sendMessageFunc(data, false))
		{
			DEDebug.LogError("Unable to dispatch troops: " + data);
		}
	}

    // Attacked
    public static UIControl_Container DisplayBeingAttackedPopUp(int battleId, Action onCancelDelegate )
    {
		// Builds a window with a fixed "you are being attacked" text and the given cancel
		// delegate, then adds it to the safe area.
		UIControl_Container beingAttacked = UI.CreateControl<UIControl_Container>("popup_being_attacked");
		beingAttacked.FindControl<UIControl_Label>().MakeInfoUnique().text = UIText.Get("you_are_being_attacked");
		beingAttacked.FindControl<UIControl_Label>().text = UIText.Get("you_are_being_attacked");
   	 	return Game.uiSafeArea.Add(CreatePopUpWindowWithContents(UIText.Get("attack!"), 70, 70, beingAttacked, onCancelDelegate));
    }

	/**
	 * Displays entirely communal info window for an object, that has contents on the left and right containing info and optionally upgrade info. Also bottomContents field available.
	 * Bottom contents typically used for extra text not communal to every object.
	 */
	public static UIControl_Container DisplayInfoPopUp(DEObject obj, bool allowSlots = false)
	{
		UIControl_Container bottomContents = UI.CreateControl<UIControl_Container>("info_bottom_text");
        bottomContents.SetTextIdInChildLabels(obj.spreadsheet.descriptionTextId);

        // forUpgrade is false with index -1, so the level is not raised and the current level is
        // shown.
        UIControl_Container popUp = CreateInfoOrUpgradePopUp(obj, obj.spreadsheet.niceName, bottomContents, forUpgrade: false, upgradeItemIndex: -1);

	    if (allowSlots)
	    {
	        ConfigureSlotsIfNecessary(popUp, obj);
	    }

        return Game.uiSafeArea.Add(popUp);
    }

    /// <summary>
    /// Builds, or rebuilds, the item-slot strip in the popup's left panel for a structure that
    /// belongs to a world and has at least one slot. Every control named "item_slots" in the popup
    /// is removed first, so repeated calls after equipping or unequipping leave only one strip.
    /// </summary>
    public static void ConfigureSlotsIfNecessary(UIControl_Container popUp, DEObject obj)
    {
        DEObject_Structure structure = obj as DEObject_Structure;
        if (structure != null && structure.world != null)
        {
            if (structure.spreadsheet.itemSlots > 0)
            {
                UIControl_Container itemSlots = popUp.FindControl<UIControl_Container>("item_slots");
                if (itemSlots != null)
                {
                    itemSlots.RemoveFromTree();
                }
                itemSlots = UI.CreateControl<UIControl_Container>("item_slots");

                if (itemSlots != null)
                {
                    itemSlots.FindControl<UIControl_Grid>().RemoveAll();
                }

                // Grids with more than 4 slots are shifted right by 5%ss for each extra slot. Six
                // slots give an offset of "10%ss,9%ss".
                if (structure.spreadsheet.itemSlots > 4)
                {
                    // Adjust grid container offset based on how many item slots there are
                    itemSlots.FindControl<UIControl_Grid>().MakeInfoUnique().offset = (5 * (structure.spreadsheet.itemSlots - 4)) + "%ss,9%ss";
                }

                for (int i = 0; i < structure.spreadsheet.itemSlots; i++)
                {
                    UIControl_Container itemSlot = UI.CreateControl<UIControl_Container>("item_slot");

                    // A filled slot shows the item's inventory button in place of the slot's own
                    // button and label. An empty slot keeps its template button.
                    DEItem equippedItem = structure.GetEquippedItemByIndex(i);
                    if (equippedItem != null)
                    {
                        // Item slots are filled with the icon.
                        UIControl_Container button = PopupWindow_Inventory.CreateInventoryButton(equippedItem, false);
                        button.MakeInfoUnique().size = "7%ss,9.1%ss";
                        button.MakeInfoUnique().offset = "0,0";
                        button.MakeInfoUnique().align = "center";
                        itemSlot.FindControl<UIControl_Button>().RemoveFromTree();
                        itemSlot.FindControl<UIControl_Label>().RemoveFromTree();
                        itemSlot.Add(button);
                        itemSlots.FindControl<UIControl_Grid>().Add(itemSlot);
                        button.FindControl<UIControl_Button>().AddHandler(null, (cw) =>
                        {
                            PopUpMenuBuilder popupMenuBuilder = PopupWindow_Inventory.CreatePopUpBuilderWithItemInfo(equippedItem, PopupWindow_ItemInfo.DisplayMode.Info);

                            // The unequip option is only offered on the home town screen. Its
                            // callback rebuilds the slots so the freed slot appears.
                            if (Game.currentScreenId == GameScreenId.Town_Home)
                            {
                                PopupWindow_Inventory.AddUnequipButton(popupMenuBuilder, equippedItem, structure, () =>
                                {
                                    ConfigureSlotsIfNecessary(popUp, obj);
                                    popUp.Realign();
                                });
                            }
                            // The menu opens at size 36 on the pop-up menu z layer.
                            popupMenuBuilder.Display(36, RenderZOffsets.POP_UP_MENUS);
                        });
                    }
                    else
                    {
                        // Empty item slots give the option to equip an item
                        itemSlots.FindControl<UIControl_Grid>().Add(itemSlot);
                        int itemIndex = i; // We need to store i so the closure captures the correct value
                        // Empty slots only react on the home town screen. Elsewhere they are shown
                        // but do nothing when tapped.
                        if (Game.currentScreenId == GameScreenId.Town_Home)
                        {
                            itemSlot.FindControl<UIControl_Button>().AddHandler(null, (cw) =>
                            {
                                // Only inventory items that pass the structure's IsEquipable
                                // filter are offered.
                                PopupWindow_UseItem.Display(Game.lastKnownHomeTown.inventory.GetSubset(structure.IsEquipable), itemToUse =>
                                {
                                    // Send message to equip an item
                                    DEObjectData data = new DEObjectData();
                                    data.SetString("id", "equip_item");
                                    data.SetInt("objectId", structure.id);
                                    data.SetLong("inventoryId", itemToUse.inventoryId );
                                    data.SetString("itemTypeId", itemToUse.itemTypeId );
                                    if (GameScreen_Town_Home.sendMessageFunc(data, false))
                                    {
                                        AudioManager.Play("equip_item");
                                        // The slots are rebuilt first, so the slot at the saved
                                        // index must be looked up again in the new grid before the
                                        // equip effect is added to it.
                                        ConfigureSlotsIfNecessary(popUp, obj);

                                        UIControl_Container itemSlot2 = (popUp.FindControl<UIControl_Container>("item_slots").FindControl<UIControl_Grid>().GetChildByIndex(itemIndex) as UIControl_Container);
                                        itemSlot2.Add(RenderObjectManager.CreateUIEffect("Effects/EquipItem", 2f));

                                        popUp.Realign();
                                    }
                                });
                            });
                        }
                    }
                }
                popUp.FindControl<UIControl_Container>("left_panel").Add(itemSlots); 
            }
        }
    }

    /// <summary>
    /// When customBottomContents is given, it is used as-is, and the upgrade handler, time,
    /// currency and cost arguments are not attached to anything. Only the default bottom panel
    /// shows them and carries the upgrade button.
    /// </summary>
    public static UIControl_Container CreateUpgradePopUp(DEObject obj, UIControl_Container customBottomContents, UIControlHandler onUpgradeHandler, TimeSpan upgradeTime, DECurrencyType currencyType, int cost, int upgradeItemIndex)
    {
        UIControl_Container bottomContents = customBottomContents;
        if (bottomContents == null)
        {
            bottomContents = UI.CreateControl<UIControl_Container>("upgrade_panel_bottom");
            bottomContents.FindControl<UIControl_Button>().AddHandler(onUpgradeHandler);
            // After the upgrade handler, a second handler closes the enclosing window, found at
            // click time.
            bottomContents.FindControl<UIControl_Button>().AddHandler(new UIButtonClickHandler_Delegate(() => { bottomContents.FindParent<UIControl_DrawCall>("popUpWindow").FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(); }));

		    if (obj is DEObject_Unit)
		    {
                // Change upgrade to "research"
                UIControl_Container research = bottomContents.FindControl<UIControl_Container>("upgradeButton");
                research.SetTextIdInChildLabels("research");

                // Check level is enough for research
                int requiredLevel = PopupWindow_Research.researchFacility.GetRequiredLevelForNextResearch(obj.objectTypeId);
                // If the research facility's level is below the level required for the next
                // research, the button is removed and replaced by a "level n required" message.
                // The message id depends on whether the facility is a garage.
                if (requiredLevel > PopupWindow_Research.researchFacility.level)
                {
                    // Upgrade button replaced with text, and level text
                    research.RemoveFromTree();
                    string textId = "prison_level_n_required";
                    if (PopupWindow_Research.researchFacility is DEObject_Garage) { textId = "garage_level_n_required"; }
                    bottomContents.FindControl<UIControl_Label>("upgradeInfoText").text = UIText.Get(textId, requiredLevel.ToString());
                }
		    }

            bottomContents.FindControl<UIControl_Label>("time").text = UIText.Get("upgrade_time", RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(upgradeTime, true));
            bottomContents.FindControl<UIControl_Sprite>("currency").MakeInfoUnique().spriteId = DECurrencyTypeName.IconName(currencyType);
            bottomContents.FindControl<UIControl_Label>("cost").text = cost.ToString();
        }
        // Units are titled with their name; everything else gets the generic "upgrade" title.
        string title = (obj is DEObject_Unit) ? obj.spreadsheet.niceName : UIText.Get("upgrade");
        UIControl_Container popUp = CreateInfoOrUpgradePopUp(obj, title, bottomContents, forUpgrade: true, upgradeItemIndex: upgradeItemIndex);
        return popUp;
    }

	public static UIControl_Container DisplayStructureUpgradePopUp(DEObject_Structure structure, int upgradeItemIndex = -1)
    {
		// Returns null without showing anything when the home town has no mansion.
		DEObject_Mansion mansion = Game.lastKnownHomeTown.RetrieveFirst<DEObject_Mansion>();
		if (mansion == null)
		{
            DEDebug.LogError("High command not found!");
		    return null;
		}

		UIControl_Container warningText = null;
		DECurrencyType currencyType = DECurrencyType.INVALID;
		int cost = 0;
        TimeSpan upgradeTime = TimeSpan.Zero;
	    if (upgradeItemIndex < 0)
	    {
		    // When the mansion does not allow the next level, a warning panel is created. Because
		    // it is passed on as custom bottom contents, the window then has no upgrade button.
		    if (!mansion.CanUpgrade(structure.objectTypeId, structure.level + 1))
		    {
			    warningText = UI.CreateControl<UIControl_Container>("info_bottom_text");
			    warningText.FindControl<UIControl_Label>().SetTextInChildLabels( UIText.Get("requires_high_command_upgrade"));
		    }

			// The spreadsheet values are read at level + 1. Level 2 reads the build time and costs
			// for level 3.
			structure.level++; // Calculate upgrade cost, move back down afterwards.
            upgradeTime = structure.spreadsheet.timeToBuildOrUpgrade;
			// A positive currency-B cost takes priority; otherwise the window shows the currency-A
			// cost in Cash.
			if (structure.spreadsheet.currencyBCost > 0)
			{
				currencyType = DECurrencyType.BadBlue;
				cost = structure.spreadsheet.currencyBCost;
			}
			else
			{
				currencyType = DECurrencyType.Cash;
				cost = structure.spreadsheet.currencyACost;
			}
			structure.level--; // Move level back down after calculating cost.
        }
        else
	    {
            // A non-negative index upgrades a single upgradable item. Its cost and time come from
            // that item, and the structure's level is left alone.
            DECurrencyAmount costAmount = structure.upgradableItems.GetNextUpgradeCost(upgradeItemIndex);
            cost = costAmount.amount;
            currencyType = costAmount.currencyType;
            upgradeTime = structure.upgradableItems.GetNextUpgradeTime(upgradeItemIndex);
        }
        // The upgrade click handler receives the same item index, so it acts on the item or the
        // level shown.
        return Game.uiSafeArea.Add(CreateUpgradePopUp(structure, warningText, new UIButtonClickHandler_Upgrade(validFailMode: false, isForDefenceResearch: false, upgradeItemIndex: upgradeItemIndex), upgradeTime, currencyType, cost, upgradeItemIndex));
    }

    /// <summary>
    /// Passes no custom bottom contents, so the default upgrade panel is built with the caller's
    /// handler, time and cost. Because obj is a unit there, the button becomes a research button.
    /// </summary>
    public static UIControl_Container DisplayUnitUpgradePopUp(DEObject obj, TimeSpan upgradeTime, DECurrencyType currencyType, int cost, UIControlHandler upgradeDelegate)
    {
		UIControl_Container text = null;
        return Game.uiSafeArea.Add(CreateUpgradePopUp(obj, text, upgradeDelegate, upgradeTime, currencyType, cost, upgradeItemIndex : -1));
    }

	public delegate bool GetBool();
	public delegate void SetBool (bool b);

	/// <summary>
	/// Keeps a bool in step with a popup. It is set true at once and set false when the closer
	/// cancels. The popup closes itself, as a cancel, when the getter turns false. The popup must
	/// have a UIHandler_PopUpCloser.
	/// </summary>
	public static void BindPopupToVariable(UIControl_Container popUp, GetBool getValue, SetBool setValue)
	{
		setValue(true);
		var closer = popUp.FindHandler<UIHandler_PopUpCloser>();
		// The delegate is added with +=, so any cancel delegate already set on the closer still
		// runs.
		closer.onCancelDelegate += () => { setValue(false); };
		popUp.AddHandler(new UIControlHandler_Delegate(owner =>
		{
			// The isClosing check stops a new closing animation from starting on every update
			// while one is already running.
			if (!getValue() && !closer.isClosing)
			{
				closer.StartClosingAnimation(canceled: true);
			}
			return true;
		}));
	}

	#endregion

	/// <summary>
	/// Builds an unattached, centred medium text label with a drop shadow, for use as popup
	/// contents.
	/// </summary>
	public static UIControl CreateMessageControl(string message)
	{
		UIControl_Label label = UI.CreateControl<UIControl_Label>("mediumCleanText");
		label.MakeInfoUnique();
		label.info.text = message;
		label.text = message;
		label.info.zOffset = -1;
		label.info.align = "centre";
        label.info.dropShadow = true;
        label.info.dropShadowOffset = "-1,1";
		return label;
	}

	public static UIControl_Container CreateWindowWithTopBar(string title, bool topAligned = false)
	{
		UIControl_Container contents = UI.CreateControl<UIControl_Container>("popUpContentsWithTopBar");

		// A full-size (100 by 100) window at priority 10 and z offset -1040, whose contents come
		// from the "popUpContentsWithTopBar" template. topAligned selects the large, top-aligned
		// layout, which ignores the 100 by 100 size.
		return PopupWindows.CreatePopUpWindowWithContents(title, 100, 100, contents, null, interactionPriority: 10, zOffset: -1040, largeAndTopAligned: topAligned);
	}

    /// <summary>
    /// Builds a sized, centred icon for a structure. When the spreadsheet names an icon, the
    /// unit-icon path is used instead; that path returns null if the draw call, atlas, sprite or
    /// sprite control is missing. Otherwise a draw call is rendered from the structure itself and
    /// placed in a container.
    /// </summary>
    public static UIControl_Container CreateDEObjectIconDrawCall(DEObject_Structure obj, bool setMinWidth = false)
    {
        bool useIcon = obj.spreadsheet.icon != null && obj.spreadsheet.icon.Length > 0;
        if (useIcon)
        {
            return CreateUnitIconDrawCall(obj);
        }

        RenderObject_Structure ro = new RenderObject_Structure(obj);
        UIControl_DrawCall dg;

        // Draw Call
        dg = ro.CreateDrawCallControl();
        dg.MakeInfoUnique();
        dg.info.zOffset = -1;
        dg.info.zOffsetId = string.Empty;
        dg.info.offset = "0,0";
        dg.info.align = "top left";
        dg.info.size = "100%,100%";
        dg.info.materialPath = obj.spreadsheet.materialPath;

		// Icon Sprite
		UIControl_Sprite icon = dg.FindControl<UIControl_Sprite>();
		icon.MakeInfoUnique();
		icon.info.zOffsetId = string.Empty;
		icon.info.offset = "0,0";
		icon.info.align = "top left";
        icon.info.size = "100%,100%";

		// Add additional icon sprite if object defines it in spreadsheet 
		if (obj.spreadsheet.HasRow(obj, "additionalIconSprite"))
		{
			// An optional extra sprite from the spreadsheet is laid over the icon, taken from the
			// same atlas as the draw call.
			string sprite = obj.spreadsheet.GetString("additionalIconSprite", null, true);
			icon.AddAlignedSprite(dg.atlas.FindSprite(sprite));
		}

        UIControl_Container iconContainer = new UIControl_Container();
        iconContainer.SetInfo(new UIControlInfo());
        iconContainer.info.align = "centre";
        iconContainer.Add(dg);
        UISprite spriteInfo = icon.GetSprite();

        // This is the size based on the sprite's size with pixel offset as a ratio (0.36 is the cell size as a ratio)
        float ratio = (float)spriteInfo.originalHeight / spriteInfo.originalWidth;

        // This is the most efficient resolution we can display at
        float roughHeight = 0.36f * Screen.height * 0.8f;
		float width = roughHeight;
		float height = width * ratio;

		// Make sure to not upsize sprites.
        if (width > spriteInfo.originalWidth)
        {
			// Set width and height to original sprite dimensions as width could be smaller than original and not remind original ratio.
			width = spriteInfo.originalWidth;
			height = spriteInfo.originalHeight;
        }
        // The sizes are plain numbers with no unit suffix. The percentage max height and width set
        // below then cap them within the parent.
        iconContainer.info.size = width + "," + height;
        iconContainer.info.preserveAspect = true;
        if (setMinWidth)
        {
            iconContainer.info.minWidth = "50%";
        }
        iconContainer.info.maxHeight = "60%";

        if (obj.spreadsheet.HasRow(obj, "maxIconWidth"))
        {
            iconContainer.info.maxWidth = obj.spreadsheet.GetString("maxIconWidth", null, false);
        }
        else
        {
            // Depreciated system, use hardcoded values. Use "maxIconWidth"
		    iconContainer.info.maxWidth = "70%";
		}

		// Remove additional sprites on item that we are not drawimg now.
        UIControl_Container parent = icon.parent;
        // Every child of the icon's parent except the first is removed, so only the first one is
        // drawn.
        while (parent.ChildCount() > 1)
        {
            parent.Remove(parent.GetChildByIndex(parent.ChildCount() - 1), true);
        }

        // The horizontal offset comes from the spreadsheet row "iconXOffset" and defaults to "0";
        // the vertical offset is always 0.
        string iconXOffset = obj.spreadsheet.GetString("iconXOffset", "0", false);
        string offsetString = iconXOffset + ",0";
        iconContainer.info.offset = offsetString;
        
        return iconContainer;
    }

    /// <summary>
    /// Tags the unit icon with the object's type id. This call dereferences the result, so a null
    /// from the string overload is not handled here.
    /// </summary>
    public static UIControl_Container CreateUnitIconDrawCall(DEObject obj)
    {
        string spriteId = obj.spreadsheet.icon;
        UIControl_Container drawCallContainer = CreateUnitIconDrawCall(spriteId);
        drawCallContainer.MakeInfoUnique().id = obj.objectTypeId;
        return drawCallContainer;
    }

    /// <summary>
    /// Builds a draw call from the unit concepts atlas that shows the named sprite, aligned to the
    /// bottom and keeping its aspect ratio. It returns null, after logging, if the draw call,
    /// atlas, sprite or sprite control is missing.
    /// </summary>
    public static UIControl_Container CreateUnitIconDrawCall(string spriteId)
    {
        UIControl_DrawCall dg = UI.CreateControl<UIControl_DrawCall>("sprite_drawcall");
        if (dg == null) { Debug.LogError("Unable to create drawcall"); return null; }
        dg.MakeInfoUnique();

        dg.info.atlasId = "unitConceptsAtlas";
        dg.info.materialPath = "Atlases/unitConceptsMaterial";
        dg.info.zOffset = -0.05f;
        dg.info.align = "bottom";
        dg.info.size = "100%,100%";
        // Find sprite with id of unit in atlas
        UITextureAtlas atlas = dg.atlas;
        if (atlas == null) { DEDebug.LogError("Unable to retrieve atlas"); return null; }
        UISprite sprite = atlas.FindSprite(spriteId);
        if (sprite == null) { DEDebug.LogWarning("Unable to retrieve sprite: " + spriteId); return null; }
        UIControl_Sprite icon = dg.FindControl<UIControl_Sprite>();
        if (icon == null) { Debug.Log("Unable to find sprite control"); return null; }
        icon.MakeInfoUnique();
        icon.info.spriteId = sprite.id;
        icon.info.width = "100%";
        icon.info.preserveAspect = true;
        icon.info.align = "bottom";
        // The return type is a container, so UIControl_DrawCall must derive from
        // UIControl_Container.
        return dg;
    }

	/// <summary>
	/// Stretches the optional "stone_image" sprite to 93.5% width with a small inset and realigns
	/// it. Popups without one are left as they are.
	/// </summary>
	public static void AdjustStoneImageToFullWidth(UIControl_Container popUpWindow)
	{
		UIControl_Sprite stoneImage = popUpWindow.FindControl<UIControl_Sprite>("stone_image");
		if (stoneImage != null)
		{
			stoneImage.MakeInfoUnique();
			stoneImage.info.width = "93.5%";
			stoneImage.info.offset = "0.25%,0%";
			stoneImage.Realign();
		}
	}

	public static void DisplayAvailableTroopsWindow()
	{
		// These flag values differ from the donate window's (false, true, true), so this list can
		// hold a different set of units. An empty list only shows a message.
		var availableUnits = DEObjectQuantity.MakeAvailableUnitsList(Game.lastKnownHomeTown, false, false, false);
		if (availableUnits.Count == 0)
		{
			UserMessages.ReportId("request_troops_train");
			return;
		}
		UIControl_Container available = CreateAvailableTroopsGrid(availableUnits, "popup_contents_available_troops", displayQuantities: true);
		// Uses the same positional settings as the donate window, but at 100 by 70.
		Game.uiSafeArea.Add(CreatePopUpWindowWithContents(UIText.Get("your_gang"), 100, 70, available, null, true, 30, -1048, 0, true, true));
	}
	
	/// <summary>
	/// Builds a grid of disabled unit buttons, one for each dictionary entry, for display only. The
	/// quantity text under each button is removed when displayQuantities is false.
	/// </summary>
	public static UIControl_Container CreateAvailableTroopsGrid(Dictionary<string, DEObjectQuantity> availableUnits, string controlTemplate, bool displayQuantities)
	{
		UIControl_Container available = UI.CreateControl<UIControl_Container>(controlTemplate);
		UIControl_Grid scrollButtonWrapper = available.FindControl<UIControl_Grid>();
		foreach (var item in availableUnits)
		{
			UIControl_Container control = null;
			control = UIGroup_ObjectSelectionBar.CreateObjectTypeButton(item.Value, null, null, null, null, true);
			control.FindControl<UIControl_Button>().enabled = false;
			if (!displayQuantities)
			{
				control.FindControl<UIControl>("bottom_text_dg").RemoveFromTree();
			}
			scrollButtonWrapper.Add(control);
		}
		available.Realign();	
		return available;
	}

    /**
     *  A pop up window that just has plain text for a length of time to allow for a better indicator of progress
     */ 
    public static UIControl_Container DisplayQuickNotificationPopUp(string text)
    {
        // The notification lasts 4 seconds and is timed with unscaled time, so changing
        // Time.timeScale does not stretch it.
        float duration = 4f; // Seconds

        UIControl_Container quickNotificationPopUp  = UI.CreateControl<UIControl_Container>("quickNotificationPopUp");
        // If the template can't be created, null is returned and nothing is added.
        if (quickNotificationPopUp != null)
        {
            quickNotificationPopUp.FindControl<UIControl_Label>().text = text;
            quickNotificationPopUp.MakeInfoUnique().zOffset = -1180;

            quickNotificationPopUp.AddHandler<UIHandler_AlphaFadeIn>();

            float timer = 0f;
            quickNotificationPopUp.AddHandler(a => 
            { 
                GameScreen_Town _gameScreenTown = Game.currentScreen as GameScreen_Town;
                // The notification moves up to "50%,-20.0%ss" while the build panel or the
                // structure options panel is visible, and sits at "50%,1.5%ss" otherwise. Both
                // panels must exist for the raised position to be used.
                if (_gameScreenTown != null && _gameScreenTown.GetUIGroupManager() != null && _gameScreenTown.GetUIGroupManager().GetFirst<UIGroup_BuildPanel>() != null && 
                    _gameScreenTown.GetUIGroupManager().GetFirst<UIGroup_StructureOptionsPanel>() != null &&
                    (_gameScreenTown.GetUIGroupManager().GetFirst<UIGroup_BuildPanel>().IsVisible() ||
                     _gameScreenTown.GetUIGroupManager().GetFirst<UIGroup_StructureOptionsPanel>().IsVisible()))
                {
                    // The offset is only rewritten, and the popup realigned, when it changes,
                    // which avoids relayout on every update.
                    if (quickNotificationPopUp.info.offset != "50%,-20.0%ss")
                    {
                        quickNotificationPopUp.MakeInfoUnique().offset = "50%,-20.0%ss"; 
                        quickNotificationPopUp.Realign();
                    }
                }
                else
                {
                    if (quickNotificationPopUp.info.offset != "50%,1.5%ss")
                    {
                        quickNotificationPopUp.MakeInfoUnique().offset = "50%,1.5%ss"; 
                        quickNotificationPopUp.Realign();
                    }
                }

                timer += Time.unscaledDeltaTime; 
                // The shared flag is set true on every update and cleared once the time runs out.
                // Other code can read it to tell whether a notification is showing.
                UIGroupState.quickNotificationPopUpActive = true;
                if (timer >= duration)
                { 
                    // At 4 seconds a fade-out handler is added and this delegate returns false;
                    // until then it returns true.
                    quickNotificationPopUp.AddHandler<UIHandler_FadeOutSubtreeAndDie>(); 
                    UIGroupState.quickNotificationPopUpActive = false;
                    return false;
                }
                return true; 
            });

            Game.uiSafeArea.Add(quickNotificationPopUp);
        }

        return quickNotificationPopUp;
    }

    /// <summary>
    /// Builds a close-button container sized 7%ss square, placed in the top right of the frame,
    /// with a z offset of -2.1. It has no click handler; callers add one.
    /// </summary>
    public static UIControl_Container CreateCloseButton()
    {
        UIControl_Container cont = UI.CreateControl<UIControl_Container>("closeButton");
        cont.MakeInfoUnique();
        cont.info.size = "7%ss,7%ss";
        cont.info.align = "top right";
        cont.info.offset = "-4.5%ss, 5.5%ss";
        cont.info.zOffset = -2.1f;
        return cont;       
    }

	/// <summary>
	/// Builds a data-entry page with a caption and a button wired to the given handler. The
	/// keyboard is brought up at creation, before the page is attached anywhere.
	/// </summary>
	public static UIControl_Container CreateDataEntryControls(string captionId, string buttonTitleId, UIButtonClickHandler_Delegate del)
	{
		UIControl_Container container = UI.CreateControl<UIControl_Container>("dataEntryPage");
		container.FindControl<UIControl_Label>("caption").text = UIText.Get(captionId);
		container.FindControl<UIControl_Container>("createButton").FindControl<UIControl_Button>().AddHandler(del);
		container.FindControl<UIControl_Container>("createButton").SetTextIdInChildLabels(buttonTitleId);
		container.FindHandler<UIHandler_TextInput>().BringUpKeyboard();
		return container;
	}

	// This is a hacky version of CreateConfirmPopUp that can pass through a list of costs and ask for each of them successively
	// before the final action is performed.
	public static void DisplayMultiSpendConfirmation(DEGameState gameState, List<DECurrencyAmount> costs, Action confirmAction, string analyticsOfferId)
	{
		if (costs.Count > 0)
		{
			const int widthPercentageSS = 60;
			const int heightPercentageSS = 60;
			string confirmTextId = "okay";
			string cancelTextId = "cancel";
			DisplayConfirmPopUpWithTwoOptions(
				UIText.Get("confirm"),
				UIText.Get("spend_currency_question", costs[0].ToUIString()),
				() => PopupWindows.DoActionWithCurrencyOffer(gameState, costs[0],
					() => {
						// This edits the caller's list. If the user cancels partway, the entries
						// already paid are gone and the rest remain.
						costs.RemoveAt(0);
						PopupWindows.DisplayMultiSpendConfirmation(gameState, costs, confirmAction, analyticsOfferId);
					}, analyticsOfferId),
				widthPercentageSS,
				heightPercentageSS,
				confirmTextId,
				cancelTextId);
		}
		else
		{
			confirmAction();
		}
	}

	/// <summary>
	/// Closes every "popUpWindow" in the safe area as a cancel, or removes it outright when it has
	/// no closer. Nothing happens before the safe area exists.
	/// </summary>
	public static void CloseAllPopUpWindows()
	{
		if (Game.uiSafeArea == null)
		{
			return;
		}

		Game.uiSafeArea.Accept((c, depth) =>
		{
			if (c != null && c.id == "popUpWindow" && c is UIControl_Container)
			{
				var closer = c.FindHandler<UIHandler_PopUpCloser>();
				if (closer != null)
				{
					closer.StartClosingAnimation(true);
				}
				else
				{
					c.RemoveFromTree();
				}
				// Prune stops the visit at a matched window, so windows nested inside it are not
				// handled separately.
				return VisitResult.Prune;
			}
			return VisitResult.Collect;
		});

	}

	/// <summary>
	/// Counts controls with the "popUpWindow" id. Unlike CloseAllPopUpWindows, it returns Collect
	/// on a match rather than Prune.
	/// </summary>
	public static int CountOpenWindows()
	{
		int count = 0;
		Game.uiSafeArea.Accept((c, depth) =>
		{
			if (c != null && c.id == "popUpWindow")
			{
				count++;
			}
			return VisitResult.Collect;
		});
		return count;
	}

	/// <summary>
	/// Sets hasWindow when it finds a "popUpWindow" whose metadata contains "currencyOfferWindow".
	/// The flag is never cleared here, so callers reset it before each Accept.
	/// </summary>
	private class IsCurrencyOfferPopUpActiveVisitor : UIControlVisitor
	{
		public bool hasWindow = false;
		public VisitResult Visit(UIControl cw, int depth)
		{
			if (cw != null && cw.id == "popUpWindow" && cw.info.metadata != null && cw.info.metadata.Contains("currencyOfferWindow"))
			{
				hasWindow = true;
				return VisitResult.Visit;
			}
			return VisitResult.Collect;
		}
	}
	/// <summary>
	/// A single shared instance is reused by every DoActionWithCurrencyOffer call.
	/// </summary>
	private static IsCurrencyOfferPopUpActiveVisitor isCurrencyOfferPopUpActiveVisitor = new IsCurrencyOfferPopUpActiveVisitor();
	
}
