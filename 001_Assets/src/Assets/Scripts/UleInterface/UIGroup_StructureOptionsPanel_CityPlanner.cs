/*
 * Shows a floating options panel for the structure chosen in the city planner, and rebuilds it
 * when asked. Each frame, Update hides the panel if the first selected or moving structure is no
 * longer currentStructure. It then compares ShouldBeVisible with IsVisible and calls Show or Hide
 * to match. RepopulateMenu hands any previous panel to a fade-out handler and builds a new
 * container with a name label and four button slots. The remove button sends one "remove" message
 * per selected or moving structure, clears the selection and calls RepopulateMenu again.
 */
using System;
using UnityEngine;
using Priralin;

public class UIGroup_StructureOptionsPanel_CityPlanner : UIGroup_StructureOptionsPanel
{
    /// <summary>
    /// Frame number of the most recent ShouldBeVisible call that returned false; used to keep the
    /// panel hidden for one more frame afterwards.
    /// </summary>
    private int lastInvisibleFrame;

    public UIGroup_StructureOptionsPanel_CityPlanner()
    {
    }

    public override bool ShouldBeVisible()
    {
        // Hidden while any listed window is open, while the options bar is disallowed, or while
        // nothing is selected and at most one structure is moving; a single moving structure on
        // its own is not enough to show the panel.
        if (UIGroupState.popUpWindowOpen || UIGroupState.chatPanelOpen || UIGroupState.fullScreenUIOpen
                || UIGroupState.populateBuildingPanelOpen || UIGroupState.allianceWindow || UIGroupState.leaderboardWindow
                || UIGroupState.trainWindow || UIGroupState.shopWindow || UIGroupState.researchWindow || UIGroupState.selectBossWindow
                || !UIGroupState.allowOptionsBar || (Input_StructureMovement.GetSelectedStructures().Count <= 0
                && Input_StructureMovement.GetMovingStructures().Count <= 1)) {
            lastInvisibleFrame = Time.frameCount;
            return false;
        }
        // Example: if the last hidden frame was 100, frame 101 gives 1 and still returns false,
        // and frame 102 gives 2 and returns true, so the panel never reappears on the very next
        // frame.
        int frames = Time.frameCount - lastInvisibleFrame;
        if (frames > 1) {
            return true;
        }
        return false;
    }

    public override void RepopulateMenu()
    {
        // Reset first so the shared count reads zero when no structure ends up chosen.
        UIGroupState.structureOptionsPanelButtonCount = 0;
        // The first selected structure wins; the first moving one is used only when more than one
        // is moving, which matches the rule in ShouldBeVisible.
        currentStructure = Input_StructureMovement.GetSelectedStructures().Count > 0 ? Input_StructureMovement.GetSelectedStructures()[0] : null;
        if (currentStructure == null && Input_StructureMovement.GetMovingStructures().Count > 1) {
            currentStructure = Input_StructureMovement.GetMovingStructures()[0];
        }
        // The old panel's click handlers are stripped before it is given to the fade-out handler,
        // so buttons that are still fading cannot fire.
        if (currentPanel != null) {
            currentPanel.RemoveHandlersOfTypeRecursively<UIButtonClickHandler>();
            currentPanel.AddHandler(new UIHandler_FadeOutSubtreeAndDie());
            currentPanel = null;
        }
        if (currentStructure != null) {
            currentPanel = UISystem.CreateControl<UIControl_Container>("structureOptionsPanel");
            currentPanel.MakeInfoUnique().offset = "0,-18%ss";
            // The created container may itself be the grid; otherwise the first grid in its
            // subtree is used.
            UIControl_Grid grid = currentPanel as UIControl_Grid;
            if (grid == null) {
                grid = currentPanel.FindControl<UIControl_Grid>(true);
            }
            UIControl_Label label = currentPanel.FindControl<UIControl_Label>("structureName", true);
            if (label != null) {
                // The name appears only for exactly one selected structure, otherwise the label is
                // removed. Example: a level 3 structure that is upgrading shows the localized word
                // "level" followed by 4. The suffix is added only when maxLevel > 1 and level > 0.
                if (Input_StructureMovement.GetSelectedStructures().Count == 1) {
                    string structureLabel = currentStructure.spreadsheet.niceName != null ? currentStructure.spreadsheet.niceName : currentStructure.objectTypeId;
                    structureLabel += currentStructure.spreadsheet.maxLevel > 1 && currentStructure.level > 0 ? " " + UIText.Get("level") + " " + (currentStructure.level + (currentStructure.upgrading ? 1 : 0)) : string.Empty;
                    label.text = structureLabel;
                }
                else {
                    label.RemoveFromTree();
                    label = null;
                }
            }
            // The four AddToGrid results are summed and published as the panel's button count.
            int buttons = 0;
            buttons += AddToGrid(grid, CreateCityPlannerRemoveButton(currentStructure));
            buttons += AddToGrid(grid, CreateSelectMultipleVerticalButton(currentStructure));
            buttons += AddToGrid(grid, CreateSelectMultipleHorizontalButton(currentStructure));
            buttons += AddToGrid(grid, UIGroup_RotatePanel.CreateRotateButton(currentStructure, true));
            UIGroupState.structureOptionsPanelButtonCount = buttons;
            // The panel is attached to the safe area only after the label and all buttons are in
            // place.
            Game.uiSafeArea.Add(currentPanel, true, -1);
        }
    }

    /// <summary>
    /// Returns null for a null structure. The click handler works on whatever is selected or moving
    /// at click time, not on this structure.
    /// </summary>
    public UIControl CreateCityPlannerRemoveButton(DEObject_Structure structure)
    {
        if (structure == null) {
            return null;
        }

        UIControlHandler handler = new UIButtonClickHandler_Delegate(() => {
            for (int i = 0; i < Input_StructureMovement.GetSelectedOrMovingStructures().Count; i++) {
                DEObject_Structure selectedStructure = Input_StructureMovement.GetSelectedOrMovingStructures()[i];
                if (selectedStructure != null) {
                    DEObjectData d = new DEObjectData();
                    d.SetString("id", "remove");
                    d.SetInt("objectId", selectedStructure.id);
                    Game.GetScreen<GameScreen_Town_CityPlanner>().SendMessage(d);
                }
            }
            // The add/remove lists are processed once, after every message is sent. The selection
            // is cleared before RepopulateMenu runs.
            Game.GetScreen<GameScreen_Town_CityPlanner>().world.ProcessAddAndRemoveLists();
            Game.GetScreen<GameScreen_Town_CityPlanner>().RebuildStructuresBar();
            Input_StructureMovement.SelectStructure(null, false);
            RepopulateMenu();
        });

        return CreateIconButton(UIText.Get("remove"), string.Empty, "icon_close", string.Empty, handler, Color.white, false, null, Color.red, "-3%,0");
    }

    public override void Update()
    {
        // A change of chosen structure forces a Hide. If the visibility rules still hold, the
        // check below can Show the panel again in the same frame.
        if ((Input_StructureMovement.GetSelectedStructures().Count > 0 && currentStructure != Input_StructureMovement.GetSelectedStructures()[0]) ||
            (Input_StructureMovement.GetMovingStructures().Count > 0 && currentStructure != Input_StructureMovement.GetMovingStructures()[0])) {
            Hide();
        }
        bool visible = ShouldBeVisible();
        bool isVisible = IsVisible();
        if (visible && !isVisible) {
            Show();
        }
        else if (!visible && isVisible) {
            Hide();
        }
    }
}
