using System.Collections.Generic;
using UnityEngine;
using Priralin;

/// <summary>The city planner's bar of buildings still to place: tap or drag one out to place it on the layout.</summary>
public class UIGroup_CityPlannerBuildingsPanel : UIGroup_ObjectSelectionBar
{
	// Shown while any building of the screen's current list is left to place (the list is made anew after each
	// change, so the quantities of the last Show() may be stale).
	public override bool ShouldBeVisible()
	{
		GameScreen_Town_CityPlanner screen = Game.currentScreen as GameScreen_Town_CityPlanner;
		if (screen == null || screen.availableBuildings == null)
		{
			return false;
		}
		foreach (DEObjectQuantity quantity in screen.availableBuildings.Values)
		{
			if (quantity != null && quantity.current > 0)
			{
				return true;
			}
		}
		return false;
	}

	protected override Dictionary<string, DEObjectQuantity> GetAvailableObjectsList()
	{
		return UIGroup.GetCurrentScreen<GameScreen_Town_CityPlanner>().availableBuildings;
	}

	protected override void ClickHandler(DEObjectQuantity unitQuantity, UIControl_Container button)
	{
		StartPlacing(unitQuantity, button);
	}

	protected override void DragOutHandler(DEObjectQuantity unitQuantity, UIControl_Container button)
	{
		StartPlacing(unitQuantity, button);
	}

	private void StartPlacing(DEObjectQuantity unitQuantity, UIControl_Container button)
	{
		GameScreen_Town_CityPlanner screen = UIGroup.GetCurrentScreen<GameScreen_Town_CityPlanner>();
		if (screen == null || unitQuantity == null || unitQuantity.current <= 0)
		{
			return;
		}
		screen.selectedObjectType = unitQuantity;
		screen.StartDraggingOutBuilding(unitQuantity, button, Input.mousePosition);
	}
}
