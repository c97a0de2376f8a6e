/*
 * Draws a prison on top of the research facility visuals and keeps prisoner and housed-unit
 * sprites depth-sorted against the building. It also overlays a separate front sprite layer. Each
 * Update gives every prisoner and housed unit the prison's z-offset function while the prison
 * stands. It then builds, keeps or drops the front draw call based on hit points and level. That
 * draw call is detached after setup, so its tinting, repositioning and teardown are all handled in
 * this class.
 */
using Priralin;
using System.Collections.Generic;
using UnityEngine;

public class RenderObject_Prison : RenderObject_ResearchFacility {
	public RenderObject_Prison(DEObject_Prison obj) : base(obj) {
	}
	
	/// <summary>
	/// Level the current front draw call was built for; -1 until one exists, and a later level
	/// change forces a rebuild.
	/// </summary>
	private int drawCallLevel = -1;
	
	private UIControl_DrawCall frontDrawCall;

	public override void Update() {
		base.Update();

		DEObject_Prison prisonObj = deObject as DEObject_Prison;

		for(int i = 0; prisonObj != null && i < prisonObj.prisoners.Count; i++) {
			SetRenderZOffsetFunc(prisonObj.prisoners[i]);
		}

		for(int i = 0; prisonObj != null && i < prisonObj.housedUnits.Size(); i++) {
			DEObject_Unit unit = prisonObj.housedUnits.GetAt(i).obj;
			SetRenderZOffsetFunc(unit);
			if(unit.renderObject != null) {
				UIControl_DrawCall drawCall = unit.renderObject.GetDrawCall();
				if(drawCall != null) {
					drawCall.ForceUpdateGameObjectPosition();
				}
			}
		}

		if(frontDrawCall == null && deObject.hitPoints > 0) {
			frontDrawCall = CreateFrontDrawCall();
			if(frontDrawCall != null) {
				drawCallLevel = deObject.level;
				frontDrawCall.MakeInfoUnique().id = "prison_front";
				GetDrawCall().Add(frontDrawCall);
				// I hate this but it's necessary to get the drawcall legit
				frontDrawCall.Update();
				frontDrawCall.GetGameObject().isStatic = true;
				// After that single update, the front draw call is taken off the structure's draw
				// call and stands alone, which is why it is repositioned separately below.
				frontDrawCall.parent.Remove(frontDrawCall, false);
			}
		} else if(frontDrawCall != null) {
			// At zero hit points it is dropped and not rebuilt, since creation needs hitPoints
			// above 0, so a destroyed prison loses its front layer.
			if(deObject == null || deObject.hitPoints <= 0 || drawCallLevel != deObject.level) {
				frontDrawCall.OnRemove();
				frontDrawCall = null;
			}
		}
		if(frontDrawCall != null) {
			frontDrawCall.UpdateGameObjectPosition();
		}
	}
	
	private void SetRenderZOffsetFunc(DEObject_Unit unit) {
		if(unit != null) {
			DEObject_Prison prisonObj = deObject as DEObject_Prison;
			RenderObject_SpriteAnim unitRO = unit.renderObject as RenderObject_SpriteAnim;
			if(unitRO != null) {
				if(prisonObj.hitPoints > 0) {
					unitRO.SetZOffsetFunc(PrisonerZOffsetFunc);
				} else {
					unitRO.SetZOffsetFunc(null);
				}
			}
		}
	}

	private float PrisonerZOffsetFunc(Vector3 pos) {
		if (deObject != null) {
			// Prison depth minus a small term from the unit's own position, so units inside are
			// offset from the prison and from each other.
			return ComputeZOffset(deObject.position3D, 173.018f, -973.02f) - ComputeZOffset(pos, 0.01f, 0.05f);
		} else {
			return ComputeZOffset(pos, 173.018f, -973.02f);
		}
	}
	
	private UIControl_DrawCall CreateFrontDrawCall() {
		UIControl_DrawCall obj = UISystem.CreateControl<UIControl_DrawCall>("sprite_drawcall");
		UITextureAtlas atlas = UISystem.GetAtlasFromPath(deObject.spreadsheet.atlasPath);
		
		obj.MakeInfoUnique();
		obj.info.atlasId = UISystem.MakeIdFromResourcePath(deObject.spreadsheet.atlasPath);
		obj.info.materialPath = deObject.spreadsheet.materialPath;
		obj.info.size = "1,1";
		obj.info.id = deObject.objectTypeId;
		obj.info.zOffset = -0.06f;
		
		// look for numbered animations
		int animNumber = 0;
		UISprite animSprite = null;
		// Adds frames numbered from 0 up to the first missing one; e.g. with x_0 and x_1 but no
		// x_2 in the atlas, two sprites are added.
		while((animSprite = atlas.FindSprite(deObject.spreadsheet.GetString("frontsprite", null) + "_" + animNumber)) != null) {
			obj.Add(CreateAlignedSprite(animSprite));
			animNumber++;
		}
		
		return obj;
	}

	public override void ApplyTintColor(Color tintColor) {
		base.ApplyTintColor(tintColor);
		if(frontDrawCall != null) {
			frontDrawCall.uniqueMaterial.color = tintColor;
		}
	}

	public override void Recreate() {
		base.Recreate();
		if(frontDrawCall != null) {
			frontDrawCall.OnRemove();
			frontDrawCall = null;
		}
	}

}
