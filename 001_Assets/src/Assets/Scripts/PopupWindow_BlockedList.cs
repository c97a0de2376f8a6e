/// <summary>
/// Builds a popup listing the home town's chat-muted players, each with a button that asks for
/// confirmation and then unmutes that player. Display creates the window, fills it through
/// RefreshPopUpContents and ties its open state to UIGroupState.blockedListWindow; confirming an
/// unmute rebuilds the same contents container from scratch.
/// </summary>
public static class PopupWindow_BlockedList {
	public static Priralin.UIControl_Container Display() {
		Priralin.UIControl_Container contents = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>("popUpBlankContents");
		Priralin.UIControl_Container popup = PopupWindows.CreatePopUpWindowWithContents(Priralin.UIText.Get("blocked_list"), 100, 100, contents, null, false, 10, -1040f, 0, true, true, null, false);
		PopupWindow_BlockedList.RefreshPopUpContents(contents);
		PopupWindows.BindPopupToVariable(popup, delegate() {
			return UIGroupState.blockedListWindow;
		}, delegate(bool value) {
			UIGroupState.blockedListWindow = value;
		});
		return ((Priralin.UIControl_Container)Game.uiSafeArea).Add<Priralin.UIControl_Container>(popup, true, -1);
	}

	private static void RefreshPopUpContents(Priralin.UIControl_Container contents) {
		// Clearing first lets this run again after an unmute without duplicating rows.
		contents.RemoveAll();
		Priralin.UIControl_Container scrollPane = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>("verticalScrollPane");
		Priralin.UIControl_Grid grid = scrollPane.FindControl<Priralin.UIControl_Grid>(true);
		int index = 0;
		// The null checks repeat on each pass; with no home town or no muted list, the scroll pane
		// is added empty.
		while (Game.lastKnownHomeTown != null && Game.lastKnownHomeTown.chatMutedList != null && index < Game.lastKnownHomeTown.chatMutedList.Count()) {
			// Declared inside the loop, so each button's closure keeps its own player rather than
			// the last one in the list.
			DEChatPlayerDescriptor player = Game.lastKnownHomeTown.chatMutedList.GetByIndex(index);
			Priralin.UIControl_Container item = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>("blocked_player_item");
			item.FindControl<Priralin.UIControl_Label>("playerName", true).text = player.name;
			item.FindControl<Priralin.UIControl_Button>(true).AddHandler(null, delegate(Priralin.UIControl cw) {
				PopupWindows.DisplayConfirmPopUpWithTwoOptions(Priralin.UIText.Get("confirm"), Priralin.UIText.Get("unblock_player_confirm", new object[]
				{
					player.name
				}), delegate
				{
					DEChatClientManager.UnMutePlayer(player.gameStateId);
					PopupWindow_BlockedList.RefreshPopUpContents(contents);
				}, 60, 60, "okay", "cancel", null, true, true, null);
			}, null);
			((Priralin.UIControl_Container)grid).Add<Priralin.UIControl_Container>(item, true, -1);
			index++;
		}
		contents.Add<Priralin.UIControl_Container>(scrollPane, true, -1);
	}
}
