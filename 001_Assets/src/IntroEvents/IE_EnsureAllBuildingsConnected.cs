/*
 * Holds the intro until every structure showing a road-collect bubble is connected to the network
 * and no structure is being moved. On the first Update it saves the UI permission flags, hides the
 * side panels and options bar, and allows map navigation and object selection. It restores the
 * saved flags only when it finishes. While the condition is unmet, it reports a reminder message
 * every 10 seconds of real time.
 */
using UnityEngine;

public class IE_EnsureAllBuildingsConnected : IntroEvent
{
    /// <summary>
    /// Starts at 0, so the first reminder appears on the first Update where the condition is unmet.
    /// </summary>
    private float timer = 0;
    private float connectedTimer = 0;
    
    private bool _allowLeftPanel;
    private bool _allowRightPanel;
    private bool _allowUserMapControl;
    private bool _allowObjectSelection;
    private bool _allowOptionsBar;
    private bool firstUpdate = true;
    
    
    
    public override bool Update() {
        if (firstUpdate) {
            this._allowLeftPanel = UIGroupState.allowLeftPanel;
            this._allowRightPanel = UIGroupState.allowRightPanel;
            this._allowUserMapControl = UIGroupState.allowUserMapNavigation;
            this._allowOptionsBar = UIGroupState.allowOptionsBar;
            this._allowObjectSelection = UIGroupState.allowUserObjectSelection;
            
            UIGroupState.allowLeftPanel = false;
            UIGroupState.allowRightPanel = false;
            UIGroupState.allowUserMapNavigation = true;
            UIGroupState.allowUserObjectSelection = true;
            UIGroupState.allowOptionsBar = false;
            firstUpdate = false;
        }
        
        
        bool allConnected = true;
        DEGameState world = Game.lastKnownHomeTown;
        for (int i = 0; i < world.ObjectCount(); i++) {
            DEObject_Structure structure = world.GetObjectByIndex(i) as DEObject_Structure;
            // Only structures whose render object has a road-collect bubble child are checked; all
            // others are ignored.
            if (structure != null && structure.renderObject != null &&  structure.renderObject.GetFirstChild<RenderObject_RoadCollectBubble>() != null) {
                
                if (!structure.IsConnectedToNetwork()) allConnected = false;
            }
        }
        if (!allConnected || Input_StructureMovement.GetMovingStructures().Count > 0) {
            timer -= Time.deltaTime;
            if (timer <= 0) {
                timer = 10;
                UserMessages.ReportId("ensure_buildings_connected");
            }
        }
        else {
            connectedTimer += Time.deltaTime;
            // connectedTimer is never reset in the unmet branch, so the one second is summed
            // across interruptions rather than required in a row.
            if (connectedTimer > 1) {
                UIGroupState.allowLeftPanel = this._allowLeftPanel;
                UIGroupState.allowRightPanel = this._allowRightPanel;
                UIGroupState.allowUserMapNavigation = this._allowUserMapControl;
                UIGroupState.allowOptionsBar = this._allowOptionsBar;
                UIGroupState.allowUserObjectSelection = this._allowObjectSelection;
                return true;
            }
        }
        return false;
    }
}
