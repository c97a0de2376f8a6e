/*
 * Object selection bar for filling a unit storage building: Show binds the bar to the first
 * selected structure, Update clears the open flag once that selection changes, and each click
 * sends a populate message for one unit taken from the available list, putting the unit back if
 * sending fails.
 */
using System.Collections.Generic;
using UnityEngine;
using Priralin;

public class UIGroup_PopulateBuildingPanel : UIGroup_ObjectSelectionBar
{
	DEObject_UnitStorage unitStorage;

	public override bool ShouldBeVisible()
	{
		return UIGroupState.populateBuildingPanelOpen && !UIGroupState.fullScreenUIOpen && !UIGroupState.popUpWindowOpen && !UIGroupState.chatPanelOpen;
	}

	public override void Show()
	{
		// Show does nothing unless the first selected structure is a unit storage, since the
		// as-cast gives null for any other type.
		unitStorage = Input_StructureMovement.GetSelectedStructures().Count > 0 ? Input_StructureMovement.GetSelectedStructures()[0] as DEObject_UnitStorage : null;
		if(unitStorage!=null)
		{
			base.Show();
		}
	}

	public override void Update()
	{
		base.Update();
		if(Input_StructureMovement.GetSelectedStructures().Count==0
		   ||
		   Input_StructureMovement.GetSelectedStructures()[0]!=unitStorage)
		{
			UIGroupState.populateBuildingPanelOpen = false;
		}
	}

	protected override Dictionary<string, DEObjectQuantity> GetAvailableObjectsList()
	{
		return DEObjectQuantity.MakeAvailableUnitsList(UIGroup.GetCurrentScreen<GameScreen_Town_Home>().world, false, true, false);
	}

	protected override void ClickHandler (DEObjectQuantity unitQuantity, UIControl_Container button)
	{
		if(unitStorage==null)
		{
			DEDebug.LogError("unitStorage is null");
			return;
		}
		if(unitQuantity.Peek()==null)
		{
			DEDebug.LogError("unitQuantity.Peek() is null");
			return;
		}
		if(unitQuantity.current>0)
		{
			var unitDescriptor = unitQuantity.GetAndRemoveNext();
			var data = new DEObjectData();
			data.SetString("id","populate");
			data.SetInt("objectId",unitStorage.id);
			data.SetData("unitDescriptor",unitDescriptor.ToData());
			// If sending is refused, the removed unit goes back into the quantity so the count
			// stays consistent.
			if(GameScreen_Town_Home.sendMessageFunc(data,false)==false)
			{
				unitQuantity.Add(unitDescriptor);
			}
		}
	}
}
