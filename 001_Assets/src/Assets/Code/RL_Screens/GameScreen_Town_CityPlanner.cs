/*
 * Lets the player edit a city planner layout. OnActivate snapshots the home town as currentCity,
 * loads the selected layout as world, copies object states and player and group fields into it,
 * and temporarily makes it the last known home town. Edits go through SendMessage, which applies
 * each message locally and queues it for the server; create messages become imports, and pieces
 * whose import fails go back to the buildings bar. On deactivation the layout is saved and the
 * home town is restored from the snapshot taken on activation.
 */
using System.Collections.Generic;
using UnityEngine;
using Priralin;

public class GameScreen_Town_CityPlanner : GameScreen_Town_Editor {
    /// <summary>
    /// Static so other code can reach the home-town copy; it is null outside this screen.
    /// </summary>
    public static DEGameState currentCity = null;
	private Dictionary<string, DEObjectQuantity> _availableBuildings;
	public DEObjectQuantity selectedObjectType;
	private UIGroup_CityPlannerBuildingsPanel buildingsPanel;

	private DEObjectData currentCityData;
	
	public GameScreen_Town_CityPlanner() {
	}

	public Dictionary<string, DEObjectQuantity> availableBuildings {
		get {
			return _availableBuildings;
		}
	}

	public override void OnActivate () { 
		// Kept serialized so OnDeactivate can restore the real home town after the layout replaces
		// it below.
		currentCityData = Game.lastKnownHomeTown.ToData();
		currentCity = DEGameState.FromData(currentCityData);
        currentCity.ProcessAddAndRemoveLists();
		
		world = DEGameState.FromData(GameScreen_CityPlannerSelector.GetLayout(UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex));
        world.ProcessAddAndRemoveLists();
		
		world.ImportObjectStatesFrom (currentCity);

		// Removables are cleared from the layout after the state import.
		world.RemoveAllRemovables ();

		world.worldId = currentCity.worldId;
        world.groupId = currentCity.groupId;
        world.playerName = currentCity.playerName;
        world.groupName = currentCity.groupName;
        world.groupStatus = currentCity.groupStatus;
        world.playerIcon = currentCity.playerIcon;
        world.bannedFromChatUntil = currentCity.bannedFromChatUntil;
		
		// The layout stands in as the home town until OnDeactivate restores the snapshot.
		Game.SetLastKnownHomeTown(world);
		
		base.OnActivate();
		
		//The Structures Bar:
		buildingsPanel = new UIGroup_CityPlannerBuildingsPanel();
		uiGroupManager.Add(buildingsPanel);
		
		//The chat button, to receive chat messages:
		uiGroupManager.Add (new UIGroup_ChatWindow());
		
		//Structure options panel:
		uiGroupManager.Add(new UIGroup_StructureOptionsPanel_CityPlanner());

		// First initialised without a message callback; it is initialised again further down with
		// SendMessage.
		Input_StructureMovement.Init(world, null);
		
		Analytics.LogScreen("cityPlanner");
		
		UIControl_Container button_clearStructures = UIGroup.CreateTextButton(UIText.Get("remove_all"), UIColor.green, "25%ss, 10%ss");
		button_clearStructures.MakeInfoUnique().align = "right top";
		button_clearStructures.info.offset = "-1%ss,11%ss";
		button_clearStructures.FindControl<UIControl_Button>(true).AddHandler(null, delegate(UIControl owner) {
			PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("confirm"), UIText.Get("remove_all_confirm"), delegate {
				Input_StructureMovement.CancelStructureActions();
				Input_StructureMovement.SelectStructure(null, false);
				DEObjectData messageData = new DEObjectData();
				messageData.SetString("id", "removeAll");
				SendMessage(messageData);
				//clear the structures bar finally:
				RebuildStructuresBar();
				// Resetting the count lets the import offer in Update fire again when the count
				// reaches 60 with an empty layout.
				world.SetUpdateCount (0);
			}, 60, 60, "okay", "cancel", null, true, true);
		});
		button_clearStructures.MakeInfoUnique().id = "button_removeall";
		button_clearStructures.FindControl<UIControl_Button>(true).AddHandler(delegate(UIControl c) {
			(c as UIControl_Button).enabled = !(world == null || world.ObjectCount() == 0);
			return true;
		});
		button_clearStructures.FindControl<UIControl_Button>(true).AddHandler(new UIHandler_ColorEnableButton());
		Game.uiSafeArea.Add (button_clearStructures);
		
		UIControl_Container button_leaveCityPlanner = UIGroup.CreateTextButton(UIText.Get("done"), UIColor.green, "25%ss, 10%ss");
		button_leaveCityPlanner.MakeInfoUnique().align = "right top";
		button_leaveCityPlanner.info.offset = "-1%ss,1%ss";
		button_leaveCityPlanner.FindControl<UIControl_Button>(true).AddHandler(null, delegate(UIControl owner) {
			ExitCityPlanner();
		});
		button_leaveCityPlanner.MakeInfoUnique().id = "button_done";
		Game.uiSafeArea.Add (button_leaveCityPlanner);

		Input_StructureMovement.Init (world, SendMessage);

		// Each queued edit is sent with this action and the current layout index.
		messageQueue = new DECommandQueue();
		messageQueue.SetField("action","cityplanner_edit_action");
		messageQueue.SetField("layoutIndex",UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex.ToString());
		
		RebuildStructuresBar();
	}

	private void ExitCityPlanner() {
		Input_StructureMovement.CancelStructureActions();

		// The thumbnail is taken before switching screens, while the layout is still shown.
		Texture2D screenshot = GameScreen_CityPlannerSelector.ThumbnailCreator.CaptureScreenshotOfWorld();
		GameScreen_CityPlannerSelector.SetThumbNail (UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex, screenshot);
		// The home-town data is handed to the selector screen as its loaded data.
		GameScreen_Load.loadedData = currentCity.ToData();
		Game.ActivateScreen(GameScreenId.CityPlannerSelector);
	}

	public void RebuildStructuresBar() {
		_availableBuildings = DEObjectQuantity.MakeAvailableBuildingsList(currentCity, world);
		buildingsPanel.Rebuild();
	}

	public override void Update () {
		base.Update();
		
		if (world != null) {
			world.Update();
		}
		
		UpdateInput();

		DEChatClientManager.Update();

		// Because of the equality test, the offer shows once, at update 60, for an empty layout.
		// Accepting it flushes pending edits, replaces the layout with a home-town clone, rebuilds
		// the bar and asks the server to do the same import.
		if (world.updateCount == 60 && world.ObjectCount() == 0) {
			PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("info"), UIText.Get("import_layout_offer"), delegate {
				messageQueue.Flush();

				Input_StructureMovement.CancelStructureActions();
				world = DEGameState.FromData(currentCity.ToData());//Create a clone;
				world.RemoveAllRemovables();
				RebuildStructuresBar();
				Input_StructureMovement.Init (world, SendMessage);

				DEServerRequest serverData = new DEServerRequest();
				serverData.SetString("action","cityplanner_import_main_city");
				serverData.SetInt ("layoutIndex" ,UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex);
				Game.serverConnection.Enqueue(serverData);
			}, 60, 60, "okay", "cancel", null, true, true);
		}
		if (Input.GetKeyUp(KeyCode.Escape)) {	
			ExitCityPlanner();
		}
	}
 
	/// <summary>
	/// Settles any structures already in motion first: it tries to commit them, and cancels if some
	/// are still moving. Then it takes the next piece from the bar and starts moving it at the
	/// touch position.
	/// </summary>
	public void StartDraggingOutBuilding(DEObjectQuantity objectQuantity, UIControl_Container button, Vector2 position) {
	
		if (Input_StructureMovement.GetMovingStructures().Count > 0) {
			Input_StructureMovement.CommitBuild(false);
			if (Input_StructureMovement.GetMovingStructures().Count > 0) {
				Input_StructureMovement.CancelBuild();
			}
		}

		// The piece leaves the bar here; SendMessage puts it back if its import fails.
		DEObjectDescriptor buildingResult = objectQuantity.GetAndRemoveNext();
		DEObject_Structure dragStructure = buildingResult.Instantiate () as DEObject_Structure;
		Input_StructureMovement.BuildStructureAtPosition(dragStructure, Map.TouchPosToMap(Input.mousePosition));
		Input_StructureMovement.StartMoving();
	}

	/// <summary>
	/// Returns true only if the world accepted the message and it was queued. A create is turned
	/// into an import because pieces come from the home town.
	/// </summary>
	public bool SendMessage(DEObjectData message) { 
		//if its a create message, we will import into the server instead:
		if (message.GetString("id") == "create") {
			message.SetString("id", "importFromOtherGameState");
		}
		//process message in client as well:
		if (world.ProcessMessage(message)) {
			if(AddMessageToQueue(message)) {
				return true;
			}		
		} else if (message.GetString("id") == "importFromOtherGameState") {
			//This is an importFromOtherGameState message, did not make it to server. Return the object to the bar.
			if (message.GetString("objectTypeId") == "connection") {
				// Connections are returned as a new level-1 descriptor, not looked up in the home
				// town.
				DEObjectQuantity objectQuantity = GetObjectQuantity("connection", 1);
				if (objectQuantity != null) {
					DEObjectDescriptor buildingDesc = new DEObjectDescriptor();
					buildingDesc.objectTypeId = "connection";
					buildingDesc.level = 1;
					objectQuantity.Add(buildingDesc);
				}	
			} else {
				// Other pieces are looked up in the home town by objectId and returned with that
				// object's type and level.
				DEObject_Structure objectThatFailedToCommit = currentCity.RetrieveObject(message.GetInt("objectId")) as DEObject_Structure;
				if (objectThatFailedToCommit != null) {
					DEObjectQuantity objectQuantity = GetObjectQuantity(objectThatFailedToCommit.objectTypeId, objectThatFailedToCommit.level);
					if (objectQuantity != null) {
						DEObjectDescriptor buildingDesc = DEObjectDescriptor.FromObject(objectThatFailedToCommit);
						objectQuantity.Add(buildingDesc);
					}
				}
			}
		}
		return false;
	}

	public DEObjectQuantity GetObjectQuantity (string objectTypeId, int level) {
		// For example, type "tower" at level 2 gives the key "tower_level_2".
		string objectKey = objectTypeId + "_level_" +level;
		if (availableBuildings.ContainsKey (objectKey)) {
			return availableBuildings[objectKey];
		}
		return null;
	}

	private void UpdateInput() {
		// Input is ignored while a full-screen UI is open.
		if (UIGroupState.fullScreenUIOpen) {
			return;
		}
		
		// Map navigation runs only when structure movement returns true.
		if (Input_StructureMovement.Update()) {
			Input_MapNavigation.Update ();
		}
	}

	private void RemoveUIControl(string id) {
		UIControl control = Game.uiSafeArea.FindControl<UIControl>(id, true);
		if (control != null) {
			control.RemoveFromTree();
		}
	}
	
	/// <summary>
	/// The buttons are removed and the layout saved before the base deactivation flushes the queue.
	/// After that, the home town is rebuilt from the activation snapshot.
	/// </summary>
	public override void OnDeactivate() {
		RemoveUIControl("button_done");
		RemoveUIControl("button_removeall");
		
		GameScreen_CityPlannerSelector.SaveLayout (UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex, world.ToData());
		Input_StructureMovement.Shutdown();

		base.OnDeactivate();

		buildingsPanel = null;
		currentCity = null;
		Game.SetLastKnownHomeTown (DEGameState.FromData (currentCityData));
		currentCityData = null;
	}

	/// <summary>
	/// True only when the bar still has another piece of the same type and level.
	/// </summary>
	public override bool CanBuildMoreOf(DEObject_Structure structure) {
		if (structure != null) {
			DEObjectQuantity objectQuantity = GetObjectQuantity(structure.objectTypeId, structure.level);
			if (objectQuantity != null) {
				return objectQuantity.Peek() != null;
			}
		}
		return false;
	}
}
