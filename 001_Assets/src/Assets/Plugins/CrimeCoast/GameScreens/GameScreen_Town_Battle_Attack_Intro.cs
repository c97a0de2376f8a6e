/*
 * Runs a scripted tutorial battle on top of the attack screen: StartIntro requests the intro data
 * through the load screen, and OnActivate builds a DEBattle from the loaded target and attacker
 * worlds and fills a queue of IntroEvent steps. Each Update advances only the head of that queue,
 * dropping it once its Update reports finished, and returns to the home town screen when the queue
 * is empty. The steps come from four part builders that append in order, and many are IE_Delegate
 * closures that read the shared world, battle and UI state only when they run. Camera, input flags
 * and the end-battle button are set by those steps, and OnDeactivate disposes the battle and
 * restores map navigation.
 */
using System;


using System.Collections.Generic;

using Priralin;

using UnityEngine;



public class GameScreen_Town_Battle_Attack_Intro : GameScreen_Town_Battle_Attack

{

    /// <summary>
    /// Ordered list of intro steps, filled by InitIntroEvents during OnActivate. Update only
    /// touches events[0], so a step that never finishes holds back every later step.
    /// </summary>
    List<IntroEvent> events;
    
    

    /// <summary>
    /// Builds a server request with action "load_intro" and hands it to the load screen with the
    /// Town_Intro id, so the data this screen reads in OnActivate arrives through
    /// GameScreen_Load.loadedData.
    /// </summary>
    public static void StartIntro()

    {

        DEServerRequest _requestData = new DEServerRequest();

        _requestData.SetString("action", "load_intro");



        // Cleared before the load screen starts, so the flag is already set when this screen
        // activates.
        GameScreen_Town_Battle_Attack.displayNextButton = false;

        GameScreen_Load.Go(GameScreenId.Town_Intro, _requestData);

    }



    /// <summary>
    /// Expects GameScreen_Load.loadedData to hold "targetWorld" and "attackerWorld" entries, and
    /// clears loadedData once the battle is built, so it cannot run twice on one load.
    /// </summary>
    public override void OnActivate()

    {

        DefaultActivation();

        GameScreen_Town_Battle_Attack.messageQueue = null;

        currentFramesInput = new List<DEObjectData>();

        // battleMode is switched off in the target world data and written back before the DEBattle
        // is constructed, so the battle is created from the edited copy fetched again on the next
        // line.
        DEObjectData targetWorldData = GameScreen_Load.loadedData.GetData("targetWorld");

        targetWorldData.SetBool("battleMode", false);
        GameScreen_Load.loadedData.SetData("targetWorld", targetWorldData);

        // Input source for the battle: frameNumber is ignored and inputIndex indexes straight into
        // currentFramesInput, so with two queued inputs indexes 0 and 1 return them and index 2
        // returns null.
        Func<int, int, DEObjectData> getInput = (frameNumber, inputIndex) =>

        {

            if (inputIndex < currentFramesInput.Count)

            {

                return currentFramesInput[inputIndex];

            }

            else

            {

                return null;

            }

        };



        battle = new DEBattle(GameScreen_Load.loadedData.GetData("targetWorld"), GameScreen_Load.loadedData.GetData("attackerWorld"), getInput, null, null);

        world = battle.gameState;

        // Must stay after the DEBattle constructor, which is the last reader of the loaded data.
        GameScreen_Load.loadedData = null;



        // Collects every available attacker unit key that contains neither "sniper" nor
        // "forcesdeployer"; the loop below removes those keys, leaving only those two unit kinds
        // available during the intro.
        List<string> operationalSnipers = new List<string>();



        foreach (KeyValuePair<string, DEObjectQuantity> entry in battle.attackersAvailableUnits)

        {

            if (entry.Key.Contains("sniper") == false && entry.Key.Contains("forcesdeployer") == false)

            {

                operationalSnipers.Add(entry.Key);

            }

        }



        // Removal happens in a second loop rather than inside the foreach, because removing
        // entries while enumerating the same dictionary would throw.
        for (int i = 0; i < operationalSnipers.Count; i++)

        {

            battle.attackersAvailableUnits.Remove(operationalSnipers[i]);

        }



        uiGroupManager.Add(new UIGroup_BattleEndButton());

        uiGroupManager.Add(new UIGroup_SkipIntroButton());



        sentBattleSummary = false;

        timeToStartBattle = 9999999.0f;



        // Accepts only positions strictly inside a circle of radius 3 around (35, 43), compared by
        // squared distance against 9: (37, 43) gives 4 and passes, (38, 43) gives exactly 9 and
        // fails.
        world.customDeploymentFunc = (Vector2 pos) =>

        {

            return (pos - new Vector2(35.0f, 43.0f)).sqrMagnitude < 9.0f;

        };



        CreateDeployableAreaControl();



        InitIntroEvents();



        // A fade-in control is added to the safe area at the end of activation, after the intro
        // steps are queued.
        UIControl fadeIn = UISystem.CreateControl("intro_screenfade_in");

        Game.uiSafeArea.Add(fadeIn, true);



        Analytics.LogScreen("Intro");

    }



    /// <summary>
    /// Skips the whole frame, battle update included, while a "popUpWindow" control is shown,
    /// unless a "confirmRetreat" control is also present; with no pop-up, or with the retreat
    /// confirmation open, the frame runs.
    /// </summary>
    public override void Update()

    {

        UIControl_Container childControl = Game.uiSafeArea.FindControl<UIControl_Container>("popUpWindow");
        UIControl_Container childControl2 = Game.uiSafeArea.FindControl<UIControl_Container>("confirmRetreat");
        if(childControl==null || childControl2!=null)
        {

            if (world != null)

            {

                base.Update();



                // While paused, queued inputs are still handed to the battle and then cleared, so
                // input collected during a pause is consumed once rather than repeated next frame.
                if (gamePaused)

                {

                    battle.ProcessInputs();

                    currentFramesInput.Clear();

                }



                // Advances only the first pending step. A step that finishes is removed and the
                // next one starts on the following frame, not in this one.
                if (events != null && events.Count > 0)

                {

                    bool finished = events[0].Update();



                    if (finished)

                    {

                        events.RemoveAt(0);

                    }

                }

                else

                {

                    // Called on every frame once the queue is empty, including when events is
                    // null.
                    GameScreen_Town_Home.GoTo();

                }



                CheckEscapeKeyPressed();

            }
        }



    }



    /// <summary>
    /// Disposes and clears the battle, re-enables map navigation and hides the character overlay
    /// that intro steps may have left on screen, then clears the pause flag and the input list
    /// before the base deactivation.
    /// </summary>
    public override void OnDeactivate()

    {

        if (battle != null)

        {

            battle.Dispose();

            battle = null;

        }



        Input_MapNavigation.enabled = true;



        IntroEvent.HideCharacterOverlay();



        gamePaused = false;

        currentFramesInput = null;

        base.OnDeactivate();

    }



    /// <summary>
    /// Forces death on every living unit that has friendly set and is not a DEObject_Unit_Soldier;
    /// units whose tile holds a DEObject_Prison in the navigation grid are left alive.
    /// </summary>
    void KillAllGroundEnemies()

    {

        for (int i = 0; i < world.UnitCount(); i++)

        {

            DEObject_Unit enemy = world.GetUnitByIndex(i);



            if (enemy != null && enemy.friendly && enemy.hitPoints > 0 && !(enemy is DEObject_Unit_Soldier))

            {

                int tileIndex = Map.PositionToTileIndex(enemy.position2D);



                // IsValidTileIndex is checked first so that positions outside the map never index
                // navigationGrid.
                if (Map.IsValidTileIndex(tileIndex) && world.navigationGrid[tileIndex] is DEObject_Prison)

                {

                    continue;

                }



                enemy.ForceDead();

            }

        }

    }



    /// <summary>
    /// Forces death on every DEObject_Unit_Sniper that still has hit points; already dead snipers
    /// are not touched again.
    /// </summary>
    void KillAllSnipers()

    {

        for (int i = 0; i < world.UnitCount(); i++)

        {

            DEObject_Unit attacker = world.GetUnitByIndex(i);

            if (attacker is DEObject_Unit_Sniper && attacker.hitPoints > 0)

            {

                attacker.ForceDead();

            }

        }

    }



    /// <summary>
    /// Appends the opening cutscene: camera and audio setup, a demo cluster beacon, units placed in
    /// a house, the van and cop car chase, dialogue, and cleanup of every object this part spawned.
    /// </summary>
    void InitIntroEvents_Part1()

    {

        // Shared by the closures below: the first delegate adds each unit it creates here, and the
        // last delegate of this part removes them from the world.
        List<DEObject> coolUnits = new List<DEObject>();
        
        events.Add(new IE_AnalyticsFunnelEvent("intro", "step1", "Start"));

        events.Add(new IE_Wait(0.05f));

        // Locks map navigation and object selection, sets the opening camera, hides and disables
        // "battle_end_button", switches music and spawns the set dressing, all in one step.
        events.Add(new IE_Delegate(() =>

        {

            UIGroupState.allowUserMapNavigation = false;

            UIGroupState.allowUserObjectSelection = false;

            Map.zoomToTiles = 29.81f;

            Map.SetCameraWorldPos(new Vector2(23.9f, 48.0f));



            Game.uiSafeArea.FindControl<UIControl_Container>("battle_end_button").visible = false;

            Game.uiSafeArea.FindControl<UIControl_Container>("battle_end_button").FindControl<UIControl_Button>().enabled = false;



            AudioManager.StopAll();

            AudioManager.Play("music_home");



            float timer = 0;



            UIControl_Container onceUponATime = Game.uiSafeArea.CreateAndAddControl<UIControl_Container>("once_upon_a_time");

            onceUponATime.AddHandler(

                delegate (UIControl owner)

                {

                    // Adds one sixtieth per handler call, so the 3.0 limit is passed after about
                    // 181 calls, when the caption gets a four-second fade-out handler and the
                    // handler returns false.
                    timer += 0.016666668f;



                    if (timer > 3.0f)

                    {

                        owner.AddHandler<UIHandler_FadeOutSubtreeAndDie>().totalTime = 4.0f;

                        return false;

                    }



                    return true;

                }

            );



            {

                // A level 9 cluster bomb beacon at (5, 45) with demoMode set.
                DEObject_Unit_ClusterBombBeacon clusterBeacon = new DEObject_Unit_ClusterBombBeacon();

                clusterBeacon.level = 9;

                clusterBeacon.SetPosition(5.0f, 45.0f, 0.0f);

                clusterBeacon.demoMode = true;



                world.AddObject(clusterBeacon);



                // Picks the house with the largest y position; a later house replaces the current
                // choice only if its y is strictly greater, so on a tie the one with the lower
                // object index wins. With no house nothing is spawned.
                DEObject_House houseToBeAttacked = null;



                for (int i = 0; i < world.ObjectCount(); i++)

                {

                    DEObject_House house = world.GetObjectByIndex(i) as DEObject_House;



                    if (house != null)

                    {

                        if (houseToBeAttacked != null)

                        {

                            if (house.position2D.y <= houseToBeAttacked.position2D.y)

                            {

                                continue;

                            }

                        }



                        houseToBeAttacked = house;

                    }

                }



                if (houseToBeAttacked != null)

                {

                    // Creates a unit by type id, skips it if the factory does not return a
                    // DEObject_Unit, then adds it to the world, houses it in the chosen house,
                    // moves it to the house position and records it in coolUnits.
                    Action<string, int> createUnitInHouse =

                        (string objectTypeId, int level) =>

                    {

                        DEObject_Unit unit = DEObjectFactory.Create(objectTypeId) as DEObject_Unit;



                        if (unit != null)

                        {

                            unit.level = level;

                            world.AddObject(unit);

                            houseToBeAttacked.HouseUnit(unit, true);

                            unit.SetPosition(houseToBeAttacked.position3D);

                            coolUnits.Add(unit);

                        }

                    };



                    createUnitInHouse("wrecker", 6);

                    createUnitInHouse("wrecker", 1);

                    createUnitInHouse("medic", 6);

                    createUnitInHouse("medic", 4);

                    createUnitInHouse("sniper", 6);

                    createUnitInHouse("derHammer", 4);

                    createUnitInHouse("biker", 0);

                }

            }



            return true;

        }));



        events.Add(new IE_Camera(19.0f, new Vector2(10.5f, 31.5f), 16.0f));



        events.Add(new IE_Delegate(delegate ()

        {
            AudioManager.Play("music_battle");
            return true;
        }));



        events.Add(new IE_ShowCharacter(true, IntroEvent.COverlayAlignment.Top));



        events.Add(new IE_Delegate(delegate ()

        {

            AudioManager.Play("cop_siren_intro");

            return true;

        }));



        events.Add(new IE_ShowTalkBubbleI("intro_text_0", 4.0f));

        events.Add(new IE_HideCharacter());



        events.Add(new IE_AnalyticsFunnelEvent("intro", "step2", "Cop Siren Start"));



        // Shared by later steps: the van first drives here, and the cop car is later sent here and
        // checked against it.
        Vector2 vanWaypoint0 = new Vector2(9.5f, 35.5f);



        events.Add(new IE_Delegate(delegate ()

        {

            // State 7 is cast to UnitState_Vehicle_PursuePosition for both vehicles, so setting
            // its targetPosition and then switching to state 7 starts a drive to that point: the
            // van to vanWaypoint0 and the cop car to (24.5, 40.5).
            DEObject_Vehicle_CopCar copCar = world.RetrieveFirst<DEObject_Mansion>().DeployCopCar(1, new Vector2(4.5f, 4.5f));





            DEObject_Unit van = DEObjectFactory.Create<DEObject_Vehicle_Van>("forcesdeployer");

            van.level = 1;

            van.friendly = true;

            van.SetPosition(new Vector2(6.5f, 4.5f));

            world.AddObject(van);



            (van.stateMachine.GetState(7) as UnitState_Vehicle_PursuePosition).targetPosition = vanWaypoint0;

            van.SetState(7);



            (copCar.stateMachine.GetState(7) as UnitState_Vehicle_PursuePosition).targetPosition =
                new Vector2(24.5f, 40.5f);

            copCar.SetState(7);



            float timer = 0;



            // Handler on the safe area that waits about seven seconds of calls (420 increments of
            // one sixtieth) while a van exists, then plays the nitro sound, attaches a FollowVan
            // effect at the van and raises its pursue speed multiplier to 1.5.
            Game.uiSafeArea.AddHandler(new UIControlHandler_Delegate(

                delegate (UIControl owner)

                {

                    // Returns true without counting while the world is gone, so the handler does
                    // nothing after the screen clears its world.
                    if (world == null)

                    {

                        return true;

                    }



                    // The van is looked up again on every call, and the timer only advances while
                    // one exists in the world.
                    van = world.RetrieveFirst<DEObject_Vehicle_Van>();



                    if (van != null)

                    {

                        timer += 0.016666668f;



                        if (timer > 7.0f)

                        {

                            AudioManager.Play("intro_van_nitro");

                            GameObject gameObject = RenderObjectManager.Create3DEffect("Effects/IntroVanNitro", van.position3D);

                            FollowVan fv = gameObject.AddComponent<FollowVan>();

                            fv.van = van as DEObject_Vehicle_Van;

                            (van.stateMachine.GetState(7) as UnitState_Vehicle_PursuePosition).speedMultiplier = 1.5f;

                            return false;

                        }

                    }



                    return true;

                }, null, null)

            );



            return true;

        }));



        events.Add(new IE_TrackVan());



        // Sends the van to (9.9, 33.9) and the cop car to vanWaypoint0, which the van has just
        // left.
        events.Add(new IE_Delegate(delegate ()

        {

            DEObject_Unit van = world.RetrieveFirst<DEObject_Vehicle_Van>();

            DEObject_Vehicle_CopCar copCar = world.RetrieveFirst<DEObject_Vehicle_CopCar>();



            (van.stateMachine.GetState(7) as UnitState_Vehicle_PursuePosition).targetPosition =
                new Vector2(9.9f, 33.9f);

            van.SetState(7);

            RenderObjectManager.CreatePrefabEffect("Effects/VehicleMoveOffroad", van.position2D, 2.0f);



            (copCar.stateMachine.GetState(7) as UnitState_Vehicle_PursuePosition).targetPosition =
                vanWaypoint0;

            copCar.SetState(7);



            return true;

        }));



        events.Add(new IE_TrackVan());



        // The van's idle state timer is set very high, and the brake sound plays.
        events.Add(new IE_Delegate(delegate ()

        {

            DEObject_Unit van = world.RetrieveFirst<DEObject_Vehicle_Van>();

            (van.stateMachine.GetState(0) as UnitState_Vehicle_Idle).timer = 100000;



            AudioManager.Play("intro_van_break");



            return true;

        }));



        // Returns false while the cop car is farther than about 0.71 from vanWaypoint0 (squared
        // distance over 0.5); at (10.0, 35.5) the squared distance is 0.25, so it sends the car on
        // to (2.5, 9.5) and returns true.
        events.Add(new IE_Delegate(delegate ()

        {

            DEObject_Vehicle_CopCar copCar = world.RetrieveFirst<DEObject_Vehicle_CopCar>();

            if ((copCar.position2D - vanWaypoint0).sqrMagnitude > 0.5f)

            {

                return false;

            }



            (copCar.stateMachine.GetState(7) as UnitState_Vehicle_PursuePosition).targetPosition =
                new Vector2(2.5f, 9.5f);

            copCar.SetState(7);



            return true;

        }));



        events.Add(new IE_AnalyticsFunnelEvent("intro", "step3", "Van Stopped"));



        events.Add(new IE_Wait(4.5f));



        events.Add(new IE_ShowCharacter(true, IntroEvent.COverlayAlignment.Bottom));

        events.Add(new IE_ShowTalkBubbleI("intro_text_1", 5.0f));



        events.Add(new IE_Delegate(delegate ()

        {

            // The cop car is taken out of the world between the two talk bubbles.
            world.RetrieveFirst<DEObject_Vehicle_CopCar>().RemoveFromWorld();

            return true;

        }));



        events.Add(new IE_ShowTalkBubbleI("intro_text_2", 5.0f));

        events.Add(new IE_HideCharacter());



        events.Add(new IE_AnalyticsFunnelEvent("intro", "step4", "We Lost Tail!"));

        events.Add(new IE_Camera(8.35f, new Vector2(26.6f, 20.3f), 1.5f, 15.5f));



        events.Add(new IE_Delegate(delegate ()

        {

            // Runs after the camera move to (26.6, 20.3), so the van leaves the world off screen
            // of the earlier chase.
            world.RetrieveFirst<DEObject_Vehicle_Van>().RemoveFromWorld();

            return true;

        }));



        events.Add(new IE_ShowCharacter(true, IntroEvent.COverlayAlignment.Bottom));

        events.Add(new IE_ShowTalkBubbleI("intro_text_3", 5.0f));



        events.Add(new IE_AnalyticsFunnelEvent("intro", "step5", "Intro Text 3"));



        events.Add(new IE_HideCharacter());

        events.Add(new IE_Delegate(delegate ()

        {

            // Removes every unit the first delegate placed in the house, skipping null entries.
            for (int i = 0; coolUnits != null && i < coolUnits.Count; i++)

            {

                if (coolUnits[i] != null)

                {

                    coolUnits[i].RemoveFromWorld();

                }

            }



            return true;

        }));

    }



    /// <summary>
    /// Appends a dialogue and camera tour. The opening delegate re-applies the zoom and position of
    /// the last camera move of Part 1, so this part starts from that view even if earlier steps
    /// were cut short.
    /// </summary>
    void InitIntroEvents_Part2()

    {

        events.Add(new IE_Delegate(delegate ()

        {

            AudioManager.Play("music_battle");

            Map.zoomToTiles = 8.35f;

            Map.SetCameraWorldPos(new Vector2(26.6f, 20.3f));

            return true;

        }));



        events.Add(new IE_Wait(0.5f));



        events.Add(new IE_ShowCharacter(true, IntroEvent.COverlayAlignment.Bottom));

        events.Add(new IE_ShowTalkBubble("intro_text_4"));



        events.Add(new IE_AnalyticsFunnelEvent("intro", "step6", "Intro Text 4"));



        events.Add(new IE_Wait(0.5f));



        events.Add(new IE_Camera(9.56f, new Vector2(29.0f, 33.0f), 3.0f, 15.8f));

        events.Add(new IE_ShowTalkBubbleI("intro_text_5", 5.0f));

        events.Add(new IE_AnalyticsFunnelEvent("intro", "step7", "Intro Text 5"));

        events.Add(new IE_HideCharacter());



        events.Add(new IE_Wait(0.25f));



        // Camera target and zoom match the values Part 3 applies when it starts.
        events.Add(new IE_Camera(11.75f, new Vector2(34.8f, 38.7f), 0.4f, false));

        events.Add(new IE_ShowCharacter(true, IntroEvent.COverlayAlignment.Top));

        events.Add(new IE_ShowTalkBubbleI("intro_text_6", 5.0f));

        events.Add(new IE_HideCharacter());



        events.Add(new IE_AnalyticsFunnelEvent("intro", "step8", "Ended Part Intro 2"));

    }



    /// <summary>
    /// Appends the sniper tutorial: the game is paused, the player is guided to select and place
    /// snipers, the defensive structure is disabled and then re-enabled as the snipers' target, and
    /// the part ends when no sniper is alive.
    /// </summary>
    void InitIntroEvents_Part3()

    {

        events.Add(new IE_PauseGame());

        events.Add(new IE_Delegate(delegate ()

        {

            // Repeats the input lock, button hiding and camera from the end of Part 2.
            UIGroupState.allowUserMapNavigation = false;

            UIGroupState.allowUserObjectSelection = false;



            Game.uiSafeArea.FindControl<UIControl_Container>("battle_end_button").visible = false;

            Game.uiSafeArea.FindControl<UIControl_Container>("battle_end_button").FindControl<UIControl_Button>().enabled = false;



            Map.zoomToTiles = 11.75f;

            Map.SetCameraWorldPos(new Vector2(34.8f, 38.7f));



            return true;

        }));



        events.Add(new IE_Delegate(delegate ()

        {

            uiGroupManager.Add(new UIGroup_UserMessages());

            uiGroupManager.Add(new UIGroup_BattleUnitsPanel());

            return true;

        }));



        events.Add(new IE_AnalyticsFunnelEvent("intro", "step9", "Select Sniper Button"));



        events.Add(

            new IE_Delegate(delegate ()

        {

            // Returns the result of IndicateButton for the sniper bar directly, so the step ends
            // only once that call reports true.
            if (IntroEvent.IndicateButton("sniper_unitSelectionBar", "tutorialArrow_Down", 1))

            {

                return true;

            }



            return false;

        }));



        events.Add(

            new IE_Delegate(delegate ()

        {

            // Returns false until the first entry of the screen's selectedUnitType has
            // objectTypeId "sniper", then reports the "intro_text_6a" message and returns true.
            GameScreen_Town_Battle_Attack battleScreen = Game.currentScreen as GameScreen_Town_Battle_Attack;



            if (battleScreen.selectedUnitType != null && battleScreen.selectedUnitType.Peek() != null &&

                battleScreen.selectedUnitType.Peek().objectTypeId == "sniper")

            {

                UserMessages.ReportId("intro_text_6a");



                return true;

            }



            return false;

        }));



        events.Add(new IE_AnalyticsFunnelEvent("intro", "step10", "Selected Sniper Button"));



        events.Add(

            new IE_Delegate(delegate ()

        {



            // Both unit bar buttons are disabled once the sniper type is chosen, and the step
            // result is whatever StopIndicatingButton returns.
            UIControl_Container forcesDeployer = Game.uiSafeArea.FindControl<UIControl_Container>("forcesdeployer_unitSelectionBar");

            if (forcesDeployer != null)

            {

                forcesDeployer.FindControl<UIControl_Button>().enabled = false;

            }



            UIControl_Container sniper = Game.uiSafeArea.FindControl<UIControl_Container>("sniper_unitSelectionBar");

            if (sniper != null)

            {

                sniper.FindControl<UIControl_Button>().enabled = false;

            }



            return IntroEvent.StopIndicatingButton("sniper_unitSelectionBar", "tutorialArrow_Down", 1);

        }));





        // Polls deployment: on each call it scans all objects, prepares each sniper and disables
        // every shooting defensive structure, then decides whether to keep showing the placement
        // hand.
        events.Add(

            new IE_Delegate(delegate (){

                GameScreen_Town_Battle_Attack battleScreen = Game.currentScreen as GameScreen_Town_Battle_Attack;



                int snipers = 0;

                for (int i = 0; i < world.ObjectCount(); i++)

                {

                    DEObject_Unit_Sniper sniper = world.GetObjectByIndex(i) as DEObject_Unit_Sniper;

                    if (sniper != null)

                    {

                        snipers++;

                        // A sniper without a render object is updated twice before
                        // CreateRenderObject is called for it.
                        if (sniper.renderObject == null)

                        {

                            sniper.Update();

                            sniper.Update();

                            sniper.CreateRenderObject();

                        }



                        // Snipers in their pursue-distance state are stopped from falling back to
                        // a structure, so during this part they stay on their current target.
                        UnitState_Pursue_Distance distState = sniper.stateMachine.GetState((int)SelmebexGames.Base.StateID.PURSUE_DIST) as UnitState_Pursue_Distance;



                        if (distState != null)

                        {

                            distState.allowFallbackToStructure = false;

                        }

                    }



                    // Set on every poll, so structures stay disabled for as long as the player is
                    // still placing snipers.
                    DEObject_ShootingDefensiveStructure structure = world.GetObjectByIndex(i) as DEObject_ShootingDefensiveStructure;

                    if (structure != null)

                    {

                        structure.forceDisabled = true;

                    }

                }



                // Keeps waiting while fewer than 4 snipers exist and the selected unit type still
                // has a current count above zero: 3 snipers with a count of 1 return false, 4
                // snipers return true, and 2 snipers with a count of 0 also return true.
                if(snipers < 4 && battleScreen.selectedUnitType != null && battleScreen.selectedUnitType.current > 0)

                {

                    UIControl_Container _control = ((UIControl_Container)Map.mapRoot).FindControl<UIControl_Container>("tutorial_hand");



                    if (_control == null)

                    {

                        _control = UISystem.CreateControl<UIControl_Container>("tutorial_hand");

                        _control.MakeInfoUnique().size = "125,125";

                        _control.FindControl<UIControl_Sprite>().MakeInfoUnique().SetColor(new Color(1f,1f,1f,0.5f));

                        ((UIControl_Container)Map.mapRoot).Add(_control, true, -1);

                    }



                    

                    // The hand is moved to the same fixed map position on every poll, whether it
                    // was just created or already present.
                    _control.position = new Vector2(5068, 367);

                    

                    return false;

                }

                else

                {

                    UIControl_Container _control = ((UIControl_Container)Map.mapRoot).FindControl<UIControl_Container>("tutorial_hand");



                    if (_control != null)

                    {

                        _control.RemoveFromTree();

                    }

                }



                return true; })

            );



        events.Add(new IE_AnalyticsFunnelEvent("intro", "step11", "Deployed Snipers"));



        // Closes the unit panel, clears the selected type and turns battleMode on in the world
        // before the game resumes.
        events.Add(new IE_Delegate(delegate ()

        {

            uiGroupManager.RemoveFirst<UIGroup_BattleUnitsPanel>();

            selectedUnitType = null;

            world.battleMode = true;



            return true;

        }));



        events.Add(new IE_ResumeGame());



        events.Add(new IE_Wait(7.0f));



        events.Add(new IE_ShowCharacter(true, IntroEvent.COverlayAlignment.Bottom));



        events.Add(new IE_PauseGame());

        events.Add(new IE_ShowTalkBubbleI("intro_text_7", 8.0f));



        events.Add(new IE_ResumeGame());



        events.Add(new IE_HideCharacter());



        events.Add(new IE_Camera(10.5f, new Vector2(32.6f, 32.0f), 3.5f));



        // Lets the player move the map again and counts living units with friendly set; returns
        // true once at most 2 remain, for example 3 survivors keep waiting and 2 end the step.
        events.Add(

            new IE_Delegate(delegate ()

        {

            UIGroupState.allowUserMapNavigation = true;



            int totalSurvivors = 0;

            for (int i = 0; i < world.UnitCount(); i++)

            {

                DEObject_Unit unit = world.GetUnitByIndex(i);

                if (unit != null)

                {

                    if (unit.friendly && unit.hitPoints > 0)

                    {

                        totalSurvivors++;

                    }

                }

            }



            if (totalSurvivors <= 2)

            {

                return true;

            }



            return false;

        }, 3.0f));





        // Locks the map again and forces death on remaining ground units with
        // KillAllGroundEnemies, so the dialogue after this step always follows a cleared field.
        events.Add(new IE_Delegate(delegate ()

        {

            UIGroupState.allowUserMapNavigation = false;

            KillAllGroundEnemies();



            return true;

        }));



        events.Add(new IE_AnalyticsFunnelEvent("intro", "step12", "Part 3 All Enemies Dead"));



        events.Add(new IE_ShowCharacter(true, IntroEvent.COverlayAlignment.Top));



        events.Add(new IE_PauseGame());

        events.Add(new IE_ShowTalkBubbleI("intro_text_8", 8.0f));

        events.Add(new IE_ResumeGame());

        events.Add(new IE_HideCharacter());



        events.Add(new IE_Camera(10.31f, new Vector2(34.5f, 29.5f), 0.4f, false));



        // Re-enables the first shooting defensive structure and points every sniper that is not
        // already targeting it at it, switching them to the pursue-distance state.
        events.Add(new IE_Delegate(delegate ()

        {

            DEObject_ShootingDefensiveStructure structure = world.RetrieveFirst<DEObject_ShootingDefensiveStructure>();

            structure.forceDisabled = false;



            UIGroupState.allowUserMapNavigation = true;



            for (int i = 0; i < world.UnitCount(); i++)

            {

                DEObject_Unit_Sniper sniper = world.GetUnitByIndex(i) as DEObject_Unit_Sniper;



                if (sniper != null)

                {

                    if (sniper.targetObject != structure)

                    {

                        sniper.targetObject = structure;

                        sniper.stateMachine.SetState((int)SelmebexGames.Base.StateID.PURSUE_DIST);

                    }

                }

            }



            return true;

        }));



        // Returns false while any sniper has hit points left, true once every sniper is dead.
        events.Add(new IE_Delegate(delegate ()

        {

            for (int i = 0; i < world.UnitCount(); i++)

            {

                DEObject_Unit attacker = world.GetUnitByIndex(i);



                if (attacker is DEObject_Unit_Sniper && attacker.hitPoints > 0)

                {

                    return false;

                }

            }



            return true;

        }, 14.0f));



        // Forced kill after the wait, so the part finishes with no sniper alive.
        events.Add(new IE_Delegate(delegate ()

        {

            UIGroupState.allowUserMapNavigation = false;

            KillAllSnipers();

            return true;

        }));



        events.Add(new IE_AnalyticsFunnelEvent("intro", "step13", "Snipers are dead"));



        events.Add(new IE_Camera(12.55f, new Vector2(34.8f, 38.7f), 2.0f));



    }



    /// <summary>
    /// Appends the van tutorial: the player deploys a van, cops spawn once the bank drops under 90
    /// percent health, attackers are kept at half health until the bank is destroyed, the retreat
    /// button is taught, and the intro ends by tracking the van.
    /// </summary>
    void InitIntroEvents_Part4()

    {

        events.Add(new IE_PauseGame());



        events.Add(new IE_AnalyticsFunnelEvent("intro", "step14", "Start Intro Part 4"));
        

        events.Add(

            new IE_Delegate(delegate ()

        {

            // Repeats the final state of Part 3: structure disabled, camera at its last position,
            // snipers and ground units dead, battleMode on and user input locked.
            world.RetrieveFirst<DEObject_ShootingDefensiveStructure>().forceDisabled = true;



            Map.zoomToTiles = 12.55f;

            Map.SetCameraWorldPos(new Vector2(34.8f, 38.7f));



            KillAllSnipers();

            KillAllGroundEnemies();



            world.battleMode = true;

            UIGroupState.allowUserMapNavigation = false;

            UIGroupState.allowUserObjectSelection = false;



            return true;

        }));



        events.Add(new IE_Delegate(delegate ()

        {

            uiGroupManager.Add(new UIGroup_BattleUnitsPanel());

            return true;

        }));



        events.Add(new IE_ShowCharacter(true, IntroEvent.COverlayAlignment.Top));

        events.Add(new IE_ShowTalkBubble("intro_text_9"));



        events.Add(new IE_Wait(2.0f));



        events.Add(new IE_HideCharacter());



        events.Add(new IE_AnalyticsFunnelEvent("intro", "step15", "Select Van Wait"));





        events.Add(

            new IE_Delegate(delegate ()

        {

            // Returns the result of IndicateButton for the forces deployer bar, so the step ends
            // once that call reports true.
            if (IntroEvent.IndicateButton("forcesdeployer_unitSelectionBar", "tutorialArrow_Down", 1))

            {

                return true;

            }



            return false;

        }));



        events.Add(

            new IE_Delegate(delegate ()

        {

            GameScreen_Town_Battle_Attack battleScreen = Game.currentScreen as GameScreen_Town_Battle_Attack;



            // Returns false until the first selected unit type has objectTypeId "forcesdeployer",
            // then reports "intro_text_9".
            if (battleScreen.selectedUnitType != null && battleScreen.selectedUnitType.Peek() != null &&

                battleScreen.selectedUnitType.Peek().objectTypeId == "forcesdeployer")

            {

                UserMessages.ReportId("intro_text_9");

                return true;

            }



            return false;

        }));



        events.Add(new IE_AnalyticsFunnelEvent("intro", "step16", "Van Selected"));



        events.Add(

            new IE_Delegate(delegate ()

        {

            return IntroEvent.StopIndicatingButton("forcesdeployer_unitSelectionBar", "tutorialArrow_Down", 1);

        }));



        events.Add(

            new IE_Delegate(delegate ()
            {

                GameScreen_Town_Battle_Attack battleScreen = Game.currentScreen as GameScreen_Town_Battle_Attack;
                
        // Keeps waiting while no van exists in the world and the selected type still has a current
        // count above zero, showing the placement hand; once a van exists or the count reaches
        // zero it removes the hand and returns true.
        if (battleScreen.world.CountObjectsOfType<DEObject_Vehicle_Van>() < 1 && battleScreen.selectedUnitType != null && battleScreen.selectedUnitType.current > 0)
                {
                    UIControl_Container _control = ((UIControl_Container)Map.mapRoot).FindControl<UIControl_Container>("tutorial_hand");



                    if (_control == null)

                    {

                        _control = UISystem.CreateControl<UIControl_Container>("tutorial_hand");

                        _control.MakeInfoUnique().size = "125,125";

                        _control.FindControl<UIControl_Sprite>().MakeInfoUnique().SetColor(new Color(1f, 1f, 1f, 0.5f));

                        // Unlike the sniper step, the hand here has its
                        // UIHandler_TranslateTutorialHand handlers removed before it is added to
                        // the map.
                        _control.RemoveHandlersOfTypeRecursively<UIHandler_TranslateTutorialHand>();

                        ((UIControl_Container)Map.mapRoot).Add(_control, true, -1);

                    }





                    _control.position = new Vector2(5068, 367);



                    return false;

                }

                else

                {

                    UIControl_Container _control = ((UIControl_Container)Map.mapRoot).FindControl<UIControl_Container>("tutorial_hand");





                    if (_control != null)

                    {

                        _control.RemoveFromTree();

                    }

                }

                    return true;

            }

            )

            );



        events.Add(new IE_AnalyticsFunnelEvent("intro", "step17", "Van Deployed"));



        events.Add(new IE_Delegate(delegate ()

        {

            uiGroupManager.RemoveFirst<UIGroup_BattleUnitsPanel>();

            selectedUnitType = null;

            return true;

        }));



        events.Add(new IE_ResumeGame());



        events.Add(new IE_TrackVan());



        // Called on every poll, so the van and the other attackers keep their health topped up
        // until the bank threshold is crossed.
        events.Add(new IE_Delegate(delegate ()

        {

            KeepAttackersAlive();



            DEObject_Bank bank = world.RetrieveFirst<DEObject_Bank>();

            // Bank health as a fraction of its maximum: 850 of 1000 gives 0.85, below 0.9, so
            // three cop cars are deployed from the mansion, the siren plays and map navigation is
            // unlocked.
            float percentage = bank.hitPoints / bank.CalcMaxHitPoints();

            if (percentage < 0.9f)

            {

                DEObject_Mansion mansion = world.RetrieveFirst<DEObject_Mansion>();

                mansion.DeployCopCar(1, new Vector2(5.0f, 25.0f));

                mansion.DeployCopCar(1, new Vector2(44.0f, 25.0f));

                mansion.DeployCopCar(1, new Vector2(25.0f, 44.0f));



                AudioManager.Play("cop_siren_intro");

                

                UIGroupState.allowUserMapNavigation = true;



                return true;

            }





            return false;

        }));





        events.Add(new IE_AnalyticsFunnelEvent("intro", "step18", "Cops Spawned"));





        // Keeps attackers alive on each poll and returns true once the bank has no hit points
        // left.
        events.Add(new IE_Delegate(delegate ()

        {

            KeepAttackersAlive();

            DEObject_Bank bank = world.RetrieveFirst<DEObject_Bank>();

            return bank.hitPoints <= 0;

        }, 10.0f));





        events.Add(new IE_Delegate(delegate ()

        {

            // The FPS score is logged right after the bank falls.
            Analytics.LogFPSScore("performance", "introScore");

           return true;

        }));



        events.Add(new IE_AnalyticsFunnelEvent("intro", "step19", "Bank Destroyed"));



        events.Add(new IE_Wait(0.5f));





        events.Add(new IE_PauseGame());

         events.Add(new IE_ShowCharacter(true, IntroEvent.COverlayAlignment.Top));

        events.Add(new IE_ShowTalkBubbleI("intro_text_10", 5.0f));

        events.Add(new IE_HideCharacter());



        events.Add(



            new IE_Delegate(



                delegate ()



                {

                    Game.uiSafeArea.FindControl<UIControl_Container>("battle_end_button").visible = true;

                    Game.uiSafeArea.FindControl<UIControl_Container>("battle_end_button").FindControl<UIControl_Button>().enabled = true;



                    // If "popUpWindow" is open, the arrow moves from the end button to
                    // "confirm_button"; otherwise the end button is indicated and, when that call
                    // returns true, the retreat prompt is reported.
                    if (Game.uiSafeArea.FindControl<UIControl_Container>("popUpWindow") != null)

                    {

                        IntroEvent.StopIndicatingButton("battle_end_button", "tutorialArrow_Up");



                        IntroEvent.IndicateButton("confirm_button", "tutorialArrow_Up", -1);

                    }

                    else if (IntroEvent.IndicateButton("battle_end_button", "tutorialArrow_Up"))

                    {

                        UserMessages.Report(UIText.Get("press_button_to_retreat"));

                    }



                    // Hides and disables the end button again once the world reports a retreat has
                    // started, which ends the step.
                    if (world.retreatStarted)

                    {

                        Game.uiSafeArea.FindControl<UIControl_Container>("battle_end_button").FindControl<UIControl_Button>().enabled = false;

                        Game.uiSafeArea.FindControl<UIControl_Container>("battle_end_button").visible = false;

                        return true;

                    }



                    return false;

                }

            )

            );



        events.Add(new IE_AnalyticsFunnelEvent("intro", "step20", "In retreat mode"));

        events.Add(new IE_ResumeGame());



        // Returns false while any living unit without friendly set exists, vans excepted; on every
        // call it also puts soldiers that are fleeing or in rare-shoot-range back to idle and
        // restores the van's hit points.
        events.Add(

            new IE_Delegate(delegate ()

        {

            bool allDead = true;



            for (int i = 0; i < world.UnitCount(); i++)

            {

                DEObject_Unit unit = world.GetUnitByIndex(i);

                if (unit != null && unit.hitPoints > 0)

                {

                    if (!unit.friendly && !(unit is DEObject_Vehicle_Van))

                    {

                        allDead = false;

                    }

                }



                DEObject_Unit_Soldier soldier = world.GetUnitByIndex(i) as DEObject_Unit_Soldier;

                if (soldier != null && soldier.stateMachine != null)

                {

                    if(soldier.stateMachine.currentStateId== (int)SelmebexGames.Base.StateID.SOLDIER_FLEE ||

                        soldier.stateMachine.currentStateId == (int)SelmebexGames.Base.StateID.SOLDIER_RARE_SHOOT_RANGE)

                        { 

                    soldier.stateMachine.SetState((int)SelmebexGames.Base.StateID.IDLE);

                        }

                }

            }



            DEObject_Vehicle_Van van = world.RetrieveFirst<DEObject_Vehicle_Van>();

            van.RestoreHitpoints();



            // Once no such unit is left, every soldier is switched to the celebrate state before
            // the step returns true.
            if (allDead)

            {

                for (int i = 0; i < world.UnitCount(); i++)

                {

                    DEObject_Unit_Soldier soldier = world.GetUnitByIndex(i) as DEObject_Unit_Soldier;



                    if (soldier != null)

                    {

                        soldier.stateMachine.SetState((int)SelmebexGames.Base.StateID.CELEBRATE);

                    }

                }



                return true;

            }



            return false;

        }));





        events.Add(new IE_Wait(1.0f));



        // Locks the map and sets friendly on the van before the final tracking step.
        events.Add(new IE_Delegate(delegate ()

        {

            UIGroupState.allowUserMapNavigation = false;

            DEObject_Vehicle_Van mCPVan = world.RetrieveFirst<DEObject_Vehicle_Van>();

            mCPVan.friendly = true;

            return true;

        }));



        events.Add(new IE_AnalyticsFunnelEvent("intro", "step21", "Tracking Van"));



        // Tracking step with a 5.5 timeout; it is the last step, so after it the empty queue sends
        // Update to the home screen.
        IE_TrackVan followVan = new IE_TrackVan();
        followVan.timeout = 5.5f;

        events.Add(followVan);



        events.Add(new IE_AnalyticsFunnelEvent("intro", "step22", "Intro Ended!"));
        
        
    }



    /// <summary>
    /// Restores the van's hit points and raises every living unit without friendly set that is
    /// below half its maximum to exactly half, for example 80 of 200 becomes 100. Dead units stay
    /// dead.
    /// </summary>
    void KeepAttackersAlive()

    {

        DEObject_Vehicle_Van van = world.RetrieveFirst<DEObject_Vehicle_Van>();

        van.RestoreHitpoints();



        DEObject_Bank bank = world.RetrieveFirst<DEObject_Bank>();



        for (int i = 0; i < world.UnitCount(); i++)

        {

            DEObject_Unit attacker = world.GetUnitByIndex(i);



            if (attacker != null && attacker.friendly == false &&

                attacker.hitPoints < attacker.CalcMaxHitPoints() * 0.5f && attacker.hitPoints > 0)

            {

                // DEObject_Unit_DemExp units are left to drop below half once the bank is under
                // half its maximum; if no bank exists, this exception never applies.
                if(bank != null && bank.hitPoints < bank.CalcMaxHitPoints() /2 && attacker is DEObject_Unit_DemExp)

                {

                    continue;

                }



                attacker.SetHitpoints(attacker.CalcMaxHitPoints() * 0.5f);

            }

        }

    }



    /// <summary>
    /// Replaces any earlier queue with a new list, then appends the four parts in order, which is
    /// also the order they play in.
    /// </summary>
    void InitIntroEvents()

    {

        events = new List<IntroEvent>();



        InitIntroEvents_Part1();

        InitIntroEvents_Part2();

        InitIntroEvents_Part3();

        InitIntroEvents_Part4();

    }

}
