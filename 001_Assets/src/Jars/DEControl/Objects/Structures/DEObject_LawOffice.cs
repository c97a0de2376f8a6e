/*
 * Unit producer that accepts only Overtime items and shortens production time by their total
 * speedup.
 */
using UnityEngine;

public class DEObject_LawOffice : DEObject_UnitProducer
{
    public DEObject_LawOffice()
    {
        shape = new FShape_Rect(gridArea);
    }

    public override Vector2 gridArea
    {
        get { return new Vector2(3, 3); }
    }

    public override string objectTypeId
    {
        get { return "lawOffice"; }
    }

    public override string spreadsheetName
    {
        get { return "Structure_LawOffice"; }
    }    

	public override bool isTargetableByGroundUnits
	{
		get
		{
			return false;
		}
	}

	public override bool IsEquipable(DEItem item)
    {
        // Every other item is refused; the base rule is never consulted.
        if (item is DEItem_Overtime)
            return true;

        return false;
    }

    public override float ProductionTimeMultiplier()
    {
        float multi = 1.0f;
        for (int i = 0; equippedItems != null && i < equippedItems.Count(); i++)
        {
            var item = equippedItems.GetByIndex(i) as DEItem_Overtime;
            if (item != null)
                multi -= item.speedupPercentage;
        }
        // Each Overtime item subtracts its speedup, e.g. two at 0.25 give 0.5; the result is
        // clamped at 0.
        return DEMath.Max(multi, 0);
    }
}
