/*
 * Draws the bank with its cash-extraction effect and an attack range circle, plus a stored-cash
 * debug readout when a player pref asks for it.
 */
using UnityEngine;
using Priralin;

public class RenderObject_Bank : RenderObject_Structure
{
	public RenderObject_Bank(DEObject_Bank obj) : base(obj)
	{
		AddChild(new RenderObject_ExtractCurrencyEffect(obj, DECurrencyType.Cash,
		                                                (deObject as DEObject_Storage).GetUnitsStored));
		
		// Off unless ShowStoredCurrency was saved as 1; a missing key reads as 0.
		if (PlayerPrefs.GetInt("ShowStoredCurrency", 0) == 1)
		{
			AddChild(new RenderObject_DebugCurrencyAmount(obj, DECurrencyType.Cash));
		}

		AddChild(new RenderObject_StructureRange(obj, obj.ComputeMaxAttackRange));
	}
}
