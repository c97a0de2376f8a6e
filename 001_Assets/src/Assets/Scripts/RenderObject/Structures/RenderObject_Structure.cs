/*
 * Renders a structure as one static draw call, built from its level's sprite plus any
 * additionalSprite_N sprites named in the spreadsheet. Child render objects handle the floor, the
 * progress bars, the timers and the sprite animations. Update drives the lifecycle from hit points
 * and level. At zero hit points the draw call and animations are torn down; with positive hit
 * points they are created when missing and rebuilt when the level changes. Update also plays the
 * destroyed effect once in battle mode and starts a building shake whenever hit points drop.
 */
using System.Collections.Generic;
using UnityEngine;
using Priralin;

public class RenderObject_Structure : RenderObject_Renderable
{
    /// <summary>
    /// The level the current draw call was built for; Update compares it with the object's level to
    /// detect a finished upgrade.
    /// </summary>
    protected int displayedLevel;
    /// <summary>
    /// Added on top of the position-based depth in UpdateDrawOrder; subclasses set it before
    /// CreateDrawCall.
    /// </summary>
    protected float zOffsetTweak = 0;

    /// <summary>
    /// Guards the destroyed effect so it plays at most once; it is also preset for a structure that
    /// starts with no hit points.
    /// </summary>
    protected bool isDestroyed = false;

	/// <summary>
	/// The lowest hit points seen so far, because it only ever moves down; a drop below it starts
	/// the shake.
	/// </summary>
	protected float previousHitpoints = -1;

	/// <summary>
	/// When false, DoStructureDestroyedEffect is skipped and isDestroyed is left unset.
	/// </summary>
	public bool allowStructureDestroyedEffect = true;
	
    public RenderObject_Structure(DEObject_Structure obj): base(obj)
    {
        if (deObject.hitPoints <= 0) {
            isDestroyed = true;
        }

		previousHitpoints = deObject.hitPoints;

        // The black-and-white handler for disabled structures, and the road bubble below, are only
        // added when the spreadsheet does not ignore connectivity.
        if (!deObject.spreadsheet.ignoreConnectivity) {
            AddHandler(new RenderObjectHandler_BWWhenDisabled());
        }

        if (obj != null && obj.world != null) {
            if (!obj.spreadsheet.ignoreConnectivity && !obj.world.battleMode) {
                AddChild(new RenderObject_RoadCollectBubble(obj));
            }
        }
        
        AddChild(new RenderObject_Floor(obj));

        if (obj.spreadsheet.useScaffolding) {
            AddChild(new RenderObject_Hoardings(obj));
        }
        
        AddChild(new RenderObject_ProgressBar_Health(obj));

        if (obj != null && obj.world != null && !obj.world.battleMode) {
            AddChild(new RenderObject_ProgressBar_Upgrade(obj));
            AddChild(new RenderObject_TimeDisplay_Upgrade(obj));
        }

        // The occupation meter is limited to unit storages outside battle mode, excluding hutches
        // and structures drawn in their cloaked form.
        if (deObject != null && deObject.world != null && !deObject.world.battleMode && obj is DEObject_UnitStorage && !(obj is DEObject_Hutch) && !ShouldRenderCloakedVersion(obj)) {
            AddChild(new RenderObject_BuildingOccupationMeter(obj));
        }

        if (obj is DEObject_UnitStorage && (obj as DEObject_UnitStorage).canThrowParty) {
            if (obj.world == null || !obj.world.battleMode) {
                AddChild(new RenderObject_TimeDisplay_Party(obj));
            }
        }
    }


    public virtual string GetSpriteIdForLevel()
    {
        return (deObject as DEObject_Structure).GetSpriteIdForCurrentLevel();
    }

    public virtual UISprite GetSprite()
    {
        UITextureAtlas atlas = (deObject as DEObject_Structure).GetTextureAtlas();

        if (atlas != null) {
            return atlas.FindSprite(GetSpriteIdForLevel());
        }
        return null;
    }

    /// <summary>
    /// Builds the control, positions it and adds it to the map root so the depth and game object
    /// can be set up. It then marks the game object static, runs the PostCreateDrawCall hook,
    /// updates the control once and removes it from its parent again. Each step checks for null, so
    /// a missing sprite leaves drawCall null.
    /// </summary>
    protected void CreateDrawCall()
    {
        drawCall = CreateDrawCallControl();

        UpdatePosition();
        Map.mapRoot.Add(drawCall);
        UpdateDrawOrder();

        // Recorded so that Update can tell when the object's level moves past what is shown.
        displayedLevel = deObject.level;

        if (drawCall != null && drawCall.GetGameObject() != null) {
                drawCall.GetGameObject().isStatic = true;
        }
        PostCreateDrawCall();

        if (drawCall != null) {
            drawCall.Update();
            drawCall.parent.Remove(drawCall, false);
        }
    }

    protected virtual void PostCreateDrawCall() {
    }


    public virtual UIControl_DrawCall CreateDrawCallControl()
    {
        UISprite sprite = GetSprite();

        // A level with no matching sprite logs an error and yields null; callers treat a null
        // drawCall as nothing to draw.
        if (sprite == null) {
            GetSprite();
            DEDebug.LogError("Couldn't find sprite for object: " + deObject.objectTypeId + " level: " + deObject.level);
            return null;
        }

        if (deObject == null) {
            Debug.LogError("deObject is null");
            return null;
        }

        UIControl_DrawCall dc = new UIControl_DrawCall();
        dc.SetInfo(new UIControlInfo());
        dc.MakeInfoUnique();

        //atlasId is used for reference counting, so that we can clear unneeded memory
        dc.info.atlasId = UISystem.MakeIdFromResourcePath(deObject.spreadsheet.atlasPath);
        // A forceMaterial spreadsheet entry overrides the normal material path.
        dc.info.materialPath = deObject.spreadsheet.GetString("forceMaterial", deObject.spreadsheet.materialPath);
        // The id joins the type and level, e.g. type wall at level 3 gives wall_3.
        dc.info.id = deObject.objectTypeId + "_" + deObject.level;
        dc.info.size = "1,1";

        
        UIControl_Sprite spriteControl = dc.Add<UIControl_Sprite>(CreateAlignedSprite(sprite));

        //additionalSprite_X
        int additionalSpriteId = 0;
        // Reads additionalSprite_0, additionalSprite_1 and so on until the first missing key. A
        // value of - skips that index without ending the loop, and each sprite found is layered
        // onto the main sprite control.
        while (true)
        {
            string lookupString = "additionalSprite_" + additionalSpriteId;
            string additionalSpriteString = deObject.spreadsheet.GetString(lookupString, null);
            if (additionalSpriteString == null) {
                //No sprite defined. Break.
                break;
            } else if (additionalSpriteString != "-") {
                //For now we use the main texture atlas. In the future we might want
                //additional atlases.
                sprite = (deObject as DEObject_Structure).GetTextureAtlas().FindSprite(additionalSpriteString);
                if (sprite != null) {
                    spriteControl.AddAlignedSprite(sprite);
                } else {
                    DEDebug.LogError("Unable to find sprite: " + additionalSpriteString);
                }
            }
            additionalSpriteId++;
        }

        return dc;
    }

    /// <summary>
    /// Returns a sprite control sized to the sprite's original pixels, or null for a null sprite.
    /// With a relative centre the offset is the negated sprite offset. Otherwise it starts at minus
    /// half the size and adds the offset, so a 100x60 sprite with offset (10,5) gets -40,-25.
    /// </summary>
    public static UIControl_Sprite CreateAlignedSprite(UISprite sprite)
    {
        if (sprite == null) {
            return null;
        }

        UIControl_Sprite control = new UIControl_Sprite();
        control.SetInfo(new UIControlInfo());
        control.info.spriteId = sprite.id;
        control.info.size = sprite.originalWidth + "," + sprite.originalHeight;

        Vector2 adjustedOffset = Vector2.zero;

        if (sprite.relativeCentre) {
            adjustedOffset.x += -sprite.GetXOffset();
            adjustedOffset.y += -sprite.GetYOffset();
        } else {
            DEDebug.LogWarning("!sprite.relativeCentre");
            adjustedOffset = new Vector2(-sprite.originalWidth * 0.5f, -sprite.originalHeight * 0.5f);
            adjustedOffset.x += sprite.GetXOffset();
            adjustedOffset.y += sprite.GetYOffset();
        }

        control.info.offset = adjustedOffset.x + "," + adjustedOffset.y;
        return control;
    }
    /// <summary>
    /// Lets the draw call clean up through OnRemove, then clears the reference; a null drawCall is
    /// what makes Update build a new one while hit points are positive.
    /// </summary>
    protected void DestroyDrawCall()
    {
        if (drawCall != null) {
            drawCall.OnRemove();
        }
        drawCall = null;
    }

    public virtual void UpdateDrawOrder()
    {
        if (drawCall != null) {
            // The depth comes from the 2D map position through ComputeZOffset, with zOffsetTweak
            // added afterwards so layered parts can be nudged.
            drawCall.info.zOffset = RenderObject.ComputeZOffset(deObject.position2D, 173.018f, -973.02f) + zOffsetTweak;
        }
    }

    /// <summary>
    /// Converts the map position to UI coordinates and writes it both as the info offset string and
    /// as the live position. It does nothing while the draw call, the object or the sprite is
    /// missing.
    /// </summary>
    public void UpdatePosition()
    {
        UISprite sprite = GetSprite();

        if (drawCall != null && deObject != null && sprite != null) {

            Vector2 drawPosition = Map.MapToUI(deObject.position2D);

            drawCall.info.offset = drawPosition.x + "," + drawPosition.y;
            drawCall.position = new Vector2(drawPosition.x, drawPosition.y);
        }
    }

    


    /// <summary>
    /// The sound and the default prefab are chosen by footprint. For example, size 3 plays
    /// game_structure_destroyed_3x3 and, without a structureDestroyedEffect entry, spawns
    /// Effects/BuildingDestroyed_3x3; the spreadsheet can also ask for a camera shake.
    /// </summary>
    public static void DoStructureDestroyedEffect(DEObject obj) 
    {
        int sizeX = (obj as DEObject_Structure).structureSize;

        AudioManager.Play("game_structure_destroyed_" + sizeX + "x" + sizeX, obj);

        string prefabPath = obj.spreadsheet.structureDestroyedEffect;
        if (prefabPath == null) {
            prefabPath = "Effects/BuildingDestroyed_" + sizeX + "x" + sizeX;
        }

        RenderObjectManager.CreatePrefabEffect(prefabPath, obj.position2D, 1.0f, true);

        if (obj.spreadsheet.shakeCameraEffect) {
            RenderObjectManager.CameraShakeEffect(0.5f, 80.0f, 5, 10);
        }    
    }

    public override void Update()
    {
        base.Update();

        if (deObject == null) {
            return;
        }

        // The drawCall check limits the teardown of the draw call and animation children to the
        // first frame at zero hit points.
        if (deObject.hitPoints <= 0) {
            if (drawCall != null) {
                DestroyDrawCall();
                DestroyAnims();
            }
        } 
        
        if (deObject.hitPoints > 0) {
            // Covers both the first build and a revival after the structure was destroyed.
            if (drawCall == null) {
                CreateDrawCall();
                RecreateAnims();
            }

            // A level change always rebuilds the draw call and animations. The sound and LevelUp
            // effect play only when no upgrade is still in progress and the new level is at least
            // 1.
            if (displayedLevel != deObject.level) {
                if (!(deObject as DEObject_Structure).upgrading && deObject.level >= 1) {
                    AudioManager.Play("ui_structure_upgrade_complete", deObject);
                    RenderObjectManager.CreatePrefabEffect("Effects/LevelUp", deObject.position2D, 1.5f, true);
                }
                DestroyDrawCall();
                CreateDrawCall();
                RecreateAnims();
            }
        }

        // isDestroyed is only set when the effect actually fires, so the check repeats on every
        // frame until the battle-mode, explodeWhenDestroyed and allowStructureDestroyedEffect
        // conditions all hold.
        if (!isDestroyed && deObject.hitPoints <= 0) {
            if (deObject.world != null && deObject.world.battleMode) {
                if (deObject.spreadsheet.explodeWhenDestroyed && allowStructureDestroyedEffect) {
                    isDestroyed = true;
                    DoStructureDestroyedEffect(deObject);
                }
            }
        }

		// Any drop in hit points reuses or adds one shake handler on the draw call and restarts
		// it. Without a draw call the drop is still recorded, but nothing shakes.
		if (previousHitpoints > deObject.hitPoints) {
			previousHitpoints = deObject.hitPoints;

			if (GetDrawCall() != null) {
				UIHandler_ShakeBuildingEffect handler = GetDrawCall().FindHandler<UIHandler_ShakeBuildingEffect>();

				if (handler == null) {
					handler = new UIHandler_ShakeBuildingEffect();
					GetDrawCall().AddHandler(handler);
				}

				handler.Start();
			}
		}

        if (drawCall != null) {
            drawCall.UpdateGameObjectPosition();
        }
    }

    public override void Shutdown()
    {
        DestroyDrawCall();
        base.Shutdown();
    }

    public override void Reposition()
    {
        UpdatePosition();
        UpdateDrawOrder();
        base.Reposition();
    }

    public override void ApplyTintColor(Color tintColor)
    {
        if (drawCall != null) {
            drawCall.uniqueMaterial.color = tintColor;
        }

        base.ApplyTintColor(tintColor);
    }

    /// <summary>
    /// Drops the draw call so the next Update with positive hit points rebuilds it, and rebuilds
    /// the animation children straight away.
    /// </summary>
    public override void Recreate()
    {
        base.Recreate();
        DestroyDrawCall();
        
        RecreateAnims();
    }


    protected void DestroyAnims()
    {
        ShutdownAndRemoveChildrenOfType<RenderObject_SpriteAnim_StructureAnim>();
    }

    /// <summary>
    /// Clears the old animation children first, so repeated calls do not stack them. The spriteAnim
    /// entry gets a zOffsetTweak of -0.1. Numbered entries follow: spriteAnim0 at -0.1, spriteAnim1
    /// at -0.2, and so on up to the first missing key, with - skipping an index. Numbered entries
    /// are left out when UI quality is low.
    /// </summary>
    protected void RecreateAnims()
    {
        DestroyAnims();

        if (deObject.spreadsheet.spriteAnim != null)
        {
            AddChild(new RenderObject_SpriteAnim_StructureAnim(deObject, deObject.spreadsheet.atlasPath, deObject.spreadsheet.spritePrefix, deObject.spreadsheet.spriteAnim,
                                                     deObject.spreadsheet.materialPath, false, 0, -0.1f));
        }

        int animId = 0;
        while(deObject.spreadsheet.GetString("spriteAnim" + animId) != null) {
            string animString = deObject.spreadsheet.GetString("spriteAnim" + animId);
            if (animString != "-") {

				if (!DEQualitySettings.uiLowQuality) {
					AddChild(new RenderObject_SpriteAnim_StructureAnim(deObject, deObject.spreadsheet.atlasPath, deObject.spreadsheet.spritePrefix, animString,
														 deObject.spreadsheet.materialPath, false, 0, (1 + animId) * -0.1f));
				}
            }
            animId++;
        }
    }

    public override UIControl_DrawCall GetDrawCall()
    {
        return drawCall;
    }

    /// <summary>
    /// Builds a separate draw call whose sprite has alpha 0.25. On the home town screen it shows
    /// the level-1 sprite by setting the level to 1 for the build and then restoring the old level.
    /// </summary>
    public override UIControl_DrawCall CreateGhostedVersion(Vector2 direction)
    {
        int oldLevel = deObject.level;

        if (Game.currentScreenId == GameScreenId.Town_Home) {
            deObject.level = 1;
        }

        UIControl_DrawCall dc = CreateDrawCallControl();

        if (dc != null) {
            dc.FindControl<UIControl_Sprite>().MakeInfoUnique().SetColor(new Color(1, 1, 1, 0.25f));
        }

        deObject.level = oldLevel;
        return dc;
    }

    /// <summary>
    /// True only for a cloaked structure viewed outside the home town and city planner screens;
    /// anything that is not a structure gives false.
    /// </summary>
    public static bool ShouldRenderCloakedVersion(DEObject structure) {
        if (structure is DEObject_Structure == false) {
            return false;
        }

        bool ret = !(Game.currentScreenId == GameScreenId.Town_Home || Game.currentScreenId == GameScreenId.Town_CityPlanner ||
                        (structure as DEObject_Structure).isCloaked == false);

        return ret;
    }
}
