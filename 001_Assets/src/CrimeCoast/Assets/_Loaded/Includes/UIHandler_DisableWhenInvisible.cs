/*
 * Hides the owner container and stops updating its children while it lies fully off-screen, and
 * turns both back on when it comes into view. Only updateChildren is compared, so both flags are
 * written only on a mismatch.
 */
using UnityEngine;
using Priralin;

public class UIHandler_DisableWhenInvisible : UIControlHandler
{
	public int bottomTolerance = 0;
	protected int topMargin = 0;
	
	UIControl_Container container;

	public override void OnAdd()
	{
		container = owner as UIControl_Container;
	
		owner.MakeInfoUnique();
	}
	
	public override bool Update()
	{
		bool visible = IsVisible();
		bool enabled = owner.info.updateChildren;

		// Two possible acceptable states.
		if( ( !enabled && !visible ) || ( visible && enabled ) )
		{
			return true;
		}

		owner.info.updateChildren = visible;
		owner.info.visible = visible;

		return true;
	}
	
	private bool IsVisible()
	{
		// Off-screen means past the right or bottom edge, or ending before the left or top. With
		// pos.x at -300 and a width of 200 the right edge is at -100, so the container counts as
		// invisible. bottomTolerance moves the bottom test in, and topMargin trims the height at
		// the top.
		Vector2 pos = container.globalPosition;
		
		if( pos.x > Screen.width ) return false;
		if( pos.y + bottomTolerance > Screen.height ) return false;
	
		Rect dimensions = container.dimensions;

		if( (pos.x + dimensions.width) < 0 ) return false;
		if( (pos.y + dimensions.height - topMargin) < 0 ) return false;
	
		
		return true;
	}

}
