/*
 * Builds the left-hand HUD panel from the "hudLeftPanel" template and wires its mafia wars,
 * objectives, raid and news buttons to open their windows or set a UI state flag, logging an
 * analytics event for three of them. The container field is the only visibility state: null means
 * hidden, so IsVisible, Show, Hide and Shutdown all key off it. ShouldBeVisible adds a half-second
 * debounce on top of the shared bottom-button condition, the chat panel and the allowLeftPanel
 * flag.
 */
using System;
using Priralin;

// Token: 0x02000092 RID: 146
public class UIGroup_Home_Left : UIGroup
{
	// Token: 0x06000F3B RID: 3899 RVA: 0x000C9B70 File Offset: 0x000C7D70
	public override void Shutdown()
	{
		if (this.container != null)
		{
			this.container.RemoveFromTree();
			this.container = null;
		}
	}

	// Token: 0x06000F3C RID: 3900 RVA: 0x000C9B94 File Offset: 0x000C7D94
	public override bool IsVisible()
	{
		return this.container != null;
	}

	// Token: 0x06000F3D RID: 3901 RVA: 0x000C9BA4 File Offset: 0x000C7DA4
	public override bool ShouldBeVisible()
	{
		bool canShow = ShouldLeftAndRightBottomButtonsBeVisible() && !UIGroupState.chatPanelOpen && UIGroupState.allowLeftPanel;
		if (canShow)
		{
			// The 0.5 s window only counts from the last frame the conditions failed. For example,
			// if they last failed at t=10.0, this returns false until the clock passes 10.5.
			// Because lastInvisibleAt starts at DateTime.MinValue, the very first passing check
			// shows the panel at once.
			if (DateTime.Now.Subtract(this.lastInvisibleAt).TotalSeconds > 0.5)
			{
				return true;
			}
		}
		else
		{
			this.lastInvisibleAt = DateTime.Now;
		}
		return false;
	}

	// Token: 0x06000F3E RID: 3902 RVA: 0x000C9C08 File Offset: 0x000C7E08
	public override void Hide()
	{
		if (this.container != null)
		{
			// The field is cleared right away while the old panel fades out, so IsVisible reports
			// false and a later Show builds a new panel.
			UIGroup.FadeOutAndDie(this.container);
			this.container = null;
		}
	}

	// Token: 0x06000F40 RID: 3904 RVA: 0x000C9C30 File Offset: 0x000C7E30
	public override void Show()
	{
		if (this.container != null)
		{
			return;
		}
		this.container = UISystem.CreateControl<UIControl_Container>("hudLeftPanel");
		this.container.FindControl<UIControl_Container>("mafiaWarsButton", true).FindControl<UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(delegate
			{
				PopupWindow_MafiaWars.Display();
			}));
		this.container.FindControl<UIControl_Container>("objectivesButton", true).FindControl<UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(delegate
			{
				PopupWindow_Objectives.Display();
				Analytics.LogEvent("uiInteraction", "openObjectivesWidow", "open", 1L);
			}));
		this.container.FindControl<UIControl_Container>("raidButton", true).FindControl<UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(delegate
			{
				// The raid button only sets a state flag and opens no window itself.
				UIGroupState.missionsScreen = true;
				Analytics.LogEvent("uiInteraction", "openRaidWindow", "open", 1L);
			}));
		this.container.FindControl<UIControl_Container>("newsButton", true).FindControl<UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(delegate
			{
				PopupWindow_News.Display();
				Analytics.LogEvent("uiInteraction", "openNewsWindow", null, 1L);
			}));
		Game.uiSafeArea.Add<UIControl_Container>(this.container, true, -1);
	}

	private UIControl_Container container;

	private DateTime lastInvisibleAt = DateTime.MinValue;
}
