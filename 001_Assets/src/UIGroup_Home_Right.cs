/*
 * Builds the right-hand HUD panel from the "hudRightPanel" template and wires its city planner,
 * settings, build, leaderboards and rewards buttons. As with the left panel, a null container
 * means hidden, and ShouldBeVisible applies a half-second debounce after any frame where the
 * conditions fail. Beyond the shared bottom-button rule and allowRightPanel, the panel also hides
 * while chat is open in portrait mode. The rewards button changes both its click behaviour and its
 * layout depending on whether the home town has reached the card-system level.
 */
using System;
using Priralin;
using UnityEngine;

// Token: 0x02000093 RID: 147
public class UIGroup_Home_Right : UIGroup
{
	// Token: 0x06000F43 RID: 3907 RVA: 0x000C9CD8 File Offset: 0x000C7ED8
	public override void Shutdown()
	{
		if (this.container != null)
		{
			this.container.RemoveFromTree();
			this.container = null;
		}
	}

	// Token: 0x06000F44 RID: 3908 RVA: 0x000C9CFC File Offset: 0x000C7EFC
	public override bool IsVisible()
	{
		return this.container != null;
	}

	// Token: 0x06000F45 RID: 3909 RVA: 0x000C9D0C File Offset: 0x000C7F0C
	public override bool ShouldBeVisible()
	{
		bool canShow = ShouldLeftAndRightBottomButtonsBeVisible() && UIGroupState.allowRightPanel;
		// An open chat window in portrait mode takes over the space this panel would use, so the
		// panel counts as not showable and the debounce restarts.
		if (canShow && UIGroupState.chatPanelOpen && UIGroup_ChatWindow.usePortraitMode)
		{
			canShow = false;
		}
		if (canShow)
		{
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

	// Token: 0x06000F46 RID: 3910 RVA: 0x000C9D8C File Offset: 0x000C7F8C
	public override void Hide()
	{
		if (this.container != null)
		{
			UIGroup.FadeOutAndDie(this.container);
			this.container = null;
		}
	}

	// Token: 0x06000F48 RID: 3912 RVA: 0x000C9DB4 File Offset: 0x000C7FB4
	public override void Show()
	{
		if (this.container != null)
		{
			return;
		}
		this.container = UISystem.CreateControl<UIControl_Container>("hudRightPanel");
		// The template's full-screen button is dropped from this panel.
		this.container.FindControl<UIControl>("fullScreenButton", true).RemoveFromTree();
		this.container.FindControl<UIControl_Container>("cityPlannerButton", true).FindControl<UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(delegate
			{
				Game.ActivateScreen(GameScreenId.CityPlannerSelector);
				Analytics.LogEvent("uiInteraction", "openCityPlanner", "open", 1L);
			}));
		this.container.FindControl<UIControl_Container>("settingsButton", true).FindControl<UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(delegate
			{
				// Other popups are closed first, so the options window does not open on top of
				// them.
				PopupWindows.CloseAllPopUpWindows();
				PopupWindow_Options.Display();
				Analytics.LogEvent("uiInteraction", "openSettingsWindow", "open", 1L);
			}));
		this.container.FindControl<UIControl_Container>("buildButton", true).FindControl<UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(delegate
			{
				// Any pending structure move or selection is cancelled before the shop opens.
				Input_StructureMovement.CancelStructureActions();
				PopupWindow_Shop.Display(false);
				Analytics.LogEvent("uiInteraction", "openBuildWindow", "open", 1L);
			}));
		this.container.FindControl<UIControl_Container>("leaderboardsButton", true).FindControl<UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(delegate
			{
				PopupWindow_Leaderboards.Display();
				Analytics.LogEvent("uiInteraction", "openLeaderboardsWindow", "open", 1L);
			}));
		UIControl_Container rewardsButton = this.container.FindControl<UIControl_Container>("rewards_button", true);
		rewardsButton.FindControl<UIControl_Button>(true).AddHandler(null, delegate(UIControl cw)
		{
			// The level is checked on every click rather than once at Show, so the rewards screen
			// becomes reachable as soon as the level is met.
			if (GameScreen_Town_Home.ReachedMinimumLevelForCardSystem())
			{
				UIGroupState.rewardsScreen = true;
			}
			else
			{
				// Below the level, a click attaches a further handler that shows an info popup
				// with the required level, and it removes the exclamation tag. The level comes
				// from the "early_rewards" A/B value, which falls back to 4.
				rewardsButton.FindControl<UIControl_Button>(true).AddHandler(null, delegate(UIControl UIControl)
				{
					int intValue = DEABTestManager.GetIntValue(Game.lastKnownHomeTown.worldId, "early_rewards", 4);
					PopupWindows.DisplayConfirmPopUp(UIText.Get("info"), UIText.Get("mansion_required_for_crews", new string[]
					{
						intValue.ToString()
					}), null, 60, 60, "okay_exclamation", null, true, true, null, null);
				}, null);
				rewardsButton.FindControl<UIControl>("tagExclamation", true).RemoveFromTree();
			}
		}, null);
		// Below the level, the timer is removed and the button is shifted to a fixed offset to
		// fill the gap.
		if (!GameScreen_Town_Home.ReachedMinimumLevelForCardSystem())
		{
			rewardsButton.FindControl<UIControl>("timer", true).RemoveFromTree();
			rewardsButton.MakeInfoUnique().offset = "10%,-28%";
		}
		Game.uiSafeArea.Add<UIControl_Container>(this.container, true, -1);
	}

	private UIControl_Container container;

	private DateTime lastInvisibleAt = DateTime.MinValue;
}
