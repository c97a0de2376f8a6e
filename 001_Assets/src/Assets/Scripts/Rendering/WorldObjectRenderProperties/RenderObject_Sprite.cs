/*
 * Splits a sprite descriptor into an optional atlas id, a sprite id and an optional custom offset,
 * then builds a sprite draw call from that atlas and keeps its offset and z offset in step with
 * the owning object. Update creates the draw call lazily, and only once the parent renderable
 * already has one. CreateDrawCall positions it, adds it to the parent's draw call, sets its draw
 * order, updates it once, marks its game object static and then detaches it again. Shutdown and
 * Recreate drop the draw call, so the next Update builds a fresh one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Priralin;
public class RenderObject_Sprite : RenderObject_Renderable {

	string		spriteId;
	string		atlasId;

	/// <summary>
	/// Accepts "atlas/sprite@offset", where the atlas and offset parts are optional. For example,
	/// "icons/tree" gives atlasId "icons" and spriteId "tree". Without a slash, the whole text is
	/// the sprite id and atlasId stays null, which later selects the spreadsheet's atlas.
	/// </summary>
	public RenderObject_Sprite( DEObject deObject, string spriteDescriptor ) : base( deObject ) {
		autoZOffset		= true;
		zOffset			= 0.0f;

		if ( spriteDescriptor == null || spriteDescriptor.Length <= 0 ) {
			DEDebug.LogError( "spriteDescriptor is invalid" );
		}

		string str = spriteDescriptor;

		// Check for custom offset tag at the end
		{
			int atSignIndex	= spriteDescriptor.IndexOf( "@" );
			// Any @ sets hasCustomOffset, even when parsing fails; customOffset then stays zero
			// and GetOffset returns zero instead of the sprite's own offset.
			if ( atSignIndex >= 0 ) {
				hasCustomOffset	= true;

				// Everything after the @ sign is the offset
				str	= spriteDescriptor.Substring( 0, atSignIndex ).Trim();

				Vector2 offset	= Vector2.zero;
				if ( DEMath.TryParse( spriteDescriptor.Substring( atSignIndex + 1 ), out offset ) ) {
					this.customOffset	= offset;
				} else {
					DEDebug.Log( "Failed parsing custom offset for spriteDescriptor: " + spriteDescriptor );
				}
			}
		}

		int forwardSlashIndex	= str.IndexOf( "/" );
		if ( forwardSlashIndex >= 0 ) {
			// The atlas id is trimmed here, but the sprite id keeps any spaces after the slash.
			atlasId	= str.Substring( 0, forwardSlashIndex ).Trim();
			spriteId = str.Substring( forwardSlashIndex + 1 );
		} else {
			spriteId = str;
		}
	}

	bool	hasCustomOffset;
	Vector2	customOffset	= Vector2.zero;
	bool	autoZOffset		= true;
	float	zOffset;

	/// <summary>
	/// With this constructor atlasId stays null and there is no custom offset, so the atlas comes
	/// from the spreadsheet path and the z offset is fixed.
	/// </summary>
	public RenderObject_Sprite( DEObject deObject, string spriteId, float zOffset ) : base( deObject ) {
		autoZOffset		= false;
		this.zOffset	= zOffset;

		this.spriteId	= spriteId;
		if ( spriteId == null || spriteId.Length <= 0 ) {
			DEDebug.LogError( "spriteId is invalid" );
		}
	}

	/// <summary>
	/// A named atlas from the descriptor takes priority; otherwise the atlas is looked up from the
	/// spreadsheet's atlasPath. A null result is logged and still returned.
	/// </summary>
	protected UITextureAtlas GetTextureAtlas() {
		UITextureAtlas	atlas	= null;

		if ( atlasId != null ) {
			atlas	= UISystem.GetTextureAtlas( atlasId );
		} else {
			atlas	= UISystem.GetAtlasFromPath( deObject.spreadsheet.atlasPath );
		}

		if ( atlas == null ) {
			Debug.LogError( "Unable to find atlas " + deObject.spreadsheet.atlasPath );
		}

		return atlas;
	}

	public virtual UISprite GetSprite() {
		UITextureAtlas atlas = GetTextureAtlas();
		if ( atlas != null ) {
			UISprite newSprite = atlas.FindSprite( spriteId );
			if ( newSprite == null ) {
				DEDebug.LogError( "Couldn't locate sprite " + spriteId );
			}
			return newSprite;
		} else {
			return null;
		}
	}

	/// <summary>
	/// Only the lengths of the "Assets/Resources/" prefix and the "Texture.png" suffix are cut,
	/// without matching them, so texturePath must have exactly that shape.
	/// </summary>
	string GetMaterialPathFromAtlas() {
		UITextureAtlas	atlas	= GetTextureAtlas();
		string			path	= atlas.texturePath;

		// Assets/Resources/Gameplay/building_industrial_16x16_spreadsheet_Texture.png
		// ->
		// Assets/Resources/Gameplay/building_industrial_16x16_spreadsheet_Material
		path	= path.Substring( 			
			"Assets/Resources/".Length, 
			atlas.texturePath.Length - "Texture.png".Length - "Assets/Resources/".Length
		) + "Material";

		return path;
	}

	protected void CreateDrawCall() {
		// Until the parent's draw call exists this does nothing, and Update retries on every call.
		if ( parent != null && parent is RenderObject_Renderable && (parent as RenderObject_Renderable).GetDrawCall() != null ) {
			drawCall = CreateDrawCallControl();
			if ( drawCall == null ) {
				return;
			}
			
			// Position before adding, so it is created at the correct location before its culled in its initial update
			UpdatePosition();

			( parent as RenderObject_Renderable ).GetDrawCall().Add( drawCall );

			UpdateDrawOrder();

			drawCall.Update();
			drawCall.GetGameObject().isStatic = true;
			drawCall.parent.Remove( drawCall, false );
		}
	}

	public UIControl_DrawCall CreateDrawCallControl() {
		UISprite newSprite = GetSprite();
		if ( newSprite == null ) {
			DEDebug.LogError( "Couldn't find sprite for object: " + deObject.objectTypeId );
			return null;
		}

		UIControl_DrawCall drawCall = UISystem.CreateControl<UIControl_DrawCall>( "sprite_drawcall" );
		if ( drawCall == null || deObject == null ) {
			Debug.LogError( "Unable to create drawcall" );
			return null;
		}

		drawCall.MakeInfoUnique();
		// Uses the same atlas choice as GetTextureAtlas, so the id and the material path refer to
		// one atlas.
		drawCall.info.atlasId		= atlasId != null ? atlasId : UISystem.MakeIdFromResourcePath( deObject.spreadsheet.atlasPath );
		drawCall.info.materialPath	= GetMaterialPathFromAtlas();

		// The size is the sprite's original pixel width and height, written as "w,h".
		drawCall.info.size		= newSprite.originalWidth + "," + newSprite.originalHeight;
		drawCall.info.id		= deObject.objectTypeId;

		UIControl_Sprite	spriteControl	= drawCall.FindControl<UIControl_Sprite>( true );
		if ( spriteControl == null ) {
			Debug.Log( "Unable to find sprite control" );
			return null;
		}

		spriteControl.MakeInfoUnique();
		spriteControl.info.spriteId		= newSprite.id;
		spriteControl.info.offset		= "-50%,-100%";

		return drawCall;
	}

	protected void DestroyDrawCall() {
		if ( drawCall != null ) {
			drawCall.OnRemove();
		}

		drawCall = null;
	}

	/// <summary>
	/// A custom offset overrides the sprite's own offsets. Otherwise the sprite is looked up in the
	/// atlas again on each call.
	/// </summary>
	public Vector2 GetOffset() {
		if ( hasCustomOffset ) {
			return customOffset;
		}

		// Center at base of sprite
		UISprite sprite	= GetSprite();
		return new Vector2( 
			sprite.GetXOffset(),
			sprite.GetYOffset()
		);
	}

	public void UpdateDrawOrder() {

		if ( drawCall != null ) {
			// The z offset is ComputeZOffset at the sprite's base point minus ComputeZOffset at
			// the object's position. Objects therefore sort by where the sprite visually sits,
			// relative to their own position.
			if ( autoZOffset ) {
				// Take the sprite position (center, bottom) and convert into map coordinates.
				// This ignores the 3D height of the object.
				Vector2 uiPos		= GetOffset() + Map.MapToUI(deObject.position2D);
				Vector2 mapOffset	= Map.UIToMap( uiPos );

				// Compute the difference in z distances between the two points
				float zOffset	= 
					ComputeZOffset( mapOffset, 173.018f, -973.02f ) -
					ComputeZOffset( deObject.position2D, 173.018f, -973.02f );

				drawCall.info.zOffset	= zOffset;
			} else {
				drawCall.info.zOffset	= zOffset;
			}
		}
	}

	public void UpdatePosition() {
		if ( drawCall != null && deObject != null ) {
			Vector2 offset			= GetOffset();
			drawCall.info.offset	= offset.x + "," + offset.y;
			drawCall.position		= new Vector2( offset.x, offset.y );
		}
	}

	/// <summary>
	/// The draw call is created lazily here rather than in the constructor, because it needs the
	/// parent's draw call to exist.
	/// </summary>
	public override void Update() {
		base.Update();

		if ( drawCall == null ) {
			CreateDrawCall();
		}

		if ( drawCall != null ) {
			drawCall.UpdateGameObjectPosition();
		}
	}

	public override void Shutdown() {
		DestroyDrawCall();
		base.Shutdown();
	}

	public override void Reposition() {
		UpdatePosition();
		UpdateDrawOrder();
		base.Reposition();
	}

	public override void ApplyTintColor( Color tintColor ) {
		if ( drawCall != null ) {
			// The tint is set on the draw call's own unique material, which leaves other draw
			// calls unaffected.
			drawCall.uniqueMaterial.color	= tintColor;
		}
		base.ApplyTintColor( tintColor );
	}

	public override void Recreate() {
		base.Recreate();
		// Only the draw call is dropped here; the next Update rebuilds it from the current sprite
		// and atlas.
		DestroyDrawCall();
	}

	public override UIControl_DrawCall GetDrawCall() {
		return drawCall;
	}
}
