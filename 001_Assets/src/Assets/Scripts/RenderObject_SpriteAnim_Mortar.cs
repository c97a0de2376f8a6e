/*
 * Draws the "mortar" animation for the object's level. The draw call and animation player are
 * rebuilt whenever the level changes or a live mortar has no draw call, and both are dropped when
 * hit points reach zero. Frames tagged "wait" hold until the mortar fires, then step one frame;
 * other frames play normally. Losing hit points shakes the draw call, and in battle mode
 * destruction plays the structure-destroyed effect once.
 */
using Priralin;
using UnityEngine;

public class RenderObject_SpriteAnim_Mortar : RenderObject_SpriteAnim
{
  public RenderObject_SpriteAnim_Mortar(DEObject obj) : base(obj)
  {
  }

  protected override string atlasPath
  {
    get
    {
      return deObject.spreadsheet.atlasPath;
    }
  }

  protected override string materialPath
  {
    get
    {
      return deObject.spreadsheet.materialPath;
    }
  }

  protected override bool showSpotShadow
  {
    get
    {
      return false;
    }
  }

  private SpriteAnimPlayer animPlayer;
  private float previousHitpoints;
  private bool isDestroyed;

  protected override UISprite currentFrame
  {
    get
    {
      return animPlayer!=null? animPlayer.GetCurrentFrame() : null;
    }
  }

  protected override float spotShadowSizePixels
  {
    get
    {
      return 0;
    }
  }

  private void DestroyAnimPlayer()
  {
    if (animPlayer != null)
    {
      animPlayer = null;
    }
  }

  int lastKnownLevel = -1;
  private void CreateAnimPlayer()
  {
    if (animPlayer == null)
    {
      animPlayer = SpriteAnimPlayer.Create(atlasPath, "mortar");
      // Levels below 1 use the level-1 animation: level 0 gives "l_1" and level 3 gives "l_3".
      string anim = "l_" + ((deObject.level < 1) ? 1 : deObject.level);
      animPlayer.SetAnim(anim);
    }
  }

  /// <summary>
  /// lastKnownLevel starts at -1, so the first Update builds everything. Recreate drops only the
  /// draw call, and the null-draw-call test rebuilds it here for a live mortar.
  /// </summary>
  public override void Update()
  {
    // There's some weirness with the combo of meshes, drawcalls and cached meshes when we switch levels. So just recreate entire drawcall if level changes
    if (lastKnownLevel!=deObject.level || (drawCall == null && deObject.hitPoints > 0))
    {
      DestroyDrawCalls();
      DestroyAnimPlayer();
      CreateAnimPlayer();
      CreateDrawCalls();
      lastKnownLevel = deObject.level;
    }

    if (deObject.hitPoints <= 0 && drawCall != null)
    {
      DestroyDrawCalls();
      DestroyAnimPlayer();
    }

    if (animPlayer != null)
    {
      if (currentFrame != null && currentFrame.tags == "wait")
      {
        // Advances past the wait frame only on a frame in which the mortar fired.
        if ((deObject as DEObject_Mortar).shotThisFrame)
        {
          animPlayer.SetFrameNumber(animPlayer.GetCurrentFrameNumber() + 1);
        }
      }
      else
      {
        animPlayer.Update(deObject);
      }
    }

    if (drawCall != null)
    {
      UpdateAnimFrame();
      UpdatePositionAndScale();
      UpdateDrawOrder();
    }

    this.Update_Effects();
  }

  private void Update_Effects()
  {
    // isDestroyed is never cleared, so the effect plays at most once per instance.
    if (!isDestroyed && deObject.hitPoints <= 0f && deObject.world != null && deObject.world.battleMode)
    {
      isDestroyed = true;
      RenderObject_Structure.DoStructureDestroyedEffect(this.deObject);
    }

    // previousHitpoints starts at 0, so there is no shake on the first Update. The shake handler
    // is created once and restarted on each later drop in hit points.
    if (this.previousHitpoints > deObject.hitPoints && this.GetDrawCall() != null)
    {
        UIHandler_ShakeBuildingEffect shakeBuildingEffect = this.GetDrawCall().FindHandler<UIHandler_ShakeBuildingEffect>();
        if (shakeBuildingEffect == null)
        {
            shakeBuildingEffect = new UIHandler_ShakeBuildingEffect();
            this.GetDrawCall().AddHandler(shakeBuildingEffect);
        }
        shakeBuildingEffect.Start();
    }

    previousHitpoints = deObject.hitPoints;
  }

  public override void Recreate()
  {
    base.Recreate();
    DestroyDrawCalls();
  }
}
