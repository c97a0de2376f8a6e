/*
 * Draws a cannon shot as a sprite animation from fixed atlas and material.
 */
using UnityEngine;

public class RenderObject_Projectile_CannonShot : RenderObject_SpriteAnim_SimpleAnim {
	public RenderObject_Projectile_CannonShot(DEObject obj) : base(obj, "Atlases/buildings0Atlas", "cannon", "shot", "Atlases/buildings0Material", false, 0, 0, true) {
		
	}
	
}
