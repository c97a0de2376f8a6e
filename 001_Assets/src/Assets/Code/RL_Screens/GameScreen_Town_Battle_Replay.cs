/*
 * Plays back a recorded or live battle. The static GoTo variants send a replay request and load
 * this screen, and OnActivate then calls Restart. Restart rebuilds the battle from the loaded
 * data, with a command builder that reads commands from the replay tape, and fast-forwards
 * silently with PreAdvanceBattle. Update steps the battle replaySpeed times per frame. For live
 * replays, Update_StreamReplayData polls the server and swaps in newer tape data until the final
 * frame arrives.
 */
using System;
using UnityEngine;
using Priralin;

public class GameScreen_Town_Battle_Replay : GameScreen_Town_Battle {

	/// <summary>
	/// Greater than 0 means a live replay, and playback is capped at this frame; 0 or less means a
	/// complete recording.
	/// </summary>
	public int liveBattleFrame;
	/// <summary>
	/// Polling waits until more than 4 seconds have passed since this time.
	/// </summary>
	private DateTime lastReceivedLiveReplayData;
	/// <summary>
	/// Allows only one stream request in flight; the response callback clears it.
	/// </summary>
	private bool streamRequestInProgress;
	public int replaySpeed = 1;
	/// <summary>
	/// Replaced by each streamed response, so the command builder picks up newly arrived commands.
	/// </summary>
	private DEObjectData battleData;
    
    private ReplayCameraController cameraController;

    /// <summary>
    /// Set after GoTo, because both GoTo overloads reset it to false.
    /// </summary>
    public static bool instantAttackMode = false;

	public static void GoTo (int townId, bool attackMade) {
		DEServerRequest serverData = new DEServerRequest();
		serverData.SetString("action","retrieve_last_replay"); 
		if (attackMade) {
			serverData.SetInt ("attackerId", townId);
		} else {
			serverData.SetInt ("targetId", townId);
		}		
        
		GameScreen_Load.Go(GameScreenId.Town_BattleReplay, serverData);

        instantAttackMode = false;
    }

    public static void GoTo (int battleId) {
		DEServerRequest serverData = new DEServerRequest();
		serverData.SetString("action","retrieve_replay"); 
		serverData.SetInt ("battleId", battleId);		

		GameScreen_Load.Go(GameScreenId.Town_BattleReplay, serverData);

        instantAttackMode = false;
    }
	
    public static void GoTo_InstantAttack(int battleId) {
        GoTo(battleId);
        // Must come after the call, since GoTo clears the flag.
        instantAttackMode = true;
    }

	public override void OnActivate () { 
		
		base.OnActivate ();

		Restart ();

		Analytics.LogScreen ("replay");
	}

	/// <summary>
	/// Can run again on an active screen, so any previous battle is disposed of before a new one is
	/// built.
	/// </summary>
	public void Restart () {
		battleData = GameScreen_Load.loadedData.GetData("battleData");

		if (battle != null) {
			battle.Dispose ();
		}

		DEDeathFrameData deathFrameData = null;
		// Death frame data is used only when the setting is on and the client summary carries
		// death data; otherwise it stays null.
		if (DE.settings.enableCrossPlatformReplaySynchronization) {
			DEBattleSummary clientProvidedSummary = DEBattleSummary.FromData (GameScreen_Load.loadedData.GetData ("clientProvidedSummary"));
			if (clientProvidedSummary != null && clientProvidedSummary.objectDeathData != null) {
				deathFrameData = DEDeathFrameData.FromBytes (clientProvidedSummary.objectDeathData);
			}
		}

        // Reads the battleData field at call time rather than a captured copy, so frames simulated
        // after a stream response use the new tape.
        Func<int, int, DEObjectData> replayCommandBuilder = delegate (int frameNumber, int cycleCommand) { 
			return DEBattle.GetCommandFromBattleData (battleData, frameNumber, cycleCommand);
		};
		battle = new DEBattle (GameScreen_Load.loadedData.GetData("targetData"), GameScreen_Load.loadedData.GetData("attackerData"), replayCommandBuilder, null, deathFrameData);
		// Returns before world, the UI groups and music are set up.
		if (battle.gameState.attacker == null) { //Can happen when replaying a battle you participated in and the attacker no longer has the CC anymore
			GameScreen_Town_Home.GoTo ();
			return;
		}
		battle.gameState.reinforcementsData = GameScreen_Load.loadedData.GetData("reinforcementsData"); 
		battleId = GameScreen_Load.loadedData.GetInt ("battleId");
		liveBattleFrame = battleData.GetInt("liveBattleFrame");
		if (liveBattleFrame > 0) {
			DEDebug.Log("Live battle frame=" + liveBattleFrame + "=> this is a live replay!");
			lastReceivedLiveReplayData = DE.serverNow;
		} else {
			battle.lastCommandCycle = DEBattleSimulator.GetLastCommandCycle(battleData);		
		}
		world = battle.gameState;

        if (!instantAttackMode) {
            uiGroupManager.Add (new UIGroup_HomeButton());
            uiGroupManager.Add (new UIGroup_ReplaySummary(liveBattleFrame <= 0));
            if (UIHandler_SettingsButton_TVModeOnOff.replayModeOn) {
                    uiGroupManager.Add (new UIGroup_NextBattleCountdown ());
            }
        } else {
            uiGroupManager.Add (new UIGroup_ReplaySummary(false));
        }
		uiGroupManager.Add (new UIGroup_BattleUnitsPanel());
		// Speed controls appear only for complete recordings that are not in instant attack mode.
		if (!instantAttackMode && liveBattleFrame <= 0) {
			uiGroupManager.Add (new UIGroup_ReplaySpeed());
		}
		uiGroupManager.Add (new UIGroup_ResourceMeters_NoRunes());
		uiGroupManager.Add (new UIGroup_ResourceMeters_Attacker());
		uiGroupManager.Add (new UIGroup_BattleTimer_Replay(this));
		uiGroupManager.Add (new UIGroup_MinMaxSkulls());
		if (liveBattleFrame > 0) {
			uiGroupManager.Add(new UIGroup_LiveReplay());
		}
		replaySpeed = 1;

		string[] musics = new string[] {"music_battle","music_battle_1","music_raid_victory_stinger"};
		// Next's upper bound is exclusive, so this picks index 0, 1 or 2.
		AudioManager.Play(musics[DE.random.Next(0,musics.Length)]);
		PreAdvanceBattle ();
        
        if (UIHandler_SettingsButton_TVModeOnOff.replayModeOn) {
            cameraController = new ReplayCameraController();
        }
	}

	/// <summary>
	/// Fast-forwards to a starting frame. For a recording it scans frames 0 to 12599 for the first
	/// "N_0" command key and starts 1000 frames earlier: a first command at frame 3000 gives 2000,
	/// and no command gives 11600. For a live replay it starts 7200 frames behind the live edge, so
	/// 9000 gives 1800 and 5000 clamps to 0.
	/// </summary>
	private void PreAdvanceBattle() {
		
		int targetFrame = 0;
		if (liveBattleFrame <= 0) {
			for(;targetFrame < 12600;targetFrame++) {
				if (battleData.ContainsKey (targetFrame + "_0")) {
					break;
				}
			}
			targetFrame -= 1000;//Make it harder to end up in a void spot.
		} else {
			//On refresh or other situations where we need to update back to this stage:
			targetFrame = liveBattleFrame - 7200;
		}
		if (targetFrame < 0) {
			targetFrame = 0;
		}
		DEDebug.Log("PreAdvanceBattle: targetFrame=" + targetFrame);
		// One visible update first; then rendering, audio and messages are turned off for the
		// silent loop and turned back on after a forced render.
		battle.Update();
		RenderObjectManager.Update();
        uiGroupManager.Update();
		RenderObjectManager.enabled = false;
		AudioManager.enabled = false;
		UserMessages.enabled = false;
		while(battle.gameState.updateCount < targetFrame) {
			battle.Update();
		}
		RenderObjectManager.ForceUpdate();
		RenderObjectManager.enabled = true;
		AudioManager.enabled = true;
		UserMessages.enabled = true;		
	}

	public override void OnDeactivate () {
        
        cameraController = null;
        
        UIGroupState.showConnectionWarningIndicator = false;
		
		if (battle != null) {
			battle.Dispose ();
			battle = null;
		}
		battleData = null;
		base.OnDeactivate();
	}

	public override void Update () {
		base.Update();
        
        if(!HasBattleEnded()) {
			// Steps up to replaySpeed times per frame, stopping early if the battle ends mid-loop.
			for(int replaySpeedCount = replaySpeed;replaySpeedCount > 0 && !battle.HasEnded();replaySpeedCount--) {
				//While in a live battle, limit replay tape to latest update count. Indicate that we're waiting for more data.
				if (liveBattleFrame <= 0 || (battle.gameState.updateCount < liveBattleFrame)) {
					battle.Update();
					UIGroupState.showConnectionWarningIndicator = false;
				} else {
					UIGroupState.showConnectionWarningIndicator = true;
				}
			}

			Input_MapNavigation.Update();
		
			UIGroupState.hasBattleEnded = false;
			
			// Streaming is polled only while the battle is still running.
			Update_StreamReplayData();
        } else {
        	UIGroupState.hasBattleEnded = true;
		}
		
		DEChatClientManager.Update();
        
        // The camera controller exists only in TV replay mode.
        if (cameraController != null && battle != null && !battle.HasEnded()) {
            cameraController.Update();
        }
	}

	/// <summary>
	/// Requests new tape data when the replay is live, no request is pending, and more than 4
	/// seconds have passed since the last data. Reinforcements are requested only while none are
	/// held. A "finalFrame" response sets liveBattleFrame to 0, which stops polling and lifts the
	/// playback cap.
	/// </summary>
	private void Update_StreamReplayData() {
		if (liveBattleFrame > 0 && !streamRequestInProgress) {
			if (DE.serverNow.Subtract (lastReceivedLiveReplayData).TotalSeconds > 4) {
				DEServerRequest serverData = new DEServerRequest();
				serverData.SetString("action","battle_stream_replay"); 
				serverData.SetInt ("battleId", battleId);		
				serverData.SetInt ("lastLiveBattleFrameReceived", liveBattleFrame);		
				serverData.SetBool ("fetchReinforcementsData", battle.gameState.reinforcementsData == null);		
				serverData.SetResponseCallback(delegate (DEObjectData streamedData) { 
					if (battle != null && battle.gameState != null && battle.gameState.reinforcementsData == null) {
						battle.gameState.reinforcementsData = streamedData.GetData("reinforcementsData");
					}
					battleData = streamedData.GetData("battleData");
					liveBattleFrame = streamedData.GetInt("liveBattleFrame");
					if (streamedData.GetBool("finalFrame")) {
						DEDebug.Log("Final battle frame data retrieved.");
						liveBattleFrame = 0;
					}
					lastReceivedLiveReplayData = DE.serverNow;
					streamRequestInProgress = false;
				});
				Game.serverConnection.Enqueue(serverData); 
				// Set after enqueueing and cleared only by the response callback.
				streamRequestInProgress = true;
			}
		}
	}
}
