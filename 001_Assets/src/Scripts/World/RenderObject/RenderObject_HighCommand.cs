/*
 * Draws the storage-backed headquarters with two currency-extraction effects and, when the
 * ShowStoredCurrency player preference is 1, debug readouts of the stored amounts. Outside battle
 * mode, each Update adds or removes a yellow attack-range child depending on the current screen
 * and the mansion's equipment.
 */
using UnityEngine;
using Priralin;

public class RenderObject_HighCommand : RenderObject_Structure {

	public RenderObject_HighCommand(DEObject_Storage obj) : base(obj) {
		AddChild(new RenderObject_ExtractCurrencyEffect(obj, DECurrencyType.BadBlue, (deObject as DEObject_Storage).GetUnitsStored));
		AddChild(new RenderObject_ExtractCurrencyEffect(obj, DECurrencyType.Cash, (deObject as DEObject_Storage).GetUnitsStored));

		if (PlayerPrefs.GetInt("ShowStoredCurrency", 0) == 1) {
			AddChild(new RenderObject_DebugCurrencyAmount(obj, DECurrencyType.BadBlue));
			AddChild(new RenderObject_DebugCurrencyAmount(obj, DECurrencyType.Cash));
		}
	}

	public void UpdateAttackRangeRenderObject() {
		// True only on the city planner or home screen while the mansion has an air patrol item
		// equipped; a null item list counts as false.
		bool playerIsPlanningCity = (Game.currentScreenId == GameScreenId.Town_CityPlanner || Game.currentScreenId == GameScreenId.Town_Home) && (deObject as DEObject_Mansion).equippedItems != null && (deObject as DEObject_Mansion).equippedItems.ContainsItemOfType<DEItem_AirPatrol>();
		// Checking for an existing range child keeps this per-frame call from adding more than
		// one.
		if(playerIsPlanningCity && GetFirstChild<RenderObject_StructureRange>() == null) {
			AddChild(new RenderObject_StructureRange(deObject, () => {
				return deObject.spreadsheet.attackRange;
			}, Color.yellow));
		} else if(!playerIsPlanningCity && GetFirstChild<RenderObject_StructureRange>() != null) {
			RenderObject_StructureRange rangeRO = GetFirstChild<RenderObject_StructureRange>();
			if(rangeRO != null) {
				rangeRO.Shutdown();
				RemoveChild(rangeRO);
			}
		}
	}
	
	public override void Update() {
		base.Update();
		if(deObject != null && deObject.world != null && deObject.world.battleMode == false) {
			UpdateAttackRangeRenderObject();
		}
	}
}
