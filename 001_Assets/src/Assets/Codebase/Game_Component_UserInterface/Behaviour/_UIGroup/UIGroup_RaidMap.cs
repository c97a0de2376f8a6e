/*
 * Shows the single-player raid map while UIGroupState.missionsScreen is set, choosing a landscape
 * or portrait layout by screen shape. Update rebuilds the map when the shape flips. The close
 * button and Escape clear that flag, and the raid button starts an attack when validation passes.
 * The map's horizontal scroll offset is saved to PlayerPrefs on every Update and restored on the
 * next Show.
 */
using UnityEngine;

using Priralin;

public class UIGroup_RaidMap : UIGroup
{
    /// <summary>
    /// PlayerPrefs key holding the map pane's x scroll offset.
    /// </summary>
    const string panePositionPrefsKey = "singlePlayerPanePosition";

    public UIGroup_RaidMap()
    {
    }

    UIControl_Container raidMap;

    public override void Shutdown()
    {
        if (raidMap != null)
        {
            Map.gameCamera.SetActive(true);
            raidMap.RemoveFromTree();
            raidMap = null;
        }
    }

    public override bool IsVisible()
    {
        return raidMap != null;
    }

    public override bool ShouldBeVisible()
    {
        return UIGroupState.missionsScreen;
    }

    public override void Show()
    {
        if (raidMap != null)
        {
            DEDebug.LogError("Already showing()?");
            return;
        }

        // A square screen gets the portrait layout, and Update then leaves it alone because
        // neither orientation check matches.
        raidMap = UISystem.CreateControl<UIControl_Container>(Screen.width > Screen.height ?
            "single_player_screen_landscape" : "single_player_screen_portrait");

        Setup(raidMap);
        // With a safe area, the map sits inside a "resizer" container sized to the full screen in
        // pixels, for example "1920,1080", and the close button gets a fixed offset.
        if (UISystem.hasSafeArea)
        {
            UIControl_Container resizer = new UIControl_Container();
            resizer.SetInfo(new UIControlInfo());
            resizer.info.size = Screen.width + "," + Screen.height;
            resizer.info.offset = "0,3%ss";
            resizer.info.align = "centre";
            resizer.info.id = "resizer";

            raidMap.FindControl<UIControl_Container>("sps_close_button", true).MakeInfoUnique().offset = "-10.0%ss,2.5%ss";

            Game.uiSafeArea.Add(resizer);

            resizer.Add(raidMap);
        }
        else
        {
            Game.uiSafeArea.Add(raidMap);
        }

        AudioManager.Play("music_level_select");

        Analytics.LogScreen("singlePlayerMap");

        UIControl_ScrollPane spane = Game.uiSafeArea.FindControl<UIControl_ScrollPane>("sps_map", true);

        // The saved offset is not restored while a tutorial controller is on the map root; a
        // missing key reads as 0.
        if (spane != null && Map.mapRoot.FindHandler<UIHandler_TutorialController>() == null)
        {
            float pos = PlayerPrefs.GetFloat(panePositionPrefsKey);
            Vector2 v = new Vector2(pos, 0);
            spane.ScrollChildren(v);

            // The applied translation is set to the restored vector, so the next Update saves the
            // same offset back.
            spane.scrollPaneState.allAppliedTranslation = v;
        }
    }

    public override void Hide()
    {
        if (raidMap != null)
        {
            raidMap.RemoveFromTree();
            raidMap = null;
        }
        // Logged on every Hide, even when nothing was shown.
        Analytics.LogScreen("home");
    }

    private void Setup(UIControl_Container raidMap)
    {
        raidMap.FindControl<UIControl_Container>("sps_close_button", true).FindControl<UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(
            delegate
            {
                UIGroupState.missionsScreen = false;
            }));

		raidMap.FindControl<UIControl_Container>("sps_raid_button", true).FindControl<UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(
            delegate
            {
                if (GameScreen_Town_Battle_Attack.AttackValidationWithMessages(Game.lastKnownHomeTown))
                {
                    GameScreen_Town_Battle_Attack.GoTo(-1, -1, null, false);
                }
            }));

        UIGroup.SetupTextCurrencyButton(raidMap.FindControl<UIControl_Container>("sps_raid_button", true),
            UIText.Get("attack!"), Game.lastKnownHomeTown.raidCost, UIColor.green);
        raidMap.MakeInfoUnique().interactionPriority = 40;
    }

    public override void Update()
    {
        base.Update();

        if (!IsVisible()) { return; }

        // Comparing the shown layout's id with the current screen shape catches rotation. Hide and
        // Show then rebuild with the matching layout and restore the saved scroll offset.
        if ((Screen.width > Screen.height && raidMap.id != "single_player_screen_landscape") ||
            (Screen.width < Screen.height && raidMap.id != "single_player_screen_portrait"))
        {
            Hide();
            Show();
        }

        if (Input.GetKeyUp(KeyCode.Escape))
        {
            UIGroupState.missionsScreen = false;

            AudioManager.Play("ui_button_click");
        }
        
        UIControl_ScrollPane spane = Game.uiSafeArea.FindControl<UIControl_ScrollPane>("sps_map", true);
        if (spane != null)
        {
            PlayerPrefs.SetFloat(panePositionPrefsKey, spane.scrollPaneState.allAppliedTranslation.x);
        }
    }
}
