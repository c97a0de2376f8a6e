/*
 * Attacker's unit bar, filled from the battle's table of units available to the attacker. A tap
 * only records the selected type on the attack screen. A drag that ends on the map both selects
 * the type and deploys the unit Peek() returns at the map point under the drop. On other battle
 * screens both actions do nothing, because they need the attack screen.
 */
using System.Collections.Generic;
using UnityEngine;
using Priralin;

/// <summary>The attacker's units bar in battles and replays: tap a unit type to select it, or drag it out onto the map to deploy it.</summary>
public class UIGroup_BattleUnitsPanel : UIGroup_ObjectSelectionBar
{
	public override bool ShouldBeVisible()
	{
		GameScreen_Town_Battle battleScreen = Game.currentScreen as GameScreen_Town_Battle;
		return battleScreen != null && battleScreen.battle != null && !UIGroupState.hasBattleEnded && base.ShouldBeVisible();
	}

	protected override Dictionary<string, DEObjectQuantity> GetAvailableObjectsList()
	{
		return UIGroup.GetCurrentScreen<GameScreen_Town_Battle>().battle.attackersAvailableUnits;
	}

	protected override void ClickHandler(DEObjectQuantity unitQuantity, UIControl_Container button)
	{
		GameScreen_Town_Battle_Attack attackScreen = Game.currentScreen as GameScreen_Town_Battle_Attack;
		// A type with no units left cannot be selected.
		if (attackScreen != null && unitQuantity.current > 0)
		{
			attackScreen.selectedUnitType = unitQuantity;
			AudioManager.Play("ui_button_click");
		}
	}

	protected override void EndDragout(Vector2 screenCoordinates, DEObjectQuantity unitQuantity, UIControl_Container button)
	{
		GameScreen_Town_Battle_Attack attackScreen = Game.currentScreen as GameScreen_Town_Battle_Attack;
		// A drop is ignored when Peek() gives nothing to deploy; no count check is made here.
		if (attackScreen != null && unitQuantity != null && unitQuantity.Peek() != null)
		{
			attackScreen.selectedUnitType = unitQuantity;
			attackScreen.DeployUnit(unitQuantity.Peek(), Map.TouchPosToMap(screenCoordinates));
		}
	}
}
