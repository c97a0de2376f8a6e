/*
 * Shows a Build and Cancel panel while a structure is being placed. ShouldBeVisible reads
 * Input_StructureMovement, Show builds the panel from the structureOptionsPanel template for the
 * first moving structure, and Hide strips the click handlers and fades the panel out. The buttons
 * call back into Input_StructureMovement to commit or cancel the placement.
 */
using Priralin;
using UnityEngine;

public class UIGroup_BuildPanel : UIGroup
{
    private UIControl_Container currentPanel;

    public override void Shutdown()
    {
        if (currentPanel != null)
        {
            currentPanel.RemoveFromTree();
            currentPanel = null;
        }
    }

    public override bool IsVisible()
    {
        return (currentPanel != null);
    }
    
    public override bool ShouldBeVisible()
    {
        // Both must hold: at least one moving structure, and buildSelectedStructure set.
        return Input_StructureMovement.GetMovingStructures().Count > 0 && Input_StructureMovement.buildSelectedStructure;
    }

    public override void Show()
    {
        if (currentPanel != null)
        {
            DEDebug.LogError("Already showing()?");
            return;
        }

        // Only the first moving structure is used, even when several are moving.
        var structure = (Input_StructureMovement.GetMovingStructures().Count > 0) ? Input_StructureMovement.GetMovingStructures()[0] : null;
        if (structure == null)
        {
            DEDebug.LogError("Invalid structure");
            return;
        }

         // Just a hack
        currentPanel = UISystem.CreateControl<UIControl_Container>("structureOptionsPanel");
        // The grid is either the panel itself or the first grid found beneath it.
        UIControl_Grid optionGrid = currentPanel as UIControl_Grid;
        if (optionGrid == null)
        {
            optionGrid = currentPanel.FindControl<UIControl_Grid>(true);
        }

        var structureNameLabel = currentPanel.FindControl<UIControl_Label>("structureName", true);

        if (structureNameLabel != null)
        {
            // Falls back to objectTypeId when the spreadsheet has no niceName.
            string nameString = structure.spreadsheet.niceName != null ? (structure.spreadsheet.niceName) : structure.objectTypeId;
            structureNameLabel.text = nameString;
        }

        AddToGrid(optionGrid, CreateBuildButton(structure));
        AddToGrid(optionGrid, CreateCancelButton(structure));


        Game.uiSafeArea.Add(currentPanel);
    }

    public override void Hide()
    {
        if (currentPanel != null)
        {
            // Handlers are removed through the whole subtree so neither button can fire during the
            // fade; dropping the reference makes IsVisible false at once.
            currentPanel.RemoveHandlersOfTypeRecursively<UIButtonClickHandler>();
            currentPanel.AddHandler(new UIHandler_FadeOutSubtreeAndDie());
            currentPanel = null;
        }
    }

    /// <summary>
    /// A null control is skipped, and padding goes before every item except the first, so Build
    /// then Cancel yields Build, smallPadding, Cancel.
    /// </summary>
    private static void AddToGrid(UIControl_Grid grid, UIControl control)
    {
        if (control == null) return;

        // Don't add padding for first item
        if (grid.ChildCount() > 0)
        {
            UIControl padding_control = UISystem.CreateControl("smallPadding");
            grid.Add(padding_control);
        }

        grid.Add(control);
    }

    public static UIControl CreateBuildButton(DEObject_Structure structure)
    {
        if (structure == null) return null;

        // The structure is set to level 1 when the button is created, before any click.
        structure.level = 1;

        UIButtonClickHandler_Delegate handler = new UIButtonClickHandler_Delegate(() =>
        {
            // Move the structure and save
            Input_StructureMovement.CommitBuild(true);
        });

        return UIGroup.CreateIconButton(UIText.Get("build_action"), string.Empty, "icon_build", null, handler, Color.white, false);
    }

    public static UIControl CreateCancelButton(DEObject_Structure structure)
    {
        if (structure == null) return null;

        UIButtonClickHandler_Delegate handler = new UIButtonClickHandler_Delegate(() =>
        {
            Input_StructureMovement.CancelBuild();
        });

        // Cancel uses a literal label, a red icon tint and a "-3%,0" icon offset, and its metadata
        // tags it as ui_button_cancel.
        UIControl_Container button = UIGroup.CreateIconButton("Cancel", string.Empty, "icon_close", null, handler, Color.white, false, null, Color.red, "-3%,0");
        button.info.metadata = "ui_button_cancel";

        return button;
    }
}
