using UnityEngine;
using Priralin;

public class RenderObjectHandler_BWWhenDisabled : RenderObjectHandler
{
	//
	// This is used to track a change of shaders.. the children of this
	// renderobject may rebuild their draw objects and reset the shader.
	// 
	UIControl_DrawCall lastDrawCall = null;

	//
	// Our current status, so we can tell if we need to apply the same/different shader again or not
	//
	private bool bwStatus = false;

	public override bool Update()
	{
		base.Update();

		if ( owner.GetDrawCall() == null )
		{
			lastDrawCall = null;
			return true;
		}

		if ( lastDrawCall != owner.GetDrawCall() )
		{
			bwStatus = false;
		}

		lastDrawCall = owner.GetDrawCall();


		bool newStatus = false;

		if( ( deObject.hitPoints > 0 &&
			  (deObject as DEObject_Structure).IsConnectedToNetwork() == false &&
			  Game.currentScreenId != GameScreenId.Town_BattleReplay
			) )
		{
			newStatus = true;
		}

		if ( bwStatus == newStatus )
		{
			return true;
		}

		if ( newStatus )
		{
			owner.GetDrawCall().ForceShader( "UITransparentBW" );
		}
		else
		{
			owner.GetDrawCall().ForceShader( "UITransparent" );
		}


		bwStatus = newStatus; 

		return true;
	}
}
