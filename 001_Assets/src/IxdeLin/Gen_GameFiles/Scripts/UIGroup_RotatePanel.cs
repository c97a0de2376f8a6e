/*
 * Offers a panel of actions for several structures, shown while more than one is selected or
 * moving. Show builds "structureOptionsPanel", drops its name label, and adds rotate and
 * upgrade-all buttons based on the first selected or moving structure. Either builder may return
 * null, and AddToGrid skips null entries. Hide strips the click handlers before fading the panel
 * out, so its buttons cannot fire during the fade.
 */
using System;
using Priralin;
using UnityEngine;
using System.Collections.Generic;

public class UIGroup_RotatePanel : UIGroup {
	UIControl_Container currentPanel;
	public override void Shutdown () {
		if (currentPanel != null) {
			currentPanel.RemoveFromTree ();
			currentPanel = null;
		}
	}
	public override bool IsVisible () {
		return currentPanel != null;
	}
	public override bool ShouldBeVisible () {
		return (Input_StructureMovement.GetSelectedStructures ().Count > 1 || Input_StructureMovement.GetMovingStructures ().Count > 1);
	}
	public override void Show () {
		if (currentPanel != null) {
			DEDebug.LogError ("Already showing()?");
			return;
		}

		currentPanel = UISystem.CreateControl <UIControl_Container> ("structureOptionsPanel");
		// The panel itself may be the grid; otherwise the first grid below it is used.
		UIControl_Grid grid = currentPanel as UIControl_Grid;
		if (grid == null)
			grid = currentPanel.FindControl <UIControl_Grid> (true);

		UIControl_Label label = currentPanel.FindControl <UIControl_Label> ("structureName", true);
		if (label != null) {
			label.RemoveFromTree ();
		}

		AddToGrid (grid, CreateRotateButton (Input_StructureMovement.GetSelectedOrMovingStructures()[0], true));
		AddToGrid (grid, CreateUpgradeManyButton (Input_StructureMovement.GetSelectedOrMovingStructures()[0]));
		Game.uiSafeArea.Add (currentPanel);
	}
	public override void Hide () {
		if (currentPanel != null) {
			currentPanel.RemoveHandlersOfTypeRecursively <UIButtonClickHandler> ();
			currentPanel.AddHandler (new UIHandler_FadeOutSubtreeAndDie ());
			currentPanel = null;
		}
	}

	static void AddToGrid (UIControl_Grid grid, UIControl control) {
		if (control == null)
			return;
		if (grid.ChildCount () > 0)
			grid.Add (UISystem.CreateControl ("smallPadding"));
		grid.Add (control);
	}

	public static UIControl CreateRotateButton (DEObject_Structure structure, bool allowCreationForMovingStructures = false) {
		// A rotate button needs two or more selected structures or, when
		// allowCreationForMovingStructures is set, more than one moving structure.
		if (Input_StructureMovement.GetSelectedStructures ().Count < 2) {
			if (!allowCreationForMovingStructures || Input_StructureMovement.GetMovingStructures ().Count <= 1) {
				return null;
			}
		}

		List <DEObject_Structure> objects = Input_StructureMovement.GetSelectedOrMovingStructures ();

		for (int i = 0; objects != null && i < objects.Count; i ++) {
			// Each structure must lie within 0.5 of the first on at least one axis. With the first
			// at (2,3), one at (5,3.2) passes on y, while one at (5,6) fails both and no button is
			// made.
			if (Mathf.Abs (objects [i].position2D.x - objects [0].position2D.x) > 0.5f) {
				if (Mathf.Abs (objects [i].position2D.y - objects [0].position2D.y) > 0.5f) {
					return null;
				}
			}
		}
			
		return UIGroup.CreateIconButton (UIText.Get ("rotate"), null, "icon_rotate", null, new UIButtonClickHandler_Delegate (delegate () {
			Input_StructureMovement.RotateMultiple ();
		}), Color.white, false, "unitConcepts1Atlas");
	}

	UIControl CreateUpgradeManyButton (DEObject_Structure structure) {
		if (Input_StructureMovement.GetSelectedStructures().Count < 2 || Input_StructureMovement.GetMovingStructures ().Count > 0 || structure is DEObject_Road)
			return null;

		// Returns true as soon as any selected structure is below its spreadsheet maxLevel, not
		// only when all are.
		Func<bool> canUpgradeAll = delegate () {
			for (int i = 0; i < Input_StructureMovement.GetSelectedStructures().Count; i++) {
				if (Input_StructureMovement.GetSelectedStructures()[i].level < Input_StructureMovement.GetSelectedStructures()[i].spreadsheet.maxLevel)
					return true;
			}
			return false;
		};

		if (!canUpgradeAll ())
			return null;

		return UIGroup.CreateIconButton (UIText.Get ("upgrade_all"), null, "icon_upgrade", null, new UIControlHandler_Delegate (delegate (UIControl c) {
			// If structures start moving or nothing is upgradable any more, this delegate hides
			// the panel and returns false; the second case also clears the selection.
			if (Input_StructureMovement.GetMovingStructures ().Count > 0) {
				Hide ();
				return false;
			}
			if (!canUpgradeAll ()) {
				Input_StructureMovement.SelectStructure (null, false);
				Hide ();
				return false;
			}
			return true;
		}, delegate (UIControl c) {
			PopupWindows.DisplayConfirmPopUpWithTwoOptions (UIText.Get ("confirm"), UIText.Get ("upgrade_all_confirm"), delegate () {
				for (int i = 0; i < Input_StructureMovement.GetSelectedStructures().Count; i ++) {
					DEObject_Structure selectedStructure = Input_StructureMovement.GetSelectedStructures()[i];
					int maxLevel = selectedStructure.spreadsheet.maxLevel;
					// Structures with maxLevel -1, already at max level or already upgrading are
					// skipped; every other one gets its own "upgrade" message keyed by its id.
					if (maxLevel == -1 || selectedStructure.level >= maxLevel || selectedStructure.upgrading)
						continue;
					DEObjectData data = new DEObjectData ();
					data.SetString ("id", "upgrade");
					data.SetInt ("objectId", selectedStructure.id);
					if (GameScreen_Town_Home.sendMessageFunc (data, false)) {
						// Each successful send plays the upgrade sound of the first selected
						// structure, not of the one just sent.
						AudioManager.Play (Input_StructureMovement.GetSelectedStructures () [0].spreadsheet.upgradeAudioId, Input_StructureMovement.GetSelectedStructures () [0]);
					}
				}
			}, 60, 60, "okay", "cancel", null, true, true, null);
		}), Color.white, false, "unitConcepts1Atlas");
	}
}
