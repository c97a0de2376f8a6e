using UnityEngine;

//
//
// Draw an object's level on a building for debugging
//
//

public class RenderObject_DebugObjectLevel : RenderObject_Text
{
	public RenderObject_DebugObjectLevel( DEObject obj )
		: base( obj )
	{
	}
	
	public override void Update()
	{
		base.Update();

		if( drawCall == null )
		{
			CreateRender();
		}

		if ( drawCall != null )
		{
			SetText( deObject.level.ToString() );
		}

		UpdatePositionAndZOffset();
	}
}
