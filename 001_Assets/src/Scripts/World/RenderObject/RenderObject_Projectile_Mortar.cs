/*
 * Draws a mortar shell as a sprite animation. Unless low UI quality is set, it adds a particle
 * prefab named by the firing object's projectileEffect setting and moves it to the shell's
 * position and depth each Update. On Shutdown the particles stop emitting, but the prefab stays
 * until 120 world updates have passed and then removes itself.
 */
using UnityEngine;
using Priralin;

public class RenderObject_Projectile_Mortar : RenderObject_SpriteAnim_SimpleAnim {
	/// <summary>
	/// Held so the delayed removal handler can read updateCount after shutdown.
	/// </summary>
	private DEGameState world;
	private UIControl_Prefab prefab;

	public RenderObject_Projectile_Mortar(DEObject obj) : base(obj, "Atlases/buildings2Atlas", "mortar", "fly", "Atlases/buildings2Material", true, 60, 0, true) {
		world = obj.world;
	}
	
	public override void Shutdown() {
		base.Shutdown();
		if(prefab != null) {
			int frameCount = world.updateCount;
			UIControl_Prefab prefabToRemove = prefab;
			ParticleSystem[] particleSystems = prefabToRemove.prefabInstance.GetComponentsInChildren<ParticleSystem>();
			for(int i = 0; particleSystems != null && i < particleSystems.Length; i++) {
				particleSystems[i].emissionRate = 0;
			}
			prefabToRemove.AddHandler(cw => {
				// E.g. if it shuts down at updateCount 500, the prefab is removed on the first
				// handler call at 620 or later.
				if(world.updateCount - frameCount >= 120) {
					prefabToRemove.RemoveFromTree();
					prefabToRemove = null;
					world = null;
					return false;
				}
				return true;
			}, null, null);

			prefab = null;
		}
	}

	public override void Update() {
		base.Update();

		if(prefab == null && !DEQualitySettings.uiLowQuality) {
			DEObject_Projectile_Mortar mortarObj = deObject as DEObject_Projectile_Mortar;

			if(mortarObj != null) {
				string prefabPath = mortarObj.owner.spreadsheet.GetString("projectileEffect", null);
				if(prefabPath != null && prefabPath.Length > 0) {
					prefab = RenderObjectManager.CreatePrefabEffect(prefabPath, deObject.position3D);
				}
			}
		}
		
		if(prefab != null) {
			prefab.position = Map.MapToUI3D_Legacy(deObject.position3D);
			prefab.MakeInfoUnique().zOffset = ComputeZOffset(deObject.position3D, 173.018f, -973.02f);
		}
	}
}
