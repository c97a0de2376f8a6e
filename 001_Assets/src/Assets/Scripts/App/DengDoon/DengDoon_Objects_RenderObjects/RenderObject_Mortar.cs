/*
 * Outside battle mode a mortar shows both its attack range and its minimum range, and it pulses
 * with a quick scale on each frame it fires.
 */
using Priralin;
using UnityEngine;

public class RenderObject_Mortar : RenderObject_DefensiveStructure 
{
	public RenderObject_Mortar(DEObject_Structure obj) : base(obj)
	{
		if(obj.world.battleMode == false)
		{
			AddChild(new RenderObject_StructureRange(obj, null));
			AddChild(new RenderObject_StructureRange_Min(obj));
		}
	}	

	public override void Update()
	{
		base.Update();

		// Reusing the existing handler means rapid shots restart one scale pulse instead of
		// stacking several.
		if (deObject != null && (deObject as DEObject_Mortar).shotThisFrame)
		{
			// If there is already a RenderObjectHandler_QuickScale handler,
			// restart it
			RenderObjectHandler_QuickScale scaleHandler = FindFirstHandler<RenderObjectHandler_QuickScale>();
			if (scaleHandler == null)
			{
				// Otherwise, add a scale handler.
				AddHandler(new RenderObjectHandler_QuickScale());
			}
			else
			{
				scaleHandler.Reset();
			}
		}
	}
}
