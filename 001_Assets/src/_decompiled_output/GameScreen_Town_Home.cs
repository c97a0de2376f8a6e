/*
 * Runs the player's home-town screen. On entry it loads the town state: online through the load
 * screen, offline from a default state. It then builds the UI groups and an edit-action command
 * queue, and points the static sendMessageFunc at this instance. Each edit is applied to the local
 * game state first and is queued for the server only if the local state accepts it. Server replies
 * feed purchase analytics and a currency summary, which later corrects local currency once no
 * edits are pending. Update runs per-frame input, debug click modes, idle-timeout restart, music
 * choice and throttled checks, and the Debug_ handlers either send a message at once or set a
 * click mode that Update consumes.
 */
using System;
using System.Collections.Generic;
using Priralin;
using UnityEngine;
using Random = UnityEngine.Random;

public class GameScreen_Town_Home : GameScreen_Town_Editor
{
	/// <summary>
	/// Current debug click mode, such as "build", "remove" or "forceupgrade". Update acts on it at
	/// each left-button release and clears it on a right-button release.
	/// </summary>
	private string action;

	/// <summary>
	/// Object type that the "build" click mode creates. It is set together with action by the
	/// Debug_Build handlers.
	/// </summary>
	private string objectTypeId;

	public string homeMusic = "music_home";

	public int cycleCount;

	/// <summary>
	/// Time of the most recent touch or left-button hold. Update_RestartGame compares it with the
	/// configured timeout.
	/// </summary>
	public DateTime lastInputTime;

	/// <summary>
	/// Currency summary from the latest edit-action reply. UpdateKeepCurrencyInSync applies it once
	/// and then sets it back to null.
	/// </summary>
	private DEObjectData lastReceivedCurrencySummary;

	/// <summary>
	/// Frame counter for Update_AwardSuperiorCrewForMansionLevel. Starting at 1, the first attempt
	/// happens on the 120th call and then on every 120th call after it.
	/// </summary>
	private int _awardSupCrewLoadBalancer = 1;

	private int UpdateSelectMusic_updateCount;

	/// <summary>
	/// Set to this instance's two-argument SendMessage while the screen is active and set to null
	/// on deactivate. The Debug_ handlers send through it rather than through the instance.
	/// </summary>
	public static GameScreen.SendMessageFunc sendMessageFunc = null;

	/// <summary>
	/// Together with the next field, caches the result of ReachedMinimumLevelForCardSystem for two
	/// seconds.
	/// </summary>
	private static DateTime ReachedMinimumLevelForCardSystem_lastUpdated = DateTime.MinValue;

	private static bool ReachedMinimumLevelForCardSystem_lastValue = false;

	/// <summary>
	/// Opens the home screen. Offline it activates the screen directly. Online it sends a
	/// "retrieve_for_editing" request for the stored HomeTownID (-1 if none) through the load
	/// screen, and OnActivate later reads the reply from GameScreen_Load.loadedData.
	/// </summary>
	public static void GoTo()
	{
		if (Game.offlineMode)
		{
			Game.ActivateScreen(GameScreenId.Town_Home);
			return;
		}
		DEServerRequest dEServerRequest = new DEServerRequest();
		dEServerRequest.SetString("action", "retrieve_for_editing");
		dEServerRequest.SetInt("worldId", PlayerPrefs.GetInt("HomeTownID", -1));
		GameScreen_Load.Go(GameScreenId.Town_Home, dEServerRequest);
	}

	/// <summary>
	/// Same as GoTo, but the server is asked for the town using a layout index instead of a world
	/// id.
	/// </summary>
	public static void GoTo_UsingCityPlannerLayoutIndex(int layoutIndex)
	{
		DEServerRequest dEServerRequest = new DEServerRequest();
		dEServerRequest.SetString("action", "retrieve_for_editing_uselayouteditorindex");
		dEServerRequest.SetInt("layoutIndex", layoutIndex);
		GameScreen_Load.Go(GameScreenId.Town_Home, dEServerRequest);
	}

	/// <summary>
	/// Acts only on the Windows Store (Metro) player platforms. It pushes the given live-tile
	/// content and registers the world id with the server address for later tile updates.
	/// </summary>
	private void InitTileUpdate(string content)
	{
		if (Application.platform == RuntimePlatform.MetroPlayerARM || Application.platform == RuntimePlatform.MetroPlayerX64 || Application.platform == RuntimePlatform.MetroPlayerX86)
		{
			CrimeCoastWindowsPlugins.TileUpdater.UpdateTileWithContent(content);
			CrimeCoastWindowsPlugins.TileUpdater.InitTileUpdateFor(base.world.worldId, ClientSession.GetServerAddress());
		}
	}

	/// <summary>
	/// Builds the world before anything else, because the blocked check, HomeTownID, the command
	/// queue and all later setup read base.world.
	/// </summary>
	public override void OnActivate()
	{
		lastReceivedCurrencySummary = null;
		lastInputTime = DateTime.Now;
		if (Game.offlineMode)
		{
			DefaultActivation();
			base.world = DEDefaultGameState.Create();
		}
		else
		{
			base.world = DEGameState.FromData(GameScreen_Load.loadedData, null);
		}
		Game.SetLastKnownHomeTown(base.world);
		// For a blocked town, only a popup that returns to boot is shown. Setting base.world to
		// null makes Update return at once, so none of the setup below runs.
		if (GameScreen_Load.loadedData != null && GameScreen_Load.loadedData.GetBool("__blocked"))
		{
			Action action = delegate
			{
				GameScreen_Boot.GoTo();
			};
			PopupWindows.DisplayConfirmPopUp(UIText.Get("blocked"), UIText.Get("blocked_info", base.world.worldId.ToString()), action, 60, 60, "okay_exclamation", action);
			base.world = null;
		}
		else
		{
			// Clears the load data so that a later activation cannot reuse a stale reply.
			GameScreen_Load.loadedData = null;
			sendMessageFunc = SendMessage;
			base.OnActivate();
			// The first town loaded on this device becomes the stored home town, and the edit
			// queue below uses that stored id (0 if unset).
			if (PlayerPrefs.GetInt("HomeTownID", -1) == -1)
			{
				PlayerPrefs.SetInt("HomeTownID", base.world.worldId);
			}
			messageQueue = new DECommandQueue();
			messageQueue.SetField("action", "edit_action");
			messageQueue.SetField("worldId", PlayerPrefs.GetInt("HomeTownID", 0).ToString());
			// Server replies to queued edits arrive in EditActionCallback.
			messageQueue.requestCallback = EditActionCallback;
			Input_StructureMovement.Init(base.world, SendMessage);
			uiGroupManager.Add(new UIGroup_UserMessages());
			uiGroupManager.Add(new UIGroup_Home_Left());
			uiGroupManager.Add(new UIGroup_Home_Right());
			uiGroupManager.Add(new UIGroup_StructureOptionsPanel());
			uiGroupManager.Add(new UIGroup_ChatWindow());
			uiGroupManager.Add(new UIGroup_PlayerInfo_Home());
			uiGroupManager.Add(new UIGroup_PopulateBuildingPanel());
			uiGroupManager.Add(new UIGroup_RaidMap());
			uiGroupManager.Add(new UIGroup_CurrentObjective());
			uiGroupManager.Add(new UIGroup_RotatePanel());
			uiGroupManager.Add(new UIGroup_RewardsScreen());
			uiGroupManager.Add(new UIGroup_SpecialOfferButton());
			cycleCount = 0;
			// The notification scheduled here is cancelled at once by CancelAll on the next line.
			LocalNotifications.Schedule(DateTime.Now.Add(new TimeSpan(1, 0, 0)), "message", "title", string.Empty);
			LocalNotifications.CancelAll();
			RenderObject_CollectBubble.Reset();
			homeMusic = "music_home";
			AudioManager.Play(homeMusic);
			PlayerPrefs.SetString("playerName", base.world.playerName);
			if (base.world != null && !base.world.hasMadePurchases && base.world.RetrieveFirst<DEObject_Mansion>() != null && base.world.RetrieveFirst<DEObject_Mansion>().level >= 3 && Random.value < 0.5f)
			{
				DEDebug.Log("Showing advert");
			}
			Map.zoom = 0f;
			// User messages and audio stay off during activation. Update turns them back on only
			// after it reaches the end of its normal per-frame path.
			UserMessages.enabled = false;
			AudioManager.enabled = false;
			base.world.Update();
			UIHandler_TutorialController.AutoInit(base.world);
			Analytics.LogScreen("home");
			Analytics.SetUserId(base.world.playerName);
			DESocialPlatform.ReportLeaderboardScore("SKULLS", base.world.totalPoints);
			if (base.world != null && base.world.chatOpenTabList != null)
			{
				DEChatClientManager.AddOrUpdatePeerToPeerChatClientsAndUI(base.world.chatOpenTabList);
			}
			InitTileUpdate(base.world.GetLiveTileContent(Priralin.UIText.GetCurrentLanguage(), true));
		}
	}

	/// <summary>
	/// Flushes pending edits before the queue is dropped, so queued actions are still sent when the
	/// screen is left. Clearing sendMessageFunc stops debug handlers from reaching this instance
	/// afterwards.
	/// </summary>
	public override void OnDeactivate()
	{
		if (messageQueue != null)
		{
			messageQueue.Flush();
			messageQueue = null;
		}
		Input_StructureMovement.Shutdown();
		sendMessageFunc = null;
		if (Map.mapRoot != null)
		{
			Map.mapRoot.visible = true;
		}
		lastReceivedCurrencySummary = null;
		if (base.world != null)
		{
			InitTileUpdate(base.world.GetLiveTileContent(Priralin.UIText.GetCurrentLanguage(), true));
		}
		base.OnDeactivate();
	}

	/// <summary>
	/// On losing focus, pending edits are flushed at once. On regaining it, a reload check runs
	/// instead.
	/// </summary>
	public override void OnApplicationFocus(bool gained)
	{
		DEDebug.Log("OnApplicationFocus=" + gained);
		if (!gained)
		{
			if (messageQueue != null)
			{
				messageQueue.Flush();
			}
		}
		else
		{
			GameRegainedFocusDoReloadIfNecessary();
		}
	}

	/// <summary>
	/// Every Debug_ handler shares this signature. text receives the button label, pressed is true
	/// on the frame the button is pressed, and outText carries an editable text field's contents in
	/// both directions.
	/// </summary>
	private void Debug_BuildMansion(out string text, bool pressed, ref string outText)
	{
		text = "Mansion";
		if (pressed)
		{
			this.action = "build";
			this.objectTypeId = "highCommand";
		}
	}

	private void Debug_BuildPrison(out string text, bool pressed, ref string outText)
	{
		text = "Prison";
		if (pressed)
		{
			this.action = "build";
			this.objectTypeId = "prison";
		}
	}

	/// <summary>
	/// Unlike the click-mode handlers, this goes through the instance SendMessage, so the message
	/// is applied locally first and queued without flushing.
	/// </summary>
	private void Debug_BuildRemovable(out string text, bool pressed, ref string outText)
	{
		text = "Random Removable";
		if (pressed)
		{
			DEObjectData dEObjectData = new DEObjectData();
			dEObjectData.SetString("id", "createRandomRemovable");
			SendMessage(dEObjectData);
		}
	}

	private void Debug_RemoveAllRemovables(out string text, bool pressed, ref string outText)
	{
		text = "Remove All\nRemovables";
		if (!pressed)
		{
			return;
		}
		// Walks the last known home town by index and sends one "remove" message for each
		// removable object found.
		for (int i = 0; i < Game.lastKnownHomeTown.ObjectCount(); i++)
		{
			DEObject_Removable dEObject_Removable = Game.lastKnownHomeTown.GetObjectByIndex(i) as DEObject_Removable;
			if (dEObject_Removable != null)
			{
				DEObjectData dEObjectData = new DEObjectData();
				dEObjectData.SetString("id", "remove");
				dEObjectData.SetInt("objectId", dEObject_Removable.id);
				SendMessage(dEObjectData);
			}
		}
	}

	private void Debug_Remove(out string text, bool pressed, ref string outText)
	{
		text = "Remove";
		if (pressed)
		{
			this.action = "remove";
		}
	}

	private void Debug_Destroy(out string text, bool pressed, ref string outText)
	{
		text = "Destroy";
		if (pressed)
		{
			this.action = "destroy";
		}
	}

	private void Debug_ResetStats(out string text, bool pressed, ref string outText)
	{
		text = "Reset Stats";
		if (pressed)
		{
			DEObjectData dEObjectData = new DEObjectData();
			dEObjectData.SetString("id", "resetStats");
			// Goes through the static delegate with flushQueue false, so the message is only
			// queued after local processing accepts it.
			sendMessageFunc(dEObjectData, false);
		}
	}

	private void Debug_ProgressStats(out string text, bool pressed, ref string outText)
	{
		text = "Progress Stats";
		if (pressed)
		{
			DEObjectData dEObjectData = new DEObjectData();
			dEObjectData.SetString("id", "progressStats");
			sendMessageFunc(dEObjectData, false);
		}
	}

	private void Debug_UnlimitedBuildings(out string text, bool pressed, ref string outText)
	{
		// The label shows the world's current flag. Pressing sends a toggle message and does not
		// change the flag directly.
		text = "Unlimited Buildings\n" + base.world.unlimitedBuildings;
		if (pressed)
		{
			DEObjectData dEObjectData = new DEObjectData();
			dEObjectData.SetString("id", "unlimitedBuildingsChange");
			sendMessageFunc(dEObjectData, false);
		}
	}

	private void Debug_DontDeductTroopsAfterAttacks(out string text, bool pressed, ref string outText)
	{
		text = "Deduct killed troops\n" + base.world.deductKilledTroops;
		if (pressed)
		{
			DEObjectData dEObjectData = new DEObjectData();
			dEObjectData.SetString("id", "deductKilledTroopsChange");
			sendMessageFunc(dEObjectData, false);
		}
	}

	private void Debug_UnlimitedUnits(out string text, bool pressed, ref string outText)
	{
		text = "Unlimited Units\n" + base.world.unlimitedUnits;
		if (pressed)
		{
			DEObjectData dEObjectData = new DEObjectData();
			dEObjectData.SetString("id", "unlimitedUnitsChange");
			sendMessageFunc(dEObjectData, false);
		}
	}

	private void Debug_UnlockAllUnits(out string text, bool pressed, ref string outText)
	{
		text = "Unlock All Units\n" + base.world.unlockAllUnits;
		if (pressed)
		{
			DEObjectData dEObjectData = new DEObjectData();
			dEObjectData.SetString("id", "unlockAllUnitsChange");
			sendMessageFunc(dEObjectData, false);
		}
	}

	private void Debug_UnlockAllHenchmen(out string text, bool pressed, ref string outText)
	{
		text = "Unlock All Henchmen\n" + base.world.unlockAllHenchmen;
		if (pressed)
		{
			DEObjectData dEObjectData = new DEObjectData();
			dEObjectData.SetString("id", "unlockAllHenchmenChange");
			sendMessageFunc(dEObjectData, false);
		}
	}

	private void Debug_ForceLeaveDefendingUnits(out string text, bool pressed, ref string outText)
	{
		text = "Leave Def.Units\n" + base.world.forceLeaveDefendingUnits;
		if (pressed)
		{
			DEObjectData dEObjectData = new DEObjectData();
			dEObjectData.SetString("id", "forceLeaveDefendingUnitsChange");
			sendMessageFunc(dEObjectData, false);
		}
	}

	private void Debug_UnlockAllMissions(out string text, bool pressed, ref string outText)
	{
		// The toggle is stored only in PlayerPrefs. (value + 1) % 2 flips 0 to 1 and 1 to 0, and a
		// missing key reads as 0, so the first press turns it on.
		text = "Unlock All Missions\n" + (PlayerPrefs.GetInt("Debug.UnlockAllMissions") == 1);
		if (pressed)
		{
			PlayerPrefs.SetInt("Debug.UnlockAllMissions", (PlayerPrefs.GetInt("Debug.UnlockAllMissions") + 1) % 2);
		}
	}

	private void Debug_PopulateClubs(out string text, bool pressed, ref string outText)
	{
		text = "Populate Clubs\n" + (PlayerPrefs.GetInt("Debug.PopulateClubs") == 1);
		if (pressed)
		{
			PlayerPrefs.SetInt("Debug.PopulateClubs", (PlayerPrefs.GetInt("Debug.PopulateClubs") + 1) % 2);
		}
	}

	private void Debug_DeployOnMapEdges(out string text, bool pressed, ref string outText)
	{
		// The label shows the negated block flag, so "True" means edge deployment is allowed.
		text = "Deploy On Map\nEdges \n" + !base.world.blockMapEdgeDeployment;
		if (pressed)
		{
			DEObjectData dEObjectData = new DEObjectData();
			dEObjectData.SetString("id", "blockMapEdgeDeploymentChange");
			sendMessageFunc(dEObjectData, false);
		}
	}

	private void Debug_DumpStats(out string text, bool pressed, ref string outText)
	{
		text = "Dump Stats";
		if (pressed)
		{
			DEDebug.Log(Game.lastKnownHomeTown.gameStats.ToString());
		}
	}

	/// <summary>
	/// Runs every frame as a text field. If outText parses as an integer, that value overwrites the
	/// local totalPoints, and then the field is refreshed from totalPoints. This changes only local
	/// state, and Debug_SetScore sends it.
	/// </summary>
	private void Debug_ShowScore(out string text, bool pressed, ref string outText)
	{
		text = "Points";
		if (Game.lastKnownHomeTown != null)
		{
			int outputInt = 0;
			if (int.TryParse(outText, out outputInt))
			{
				Game.lastKnownHomeTown.totalPoints = outputInt;
			}
			outText = Game.lastKnownHomeTown.totalPoints.ToString();
		}
		else
		{
			outText = string.Empty;
		}
	}

	/// <summary>
	/// Stores a parsed integer as the target game-state id used by the copy and swap handlers. The
	/// field then shows the stored value, or 0 if none is stored.
	/// </summary>
	private void Debug_ShowCopyToId(out string text, bool pressed, ref string outText)
	{
		text = "Target";
		int outputInt = 0;
		if (int.TryParse(outText, out outputInt))
		{
			PlayerPrefs.SetInt("copyToGameStateId", outputInt);
		}
		outText = PlayerPrefs.GetInt("copyToGameStateId", 0).ToString();
	}

	/// <summary>
	/// Sends a server request directly rather than through the edit queue. The reply only reports
	/// success or failure as a user message.
	/// </summary>
	private void Debug_CopyTown(out string text, bool pressed, ref string outText)
	{
		text = "Copy to Target\n(CAREFUL!!)";
		if (pressed)
		{
			DEServerRequest dEServerRequest = new DEServerRequest();
			dEServerRequest.SetString("action", "copy_town");
			dEServerRequest.SetInt("sourceGameStateId", Game.lastKnownHomeTown.worldId);
			dEServerRequest.SetInt("targetGameStateId", PlayerPrefs.GetInt("copyToGameStateId", 0));
			dEServerRequest.SetResponseCallback(delegate(DEObjectData responseData)
			{
				UserMessages.Report((!responseData.GetBool("success")) ? "#FF0000FFOperation Failed" : "#FF0000FFOperation Successful");
			});
			Game.serverConnection.Enqueue(dEServerRequest);
		}
	}

	private void Debug_SwapTowns(out string text, bool pressed, ref string outText)
	{
		text = "Swap with Target\n(CAREFUL!!)";
		if (pressed)
		{
			DEServerRequest dEServerRequest = new DEServerRequest();
			dEServerRequest.SetString("action", "swap_towns");
			dEServerRequest.SetInt("sourceGameStateId", Game.lastKnownHomeTown.worldId);
			dEServerRequest.SetInt("targetGameStateId", PlayerPrefs.GetInt("copyToGameStateId", 0));
			dEServerRequest.SetResponseCallback(delegate(DEObjectData responseData)
			{
				UserMessages.Report((!responseData.GetBool("success")) ? "#FF0000FFOperation Failed" : "#FF0000FFOperation Successful");
			});
			Game.serverConnection.Enqueue(dEServerRequest);
		}
	}

	private void Debug_ResetObjectives(out string text, bool pressed, ref string outText)
	{
		text = "Reset Objectives";
		if (pressed)
		{
			DEObjectData dEObjectData = new DEObjectData();
			dEObjectData.SetString("id", "resetObjectives");
			sendMessageFunc(dEObjectData, false);
			// Resets the objectives' PlayerPrefs keys on the client straight after queuing the
			// server reset.
			Game.lastKnownHomeTown.objectives.ResetPlayerPrefsKeys();
		}
	}

	private void Debug_CreateRemovable(out string text, bool pressed, ref string outText)
	{
		text = "Create Removable";
		if (pressed)
		{
			this.action = "build";
			this.objectTypeId = "removable";
		}
	}

	private void Debug_SetPlayerName(out string text, bool pressed, ref string outText)
	{
		text = "Set Player Name";
		if (pressed)
		{
			UIHandler_TutorialController.DisplayEnterNameDialog("welcome", "enter_name");
		}
	}

	private void Debug_GiveCurrency(out string text, bool pressed, ref string outText)
	{
		text = "Give Currency\n(1000000)";
		if (pressed)
		{
			DEObjectData dEObjectData = new DEObjectData();
			dEObjectData.SetString("id", "giveCurrency");
			dEObjectData.SetInt("runes", 500);
			dEObjectData.SetInt("currencyA", 1000000);
			dEObjectData.SetInt("currencyB", 1000000);
			sendMessageFunc(dEObjectData, false);
		}
	}

	private void Debug_SetScore(out string text, bool pressed, ref string outText)
	{
		text = "Set Permanently";
		if (pressed)
		{
			DEObjectData dEObjectData = new DEObjectData();
			dEObjectData.SetString("id", "setScore");
			dEObjectData.SetInt("score", base.world.totalPoints);
			sendMessageFunc(dEObjectData, false);
		}
	}

	private void Debug_ResetGameState(out string text, bool pressed, ref string outText)
	{
		text = "Reset GameState\n(confirm\ndata loss!)";
		if (pressed)
		{
			DEServerRequest dEServerRequest = new DEServerRequest();
			dEServerRequest.SetString("action", "reset_game_state");
			// The objective keys are cleared only when the server reports success. The local town
			// is not reloaded here.
			dEServerRequest.SetResponseCallback(delegate(DEObjectData responseData)
			{
				if (responseData.GetBool("success"))
				{
					UserMessages.Report("#FF0000FFOperation Successful - Reload town to see results!");
					Game.lastKnownHomeTown.objectives.ResetPlayerPrefsKeys();
				}
				else
				{
					UserMessages.Report("#FF0000FFOperation Failed");
				}
			});
			Game.serverConnection.Enqueue(dEServerRequest);
		}
	}

	/// <summary>
	/// Sends 10% of each currency's current balance, truncated toward zero. For example, a Cash
	/// balance of 12345 gives currencyA 1234, and a balance below 10 gives 0.
	/// </summary>
	private void Debug_GiveLittleCurrency(out string text, bool pressed, ref string outText)
	{
		text = "Give Currency\n(10%)";
		if (pressed)
		{
			int total;
			int total2;
			int balance = 0;
			int balance2 = 0;
			Game.lastKnownHomeTown.CalcTotalCurrency(DECurrencyType.Cash, out total, out balance);
			Game.lastKnownHomeTown.CalcTotalCurrency(DECurrencyType.BadBlue, out total2, out balance2);
			DEObjectData dEObjectData = new DEObjectData();
			dEObjectData.SetString("id", "giveCurrency");
			dEObjectData.SetInt("runes", 5);
			dEObjectData.SetInt("currencyA", (int)((float)balance * 0.1f));
			dEObjectData.SetInt("currencyB", (int)((float)balance2 * 0.1f));
			sendMessageFunc(dEObjectData, false);
		}
	}

	/// <summary>
	/// Reuses the "giveCurrency" message with negative amounts.
	/// </summary>
	private void Debug_RemoveCurrency(out string text, bool pressed, ref string outText)
	{
		text = "Remove Currency\n";
		if (pressed)
		{
			DEObjectData dEObjectData = new DEObjectData();
			dEObjectData.SetString("id", "giveCurrency");
			dEObjectData.SetInt("runes", -1000000);
			dEObjectData.SetInt("currencyA", -1000000);
			dEObjectData.SetInt("currencyB", -1000000);
			sendMessageFunc(dEObjectData, false);
		}
	}

	private void Debug_OutputInfo(out string text, bool pressed, ref string outText)
	{
		text = "Output Info";
		if (pressed)
		{
			this.action = "info";
			DEDebug.Log("Click object to output info of");
		}
	}

	private void Debug_OutputGameState(out string text, bool pressed, ref string outText)
	{
		text = "Output GameState";
		if (pressed && base.world != null)
		{
			DEDebug.Log(base.world.ToData().ToString());
		}
	}

	private void Debug_DeployClusterBombs(out string text, bool pressed, ref string outText)
	{
		text = "Deploy C.Bombs";
		if (pressed)
		{
			this.action = "cluster_bombs";
		}
	}

	private void Debug_ForceUpgrade(out string text, bool pressed, ref string outText)
	{
		text = "Upgrade Structure";
		if (pressed)
		{
			this.action = "forceupgrade";
		}
	}

	private void Debug_ForceDowngrade(out string text, bool pressed, ref string outText)
	{
		text = "Downgrade Structure";
		if (pressed)
		{
			this.action = "forcedowngrade";
		}
	}

	private void Debug_DowngradeSelected(out string text, bool pressed, ref string outText)
	{
		text = "Downgrade Selected";
		if (!pressed)
		{
			return;
		}
		// Reads the selection again on every pass and sends one force-downgrade message per
		// selected structure.
		for (int i = 0; i < Input_StructureMovement.GetSelectedStructures().Count; i++)
		{
			DEObjectData dEObjectData = new DEObjectData();
			dEObjectData.SetString("id", "forcedowngrade");
			dEObjectData.SetInt("objectId", Input_StructureMovement.GetSelectedStructures()[i].id);
			sendMessageFunc(dEObjectData, false);
		}
	}

	private void Debug_UpgradeSelected(out string text, bool pressed, ref string outText)
	{
		text = "Upgrade Selected";
		if (!pressed)
		{
			return;
		}
		for (int i = 0; i < Input_StructureMovement.GetSelectedStructures().Count; i++)
		{
			DEObjectData dEObjectData = new DEObjectData();
			dEObjectData.SetString("id", "forceupgrade");
			dEObjectData.SetInt("objectId", Input_StructureMovement.GetSelectedStructures()[i].id);
			sendMessageFunc(dEObjectData, false);
		}
	}

	private void Debug_UpgradeAll(out string text, bool pressed, ref string outText)
	{
		text = "Upgrade all";
		if (pressed)
		{
			DEObjectData dEObjectData = new DEObjectData();
			dEObjectData.SetString("id", "upgradeAll");
			sendMessageFunc(dEObjectData, false);
		}
	}

	private void Debug_UpgradeAllStar(out string text, bool pressed, ref string outText)
	{
		text = "Upgrade all*";
		if (pressed)
		{
			DEObjectData dEObjectData = new DEObjectData();
			dEObjectData.SetString("id", "upgradeAll*");
			sendMessageFunc(dEObjectData, false);
		}
	}

	private void Debug_DowngradeAll(out string text, bool pressed, ref string outText)
	{
		text = "Downgrade all";
		if (pressed)
		{
			DEObjectData dEObjectData = new DEObjectData();
			dEObjectData.SetString("id", "downgradeAll");
			sendMessageFunc(dEObjectData, false);
		}
	}

	private void Debug_UpgradeWalls(out string text, bool pressed, ref string outText)
	{
		text = "Upgrade Walls";
		if (pressed)
		{
			DEObjectData dEObjectData = new DEObjectData();
			dEObjectData.SetString("id", "upgradeWalls");
			sendMessageFunc(dEObjectData, false);
		}
	}

	private void Debug_EquipFortifies(out string text, bool pressed, ref string outText)
	{
		text = "Equip Foritifies";
		if (pressed)
		{
			DEObjectData dEObjectData = new DEObjectData();
			dEObjectData.SetString("id", "equipFortifies");
			sendMessageFunc(dEObjectData, false);
		}
	}

	private void Debug_UnequipFortifies(out string text, bool pressed, ref string outText)
	{
		text = "Unequip Foritifies";
		if (pressed)
		{
			DEObjectData dEObjectData = new DEObjectData();
			dEObjectData.SetString("id", "unequipFortifies");
			sendMessageFunc(dEObjectData, false);
		}
	}

	private void Debug_DowngradeWalls(out string text, bool pressed, ref string outText)
	{
		text = "Downgrade Walls";
		if (pressed)
		{
			DEObjectData dEObjectData = new DEObjectData();
			dEObjectData.SetString("id", "downgradeWalls");
			sendMessageFunc(dEObjectData, false);
		}
	}

	/// <summary>
	/// One message object is reused. It is sent for the first prison, then its objectId is changed
	/// to the first garage, if there is one, and it is sent again.
	/// </summary>
	private void Debug_UpgradeCharacters(out string text, bool pressed, ref string outText)
	{
		text = "Upgrade Units";
		if (pressed)
		{
			DEObjectData dEObjectData = new DEObjectData();
			dEObjectData.SetInt("objectId", Game.lastKnownHomeTown.RetrieveFirst<DEObject_Prison>().id);
			dEObjectData.SetString("id", "upgrade_tech");
			sendMessageFunc(dEObjectData, false);
			DEObject_Garage dEObject_Garage = Game.lastKnownHomeTown.RetrieveFirst<DEObject_Garage>();
			if (dEObject_Garage != null)
			{
				dEObjectData.SetInt("objectId", dEObject_Garage.id);
				sendMessageFunc(dEObjectData, false);
			}
		}
	}

	private void Debug_DowngradeCharacters(out string text, bool pressed, ref string outText)
	{
		text = "Downgrade Units";
		if (pressed)
		{
			DEObjectData dEObjectData = new DEObjectData();
			dEObjectData.SetInt("objectId", Game.lastKnownHomeTown.RetrieveFirst<DEObject_Prison>().id);
			dEObjectData.SetString("id", "downgrade_tech");
			sendMessageFunc(dEObjectData, false);
			DEObject_Garage dEObject_Garage = Game.lastKnownHomeTown.RetrieveFirst<DEObject_Garage>();
			if (dEObject_Garage != null)
			{
				dEObjectData.SetInt("objectId", dEObject_Garage.id);
				sendMessageFunc(dEObjectData, false);
			}
		}
	}

	private void Debug_RestoreBuildingHitpoints(out string text, bool pressed, ref string outText)
	{
		text = "Restore\nStructures";
		if (pressed)
		{
			DEObjectData dEObjectData = new DEObjectData();
			dEObjectData.SetString("id", "restoreAllStructs");
			sendMessageFunc(dEObjectData, false);
		}
	}

	private void Debug_ForceGroupAssign(out string text, bool pressed, ref string outText)
	{
		text = "Assign to Group\n(force)";
		if (pressed)
		{
			DEServerRequest dEServerRequest = new DEServerRequest();
			dEServerRequest.SetString("action", "group_forceassign");
			Game.serverConnection.Enqueue(dEServerRequest);
		}
	}

	/// <summary>
	/// The four shift handlers share the "shift" message. NE/SW set "ne" to +1 or -1, and SE/NW set
	/// "se" to +1 or -1.
	/// </summary>
	private void Debug_ShiftNE(out string text, bool pressed, ref string outText)
	{
		text = "Shift\nNE";
		if (pressed)
		{
			DEObjectData dEObjectData = new DEObjectData();
			dEObjectData.SetString("id", "shift");
			dEObjectData.SetInt("ne", 1);
			sendMessageFunc(dEObjectData, false);
		}
	}

	private void Debug_ShiftSW(out string text, bool pressed, ref string outText)
	{
		text = "Shift\nSW";
		if (pressed)
		{
			DEObjectData dEObjectData = new DEObjectData();
			dEObjectData.SetString("id", "shift");
			dEObjectData.SetInt("ne", -1);
			sendMessageFunc(dEObjectData, false);
		}
	}

	private void Debug_ShiftSE(out string text, bool pressed, ref string outText)
	{
		text = "Shift\nSE";
		if (pressed)
		{
			DEObjectData dEObjectData = new DEObjectData();
			dEObjectData.SetString("id", "shift");
			dEObjectData.SetInt("se", 1);
			sendMessageFunc(dEObjectData, false);
		}
	}

	private void Debug_ShiftNW(out string text, bool pressed, ref string outText)
	{
		text = "Shift\nNW";
		if (pressed)
		{
			DEObjectData dEObjectData = new DEObjectData();
			dEObjectData.SetString("id", "shift");
			dEObjectData.SetInt("se", -1);
			sendMessageFunc(dEObjectData, false);
		}
	}

	/// <summary>
	/// Does nothing until a world is loaded, including when OnActivate blocked the town. The
	/// missions and rewards screens turn off the game camera and skip all map logic for the frame.
	/// </summary>
	public override void Update()
	{
		if (base.world == null)
		{
			return;
		}
		base.Update();
		if (UIGroupState.missionsScreen || UIGroupState.rewardsScreen)
		{
			Map.gameCamera.SetActive(false);
			if (UIGroupState.rewardsScreen)
			{
				DEItem_Key.UpdateKeyClaim();
			}
			return;
		}
		if (Map.mapRoot != null && !Map.gameCamera.activeSelf)
		{
			Map.gameCamera.SetActive(true);
		}
		base.world.Update();
		// A right-button release cancels any debug click mode. The mode otherwise stays set, so
		// repeated left clicks keep applying it.
		if (Input.GetMouseButtonUp(1))
		{
			action = null;
		}
		// Places a level-1 cluster-bomb beacon straight into the local world with no server
		// message. The return skips input handling and the rest of this frame's per-frame work.
		if (Input.GetMouseButtonUp(0) && action == "cluster_bombs")
		{
			Vector2 zero = Vector2.zero;
			zero = Map.TouchPosToMap(Input.mousePosition);
			DEObject_Unit_ClusterBombBeacon dEObject_Unit_ClusterBombBeacon = new DEObject_Unit_ClusterBombBeacon();
			dEObject_Unit_ClusterBombBeacon.level = 1;
			dEObject_Unit_ClusterBombBeacon.SetPosition(zero);
			base.world.AddObject(dEObject_Unit_ClusterBombBeacon);
			return;
		}
		else if (Input.GetMouseButtonUp(0) && (action == "forceupgrade" || action == "forcedowngrade"))
		{
			Vector2 zero2 = Vector2.zero;
			zero2 = Map.TouchPosToMap(Input.mousePosition);
			DEObject objectAtPosition = base.world.GetObjectAtPosition(zero2);
			if (objectAtPosition != null)
			{
				DEObject_Structure dEObject_Structure = objectAtPosition as DEObject_Structure;
				if (dEObject_Structure != null)
				{
					DEObjectData dEObjectData = new DEObjectData();
					dEObjectData.SetString("id", action);
					dEObjectData.SetInt("objectId", objectAtPosition.id);
					sendMessageFunc(dEObjectData, false);
				}
			}
			return;
		}
		else if (Input.GetMouseButtonUp(0) && action != null)
		{
			Vector2 zero3 = Vector2.zero;
			zero3 = Map.TouchPosToMap(Input.mousePosition);
			if (action == "remove" || action == "collect" || action == "destroy")
			{
				DEObject objectAtPosition2 = base.world.GetObjectAtPosition(zero3);
				if (objectAtPosition2 != null)
				{
					DEObjectData dEObjectData2 = new DEObjectData();
					dEObjectData2.SetString("id", action);
					dEObjectData2.SetInt("objectId", objectAtPosition2.id);
					sendMessageFunc(dEObjectData2, false);
				}
			}
			else if (action == "build")
			{
				DEObjectData dEObjectData3 = new DEObjectData();
				dEObjectData3.SetString("id", "create");
				dEObjectData3.SetString("objectTypeId", objectTypeId);
				dEObjectData3.SetVector2("pos", zero3);
				if (objectTypeId == "removable")
				{
					// Random.Range with integer bounds excludes the upper bound, so removables get
					// a level from 0 to 3.
					dEObjectData3.SetInt("level", Random.Range(0, 4));
				}
				sendMessageFunc(dEObjectData3, false);
			}
			else if (action == "train")
			{
				DEObject objectAtPosition3 = base.world.GetObjectAtPosition(zero3);
				if (objectAtPosition3 != null)
				{
					DEObjectData dEObjectData4 = new DEObjectData();
					dEObjectData4.SetString("id", "train");
					dEObjectData4.SetInt("objectId", objectAtPosition3.id);
					dEObjectData4.SetString("objectTypeId", objectTypeId);
					sendMessageFunc(dEObjectData4, false);
				}
			}
			else if (action == "info")
			{
				DEObject objectAtPosition4 = base.world.GetObjectAtPosition(zero3);
				if (objectAtPosition4 != null)
				{
					DEDebug.Log(objectAtPosition4.ToString());
				}
			}
		}
		UpdateInput();
		// Fires once per activation, when cycleCount reaches 300 after OnActivate reset it to 0.
		// Frames that return early do not advance the count.
		if (cycleCount == 300)
		{
			Update_CheckRestoreStructures();
		}
		cycleCount++;
		CheckEscapeKeyPressed();
		Update_RestartGame();
		FBManager.Update();
		DEChatClientManager.Update();
		if (UIGroupState.allowObjectivesNotification && base.world != null)
		{
			base.world.objectives.UpdateDisplayObjectiveCompleteNotification(base.world);
		}
		UserMessages.enabled = true;
		AudioManager.enabled = true;
		TrackLevelUp();
		UpdateSelectMusic();
		DEItem_Key.UpdateKeyClaim();
		UpdateKeepCurrencyInSync();
		DEClientNotificationManager.Update();
		Update_AwardSuperiorCrewForMansionLevel();
	}

	/// <summary>
	/// The counter is incremented first, so it advances on every call. After that, the request is
	/// skipped while the world is missing, the award was already given, a popup is open or server
	/// requests are still queued.
	/// </summary>
	private void Update_AwardSuperiorCrewForMansionLevel()
	{
		if (_awardSupCrewLoadBalancer++ % 120 != 0 || base.world == null || base.world.HasGivenSuperiorCardForMansionLevel() || Game.uiSafeArea.FindControl<UIControl>("popUpWindow", recursive: true) != null || Game.serverConnection.queueSize != 0)
		{
			return;
		}
		DEObjectData dEObjectData = new DEObjectData();
		dEObjectData.SetString("id", "award_crew_for_current_mansion_level");
		sendMessageFunc(dEObjectData, false);
	}

	private void UpdateSelectMusic()
	{
		// The counter starts at 0, so music is re-chosen on the first call and then on every 33rd
		// call. No choice is made while a music channel is fading out or in battle mode.
		if (UpdateSelectMusic_updateCount++ % 33 == 0 && !AudioManager.FindGroup("music").HasFadingOutChannels() && base.world != null && !base.world.battleMode)
		{
			// The party track is chosen only when the first selected or moving structure is a unit
			// storage with a party in progress.
			bool flag = Input_StructureMovement.GetSelectedOrMovingStructures().Count > 0 && Input_StructureMovement.GetSelectedOrMovingStructures()[0] is DEObject_UnitStorage && (Input_StructureMovement.GetSelectedOrMovingStructures()[0] as DEObject_UnitStorage).isThereAPartyGoingOn;
			if (UIGroupState.mafiaWarsWindow)
			{
				AudioManager.Play("music_mafia_wars");
			}
			else if (flag)
			{
				AudioManager.Play("music_party");
			}
			else if (AudioManager.IsClipPlaying(homeMusic) == null)
			{
				AudioManager.Play(homeMusic);
			}
		}
	}

	/// <summary>
	/// Reports a level-up to analytics whenever the mansion level differs from the last recorded
	/// one. It is stored in PlayerPrefs, so the same level is reported only once across sessions.
	/// </summary>
	private void TrackLevelUp()
	{
		DEObject_Mansion dEObject_Mansion = base.world.RetrieveFirst<DEObject_Mansion>();
		if (dEObject_Mansion != null && dEObject_Mansion.level != PlayerPrefs.GetInt("lastRecordedLevelUp", -1))
		{
			Analytics.TrackLevelUp(dEObject_Mansion.level);
			PlayerPrefs.SetInt("lastRecordedLevelUp", dEObject_Mansion.level);
		}
	}

	private void Update_RestartGame()
	{
		if (Input.touchCount > 0 || Input.GetMouseButton(0))
		{
			lastInputTime = DateTime.Now;
		}
		if (UIGroupState.willRestart || Game.currentScreenId == GameScreenId.Boot)
		{
			return;
		}
		// The limit is the configured minutes plus 0.1 minute. For example, a setting of 10
		// triggers after 10.1 minutes, or 606 seconds, with no touch or left-button hold.
		if (DateTime.Now.Subtract(lastInputTime).TotalMinutes > (double)(DE.settings.clientTimeoutAndReloadMessageMinutes + 0.1f))
		{
			// willRestart makes later frames return early, so popups are closed and the reload
			// prompt is shown only once. Disabling the server connection stops further traffic
			// until the user returns to boot.
			UIGroupState.willRestart = true;
			Action callback = delegate
			{
				GameScreen_Boot.GoTo();
			};
			List<UIHandler_PopUpCloser> list = Game.uiSafeArea.FindHandlers<UIHandler_PopUpCloser>(recursively: true);
			for (int num = 0; list != null && num < list.Count; num++)
			{
				list[num].StartClosingAnimation(true);
			}
			PopupWindows.CloseAllPopUpWindows();
			PopupWindows.DisplayConfirmPopUp(UIText.Get("info"), UIText.Get("are_you_still_there"), callback, 60, 60, "reload", callback);
			Game.serverConnection.enabled = false;
		}
	}

	/// <summary>
	/// Starts hit-point recovery on every non-trap structure below its maximum. If any were found,
	/// it queues a single "restoreAllStructs" message.
	/// </summary>
	private void Update_CheckRestoreStructures()
	{
		if (base.world == null)
		{
			return;
		}
		bool flag = false;
		for (int i = 0; i < base.world.ObjectCount(); i++)
		{
			DEObject_Structure dEObject_Structure = base.world.GetObjectByIndex(i) as DEObject_Structure;
			if (dEObject_Structure != null && dEObject_Structure.hitPoints != dEObject_Structure.CalcMaxHitPoints() && !(dEObject_Structure is DEObject_Trap))
			{
				dEObject_Structure.StartRecoveringHitpoints();
				flag = true;
			}
		}
		if (flag)
		{
			DEObjectData dEObjectData = new DEObjectData();
			dEObjectData.SetString("id", "restoreAllStructs");
			AddMessageToQueue(dEObjectData);
		}
	}

	/// <summary>
	/// While structures are being moved and no full-screen UI is open, movement input is handled
	/// even if other UI interaction checks would block it. Otherwise UI interaction blocks map
	/// input, and collect bubbles take precedence over structure input.
	/// </summary>
	private void UpdateInput()
	{
		if (Input_StructureMovement.GetMovingStructures().Count > 0 && !UIGroupState.fullScreenUIOpen)
		{
			// Map navigation runs only when the structure-movement update returns true.
			if (Input_StructureMovement.Update())
			{
				Input_MapNavigation.Update();
			}
		}
		else
		{
			if (UIHandler_AnyInteraction.check || UIGroupState.fullScreenUIOpen || Game.uiCurrentInteractionPriority > 0)
			{
				return;
			}
			if (RenderObject_CollectBubble.ProcessInput())
			{
				return;
			}
			if (Input_StructureMovement.Update())
			{
				Input_MapNavigation.Update();
			}
		}
	}

	/// <summary>
	/// Public single-argument form used by Input_StructureMovement and Debug_BuildRemovable. It
	/// never flushes.
	/// </summary>
	public bool SendMessage(DEObjectData message)
	{
		return SendMessage(message, flushQueue: false);
	}

	/// <summary>
	/// Applies the message to the local world first. It is queued only if the world accepts it, and
	/// false is returned if either step fails. With flushQueue set, a successful queue is also
	/// flushed at once.
	/// </summary>
	private bool SendMessage(DEObjectData message, bool flushQueue)
	{
		if (base.world.ProcessMessage(message))
		{
			if (!AddMessageToQueue(message))
			{
				return false;
			}
			if (flushQueue)
			{
				messageQueue.Flush();
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// The structure's world is pointed at this screen's world while its quantity limit is checked,
	/// then restored. This lets the check run for a structure that belongs to another world.
	/// </summary>
	public override bool CanBuildMoreOf(DEObject_Structure structure)
	{
		if (structure != null)
		{
			DEGameState world = structure.world;
			structure.world = base.world;
			bool result = !structure.HasMaxQuantityBeenReached();
			structure.world = world;
			return result;
		}
		return false;
	}

	/// <summary>
	/// Reads the consecutive keys validatedIap0, validatedIap1 and so on, stopping at the first
	/// missing index. Each product's localized price is split at its first digit into a prefix and
	/// a number.
	/// </summary>
	private void EditActionCallback(DEObjectData data)
	{
		for (int i = 0; data != null && data.ContainsKey("validatedIap" + i); i++)
		{
			string @string = data.GetString("validatedIap" + i);
			if (@string != null && @string.Length > 0)
			{
				string text = GameInAppPurchaseManager.GetProductPrice(@string);
				text = text.Trim();
				string text2 = null;
				string text3 = null;
				// For example, "$4.99" gives the prefix "$" and the number "4.99". A price that
				// starts with a digit leaves the prefix empty and goes to the error log instead.
				for (int j = 0; j < text.Length; j++)
				{
					if (char.IsNumber(text[j]))
					{
						text2 = text.Substring(0, j);
						text3 = text.Substring(j);
						break;
					}
				}
				if (text2 != null && text2.Length > 0 && text3 != null && text3.Length > 0)
				{
					// The parsed price is logged as the purchase amount, and the same price scaled
					// by about 0.7 is passed as a second amount, both with the prefix as currency.
					if (double.TryParse(text3, out var result))
					{
						DEInAppPurchases.IAPData data2 = DEInAppPurchases.GetData(@string);
						if (data2 != null)
						{
							Analytics.LogVirtualCurrencyPurchase(data2.productId, data2.runes, "Gold", "Default", result, text2, result * 0.699999988079071, text2);
							DEDebug.Log("Tracked purchase of " + data2.runes + ", Gold, Default, " + result + ", " + text2 + ", " + result * 0.699999988079071 + ", " + text2);
						}
					}
				}
				else
				{
					DEDebug.LogError("parts.Length < 2");
				}
			}
		}
		// Kept until UpdateKeepCurrencyInSync can apply it.
		if (data != null && data.ContainsKey("currencySummary"))
		{
			lastReceivedCurrencySummary = data.GetData("currencySummary");
		}
	}

	/// <summary>
	/// Waits until no queued edits are pending, so the server summary already reflects them. It
	/// then compares the stored amounts of currency types 0 to 2 and moves local values to the
	/// server's.
	/// </summary>
	private void UpdateKeepCurrencyInSync()
	{
		if (lastReceivedCurrencySummary == null || (messageQueue != null && messageQueue.HasPendingMessages()))
		{
			return;
		}
		DEObjectData dEObjectData = Game.lastKnownHomeTown.CreateCurrencySummary();
		for (int i = 0; i < 3; i++)
		{
			DECurrencyType dECurrencyType = (DECurrencyType)i;
			int @int = lastReceivedCurrencySummary.GetInt(dECurrencyType.ToString() + "_stored");
			int int2 = dEObjectData.GetInt(dECurrencyType.ToString() + "_stored");
			// The difference is local minus server. For example, local 1200 and server 1000 gives
			// 200, which is deducted, while local 800 gives -200 and deposits 200.
			int num = int2 - @int;
			if (num != 0)
			{
				DEDebug.LogWarning("Adjusting currency! Old " + dECurrencyType + "=" + int2 + " new=" + @int);
				if (num > 0)
				{
					Game.lastKnownHomeTown.DeductCurrency(DECurrencyAmount.Create(dECurrencyType, num, false), (string)null, (string)null);
				}
				else
				{
					Game.lastKnownHomeTown.DepositCurrency(DECurrencyAmount.Create(dECurrencyType, -num, false), null, null);
				}
			}
		}
		// Cleared so each received summary is applied only once.
		lastReceivedCurrencySummary = null;
	}

	/// <summary>
	/// Recomputes at most every two seconds and returns the cached value otherwise. The threshold
	/// is the "early_rewards" A/B value for the home town, defaulting to 4.
	/// </summary>
	public static bool ReachedMinimumLevelForCardSystem()
	{
		if (DateTime.Now.Subtract(ReachedMinimumLevelForCardSystem_lastUpdated).TotalSeconds > 2.0)
		{
			ReachedMinimumLevelForCardSystem_lastValue = GetMansionLevel() >= DEABTestManager.GetIntValue(Game.lastKnownHomeTown.worldId, "early_rewards", 4);
			ReachedMinimumLevelForCardSystem_lastUpdated = DateTime.Now;
		}
		return ReachedMinimumLevelForCardSystem_lastValue;
	}

	/// <summary>
	/// Returns -1 when there is no known home town or it has no mansion.
	/// </summary>
	public static int GetMansionLevel()
	{
		DEObject_Mansion dEObject_Mansion = ((Game.lastKnownHomeTown != null) ? Game.lastKnownHomeTown.RetrieveFirst<DEObject_Mansion>() : null);
		return (dEObject_Mansion != null) ? dEObject_Mansion.level : (-1);
	}
}
