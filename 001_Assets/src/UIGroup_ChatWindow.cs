/*
 * Builds and drives the chat window, with one tab and one panel per chat room reported by
 * DEChatClientManager. Show creates the window, calls UpdateChatPanelsAndTabs to build panels and
 * tabs, then selects the first panel. Later calls to UpdateChatPanelsAndTabs add panels for new
 * rooms and drop panels and tabs for rooms that are gone. The selected panel is kept in the static
 * activeChatPanel, which the send button and HandleChatTabButtonPressed share. Update forwards
 * frames to that panel while the open/close handler is enabled, and publishes the open state
 * through UIGroupState.chatPanelOpen, which UIGroup_CurrentObjective reads.
 */
using System.Collections.Generic;
using Priralin;
using UnityEngine;

// Token: 0x0200008E RID: 142
public class UIGroup_ChatWindow : UIGroup
{
	// Token: 0x17; Value: 1D9
	// (get) Token: 0x06000F1A RID: 3866 RVA: 0x000C8F5C File Offset: 0x000C715C
	public static bool usePortraitMode
	{
		get
		{
			// Portrait when width/height is below 1.25: 1080x1920 gives 0.56 (true), 1920x1080
			// gives 1.78 (false), and 1280x1024 gives exactly 1.25 (false, since the test is
			// strict).
			return (float)Screen.width / (float)Screen.height < 1.25f;
		}
	}

	// Token: 0x06000F1B RID: 3867 RVA: 0x000C8F78 File Offset: 0x000C7178
	public override void Shutdown()
	{
		// Unlike Hide, this only detaches the window and drops the panel list, without shutting
		// each panel down or clearing activeChatPanel.
		if (this.chatWindow != null)
		{
			this.chatWindow.RemoveFromTree();
			this.chatWindow = null;
		}
		this.chatPanels.Clear();
	}

	// Token: 0x06000F1C RID: 3868 RVA: 0x000C8FA4 File Offset: 0x000C71A4
	public override bool IsVisible()
	{
		// Visibility is tracked only by whether the window container exists.
		return this.chatWindow != null;
	}

	// Token: 0x17; Value: 1DA
	// (get) Token: 0x06000F1D RID: 3869 RVA: 0x000C8FB4 File Offset: 0x000C71B4
	public static bool shouldChatWindowBeOpen
	{
		get
		{
			// The chat window may be open only while none of these full-screen windows are up.
			return !UIGroupState.shopWindow && !UIGroupState.trainWindow && !UIGroupState.researchWindow && !UIGroupState.selectBossWindow && !UIGroupState.missionsScreen;
		}
	}

	// Token: 0x06000F1E RID: 3870 RVA: 0x000C8FDC File Offset: 0x000C71DC
	public override bool ShouldBeVisible()
	{
		if (UIGroup_ChatWindow.shouldChatWindowBeOpen)
		{
			// Requires a gap of at least two frames since the last blocked frame. If the window
			// was blocked at frame 100, frame 101 gives 1 (still hidden) and frame 102 gives 2
			// (shown).
			return Time.frameCount - this.lastInvisibleFrame > 1;
		}
		// Records the blocked frame that the check above measures from.
		this.lastInvisibleFrame = Time.frameCount;
		return false;
	}

	// Token: 0x06000F1F RID: 3871 RVA: 0x000C9010 File Offset: 0x000C7210
	public override void Hide()
	{
		if (this.chatWindow != null)
		{
			this.chatWindow.RemoveFromTree();
			this.chatWindow = null;
			// Clearing the static selection means the next Show sees a change in
			// HandleChatTabButtonPressed and recreates its first panel.
			UIGroup_ChatWindow.activeChatPanel = null;
			for (int i = 0; i < this.chatPanels.Count; i++)
			{
				if (this.chatPanels[i] != null)
				{
					this.chatPanels[i].Shutdown();
				}
			}
			this.chatPanels.Clear();
		}
	}

	// Token: 0x06000F20 RID: 3872 RVA: 0x000C9068 File Offset: 0x000C7268
	public override void Show()
	{
		if (this.chatWindow != null)
		{
			DEDebug.LogError("Already showing()?");
			return;
		}
		this.chatWindow = UISystem.CreateControl<UIControl_Container>("chat_window");
		this.chatPanels.Clear();
		// chatWindow is already set here, so UpdateChatPanelsAndTabs can add each new tab to the
		// tabs grid. The list was just cleared, so every room gets a fresh panel and tab.
		this.UpdateChatPanelsAndTabs();
		this.HandleChatTabButtonPressed(this.chatPanels[0]);
		UIControl_Container openCloseButton = this.chatWindow.FindControl<UIControl_Container>("openCloseButton", true);
		this.openChatPanelHandler = new UIHandler_ChatOpenClose();
		openCloseButton.FindControl<UIControl_Button>(true).AddHandler(this.openChatPanelHandler);
		Game.uiSafeArea.Add<UIControl_Container>(this.chatWindow, true, -1);
		// Captured by the first delegate so the button label is rewritten only when the localized
		// "send" text changes.
		string originalText = string.Empty;
		UIControl_Container sendButton = this.chatWindow.FindControl<UIControl_Container>("sendButton", true);
		// The first delegate runs on every update and returns true. The second runs on click and
		// sends the typed text through the selected panel.
		sendButton.FindControl<UIControl_Button>(true).AddHandler(new UIControlHandler_Delegate((UIControl c) => 
			{
				string text = UIText.Get("send");
				if (text != originalText)
				{
					(c as UIControl_Container).SetTextInChildLabels(text);
					originalText = text;
				}
				return true;
			}, delegate(UIControl c)
			{
				if (UIGroup_ChatWindow.activeChatPanel != null)
				{
					UIGroup_ChatWindow.activeChatPanel.SendCurrentMessage(this.chatWindow.FindControl<UIControl_Container>("textToSend", true).FindControl<UIControl_Label>(true));
				}
			}, null));
		this.chatWindow.FindControl<UIControl_Sprite>("button_background", true).MakeInfoUnique();
		this.chatWindow.FindControl<UIControl_Sprite>("button_background", true).info.color = "40,255,40,255";
		// Caps the text input at 120 plain characters.
		this.chatWindow.FindHandler<UIHandler_TextInput>().maxPlainLength = 120;
		this.chatWindow.FindControl<UIControl_Label>("input", true).MakeInfoUnique().align = "right";
		this.chatWindow.FindControl<UIControl_Label>("input", true).MakeInfoUnique().offset = "-1%ss,0";
	}

	// Token: 0x06000F21 RID: 3873 RVA: 0x000C920C File Offset: 0x000C740C
	public void UpdateChatPanelsAndTabs()
	{
		// First pass: add a panel and tab for each room that has no panel yet. Rooms are matched
		// to panels by reference.
		for (int i = 0; i < DEChatClientManager.CountRooms(); i++)
		{
			DEChatClient client = DEChatClientManager.GetByIndex(i);
			if (client != null)
			{
				bool found = false;
				for (int j = 0; j < this.chatPanels.Count; j++)
				{
					if (this.chatPanels[j].chatClient == client)
					{
						found = true;
						break;
					}
				}
				if (!found)
				{
					UI_ChatPanel chatPanel = new UI_ChatPanel(client);
					this.chatPanels.Add(chatPanel);
					UIControl_Container tabButton = UISystem.CreateControl<UIControl_Container>("chatTabButton");
					tabButton.SetTextInChildLabels(client.chatroomName);
					// Mafia and public rooms can be renamed, so their tab checks the name each
					// update and relabels itself when it differs from the last name it saw.
					if (client.isMafiaChat || client.isPublicChat)
					{
						string currentName = client.chatroomName;
						tabButton.AddHandler(delegate(UIControl p)
						{
							if (client.chatroomName != currentName)
							{
								currentName = client.chatroomName;
								(p as UIControl_Container).SetTextInChildLabels(currentName);
							}
							return true;
						}, null, null);
					}
					if (client.chatroomName != null)
					{
						// Font size is picked by name length with colour codes stripped: more than
						// 10 characters uses the smallest sizes, and 6 to 10 uses medium sizes.
						// For example, "Global" has length 6 and gets 4.00%ss and 4.5%ss in
						// landscape. Names of 5 or fewer characters keep the template sizes.
						if (UIColorCoding.StripColorCodes(client.chatroomName).Length > 10)
						{
							if (!UIGroup_ChatWindow.usePortraitMode)
							{
								tabButton.FindControl<UIControl_Container>("tab_disabled", true).FindControl<UIControl_Label>(true).MakeInfoUnique().fontSize = "3.25%ss";
								tabButton.FindControl<UIControl_Container>("tab_enabled", true).FindControl<UIControl_Label>(true).MakeInfoUnique().fontSize = "3.6%ss";
							}
							else
							{
								tabButton.FindControl<UIControl_Container>("tab_disabled", true).FindControl<UIControl_Label>(true).MakeInfoUnique().fontSize = "2.55%ss";
								tabButton.FindControl<UIControl_Container>("tab_enabled", true).FindControl<UIControl_Label>(true).MakeInfoUnique().fontSize = "2.9%ss";
							}
						}
						else if (UIColorCoding.StripColorCodes(client.chatroomName).Length > 5)
						{
							if (!UIGroup_ChatWindow.usePortraitMode)
							{
								tabButton.FindControl<UIControl_Container>("tab_disabled", true).FindControl<UIControl_Label>(true).MakeInfoUnique().fontSize = "4.00%ss";
								tabButton.FindControl<UIControl_Container>("tab_enabled", true).FindControl<UIControl_Label>(true).MakeInfoUnique().fontSize = "4.5%ss";
							}
							else
							{
								tabButton.FindControl<UIControl_Container>("tab_disabled", true).FindControl<UIControl_Label>(true).MakeInfoUnique().fontSize = "3.25%ss";
								tabButton.FindControl<UIControl_Container>("tab_enabled", true).FindControl<UIControl_Label>(true).MakeInfoUnique().fontSize = "3.6%ss";
							}
						}
					}
					// Ties the tab to its client. Later code uses this link to find a client's tab
					// when removing or selecting it.
					tabButton.FindHandler<UIHandler_EnableWhenUnreadChatMessagesInSpecificRoom>().chatClient = client;
					tabButton.FindControl<UIControl_Button>(true).AddHandler(null, delegate(UIControl cw)
					{
						// chatPanel is declared inside the loop, so each tab's delegate keeps its
						// own panel.
						this.HandleChatTabButtonPressed(chatPanel);
					}, null);
					if (client.isPlayer2PlayerChat)
					{
						// Holding a player-to-player tab opens a pop-up with a close button.
						tabButton.FindControl<UIControl_Button>(true).buttonHeldAction = delegate
						{
							PopUpMenuBuilder popUpMenuBuilder = new PopUpMenuBuilder();
							popUpMenuBuilder.AddButton(UIText.Get("close"), delegate(UIControl cw)
							{
								// Removes the room, then rebuilds the tabs (the second pass drops
								// this panel and tab) and switches to the public chat.
								DEChatClientManager.RemoveClient(client);
								DEChatClientManager.RemoveFromOpenTabsList(client.peerGameStateId);
								this.UpdateChatPanelsAndTabs();
								this.HandleSelectClientTab(DEChatClientManager.FindPublicChatClient());
							}, Color.yellow, -1, true);
							popUpMenuBuilder.Display(20, RenderZOffsets.POP_UP_MENUS);
						};
						tabButton.FindControl<UIControl_NineSlice>("tab_enabled_sprite", true).MakeInfoUnique().SetColor(new Color(0.7335f, 0.684f, 0f, 1f));
						tabButton.FindControl<UIControl_NineSlice>("tab_disabled_sprite", true).MakeInfoUnique().SetColor(new Color(0.2f, 0.2f, 0.2f, 1f));
					}
					if (this.chatWindow != null && this.chatWindow.FindControl<UIControl_Grid>("chatTabsGrid", true) != null)
					{
						this.chatWindow.FindControl<UIControl_Grid>("chatTabsGrid", true).Add<UIControl_Container>(tabButton, true, -1);
					}
				}
			}
		}
		// Second pass: remove panels, and their tabs, whose client is no longer one of the
		// manager's rooms.
		for (int k = 0; k < this.chatPanels.Count; k++)
		{
			bool stillExists = false;
			for (int l = 0; l < DEChatClientManager.CountRooms(); l++)
			{
				if (this.chatPanels[k].chatClient == DEChatClientManager.GetByIndex(l))
				{
					stillExists = true;
					break;
				}
			}
			if (!stillExists)
			{
				UIControl_Grid tabsGrid = this.chatWindow.FindControl<UIControl_Grid>("chatTabsGrid", true);
				for (int m = 0; m < tabsGrid.ChildCount(); m++)
				{
					UIHandler_EnableWhenUnreadChatMessagesInSpecificRoom unreadHandler = (tabsGrid.GetChildByIndex(m) as UIControl_Container).FindHandler<UIHandler_EnableWhenUnreadChatMessagesInSpecificRoom>();
					if (unreadHandler != null && unreadHandler.chatClient == this.chatPanels[k].chatClient)
					{
						tabsGrid.Remove(tabsGrid.GetChildByIndex(m), true);
						// Steps back after removal so the child that moved into slot m is not
						// skipped.
						m--;
						tabsGrid.Realign();
					}
				}
				this.chatPanels.RemoveAt(k);
				// Same index compensation for the panel list.
				k--;
			}
		}
		if (this.chatWindow != null && this.chatWindow.FindControl<UIControl_Grid>("chatTabsGrid", true) != null)
		{
			this.chatWindow.FindControl<UIControl_Grid>("chatTabsGrid", true).Realign();
		}
	}

	// Token: 0x06000F22 RID: 3874 RVA: 0x000C9728 File Offset: 0x000C7928
	private void HandleChatTabButtonPressed(UI_ChatPanel panel)
	{
		// Pressing the already selected tab does nothing. Otherwise the old panel is shut down
		// before the new one is recreated and placed in the pane.
		if (UIGroup_ChatWindow.activeChatPanel != panel)
		{
			if (UIGroup_ChatWindow.activeChatPanel != null)
			{
				UIGroup_ChatWindow.activeChatPanel.Shutdown();
			}
			UIGroup_ChatWindow.activeChatPanel = panel;
			UIGroup_ChatWindow.activeChatPanel.Recreate();
			this.PostPanelSelectButtonPressed();
		}
	}

	// Token: 0x06000F23 RID: 3875 RVA: 0x000C9770 File Offset: 0x000C7970
	public void HandleSelectClientTab(DEChatClient client)
	{
		if (client == null)
		{
			DEDebug.LogError("client is null");
			return;
		}
		// Finds the client's panel and selects it. It then triggers the click on the matching
		// tab's UIHandler_Tab so the tab state follows the selection.
		for (int i = 0; i < this.chatPanels.Count; i++)
		{
			if (this.chatPanels[i].chatClient == client)
			{
				this.HandleChatTabButtonPressed(this.chatPanels[i]);
				UIControl_Grid tabsGrid = this.chatWindow.FindControl<UIControl_Grid>("chatTabsGrid", true);
				for (int j = 0; j < tabsGrid.ChildCount(); j++)
				{
					UIHandler_EnableWhenUnreadChatMessagesInSpecificRoom unreadHandler = (tabsGrid.GetChildByIndex(j) as UIControl_Container).FindHandler<UIHandler_EnableWhenUnreadChatMessagesInSpecificRoom>();
					if (unreadHandler != null && unreadHandler.chatClient == this.chatPanels[i].chatClient)
					{
						(tabsGrid.GetChildByIndex(j) as UIControl_Container).FindHandler<UIHandler_Tab>().HandleClick();
					}
				}
				return;
			}
		}
		// Reached only when no panel belongs to the client.
		DEDebug.LogError("Unable to find panel for client: " + client.chatroomName);
	}

	// Token: 0x06000F24 RID: 3876 RVA: 0x000C987C File Offset: 0x000C7A7C
	private void PostPanelSelectButtonPressed()
	{
		// The pane holds only the selected panel, so earlier content is removed first.
		UIControl_Container activePane = this.chatWindow.FindControl<UIControl_Container>("active_chat_pane", true);
		activePane.RemoveAll();
		activePane.Add<UIControl_Container>(UIGroup_ChatWindow.activeChatPanel.panel, true, -1);
		activePane.Realign();
	}

	// Token: 0x06000F25 RID: 3877 RVA: 0x000C98C0 File Offset: 0x000C7AC0
	public override void Update()
	{
		base.Update();
		// The selected panel is updated only while the open/close handler reports the panel as
		// open.
		if (this.openChatPanelHandler != null && this.openChatPanelHandler.enabled)
		{
			if (UIGroup_ChatWindow.activeChatPanel != null)
			{
				UIGroup_ChatWindow.activeChatPanel.Update();
			}
			UIGroupState.chatPanelOpen = true;
		}
		else
		{
			UIGroupState.chatPanelOpen = false;
		}
		// After a kick, selects the first panel, recreates every mafia panel and resets the mafia
		// client. The flag is then cleared so this runs once per kick.
		if (UIGroupState.chatPanel_UserKicked)
		{
			this.HandleChatTabButtonPressed(this.chatPanels[0]);
			for (int i = 0; i < this.chatPanels.Count; i++)
			{
				if (this.chatPanels[i] != null && this.chatPanels[i].chatClient != null && this.chatPanels[i].chatClient.isMafiaChat)
				{
					this.chatPanels[i].Recreate();
				}
			}
			DEChatClientManager.FindMafiaChatClient().Reset();
			UIGroupState.chatPanel_UserKicked = false;
		}
	}

	// Token: 0x06000F26 RID: 3878 RVA: 0x000C99AC File Offset: 0x000C7BAC
	public static UIGroup_ChatWindow Find()
	{
		// Returns null unless the current screen is the town screen and it has a UI group manager.
		GameScreen_Town townScreen = Game.currentScreen as GameScreen_Town;
		if (townScreen != null && townScreen.GetUIGroupManager() != null)
		{
			return townScreen.GetUIGroupManager().GetFirst<UIGroup_ChatWindow>();
		}
		return null;
	}

	// Token: 0x04000A7A RID: 2682
	private UIControl_Container chatWindow;

	// Token: 0x04000A7B RID: 2683
	public UIHandler_ChatOpenClose openChatPanelHandler;

	// Token: 0x04000A7C RID: 2684
	private List<UI_ChatPanel> chatPanels = new List<UI_ChatPanel>();

	// Token: 0x04000A7D RID: 2685
	public static UI_ChatPanel activeChatPanel = null;

	// Token: 0x04000A7E RID: 2686
	private int lastInvisibleFrame;
}
