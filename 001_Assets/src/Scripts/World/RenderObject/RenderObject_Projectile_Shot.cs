/*
 * Draws a bullet sprite turned to face its target and recycles these render objects through a
 * static pool. Shutdown hides the draw call's game object and pushes the object onto the pool.
 * GetFromPool pops one, rebinds it to the new projectile and re-aligns it, and creates a new
 * object only when the pool is empty.
 */
using System.Collections.Generic;
using Priralin;
using UnityEngine;

public class RenderObject_Projectile_Shot : RenderObject_SpriteAnim_SimpleAnim {
	private static Stack<RenderObject_Projectile_Shot> shotsPool = new Stack<RenderObject_Projectile_Shot>();

	/// <summary>
	/// Scale used only for machine gun shots fired by a Wrecker unit.
	/// </summary>
	private Vector3 mrMMachineGunScale = new Vector3(2f, 2f, 2f);

	public RenderObject_Projectile_Shot(DEObject_Projectile obj) : base(obj, "Atlases/buildings2Atlas", "bullet", "fly", "Atlases/buildings2Material", false, 10f, 0, true) {
	}
	
	bool alignedDrawCall = false;

	public override void Update() {
		base.Update();
		
		// align bullet graphic with target
		if(!alignedDrawCall && drawCall != null && drawCall.GetGameObject() != null) {
			AlignDrawCall();
		}
	}

	private void AlignDrawCall() {
		DEObject target = (deObject as DEObject_Projectile).target;
		// With no target the flag stays false, and alignment is tried again on the next Update.
		if(target != null) {
			Vector2 targetPos = Map.MapToUI3D_Legacy(target.position3D);
			Vector2 currPos = Map.MapToUI3D_Legacy(deObject.position3D);
			Vector2 toTarget = targetPos - currPos;
			
			// E.g. a target straight above gives toTarget (0, 5), an atan2 of π/2 and a 90° roll.
			float angleRads = Mathf.Atan2(toTarget.y, toTarget.x);
			drawCall.GetGameObject().transform.localRotation = Quaternion.Euler(new Vector3(0, 0, angleRads * Mathf.Rad2Deg));

			if(deObject is DEObject_Projectile_MachineGunShot && (deObject as DEObject_Projectile_MachineGunShot).owner is DEObject_Unit_Wrecker) {
				drawCall.GetGameObject().transform.localScale = mrMMachineGunScale;
			} else {
				drawCall.GetGameObject().transform.localScale = Vector3.one;
			}
			
			alignedDrawCall = true;
		}
	}

	public override void Shutdown() {
		shotsPool.Push(this);
		UIControl_DrawCall curDrawCall = GetDrawCall();
		if(curDrawCall != null) {
			GameObject gameObj = curDrawCall.GetGameObject();
			if(gameObj != null) {
				gameObj.SetActive(false);
			}
		}
		RenderObjectManager.Remove(this);
	}

	public static RenderObject_Projectile_Shot GetFromPool(DEObject_Projectile o) {
		if(shotsPool.Count == 0) {
			return new RenderObject_Projectile_Shot(o);
		}
		RenderObject_Projectile_Shot ro = shotsPool.Pop();
		ro.SetDEObject(o);
		if(ro.drawCall != null && ro.drawCall.GetGameObject() != null) {
			ro.drawCall.GetGameObject().SetActive(true);
			ro.AlignDrawCall();
			ro.UpdatePositionAndScale();
			ro.drawCall.UpdateGameObjectPosition();
		}
		return ro;
	}
}
