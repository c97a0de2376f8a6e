/*
 * Base for objects drawn as one animated sprite. Each instance owns a draw call built from the
 * "spriteAnimTemplate" control and, optionally, a spot-shadow draw call. Every Update makes sure
 * the draw calls exist, swaps in the mesh for the current frame, places and scales the object from
 * its 3D map position, sets the draw order through the z-offset function, and then pushes the
 * position to the GameObject. Subclasses supply the atlas, material, current frame and shadow
 * settings. Frame meshes are built once and kept in a static cache that all instances share.
 */
using System.Collections.Generic;
using Priralin;
using UnityEngine;

public abstract class RenderObject_SpriteAnim : RenderObject_Renderable
{
  public RenderObject_SpriteAnim(DEObject obj) : base(obj)
  {
    // Passing null installs DefaultZOffsetFunc, so zOffsetFunc is never null after construction.
    SetZOffsetFunc(null);
  }

  protected abstract string atlasPath { get; }
  protected abstract string materialPath { get; }
  protected abstract bool showSpotShadow { get; }
  protected abstract UISprite currentFrame { get; }
  protected abstract float spotShadowSizePixels { get; }
  protected virtual bool flipHorizontally
  {
    get
    {
      return false;
    }
  }

  protected virtual float zOffsetTweak
  {
    get
    {
      return 0f;
    }
  }

  /// <summary>
  /// Keyed by the frame key computed in UpdateAnimFrame. A mesh stored here becomes the sharedMesh
  /// of every instance showing that frame.
  /// </summary>
  private static Dictionary<int, Mesh> cachedMeshes = new Dictionary<int, Mesh>();
        /// <summary>
        /// -1 means no frame has been applied yet, which forces the next UpdateAnimFrame to set a
        /// mesh.
        /// </summary>
        private int lastFrameHashCode = -1;
        private float previousScale;

        private UIControl_DrawCall shadowDrawCall;

        private RenderObject_SpriteAnim.ZOffsetFunc zOffsetFunc;

  public delegate float ZOffsetFunc(Vector3 pos);

  protected bool useLegacy3DMapPosition = true;
  protected Vector2 additionalOffset = Vector2.zero;

  protected virtual float scale
  {
    get
    {
      return 1.0f;
    }
  }



  public void SetZOffsetFunc(ZOffsetFunc f)
  {
    if (f != null)
    {
      zOffsetFunc = f;
    }
    else
    {
      zOffsetFunc = DefaultZOffsetFunc;
    }
  }

  public override void Update()
  {
    base.Update();
    CreateDrawCalls();
    UpdateAnimFrame();
    UpdatePositionAndScale();
    UpdateDrawOrder();
    if (drawCall != null)
    {
      drawCall.UpdateGameObjectPosition();
    }
  }

  /// <summary>
  /// Acts only when there is no draw call. The draw call is attached to mapRoot just for one
  /// Update, which builds it, and is then removed again; unlike the shadow, it is not kept in
  /// mapRoot. The spot shadow is added when the subclass wants one and the "spotShadows" player
  /// preference (default 1) is 1.
  /// </summary>
  protected void CreateDrawCalls()
  {
    if (drawCall == null) {
      drawCall = UISystem.CreateControl<UIControl_DrawCall> ("spriteAnimTemplate");
      if (drawCall == null || deObject==null) {
        UnityEngine.Debug.LogError ("Unable to create drawcall");
        return;
      }
      drawCall.MakeInfoUnique ().id = deObject.objectTypeId;
      UISystem.GetAtlasFromPath(atlasPath);
      drawCall.MakeInfoUnique();
      drawCall.info.atlasId = UISystem.MakeIdFromResourcePath(atlasPath);
      drawCall.info.materialPath = materialPath;
      drawCall.info.size = ("1,1");
      UIControl_Sprite controlSprite = drawCall.FindControl <UIControl_Sprite> (true);
      if (controlSprite == null) {
        UnityEngine.Debug.Log ("Unable to find sprite control");
        return;
      }
      UpdatePositionAndScale();
      Map.mapRoot.Add (drawCall);
      drawCall.Update();
      Map.mapRoot.Remove (drawCall,false);

      if (shadowDrawCall == null && showSpotShadow && PlayerPrefs.GetInt("spotShadows", 1) == 1)
      {
        CreateShadowDrawcall();
      }
    }
  }

  /// <summary>
  /// The shadow stays in mapRoot with a fixed zOffset and a square size of spotShadowSizePixels.
  /// UpdatePositionAndScale moves it.
  /// </summary>
  protected void CreateShadowDrawcall()
  {
    if (shadowDrawCall != null)
      return;

    shadowDrawCall = UISystem.CreateControl<UIControl_DrawCall>("unit_spotShadow");
    if (shadowDrawCall == null || deObject == null)
    {
      UnityEngine.Debug.LogError("Unable to create shadowDrawCall");
      return;
    }
    shadowDrawCall.MakeInfoUnique();
    shadowDrawCall.info.size = spotShadowSizePixels + "," + spotShadowSizePixels;
    shadowDrawCall.info.zOffset = -974f;
    Map.mapRoot.Add(shadowDrawCall);
  }

  protected void DestroyDrawCalls()
  {
    if (shadowDrawCall != null)
    {
      shadowDrawCall.RemoveFromTree();
      shadowDrawCall = null;
    }
    if (drawCall != null)
    {
      drawCall.meshA = null;
      drawCall.meshB = null;
      drawCall.OnRemove();
      drawCall = null;
    }
    // Resetting this makes a draw call created later receive its frame mesh on the next
    // UpdateAnimFrame.
    lastFrameHashCode = -1;
  }

  /// <summary>
  /// Requires drawCall to exist. The cache key is the hash of the sprite id, doubled when flipped:
  /// hash h gives h unflipped and 2h flipped. On a miss, a fresh mesh is put on the filter, the
  /// sprite control is set up for the frame, the draw call is rebuilt, and the filter's mesh is
  /// cached under that key.
  /// </summary>
  protected void UpdateAnimFrame()
  {
    bool flipH = flipHorizontally;
    UISprite uiSprite = currentFrame;
    if (uiSprite != null)
    {
      int frameHashCode = (uiSprite.id.GetHashCode()) * ((flipH) ? 2 : 1);
      if (frameHashCode != lastFrameHashCode)
      {
        if (cachedMeshes.ContainsKey(frameHashCode))
        {
          drawCall.GetGameObject().GetComponent<MeshFilter>().sharedMesh = cachedMeshes[frameHashCode];
        }
        else
        {
          float pixToUnitScale = 1f;
          drawCall.GetGameObject().GetComponent<MeshFilter>().sharedMesh = new Mesh();
          UIControl_Sprite spriteControl = drawCall.FindControl<UIControl_Sprite>(true);
          spriteControl.MakeInfoUnique();
          spriteControl.info.spriteId = uiSprite.id;
          spriteControl.info.size = ((uiSprite.originalWidth * pixToUnitScale) + "," + (uiSprite.originalHeight * pixToUnitScale));
          spriteControl.info.flipUVsHorizontally = flipH;
          float xOffset = -uiSprite.GetXOffset();
          // Mirrors the offset across the sprite width. With width 100 and GetXOffset 30, the
          // offset is -30 unflipped and -100 - (-30) = -70 flipped.
          if (flipH)
          {
            xOffset = -uiSprite.originalWidth - xOffset;
          }
          spriteControl.info.offset = ((xOffset * pixToUnitScale) + "," + ((-uiSprite.GetYOffset()) * pixToUnitScale));
          spriteControl.ClearAlignedSprites();
          if (uiSprite.additionalSprites != null)
          {
            for (int i = 0; i < uiSprite.additionalSprites.Length; i++)
            {
              UISprite spr = drawCall.atlas.FindSprite(uiSprite.additionalSprites[i]);
              if (spr != null)
              {
                spriteControl.AddAlignedSprite(spr);
              }
            }
          }
          drawCall.Realign();
          drawCall.Update();
          cachedMeshes.Add(frameHashCode, drawCall.GetGameObject().GetComponent<MeshFilter>().sharedMesh);
        }

        lastFrameHashCode = frameHashCode;
      }
    }
  }

  /// <summary>
  /// Adds the subclass's zOffsetTweak to the computed z offset.
  /// </summary>
  private float DefaultZOffsetFunc(Vector3 pos)
  {
    return ComputeZOffset(pos, 173.018f, -973.02f) + zOffsetTweak;
  }

  public void UpdateDrawOrder()
  {
    if (this.drawCall != null)
    {
      this.drawCall.info.zOffset = this.zOffsetFunc.Invoke(this.deObject.position3D);
    }
  }

  /// <summary>
  /// Scale is applied to the GameObject only when it changed and the GameObject exists.
  /// previousScale starts at 0, so the first call that reaches the GameObject always applies it.
  /// The shadow follows the 2D map position, ignoring height, and is moved only while the main draw
  /// call exists.
  /// </summary>
  public void UpdatePositionAndScale()
  {
    if (drawCall != null)
    {
      Vector2 pos = useLegacy3DMapPosition ? Map.MapToUI3D_Legacy(deObject.position3D) : Map.MapToUI3D(deObject.position3D);
      drawCall.position = pos + additionalOffset;
      float s = scale;
      if (previousScale != s && drawCall.hasGameObject)
      {
        GameObject go = drawCall.GetGameObject();
        if (go != null)
        {
          go.transform.localScale = new Vector3(s, s, s);
          previousScale = s;
        }
      }

      if (shadowDrawCall != null)
      {
        shadowDrawCall.position = Map.MapToUI(deObject.position2D);
      }
    }
  }

  public override void Shutdown()
  {
    DestroyDrawCalls();
    base.Shutdown();
  }

  public override void Reposition()
  {
    UpdatePositionAndScale();
    UpdateDrawOrder();
    base.Reposition();
  }

  public override void ApplyTintColor(Color tintColor)
  {
    if (drawCall != null && drawCall.uniqueMaterial != null)
    {
      drawCall.uniqueMaterial.color = tintColor;
    }
    if (shadowDrawCall != null && shadowDrawCall.uniqueMaterial != null)
    {
      shadowDrawCall.uniqueMaterial.color = tintColor;
    }
    base.ApplyTintColor(tintColor);
  }

  public override UIControl_DrawCall GetDrawCall()
  {
    return drawCall;
  }
}
