/*
 * Draws a brief electric bolt between an attacker and a target on the map. Create builds a draw
 * call, attaches this handler and places it. Each Update then stretches and rotates the sprite
 * between the two current positions, so it follows both units. The bolt fades in over intro
 * seconds and out until lifetime, after which the draw call is removed.
 */
using UnityEngine;
using Priralin;

public class UIHandler_ElectricAttack : UIControlHandler {
	/// <summary>
	/// Seconds until removal; the fade-out runs from intro up to this.
	/// </summary>
	public float lifetime = 0.2f;
	float timer;
	/// <summary>
	/// Fade-in time in seconds; it must stay below lifetime for the fade-out division to give a
	/// sensible alpha.
	/// </summary>
	public float intro = 0.02f;
	DEObject attacker;
	DEObject target;
	bool flipHorizontally;
	UIControl_DrawCall drawCall;
	string spriteIdToUse = "electric_shock_0";
	Color tintColor = Color.white;
	
	public static UIControl_DrawCall Create (DEObject_ElectricTower attacker, DEObject target, bool useSecundarySprite) {
		UIControl_DrawCall drawCall = UISystem.CreateControl<UIControl_DrawCall>("electricShockDrawCall");
			
		if (drawCall!=null && Map.mapRoot!=null) {
			UIHandler_ElectricAttack newHandler = drawCall.AddHandler<UIHandler_ElectricAttack>();
			
			Map.mapRoot.Add<UIControl_DrawCall>(drawCall,true);
			
			newHandler.drawCall = drawCall;
			newHandler.attacker = attacker;
			newHandler.target = target;
			newHandler.tintColor = Color.white;
			// Random mirroring varies the look of each bolt.
			newHandler.flipHorizontally = DE.random.NextDouble()>0.5;
			
			if (useSecundarySprite) {
				newHandler.spriteIdToUse = "electric_shock_1";
			}
			
			newHandler.UpdatePosition();
		}
		
		// The draw call is returned even when setup was skipped, so a caller may get null, or a
		// control that was never added to the map.
		return drawCall;
	}
	
	public void UpdatePosition() {
		if (drawCall!=null) {
			UISprite sprite = drawCall.atlas.FindSprite(spriteIdToUse);
			UIControl_Sprite spriteControl = drawCall.FindControl<UIControl_Sprite>(true);
			// MakeInfoUnique is called before the sprite id is written, so the change applies to
			// this control's own info.
			spriteControl.MakeInfoUnique().spriteId = sprite.id;
			spriteControl.info.size = "100,1";
			spriteControl.info.flipUVsHorizontally = flipHorizontally;
			
			drawCall.info.zOffset = -995;
			// The bolt starts 3 units above the attacker; UpdateScaleAndRotation ends it 0.4 above
			// the target.
			Vector2 offset = Map.MapToUI3D(attacker.position3D+new Vector3(0,0,3.0f));
			drawCall.info.offset = offset.x+","+offset.y;
			drawCall.position = new Vector2(offset.x,offset.y);
			
			UpdateScaleAndRotation();
			
			drawCall.Realign();
		}
	}
	
	void UpdateScaleAndRotation() {
		if (drawCall == null)
			return;
		
		Vector2 targetStartPos = Map.MapToUI3D(attacker.position3D+new Vector3(0,0,3.0f));
		Vector2 targetEndPos = Map.MapToUI3D(target.position3D+new Vector3(0,0,0.4f));
		
		Vector2 targetToStart = targetStartPos - targetEndPos;
		
		// The sprite's size is 1 in y, so a y scale equal to the UI distance makes it span the
		// gap.
		drawCall.GetGameObject().transform.localScale = new Vector3(1,targetToStart.magnitude,1);
		
		Vector2 up = new Vector2(0,-1.0f);
		
		// The angle comes from the start-minus-end vector taken against (0,-1), minus 90 degrees,
		// so the stretched axis lines up between the two points.
		float finalAngle = Mathf.Atan2(up.y-targetToStart.y,up.x-targetToStart.x)*Mathf.Rad2Deg-90.0f;
		
		drawCall.GetGameObject().transform.localRotation = Quaternion.Euler(0,0,finalAngle);
	}
	
	public override bool Update () {
		UpdateScaleAndRotation();
		
		timer += DEGameState.timePerFrame;
		
		float alpha = 1.0f;
		if (timer<intro) {
			// With the default intro of 0.02 and lifetime of 0.2, alpha is 0.5 at 0.01 s and 0.5
			// again at 0.11 s.
			alpha = timer/intro;
		} else {
			alpha = DEMath.Clamp01(1.0f-(timer-intro)/(lifetime-intro));
		}
				
		SetAlpha(alpha);
		
		// Removing the owner and returning false ends this handler after lifetime.
		if (timer>lifetime) {
			owner.RemoveFromTree();
			return false;
		}
		return base.Update ();
	}
	
	void SetAlpha(float alpha) {
		UIControl_DrawCall dc = owner as UIControl_DrawCall;
		// Alpha is applied only when the draw call has its own material.
		if (dc!=null && dc.uniqueMaterial!=null) {
			Color c = tintColor;
			c.a = alpha;
			dc.uniqueMaterial.color = c;
		}
	}
}
