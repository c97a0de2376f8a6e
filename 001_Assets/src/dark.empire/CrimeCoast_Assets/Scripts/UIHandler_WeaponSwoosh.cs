/*
 * Shows a weapon swoosh sprite at a unit's map position, matched to the unit's facing and sprite
 * scale, then tints and fades it. Create makes the draw call, attaches the handler and positions
 * it once. Update then only advances the fade and removes the draw call after lifetime, so the
 * swoosh stays where it appeared.
 */
using UnityEngine;
using Priralin;

public class UIHandler_WeaponSwoosh : UIControlHandler {
	public float lifetime = 0.5f;
	float timer;
	public float intro = 0.02f;
	DEObject_Unit unit;
	string swooshSpriteId;
	Color tintColor = Color.white;
	
	/// <summary>
	/// The name of the draw-call template can be given; units4SwooshDrawCall is used by default.
	/// </summary>
	public static UIControl_DrawCall Create (DEObject_Unit unit, string swooshSpriteId, Color tintColor, string swooshDrawCallToUse="units4SwooshDrawCall") {
		UIControl_DrawCall drawCall = UISystem.CreateControl<UIControl_DrawCall>(swooshDrawCallToUse);
			
		if (drawCall!=null && Map.mapRoot!=null) {
			UIHandler_WeaponSwoosh newHandler = drawCall.AddHandler<UIHandler_WeaponSwoosh>();
			
			Map.mapRoot.Add<UIControl_DrawCall>(drawCall,true);
			
			newHandler.unit = unit;
			newHandler.swooshSpriteId = swooshSpriteId;
			newHandler.tintColor = tintColor;
			
			newHandler.UpdatePosition(drawCall);
		}
		
		return drawCall;
	}
	
 	public void UpdatePosition(UIControl_DrawCall drawCall) {
		if (drawCall!=null) {
			bool flipHorizontally = unit.animPlayer.flipHorizontally;
			UISprite sprite = drawCall.atlas.FindSprite(swooshSpriteId);
			UIControl_Sprite spriteControl = drawCall.FindControl<UIControl_Sprite>(true);
			spriteControl.MakeInfoUnique().spriteId = sprite.id;
			
			// The negated offsets place the trimmed sprite where its untrimmed frame would sit.
			// When flipped, x is mirrored across the original width: width 64 with an x offset of
			// 10 gives -10, and flipped gives -54.
			float xOffset = -sprite.GetXOffset();
			
			if (flipHorizontally) {
				xOffset = -sprite.originalWidth-xOffset;
			}
			
			spriteControl.info.offset = xOffset+","+(-sprite.GetYOffset());
			spriteControl.info.size = sprite.originalWidth+","+sprite.originalHeight;
			spriteControl.info.flipUVsHorizontally = flipHorizontally;
			
			drawCall.info.zOffset = -995;
			Vector2 offset = Map.MapToUI(unit.position2D);
			drawCall.info.offset = offset.x+","+offset.y;
			drawCall.position = new Vector2(offset.x,offset.y);
			// All three axes use the unit's spriteScale so the swoosh matches the unit's size.
			drawCall.GetGameObject().transform.localScale = new Vector3(unit.spriteScale,unit.spriteScale,unit.spriteScale);
			
			drawCall.Realign();
		}
	}
	
	public override bool Update () {
		timer += DEGameState.timePerFrame;
		
		float alpha = 1.0f;
		if (timer<intro) {
			alpha = timer/intro;
		} else {
			// With the defaults, alpha is full at 0.02 s and falls linearly to zero at 0.5 s.
			alpha = DEMath.Clamp01(1.0f-(timer-intro)/(lifetime-intro));
		}
				
		SetAlpha(alpha);
		
		if (timer>lifetime) {
			// Removing the owner and returning false ends the handler once lifetime passes.
			owner.RemoveFromTree();
			return false;
		}
		return base.Update ();
	}
	
	void SetAlpha(float alpha) {
		UIControl_DrawCall dc = owner as UIControl_DrawCall;
		if (dc!=null && dc.uniqueMaterial!=null) {
			Color c = tintColor;
			c.a = alpha;
			dc.uniqueMaterial.color = c;
		}
	}
}
