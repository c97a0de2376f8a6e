/*
 * Builds a storage's render object from three kinds of children. They are an extraction effect for
 * the BadBlue currency fed by the stored amount, a debug amount readout when ShowStoredCurrency is
 * 1, and a range circle sized by the storage's maximum attack range.
 */
using UnityEngine;
using Priralin;

public class RenderObject_StorageLifeForce : RenderObject_Structure
{
	public RenderObject_StorageLifeForce(DEObject_Storage obj) : base(obj)
	{
		AddChild(new RenderObject_ExtractCurrencyEffect(obj, DECurrencyType.BadBlue,
		                                                (deObject as DEObject_Storage).GetUnitsStored));
		
		if (PlayerPrefs.GetInt("ShowStoredCurrency", 0) == 1)
		{
			AddChild(new RenderObject_DebugCurrencyAmount(obj, DECurrencyType.BadBlue));
		}

		AddChild(new RenderObject_StructureRange(obj, obj.ComputeMaxAttackRange));
	}
}
