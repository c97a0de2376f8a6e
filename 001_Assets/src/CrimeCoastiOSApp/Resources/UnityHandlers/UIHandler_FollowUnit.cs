/*
 * Keeps the owner control over a unit's 3D map position each update, with a depth offset taken
 * from that position. It removes the control from the tree once the unit's hit points drop to zero
 * or below.
 */
using UnityEngine;
using Priralin;

public class UIHandler_FollowUnit : UIControlHandler
{
	private DEObject_Unit unit;
	
	public UIHandler_FollowUnit(DEObject_Unit unit)
	{
		this.unit = unit;
		
		if (unit == null)
		{
			DEDebug.LogError("o is null");
		}
	}
	
    public override bool Update ()
	{
		if ((owner != null) && (unit != null))
		{
			owner.position = Map.MapToUI3D_Legacy(unit.position3D);
			var info = owner.MakeInfoUnique();
			info.zOffset = RenderObject.ComputeZOffset(unit.position3D);
		}
		else
		{
			DEDebug.LogError("Onwer is null or not a draw call!");
		}
		
		if ((unit != null) && (unit.hitPoints <= 0))
		{
			owner.RemoveFromTree();
		}
		
		return true;
	}
}
