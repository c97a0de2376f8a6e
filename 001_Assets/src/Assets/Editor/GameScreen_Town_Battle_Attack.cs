/*
 * Starts attack battles and runs the attacker's side of a battle screen. Static launchers chain
 * popups and an optional server shield check. They then build a DEServerRequest with an "action"
 * and pass it to GameScreen_Load.Go for the Town_Battle screen, and the static flags
 * displayNextButton and removeHonourIndicator carry their choices into the loaded screen.
 * OnActivate builds a DEBattle with two callbacks: one lets it read this frame's player inputs
 * from currentFramesInput by index, the other forwards each consumed input into the static
 * messageQueue. Update picks one of three phases: countdown, battle or ended. Deploy, retreat and
 * reinforcement messages are added to currentFramesInput and cleared after battle.Update consumes
 * them, while live-frame markers and one final summary are sent through the queue.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Priralin;

public class GameScreen_Town_Battle_Attack : GameScreen_Town_Battle
{
    /// <summary>
    /// Set by each launcher before loading; OnActivate adds the next-town button only when it is
    /// true, which StartAttack allows only for non-revenge attacks.
    /// </summary>
    public static bool displayNextButton = false;
    /// <summary>
    /// True for mafia wars matches and teach-lesson battles, false for the other launchers, and
    /// reset on deactivate.
    /// </summary>
    public static bool removeHonourIndicator = false;
    /// <summary>
    /// Created in OnActivate with action "battle_commands", flushed and set to null in
    /// OnDeactivate; every writer checks it for null first.
    /// </summary>
    public static DECommandQueue messageQueue;
	bool battleMusicStarted = false;

	public DEObjectQuantity selectedUnitType = null;
	protected bool sentBattleSummary = false;
	/// <summary>
	/// Seconds the countdown phase waits for the first input before going back home; OnActivate
	/// resets it to 31.
	/// </summary>
	public float timeToStartBattle = 31;

    /// <summary>
    /// Fraction of destroyed structures that triggers a reinforcement request; OnActivate replaces
    /// this default with a random value.
    /// </summary>
    float reinforcements_DestructionRequired = 0.01f;
    /// <summary>
    /// Count of player deployments that also triggers the request; OnActivate randomizes it too.
    /// </summary>
    int reinforcements_EnemiesDeployed = 20;
	
	/// <summary>
	/// updateCount at which the last liveBattleFrame marker was queued, used to space the markers.
	/// </summary>
	int lastLiveFrameSent = 0;

	private UIControl_DrawCall deployableArea;
	private const string deployableAreaControlId = "deployableArea";

    public bool gamePaused = false;
    private bool battlePaused = false;
	private bool requestedReinforcements = false;
	private bool deployedReinforcements = false;

	private UIGroup_BattleUnitsPanel deployableUnitsPanel;

	public int minSkulls;
	public int maxSkulls;
	public bool isShowdownRaid;
    /// <summary>
    /// Inputs collected during the current frame; DEBattle reads them through the callback built in
    /// OnActivate, and they are cleared after each unpaused battle.Update.
    /// </summary>
    protected List<DEObjectData> currentFramesInput = null;
    public static bool wasLastAttackShowdownRaid = false;


    //

    public static void GoTo(int targetId = -1, int revengeBattleId = -1, string targetPlayerName = null, bool showdownRaid = false)
    {
        // Set before any prompt, so it keeps this value even if the player later cancels.
        wasLastAttackShowdownRaid = showdownRaid;

        // The order is: shield-removal prompt (skipped for showdown raids), then the target's
        // shield check when a targetId is given, then the small-army confirmation.
        PromptForShieldRemovalIfNecessary(showdownRaid, () =>
        {
            Action proceed = () =>
            {
                // The small-army warning here applies only on the home screen and only up to 3
                // units: 3 units asks for confirmation, 4 starts at once.
                if (Game.lastKnownHomeTown.ListAvailableUnits().Count <= 3 && Game.currentScreen is GameScreen_Town_Home)
                {
                    PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("warning"), UIText.Get("your_army_is_small_confirm_attack")
                    , () =>
                    {
                        StartAttack(targetId, revengeBattleId, showdownRaid);
                    });
                }
                else
                {
                    StartAttack(targetId, revengeBattleId, showdownRaid);
                }
            };

            if (targetId >= 0)
            {
                ProceedWithActionIfGameStateUnshielded(targetId, targetPlayerName, proceed, showDownRaid: showdownRaid);
            }
            else //GoTo() without targetId can happen repeatedly at auto attack endings, shield check would cause massive strain
            {
                proceed();
            }
        });
    }

    static void StartAttack(int targetId, int revengeBattleId, bool showDownRaid)
    {
        // PlayerPrefs.GetInt returns 0 when the key is missing.
        int attackerId = PlayerPrefs.GetInt("HomeTownID");

        DEServerRequest request = new DEServerRequest();
        // Only exactly -1 picks a new raid (multiplayer or big heist by showdownRaid). Any other
        // value sends battle_revenge, while displayNextButton below tests for any negative value.
        if (revengeBattleId == -1)
        {
            if (showDownRaid)
            {
                request.SetString("action", "new_multiplayer_raid");
            }
            else
            {
                request.SetString("action", "new_bigheist_raid");
            }
        }
        else
        {
            request.SetString("action", "battle_revenge");
        }
        request.SetInt("attackerId", attackerId);
        request.SetInt("targetId", targetId);
        request.SetInt("battleId", revengeBattleId);
        // The next-town button is offered only when this is not a revenge battle.
        displayNextButton = (revengeBattleId < 0);
        removeHonourIndicator = false;

        GameScreen_Load.Go(GameScreenId.Town_Battle, request);
    }

	public static void StartMafiaWarsMatch(int warId, int matchId)
	{
		Action action = () => 
		{
			DEServerRequest request = new DEServerRequest();
			request.SetString("action", "battle_mafia_wars_match");
			request.SetInt("warId", warId);
			request.SetInt("matchId", matchId);
			displayNextButton = false;
			removeHonourIndicator = true;
			GameScreen_Load.Go(GameScreenId.Town_Battle, request);
		};

		// The launch waits on the gang-size check, so an empty gang means the request is never
		// built.
		DoAttackActionWithGangSizeVerificationAndWarnings(action);
	}

	protected static void DoAttackActionWithGangSizeVerificationAndWarnings(Action action)
	{
		// Cases: 0 units shows an info popup and never runs the action; 1 to 10 units asks for
		// confirmation; 11 or more runs the action at once.
		int gangSize = Game.lastKnownHomeTown.ListAvailableUnits().Count;
        //we allow attacking with army size 1 - 3
		if (gangSize <= 0)
		{
			PopupWindows.DisplayConfirmPopUp( UIText.Get("warning"), UIText.Get("you_need_an_army"), null, 60, 60, "okay_exclamation");
		}
		else if (gangSize <= 10)
		{
			PopupWindows.DisplayConfirmPopUpWithTwoOptions( UIText.Get("warning"), UIText.Get("your_army_is_small_confirm_attack")
                , action );
		}
		else
		{
			action();
		}
	}

    /// <summary>
    /// Runs the action straight away unless this is a normal raid, the home town still has shield
    /// time and neither tutorial arrow exists under /UI; in that case the action waits for the
    /// player's confirmation.
    /// </summary>
    static void PromptForShieldRemovalIfNecessary(bool isShowdownRaid, Action action)
    {
        if (!isShowdownRaid)
        {
            if (Game.lastKnownHomeTown.shieldTimeLeft.TotalMinutes > 0 && GameObject.Find("/UI").transform.FindDeepChild("tutorialArrow_Down") == null && GameObject.Find("/UI").transform.FindDeepChild("tutorialArrow_Left") == null)
            {
                PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("info"), UIText.Get("protection_removal_confirm"), () =>
                {
                    action();
                });
            }
            else
            {
                action();
            }
        }
        else
        {
            action();
        }

    }

	public static void GoTo_BullyAttack(DEGameState attackingWorld, int targetId, string targetPlayerName)
	{
		// Flow: confirm use of the bully item, then the shield-removal prompt, then the null and
		// army checks, then StartDirectBattle with the bully card.
		PopupWindows.DisplayConfirmPopUpWithTwoOptions( UIText.Get("confirm"),  UIText.Get("are_you_sure_youd_like_to_use_item", new DEItem_Bully().titleText), () =>
		{
            PromptForShieldRemovalIfNecessary(isShowdownRaid: false, action: () =>
            {

                // These checks run only after both confirmations, on the state attackingWorld has
                // at that time.
                if (attackingWorld == null)
                {
                    DEDebug.LogError("attackingWorld is null");
                    return;
                }
                if (attackingWorld.ListAvailableUnits().Count == 0)
                {
                    UserMessages.Report(UIText.Get("you_need_an_army"));
                    return;
                }
                if (attackingWorld.ListAvailableUnits().Count <= 3)
                {
                    PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("warning"), UIText.Get("your_army_is_small_confirm_attack")
                    , () =>
                    {
                        StartDirectBattle(attackingWorld, targetId, targetPlayerName, useBullyCard: true);
                    });
                }
                else
                {
                    StartDirectBattle(attackingWorld, targetId, targetPlayerName, useBullyCard: true);
                }
            });
        });
	}

	public static void GoTo_Challenge(DEGameState attackingWorld, int targetId, int targetsPower, string targetPlayerName, int challengeId)
	{
		// A dismissable tip comes first; unlike the bully flow, there is no shield-removal prompt.
		// Passing challengeId makes StartDirectBattle skip the target's shield check.
		PopupWindows.DisplayDismissableTipPopUp("challenge_tip", UIText.Get("tip"), UIText.Get("challenge_tip"), () =>
		{
			if (attackingWorld == null)
			{
				DEDebug.LogError("attackingWorld is null");
				return;
			}
			if (attackingWorld.ListAvailableUnits().Count == 0)
			{
				UserMessages.Report(UIText.Get("you_need_an_army"));
				return;
			}
            if (attackingWorld.ListAvailableUnits().Count <= 3)
            {
                PopupWindows.DisplayConfirmPopUpWithTwoOptions(  UIText.Get("warning"), UIText.Get("your_army_is_small_confirm_attack")
                , () =>
                {
                    StartDirectBattle(attackingWorld, targetId, targetPlayerName, useBullyCard: false, challengeId: challengeId);
                });
            }
            else
            {
                StartDirectBattle(attackingWorld, targetId, targetPlayerName, useBullyCard: false, challengeId: challengeId);
            }
		}, confirmTextId: "okay_exclamation");
	}

    /// <summary>
    /// Runs only the null, empty-army and small-army checks; there is no shield prompt or shield
    /// check on this path.
    /// </summary>
    public static void GoTo_TeachLesson(DEGameState attackingWorld, string revengeKey)
    {
        if (attackingWorld == null)
        {
            DEDebug.LogError("attackingWorld is null");
            return;
        }
        if (attackingWorld.ListAvailableUnits().Count == 0)
        {
            UserMessages.Report(UIText.Get("you_need_an_army"));
            return;
        }
        if (attackingWorld.ListAvailableUnits().Count <= 3)
        {
            PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("warning"), UIText.Get("your_army_is_small_confirm_attack")
            , () =>
            {
                StartTeachLessonBattle(revengeKey);
            });
        }
        else
        {
            StartTeachLessonBattle(revengeKey);
        }
    }
    /// <summary>
    /// The request carries only the revenge key; unlike the other launchers it sends no attacker
    /// id.
    /// </summary>
    static void StartTeachLessonBattle(string revengeKey)
    {
        DEServerRequest request = new DEServerRequest();
        request.SetString("action", "battle_teachlesson");
        request.SetString("revenge_key", revengeKey);
        displayNextButton = false;
        removeHonourIndicator = true;
        GameScreen_Load.Go(GameScreenId.Town_Battle, request);
    }

    public static void StartDirectBattle(DEGameState attackingWorld, int targetId, string targetPlayerName, bool useBullyCard = false, int challengeId = -1, bool isBullySpecific = false)
    {
        int cost = 0;

        // A direct battle needs either the bully card or a challenge id of 0 or more;
        // isBullySpecific alone is not enough, and the method logs and returns without a request.
        if (!useBullyCard && challengeId < 0)
        {
            DEDebug.LogError("StartDirectBattle - !useBullyCard && challengeId < 0");
            return;
        }

        Action action = () =>
        {
            // The gold is spent inside the action, so nothing is spent when the shield check stops
            // the attack.
            attackingWorld.SpendGold(cost, "directPlayerAttack", "directPlayerAttack");
            int attackerId = PlayerPrefs.GetInt("HomeTownID");
            DEServerRequest request = new DEServerRequest();
            request.SetString("action", "battle_direct");
            request.SetInt("attackerId", attackerId);
            request.SetInt("targetId", targetId);
            request.SetBool("useBullyCard", useBullyCard);
            request.SetInt("challengeId", challengeId);
            request.SetBool("isBullySpecific", isBullySpecific);
            displayNextButton = false;
            removeHonourIndicator = false;
            GameScreen_Load.Go(GameScreenId.Town_Battle, request);
        };

        // For example, GoTo_BullyAttack passes challengeId -1 and isBullySpecific false, so its
        // request waits for the server's shield answer.
        if (challengeId < 0 && !isBullySpecific)
        {
            ProceedWithActionIfGameStateUnshielded(targetId, targetPlayerName, action);
        }
        else //shields don't have any effect on challenges or bully specific attacks, so we can do an optimization to not do that server request
        {
            action();
        }
    }

    /// <summary>
    /// Sends "gamestate_has_active_shield" and runs the action only if the reply says hasShield is
    /// false. A shielded target instead gets a popup showing the remaining shield time, with
    /// showdown-specific text, and a null reply is logged and dropped.
    /// </summary>
    private static void ProceedWithActionIfGameStateUnshielded(int gameStateId, string playerName, Action action, bool showDownRaid = false)
    {
        DEServerRequest request = new DEServerRequest();
        request.SetString("action", "gamestate_has_active_shield");
        request.SetInt("gameStateId", gameStateId);
        request.SetBool("showdownRaid", showDownRaid);

        request.SetResponseCallback((responseData) =>
        {
            if (responseData == null)
            {
                DEDebug.LogError("null response");
                return;
            }

            bool hasShield = responseData.GetBool("hasShield");

            if (hasShield == true)
            {
                PopupWindows.DisplayConfirmPopUp(UIText.Get("info"), UIText.Get(showDownRaid ? "showdown_player_protected" : "player_protected", playerName, RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(responseData.GetTimeSpan("shieldLeft"))), () => { });
            }
            else
            {
                action();
            }
        });

        // The check is asynchronous: the action runs later from the response callback, not before
        // this method returns.
        Game.serverConnection.Enqueue(request);
    }

    /// <summary>
    /// Checks currency first and then the army, reporting and returning false at the first failure;
    /// it returns true only when both pass.
    /// </summary>
    public static bool AttackValidationWithMessages(DEGameState gameState)
    {
        if (!gameState.HasCurrencyForAttack())
		{
			UserMessages.Report(UIText.Get("you_need_currency_to_attack", gameState.raidCost.ToUIString()));
			return false;
		}
		if (gameState.ListAvailableUnits().Count == 0)
		{
			UserMessages.ReportId("you_need_an_army");
			return false;
		}
        return true;
    }

    /// <summary>
    /// Builds the control from the "map1DrawCall" template and gives it a unique info id, so
    /// DisplayDeployableArea can find it by that id under the map root. The handler is built from
    /// world, so this must run after world is assigned, as OnActivate does.
    /// </summary>
    protected void CreateDeployableAreaControl()
    {
        deployableArea = UISystem.CreateControl<UIControl_DrawCall>("map1DrawCall");
        deployableArea.MakeInfoUnique().id = deployableAreaControlId;

        UIControlHandler_DeployableArea handler = new UIControlHandler_DeployableArea(world);
        deployableArea.AddHandler(handler);

        handler.Setup();
    }

    /// <summary>
    /// The social-sharing message is added before the final flush so it leaves with the last batch.
    /// The queue is then set to null, so later calls to the send callback skip it.
    /// </summary>
    public override void OnDeactivate()
    {
        if (messageQueue != null)
        {
            if (UIHandler_RaidEnded.socialSharingSucceeded)
            {
                DEObjectData message = new DEObjectData();
                message.SetBool("socialSharingSucceeded", true);
                messageQueue.Add(message);
                UIHandler_RaidEnded.socialSharingSucceeded = false;
            }
            messageQueue.Flush();
            messageQueue = null;
        }
        if (battle != null)
        {
            battle.Dispose();
            battle = null;
        }

        selectedUnitType = null;
        deployableArea = null;
        deployableUnitsPanel = null;

        removeHonourIndicator = false;
        currentFramesInput = null;

        base.OnDeactivate();
    }

    /// <summary>
    /// Pending commands are flushed when the app goes to the background; on resume the reload check
    /// decides what to do.
    /// </summary>
    public override void OnApplicationPause(bool start)
    {
        if (start)
        {
            if (messageQueue != null)
                messageQueue.Flush();
        }
        else
        {
            GameRegainedFocusDoReloadIfNecessary();
        }
    }

	/// <summary>
	/// Averages the positions of all non-friendly units and finds the closest map edge to that
	/// point. It then adds a "deployReinforcements" message at that edge to the input list, so
	/// DEBattle handles it like player input.
	/// </summary>
	private void DeployReinforcements()
	{
		float enemyCount = 0;
		Vector2 average = Vector2.zero;
		for (int i=0; i<battle.gameState.UnitCount(); i++)
		{
			DEObject_Unit unit = battle.gameState.GetUnitByIndex(i);
			if (unit != null && !unit.friendly)
			{
				average += unit.position2D; 
				enemyCount++;
			}
		}

		// For example, enemies at (2,4) and (6,8) give a center of (4,6). With no enemies the
		// division gives non-finite values, and the next step replaces them with (1,1).
		Vector2 center = average * (1.0f / enemyCount);
        if (enemyCount == 0)
        {
            center = Vector2.one;
        }

		Vector2 edgePosition;
		Vector2 direction;
		Map.FindClosestEdge(center, out edgePosition, out direction);

		DEObjectData message = new DEObjectData();
		message.SetString("id", "deployReinforcements");
		message.SetVector2("position", edgePosition);

		AddToCurrentFramesInput(message);
    }

	/// <summary>
	/// The reply is stored on gameState.reinforcementsData, which Update_Battle watches in order to
	/// call DeployReinforcements once.
	/// </summary>
	private void Request_Reinforcements()
    {
        // Only if defender has protectors & allowings requesting, and if not already requesting
        if (battle.gameState.protectorId > 0 && requestedReinforcements == false)
        {
            DEServerRequest request = new DEServerRequest();
            request.SetString("action", "battle_request_reinforcements");
            request.SetInt("battleId", battleId);

            request.SetResponseCallback((DEObjectData responseData) =>
            {
				battle.gameState.reinforcementsData = responseData;
            });
            Game.serverConnection.Enqueue(request);
        }
    }

    #region Input

    /// <summary>
    /// Deployment input comes first; map navigation runs only on frames where the deploy handler
    /// did not use the input.
    /// </summary>
    void UpdateInput()
    {
        if (UpdateInput_DeployTroops() == false)
        {
            Input_MapNavigation.Update();
        }
    }

    /// <summary>
    /// Auto deploy secs
    /// </summary>
    static float UpdateInput_autoRepeatStartsAt
    {
        // Hold time before repeated deployment starts: 0.4 s normally, 0.2 s when the home town
        // has unlimitedUnits.
        get
        {
            return (Game.lastKnownHomeTown == null || !Game.lastKnownHomeTown.unlimitedUnits) ? 0.4f : 0.2f;
        }
    }
    static float UpdateInput_autoRepeatInterval
    {
        get
        {
            // Delay between repeated deployments once repeating: 0.15 s normally, 0.04 s with
            // unlimitedUnits.
            return (Game.lastKnownHomeTown == null || !Game.lastKnownHomeTown.unlimitedUnits) ? 0.15f : 0.04f;
        }
    }
    float UpdateInput_autoRepeatTimer = 0;

    Vector3 UpdateInput_mouseStart = Vector3.zero;
    /// <summary>
    /// Returns true when it used the input. Dragging from the units panel always counts as used. A
    /// press only records its start point. A release within 100 pixels of that point, or during
    /// auto-repeat, deploys one unit. Holding adds to a timer that drives repeated deployment.
    /// </summary>
    bool UpdateInput_DeployTroops()
    {
        if (deployableUnitsPanel != null && deployableUnitsPanel.IsDraggingOutObject())
        {
            return true; //deploys by dragging
        }

        if (selectedUnitType == null || selectedUnitType.Peek() == null)
        {
            return false;
        }

        if (Input.GetMouseButtonDown(0))
        {
            UpdateInput_mouseStart = Input.mousePosition; //not using Input.GetTouch since it wasn't found on a test device
            return false;
        }

        // A pointer moved 100 pixels or more (squared distance 10000) counts as a pan unless
        // auto-repeat is already running.
        if ((UpdateInput_mouseStart - Input.mousePosition).sqrMagnitude < 100 * 100 || UpdateInput_autoRepeatTimer >= UpdateInput_autoRepeatStartsAt)
        {
            if (Input.GetMouseButtonUp(0))
            {
                if (DeployUnit(selectedUnitType.Peek(), Map.TouchPosToMap(Input.mousePosition)))
                {
                    UpdateInput_autoRepeatTimer = 0;
                    return true;
                }
            }
            else if (Input.GetMouseButton(0) && selectedUnitType != null)
            {
                DEObjectQuantity quantity = battle.GetAttackersAvailableUnitsWithSpecs(selectedUnitType.Peek());
                // When this unit type runs out, repeating stops and navigation gets the input
                // back.
                if (quantity == null || quantity.current <= 0)
                {
                    UpdateInput_autoRepeatTimer = 0;
                    return false;
                }

                UpdateInput_autoRepeatTimer += Time.deltaTime;
                // Example with the normal timings: the first repeat fires once the timer passes
                // 0.55 s. The timer then drops to 0.4, so each later repeat fires after another
                // 0.15 s.
                if (UpdateInput_autoRepeatTimer > UpdateInput_autoRepeatStartsAt + UpdateInput_autoRepeatInterval)
                {
                    UpdateInput_autoRepeatTimer = UpdateInput_autoRepeatStartsAt;
                    // With touches present, one unit is deployed at each finger's position on each
                    // repeat.
                    if (Input.touchCount > 0)
                    {
                        for (int i = 0; i < Input.touchCount; i++)
                        {
                            Vector2 position = Input.touches[i].position;
                            DeployUnit(selectedUnitType.Peek(), Map.TouchPosToMap(position));
                        }
                    }
                    else
                    {
                        DeployUnit(selectedUnitType.Peek(), Map.TouchPosToMap(Input.mousePosition));
                    }
                }
            }
        }

        if (!Input.GetMouseButton(0))
        {
            UpdateInput_autoRepeatTimer = 0;
        }

        // While the timer is at or past the start delay, this returns true and so blocks map
        // navigation during repeated deployment.
        return UpdateInput_autoRepeatTimer >= UpdateInput_autoRepeatStartsAt;
    }

    /// <summary>
    /// Null messages are ignored; currentFramesInput exists only after OnActivate creates it.
    /// </summary>
    public void AddToCurrentFramesInput( DEObjectData message)
    {
        if (message != null)
        {
            currentFramesInput.Add(message);
        }
    }

    /// <summary>
    /// Returns false if a retreat has started or the battle has ended, if no units of this type
    /// remain, or if the position is not deployable for a unit type that cannot deploy anywhere. On
    /// success it only adds a "create" message; the unit appears when DEBattle reads the inputs.
    /// </summary>
    public bool DeployUnit(DEObjectDescriptor unitType, Vector2 worldPos)
    {
		if (battle.gameState.retreatStarted || battle.gameState.battleEndedConditionReached)
		{
			return false;
		}

        //Check for available units
		DEObjectQuantity quantity = battle.GetAttackersAvailableUnitsWithSpecs(unitType);
        if (quantity == null || quantity.current <= 0)
        {
            return false;
        }

		// A unit is created from the descriptor only to read its spreadsheet's deploy-anywhere
		// flag.
		bool allowDeployAnywhere = quantity.Peek().InstantiateAsUnit().spreadsheet.allowDeployAnywhere;


		if (allowDeployAnywhere == false && !battle.gameState.CanDeployUnitAt(worldPos))
		{
            DisplayDeployableArea();
            AudioManager.Play("ui_unit_cannot_deploy");
            return false;
        }

		DEObjectDescriptor spec = quantity.Peek();

		DEObjectData message = new DEObjectData();
		message.SetString("id", "create");
		message.SetString("objectTypeId", spec.objectTypeId);
		message.SetInt("level", spec.level);
		message.SetVector2("pos", worldPos);
		message.SetBool("createEffect", true);
		message.SetInt("houseId", spec.houseId);

		AddToCurrentFramesInput(message);

        Input_MapNavigation.ResetVariables();
		// This count feeds the reinforcement trigger in Update_Battle.
		deployedTroops++;

        return true;
    }

    #endregion

    int deployedTroops = 0;

    /// <summary>
    /// Restarts the handler's timer and attaches the shared control to the map root only if a
    /// direct child with that id is not already there, then shows the can't-deploy message.
    /// </summary>
    void DisplayDeployableArea()
    {
        string id = deployableAreaControlId;

        UIControlHandler_DeployableArea handler = deployableArea.FindHandler<UIControlHandler_DeployableArea>();
        if (handler != null)
        {
            handler.RenewTimer();
        }

        if (Map.mapRoot.FindControl<UIControl_DrawCall>(id, recursive: false) == null)
        {
            Map.mapRoot.Add(deployableArea, realign: true);
        }

        UserMessages.ReportId("cant_deploy_here");
    }

    /// <summary>
    /// Retreat and forced end use the same input list as deployments, so they take effect on the
    /// next battle.Update.
    /// </summary>
    public void Retreat()
    {
        DEObjectData message = new DEObjectData();
        message.SetString("id", "retreat");
        AddToCurrentFramesInput(message);
    }

    public void ForceEndBattle()
    {
        DEObjectData message = new DEObjectData();
        message.SetString("id", "endBattleForcefully");
        AddToCurrentFramesInput(message);
    }

	/// <summary>
	/// The battle counts as started once DEBattle has received an input; Update uses this to leave
	/// the countdown phase.
	/// </summary>
	public override bool HasBattleStarted()
	{
		return battle.HasReceivedInputs();
	}

    /// <summary>
    /// When there is no valid target, it logs the error, shows a transition, returns home and
    /// explains why, all before any battle is created. battle then stays null, which Update treats
    /// as a reason to return home.
    /// </summary>
    public override void OnActivate()
    {
        bool noValidTarget = GameScreen_Load.loadedData.GetBool("noValidTarget", false);
        if (noValidTarget == true)
        {
            Analytics.LogEvent("error", "noValidTarget", "noValidTarget", Game.lastKnownHomeTown.worldId);
            string errorMessageId = "no_target_message";
            if (GameScreen_Load.loadedData.GetBool("mustUpdate", false) == true)
            {
                errorMessageId = "no_target_message_update";
            }
            Game.uiSafeArea.Add(UISystem.CreateControl<UIControl_DrawCall>("transitionScreen"));
            GameScreen_Town_Home.GoTo();
            PopupWindows.DisplayConfirmPopUp(UIText.Get("no_target_title"), UIText.Get(errorMessageId), null, 60, 60, "okay_exclamation");
            return;
        }

        battleId = GameScreen_Load.loadedData.GetInt("battleId");
		minSkulls = GameScreen_Load.loadedData.GetInt("minSkulls");
		maxSkulls = GameScreen_Load.loadedData.GetInt("maxSkulls");
		isShowdownRaid = GameScreen_Load.loadedData.GetBool("isShowdownRaid");
		
        // DEBattle asks for inputs by index; null past the end of the list means there are no more
        // this frame. The frame number is not used.
        Func<int, int, DEObjectData> inputMessageForFrameInput = (int frameNumber, int inputIndex) => {
            if (inputIndex >= currentFramesInput.Count)
                return null;
            return currentFramesInput[inputIndex];
        };

        // Each consumed input is wrapped under a "frame_command" key; for example, frame 120,
        // command 0 gives "120_0".
        Action<int, int, DEObjectData> sendInputMessageToServer = (int frameIndex, int commandIndex, DEObjectData input) =>
        {
            DEObjectData message = new DEObjectData();
            message.SetData(frameIndex + "_" + commandIndex, input);
            
            if (messageQueue != null)
            {
                messageQueue.Add(message);
            }
        };

        battle = new DEBattle(GameScreen_Load.loadedData.GetData("targetWorld"), GameScreen_Load.loadedData.GetData("attackerWorld"), inputMessageForFrameInput, sendInputMessageToServer);
        world = battle.gameState;
        // loadedData is cleared after reading, so the same load result is used only once.
        GameScreen_Load.loadedData = null;

        // The base setup runs after battle and world are assigned.
        base.OnActivate();

        messageQueue = new DECommandQueue();
        messageQueue.SetField("action", "battle_commands");
        messageQueue.SetField("battleId", battleId.ToString());
        // Update_AddLiveFrameToQueue uses the same 4 as its marker interval.
        messageQueue.messageTimer = 4; // Needs to be the same as on server
        messageQueue.onFlush = OnFlushMessageQueue;

        deployableUnitsPanel = new UIGroup_BattleUnitsPanel();

        uiGroupManager.Add(new UIGroup_BattleEndButton());
        uiGroupManager.Add(deployableUnitsPanel);
        if (displayNextButton)
        {
            uiGroupManager.Add(new UIGroup_BattleNextTown());
        }
        uiGroupManager.Add(new UIGroup_UserMessages());
        uiGroupManager.Add(new UIGroup_RaidSummary());
        uiGroupManager.Add(new UIGroup_ResourceMeters_NoRunes());
        uiGroupManager.Add(new UIGroup_ResourceMeters_Attacker());
        uiGroupManager.Add(new UIGroup_BattleTimer_Battle(this));
		uiGroupManager.Add(new UIGroup_MinMaxSkulls());

        CreateDeployableAreaControl();

        Analytics.LogScreen("townBattleAttack");

		// Created after the UI setup; AddToCurrentFramesInput must not be called before this
		// point.
		currentFramesInput = new List<DEObjectData>();

		sentBattleSummary = false;
		timeToStartBattle = 31;
		requestedReinforcements = false;
		deployedReinforcements = false;
		lastLiveFrameSent = 0;
		battleMusicStarted = false;

		// NextDouble is in [0,1), so the destruction threshold falls in 0.01 to 0.31 and the
		// deployment threshold in 10 to 39.
		reinforcements_DestructionRequired = 0.01f + (float)DE.random.NextDouble() * 0.3f;
		reinforcements_EnemiesDeployed = 10 + (int)(DE.random.NextDouble() * 30);
		deployedTroops = 0;
    }

    public override void Update()
    {
        base.Update();

		// A null battle, as after the no-valid-target exit, sends the player home on every Update.
		if (battle == null)
		{
			GameScreen_Town_Home.GoTo();
			return;
		}

        //battle countdown
        if (!battle.HasReceivedInputs())
        {
            UIGroupState.hasBattleEnded = false;
            Update_BattleCountdown();
        }
		// battle 
        else if (!battle.HasEnded())
		{
            UIGroupState.hasBattleEnded = false;
            Update_Battle();
        }
		// battle ended
		else
		{
            UIGroupState.hasBattleEnded = true;
            Update_BattleEnded();
        }

		//star start music
		if (battleMusicStarted == false && battle.HasReceivedInputs())
		{
			battleMusicStarted = true;
			AudioManager.Play("music_battle");
		}
    }

    /// <summary>
    /// Input is handled unless an interaction or a full-screen UI is active. A paused game only
    /// processes the add and remove lists. The 31-second timer counts down only in this phase and
    /// sends the player home when it runs out.
    /// </summary>
    void Update_BattleCountdown()
    {
        if (!UIHandler_AnyInteraction.check && !UIGroupState.fullScreenUIOpen)
        {
            UpdateInput();
        }

        if (battle != null)
        {
            if (gamePaused == false)
            {
                battle.Update();
                currentFramesInput.Clear();
            }
            else
            {
                battle.gameState.ProcessAddAndRemoveLists();
            }

        }

        timeToStartBattle -= Time.deltaTime;
        if (timeToStartBattle <= 0)
        {
            GameScreen_Town_Home.GoTo();
        }
    }

    void Update_Battle()
    {
        if (!UIHandler_AnyInteraction.check && !UIGroupState.fullScreenUIOpen)
        {
            UpdateInput();
        }

        // Unlike the countdown, battlePaused also stops the simulation here, and inputs are
        // cleared only after an unpaused update.
        if (gamePaused == false && battlePaused == false)
        {
            battle.Update();
            currentFramesInput.Clear();
        }
        else
        {
            battle.gameState.ProcessAddAndRemoveLists();
        }

        //Send server battle frame every 4 secs
        if (messageQueue != null)
        {
            messageQueue.Update();

            Update_AddLiveFrameToQueue();
        }

		if(requestedReinforcements == false)
		{
			// The request fires on whichever threshold is reached first; with a threshold of 25,
			// the 25th deployment triggers it. The flag is set even when Request_Reinforcements
			// sends nothing for lack of a protector, so there is no second attempt.
			if (battle.gameState.CalcPercentageOfDestroyedStructures() >= reinforcements_DestructionRequired || deployedTroops >= reinforcements_EnemiesDeployed)
			{
				Request_Reinforcements();
				requestedReinforcements = true;
			}
		}

		//define location of reinforcements
		if (deployedReinforcements == false && battle.gameState.reinforcementsData != null)
		{
			DeployReinforcements();
			deployedReinforcements = true;
		}

    }

    /// <summary>
    /// The battle keeps updating after it ends. One last live frame and the summary are queued
    /// once, and the queue keeps updating so they are sent on its timer.
    /// </summary>
    void Update_BattleEnded()
    {
        if (gamePaused == false)
        {
            battle.Update();
        }
        else
        {
            battle.gameState.ProcessAddAndRemoveLists();
        }

        //Send one last frame and the battle report
        if (!sentBattleSummary)
        {
            AddLiveBattleFrameMessageToQueue();
            SendBattleSummary();
        }

        if (messageQueue != null)
        {
            messageQueue.Update();
        }
    }

    /// <summary>
    /// A marker is queued and flushed at once when more than 60 * 4 = 240 updates have passed since
    /// the last one.
    /// </summary>
    void Update_AddLiveFrameToQueue()
    {
        if (messageQueue != null)
        {
            const int FRAMES_IN_BATTLE_TIMEOUT = 4;
            if ((battle.gameState.updateCount - lastLiveFrameSent) > 60 * (FRAMES_IN_BATTLE_TIMEOUT))
            {
                AddLiveBattleFrameMessageToQueue();
                messageQueue.Flush();
            }
        }
	}

	/// <summary>
	/// Recording updateCount restarts the spacing used by Update_AddLiveFrameToQueue.
	/// </summary>
	void AddLiveBattleFrameMessageToQueue()
	{
        if (messageQueue != null)
        {
			DEObjectData liveFrame = new DEObjectData();
			liveFrame.SetInt("liveBattleFrame", battle.gameState.updateCount);
			lastLiveFrameSent = battle.gameState.updateCount;
			messageQueue.Add(liveFrame);
        }
    }

	/// <summary>
	/// When a flushed batch held no liveBattleFrame marker, a new marker is added to the queue.
	/// </summary>
	void OnFlushMessageQueue (List<DEObjectData> messages)
	{
		if(messages != null)
		{
			bool found=false;
			for(int i=0; i<messages.Count; i++)
			{
				if (messages[i] != null && messages[i].ContainsKey("liveBattleFrame"))
				{
					found = true;
					break;
				}
			}

            if (found == false)
            {
                AddLiveBattleFrameMessageToQueue();
            }
		}
	}

    /// <summary>
    /// Builds the final summary from the attacker, the battle id and the skull range, stamps the
    /// last cycle and queues it. The flag is set even when the queue is null, so the summary is
    /// built only once.
    /// </summary>
    void SendBattleSummary()
    {
        if (sentBattleSummary == false)
        {
			DEBattleSummary battleSummary = battle.gameState.GetFinalBattleSummary(battle.gameState.attacker, battleId, minSkulls, maxSkulls);
			battleSummary.lastCycle = battle.currentCycle;
            DEObjectData message = new DEObjectData();
            message.SetData("battleSummary", battleSummary.ToData());
            
            if (messageQueue != null)
            {
                messageQueue.Add(message);
            }
            sentBattleSummary = true;
        }
    }
}
