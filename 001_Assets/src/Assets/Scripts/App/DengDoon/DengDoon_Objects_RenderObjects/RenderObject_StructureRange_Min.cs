using UnityEngine;

public class RenderObject_StructureRange_Min : RenderObject_StructureRange
{
	public RenderObject_StructureRange_Min(DEObject obj) : base(obj) 
	{
	}

	// Overridden to provide minimum attack range
	protected override float range
	{
		get { return deObject.spreadsheet.attackRangeMin; }
	}

	// Overridden to display the minimum attack range differently
	protected override Color tintColor
	{
		get { return Color.red; }
	}
}
