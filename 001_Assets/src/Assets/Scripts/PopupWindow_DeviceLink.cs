/*
 * Runs a multi-screen popup for moving an account between devices. The current device asks the
 * server for a link code and shows it with a countdown, while the new device enters that code,
 * confirms the account, then replaces its stored identity and reboots. Every screen is swapped
 * into the single static contents container through SetControls, so Display must run before any
 * other method. Server calls go through DEServerRequest callbacks, and an incomplete response
 * closes the popup and shows an error. When no home town is known, both paths skip the server and
 * continue with fixed values.
 */
using System;
using UnityEngine;

public static class PopupWindow_DeviceLink {
	/// <summary>
	/// Inner container of the open popup. Every screen replaces its children, and the error paths
	/// search upward from it to close the window.
	/// </summary>
	private static Priralin.UIControl_Container contents;

	public static void Display() {
		PopupWindow_DeviceLink.contents = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>("linkDeviceMenu");
		PopupWindow_DeviceLink.SetupMainControls();
		((Priralin.UIControl_Container)Game.uiSafeArea).Add<Priralin.UIControl_Container>(PopupWindows.CreatePopUpWindowWithContents(Priralin.UIText.Get("link_a_device"), 90, 90, PopupWindow_DeviceLink.contents, null, false, 30, -1048f, 0, true, true, null, false), true, -1);
	}

	/// <summary>
	/// Replaces whatever screen is showing with controls and realigns so the new layout takes
	/// effect.
	/// </summary>
	private static void SetControls(Priralin.UIControl_Container controls) {
		PopupWindow_DeviceLink.contents.RemoveAll();
		PopupWindow_DeviceLink.contents.Add<Priralin.UIControl_Container>(controls, true, -1);
		((Priralin.UIControl)PopupWindow_DeviceLink.contents).Realign();
	}

	/// <summary>
	/// Entry screen: the new-device button opens code entry, and the old-device button requests a
	/// code from the server.
	/// </summary>
	private static void SetupMainControls() {
		Priralin.UIControl_Container controls = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>("linkDeviceMenu_Main");
		controls.FindControl<Priralin.UIControl_Container>("btn_new_device", true).FindControl<Priralin.UIControl_Button>(true).AddHandler(null, delegate(Priralin.UIControl a) {
			PopupWindow_DeviceLink.SetupNewDeviceControls();
		}, null);
		controls.FindControl<Priralin.UIControl_Container>("btn_old_device", true).FindControl<Priralin.UIControl_Button>(true).AddHandler(null, delegate(Priralin.UIControl a) {
			PopupWindow_DeviceLink.RequestLinkCode();
		}, null);
		PopupWindow_DeviceLink.SetControls(controls);
	}

	private static void RequestLinkCode() {
		Priralin.UIControl_Container pleaseWait = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>("linkDeviceMenu_PleaseWait");
		// A waiting screen is shown first because the server answer arrives later, in the
		// callback.
		PopupWindow_DeviceLink.SetControls(pleaseWait);
		if (Game.lastKnownHomeTown == null) {
			// Without a home town no request is sent; the code screen opens directly with a
			// ten-second expiry.
			PopupWindow_DeviceLink.SetupOldDeviceControls(DateTime.Now.Add(new TimeSpan(0, 0, 10)), "ABCD ABCD ABCD");
			return;
		}
		DEServerRequest request = new DEServerRequest();
		((DEObjectData)request).SetString("action", "request_link_code");
		((DEObjectData)request).SetInt("gameStateId", Game.lastKnownHomeTown.worldId);
		request.SetResponseCallback(delegate(DEObjectData responseData) {
			// Both keys and a non-empty code are required; any other response falls through to the
			// error path below.
			if (responseData.ContainsKey("linkCode") && responseData.ContainsKey("expirationTime"))
			{
				string linkCode = responseData.GetString("linkCode");
				DateTime expirationTime = responseData.GetDate("expirationTime");
				if (linkCode != null && linkCode.Length > 0)
				{
					PopupWindow_DeviceLink.SetupOldDeviceControls(expirationTime, linkCode);
					return;
				}
			}
			((Priralin.UIControl)PopupWindow_DeviceLink.contents.FindParent<Priralin.UIControl_Container>("popUpWindow")).FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(true);
			PopupWindows.DisplayConfirmPopUp(Priralin.UIText.Get("error"), Priralin.UIText.Get("error"), delegate
			{
				((Priralin.UIControl)((Priralin.UIControl_Container)Game.uiSafeArea).FindControl<Priralin.UIControl_Container>("popUpWindow", true)).FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(true);
			}, 60, 60, "okay_exclamation", null, true, true, null, null);
		});
		Game.serverConnection.Enqueue(request);
	}

	private static void SetupOldDeviceControls(DateTime expirationTime, string linkCode) {
		Priralin.UIControl_Container controls = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>("linkDeviceMenu_OldDevice");
		controls.FindControl<Priralin.UIControl_Container>("btn_back", true).FindControl<Priralin.UIControl_Button>(true).AddHandler(null, delegate(Priralin.UIControl a) {
			PopupWindow_DeviceLink.SetupMainControls();
		}, null);
		// This label delegate recomputes the remaining time and rebuilds the text each time it
		// runs, returning true while the code is still valid.
		controls.FindControl<Priralin.UIControl_Label>(true).AddHandler(delegate(Priralin.UIControl a) {
			TimeSpan remaining;
			// Prefers server time when it is available and falls back to the local clock.
			if (Priralin.ServerTime.hasTime)
			{
				remaining = expirationTime.Subtract(DE.serverNow);
			}
			else
			{
				remaining = expirationTime.Subtract(DateTime.Now);
			}
			// The #RRGGBBAA markers switch colour inline: the code is shown in yellow, the
			// validity line in white and the warning in red.
			controls.FindControl<Priralin.UIControl_Label>(true).text = string.Concat(new string[]
			{
				Priralin.UIText.Get("link_leave_screen"),
				"\n\n#FFFF00FF",
				linkCode,
				"#FFFFFFFF\n",
				Priralin.UIText.Get("code_valid", new object[]
				{
					RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(remaining, true)
				}),
				"\n\n#FF2020FF",
				Priralin.UIText.Get("link_warning_1")
			});
			// The cast truncates, so with 0.9 seconds left the value is 0; the expired screen then
			// replaces this one and the delegate returns false.
			if ((int)remaining.TotalSeconds <= 0) {
				PopupWindow_DeviceLink.SetControls(Priralin.UISystem.CreateControl<Priralin.UIControl_Container>("linkDeviceMenu_TimerExpired"));
				return false;
			}
			return true;
		}, null, null);
		PopupWindow_DeviceLink.SetControls(controls);
	}

	/// <summary>
	/// Spaces are ignored, so "WXYZ 1234 5678" and "WXYZ12345678" both pass with 12 characters;
	/// null fails.
	/// </summary>
	private static bool CodeAppearsValid(string code) {
		return code != null && code.Replace(" ", string.Empty).Length == 12;
	}

	private static void SetupNewDeviceControls() {
		Priralin.UIControl_Container contents = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>("linkDeviceMenu_NewDevice");
		contents.FindControl<Priralin.UIControl_Container>("btn_back", true).FindControl<Priralin.UIControl_Button>(true).AddHandler(null, delegate(Priralin.UIControl a) {
			PopupWindow_DeviceLink.SetupMainControls();
		}, null);
		Priralin.UIControl_Container confirmButton = contents.FindControl<Priralin.UIControl_Container>("btn_confirm", true);
		Priralin.UIControl_Label inputText = contents.FindControl<Priralin.UIControl_Container>("textInput", true).FindControl<Priralin.UIControl_Label>(true);
		inputText.MakeInfoUnique().textAlign = "center";
		inputText.MakeInfoUnique().align = "center";
		// Captured by the delegate below, so it remembers between calls whether the button is
		// currently greyed out. It starts false, so the first call with an invalid code disables
		// the button.
		bool wasDisabled = false;
		confirmButton.FindControl<Priralin.UIControl_Button>(true).AddHandler(delegate(Priralin.UIControl a) {
			// Styling changes only when validity flips. For example, typing the twelfth character
			// re-enables the green button once rather than on every call.
			if (!wasDisabled && !PopupWindow_DeviceLink.CodeAppearsValid(inputText.text)) {
				confirmButton.FindControl<Priralin.UIControl_Sprite>("button_background", true).MakeInfoUnique().SetColor(Color.gray);
				confirmButton.FindControl<Priralin.UIControl_Button>(true).enabled = false;
				((Priralin.UIControl)confirmButton).Realign();
				wasDisabled = true;
			} else if (wasDisabled && PopupWindow_DeviceLink.CodeAppearsValid(inputText.text)) {
				confirmButton.FindControl<Priralin.UIControl_Sprite>("button_background", true).MakeInfoUnique().SetColor(Priralin.UIColor.green);
				confirmButton.FindControl<Priralin.UIControl_Button>(true).enabled = true;
				((Priralin.UIControl)confirmButton).Realign();
				wasDisabled = false;
			}
			return true;
		}, delegate(Priralin.UIControl a) {
			// Rechecks the code on click instead of relying on the button's enabled state.
			if (!PopupWindow_DeviceLink.CodeAppearsValid(inputText.text)) {
				return;
			}
			PopupWindow_DeviceLink.SetControls(Priralin.UISystem.CreateControl<Priralin.UIControl_Container>("linkDeviceMenu_PleaseWait"));
			if (Game.lastKnownHomeTown != null) {
				DEServerRequest request = new DEServerRequest();
				((DEObjectData)request).SetString("action", "enter_link_code");
				((DEObjectData)request).SetString("linkCode", inputText.text);
				request.SetResponseCallback(delegate(DEObjectData responseData) {
					// Only playerKey, gameStateId and playerName are required. mafiaName is not
					// checked, and a null or empty value is shown as the none text.
					if (responseData.ContainsKey("playerKey") && responseData.ContainsKey("gameStateId") && responseData.ContainsKey("playerName")) {
						// The current player's name is read from the home town when the response
						// arrives and is used in the overwrite warning.
						PopupWindow_DeviceLink.SetupConfirmLinkControls(responseData.GetString("playerKey"), responseData.GetInt("gameStateId"), responseData.GetString("playerName"), responseData.GetString("mafiaName"), Game.lastKnownHomeTown.playerName);
					} else {
						((Priralin.UIControl)PopupWindow_DeviceLink.contents.FindParent<Priralin.UIControl_Container>("popUpWindow")).FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(true);
						PopupWindows.DisplayConfirmPopUp(Priralin.UIText.Get("error"), Priralin.UIText.Get("code_invalid"), delegate
						{
							((Priralin.UIControl)((Priralin.UIControl_Container)Game.uiSafeArea).FindControl<Priralin.UIControl_Container>("popUpWindow", true)).FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(true);
						}, 60, 60, "okay_exclamation", null, true, true, null, null);
					}
				});
				Game.serverConnection.Enqueue(request);
			} else {
				// With no home town, fixed account details are shown so the confirm screen opens
				// without a server call.
				PopupWindow_DeviceLink.SetupConfirmLinkControls("playerkey", 1000, "Test Player Name", "Mafiosos", "Current Player Name");
			}
		}, null);
		PopupWindow_DeviceLink.SetControls(contents);
	}

	private static void SetupConfirmLinkControls(string playerKey, int gameStateId, string playerName, string groupName, string currentPlayerName) {
		Priralin.UIControl_Container controls = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>("linkDeviceMenu_Confirm");
		if (groupName == null || groupName.Length == 0) {
			groupName = Priralin.UIText.Get("none");
		}
		controls.FindControl<Priralin.UIControl_Label>("account_details", true).text = Priralin.UIText.Get("link_account_details", new object[]
		{
			playerName,
			groupName
		});
		controls.FindControl<Priralin.UIControl_Label>("link_warning", true).text = Priralin.UIText.Get("link_warning", new object[]
		{
			currentPlayerName
		});
		controls.FindControl<Priralin.UIControl_Container>("btn_confirm", true).FindControl<Priralin.UIControl_Button>(true).AddHandler(null, delegate(Priralin.UIControl a) {
			((Priralin.UIControl)((Priralin.UIControl_Container)Game.uiSafeArea).FindControl<Priralin.UIControl_Container>("popUpWindow", true)).FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(true);
			// DeleteAll must come before the two writes; in the other order the new home town id
			// and player key would be wiped too.
			PlayerPrefs.DeleteAll();
			PlayerPrefs.SetInt("HomeTownID", gameStateId);
			PlayerPrefs.SetString("playerKey", playerKey);
			// Returns to the boot screen once the new values are stored.
			GameScreen_Boot.GoTo();
		}, null);
		PopupWindow_DeviceLink.SetControls(controls);
	}
}
