/*
 * Runs the scripted tutorial as a queue of step objects that the handler works through one at a
 * time. Each builder method appends a run of steps to the shared events list: waits, camera moves,
 * narrator bubbles, analytics funnel markers and delegate polls. AutoInit or
 * AutoInitSinglePlayerMission attaches a handler to the map root and picks which runs to append
 * from the home town's state at that moment. Update ticks only the head step each frame and drops
 * it once it reports completion, so a delegate that returns false holds the whole queue in place.
 * Steps coordinate through captured locals, the static UIGroupState switches and the live UI tree,
 * which they search by control id to place arrows and disable buttons.
 */
using Priralin;
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text;

/// <summary>
/// Instances are created only through Map.mapRoot.AddHandler in the static AutoInit methods. Their
/// queue is filled before the first Update and is private to each instance. The static fields below
/// are the only state that carries over from one handler to the next.
/// </summary>
public class UIHandler_TutorialController : Priralin.UIControlHandler
{
	// -----------------------------------------------------------------------------------------------------------------
    public static bool forceEarlyRushFinish = false;
	
	// -----------------------------------------------------------------------------------------------------------------
    // -----------------------------------------------------------------------------------------------------------------
	private List<IntroEvent> events;
	
	/// <summary>
	/// Static, so it outlives each handler. Once AutoInit has queued the referral tip, later
	/// AutoInit calls in the same run of the app skip it, even though each call creates a new
	/// handler.
	/// </summary>
	private static bool addedReferralTipWindowEvents;
	
	// -----------------------------------------------------------------------------------------------------------------
	public UIHandler_TutorialController()
	{
		// The list exists from construction so builders can append right after AddHandler returns.
		// OnRemove later sets it to null, after which Update returns false and Add logs an error
		// instead of appending.
		events = new List<IntroEvent>();
	}
	
	// -----------------------------------------------------------------------------------------------------------------
	private void AddPart1Events()
	{
		// This runs at build time, when AutoInit queues this section, not when the queue reaches
		// it. The objectives' stored keys are reset even if the player leaves before the first
		// step plays.
		Game.lastKnownHomeTown.objectives.ResetPlayerPrefsKeys();
		
		// Player has started tutorial.
		events.Add( new IE_Wait( 0.1f ) );
		// Funnel markers are ordinary steps, so each is sent only when the queue reaches it, that
		// is, after every step before it has finished.
		events.Add( new IE_AnalyticsFunnelEvent( "tutorial", "step1", "Tutorial Started" ) );
		
		// The lock is queued after the 0.1 s wait and the first funnel marker, so it takes effect
		// a moment after the tutorial starts.
		AddPrepareTutorialUIEvent();
		
		// Create vehicle with mafia.
        events.Add( new IE_Delegate( delegate()
        {
			// A one-shot step that stages the opening scene. It spawns the deploying van in battle
			// mode, loads three units into it and removes every unit already in the world that is
			// not in either jail state.
			DEGameState world = Game.lastKnownHomeTown;
			world.battleMode = true;

			DEObject_Vehicle_Van van = DEObjectFactory.Create<DEObject_Vehicle_Van>( "forcesdeployer" );
			world.AddObject( van );
			
			// The same point (25, 0) is used later as the cop car's deploy position, so both
			// scripted vehicles arrive from one spot.
			van.SetPosition( new Vector2( 25.0f, 0 ) );
			
			// HACK: This prevents the van from coming off-map.
	        van.friendly = false;
			
			// These three carried units are what the wait step further down counts. That step
			// holds until the van's carried list is empty.
			van.Enter( DEObjectFactory.Create<DEObject_Unit>( "thief" ) );
			van.Enter( DEObjectFactory.Create<DEObject_Unit>( "sniper" ) );
			van.Enter( DEObjectFactory.Create<DEObject_Unit>( "grenadier" ) );
			
			// Remove other units that are not in jail.
			for( int i = 0; i < world.UnitCount(); i++ )
			{
				// The van is compared directly so the clean-up loop never removes it. Units in
				// either jail state are kept.
				DEObject_Unit unit = world.GetUnitByIndex( i );
				if ( unit != null && unit != van && 
					 unit.stateMachine.currentStateId != (int)UnitState.AIState.InJail_Pooped &&
					 unit.stateMachine.currentStateId != (int)UnitState.AIState.InJail_SpecialWing ) 
				{
                	unit.RemoveFromWorld();
				}
			}
			
	        return true;
        } ) );

		// Give time for van animation to start.
		events.Add( new IE_Wait( 0.1f ) );

        // This runs after the 0.1 s wait, on a van that is now in the world. It fetches the van
        // again because the spawning delegate's local is not visible here. Setting friendly to
        // true is what starts the unloading.
        events.Add( new IE_Delegate( delegate()
        {
			DEGameState world = Game.lastKnownHomeTown;
			world.battleMode = true;
	
			// Mark as friendly. This will cause it to exit and deploy its units.
			DEObject_Vehicle_Van van = world.RetrieveFirst<DEObject_Vehicle_Van>();
	        van.friendly = true;
			
	        return true;
        } ) );

        // Snaps the camera to zoom 40 at the town focus, then eases it to 23 over 5 s. Camera
        // break is passed as false for this first zoom.
        AddCameraZoomEvents( 5.0f /*zoomInSeconds*/, false, 40 /*initial*/, 23.0f /*final*/ );
		
        // Polls every tick. It first gives a house to any unit that has stepped out, then finishes
        // only when the van carries no units. With three loaded, for example, it holds until the
        // third has left.
        events.Add( new IE_Delegate( delegate()
        {
			AssignHouseToAllUnjailedUnits();

			DEObject_Vehicle_Van van = Game.lastKnownHomeTown.RetrieveFirst<DEObject_Vehicle_Van>();
			if ( van.carriedUnits.Count > 0 ) 
			{
				// Still have units left. Don't go to next event yet.			
				return false;
			}

			// All units have left the van and have been assigned a house. Go to next event.
	        return true;
        } ) );
		
		events.Add( new IE_AnalyticsFunnelEvent( "tutorial", "step2", "All units down from van" ) );
		
		// Tell units to go to their house.
		events.Add( new IE_Wait( 0.5f ) );
		
        // Once the van is empty, it is put into its leave state. A final house pass catches any
        // unit still without a house on this tick.
        events.Add( new IE_Delegate( delegate()
        {
			DEObject_Vehicle_Van van = Game.lastKnownHomeTown.RetrieveFirst<DEObject_Vehicle_Van>();
			van.SetState( (int)UnitState.AIState.Van_Leave );
			
			AssignHouseToAllUnjailedUnits();
	        return true;
        } ) );
		
		
		// Speak.
		events.Add( new IE_Wait( 0.5f ) );
		// Narrator pattern used throughout: show the overlay aligned to the top, show a bubble by
		// text id with the given duration, then hide the overlay. Each part is its own step, so
		// later steps wait for the bubble step to finish.
		events.Add( new IE_ShowCharacter( true, IntroEvent.COverlayAlignment.Top ) );
		events.Add( new IE_Wait( 0.5f ) );
		events.Add( new IE_ShowTalkBubbleI( "tutorial_0", 10.0f, false ) );
		events.Add( new IE_HideCharacter() );
		
		// Zoom on units.
		events.Add( new IE_Camera( 12.0f /*at*/, new Vector2( 25.5f, 21.5f ) /*focus*/, 1.25f /*duration*/, true, false ) );

		// Speak.
		events.Add( new IE_ShowCharacter( true, IntroEvent.COverlayAlignment.Top ) );
		events.Add( new IE_ShowTalkBubbleI( "tutorial_1", 10.0f, false ) );
		events.Add( new IE_HideCharacter() );
		events.Add( new IE_Wait( 1.0f ) );

		
		// Captured by the step below and kept across its ticks. DisableInfoButtonsRecursively sets
		// it once it has disabled at least one info button. The message branch below clears it, so
		// the next tick runs the disabling pass again.
		bool disabledInfoButtons = false;
		// Holds until any law office exists in the home town. Each tick it reopens map navigation,
		// leaves battle mode, points at the law office entry and, while no user message is queued,
		// at the build button too.
		events.Add( new IE_Delegate( delegate()
        {
			UIGroupState.allowUserMapNavigation = true;
			Game.lastKnownHomeTown.battleMode = false;

			// Disable normal store to discourage users from buying real MONEY.
			DisableInfoButtonsRecursively( Game.uiSafeArea, ref disabledInfoButtons );

			// Indicate this button.
			IntroEvent.IndicateButton( "lawOffice_Button", "tutorialArrow_Down" );

			// Allow building menu to show like normal.
			UIGroupState.allowRightPanel = Input_StructureMovement.GetMovingStructures().Count == 0;
			// Another structure's selection is cleared. A selected law office is left alone, so
			// the player keeps it while placing it.
			if ( Input_StructureMovement.GetSelectedStructures().Count > 0 && !( Input_StructureMovement.GetSelectedStructures()[ 0 ] is DEObject_LawOffice ) )
			{
				Input_StructureMovement.SelectStructure( null, false );
			}
			
			// tutorial_2 is reported only while the user-message group holds no messages and
			// IndicateButton reports true for the build button. It is never raised on top of
			// another message.
			if ( ((GameScreen_Town)Game.currentScreen).GetUIGroupManager().GetFirst<UIGroup_UserMessages>().countMessages == 0 &&
				 IntroEvent.IndicateButton( "buildButton", "tutorialArrow_Right" ) )
			{
				disabledInfoButtons = false;
				
				UserMessages.ReportId( "tutorial_2" );
			}

            // The step finishes as soon as a law office object exists. The next steps then deal
            // with it while it is still upgrading.
            return Game.lastKnownHomeTown.RetrieveFirst<DEObject_LawOffice>() != null;
        } ) );
		
		events.Add( new IE_AnalyticsFunnelEvent( "tutorial", "step3", "started building law office" ) );
		
		events.Add( new IE_Delegate( delegate()
        {
			// A one-shot step that closes the building menu once the law office is down, so the
			// menu stays shut during the dialog that follows.
			UIGroupState.allowRightPanel = false;
            return true;
        } ) );

		// Speak.
		events.Add( new IE_Wait( 0.5f ) );
		// Clears any popups and pending structure actions before the narrator speaks, so the
		// bubble appears over a settled screen.
		events.Add( new IE_CloseAllPopUps() );
		events.Add( new IE_CancelAllStructureActions() );

		events.Add( new IE_ShowCharacter( true, IntroEvent.COverlayAlignment.Top ) );
		events.Add( new IE_ShowTalkBubbleI( "tutorial_3", 8.0f, false ) );
		events.Add( new IE_HideCharacter() );

        // Holds until the law office stops upgrading. EnsureBuildingIsSelected reselects it on
        // every tick, so a tap elsewhere on the map does not leave the finish-now arrow without
        // its building.
        events.Add( new IE_Delegate( delegate()
        {
			DEObject_LawOffice lawOffice = EnsureBuildingIsSelected<DEObject_LawOffice>();
			
			// Indicate the finish now button.
			IntroEvent.IndicateButton( "finishNowButton", "tutorialArrow_Down" );

			if ( lawOffice != null ) 
			{
				// When forceEarlyRushFinish is set, the finish message is sent by itself once less
				// than 30 s of the upgrade remain, for example with 0:29 left. It is sent again on
				// each tick while that stays true.
				if ( forceEarlyRushFinish && lawOffice.upgrading && lawOffice.timeLeftToUpgrade < new TimeSpan( 0, 0, 30 ) ) 
				{
					UIButtonClickHandler_FinishUpgradeNow.SendFinishUpgradeMessage( lawOffice.id );
				}

				// Completion depends only on upgrading turning false, however the upgrade ended.
				// The player's structure selection is cleared on that same tick.
				if ( !lawOffice.upgrading ) 
				{
					// Deselect the structure the player has just built.
					Input_StructureMovement.SelectStructure( null, false );
					return true;
				}
			}
			
			return false;
        } ) );

		// Update funnel.
        events.Add( new IE_AnalyticsFunnelEvent( "tutorial", "step4", "used gold for the first time" ) );
	}

	// -----------------------------------------------------------------------------------------------------------------
	private void AddBailUnitsEvents()
	{
		// Starts from a clean state: popups closed, structure actions cancelled and all buildings
		// connected, before the tutorial UI lock.
		events.Add( new IE_Wait( 0.1f ) );
		events.Add( new IE_CloseAllPopUps() );
		events.Add( new IE_CancelAllStructureActions() );
        events.Add( new IE_EnsureAllBuildingsConnected() );

		AddPrepareTutorialUIEvent();

		events.Add( new IE_Wait( 1.0f ) );

		// The world is updated at build time so that the law office lookup and unit count just
		// below reflect its current contents.
		Game.lastKnownHomeTown.Update();
		DEObject_LawOffice lawOffice = Game.lastKnownHomeTown.RetrieveFirst<DEObject_LawOffice>();
		// The bail section is queued unless a law office exists and at least 11 units of that type
		// are present. With no law office it is queued even if the count is already met.
		if ( lawOffice == null || Game.lastKnownHomeTown.CountObjectsOfType<DEObject_Unit_DerHammer>() < 11 )
		{
			events.Add( new IE_ShowCharacter( true, IntroEvent.COverlayAlignment.Top ) );
			events.Add( new IE_ShowTalkBubbleI( "tutorial_4", 8.0f, false ) );
			events.Add( new IE_HideCharacter() );

			events.Add( new IE_AnalyticsFunnelEvent( "tutorial", "step5", "tutorial 4 text" ) );
			
			// Captured by both delegates below. Once one of them has disabled the info buttons,
			// the other skips the pass as well.
			bool disabledInfoButtons = false;
			// Holds until the training popup is open and the units plus those queued for training
			// reach 11. Until then it points at the law office's train button and, inside the
			// popup, at the unit's train button.
			events.Add( new IE_Delegate( delegate()
	        {
				DEObject_LawOffice lawOffice2 = EnsureBuildingIsSelected<DEObject_LawOffice>();

				// Indicate bail unit button.
				bool buttonsV = IntroEvent.IndicateButton( "trainButton", "tutorialArrow_Down" );
				if ( buttonsV ) 
				{
					UserMessages.ReportId( "tutorial_5" );
				}

				if ( lawOffice2 != null && ((Priralin.UIControl_Container)Game.uiSafeArea).FindControl<Priralin.UIControl_Container>( "popUpWindow", true ) != null ) 
				{
					// Queued units count toward the target. For example, 6 present and 5 in the
					// training queue gives 11, which ends the step even though the 5 are not
					// trained yet.
					int unitCount = Game.lastKnownHomeTown.CountObjectsOfType<DEObject_Unit_DerHammer>() + lawOffice2.trainingQueueSize;
					if ( unitCount < 11 )
					{
						DisableInfoButtonsRecursively( Game.uiSafeArea, ref disabledInfoButtons );
						if ( IntroEvent.IndicateButton( "derHammer_TrainButton", "tutorialArrow_Down" ) ) 
						{
							UserMessages.ReportId( "tap_and_hold_to_bail" );
						}
					}
					else
					{
						return true;
					}
				}
				
				return false;
	        } ) );

			// Delete indicator after bailing is completed.
			AddSingle( delegate()
	        {
				// A one-shot step that removes the train-button arrow once enough units are
				// queued, before the narrator asks the player to rush them.
				IntroEvent.StopIndicatingButton( "derHammer_TrainButton", "tutorialArrow_Down", -1, true );
	        } );

			events.Add( new IE_AnalyticsFunnelEvent( "tutorial", "step6", "trained units" ) );
			
			// Speak. Tell player to rush finish.
			events.Add( new IE_ShowCharacter( true, IntroEvent.COverlayAlignment.Top ) );
			events.Add( new IE_ShowTalkBubbleI( "tutorial_6", 8.0f, true ) );
			events.Add( new IE_HideCharacter() );
			
			// Each tick it switches the arrow between confirm (while a confirm_button control
			// exists) and finish-now (otherwise). It finishes only when 11 units actually exist,
			// not merely queued. Then it clears the selection, turns off the train window flag and
			// closes all popups.
			Add( delegate()
	        {
				DisableInfoButtonsRecursively( Game.uiSafeArea, ref disabledInfoButtons );
				
				// Indicate confirm train vs finish now buttons.
				Priralin.UIControl_Container confirmTrainButton = ((Priralin.UIControl_Container)Game.uiSafeArea).FindControl<Priralin.UIControl_Container>( "confirm_button", true );
				if ( confirmTrainButton != null ) 
				{
					// We are confirming a train.
					IntroEvent.StopIndicatingButton( "finish_now_button", "tutorialArrow_Down", -1, false );
					IntroEvent.IndicateButton( "confirm_button", "tutorialArrow_Down" );
				}
				else
				{
					// Player is presumably finishing now (maybe a confirm is on its way?).
					IntroEvent.StopIndicatingButton( "confirm_button", "tutorialArrow_Down", -1, false );
					IntroEvent.IndicateButton( "finish_now_button", "tutorialArrow_Down" );
				}
				
				// This counts live units only, so with 11 queued but 8 trained the player is still
				// pointed at confirm or finish-now.
				if ( Game.lastKnownHomeTown.CountObjectsOfType<DEObject_Unit_DerHammer>() >= 11 ) 
				{
					Input_StructureMovement.SelectStructure( null, false );
					UIGroupState.trainWindow = false;
					PopupWindows.CloseAllPopUpWindows();
					return true;
				}
				
				return false;
	        } );
	
			// Update funnel.
	        events.Add( new IE_AnalyticsFunnelEvent( "tutorial", "step7", "rush finished units" ) );
		}
	}

	// -----------------------------------------------------------------------------------------------------------------
	private void AddFirstRaidEvents()
	{
		// Lead-in to the first raid: a short wait, the UI lock, a 1 s pause and the narrator, then
		// the step that steers the player to the mission.
		events.Add( new IE_Wait( 0.1f ) );
		
		// Prepare tutorial and camera.
		AddPrepareTutorialUIEvent();


		// Speak.
		events.Add( new IE_Wait( 1.0f ) );
		events.Add( new IE_ShowCharacter( true, IntroEvent.COverlayAlignment.Top ) );
		events.Add( new IE_ShowTalkBubbleI( "tutorial_7", 8.0f, false ) );
		events.Add( new IE_HideCharacter() );
		
		// Update funnel.
        events.Add( new IE_AnalyticsFunnelEvent( "tutorial", "step8", "opened crime coast map" ) );
		
		// This step never reports completion, so it keeps steering the player for as long as this
		// handler runs. Each tick it opens map navigation and the left panel, closes the right
		// panel, clears any selection and moves the arrows along the raid path.
		events.Add( new IE_Delegate( delegate()
        {
			UIGroupState.allowUserMapNavigation = true;
			UIGroupState.allowLeftPanel = true;
			UIGroupState.allowRightPanel = false;
			if ( Input_StructureMovement.GetSelectedStructures().Count > 0 )
			{
				Input_StructureMovement.SelectStructure( null, false );
			}

			// Indicate Raid button.
			if ( IntroEvent.IndicateButton( "raidButton", "tutorialArrow_Left" ) ) 
			{
				UserMessages.ReportId( "tutorial_8" );
			}
			
			// The first button inside sps_raid_button is disabled, and the sps_map pane's movement
			// is set to UIAxis.invalid. The map cannot be scrolled away from the arrowed spot.
			Priralin.UIControl_Container raidButton = ((Priralin.UIControl_Container)Game.uiSafeArea).FindControl<Priralin.UIControl_Container>( "sps_raid_button", true );
			if ( raidButton != null )
			{
				raidButton.FindControl<Priralin.UIControl_Button>( true ).enabled = false;
			}

			Priralin.UIControl_ScrollPane sps = ((Priralin.UIControl_Container)Game.uiSafeArea).FindControl<Priralin.UIControl_ScrollPane>( "sps_map", true );
			if ( sps != null )
			{
				sps.scrollPaneState.allowedMovement = UIAxis.invalid;
			}
			
	    	
            // Arrow order: both arrows are cleared while a transition screen exists. Once the
            // attack button exists, the arrow moves from the placeholder to it. Otherwise it
            // points at the placeholder.
            if ( ((Priralin.UIControl_Container)Game.uiSafeArea).FindControl<Priralin.UIControl_Container>( "transitionScreen", true ) != null )
			{
                IntroEvent.StopIndicatingButton( "tutorialArrowPlace", "tutorialArrow_Down", -1, false );
                IntroEvent.StopIndicatingButton( "singlePlayerAttackButton", "tutorialArrow_Left", -1, false );
			}
            else if ( ((Priralin.UIControl_Container)Game.uiSafeArea).FindControl<Priralin.UIControl_Container>( "singlePlayerAttackButton", true ) != null ) 
			{
                IntroEvent.StopIndicatingButton( "tutorialArrowPlace", "tutorialArrow_Down", -1, false );
                IntroEvent.IndicateButton( "singlePlayerAttackButton", "tutorialArrow_Left" );
            }
			else
            {
                IntroEvent.IndicateButton( "tutorialArrowPlace", "tutorialArrow_Down" );
            }
			
            return false;
        } ) );


		// Update funnel.
        events.Add( new IE_AnalyticsFunnelEvent( "tutorial", "step9", "selected single player mission" ) );
	}
    // -----------------------------------------------------------------------------------------------------------------
	private void AddSinglePlayerTutorialMissionEvents()
	{
	    // Update funnel.
	    events.Add( new IE_AnalyticsFunnelEvent( "tutorial", "step10", "started first single player mission" ) );

        // Camera zoom.
        AddCameraZoomEvents( 1.0f, true );
		
        // Speak.
		AddSingle( delegate()
        {
			// Raised once, right after the 1 s zoom, as a plain user message with no narrator
			// overlay.
			UserMessages.ReportId( "tutorial_9" );
        } );
		
		Add( delegate()
        {
			// Repeats until IndicateButton reports true for the unit selection bar. The extra
			// argument 1 is passed straight through to IndicateButton.
			if ( IntroEvent.IndicateButton( "derHammer_unitSelectionBar", "tutorialArrow_Down", 1 ) )
			{
				return true;
			}
			return false;
        } );
		
		Add( delegate()
        {
			// Finishes and raises tutorial_10 once the attack screen's selected unit type peeks as
			// a derHammer entry. Any other selection keeps it waiting.
			GameScreen_Town_Battle_Attack screen = Game.currentScreen as GameScreen_Town_Battle_Attack;
			if ( screen.selectedUnitType != null && 
				 screen.selectedUnitType.Peek() != null &&
				 screen.selectedUnitType.Peek().objectTypeId == "derHammer" )
			{
				UserMessages.ReportId( "tutorial_10" );
				return true;
			}
			return false;
        } );
		
	    // User selected der_hammer.
		events.Add( new IE_AnalyticsFunnelEvent( "tutorial", "step11", "selected unit type" ) );
		
		Add( delegate()
        {
			// The return value of StopIndicatingButton decides completion, so this step repeats
			// until the arrow removal reports true.
			return IntroEvent.StopIndicatingButton( "derHammer_unitSelectionBar", "tutorialArrow_Down", 1, false );
        } );
		
		// While fewer than 4 grenadiers are in the world and units of the selected type remain to
		// deploy, a half-transparent hand is kept on the map root at (3000, -250). It is created
		// on the first such tick and found by id afterwards. When either condition fails, the hand
		// is removed and the step finishes. A fourth grenadier or an empty selection ends it, for
		// example.
		Add( delegate()
        {
			GameScreen_Town_Battle_Attack screen = Game.currentScreen as GameScreen_Town_Battle_Attack;
			if ( screen.world.CountObjectsOfType<DEObject_Unit_Grenadier>() < 4 &&
				 screen.selectedUnitType != null && 
				 screen.selectedUnitType.current > 0 ) 
			{
				Priralin.UIControl_Container tutorialHand = ((Priralin.UIControl_Container)Map.mapRoot).FindControl<Priralin.UIControl_Container>( "tutorial_hand", true );
				if ( tutorialHand == null ) 
				{
					tutorialHand = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>( "tutorial_hand" );
					tutorialHand.MakeInfoUnique().size = "125,125";
					tutorialHand.FindControl<Priralin.UIControl_Sprite>( true ).MakeInfoUnique().SetColor( new Color( 1.0f, 1.0f, 1.0f, 0.5f ) );
					
					((Priralin.UIControl_Container)Map.mapRoot).Add( tutorialHand );
				}
				
	            // The position is written on every tick, not only at creation.
	            tutorialHand.position = new Vector2( 3000, -250 );
				return false;
			}
			else
			{
				Priralin.UIControl_Container tutorialHand = ((Priralin.UIControl_Container)Map.mapRoot).FindControl<Priralin.UIControl_Container>( "tutorial_hand", true );
				if ( tutorialHand != null ) 
				{
					tutorialHand.RemoveFromTree();
				}
			}
			
			return true;
        } );

	    // Update funnel.
		events.Add( new IE_AnalyticsFunnelEvent( "tutorial", "step12", "deployed units" ) );
	}
	
	// -----------------------------------------------------------------------------------------------------------------
	private void AddBuildCannonEvents()
	{
		events.Add( new IE_Wait( 0.1f ) );

        // Prepare tutorial and camera.
		AddPrepareTutorialUIEvent();

        events.Add( new IE_CloseAllPopUps() );
		events.Add( new IE_CancelAllStructureActions() );
		events.Add( new IE_EnsureAllBuildingsConnected() );

		events.Add( new IE_Wait( 1.0f ) );



        // Wait until user exits pop-up.
        Add( delegate()
        {
			// Holds while any popUpWindow control exists in the safe area, so the narrator does
			// not start over a window the player still has open.
			if ( ((Priralin.UIControl_Container)Game.uiSafeArea).FindControl<Priralin.UIControl_Container>( "popUpWindow", true ) != null ) 
			{
				return false;
			}
			
			return true;
        } );
		

		// Make sure player didn't rush the navigate away to build more structures.
		Add( delegate()
        {
			// Clears the selection before the narrator speaks. The same call runs again after the
			// dialog, because the player can tap structures while the bubble is up.
			Input_StructureMovement.SelectStructure( null, false );

            return true;
        } );

        // Speak.
        events.Add( new IE_ShowCharacter( true, IntroEvent.COverlayAlignment.Top ) );
        events.Add( new IE_ShowTalkBubbleI( "tutorial_11", 10.0f, false ) );
        events.Add( new IE_HideCharacter() );
		
		// This second deselect runs after the bubble closes, just before waiting for the objective
		// notification.
		Add( delegate()
        {
			// Force again in case player touched the map during dialog.
			Input_StructureMovement.SelectStructure( null, false );

            return true;
        } );

		// The objective notification wait and the 1 s pause come before the funnel marker and the
		// cannon prompt.
		events.Add( new IE_WaitForObjectiveNotification() );

		events.Add( new IE_Wait( 1.0f ) );

		// Update funnel.
        events.Add( new IE_AnalyticsFunnelEvent( "tutorial", "step13", "wait to start building cannon" ) );


		// Indicate cannon structure market.
		Add( delegate()
        {
			// Finishes as soon as any cannon exists. While the first moving structure is a cannon,
			// the building menu is closed and map navigation is allowed for placement. Otherwise
			// the menu is open, the map locked, and the arrow moves from the build button to the
			// defensive tab and then to the cannon entry once it appears.
			UIGroupState.allowLeftPanel = false;
			Game.lastKnownHomeTown.battleMode = false;

			// If player already built a cannon, we are done here.			
			if ( Game.lastKnownHomeTown.HasObjectsOfType<DEObject_Cannon>() ) 
			{
				return true;
			}
			
			if ( Input_StructureMovement.GetMovingStructures().Count > 0 && Input_StructureMovement.GetMovingStructures()[ 0 ] is DEObject_Cannon ) 
			{
                UIGroupState.allowRightPanel = false;
				UIGroupState.allowUserMapNavigation = true;
			}
			else
			{
				UIGroupState.allowRightPanel = true;
				UIGroupState.allowUserMapNavigation = false;
				
				if ( ((GameScreen_Town)Game.currentScreen).GetUIGroupManager().GetFirst<UIGroup_UserMessages>().countMessages == 0 ) 
				{
					IntroEvent.IndicateButton( "buildButton", "tutorialArrow_Right" );

					// Disable normal store to discourage users from buying real MONEY.
					bool disabledInfoButtons = false;	
					
					// A fresh false flag each tick means the disabling pass runs on every tick of
					// this step, not just once.
					DisableInfoButtonsRecursively( Game.uiSafeArea, ref disabledInfoButtons );
					
					if ( ((Priralin.UIControl_Container)Game.uiSafeArea).FindControl<Priralin.UIControl_Container>( "cannon_Button", true ) == null ) 
					{
						IntroEvent.IndicateButton( "defensiveTabButton", "tutorialArrow_Down" );
					}
					else
					{
						// Once the cannon entry exists, the tab arrow is removed before the entry
						// itself is indicated.
						IntroEvent.StopIndicatingButton( "defensiveTabButton", "tutorialArrow_Down", 10, false );
						IntroEvent.IndicateButton( "cannon_Button", "tutorialArrow_Down" );
					}
				}
			}
			
			return false;
        } );
		
        // Update funnel.
        events.Add( new IE_AnalyticsFunnelEvent( "tutorial", "step14", "building cannon" ) );

		// Speak.
        events.Add( new IE_ShowCharacter( true, IntroEvent.COverlayAlignment.Top ) );
        events.Add( new IE_ShowTalkBubbleI( "tutorial_13", 10.0f, false ) );
        events.Add( new IE_HideCharacter() );


		// Indicate the finish now button.
        Add( delegate()
        {
			// Same finish-now pattern as the law office: keep the cannon selected, optionally
			// force the rush under 30 s left, and finish when it stops upgrading. This version
			// also switches the options bar on each tick.
			DEObject_Cannon cannon = EnsureBuildingIsSelected<DEObject_Cannon>();

			UIGroupState.allowOptionsBar = true;
			
			// Indicate the finish now button.
			IntroEvent.IndicateButton( "finishNowButton", "tutorialArrow_Down" );

			if ( cannon != null ) 
			{
				if ( forceEarlyRushFinish && cannon.upgrading && cannon.timeLeftToUpgrade < new TimeSpan( 0, 0, 30 ) ) 
				{
					UIButtonClickHandler_FinishUpgradeNow.SendFinishUpgradeMessage( cannon.id );
				}

				if ( !cannon.upgrading ) 
				{
					// Deselect the structure the player has just built.
					Input_StructureMovement.SelectStructure( null, false );
					return true;
				}
			}
			
			return false;
        } );

		Add( delegate()
        {
			// Locks map navigation again after the cannon is finished, before waiting for the
			// reward notification.
			UIGroupState.allowUserMapNavigation = false;
			return true;
        } );

		// Waits for the quick objective notification, giving up after 5 s if it never appears.
		AddWaitQuickObjectiveCompleteNotificationEvent();

        // Update funnel.
        events.Add( new IE_AnalyticsFunnelEvent( "tutorial", "step15", "spent gold to rush finish cannon" ) );
	}

	// -----------------------------------------------------------------------------------------------------------------
	private void AddUpgradeMansionEvents()
	{
		// Update funnel.
        events.Add( new IE_AnalyticsFunnelEvent( "tutorial", "step16", "upgrade mansion section started" ) );

		events.Add( new IE_Wait( 0.1f ) );

        // Prepare tutorial and camera.
		AddPrepareTutorialUIEvent();

		// Snaps to zoom 40 and eases to 23 over 2 s, with camera break allowed.
		AddCameraZoomEvents( 2.0f /*zoomInSeconds*/, true );

		events.Add( new IE_Wait( 1.0f ) );
		
		// Assigned inside the two delegates below and shared by them as a captured variable.
		DEObject_Mansion mansion;

        // Speak.
        events.Add( new IE_ShowCharacter( true, IntroEvent.COverlayAlignment.Top ) );
        events.Add( new IE_ShowTalkBubbleI( "tutorial_mansion_0", 10.0f, false ) );
        events.Add( new IE_HideCharacter() );

		AddSingle( delegate()
        {
			UserMessages.ReportId( "tutorial_mansion_2" );
        } );
		
		events.Add( new IE_Camera_FocusOnBuilding( delegate() 
		{ 
			return Game.lastKnownHomeTown.RetrieveFirst<DEObject_Mansion>(); 
		} ) );

		events.Add( new IE_ShowCharacter( true, IntroEvent.COverlayAlignment.Top ) );
        events.Add( new IE_ShowTalkBubbleI( "tutorial_mansion_1", 10.0f, false ) );
		events.Add( new IE_HideCharacter() );
		
        Add( delegate()
        {
			// Keeps the mansion selected and points at its upgrade button: the arrow points up
			// while a popup is open and down otherwise. The step finishes on the first tick the
			// mansion reports upgrading.
			mansion = EnsureBuildingIsSelected<DEObject_Mansion>();
			
			// Indicate the upgrade button.
			if ( mansion != null && !mansion.upgrading ) 
			{
				if ( ((Priralin.UIControl_Container)Game.uiSafeArea).FindControl<Priralin.UIControl_Container>( "popUpWindow", true ) != null ) 
				{
					IntroEvent.IndicateButton( "upgradeButton", "tutorialArrow_Up" );
				}
				else
				{
					IntroEvent.IndicateButton( "upgradeButton", "tutorialArrow_Down" );
				}
			}

			if ( mansion.upgrading ) 
			{
				return true;
			}

			return false;
        } );
		

        events.Add( new IE_Delegate( delegate()
        {
			mansion = EnsureBuildingIsSelected<DEObject_Mansion>();
			
			// Indicate the finish now button.
			if ( IntroEvent.IndicateButton( "finishNowButton", "tutorialArrow_Down" ) ) 
			{
				UserMessages.ReportId( "tutorial_mansion_3" );
			}
			
			if ( mansion != null ) 
			{
				// The forced-rush threshold here is 4 min 30 s instead of 30 s. With
				// forceEarlyRushFinish set, a mansion upgrade with 4:29 left is rushed at once.
				if ( forceEarlyRushFinish && mansion.upgrading && mansion.timeLeftToUpgrade < new TimeSpan( 0, 4, 30 ) ) 
				{
					UIButtonClickHandler_FinishUpgradeNow.SendFinishUpgradeMessage( mansion.id );
				}

				if ( !mansion.upgrading )
				{
					// Deselect the structure the player has just built.
					Input_StructureMovement.SelectStructure( null, false );
					return true;
				}
			}

			return false;
        } ) );
		

		events.Add( new IE_Wait( 0.5f ) );
        // Update funnel.
        events.Add( new IE_AnalyticsFunnelEvent( "tutorial", "step17", "mansion upgraded" ) );
	}

	// -----------------------------------------------------------------------------------------------------------------
	private void AddBuildStoreEvents()
	{
		events.Add( new IE_Wait( 0.1f ) );

        // Prepare tutorial and camera.
		AddPrepareTutorialUIEvent();

		// Holds until the objective notification step finishes before the shop dialog starts.
		events.Add( new IE_WaitForObjectiveNotification() );

		events.Add( new IE_Wait( 0.5f ) );

        // Speak.
        events.Add( new IE_ShowCharacter( true, IntroEvent.COverlayAlignment.Top ) );
        events.Add( new IE_ShowTalkBubbleI( "tutorial_shop_1", 10.0f, false ) );
        events.Add( new IE_HideCharacter() );

        // Update funnel.
        events.Add( new IE_AnalyticsFunnelEvent( "tutorial", "step18", "build shop starts" ) );

		
		// Captured by the step below. The build-button branch clears it again, so the disabling
		// pass is repeated on the next tick.
		bool disabledInfoButtons = false;
		// Finishes when a shop object exists. Each tick it reopens map navigation, leaves battle
		// mode, points at the extractorSilver entry and, while no message is queued, at the build
		// button. The right panel is set open and then closed again on the same tick whenever a
		// structure is being moved.
		events.Add( new IE_Delegate( delegate()
        {
			UIGroupState.allowRightPanel = true;
			UIGroupState.allowUserMapNavigation = true;
			
			Game.lastKnownHomeTown.battleMode = false;

			// Disable normal store to discourage users from buying real MONEY.
			DisableInfoButtonsRecursively( Game.uiSafeArea, ref disabledInfoButtons );

			// Indicate the shop button.
			IntroEvent.IndicateButton( "extractorSilver_Button", "tutorialArrow_Down" );

			// Allow building menu to show like normal.
			UIGroupState.allowRightPanel = Input_StructureMovement.GetMovingStructures().Count == 0;

			if ( ((GameScreen_Town)Game.currentScreen).GetUIGroupManager().GetFirst<UIGroup_UserMessages>().countMessages == 0 &&
				 IntroEvent.IndicateButton( "buildButton", "tutorialArrow_Right" ) )
			{
				disabledInfoButtons = false;
			}

            return Game.lastKnownHomeTown.RetrieveFirst<DEObject_Shop>() != null;
        } ) );

		// Prevent other menu from intruding during build dialog.
	    AddSingle( delegate()
        {
            // A one-shot step that closes the building menu after the shop appears, before the
            // finish-now step.
            UIGroupState.allowRightPanel = false;
		} );

        events.Add( new IE_Delegate( delegate()
        {	
			// Same finish-now pattern for the shop, with the 30 s forced-rush threshold.
			DEObject_Shop shop = EnsureBuildingIsSelected<DEObject_Shop>();
			
			// Indicate finish now button.
			IntroEvent.IndicateButton( "finishNowButton", "tutorialArrow_Down" );

			if ( shop != null ) 
			{
				if ( forceEarlyRushFinish && shop.upgrading && shop.timeLeftToUpgrade < new TimeSpan( 0, 0, 30 ) ) 
				{
					UIButtonClickHandler_FinishUpgradeNow.SendFinishUpgradeMessage( shop.id );
				}

				if ( !shop.upgrading ) 
				{
					// Deselect the structure the player has just built.
					Input_StructureMovement.SelectStructure( null, false );
					return true;
				}
			}

			return false;
        } ) );


		AddWaitQuickObjectiveCompleteNotificationEvent();

		// Passing a text id queues the close-popups step and a narrator bubble before the
		// objectives and claim steps.
		AddCollectRewardEvents( "tutorial_shop_1_1" );

        // Update funnel.
        events.Add( new IE_AnalyticsFunnelEvent( "tutorial", "step19", "shop complete!" ) );
	}

	// -----------------------------------------------------------------------------------------------------------------
	private void AddBuildBuildingCoEvents()
	{
		events.Add( new IE_Wait( 0.1f ) );

        // Prepare tutorial and camera.
		AddPrepareTutorialUIEvent();
        events.Add( new IE_CloseAllPopUps() );
		events.Add( new IE_CancelAllStructureActions() );
        events.Add( new IE_EnsureAllBuildingsConnected() );

        // Speak.
        events.Add( new IE_ShowCharacter( true, IntroEvent.COverlayAlignment.Top ) );
        events.Add( new IE_ShowTalkBubbleI( "tutorial_buildingco_0", 10.0f, false ) );
        events.Add( new IE_HideCharacter() );

        Add( delegate()
        {
			// Clears the selection and blocks objective notifications until the last step of this
			// section opens them again.
			Input_StructureMovement.SelectStructure( null, false );
			
			// HACK: Quest completion messages are distracting the player, so block it temporarily.
			UIGroupState.allowObjectivesNotification = false;

            return true;
        } );

        // Update funnel.
        events.Add( new IE_AnalyticsFunnelEvent( "tutorial_buildingco_0", "step??", "wait to start building building co" ) );



		// Indicate the hutch on the building menu.
		Add( delegate()
        {
			// Finishes once two hutches exist, switching off the options bar. Otherwise it follows
			// the cannon pattern: the menu is closed while a hutch is being moved, and otherwise
			// the arrow moves from the build button to the extras tab to the hutch entry.
			UIGroupState.allowLeftPanel = false;
			Game.lastKnownHomeTown.battleMode = false;

			if ( Game.lastKnownHomeTown.CountObjectsOfType<DEObject_Hutch>() >= 2 ) 
			{
				UIGroupState.allowOptionsBar = false;
				return true;
			}
						
			if ( Input_StructureMovement.GetMovingStructures().Count > 0 && Input_StructureMovement.GetMovingStructures()[ 0 ] is DEObject_Hutch ) 
			{
                UIGroupState.allowRightPanel = false;
				UIGroupState.allowUserMapNavigation = true;
			}
			else
			{
				UIGroupState.allowRightPanel = true;
				UIGroupState.allowUserMapNavigation = false;
				
				if ( ((GameScreen_Town)Game.currentScreen).GetUIGroupManager().GetFirst<UIGroup_UserMessages>().countMessages == 0 ) 
				{
					IntroEvent.IndicateButton( "buildButton", "tutorialArrow_Right" );

					// Disable normal store to discourage users from buying real MONEY.
					bool disabledInfoButtons = false;
					
					DisableInfoButtonsRecursively( Game.uiSafeArea, ref disabledInfoButtons );
					
					if ( ((Priralin.UIControl_Container)Game.uiSafeArea).FindControl<Priralin.UIControl_Container>( "hutch_Button", true ) == null ) 
					{
						IntroEvent.IndicateButton( "extrasTabButton", "tutorialArrow_Down" );
					}
					else
					{
						IntroEvent.StopIndicatingButton( "extrasTabButton", "tutorialArrow_Down", 10, false );
						IntroEvent.IndicateButton( "hutch_Button", "tutorialArrow_Down" );
					}
				}
			}
			
			return false;
        } );
		
		// Enable objective menu to respond once again.
		Add( delegate()
        {
			// Opens objective notifications again. This runs only after the hutch step has
			// finished.
			UIGroupState.allowObjectivesNotification = true;

			return true;
        } );
	}

	// -----------------------------------------------------------------------------------------------------------------
	private void AddWaitQuickObjectiveCompleteNotificationEvent()
	{
		// Both are captured by the step below and keep their values across its ticks.
		bool quickNotificationDisplayed = false;
		float idlingTimer = 0.0f;
		// Two phases. Until the quickNotificationPopUp appears, frame time is added up and the
		// step gives up at 5 s, about 300 frames at 60 fps. Once the popup has been seen,
		// objective notifications are blocked and the step waits for it to close.
		events.Add( new IE_Delegate( delegate()
        {
			// Because player just spent gold to complete objectives, we want to display a quick notification screen on top of other screens, as a reward.
			if ( !quickNotificationDisplayed )
			{
				idlingTimer += Time.deltaTime;
				if ( idlingTimer >= 5.0f ) 
				{
					// Timed out.
					return true;
				}

				if ( ((Priralin.UIControl_Container)Game.uiSafeArea).FindControl<Priralin.UIControl_Container>( "quickNotificationPopUp", true ) != null ) 
				{
					quickNotificationDisplayed = true;

					// HACK: Block other new quests from being displayed. This menu is already reporting on an older completed quest.
					UIGroupState.allowObjectivesNotification = false;
				}

				return false;
			}
			
			// Objective notifications stay blocked when this step ends, until a later step or
			// UIGroupState.Reset sets the switch again.
			return ((Priralin.UIControl_Container)Game.uiSafeArea).FindControl<Priralin.UIControl_Container>( "quickNotificationPopUp", true ) == null;
        } ) );
	}

	// -----------------------------------------------------------------------------------------------------------------
	private void AddCollectRewardEvents( string dialogPopUpTextId = null ) 
	{
		// Only whether an id is given matters here. A non-null id queues a close-popups step and a
		// narrator that shows the tutorial_shop_1_1 bubble.
		if ( dialogPopUpTextId != null )
		{
	        Add( delegate()
	        {
				// Close dialog.
				PopupWindows.CloseAllPopUpWindows();
	            return true;
	        } );

	        // Prepare narrator we are going to report something.
	        events.Add( new IE_ShowCharacter( true, IntroEvent.COverlayAlignment.Top ) );
	        events.Add( new IE_ShowTalkBubbleI( "tutorial_shop_1_1", 10.0f, false ) );
	        events.Add( new IE_HideCharacter() );
		}

		
		// Finishes when a claim_button control exists in the safe area. Each tick it clears any
		// selected structure, opens the left panel and points at the objectives button.
		events.Add( new IE_Delegate( delegate()
        {			
			if ( Input_StructureMovement.GetSelectedStructures() != null &&
				 Input_StructureMovement.GetSelectedStructures().Count > 0 &&
				 Input_StructureMovement.GetSelectedStructures()[ 0 ] != null ) 
			{
				Input_StructureMovement.SelectStructure( null, false );
			}

			// Indicate the objective window button.
			UIGroupState.allowLeftPanel = true;
			IntroEvent.IndicateButton( "objectivesButton", "tutorialArrow_Left", 1 );

            if ( ((Priralin.UIControl_Container)Game.uiSafeArea).FindControl<Priralin.UIControl_Container>( "claim_button", true ) != null ) 
			{
                // The claim button is showing.
                return true;
			}

            return false;
        } ) );

		// Prevent player from building more structures before collecting awarded items.
        events.Add( new IE_Delegate( delegate()
        {
			// While a popUpWindow is open, the step holds and points at the claim button, or at
			// the close button when no claim button exists. It finishes once the popup is gone.
			// The left panel is closed so no further structures can be started in the meantime.
			UIGroupState.allowLeftPanel = false;
			UIGroupState.allowPlayerInfo = true;
			
			// Indicate claim button.
			if ( ((Priralin.UIControl_Container)Game.uiSafeArea).FindControl<Priralin.UIControl_Container>( "popUpWindow", true ) != null ) 
			{
				Priralin.UIControl_Container claimButton = ((Priralin.UIControl_Container)Game.uiSafeArea).FindControl<Priralin.UIControl_Container>( "claim_button", true );
				if ( claimButton != null ) 
				{
					IntroEvent.IndicateButton( "claim_button", "tutorialArrow_Up" );
				}
				else 
				{
					IntroEvent.IndicateButton( "closeButton", "tutorialArrow_Up", 1 );
				}
				
				return false;
			}

            return true;
        } ) );

		events.Add( new IE_Wait( 1.0f ) );
	}
	
	// -----------------------------------------------------------------------------------------------------------------
	private void AddCopRaidEvents()
	{
		// Remove help arrows and user controls during the police raid.
		AddSingle( delegate()
		{
			// Locks every player input switch for the raid: both panels, map navigation and object
			// selection.
			UIGroupState.allowRightPanel = false;
			UIGroupState.allowLeftPanel = false;
			UIGroupState.allowUserMapNavigation = false;
			UIGroupState.allowUserObjectSelection = false;
		} );
		events.Add( new IE_CloseAllPopUps() );
		events.Add( new IE_CancelAllStructureActions() );
    	events.Add( new IE_EnsureAllBuildingsConnected() );

        Add( delegate()
        {
			Input_StructureMovement.SelectStructure( null, false );

            return true;
        } );

		// Turn off music.
		events.Add( new IE_Wait( 0.1f ) );
		AddSingle( delegate()
		{
			// Fades the music group out over 2 s. The 1 s wait after this step overlaps the fade.
			AudioManager.FindGroup( "music" ).FadeOut( 2.0f );
		} );

		events.Add( new IE_Wait( 1.0f ) );

        // Update funnel.
        events.Add( new IE_AnalyticsFunnelEvent( "tutorial", "step20", "cop raid started" ) );

		// Turn on battle mode.
		AddSingle( delegate()
		{			
	        // Mark world as battle mode.
	        Game.lastKnownHomeTown.battleMode = true;
			
			// Starts battle music, fades it in over 0.3 s and jumps playback to 48 s. If no
			// channel is found for the returned handle, the track is left without the fade or the
			// seek.
			int musicId = AudioManager.Play( "music_battle" );
			AudioChannel musicChannel = AudioManager.GetChannelByHandler( musicId );
			if ( musicChannel != null ) 
			{
				musicChannel.FadeIn( 0.3f );
				musicChannel.time = 48.0f;
			}
		} );

        // Speak.
        events.Add( new IE_ShowCharacter( false, IntroEvent.COverlayAlignment.Bottom ) );
        events.Add( new IE_ShowTalkBubbleI( "tutorial_14", 10.0f, false ) );
        events.Add( new IE_HideCharacter() );

		// Create cop car.
		AddSingle( delegate()
        {
			// Mark world as battle mode.
			Game.lastKnownHomeTown.battleMode = true;

			// A mansion is needed to deploy from. Without one, no cop car exists, and the
			// kill-wait step below finds no soldier or car and finishes at once.
			DEObject_Mansion mansion = Game.lastKnownHomeTown.RetrieveFirst<DEObject_Mansion>();
			
			if ( mansion != null ) 
			{
	            // Deploys the car at (25, 0), puts one soldier in it, marks it hostile and plays
	            // the siren intro only if the car was created.
	            DEObject_Vehicle_CopCar copCar = mansion.DeployCopCar( 1, new Vector2( 25.0f, 0.0f ) );
				
				if ( copCar != null ) 
				{
					copCar.Enter( DEObjectFactory.Create<DEObject_Unit_Soldier>( "soldier" ) );
					copCar.friendly = false;

					AudioManager.Play( "cop_siren_intro" );
				}
				
				// The car's pursue state is given a target 2.5 units below the cannon on the y
				// axis and then entered, so the car drives toward the cannon.
				DEObject_Cannon cannon = mansion.world.RetrieveFirst<DEObject_Cannon>();
				if ( copCar != null && cannon != null ) 
				{
					(copCar.stateMachine.GetState( (int)UnitState.AIState.Van_LookForStructures ) as UnitState_Vehicle_PursuePosition).targetPosition = cannon.position2D + new Vector2( 0, -2.5f );
					copCar.SetState( (int)UnitState.AIState.Van_LookForStructures );
				}
			}
			
        } );
		
        // Update funnel.
        events.Add( new IE_AnalyticsFunnelEvent( "tutorial", "step21", "deployed cop car" ) );

		// The tracking step calls this lookup to get the car it follows. On each call, a car
		// within 5 units of the cannon is switched to its enter state. At 3 units apart on each
		// axis, for example, the squared distance is 18, which is under 25.
		events.Add( new IE_TrackVehicle( delegate()
		{
			DEObject_Vehicle_CopCar copCar = Game.lastKnownHomeTown.RetrieveFirst<DEObject_Vehicle_CopCar>();
			DEObject_Cannon cannon = Game.lastKnownHomeTown.RetrieveFirst<DEObject_Cannon>();
			if ( cannon != null && copCar != null )
			{
				// Did cop car enter danger zone of cannon?
				float sqrDistToCannon = ( cannon.position2D - copCar.position2D ).sqrMagnitude;
				if ( sqrDistToCannon < 25.0f )
				{
					copCar.SetState( (int)UnitState.AIState.Vehicle_Enter );
				}
			}
	
			return copCar;
		} ) );

        // Holds until no soldier and no cop car are left. While waiting, it opens map navigation
        // and restores the first shooting defensive structure to 100 hit points on any tick where
        // it has dropped below that.
        Add( delegate()
        {
			UIGroupState.allowUserMapNavigation = true;

			DEObject_ShootingDefensiveStructure cannon = Game.lastKnownHomeTown.RetrieveFirst<DEObject_ShootingDefensiveStructure>();
			if ( cannon != null && cannon.hitPoints < 100 )
			{
				cannon.SetHitpoints( 100 );
			}
	
            return !Game.lastKnownHomeTown.HasObjectsOfType<DEObject_Unit_Soldier>() && !Game.lastKnownHomeTown.HasObjectsOfType<DEObject_Vehicle_CopCar>();
        } );

        // Update funnel.
        events.Add( new IE_AnalyticsFunnelEvent( "tutorial", "step22", "cops killed" ) );

		// Returns to home music, locks map navigation and leaves battle mode, all in one step
		// after the cops are gone.
		AddSingle( delegate()
		{
			// Turn off battle mode.
			AudioManager.Play( "music_home" );

			UIGroupState.allowUserMapNavigation = false;
			Game.lastKnownHomeTown.battleMode = false;
		} );
	}
	
	// -----------------------------------------------------------------------------------------------------------------
	private void AddInputNameEvents()
	{
		// Closes panels and popups, cancels structure actions and clears the selection, so the
		// name dialog opens over a bare town.
		AddSingle( delegate()
        {
            UIGroupState.allowRightPanel = false;
            UIGroupState.allowLeftPanel = false;
            UIGroupState.allowUserMapNavigation = false;
			Input_StructureMovement.CancelStructureActions();
			Input_StructureMovement.SelectStructure( null, false );
			PopupWindows.CloseAllPopUpWindows();
		} );

		events.Add( new IE_Wait( 0.5f ) );
		
        // Prepare narrator to tell player he is too famous to be anonymous.
        events.Add( new IE_ShowCharacter( true, IntroEvent.COverlayAlignment.Top ) );
        events.Add( new IE_ShowTalkBubbleI( "tutorial_15", 10.0f, false ) );
        events.Add( new IE_HideCharacter() );

        // Update funnel.
        events.Add( new IE_AnalyticsFunnelEvent( "tutorial", "step23", "input name start" ) );

		// Open text entry popup. This will not block for response, so we will use a onserverresponse loop.
		AddSingle( delegate()
        {
			// The dialog call returns at once. The step after it polls the stored player name
			// instead of waiting on a callback.
			DisplayEnterNameDialog();
		} );
		
		Add( delegate() 
		{ 
			string name = Game.lastKnownHomeTown.playerName;
			// Finishes only when the name has more than two characters, for example a three-letter
			// name. A null name keeps it waiting.
			return name != null && name.Length > 2;
		});
		
        // Update funnel.
        events.Add( new IE_AnalyticsFunnelEvent( "tutorial", "step24", "name entered!" ) );
		
		AddSingle( delegate()
        {
			// Update notifications to reflect players name.
			DELocalNotificationScheduler.RescheduleNotifications( Game.lastKnownHomeTown );
		} );

		events.Add( new IE_Wait( 0.5f ) );
	}
	
	// -----------------------------------------------------------------------------------------------------------------
	private static string _tentativePlayerName = String.Empty;
	/// <summary>
	/// Public and static, so other screens can open the same prompt with their own title, text and
	/// close option. The last attempted name is kept in _tentativePlayerName and prefills each
	/// reopened dialog. Every failed local or server check reopens the dialog with the same three
	/// arguments, so the prompt repeats until a name is accepted.
	/// </summary>
	public static void DisplayEnterNameDialog( string windowTitle = "welcome", string gameTextId = "enter_name", bool allowCloseButton = false )
	{
		PopupWindows.CloseAllPopUpWindows();
		
		// The OK callback first strips an unfinished colour code from the end. The name must then
		// have at least 2 non-blank characters, pass the vulgarity filter and pass IsValidName. A
		// rejected name is replaced by the player_short text plus the world id as the next
		// suggestion. Input is capped at 12 characters, and no abort button is passed.
		Priralin.UIControl_Container popup = PopupWindows.DisplayTextEntryPopUp( UIText.Get( windowTitle ),     	// Title.
												UIText.Get( gameTextId ),      	// Body.
												_tentativePlayerName,      		// Initial value.
												delegate( String text )        	// Implementation.
					{
						// User pressed OKAY. 
						_tentativePlayerName = UIColorCoding.StripUnfinishedColorCodeFromEnding( text );

						// Check for vulgarity.
						if ( _tentativePlayerName == null || _tentativePlayerName.Trim().Length < 2 || DEVulgarityFilter.HasVulgarity( _tentativePlayerName ) || !DEGameState.IsValidName( _tentativePlayerName ) ) 
						{
							// Invalid name.
							UserMessages.ReportId( "invalid_name" );

							// Make this an anonymous name - based on player's id.
							_tentativePlayerName = UIText.Get( "player_short" ) + Game.lastKnownHomeTown.worldId;
							
							// Try again.
							DisplayEnterNameDialog( windowTitle, gameTextId, allowCloseButton );
						}
						else
						{
							// Trimmed before the server check, so " Bob " is both checked and
							// stored as "Bob".
							_tentativePlayerName = _tentativePlayerName.Trim();
							
							UserMessages.ReportId( "checking_name_availability" );
							// Availability is checked on the server asynchronously. A null
							// response is treated like a taken name and reopens the dialog.
							DEServerRequest request = new DEServerRequest();
							request.SetString( "action", "player_name_available" );
							request.SetString( "playerName", _tentativePlayerName );
							request.SetResponseCallback( delegate( DEObjectData data )
							{ 
								if ( data == null || !data.GetBool( "available" ) ) 
								{
									UserMessages.ReportId( "player_name_taken" );
									
									// Try again.
									DisplayEnterNameDialog( windowTitle, gameTextId, allowCloseButton );
								}
								else
								{
									// Tell server city the player's new name.
									DEObjectData cityData = new DEObjectData();
									// When the name is available, it goes to the city as a
									// setPlayerName message if a send function is registered. It
									// is also set locally at once, so the polling step in
									// AddInputNameEvents sees it on its next tick.
									cityData.SetString( "id", "setPlayerName" );
									cityData.SetString( "playerName", _tentativePlayerName );

									if ( GameScreen_Town_Home.sendMessageFunc != null ) 
									{
										// Send it to server.
										GameScreen_Town_Home.sendMessageFunc( cityData, false );
									}
									
	                                AudioManager.Play( "mafia_action" );
									// Confirm user it is all okay.
									UserMessages.Report( UIText.Get( "your_name_is_now", _tentativePlayerName ) );
									
									// Don't wait for server reply.
									Game.lastKnownHomeTown.playerName = _tentativePlayerName;
								}
							} );
							// Queued on the shared server connection. The callback above runs when
							// the reply arrives, after this method has already returned.
							Game.serverConnection.Enqueue( request );
						}
                    }, 
                     null, 					
					 12 /*charLimit*/, 
					"okay_exclamation",
					75 /*w*/, 
					75 /*h*/,
					null /*no abort button - a tutorial afterall*/, 
					true /*selectAllOnShow*/, 
					false /*singleChar*/ );
				
		if ( !allowCloseButton ) 
		{
			// Without a close button, outside taps on the popup closer are ignored and the
			// closeButton control is removed from the tree.
			popup.FindControl<Priralin.UIControl_Container>( "popUpCloser", true ).FindHandler<UIHandler_PopUpCloser>().closeOnOutsideTap = false;
			popup.FindControl<Priralin.UIControl_Container>( "closeButton", true ).RemoveFromTree();
		}
		
		// Disable tapping outside the popup or pressing escape to make this popup go away.
		UIHandler_PopUpCloser popUpCloser = popup.FindHandler<UIHandler_PopUpCloser>();
		// Escape is disabled whether or not allowCloseButton is set.
		if ( popUpCloser != null ) 
		{
			popUpCloser.allowEscapeToClose = false;
		}
	}
	
	// -----------------------------------------------------------------------------------------------------------------
	private void AddShowAchievementsWindowEvents()
	{
		// Closes both panels, locks map navigation and clears the selection before the objectives
		// hint.
		AddSingle( delegate()
        {
            UIGroupState.allowRightPanel = false;
            UIGroupState.allowLeftPanel = false;
            UIGroupState.allowUserMapNavigation = false;
			Input_StructureMovement.SelectStructure( null, false );
		} );

		// Update funnel.
        events.Add( new IE_AnalyticsFunnelEvent( "tutorial", "step25", "showObjectivesMenu" ) );

		events.Add( new IE_Wait( 0.5f ) );
		
        // Prepare narrator to tell player he may check his objectives at any point.
        events.Add( new IE_ShowCharacter( true, IntroEvent.COverlayAlignment.Top ) );
        events.Add( new IE_ShowTalkBubbleI( "tutorial_16", 10.0f, false ) );
        events.Add( new IE_HideCharacter() );
		
		// Called without a text id, so only the objectives-button step, the claim step and the 1 s
		// wait are queued.
		AddCollectRewardEvents();
		
		events.Add( new IE_WaitForObjectiveNotification() );

		events.Add( new IE_Wait( 0.5f ) );

        // Update funnel.
        events.Add( new IE_AnalyticsFunnelEvent( "tutorial", "step26", "showObjectivesMenu" ) );
		
		AddSingle( delegate()
        {
			// Completion is reported in a step of its own, after the last objective notification
			// wait and funnel marker.
			Analytics.TrackCompletedTutorial();
		} );
	}

	// -----------------------------------------------------------------------------------------------------------------
	public void AddSoftEventsToPurchaseStructure( String objectTypeId, int targetCount )
	{
		// Allow optional buildings to be purchased.
		DateTime lastUnavailableMessageReported = DateTime.MaxValue;
		
		// A throwaway object is made only to read the structure's cash cost and build its button
		// id. An unknown type id logs an error and queues nothing. lastUnavailableMessageReported
		// starts at DateTime.MaxValue, which is later than now, so the first tick that would hint
		// the build button only resets the timer, and the hint then waits 5 s.
		DEObject temp = DEObjectFactory.Create( objectTypeId );
		if ( temp == null ) 
		{
			DEDebug.LogError( "Invalid objectTypeId: " + objectTypeId );
			return;
		}

		int structureCost = temp.spreadsheet.currencyACost;
		String buttonName = objectTypeId + "_Button";
		
		// Gives back both panels, map navigation and object selection. The step below only adds
		// soft arrows and never blocks input.
		AddSingle( delegate()
        {
			// Give user permission to create what he needs.
			UIGroupState.allowLeftPanel = true;
			UIGroupState.allowRightPanel = true;
			UIGroupState.allowUserMapNavigation = true;
			UIGroupState.allowUserObjectSelection = true;
		} );

		Add( delegate()
        {
			// Counts world objects whose type id matches and compares the count with targetCount.
			// For example, 1 of 2 extractorSilver keeps the step running.
			bool finished = Game.lastKnownHomeTown.CountObjectsWithId( objectTypeId ) >= targetCount;
			
			if ( !finished ) 
			{
				// See if player has enough cash for this shop.
				int subtotal;
				int total;
				// Only the cash subtotal is compared with the cost. When it falls short, the
				// top-up icon is hinted unless a popup or the missions screen is showing.
				Game.lastKnownHomeTown.CalcTotalCurrency( DECurrencyType.Cash, out subtotal, out total );
				if ( subtotal < structureCost ) 
				{
					if ( ((Priralin.UIControl_Container)Game.uiSafeArea).FindControl<Priralin.UIControl_Container>( "popUpWindow", true ) == null &&
						 !UIGroupState.missionsScreen )
					{
						IntroEvent.SoftIndicateButton( "cashTopUpIcon", "tutorialArrow_Up" );
					}
					else
					{
						IntroEvent.StopSoftIndicatingButton( "cashTopUpIcon", "tutorialArrow_Up" );
					}
				}
				else
				{
					IntroEvent.StopSoftIndicatingButton( "cashTopUpIcon", "tutorialArrow_Up" );
					
					// With enough cash, the structure's own button is hinted whenever the building
					// menu shows it. Otherwise the build button is hinted, but only once 5 s have
					// passed in which the button existed and nothing was being moved.
					if ( ((Priralin.UIControl_Container)Game.uiSafeArea).FindControl<Priralin.UIControl_Container>( buttonName, true ) != null ) 
					{
						IntroEvent.SoftIndicateButton( buttonName, "tutorialArrow_Down" );
					}
					else
					{
						if ( ((Priralin.UIControl_Container)Game.uiSafeArea).FindControl<Priralin.UIControl_Container>( "buildButton", true ) == null ||
							 ( Input_StructureMovement.GetMovingStructures() != null && 
							   Input_StructureMovement.GetMovingStructures().Count > 0 ) ||
							 lastUnavailableMessageReported > DateTime.Now ) 
						{
							// Each blocking tick moves the timer to now, so any block restarts the
							// 5 s count.
							lastUnavailableMessageReported = DateTime.Now;
							
							IntroEvent.StopSoftIndicatingButton( "buildButton", "tutorialArrow_Right" );
						}
						else if ( DateTime.Now.Subtract( lastUnavailableMessageReported ).TotalSeconds > 5.0F )
						{
							IntroEvent.SoftIndicateButton( "buildButton", "tutorialArrow_Right" );
						}
					}
				}
			}
			else
			{
				IntroEvent.StopSoftIndicatingButton( "buildButton", "tutorialArrow_Right" );
				IntroEvent.StopSoftIndicatingButton( buttonName, "tutorialArrow_Down" );
				IntroEvent.StopSoftIndicatingButton( "cashTopUpIcon", "tutorialArrow_Up" );
			}
			
			// Even after the count is reached, any matching object still at level 0 turns finished
			// back to false. The step keeps running with its arrows already cleared.
			if ( finished ) 
			{
				// Make sure all other structures are leveled at l1+.
				for( int i = 0; i < Game.lastKnownHomeTown.ObjectCount(); i++ ) 
				{
					DEObject currentObject = Game.lastKnownHomeTown.GetObjectByIndex( i ) as DEObject;

					if ( currentObject != null && 
						 currentObject.objectTypeId == objectTypeId && 
						 currentObject.level < 1 ) 
					{
						finished = false;
						break;
					}
				}
			}
			
			return finished;
		} );
	}

	// -----------------------------------------------------------------------------------------------------------------
	public void AddBailMoreUnitsEvents()
	{
		// Same delay scheme as AddSoftEventsToPurchaseStructure. Starting at DateTime.MaxValue
		// makes the first tick count as blocked, so the map arrow appears only after 5 s without a
		// block.
		DateTime lastUnavailableMessageReported = DateTime.MaxValue;

		// Removes the large map arrow attached to the map root, if one exists. It is called
		// whenever another hint takes over from it.
		Action removeArrowFunc = () => 
		{
			Priralin.UIControl tutorialArrowUp = ((Priralin.UIControl_Container)Map.mapRoot).FindControl<Priralin.UIControl_Container>( "tutorialArrow_Up", true );
			if ( tutorialArrowUp != null ) 
			{
				tutorialArrowUp.RemoveFromTree();
			}
		};
		
		AddSingle( delegate()
		{
			// Give user permission to create what he needs.
			UIGroupState.allowLeftPanel = true;
			UIGroupState.allowRightPanel = true;
			UIGroupState.allowUserMapNavigation = true;
			UIGroupState.allowUserObjectSelection = true;
		} );
		
		Add( delegate()
		{
			// Compares CalcHousingSpace(false, true) with 20. This result only decides which hints
			// are shown, not whether the step ends.
			bool finished = Game.lastKnownHomeTown.CalcHousingSpace( false, true ) >= 20;

			if ( !finished) 
			{
				// While the derHammer train button exists and a law office is selected, the hint
				// follows space plus queue. Below 20 it points at the train button. At 20 or more
				// it moves to confirm or finish-now, as in the bail section. For example, 16 space
				// and 4 queued switches to confirm or finish-now.
				if ( ((Priralin.UIControl_Container)Game.uiSafeArea).FindControl<Priralin.UIControl_Container>( "derHammer_TrainButton", true ) != null ) 
				{
					removeArrowFunc();
					
					// UI displaying training window.
					DEObject_LawOffice lawOffice = Input_StructureMovement.GetSelectedStructures().Count > 0 ? Input_StructureMovement.GetSelectedStructures()[ 0 ] as DEObject_LawOffice : null;
					if ( lawOffice != null )
					{
						int unitCount = Game.lastKnownHomeTown.CalcHousingSpace( false, true ) + lawOffice.trainingQueueSize;
						if ( unitCount >= 20 ) 
						{
							// derHammer button is not usable.
							IntroEvent.StopSoftIndicatingButton( "derHammer_TrainButton", "tutorialArrow_Down" );
							
							// Confirm or finish?
							Priralin.UIControl_Container confirmTrainButton = ((Priralin.UIControl_Container)Game.uiSafeArea).FindControl<Priralin.UIControl_Container>( "confirm_button", true );
							if ( confirmTrainButton != null ) 
							{
								// We are confirming a train.
								IntroEvent.StopSoftIndicatingButton( "finish_now_button", "tutorialArrow_Down" );
								
								IntroEvent.SoftIndicateButton( "confirm_button", "tutorialArrow_Down" );
							}
							else
							{
								// Player is presumably finishing now (maybe a confirm is on its way?).
								IntroEvent.StopSoftIndicatingButton( "confirm_button", "tutorialArrow_Down" );
								
								IntroEvent.SoftIndicateButton( "finish_now_button", "tutorialArrow_Down" );
							}
						}
						else
						{
							// User must train another unit.
							IntroEvent.SoftIndicateButton( "derHammer_TrainButton", "tutorialArrow_Down" );
						}
					}
				} 
				else if ( (
                        ( ((Priralin.UIControl_Container)Game.uiSafeArea).FindControl<Priralin.UIControl_Container>( "popUpWindow", true ) != null ) ||
						 lastUnavailableMessageReported > DateTime.Now ||
						 ( Input_StructureMovement.GetMovingStructures().Count > 0 ) ||
						 ( ((Priralin.UIControl_Container)Game.uiSafeArea).FindControl<Priralin.UIControl_Container>( "trainButton", true ) != null )
						) ) 
				{
					// Any popup, a structure being moved, a visible trainButton or a timer still
					// in the future counts as blocked. The map arrow is removed, the timer is
					// reset, and the trainButton is hinted if it is shown.
					lastUnavailableMessageReported = DateTime.Now;
					
					removeArrowFunc();

	                if ( ((Priralin.UIControl_Container)Game.uiSafeArea).FindControl<Priralin.UIControl_Container>( "trainButton", true ) != null )
					{
                    	IntroEvent.SoftIndicateButton( "trainButton", "tutorialArrow_Down" );
					}
				}
				else
				{
					// Check arrow. Make sure it is not there.
					Priralin.UIControl_Container arrow = ((Priralin.UIControl_Container)Map.mapRoot).FindControl<Priralin.UIControl_Container>( "tutorialArrow_Up", true );
					// Otherwise, after 5 s with no block, a 200 by 200 arrow is created on the map
					// root once.
					if ( arrow == null ) 
					{
						if ( DateTime.Now.Subtract( lastUnavailableMessageReported ).TotalSeconds > 5.0F ) 
						{
							arrow = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>( "tutorialArrow_Up" );
							arrow.MakeInfoUnique().size = "200,200";
			
							((Priralin.UIControl_Container)Map.mapRoot).Add( arrow );
						}
					}

					if ( arrow != null ) 
					{
                    	// The arrow is placed one unit left of the first law office on each tick,
                    	// converted from map to UI coordinates.
                    	arrow.position = Map.MapToUI( Game.lastKnownHomeTown.RetrieveFirst<DEObject_LawOffice>().position2D + new Vector2( -1, 0 ) );
					}
				}
			}
			else
			{
				removeArrowFunc();
				IntroEvent.StopSoftIndicatingButton( "derHammer_TrainButton", "tutorialArrow_Down" );
				IntroEvent.StopSoftIndicatingButton( "finish_now_button", "tutorialArrow_Down" );
			}
			
			
			// The step finishes only on this check: best destruction on the CrimeCoastPier level
			// at 50% or more. For example, 0.49 keeps it going and 0.5 ends it.
			bool skipChecker = Game.lastKnownHomeTown.gameStats.singlePlayerLevelInfo[ (int)DESinglePlayerLevelInfo.Level.CrimeCoastPier ].bestDestruction >= 0.5f;
			if ( finished ) 
			{
				// With enough housing and the pier level below 50%, the map scroll is locked and
				// the hint moves from the raid button to the level placeholder to the attack
				// button. The attack button is hinted only while the pier is the last selected
				// level.
				if ( !skipChecker ) 
				{
					// Lock the map scrolling.
					Priralin.UIControl_ScrollPane spsMap = ((Priralin.UIControl_Container)Game.uiSafeArea).FindControl<Priralin.UIControl_ScrollPane>( "sps_map", true );
					if ( spsMap != null )
					{
						spsMap.scrollPaneState.allowedMovement = UIAxis.invalid;
					}
					
					if ( ((Priralin.UIControl_Container)Game.uiSafeArea).FindControl<Priralin.UIControl_Container>( "transitionScreen", true ) != null ) 
					{
						IntroEvent.StopSoftIndicatingButton( "tutorialArrow1Place", "tutorialArrow_Down" );
	                	IntroEvent.StopSoftIndicatingButton( "singlePlayerAttackButton", "tutorialArrow_Left" );
					}
		            else if ( ((Priralin.UIControl_Container)Game.uiSafeArea).FindControl<Priralin.UIControl_Container>( "tutorialArrow1Place", true ) != null )
		            {
						// The map is open; stop indicating the raid button.
						IntroEvent.StopSoftIndicatingButton( "raidButton", "tutorialArrow_Left" );
						
						if ( ((Priralin.UIControl_Container)Game.uiSafeArea).FindControl<Priralin.UIControl_Container>( "singlePlayerAttackButton", true ) != null ) 
						{
							IntroEvent.StopSoftIndicatingButton( "tutorialArrow1Place", "tutorialArrow_Down" );
							
							if ( UIHandler_SinglePlayerCity.lastSelectedLevelIndex == DESinglePlayerLevelInfo.Level.CrimeCoastPier ) 
							{
		                    	IntroEvent.SoftIndicateButton( "singlePlayerAttackButton", "tutorialArrow_Left" );
							}
						}
						else
						{
		                    IntroEvent.SoftIndicateButton( "tutorialArrow1Place", "tutorialArrow_Down" );
						}
		            }
					else
		            {
	                    IntroEvent.SoftIndicateButton( "raidButton", "tutorialArrow_Left" );
	                }
	            }
	            else
	            {
					// This runs only when skipChecker is true, that is, on the tick the step
					// finishes, and it clears the raid hint.
					IntroEvent.StopSoftIndicatingButton( "raidButton", "tutorialArrow_Left" );
	            }
			}
			
            return skipChecker;
		} );
	}
	
	// -----------------------------------------------------------------------------------------------------------------
	public void AddUseCrewCardsEvents()
	{
		// This grant is repeated after the narrator, with player info and objective notifications
		// added. AddPrepareTutorialUIEvent in between switches the panels off again for the
		// dialog.
		AddSingle( delegate()
		{
			// Give user permission to create what he needs.
			UIGroupState.allowLeftPanel = true;
			UIGroupState.allowRightPanel = true;
			UIGroupState.allowUserMapNavigation = true;
			UIGroupState.allowUserObjectSelection = true;
		} );

		AddPrepareTutorialUIEvent();

		events.Add( new IE_Wait( 1.0f ) );

		events.Add( new IE_ShowCharacter( true, IntroEvent.COverlayAlignment.Top ) );
		events.Add( new IE_ShowTalkBubbleI( "tutorial_cardsystem_0", 8.0f, false ) );
		events.Add( new IE_ShowTalkBubbleI( "tutorial_cardsystem_1", 8.0f, false ) );
		events.Add( new IE_HideCharacter() );
		
		AddSingle( delegate()
		{
			// Give user permission to create what he needs.
			UIGroupState.allowLeftPanel = true;
			UIGroupState.allowRightPanel = true;
			UIGroupState.allowUserMapNavigation = true;
			UIGroupState.allowUserObjectSelection = true;
			UIGroupState.allowPlayerInfo = true;
			UIGroupState.allowObjectivesNotification = true;
		} );

		Add( delegate()
        {
			// Blink arrow until player opens crew card menu or until she gets all cards.
			bool finished = Game.lastKnownHomeTown.inventory.CountItemsOfType<DEItem_Key>() <= 0 ;
				
			if ( !UIGroupState.rewardsScreen )
			{
				IntroEvent.SoftIndicateButton( "rewards_button", "tutorialArrow_Right" );
			}
			else
			{
				IntroEvent.StopSoftIndicatingButton( "rewards_button", "tutorialArrow_Right" );
			}

			return finished;
		} );
		
		// Then holds while the rewards screen is still open, so this section ends only after the
		// player closes it.
		Add( delegate()
        {
			// User just closed the crew card window. Abort.
			return !UIGroupState.rewardsScreen;
		} );
	}

	// -----------------------------------------------------------------------------------------------------------------
	private void AddInputReferralCodeEvents()
	{
		// Like the name section, but the right panel is left open here.
		AddSingle( delegate()
        {
            UIGroupState.allowRightPanel = true;
            UIGroupState.allowLeftPanel = false;
            UIGroupState.allowUserMapNavigation = false;
			Input_StructureMovement.CancelStructureActions();
			Input_StructureMovement.SelectStructure(null, false);
			PopupWindows.CloseAllPopUpWindows();
		} );
		
		// Open text entry popup. This will not block for response, so we will use a onserverresponse loop.
		AddSingle( delegate()
        {
			DisplayEnterReferralCodeDialog();
		} );
		
		Add( delegate()
        {
			string code = Game.lastKnownHomeTown.referralCodeUsed;
			// Waits until referralCodeUsed has more than two characters. The skip text qualifies,
			// so a skip that the server accepts also ends the wait.
			return code != null && code.Length > 2;
		} );
	}

    // -----------------------------------------------------------------------------------------------------------------
	private static void DisplayEnterReferralCodeDialog()
	{
		// Created fresh for each dialog. The action below ignores every call after its first, so a
		// double OK, or an OK followed by an abort, sends only one request. Each retry opens a new
		// dialog with its own flag.
		bool alreadyEnteredCode = false;
		
		Action<string> enterCodeAction = delegate(String text)
		{
			if ( alreadyEnteredCode ) 
			{
				return;
			}
			alreadyEnteredCode = true;
			
			DEServerRequest request = null;

            // User pressed OKAY. 
			String code = UIColorCoding.StripColorCodes( text );
			
			code = code != null ? code.Trim() : null;
			// An empty or blank entry, or one stripped to null, becomes the skip text. That text
			// is sent to the server like a code, but without the validating message.
			if ( String.IsNullOrEmpty(code) ) 
			{
				code = "* No referral code used *";
			}

			// Codes are first checked locally as promo or referral codes. Anything else plays the
			// error sound, reports invalid_referral_code and reopens the dialog without a server
			// call.
			if ( code == "* No referral code used *" || 
				 DEReferralCode.IsValidPromoCode( code ) || 
				 DEReferralCode.IsValidReferralCode( code ) ) 
			{
				DEDebug.Log( "Sending use_referral_code=" + code );

				// This is a valid *enough* code...
				request = new DEServerRequest();
				request.SetString( "action", "use_referral_code" );
				
				if ( code != "* No referral code used *" ) 
				{
					UserMessages.ReportId( "validating_code" );
				}
				
				request.SetString( "code", code );
				request.SetResponseCallback( delegate( DEObjectData data )
				{ 
					// A null response reopens the dialog. An error text id is shown and also
					// reopens it. Otherwise any positive success_gold is granted and announced,
					// and referralCodeUsed is set, which ends the waiting step.
					if ( data == null ) 
					{
						// Try again.
						DisplayEnterReferralCodeDialog();
					}
					else if ( data.GetString( "error_message_text_id" ) != null ) 
					{
						// Likely code is not real.
						UserMessages.ReportId( data.GetString( "error_message_text_id" ) );
						
						// Try again.
						DisplayEnterReferralCodeDialog();
					}
					else
					{
						if ( data.GetInt( "success_gold" ) > 0 ) 
						{
							int promoCodeGoldAmount = data.GetInt( "success_gold" );

							Game.lastKnownHomeTown.GiveGold( promoCodeGoldAmount, String.Empty, String.Empty );

                            AudioManager.Play( "collect_vault_contents" );

							// Tell the user all about it.
							UserMessages.Report( UIText.Get( "earned_gold_from_referral", promoCodeGoldAmount.ToString() ) );
						}

						// Full fill user's scripted events.
						Game.lastKnownHomeTown.referralCodeUsed = code;
					}
				} );
				Game.serverConnection.Enqueue( request );
			}
			else
			{
				AudioManager.Play( "ui_structure_cannot_place" );

				UserMessages.ReportId( "invalid_referral_code" );

				// Try again.
				DisplayEnterReferralCodeDialog();
			}
		};

		PopupWindows.CloseAllPopUpWindows();
		
		// See if code got copied into clipboard (ideal for empire giveaway offer).
		String clipboardContent = String.Empty;
        // The field is prefilled from the clipboard only when the whole clipboard text validates
        // as a promo or referral code. Otherwise it starts empty.
        String clipboard = UniClipboard.GetText();
		if ( !String.IsNullOrEmpty( clipboard ) )
		{
			if ( DEReferralCode.IsValidPromoCode( clipboard ) || DEReferralCode.IsValidReferralCode( clipboard ) )
			{
				// This is a string that is very likely to be a copied code.
				clipboardContent = clipboard;
			}
		}

		bool allowAbort = true;
		// allowAbort is false on Android and on the three Metro player targets, and true
		// everywhere else.
		if ( Application.platform == RuntimePlatform.Android || 
			 Application.platform == RuntimePlatform.MetroPlayerARM || 
			 Application.platform == RuntimePlatform.MetroPlayerX64 || 
			 Application.platform == RuntimePlatform.MetroPlayerX86 ) 
		{
			// These operative systems do not allow codes to be entered after tutorial has proceeded to next part...
			allowAbort = false;
		}
		
		// The abort delegate calls the same action with null text, so skipping goes through the
		// same path as OK. Input is capped at 15 characters. The last argument is an A/B test
		// value for this world id, defaulting to false.
		PopupWindows.DisplayTextEntryPopUp( UIText.Get( "referral" ),
											UIText.Get( "enter_referral_or_promo_code" ),
											clipboardContent,			// Initial value.
											delegate( String text ) 	// Ok action.
											{
												enterCodeAction( text );
											},
											delegate() 					// Abort action.
											{
												enterCodeAction( null );
											},
											15 /*charLimit*/, 
											"okay_exclamation", 
											75, 75, 
											"skip",
											allowAbort,
											DEABTestManager.GetBoolValue(Game.lastKnownHomeTown.worldId, "enter_promo_code_force_text", false) );
	}
	
	// -----------------------------------------------------------------------------------------------------------------
	public override void OnAdd()
	{
		// Overwrite some branded content.
		String characterIcon = "thief_icon";
		// Chooses the narrator portrait's sprite id by game version before any narrator step can
		// show it.
		if ( Game.isMiddleEasternVersion )
		{
			characterIcon = "henchman_italian_mafia_icon";
		}

		// Only the inner character_sprite's sprite id is changed, and only when the overlay
		// control could be created.
		Priralin.UIControl_Container IE_character_inner_left = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>( "character_overlay_inner_left" );
		if ( IE_character_inner_left != null )
		{
			Priralin.UIControl_Sprite character = IE_character_inner_left.FindControl<Priralin.UIControl_Sprite>( "character_sprite", true );
			character.info.spriteId = characterIcon;
		}
	}

	// -----------------------------------------------------------------------------------------------------------------
	public override void OnRemove()
	{
		// Nulling the queue stops Update and makes later Add calls log an error. CleanUp then
		// hides the narrator and resets UIGroupState.
		base.OnRemove();
		events = null;
		
		CleanUp();
	}

	// -----------------------------------------------------------------------------------------------------------------
	private void CleanUp()
	{
		IntroEvent.HideCharacterOverlay();

		// Make user have his UI back.
		UIGroupState.Reset();
	}
	
	// -----------------------------------------------------------------------------------------------------------------
	public override bool Update()
	{
		// Only the head step is updated, so steps run strictly in queue order and one that keeps
		// returning false blocks all later ones. Returns true while steps remain, false once the
		// queue is empty or gone.
		if ( events != null && events.Count > 0 ) 
		{
			if ( events[ 0 ].Update() ) 
			{
				events.RemoveAt( 0 );
			}
			
			return true;
		}
		
		return false;
	}
	
	// -----------------------------------------------------------------------------------------------------------------
	private void AddCameraZoomEvents( float zoomInSeconds, bool allowCameraBreak, float initial = 40.0f, float final = 23.0f )
	{
		// Prepare user to read tutorial.
		events.Add( new IE_Delegate( delegate()
        {
			// Make sure current menu is off. During this dialog we don't want the player to build anything.
			UIGroupState.allowUserMapNavigation = false;

			// Return immediately.
			return true;
        } ) );
		
        // Zoom on new world.
		events.Add( new IE_Camera( initial /*at*/, new Vector2( 27.6f, 21.7f ) /*focus*/, 0.0f /*duration*/, true, false ) );
		// The step before this one has zero duration, so it jumps straight to initial. This one
		// eases to final over zoomInSeconds at the same focus (27.6, 21.7), for example 40 to 23
		// over 5 s in the first part.
		events.Add( new IE_Camera( final /*at*/, new Vector2( 27.6f, 21.7f ) /*focus*/, zoomInSeconds /*duration*/, true, allowCameraBreak ) );
	}
	
	// -----------------------------------------------------------------------------------------------------------------
	private void AddInitialCameraZoomEvents()
	{
        // Opening zoom for returning players: 23 to 15 over 8 s, with camera break allowed.
        AddCameraZoomEvents( 8.0f /*zoomInSeconds*/, true, 23.0f /*initial*/, 15.0f /*final*/ );
	}
	
	// -----------------------------------------------------------------------------------------------------------------
	private void AddReferralTipWindowEvents()
	{
		AddSingle(delegate()
        {
			// A one-shot step that shows the dismissable referral tip. Its callback is empty, and
			// the queue moves on without waiting for the tip to close.
			PopupWindows.DisplayDismissableTipPopUp( "referral_tip", 
													 UIText.Get( "tip" ),
													 UIText.Get( "referral_tip" ),
													 delegate()
													 {
													 }, 
													 75, 
													 75,
													 "okay_exclamation",
													 null,
													 true,
													 true );

		});

	}

    // -----------------------------------------------------------------------------------------------------------------
    private void AddWP8AlarmQueryEvents()
	{
        // done is set only by the follow-up info popup. displayed makes the question appear on the
        // step's first tick only.
        bool done = false;
        bool displayed = false;
        // Shows the alarm question on the first tick, then holds until the info popup that follows
        // either answer is confirmed or closed. Yes stores WPAllowAlarms as 1 and no stores 0,
        // before that info popup opens.
        events.Add( new IE_Delegate( delegate()
        {
            if (!displayed)
            {

                Action postDialogAction = delegate()
                    {
                        Action onDone = delegate()
                        {
                            done = true;
                        };

                        PopupWindows.DisplayConfirmPopUp(UIText.Get("info"),
                            UIText.Get("alarm_request_postinfo"),
                            onDone,
                            60 /* okayButtonW */, 60 /* okayButtonH */,
                            "okay",
                            onDone, true, true);
                    };

                PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("info"), // title
                    UIText.Get("alarm_request"), // body message
					delegate() { 
						UnityEngine.PlayerPrefs.SetInt("WPAllowAlarms", 1);
						postDialogAction(); 
					},
					60 /* yesButtonW */, 60 /* yesButtonH */,
					"yes",
					"no", delegate() { 
						UnityEngine.PlayerPrefs.SetInt("WPAllowAlarms", 0);
						postDialogAction(); 
					}, 
					false /*allowCloseButton*/, true /* tapOutsideToClose*/, null);
                displayed = true;
				// Marked done as soon as the question is shown, before the player answers.
				UnityEngine.PlayerPrefs.SetInt( "WP8AlarmDialogDone", 1 );
            }

            return done;

        }, -1.0f));
	}

	// -----------------------------------------------------------------------------------------------------------------
	private void AssignHouseToAllUnjailedUnits() 
	{
		// Assign house to all units that are not in jail.
		for( int i = 0; i < Game.lastKnownHomeTown.UnitCount(); i++ ) 
		{
			// Each unit that is not the van, has no house and is not in either jail state gets the
			// first house in the world and is sent to it, so they all share that one house. Units
			// that already have a house are skipped, so calling this on every tick does not resend
			// them.
			DEObject_Unit unit = Game.lastKnownHomeTown.GetUnitByIndex( i );
			if ( unit != null && 
				 !( unit is DEObject_Vehicle_Van ) && 
			     unit.house == null && 
				 unit.stateMachine.currentStateId != (int)UnitState.AIState.InJail_Pooped &&
				 unit.stateMachine.currentStateId != (int)UnitState.AIState.InJail_SpecialWing ) 
			{
				unit.house = Game.lastKnownHomeTown.RetrieveFirst<DEObject_House>();
				unit.SetState( (int)UnitState.AIState.GoHouse );
			}
		}
	}
	
	// -----------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// Ensures that a structure is selected. If none is already selected, we select the first structure of this type available.
	/// </summary>
	/// <returns>
	/// The selected structure of type T. If it is null, due to none of this type existing, this method will always return null.
	/// </returns>
	private T EnsureBuildingIsSelected<T>() where T:DEObject_Structure
	{
		// If player does not have a structure of this selected, we select it for him.
		T structure = Input_StructureMovement.GetSelectedStructures().Count > 0 ? Input_StructureMovement.GetSelectedStructures()[ 0 ] as T : (T)null;
		// The current selection is accepted only if its first entry is a T. Otherwise the first T
		// in the home town is selected, the input state is forced to Selected, and the selection
		// is read back. With no T in the world, null is passed to SelectStructure.
		if ( structure == null ) 
		{
			Input_StructureMovement.SelectStructure( Game.lastKnownHomeTown.RetrieveFirst<T>(), false );
			Input_StructureMovement.ForceState( Input_StructureMovement.State.Selected );

			structure = Input_StructureMovement.GetSelectedStructures().Count > 0 ? Input_StructureMovement.GetSelectedStructures()[ 0 ] as T : (T)null;
		}
		
		return structure;
	}
	
	// -----------------------------------------------------------------------------------------------------------------
	private void AddPrepareTutorialUIEvent()
	{
		// Runs as a step of its own, so the lock applies when the queue reaches this point, not
		// when the section is queued.
		events.Add( new IE_Delegate( delegate()
		{
			// Disable a bunch of visuals that may distract the user.
			UIGroupState.allowLeftPanel = false;
			UIGroupState.allowRightPanel = false;
			UIGroupState.allowPlayerInfo = false;
			UIGroupState.allowUserMapNavigation = false;
			UIGroupState.allowObjectivesNotification = false;

			return true;
		} ) );
	}
	
	// -----------------------------------------------------------------------------------------------------------------
	private void Add( IE_Delegate.Action action )
	{
		// Also guards against calls after OnRemove, when the list is null. Either case logs an
		// error instead of appending.
		if ( action != null && events != null ) 
		{
			events.Add( new IE_Delegate( action ) );
		}
		else
		{
			DEDebug.LogError( "Null pointer" );
		}
	}
	
	// -----------------------------------------------------------------------------------------------------------------
	private void AddSingle( System.Action action )
	{
		if ( action != null ) 
		{
			// Wraps a plain action as a step that completes on its first tick. -1 is passed as the
			// step's userData.
			events.Add( new IE_Delegate( delegate()
	        {
				action();
	
	            return true;
	        }
			, 
			-1.0f /*userData*/ ) );
		}
	}


	// -----------------------------------------------------------------------------------------------------------------
	public static void AutoInitSinglePlayerMission( DEGameState world )
	{
		// A handler is attached every time. The guided mission is queued only for world 21 while
		// level 0's best destruction is below 100%. Any other mission, or a replay after full
		// destruction, gets just a 1 s camera zoom.
		UIHandler_TutorialController tutorial = Map.mapRoot.AddHandler<UIHandler_TutorialController>();

		// Detect SP missions.
        if ( world.worldId == 21 /* first SP mission */ &&
			 Game.lastKnownHomeTown.gameStats.singlePlayerLevelInfo[ 0 ].bestDestruction < 1.0f
			)
		{
			tutorial.AddSinglePlayerTutorialMissionEvents();
		}
		else 
		{
			tutorial.AddCameraZoomEvents( 1.0f, true /*allowCameraBreak*/ );
        }		
	}
	
	// -----------------------------------------------------------------------------------------------------------------
	private void AddHenchmenEvents() 
	{
		events.Add( new IE_Wait( 0.1f ) );

        // Prepare tutorial and camera.
		AddPrepareTutorialUIEvent();

		AddCameraZoomEvents( 4.0f /*zoomInSeconds*/, false, 40 /*initial*/, 23 /*final*/ );

		
		events.Add( new IE_Wait( 1.0f ) );

        // Update funnel.
        events.Add( new IE_AnalyticsFunnelEvent( "tutorial", "steph_1", "steph_1" ) );

        // Speak.
        events.Add( new IE_ShowCharacter( true, IntroEvent.COverlayAlignment.Top ) );
		
		// Plays the unlock sound once the narrator overlay is up and before the three bubbles.
		events.Add( new IE_Delegate( delegate() 
        {			
			AudioManager.Play( "henchman_unlocked" );
			return true;
		} ) );
		
        events.Add( new IE_ShowTalkBubbleI( "tutorial_henchmen_0", 10.0f, false ) );
		events.Add( new IE_ShowTalkBubbleI( "tutorial_henchmen_1", 10.0f, false ) );
        events.Add( new IE_ShowTalkBubbleI( "tutorial_henchmen_2", 10.0f, false ) );
        events.Add( new IE_HideCharacter() );
		
        // Open henchmen window.
        events.Add( new IE_AnalyticsFunnelEvent( "tutorial", "steph_2", "steph_2" ) );
		
		events.Add( new IE_Camera_FocusOnBuilding( delegate() 
		{ 
			return Game.lastKnownHomeTown.RetrieveFirst<DEObject_Mansion>(); 
		} ) );

		events.Add( new IE_ShowCharacter( true, IntroEvent.COverlayAlignment.Top ) );
        events.Add( new IE_ShowTalkBubbleI( "tutorial_henchmen_3", 10.0f, false ) );
		
		events.Add( new IE_HideCharacter() );

		// Disable careless infobuttons.
		bool disabledHenchmenButton = false;

        // Finishes once the home town has a henchman. It keeps the mansion selected, points at the
        // henchmen button, then at the named henchman's button until a hire button exists, and
        // then at the hire button.
        Add( delegate()
        {
			DEObject_Mansion mansion = EnsureBuildingIsSelected<DEObject_Mansion>();
			
			// Disable careless InfoButtons during tutorial.
			DisableInfoButtonsRecursively( Game.uiSafeArea, ref disabledHenchmenButton );
			
			if ( mansion != null ) 
			{
				IntroEvent.IndicateButton( "henchmenButton", "tutorialArrow_Down" );
			}
			
			if ( ((Priralin.UIControl_Container)Game.uiSafeArea).FindControl<Priralin.UIControl>( "hire_henchman_button", true ) == null ) 
			{
				IntroEvent.IndicateButton( "henchman_inspector_jones_name_button", "tutorialArrow_Down" );
			}
			else
			{
				IntroEvent.StopIndicatingButton( "henchman_inspector_jones_name_button", "tutorialArrow_Down", -1, false );
				IntroEvent.IndicateButton( "hire_henchman_button", "tutorialArrow_Up" );
			}
			
            return Game.lastKnownHomeTown.henchman != null;
		} );
		
		// Give user some time to read the help box.
		events.Add( new IE_Wait( 1.0f ) );

		events.Add( new IE_ShowCharacter( true, IntroEvent.COverlayAlignment.Top ) );
		events.Add( new IE_ShowTalkBubbleI( "tutorial_henchmen_4", 10.0f, false ) );
		events.Add( new IE_HideCharacter() );
		
		// Now use spawn Soldier interface using our henchman's power in a store.
		events.Add( new IE_Camera_FocusOnBuilding( delegate() 
		{ 
			return Game.lastKnownHomeTown.RetrieveFirst<DEObject_LawOffice>(); 
		} ) );

		bool disabledInfoButtons = false;
        // Finishes as soon as the soldier entry in the law office's train menu can be indicated,
        // and only while the law office is not upgrading.
        Add( delegate()
        {
			DEObject_LawOffice lawOffice = EnsureBuildingIsSelected<DEObject_LawOffice>();
			
			// Disable careless InfoButtons during tutorial.
			DisableInfoButtonsRecursively( Game.uiSafeArea, ref disabledInfoButtons );
			
			if ( lawOffice != null &&
				 !lawOffice.upgrading ) 
			{
				// Indicate the train button.
				IntroEvent.IndicateButton( "trainButton", "tutorialArrow_Down" );

				// Indicate Mafia soldier on the train menu.
				if ( IntroEvent.IndicateButton( "soldier_TrainButton", "tutorialArrow_Down" ) ) 
				{
					return true;
				}
			}
			
			return false;
		} );

		// Give user some time to read what the henchman feature does.
		events.Add( new IE_Wait( 4.0f ) );
		
		// Repeats until the soldier arrow's removal reports true.
		Add( delegate()
        {
			// Cleanup indicators.
			return IntroEvent.StopIndicatingButton( "soldier_TrainButton", "tutorialArrow_Down", -1, false );
		} );

        // Update funnel.
        events.Add( new IE_AnalyticsFunnelEvent( "tutorial", "steph_3", "steph_3" ) );

        events.Add( new IE_Wait( 0.1f ) );
		
		// Sends hire_henchman with henchmanTutorialComplete set, closes popups and resets
		// UIGroupState, so the UI is back to normal before the last funnel marker.
		Add( delegate()
        {
			// Mark tutorial complete.
			DEObjectData request = new DEObjectData();
			request.SetString( "id", "hire_henchman" );
			request.SetBool( "henchmanTutorialComplete", true );
			GameScreen_Town_Home.sendMessageFunc( request, false );
			
			// Close previously open menus.
			PopupWindows.CloseAllPopUpWindows();
	        UIGroupState.Reset();
			
			return true;
		} );

        // Update funnel.
        events.Add( new IE_AnalyticsFunnelEvent( "tutorial", "steph_4", "steph_4" ) );
	}
	
	// -----------------------------------------------------------------------------------------------------------------
	public static void DisableInfoButtonsRecursively( Priralin.UIControl_Container container, ref bool alreadyDisabled )
	{
		// Searches the whole Game.uiSafeArea tree, disabling the first button and blanking the
		// first label in every container whose id is info_button. The flag is set only if at least
		// one was found, so callers keep retrying on each tick until the buttons exist and then
		// stop.
		if ( !alreadyDisabled ) 
		{
			int count = 0;
			
			// Find all widgets called info_button.
			Game.uiSafeArea.Accept( delegate( Priralin.UIControl elem, int depth ) 
			{
				if ( elem.id == "info_button" && elem is Priralin.UIControl_Container ) 
				{
					(elem as Priralin.UIControl_Container).FindControl<Priralin.UIControl_Button>( true ).enabled = false;
					(elem as Priralin.UIControl_Container).FindControl<Priralin.UIControl_Label>( true ).text = String.Empty;
					++count;
				}
				
				return Priralin.VisitResult.Continue;
			} );
			
			if ( count > 0 )
			{
				alreadyDisabled = true;
			}
		}
	}
	
	// -----------------------------------------------------------------------------------------------------------------
	public static void AutoInit( DEGameState world )
	{
		// The handler is added even when tutorials are disabled. With the disableTutorials pref at
		// 1 the story chain stays empty, and the fallback at the end still queues the zoom and
		// possibly the referral tip. Otherwise only towns with id 2 or above 14 that are not
		// single-player levels get the chain below.
		UIHandler_TutorialController tutorial = Map.mapRoot.AddHandler<UIHandler_TutorialController>();

		if ( PlayerPrefs.GetInt( "disableTutorials" ) == 1 )
		{
			// Skip all tutorials.
		}
		// Detect new-user brand new tutorial.
		else if ( ( world.worldId == 2 || world.worldId > 14 ) 
		     && !DESinglePlayerLevelInfo.IsSinglePlayerLevel(world.worldId)
		   )
		{
			// Tutorial first part, this is the main story line.
			if ( world.RetrieveFirst<DEObject_LawOffice>() == null ) 
			{
				// Sections are chosen from the home town's state now and queued in this order. A
				// returning player starts at the first one still unfinished, and only a town
				// without a law office starts from the very beginning.
				tutorial.AddPart1Events();
			}

			// No matter if this is a new or old user, we need to go through this events.
			if ( Game.lastKnownHomeTown.gameStats.singlePlayerLevelInfo[ 0 ].bestDestruction < 1.0f ) 
			{
            	tutorial.AddBailUnitsEvents();
            	tutorial.AddFirstRaidEvents();
			}
			
			// The mansion upgrade is queued only when a mansion exists at level 1 or lower.
			if ( Game.lastKnownHomeTown.RetrieveFirst<DEObject_Mansion>() != null && Game.lastKnownHomeTown.RetrieveFirst<DEObject_Mansion>().level <= 1 ) 
			{
				tutorial.AddUpgradeMansionEvents();
			}
			
			if ( !Game.lastKnownHomeTown.HasObjectsOfType<DEObject_Shop>() ) 
			{
				tutorial.AddBuildStoreEvents();
			}

			// The cannon and cop raid sections go together. The hutch section is queued before
			// them when fewer than two hutches exist.
			if ( !Game.lastKnownHomeTown.HasObjectsOfType<DEObject_Cannon>() ) 
			{
				if ( Game.lastKnownHomeTown.CountObjectsOfType<DEObject_Hutch>() < 2 ) 
				{
					tutorial.AddBuildBuildingCoEvents();
				}

				tutorial.AddBuildCannonEvents();

				// No matter if this is a new or old user, we need to go through this events.
				tutorial.AddCopRaidEvents();
			}
			
			String playerName = Game.lastKnownHomeTown.playerName;
			// A name that is missing or shorter than 2 characters queues the name section and the
			// objectives section together.
			if ( playerName == null || playerName.Length < 2 ) 
			{
				tutorial.AddInputNameEvents();
				tutorial.AddShowAchievementsWindowEvents();
			}
			
			if ( String.IsNullOrEmpty( Game.lastKnownHomeTown.referralCodeUsed ) )
			{
				// The referral prompt is shown only while no code is stored and the mansion is at
				// level 2 or lower.
				DEObject_Mansion mansion = Game.lastKnownHomeTown.RetrieveFirst<DEObject_Mansion>();
				if ( mansion != null && mansion.level <= 2 ) 
				{
					tutorial.AddInputReferralCodeEvents();
				}
			}
			
			// The henchman section is queued when henchmanId equals -2 and at least one henchman
			// is unlocked.
			if ( Game.lastKnownHomeTown.henchmanId == -2 &&
			     DEHenchmen.CountUnlocked( Game.lastKnownHomeTown ) > 0 ) 
			{
				tutorial.AddHenchmenEvents();
			}
			
			// Allow players to purchase optional buildings...
			if ( Game.lastKnownHomeTown.CountObjectsOfType<DEObject_Shop>() < 2 ) 
			{
				// The opening zoom is added only when nothing is queued yet, so it comes before
				// the open-ended soft steps instead of interrupting a scripted section.
				if ( tutorial.events.Count == 0 ) 
				{
					tutorial.AddInitialCameraZoomEvents();
				}

				tutorial.AddSoftEventsToPurchaseStructure( "extractorSilver", 2 );
			}
			
			if ( Game.lastKnownHomeTown.CountObjectsOfType<DEObject_House>() < 4 )
            {
                if (tutorial.events.Count == 0)
                {
                    tutorial.AddInitialCameraZoomEvents();
                }

                tutorial.AddSoftEventsToPurchaseStructure("house", 4);
            }
			
			// User must acquire best destruction rating of their initial target.
			if ( Game.lastKnownHomeTown.gameStats.singlePlayerLevelInfo[ 1 ].bestDestruction < 0.5f ) 
			{
				if ( tutorial.events.Count == 0 ) 
				{
					tutorial.AddInitialCameraZoomEvents();
				}
				
				tutorial.AddBailMoreUnitsEvents();
			}
			
			// Crew cards are taught only when nothing else is queued, fewer than 4 cards have been
			// used, the card system's level is reached and at least 2 key items are held.
			if ( tutorial.events.Count == 0 && 
			     Game.lastKnownHomeTown.crewCardsUsed < 4 && 
				 GameScreen_Town_Home.ReachedMinimumLevelForCardSystem() &&
				 Game.lastKnownHomeTown.inventory != null && 
				 Game.lastKnownHomeTown.inventory.CountItemsOfType<DEItem_Key>() >= 2 ) 
			{
				tutorial.AddUseCrewCardsEvents();
			}
		}
		
		// Fallback for an empty queue, including when tutorials are disabled: the opening zoom,
		// plus the referral tip once per static lifetime for a mansion at level 3 or higher.
		if ( tutorial.events.Count == 0 ) 
		{
			tutorial.AddInitialCameraZoomEvents();

			if ( Game.lastKnownHomeTown != null )
			{
				DEObject_Mansion mansion = Game.lastKnownHomeTown.RetrieveFirst<DEObject_Mansion>();
				if ( mansion != null && mansion.level >= 3 && !addedReferralTipWindowEvents ) 
				{
					tutorial.AddReferralTipWindowEvents();
					addedReferralTipWindowEvents = true;
				}
			}
        }
	}
}
