/*
 * A 5x5 unit-producing structure that accepts only extra staff items. Each equipped item lowers
 * the production time multiplier.
 */
using System;
using UnityEngine;

///////////////////////////////////////////////////////////////////////////////
public class DEObject_Scrapyard : DEObject_UnitProducer
{
	///////////////////////////////////////////////////////////////////////////////
	public DEObject_Scrapyard()
	{
		shape = new FShape_Rect(gridArea);
	}

	///////////////////////////////////////////////////////////////////////////////
	public override Vector2 gridArea
	{
		get { return new Vector2(5,5); }
	}

	///////////////////////////////////////////////////////////////////////////////
	public override string objectTypeId
	{
		get { return "scrapyard"; }
	}

	public override string spreadsheetName
	{
		get { return "Structure_Scrapyard"; }
	}
	
	///////////////////////////////////////////////////////////////////////////////
	public override bool IsEquipable(DEItem item)
	{
		// The base class check is not called, so extra staff is the only equipable item.
		if (item is DEItem_ExtraStaff)
			return true;

		return false;
	}

	///////////////////////////////////////////////////////////////////////////////
	public override float ProductionTimeMultiplier()
	{
		// Each item subtracts its speedupPercentage; for example two items at 0.25 give 0.5, and
		// the result is floored at 0 so production time never goes negative.
		float speedup = 1.0f;
		for (int i = 0; equippedItems != null && i < equippedItems.Count(); i++)
		{
			DEItem_ExtraStaff item = equippedItems.GetByIndex(i) as DEItem_ExtraStaff;
			if (item != null)
				speedup -= item.speedupPercentage;
		}
		return DEMath.Max(speedup, 0);
	}
}
