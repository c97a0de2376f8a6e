/*
 * Draws a toucan shot with an additive material and, once its game object exists, rotates it a
 * single time toward the projectile's fixed target position.
 */
using UnityEngine;

public class RenderObject_Projectile_ToucanShot : RenderObject_SpriteAnim_SimpleAnim {
	public RenderObject_Projectile_ToucanShot(DEObject obj) : base(obj, "Atlases/buildings0Atlas", "toucan", "shot", "Atlases/buildings0AdditiveMaterial", false, 60, 0, false) {
	}
	
	bool alignedDrawCall = false;

	public override void Update() {
		base.Update();

		// align bullet graphic with target
		if(!alignedDrawCall && drawCall != null && drawCall.hasGameObject) {
			// Aims at a stored target point rather than a target object, using the non-legacy UI
			// mapping, unlike the bullet shot.
			Vector3 targetPos3D = (deObject as DEObject_Projectile_ToucanShot).targetPosition;
			Vector2 targetPos = Map.MapToUI3D(targetPos3D);
			Vector2 currPos = Map.MapToUI3D(deObject.position3D);
			Vector2 toTarget = targetPos - currPos;
			
			float angleRads = Mathf.Atan2(toTarget.y, toTarget.x);
			drawCall.GetGameObject().transform.localRotation = Quaternion.Euler(new Vector3(0, 0, angleRads * Mathf.Rad2Deg));
			alignedDrawCall = true;
		}
	}
}
