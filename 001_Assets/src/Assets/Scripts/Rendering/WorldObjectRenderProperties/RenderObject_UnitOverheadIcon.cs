/*
 * Draws one sprite icon above a map object. Each Update creates the container from
 * drawCallControlId on first use and sets its sprite to spriteId. It then places the icon 125 UI
 * units up and 35 left of the object's projection, with size defaultSize and zOffset -995.
 */
using System.Collections.Generic;
using UnityEngine;
using Priralin;

public class RenderObject_UnitOverheadIcon : RenderObject {

	protected UIControl_Container drawCall;

	// Set in derived classes
	public string drawCallControlId = "unitOverheadDrawcall_UI1Atlas";
	public string spriteId			= "icon_counterintelligence";
	public string defaultSize		= "45, 45";

	public RenderObject_UnitOverheadIcon( DEObject obj ) : base( obj ) {
	}

	/// <summary>
	/// Reads the public fields only when the control is built. A failed creation is logged and
	/// retried on the next Update.
	/// </summary>
	protected void CreateBar() {
		if ( drawCall == null ) {
			drawCall = UISystem.CreateControl<UIControl_Container>( drawCallControlId );
			if ( drawCall != null ) {
				drawCall.FindControl<UIControl_Sprite>( true ).MakeInfoUnique().spriteId	= spriteId;
				UpdatePositionAndZOffset();

				// Parent to root, which is never destroyed
				Map.mapRoot.Add( drawCall );
			} else {
				DEDebug.LogError( "Unable to create drawcall: " + drawCallControlId );
			}
		}
	}

	public bool IsVisible() {

		return drawCall != null; 
	}

	protected void DestroyDrawCall() {
		if ( drawCall != null ) {
			if ( drawCall.parent != null ) {
				drawCall.parent.Remove( drawCall, true );
			}
			drawCall	= null;
		}
	}

	protected void UpdatePositionAndZOffset() {
		if ( drawCall != null ) {
			Vector2		uiPos		= Map.MapToUI3D_Legacy( deObject.position3D );

			uiPos.y	-= 125.0f;

			uiPos.x		-= 35.0f;

			drawCall.MakeInfoUnique();
			drawCall.info.size			= defaultSize;
			drawCall.info.zOffset		= -995.0f;	
			drawCall.position			= uiPos;
		}
	}

	public override void Shutdown() {
		base.Shutdown();
		DestroyDrawCall();
	}

	/// <summary>
	/// Destroys the icon and builds it again through Update, so it picks up current field values
	/// and position.
	/// </summary>
	public override void Reposition() {
		base.Reposition();
		DestroyDrawCall();
		Update();
	}

	public override void Update() {
		base.Update();
		CreateBar();
		UpdatePositionAndZOffset();
	}
}
