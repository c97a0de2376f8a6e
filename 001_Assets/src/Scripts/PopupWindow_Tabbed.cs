/*
 * Builds a popup with a top bar of tab buttons, each taking an equal share of the bar's width,
 * with separators between them. Clicking a tab replaces the popup's "popUpContents" with a freshly
 * built body from that tab. Display builds the window and adds it to the safe-area root.
 */
using Priralin;
using UnityEngine;

public static class PopupWindow_Tabbed {
	public static UIControl_Container CreateTabbedPopUpWindow(string title, bool topAligned, params PopUpTabI[] tabs)
	{
		UIControl_Container popUp = PopupWindows.CreateWindowWithTopBar(title, topAligned);
		// Null entries are skipped but still counted in tabs.Length, which sets each button's
		// width and decides where separators go.
		for (int i = 0; tabs != null && i < tabs.Length; i++) {
			PopUpTabI tab = tabs[i];
			if (tab != null) {
				UIControl_Container tabButton = UISystem.CreateControl<UIControl_Container>("tabButton");
				tabButton.FindControl<UIControl_Button>(true).MakeInfoUnique().id = tab.GetControlId();
				// The width is split by array length: with 4 tabs, 100f / 4 gives "25%,100%".
				tabButton.MakeInfoUnique().size = 100f / tabs.Length + "%,100%";
				tabButton.SetTextInChildLabels(tab.GetTitle());
				// The callback captures the tab declared inside this iteration, so each button
				// builds its own tab's contents.
				tabButton.FindHandler<UIHandler_Tab>().clickCallback = delegate() {
					UIHandler_PopUpCloser closer = popUp.FindHandler<UIHandler_PopUpCloser>();
					// Clicks that arrive while the popup is closing are ignored, so no contents
					// are rebuilt into a window that is going away.
					if (closer != null && closer.isClosing) {
						return;
					}
					UIControl_Container popUpContents = popUp.FindControl<UIControl_Container>("popUpContents", true);
					if (popUpContents != null) {
						popUpContents.RemoveAll();
						popUpContents.Add(tab.CreateContents(), true, -1);
					}
				};
				tabButton.FindHandler<UIHandler_Tab>().enabledByDefault = tab.EnabledByDefault();
				popUp.FindControl<UIControl_Grid>("topBarGrid", true).Add(tabButton, true, -1);
				// A separator follows every tab except the one at the last array index.
				if (i < tabs.Length - 1) {
					popUp.FindControl<UIControl_Grid>("topBarGrid", true).Add(UISystem.CreateControl("tab_separator"), true, -1);
				}
			}
		}
		return popUp;
	}

	public static UIControl_Container Display(string title, bool topAligned, params PopUpTabI[] tabs)
	{
		UIControl_Container popUp = PopupWindow_Tabbed.CreateTabbedPopUpWindow(title, topAligned, tabs);
		Game.uiSafeArea.Add(popUp, true, -1);
		return popUp;
	}
}
