using UnityEngine;
using Priralin;

public class RenderObject_Text : RenderObject {

	protected UIControl_DrawCall drawCall;

	protected RenderObject_Text( DEObject obj ) : base( obj ) {
	}

	protected void CreateRender() {
		if ( drawCall == null ) {
			drawCall = UISystem.CreateControl<UIControl_DrawCall>( "textDrawcall" );
			if ( drawCall != null ) {
				UpdatePositionAndZOffset();

				// Parent to root, which is never destroyed
				Map.mapRoot.Add( drawCall );
			}
		}
	}

	protected void DestroyRender() {
		if ( drawCall != null ) {
			drawCall.RemoveFromTree();
			drawCall	= null;
		}
	}

	protected void UpdatePositionAndZOffset() {
		if ( drawCall != null ) {
			Vector2		uiPos		= Map.MapToUI( deObject.position2D );

			// Offset based on object half height
			uiPos.y	-= (deObject.outerBounds.size.y * Map.tileHeightPixels / 2.0f) + 50.0f;

			drawCall.MakeInfoUnique();
			drawCall.info.size		= "20%sl, 1.2%sl";	// Keep this equal to match RenderObject_Overhead_Label
			// Centres the 20%sl-wide box. On 1920x1080 it is 384 px wide, so x moves back 192.
			drawCall.info.offset	= ( uiPos.x - ( (Screen.height > Screen.width ? Screen.height : Screen.width) * 0.20f ) / 2.0f ) + "," + ( uiPos.y );

			// Same z offset as RenderObject_Overhead_Label (bottom)
			drawCall.info.zOffset	= -995.0f;

			// Tell it to recache its properties
			drawCall.DrawCallChanged();
			drawCall.Realign();
		}
	}

	public void SetText( string text ) {
		UIControl_Label label	= drawCall.FindControl<UIControl_Label>( true );
		if ( label != null ) {
			if ( label.text != text ) {
				label.text		= text;
			}
		}
	}

	public override void Shutdown() {
		base.Shutdown();
		DestroyRender();
	}

	public override void Reposition() {
		base.Reposition();

		// The control is rebuilt rather than moved, so any text set before is not kept.
		DestroyRender();
		CreateRender();
	}
}
