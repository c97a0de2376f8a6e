/*
 * Draws a trap that is shown or hidden by mode and town. In battle mode a trap shows once it is
 * visible or spent, but a spent one shows only if it was armed on its first update. Outside battle
 * it shows in the last known home town, or at zero hit points. It never shows on the town-visit
 * screen. While shown, the draw call swaps between the armed sprite and the floorDestroyed sprite
 * as hit points cross zero. Selecting a trap twice in quick succession briefly marks every trap
 * with an arrow.
 */
using Priralin;
using System;

public class RenderObject_Structure_Trap : RenderObject_Structure
{
	bool wasDestroyed = false;
	bool wasArmedFirstUpdate = false;
	bool firstUpdate = true;

	int lastSelectedFrame = -1000;

	public RenderObject_Structure_Trap(DEObject_Trap obj) : base(obj) 
	{
		// Traps drop the floor and health bar that the base constructor added.
		RemoveFirst<RenderObject_Floor>();
		RemoveFirst<RenderObject_ProgressBar_Health>();

		wasDestroyed = obj.hitPoints <= 0;
	}

	public override void Update()
	{
		// base.Update is not called here, so this override handles its own draw call; children and
		// handlers update only outside battle mode.
		if (!deObject.world.battleMode) {
			UpdateChildrenAndHandlers();
		}

		if (firstUpdate) {
			wasArmedFirstUpdate = deObject.hitPoints > 0;
			firstUpdate = false;
		}

		DEGameState world = deObject.world;
		if ((deObject.hitPoints <= 0 || (world.battleMode && (deObject as DEObject_Trap).visible) ||
			world.battleMode == false && world.groupId >= 0 && world.groupId == Game.lastKnownHomeTown.groupId ||
			world.battleMode == false && world.worldId == Game.lastKnownHomeTown.worldId) &&
			Game.currentScreenId != GameScreenId.Town_Visit &&
			(deObject.hitPoints > 0 || wasArmedFirstUpdate == true || world.battleMode == false)) {

					Update_Visible();
		} else {
			if (drawCall != null) {
				DestroyDrawCall();
			}
		}
	}

	void Update_Visible() {
		if (drawCall == null) {

			if (deObject.hitPoints > 0) {
				wasDestroyed = false;
			} else {
				wasDestroyed = true;
			}

			if (deObject is DEObject_Trap_Mine && deObject.hitPoints <= 0) {
				// A destroyed mine's floor sprite is pushed 15 further in draw order.
				zOffsetTweak = 15;
			} else {
				zOffsetTweak = 0;
			}

			CreateDrawCall();

			if (deObject.hitPoints > 0) {
				RecreateAnims();
			}
		}

		// Crossing zero in either direction destroys the draw call, so the next visible Update
		// rebuilds it with the other sprite.
		if ((!wasDestroyed && deObject.hitPoints <= 0) || (wasDestroyed && deObject.hitPoints > 0)) {
			DestroyDrawCall();
			DestroyAnims();
		}

		if (deObject.hitPoints > 0) {
			if (displayedLevel != deObject.level) {
				AudioManager.Play("ui_structure_upgrade_complete");
				DestroyDrawCall();
				CreateDrawCall();
				RecreateAnims();
			}
		}

		if (drawCall != null) {
			drawCall.UpdateGameObjectPosition();
		}
	}

	public override string GetSpriteIdForLevel () {
		if (deObject.hitPoints <= 0) {
			return deObject.spreadsheet.GetString("floorDestroyed");
		} else {
			return base.GetSpriteIdForLevel();
		}
	}

	public override void SetSelected (bool b) {
		base.SetSelected (b);
		if (b) {
			int frameCount = deObject.world.updateCount;
			// Two selections within 30 world updates, such as at updates 100 and 120, trigger the
			// highlight; starting at -1000 keeps the first selection from doing so.
			if (frameCount - lastSelectedFrame < 30) {
				HighlightTraps(deObject.world);
			}
			lastSelectedFrame = frameCount;
		}
	}

	public static void HighlightTraps(DEGameState gameState) {
		if (Game.currentScreenId != GameScreenId.Town_CityPlanner && Game.currentScreenId != GameScreenId.Town_Home) {
			return;
		}

		// Pending additions and removals are applied first, so the scan below sees the current
		// objects.
		gameState.ProcessAddAndRemoveLists();

		UIControl_Container existingContainer = null;

		// Removes each existing trapIndicator arrow, one lookup at a time, so repeated highlights
		// do not stack.
		do {
			existingContainer = Map.mapRoot.FindControl<UIControl_Container>("trapIndicator");
			if (existingContainer != null) {
				existingContainer.RemoveFromTree();
			}
		} while (existingContainer != null);

		for (int i=0; i<gameState.ObjectCount(); ++i) {
			DEObject_Trap trap = gameState.GetObjectByIndex(i) as DEObject_Trap;

			if (trap != null) {
				HighlightTrap(trap);
			}

		}
	}

	static void HighlightTrap(DEObject_Trap trap) {
		UIControl_Container arrow = UISystem.CreateControl<UIControl_Container>("tutorialArrow_Down_Yellow");
		arrow.MakeInfoUnique().id = "trapIndicator";
		arrow.MakeInfoUnique().size = "130,130";
		Map.mapRoot.Add(arrow);
		arrow.position = Map.MapToUI(trap.position2D + new UnityEngine.Vector2(0.5f, -1.5f));
		DateTime start = DateTime.Now;
		// After about 3 seconds of wall-clock time the handler adds a fade-out-and-die handler to
		// the arrow and returns false.
		arrow.AddHandler((UIControl cw) => {
			if (DateTime.Now.Subtract(start).TotalSeconds > 3) {
				arrow.AddHandler(new UIHandler_FadeOutSubtreeAndDie());
				return false;
			}
			return true;
		});
	}
}
