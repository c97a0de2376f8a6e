/*
 * Renders one road tile as a sprite chosen from which neighbouring grid cells hold roads, plus
 * kerb sprites, inside a single static "roads" draw call that all road tiles share. Update
 * rebuilds the sprite when the tile moves, when hit points cross zero, or when the countdown set
 * by MarkAsNeedsUpdate runs out. On a move it also flags the roads around both the old and the new
 * cell, so their shapes follow. While selected, the tile's sprites move into a separate per-tile
 * draw call. The roadsDrawcall property returns that draw call instead of the shared one until the
 * countdown removes it.
 */
using Priralin;
using UnityEngine;
using System.Collections.Generic;

public class RenderObject_Road : RenderObject
{
  public RenderObject_Road(DEObject_Road obj) : base(obj)
  {
    AddChild(new RenderObject_Floor(obj));
  }

  /// <summary>
  /// Last position seen by Update. It starts at (0,0), so a road placed anywhere else is rebuilt on
  /// its first Update.
  /// </summary>
  Vector2 prevPos = new Vector2();

  /// <summary>
  /// Shared by every road tile. It is created lazily on first use of roadsDrawcall and discarded by
  /// Reset.
  /// </summary>
  private static UIControl_DrawCall _roadsDrawcall = null;
  /// <summary>
  /// This is where CreateRender and AddKerb place sprites: the selected draw call while one exists,
  /// otherwise the shared one, which is created and added to the map on first access.
  /// </summary>
  private UIControl_DrawCall roadsDrawcall
  {
    get
    {
      if (selectedDrawCall != null)
      {
        return selectedDrawCall;
      }

      if (_roadsDrawcall == null)
      {
        _roadsDrawcall = CreateAndAddToMapRoadDrawCall();
      }

      return _roadsDrawcall;
    }
  }

  /// <summary>
  /// Non-null only from UpdateSelected until the Update call where updateCounter reaches zero.
  /// </summary>
  private UIControl_DrawCall selectedDrawCall;
  /// <summary>
  /// Hit points from the previous Update, used to detect a crossing of zero in either direction. It
  /// starts at 1, so a road that first appears with zero hit points counts as a transition.
  /// </summary>
  private float previousHitpoints = 1;

  /// <summary>
  /// Grid steps to the eight neighbours. The four named northWest, northEast, southWest and
  /// southEast change one coordinate; north, east, south and west change both. For example, north
  /// is northEast plus northWest = (1,-1).
  /// </summary>
  private readonly Vector2 northOffset = new Vector2(1.0f, -1.0f);
  private readonly Vector2 northEastOffset = new Vector2(1.0f, 0.0f);
  private readonly Vector2 eastOffset = new Vector2(1.0f, 1.0f);
  private readonly Vector2 southEastOffset = new Vector2(0.0f, 1.0f);
  private readonly Vector2 southOffset = new Vector2(-1.0f, 1.0f);
  private readonly Vector2 southWestOffset = new Vector2(-1.0f, 0.0f);
  private readonly Vector2 westOffset = new Vector2(-1.0f, -1.0f);
  private readonly Vector2 northWestOffset = new Vector2(0.0f, -1.0f);

  /// <summary>
  /// Builds a road draw call and inserts it into the map root at index 0. It is used both for the
  /// shared draw call and for a selected one.
  /// </summary>
  private UIControl_DrawCall CreateAndAddToMapRoadDrawCall()
  {
    UIControl_DrawCall drawCall= CreateRoadDrawCall();
    if(drawCall==null)
    {
      return null;
    }
    Map.mapRoot.Add(drawCall, true, 0);
    return drawCall;
  }

  /// <summary>
  /// The draw call is a 1x1 top-left container with sortChildren and updateChildren off. It takes
  /// its atlas and material from the object's spreadsheet, and "forceMaterial" overrides
  /// materialPath when present. CreateRender and DestroyRender call ForceUpdateChildrenThisFrame
  /// after changing its children.
  /// </summary>
  private UIControl_DrawCall CreateRoadDrawCall()
  {
    UIControl_DrawCall drawCall = new UIControl_DrawCall();
    drawCall.SetInfo(new UIControlInfo());
    drawCall.info.atlasId = UISystem.MakeIdFromResourcePath(deObject.spreadsheet.atlasPath);
    drawCall.info.materialPath = deObject.spreadsheet.GetString("forceMaterial", deObject.spreadsheet.materialPath, false);
    drawCall.info.id = ("roads");
    drawCall.info.size = ("1,1");
    drawCall.info.offset = ("0,0");
    drawCall.info.align = ("top left");
    drawCall.info.sortChildren = false;
    drawCall.info.updateChildren = false;

    // The kerbs container must stay the last child. CreateRender inserts road sprites just before
    // it, and AddKerb finds it as the last child.
    UIControl_Container kerbsContainer = new UIControl_Container();
    kerbsContainer.SetInfo(new UIControlInfo());
    kerbsContainer.info.id = "kerbsContainer";
    kerbsContainer.info.size = "1,1";
    kerbsContainer.info.align = "top left";
    drawCall.Add(kerbsContainer);

    return drawCall;
  }

  /// <summary>
  /// Removes the shared draw call from the UI tree, and the next roadsDrawcall access builds a new
  /// one. It does nothing when none exists.
  /// </summary>
  public static void Reset()
  {
    if(_roadsDrawcall==null)
    {
      return;
    }
    _roadsDrawcall.RemoveFromTree();
    _roadsDrawcall = null;
  }

  private bool HasRoadAtPosition(Vector2 p)
  {
    int ind = Map.PositionToTileIndex(p);
    if (ind < 0 || ind >= deObject.world.navigationGrid.Length || !Map.IsWithinBuildableBounds(p))
    {
      return true; // Edge of map cells are considered road to prevent weird looking sprites appearing off distant corners
    }
    DEObject_Road r = deObject.world.navigationGrid[ind] as DEObject_Road;
    if (r != null)
    {
      return true;
    }
    return false;
  }

  private enum RoadType
  {
    Invalid,
    BJ,
    TSE,
    TSW,
    TNE,
    TNW,
    CS,
    CW,
    CN,
    CE,
    WE,
    WES,
    WEN,
    NS,
    NSS,
    NSN,
  }

  /// <summary>
  /// Looks only at the four one-coordinate neighbours and returns the first match: all four give a
  /// junction, any three give a T, an adjacent pair gives a corner, and anything else is a straight
  /// piece. Example: roads at northWest and southEast only match no earlier case, fail the
  /// southWest/northEast test, and end in the NS branch.
  /// </summary>
  private RoadType ComputeRoadType()
  {
    bool isNorthWest = HasRoadAtPosition(deObject.position2D + northWestOffset);
    bool isNorthEast = HasRoadAtPosition(deObject.position2D + northEastOffset);
    bool isSouthWest = HasRoadAtPosition(deObject.position2D + southWestOffset);
    bool isSouthEast = HasRoadAtPosition(deObject.position2D + southEastOffset);
    if (isNorthWest && isNorthEast && isSouthWest && isSouthEast)
    {
      return RoadType.BJ;
    }
    if (isNorthWest && isNorthEast && isSouthWest)
    {
      return RoadType.TSE;
    }
    if (isNorthWest && isNorthEast && isSouthEast)
    {
      return RoadType.TSW;
    }
    if (isSouthEast && isSouthWest && isNorthEast)
    {
      return RoadType.TNW;
    }
    if (isSouthEast && isSouthWest && isNorthWest)
    {
      return RoadType.TNE;
    }
    if (isSouthEast && isSouthWest)
    {
      return RoadType.CS;
    }
    if (isSouthWest && isNorthWest)
    {
      return RoadType.CW;
    }
    if (isNorthWest && isNorthEast)
    {
      return RoadType.CN;
    }
    if (isSouthEast && isNorthEast)
    {
      return RoadType.CE;
    }
    // Here only southWest and/or northEast can be set, so the tile is a straight along that axis.
    // The end variants are chosen when the northEast neighbour, or else the southWest one, itself
    // has road on both its flanks. For example, northEast plus northWest is the north cell.
    if (isSouthWest || isNorthEast)
    {
      if (HasRoadAtPosition(deObject.position2D + northEastOffset) && HasRoadAtPosition(deObject.position2D + northEastOffset + northWestOffset) && HasRoadAtPosition(deObject.position2D + northEastOffset + southEastOffset))
      {
        return RoadType.WEN;
      }
      if (HasRoadAtPosition(deObject.position2D + southWestOffset) && HasRoadAtPosition(deObject.position2D + southWestOffset + northWestOffset) && HasRoadAtPosition(deObject.position2D + southWestOffset + southEastOffset))
      {
        return RoadType.WES;
      }
      return RoadType.WE;
    }
    // Everything else, including an isolated tile or one with only northWest and/or southEast, is
    // a straight along the other axis. The same end test is applied to the northWest neighbour,
    // then the southEast one.
    if (HasRoadAtPosition(deObject.position2D + northWestOffset) && HasRoadAtPosition(deObject.position2D + northWestOffset + northEastOffset) && HasRoadAtPosition(deObject.position2D + northWestOffset + southWestOffset))
    {
      return RoadType.NSN;
    }
    if (HasRoadAtPosition(deObject.position2D + southEastOffset) && HasRoadAtPosition(deObject.position2D + southEastOffset + northEastOffset) && HasRoadAtPosition(deObject.position2D + southEastOffset + southWestOffset))
    {
      return RoadType.NSS;
    }
    return RoadType.NS;
  }

  const string idBase = "road";
  /// <summary>
  /// Maps the road type to an atlas sprite id of the form road_&lt;type&gt;_L_1. NS, and Invalid
  /// after logging, fall through to the plain "road_L_1".
  /// </summary>
  public string ComputeSpriteId()
  {
    var rt = ComputeRoadType();
    switch (rt)
    {
      case RoadType.BJ:
        return idBase + "_J_L_1";

      case RoadType.TSE:
        return idBase + "_TSE_L_1";

      case RoadType.TSW:
        return idBase + "_TSW_L_1";

      case RoadType.TNW:
        return idBase + "_TNW_L_1";

      case RoadType.TNE:
        return idBase + "_TNE_L_1";

      case RoadType.CS:
        return idBase + "_CS_L_1";

      case RoadType.CW:
        return idBase + "_CW_L_1";

      case RoadType.CN:
        return idBase + "_CN_L_1";

      case RoadType.CE:
        return idBase + "_CE_L_1";

      case RoadType.WE:
        return idBase + "_WE_L_1";

      case RoadType.WES:
        return idBase + "_WES_L_1";

      case RoadType.WEN:
        return idBase + "_WEN_L_1";

      case RoadType.NSS:
        return idBase + "_NSS_L_1";

      case RoadType.NSN:
        return idBase + "_NSN_L_1";

      case RoadType.NS:
        break;

      case RoadType.Invalid:
        DEDebug.LogError("Road type is invalid");
        break;
    }

    return idBase + "_L_1";
  }

  /// <summary>
  /// Creates the main road sprite for this tile. If the atlas lacks the sprite, it logs and leaves
  /// uiSprite null.
  /// </summary>
  void CreateRender()
  {
    UITextureAtlas atlas = (deObject as DEObject_Structure).GetTextureAtlas();
    string roadID = ComputeSpriteId();
    UISprite roadSprite = atlas.FindSprite(roadID);
    if (roadSprite == null)
    {
      DEDebug.LogError("unable to find road sprite: " + roadID);
      return;
    }
    uiSprite = new UIControl_Sprite();
    uiSprite.SetInfo(new UIControlInfo());
    uiSprite.info.size = "1,1";
    uiSprite.info.id = "road";
    uiSprite.info.spriteId = (roadID);
    uiSprite.info.size = roadSprite.originalWidth + "," + roadSprite.originalHeight;

    // The offset is the tile's UI position, minus the draw call's position, minus the sprite's own
    // offset. In a selected draw call, which is positioned at MapToUI of this tile, the first two
    // cancel and the offset is just the negated sprite offset.
    Vector2 offset = Map.MapToUI(deObject.position2D);
    offset -= roadsDrawcall.position;
    offset.x += -roadSprite.GetXOffset();
    offset.y += -roadSprite.GetYOffset();
    uiSprite.info.offset = offset.x + "," + offset.y;

    // Inserting at ChildCount()-1 places the sprite before the kerbs container, which keeps the
    // container last.
    roadsDrawcall.Add(uiSprite, true, roadsDrawcall.ChildCount() - 1);
    roadsDrawcall.ForceUpdateChildrenThisFrame();
  }

    private UIControl_Sprite uiSprite;
  /// <summary>
  /// The four checks are independent, so a tile gets zero to four kerbs. Each adds a kerb when two
  /// given neighbours are road and a third is not. For example, KE is added when north and
  /// northEast are road but northWest is not.
  /// </summary>
  void AddKerbsIfNecessary()
  {
    // In super-cheap mobile mode we don't have any kerbs at all
    if(DEQualitySettings.uiLowQuality)
    {
      return;
    }

    if (HasRoadAtPosition(deObject.position2D + northOffset) && HasRoadAtPosition(deObject.position2D + northEastOffset) && !HasRoadAtPosition(deObject.position2D + northWestOffset))
    {
      AddKerb(idBase + "_KE_L_1");
    }
    if (HasRoadAtPosition(deObject.position2D + northEastOffset) && HasRoadAtPosition(deObject.position2D + eastOffset) && !HasRoadAtPosition(deObject.position2D + southEastOffset))
    {
      AddKerb(idBase + "_KN_L_1");
    }
    if (HasRoadAtPosition(deObject.position2D + eastOffset) && HasRoadAtPosition(deObject.position2D + southEastOffset) && !HasRoadAtPosition(deObject.position2D + northEastOffset))
    {
      AddKerb(idBase + "_KS_L_1");
    }
    if (HasRoadAtPosition(deObject.position2D + northWestOffset) && HasRoadAtPosition(deObject.position2D + northOffset) && !HasRoadAtPosition(deObject.position2D + northEastOffset))
    {
      AddKerb(idBase + "_KW_L_1");
    }
  }

  private List<UIControl_Sprite> kerbs;

  /// <summary>
  /// Builds a kerb sprite using the same offset rule as the road sprite and puts it in the kerbs
  /// container, found as the draw call's last child. The sprite is recorded in kerbs so
  /// DestroyRender can remove it.
  /// </summary>
  private void AddKerb(string spriteId)
  {
    UITextureAtlas atlas = (deObject as DEObject_Structure).GetTextureAtlas();
    UISprite kerbSprite = atlas.FindSprite(spriteId);
    if (kerbSprite == null)
    {
      DEDebug.LogError("spriteId=" + spriteId + " was not found in atlas " + atlas.texturePath);
      return;
    }

    UIControl_Sprite uiSprite = UISystem.CreateControl<UIControl_Sprite>("spriteTemplate");
    uiSprite.MakeInfoUnique();
    uiSprite.info.preserveSpriteDimensions = true;
    uiSprite.info.align = "top left";
    uiSprite.info.spriteId = (spriteId);

    Vector2 offset = Map.MapToUI(deObject.position2D);
    offset -= roadsDrawcall.position;
    offset.x += -kerbSprite.GetXOffset();
    offset.y += -kerbSprite.GetYOffset();
    uiSprite.info.offset = offset.x + "," + offset.y;
    (roadsDrawcall.GetChildByIndex(roadsDrawcall.ChildCount() - 1) as UIControl_Container).Add(uiSprite);
    if (kerbs == null)
    {
      kerbs = new List<UIControl_Sprite>();
    }
    kerbs.Add(uiSprite);
  }

  /// <summary>
  /// Removes the kerbs and the road sprite from whichever draw call holds them, and does nothing
  /// when none exist. The parent is read before RemoveFromTree so it can still be refreshed
  /// afterwards.
  /// </summary>
  private void DestroyRender()
  {
    for (int i = 0; kerbs != null && i < kerbs.Count; i++)
    {
      kerbs[i].RemoveFromTree();
      kerbs[i] = null;
    }
    kerbs = null;

    if (uiSprite != null)
    {
      UIControl_Container container = uiSprite.parent;
      uiSprite.RemoveFromTree();

      uiSprite = null;
      container.ForceUpdateChildrenThisFrame();
    }
  }

  /// <summary>
  /// Rebuilds from scratch. A road with zero or fewer hit points ends up with no sprites.
  /// </summary>
  public void UpdateSprite()
  {
    DestroyRender();
    if (deObject.hitPoints > 0)
    {
      CreateRender();
      AddKerbsIfNecessary();
    }
  }

  int updateCounter;
  void MarkAsNeedsUpdate()
  {
    // This is a counter to allow us to throttle the speed at which situations are updated
    updateCounter = 2;
  }

  public override void Shutdown()
  {
    base.Shutdown();
    DestroyRender();
  }

  /// <summary>
  /// On a move, the tile is rebuilt at once and the cells around the new and old positions are
  /// flagged. Flagging also sets this tile's own counter to 2, and the countdown below takes it to
  /// 1 in the same call, so the tile rebuilds again on the next Update.
  /// </summary>
  public override void Update()
  {
    if (prevPos != deObject.position2D)
    {
      UpdateSprite();
      MarkNeighboringSpritesAsNeedingUpdate();
      MarkNeighboringSpritesAsNeedingUpdate(prevPos);
      prevPos = deObject.position2D;
    }
    
    // Counts down once per Update, and at zero the tile is rebuilt. A selected draw call is
    // removed first, so the rebuild goes back into the shared draw call.
    if(updateCounter>0)
    {
      if (selectedDrawCall != null)
      {
        updateCounter--;
        if (updateCounter <= 0)
        {
          selectedDrawCall.RemoveFromTree();
          selectedDrawCall = null;
          UpdateSprite();
        }
      }
      else
      {
        updateCounter--;
        if(updateCounter<=0)
        {
          UpdateSprite();
        }
      }
    }

    // Hit points crossing zero in either direction, destroyed or restored, rebuild the tile. Only
    // in that case is base.Update called.
    if ((previousHitpoints > 0f && deObject.hitPoints <= 0f) || (previousHitpoints <= 0f && deObject.hitPoints > 0))
    {
      if (deObject.hitPoints <= 0f && deObject.world.updateCount > 10) // Needed for when towns load with destroyed or damaged buildings
      {
        RenderObject_Structure.DoStructureDestroyedEffect(this.deObject);
      }

      UpdateSprite();
      base.Update();
    }

    previousHitpoints = deObject.hitPoints;
  }

  public void MarkNeighboringSpritesAsNeedingUpdate()
  {
    MarkNeighboringSpritesAsNeedingUpdate(deObject.position2D);
  }

  /// <summary>
  /// Always flags this tile. The eight neighbours are flagged only once world.updateCount exceeds
  /// 2.
  /// </summary>
  public void MarkNeighboringSpritesAsNeedingUpdate(Vector2 pos)
  {
    MarkAsNeedsUpdate();

    if(deObject.world.updateCount>2)
    {
      MarkRoadAtAsNeedingUpdate(pos + southWestOffset);
      MarkRoadAtAsNeedingUpdate(pos + southEastOffset);
      MarkRoadAtAsNeedingUpdate(pos + northWestOffset);
      MarkRoadAtAsNeedingUpdate(pos + northEastOffset);
      MarkRoadAtAsNeedingUpdate(pos + northOffset);
      MarkRoadAtAsNeedingUpdate(pos + eastOffset);
      MarkRoadAtAsNeedingUpdate(pos + westOffset);
      MarkRoadAtAsNeedingUpdate(pos + southOffset);
    }
  }

  /// <summary>
  /// Ignores cells outside the grid or the buildable bounds, and cells without a road that has a
  /// render object. That render object is cast to RenderObject_Road.
  /// </summary>
  private void MarkRoadAtAsNeedingUpdate(Vector2 pos)
  {
    if (deObject == null)
    {
      return;
    }

    int t = Map.PositionToTileIndex(pos);
    if (t < 0 || t >= deObject.world.navigationGrid.Length || !Map.IsWithinBuildableBounds(pos))
    {
      return;
    }
    DEObject_Road r = deObject.world.navigationGrid[t] as DEObject_Road;
    if (r == null || r.renderObject == null)
    {
      return;
    }
    (r.renderObject as RenderObject_Road).MarkAsNeedsUpdate();
  }

  public override void Recreate()
  {
    base.Recreate();
    UpdateSprite();
  }

  /// <summary>
  /// Creates, on the first call, a per-tile draw call at this tile's map position that uses the
  /// UITransparent shader, then rebuilds into it. Every call resets the countdown to 2; when Update
  /// runs it down to zero, the selected draw call is removed.
  /// </summary>
  public override void UpdateSelected()
  {
    if (selectedDrawCall == null)
    {
      selectedDrawCall = CreateAndAddToMapRoadDrawCall();
      selectedDrawCall.position = Map.MapToUI(deObject.position2D);
      selectedDrawCall.MakeInfoUnique().id="selectedRoad"; // So we don't mistake it for the real roads drawcall
      selectedDrawCall.uniqueMaterial.shader = Shader.Find("UITransparent");
      UpdateSprite();
    }
    updateCounter = 2;
  }

  public override void ApplyTintColor(Color tintColor)
  {
    base.ApplyTintColor(tintColor);
    if(selectedDrawCall!=null)
    {
      selectedDrawCall.sharedMaterial.color = tintColor;
    }
  }

  /// <summary>
  /// While selected, callers get the per-tile draw call instead of the base one.
  /// </summary>
  public override UIControl_DrawCall GetDrawCall()
  {
    if(selectedDrawCall!=null)
    {
      return selectedDrawCall;
    }

    return base.GetDrawCall();
  }

  /// <summary>
  /// Builds a 25%-alpha preview in a fresh road draw call that is not added to the map. It uses the
  /// east-west straight sprite when direction.x is nonzero, else the plain road sprite. On the
  /// Town_Home screen, level is set to 1 while the atlas is fetched and restored afterwards.
  /// </summary>
  public override UIControl_DrawCall CreateGhostedVersion(Vector2 direction)
  {
    int userLevel = deObject.level;

    if (Game.currentScreenId == GameScreenId.Town_Home)
    {
      deObject.level = 1; // Only used in build mode, so show the lowest level object
    }

    UITextureAtlas atlas = (deObject as DEObject_Structure).GetTextureAtlas();
    UIControl_Sprite s = RenderObject_Structure.CreateAlignedSprite(atlas.FindSprite(Mathf.Abs(direction.x)>0? idBase+"_WE_L_1" : idBase+"_L_1"));
    s.MakeInfoUnique().SetColor(new Color(1f, 1f, 1f, .25f));


    UIControl_DrawCall drawCall = CreateRoadDrawCall();
    drawCall.Add(s);

    deObject.level = userLevel; // revert to end user's level

    return drawCall;
  }
}
