#if !UNITY_EDITOR && UNITY_WEBPLAYER
using FacebookMiniJSON;
#endif
using System;
using System.Collections.Generic;
using Priralin;
using UnityEngine;

public class GameScreen_Town : GameScreen
{
    public DEGameState world;

    protected UIGroupManager uiGroupManager;
    protected System.DateTime lastUpdateLocalTime = System.DateTime.Now;

    public GameScreen_Town() { }

    public override void OnActivate()
    {
        DefaultActivation();

        Input_MapNavigation.ResetVariables();
    }

    protected void DefaultActivation()
    {
        DebugRender.Reset();
        RenderObject_Road.Reset();

        Map.Create();

        UIGroupState.Reset();

        uiGroupManager = new UIGroupManager();

        if (world != null && world.gameStats != null)
        {
            DEDebug.Log("World stats: " + world.gameStats.ToString());
        }

        if (UISystem.qualitySetting == UISystemQualitySettings.High)
        {
            UIControl vignette = UISystem.CreateControl<UIControl_DrawCall>("vignette_effect");
            if (vignette != null)
            {
                Game.uiDrawCall.Add(vignette, true);
            }
        }

        lastUpdateLocalTime = System.DateTime.Now;
    }

    public override void OnDeactivate()
    {
        UIGroupState.Reset();

        UIControl drawCall = Game.uiDrawCall.FindControl<UIControl_DrawCall>("vignette_effect", true);
        if (drawCall != null)
        {
            drawCall.RemoveFromTree();
        }

        if (uiGroupManager != null) { uiGroupManager.Shutdown(); }

        Map.Destroy();

        if (world != null)
        {
            world.Shutdown();
            world = null;
        }
    }

    void Debug_TownGoHome(out string text, bool pressed, ref string outText)
    {
        text = "Go Home (#" + PlayerPrefs.GetInt("HomeTownID", 0) + ")";
        if(pressed)
        {
            GameScreen_Town_Home.GoTo();
        }
    }

    void Debug_DisplayWorldId(out string text, bool pressed, ref string outText)
    {
        text = "WorldId/Power=" + (PlayerPrefs.GetInt("DisplayWorldId", 0) == 1 ? "On" : "Off");
        if (pressed)
        {
            PlayerPrefs.SetInt("DisplayWorldId", (PlayerPrefs.GetInt("DisplayWorldId") + 1) % 2);
        }
    }

    void Debug_Language(out string text, bool pressed, ref string outText)
    {
        if (pressed)
        {
            DELanguageSetting.CycleLanguages();
        }

        string lang = DELanguageSetting.CurrentLanguageId();
        text = "Language=" + lang;
    }

    void Debug_HomeIndex(out string text, bool pressed, ref string outText)
    {
        text = "Home Index";
        int tmpHome = 0;
        if (int.TryParse(outText, out tmpHome))
        {
            outText = tmpHome.ToString();
            PlayerPrefs.SetInt("HomeTownID", tmpHome);
        }
        outText = PlayerPrefs.GetInt("HomeTownID", 0).ToString();
    }

    void Debug_ReplayLastAttackMade(out string text, bool pressed, ref string outText)
    {
        text = "Replay Last\nAttack Made\nBy Town #" + PlayerPrefs.GetInt("HomeTownID", 0);

        if (pressed)
        {
            GameScreen_Town_Battle_Replay.GoTo(PlayerPrefs.GetInt("HomeTownID", 0), true);
        }
    }

    void Debug_ReplayLastAttackSuffered(out string text, bool pressed, ref string outText)
    {
        text = "Replay Last\nAttack Suffered\nBy Town #" + PlayerPrefs.GetInt("HomeTownID", 0);

        if (pressed)
        {
            GameScreen_Town_Battle_Replay.GoTo(PlayerPrefs.GetInt("HomeTownID", 0), false);
        }
    }

    void Debug_BattleGo(out string text, bool pressed, ref string outText)
    {
        text = "Go Battle!\n(Town #" + PlayerPrefs.GetInt("targetId", 0) + ")";
        if (pressed)
        {
            GameScreen_Town_Battle_Attack.GoTo(PlayerPrefs.GetInt("targetId", 0), -1, "*debug*", false);
        }
    }

    void Debug_TargetId(out string text, bool pressed, ref string outText)
    {
        text = "targetId";
        int tmpTargetId = 0;
        if (int.TryParse(outText, out tmpTargetId))
        {
            outText = tmpTargetId.ToString();
            PlayerPrefs.SetInt("targetId", tmpTargetId);
        }
        outText = PlayerPrefs.GetInt("targetId", 0).ToString();
    }

    void Debug_ReplayGo(out string text, bool pressed, ref string outText)
    {
        text = "Go Replay!\n(Town #" + PlayerPrefs.GetInt("replayId", 0) + ")";
        if (pressed)
        {
            GameScreen_Town_Battle_Replay.GoTo(PlayerPrefs.GetInt("replayId", 0));
        }
    }

    void Debug_ReplayId(out string text, bool pressed, ref string outText)
    {
        text = "replayId";
        int tmpReplayId = 0;
        if (int.TryParse(outText, out tmpReplayId))
        {
            outText = tmpReplayId.ToString();
            PlayerPrefs.SetInt("replayId", tmpReplayId);
        }
        outText = PlayerPrefs.GetInt("replayId", 0).ToString();
    }

    void Debug_SaveGame(out string text, bool pressed, ref string outText)
    {
        text = "Save";
        if (pressed)
        {
            DEObjectData tmpState = world.ToData();
            string json = tmpState.ToString();
            PersistentData.SetString("gameState", json);
            Debug.Log("Saved game " + json);
        }
    }

    void Debug_LoadGame(out string text, bool pressed, ref string outText)
    {
        text = "Load";
        if (pressed)
        {
            if (PersistentData.HasKey("gameState"))
            {
                DEGameState tmpState = DEGameState.FromString(PersistentData.GetString("gameState"));
                if (tmpState != null)
                {
                    world.Shutdown();
                    world = tmpState;
                    return;
                }
            }
            Debug.LogError("Failed restoring game state");
        }
    }

    void Debug_VisitTownID(out string text, bool pressed, ref string outText)
    {
        text = "VisitTownID";
        int tmpHome = 0;
        if (int.TryParse(outText, out tmpHome))
        {
            outText = tmpHome.ToString();
            PlayerPrefs.SetInt("VisitTownID", tmpHome);
        }
        outText = PlayerPrefs.GetInt("VisitTownID", 0).ToString();
    }

    void Debug_TownVisit(out string text, bool pressed, ref string outText)
    {
        text = "Visit Town #" + PlayerPrefs.GetInt("VisitTownID", 0);

        if (pressed)
        {
            GameScreen_Town_Visit.GoTo(PlayerPrefs.GetInt("VisitTownID", 0), false);
        }
    }

    void Debug_PathfindingTest(out string text, bool pressed, ref string outText)
    {
        text = "Pathfinding Test\n" + (PlayerPrefs.GetInt("PathfindingTest", 0) == 1 ? "ON" : "OFF");

        if (pressed)
        {
            PlayerPrefs.SetInt("PathfindingTest", PlayerPrefs.GetInt("PathfindingTest", 0) == 0 ? 1 : 0);
        }
    }

    void Debug_Pathfinding(out string text, bool pressed, ref string outText)
    {
        text = "Pathfinding Debug Render\n" + (PlayerPrefs.GetInt("PathfindingDebugRender", 0) == 1 ? "ON" : "OFF");

        if (pressed)
        {
            PlayerPrefs.SetInt("PathfindingDebugRender", PlayerPrefs.GetInt("PathfindingDebugRender", 0) == 0 ? 1 : 0);
        }
    }

    void Debug_UnitLevels(out string text, bool pressed, ref string outText)
    {
        text = "Show Unit\nLevels " + (PlayerPrefs.GetInt("ShowUnitLevels", 0) == 1 ? "ON" : "OFF");

        if (pressed)
        {
            PlayerPrefs.SetInt("ShowUnitLevels", PlayerPrefs.GetInt("ShowUnitLevels", 0) == 0 ? 1 : 0);
        }
    }

    void Debug_ShowStoredCurrency(out string text, bool pressed, ref string outText)
    {
        text = "Show Stored\nCurrency " + (PlayerPrefs.GetInt("ShowStoredCurrency", 0) == 1 ? "ON" : "OFF");

        if (pressed)
        {
            PlayerPrefs.SetInt("ShowStoredCurrency", PlayerPrefs.GetInt("ShowStoredCurrency", 0) == 0 ? 1 : 0);
        }
    }

    void Debug_InvalidateIAPs(out string text, bool pressed, ref string outText)
    {
        text = "Invalidate\nIAPs " + (PlayerPrefs.GetInt("InvalidateIAPs", 0) == 1 ? "ON" : "OFF");

        if (pressed)
        {
            PlayerPrefs.SetInt("InvalidateIAPs", PlayerPrefs.GetInt("InvalidateIAPs", 0) == 0 ? 1 : 0);
        }
    }

    void Debug_ClearPlayerKey(out string text, bool pressed, ref string outText)
    {
        text = "Clear Player Key";

        if (pressed)
        {
            PlayerPrefs.DeleteKey("playerKey");
        }
    }

    void Debug_NavigationGrid(out string text, bool pressed, ref string outText)
    {
        text = "Navigation Grid\n" + (PlayerPrefs.GetInt("NavigationGrid", 0) == 1 ? "ON" : "OFF");

        if (pressed)
        {
            PlayerPrefs.SetInt("NavigationGrid", PlayerPrefs.GetInt("NavigationGrid", 0) == 0 ? 1 : 0);
        }
    }

    void Debug_ReloadUIOnGainFocus(out string text, bool pressed, ref string outText)
    {
        int mode = PlayerPrefs.GetInt("ReloadUIOnGainedFocus", 0);

        text = "Reload UI on\ngain focus=" + (mode == 1).ToString();
        if (pressed)
        {
            PlayerPrefs.SetInt("ReloadUIOnGainedFocus", mode == 0 ? 1 : 0);
        }
    }

    public override void Update()
    {
        DebugRender.FrameStart();

        base.Update();

        Priralin.Profiler.StartSection("RenderObjectManager.Update()");
        RenderObjectManager.Update();
        Priralin.Profiler.EndSection();

        if (PlayerPrefs.GetInt("NavigationGrid", 0) == 1)
        {
            DebugRender.DebugNavigationGrid(world);
        }

        if (PlayerPrefs.GetInt("PathfindingTest", 0) == 1)
        {
            PathfindingTest.Update(world);
        }

        lastUpdateLocalTime = System.DateTime.Now;

        DEMessageClient.Update();
    }

    public override void LateUpdate()
    {
        if (uiGroupManager != null) { uiGroupManager.Update(); }
    }

	protected string housedUnitsReport
	{
		get
		{
			List<HousedUnit> housedUnits = world.ListAvailableUnits(false);
			Dictionary<string, int> housingReport = new Dictionary<string, int>();
			foreach (DEObjectDescriptor unit in housedUnits)
			{
				if (!housingReport.ContainsKey(unit.objectTypeId))
				{
					housingReport.Add(unit.objectTypeId, 0);
				}

				housingReport[unit.objectTypeId]++;
			}

			string report = string.Empty;
			foreach (KeyValuePair<string, int> unit in housingReport)
			{
				report += unit.Key + " x " + unit.Value + "\n";
			}

			return report;
		}
	}

    public override void OnGUI()
    {
        if (PlayerPrefs.GetInt("DisplayWorldId") == 1 || UIHandler_BootScreen.enabledDiagnostics)
        {
            if (world != null)
            {
                string additionalInfo = string.Empty;
                if (this is GameScreen_Town_Battle)
                {
                    additionalInfo = "\nbattleId=" + (this as GameScreen_Town_Battle).battleId;
                }

                GUI.Label(new Rect(Screen.width - 200, Screen.height - 100, 200, 100), "WorldId=" + world.worldId
                    + "\nPower=" + world.CalcBestAttainedDefense()
                    + "\nAtt. Power=" + world.CalcBestAttainedAttack()
                    + "\nSkulls=" + world.totalPoints
                    + "\nTrophies=" + world.totalTrophies
                    + additionalInfo
                    );
            }

        }
    }

    protected void GameRegainedFocusDoReloadIfNecessary()
    {
        if ((System.DateTime.Now.Subtract(lastUpdateLocalTime).TotalMinutes > 5))
        {
            DEDebug.LogWarning("Restarting game due to application having been paused for too long");
            GameScreen_Boot.GoTo();
        }
    }

    public UIGroupManager GetUIGroupManager()
    {
        return uiGroupManager;
    }

    public override void AtlasChanged(string atlasPath)
    {
        RenderObjectManager.RecreateAll();
    }

    protected void CheckEscapeKeyPressed()
    {
        if (Input.GetKeyUp(KeyCode.Escape) && Game.uiSafeArea.FindControl<UIControl>("popUpWindow") == null && Game.uiCurrentInteractionPriority <= 0)
        {
            PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("confirm"), UIText.Get("confirm_exit_game"), () => { Application.Quit(); }, 60, 60, "okay_exclamation", "cancel");
        }
    }

}
