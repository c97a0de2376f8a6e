/*
 * Builds quad geometry for a sprite control into shared vertex, UV, index and color lists. Draw
 * emits the main quad with either the full UV rect or a sub-rect cut by info.innerUVs. In the
 * full-rect case it also emits one quad per aligned sprite, placed relative to the main sprite.
 * GetSprite prefers a whole-texture custom sprite over an atlas lookup, and Redimension uses the
 * sprite to set uvs and the pixel size around the base layout.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Priralin {
  public class UIControl_Sprite : UIControl_Drawable {
    public bool alphaGradient = false;

    /// <summary>
    /// Holds the sprite's UV rect in the texture; SetDimensionsFromSprite fills it and Draw reads
    /// it.
    /// </summary>
    public Rect uvs;

    public UISprite customSprite = null;

    /// <summary>
    /// Aligned sprites and their colors pair up by index. A sprite with no matching color entry is
    /// drawn in the control's color, and ClearAlignedSprites drops both lists together so the
    /// pairing starts over.
    /// </summary>
    List<UISprite> allignedSprites;
    List<Color> allignedSpriteColors;

    /// <summary>
    /// Holds the union of the main rect and every aligned sprite rect from the last Draw.
    /// </summary>
    private Rect _combinedDimensions;
    public Rect combinedDimensions {
      get { return _combinedDimensions; }
    }

    public void AddAlignedSprite (UISprite sprite) {
      if (allignedSprites == null) {
        allignedSprites = new List<UISprite> ();
      }
      allignedSprites.Add (sprite);
    }

    public void AddAlignedSpriteColour (Color color) {
      if (allignedSpriteColors == null) {
        allignedSpriteColors = new List<Color> ();
      }
      allignedSpriteColors.Add (color);
    }

    public void ClearAlignedSprites () {
      allignedSprites = null;
      allignedSpriteColors = null;
    }

    public override void Draw (
                               Texture texture,
                               UIVEList<Vector3> vertices,
                               UIVEList<Vector2> uvList,
                               UIVEList<int> indices,
                               UIVEList<Color> colors) {
      Rect rect = ComputeRenderRect ();
      _combinedDimensions = rect;
      Color color = info.GetColor (Color.white);
      if (!info.hasInnerUVs) {
        float zOffset = CalcZOffset ();
        Draw (rect, zOffset, color, vertices, uvList, indices, colors, this.uvs, info.flipUVsHorizontally, info.flipUVsVertically, alphaGradient);

        if (allignedSprites != null) {
          UISprite sprite = GetSprite ();
          // Aligned sprites use the same scale as the main sprite, which is the drawn size divided
          // by the sprite's original size.
          Vector2 scale = new Vector2 (rect.width / sprite.originalWidth, rect.height / sprite.originalHeight);
          Vector2 basePos = rect.position;

          Vector2 baseOffset = new Vector2 (sprite.GetXOffset (), sprite.GetYOffset ());
          // With a horizontal flip, x offsets are mirrored as original width minus offset, both
          // for the base sprite here and for each aligned sprite below.
          if (info.flipUVsHorizontally) {
            baseOffset = new Vector2 (sprite.originalWidth - sprite.GetXOffset (), sprite.GetYOffset ());
          }
          baseOffset.x *= scale.x;
          baseOffset.y *= scale.y;

          for (int i = 0; allignedSprites != null && i < allignedSprites.Count; i++) {
            UISprite aligned = allignedSprites[i];
            if (aligned != null) {
              Vector2 offset = new Vector2 (aligned.GetXOffset (), aligned.GetYOffset ());
              if (info.flipUVsHorizontally) {
                offset.x = -aligned.GetXOffset () + aligned.originalWidth;
              }
              offset.x *= scale.x;
              offset.y *= scale.y;

              Rect r = new Rect ();
              r.width = aligned.originalWidth * scale.x;
              r.height = aligned.originalHeight * scale.y;
              // Each aligned sprite sits at the rect position plus the scaled difference of the
              // two offsets. For example, a base x offset of 10, an aligned x offset of 4 and a
              // scale of 2 place it 12 pixels to the right of rect.x.
              r.position = basePos + (baseOffset - offset);

              _combinedDimensions = _combinedDimensions.GrowToFit (r);

              Draw (r, zOffset, (allignedSpriteColors != null && i < allignedSpriteColors.Count) ? allignedSpriteColors[i] : color, vertices, uvList, indices, colors, aligned.GetUVs (), info.flipUVsHorizontally, info.flipUVsVertically, alphaGradient);
            }
          }
        }
      }
      else {
        Vector4 innerUVs = info.innerUVs;
        Rect rectUVs = this.uvs;
        // innerUVs x and y give the minimum, and z and w the maximum, as fractions of the UV rect.
        // With uvs.x at 0.2, uvs.xMax at 0.6 and innerUVs.x at 0.5, the new left edge is 0.4.
        // Setting xMax and yMax afterwards fixes the width and height that the x and y setters
        // carry along unchanged.
        rectUVs.x = this.uvs.x + (this.uvs.xMax - this.uvs.x) * innerUVs.x;
        rectUVs.y = this.uvs.y + (this.uvs.yMax - this.uvs.y) * innerUVs.y;
        rectUVs.xMax = this.uvs.x + (this.uvs.xMax - this.uvs.x) * innerUVs.z;
        rectUVs.yMax = this.uvs.y + (this.uvs.yMax - this.uvs.y) * innerUVs.w;
        Draw (rect, CalcZOffset (), color, vertices, uvList, indices, colors, rectUVs, info.flipUVsHorizontally, info.flipUVsVertically, false);
      }
    }

    /// <summary>
    /// Appends one quad whose four vertices go in the order top left, top right, bottom left,
    /// bottom right, with a color and a UV for each in the same order. The two triangles' indices
    /// start at the vertex count taken before the append, so vertices, colors and UVs must grow in
    /// step.
    /// </summary>
    protected static void Draw (Rect dimensions, float zOffset, Color color,
                                UIVEList<Vector3> vertices,
                                UIVEList<Vector2> uvs,
                                UIVEList<int> indices,
                                UIVEList<Color> colors,
                                Rect tcs, bool flipUVsHorizontally, bool flipUVsVertically, bool alphaGradient = false) {
      dimensions = UISystem.MakePixelPerfect (dimensions);

      int idx = vertices.Count;
      var topleft = new Vector3 (dimensions.x, dimensions.y, zOffset);
      var topright = new Vector3 (dimensions.x + dimensions.width, dimensions.y, zOffset);
      var botleft = new Vector3 (dimensions.x, dimensions.y + dimensions.height, zOffset);
      var botright = new Vector3 (dimensions.x + dimensions.width, dimensions.y + dimensions.height, zOffset);

      vertices.Add (topleft);
      vertices.Add (topright);
      vertices.Add (botleft);
      vertices.Add (botright);

      if (!alphaGradient) {
        colors.Add (color);
        colors.Add (color);
        colors.Add (color);
        colors.Add (color);
      }
      else {
        // The gradient keeps the color's RGB and fades alpha from 1 on the top two vertices to 0
        // on the bottom two.
        color.a = 1.0f;
        colors.Add (color);
        colors.Add (color);
        color.a = 0.0f;
        colors.Add (color);
        colors.Add (color);
      }

      indices.Add (idx);
      indices.Add (idx + 2);
      indices.Add (idx + 1);

      indices.Add (idx + 1);
      indices.Add (idx + 2);
      indices.Add (idx + 3);

      // Without flips, the top vertices get tcs.yMax and the bottom ones get tcs.y, because larger
      // y is lower on screen here. Each flip swaps one pair of edges.
      float taleft = tcs.x;
      float taright = tcs.xMax;
      float tatop = tcs.y;
      float tabot = tcs.yMax;

      if (flipUVsHorizontally) {
        taleft = tcs.xMax;
        taright = tcs.x;
      }

      if (flipUVsVertically) {
        tatop = tcs.yMax;
        tabot = tcs.y;
      }

      uvs.Add (new Vector2 (taleft, tabot));
      uvs.Add (new Vector2 (taright, tabot));
      uvs.Add (new Vector2 (taleft, tatop));
      uvs.Add (new Vector2 (taright, tatop));
    }

    public UISprite GetSprite () {
      // A sprite covering UVs 0 to 1 at the texture's pixel size is built once from the draw
      // call's texture and then reused. Once customSprite is set, it is returned ahead of any
      // atlas lookup.
      if (info.useWholeTexture && customSprite == null) {
        var drawCall = FindDrawCall ();
        if (drawCall != null) {
          var texture = drawCall.texture;
          if (texture != null) {
            customSprite = new UISprite ();
            customSprite.minx = 0;
            customSprite.miny = 0;
            customSprite.maxx = 1;
            customSprite.maxy = 1;
            customSprite.originalWidth = texture.width;
            customSprite.originalHeight = texture.height;
          }
        }
      }

      if (customSprite != null) {
        return customSprite;
      }

      var atlas = GetTextureAtlas ();
      if (atlas != null) {
        return atlas.FindSprite (info.spriteId);
      }
      return null;
    }

    private void SetDimensionsFromSprite () {
      UISprite sprite = GetSprite ();
      if (sprite != null) {
        uvs = sprite.GetUVs ();

        height = sprite.originalHeight;
        width = sprite.originalWidth;
      }
    }

    public override void Redimension () {
      // The sprite's size is set before the base layout runs. With preserveSpriteDimensions, it is
      // set again afterwards, replacing what the layout computed.
      SetDimensionsFromSprite ();
      base.Redimension ();

      if (info.preserveSpriteDimensions) {
        SetDimensionsFromSprite ();
      }

      if (info.autoAlignWithParent) {
        var sprite = GetSprite ();
        if (sprite != null && sprite.originalTextureWidth > 0 && sprite.originalTextureHeight > 0) {
          MakeInfoUnique ();
          // Size is the sprite's share of its original texture, and offset is 50% minus its offset
          // share, both written as percent strings. A 64 px sprite at x offset 32 in a 256 px
          // texture gives "25%" and "37.5%", and the layout then runs again with these values.
          var percentSize = ((sprite.originalWidth / (float)sprite.originalTextureWidth) * 100.0f) + "%, " +
            ((sprite.originalHeight / (float)sprite.originalTextureHeight) * 100.0f) + "%";
          var percentOffset = (50.0f - ((float)sprite.xOffset / sprite.originalTextureWidth) * 100.0f) + "%, " +
            (50.0f - ((float)sprite.yOffset / sprite.originalTextureHeight) * 100.0f) + "%";
          info.size = percentSize;
          info.offset = percentOffset;
          info.align = "top left";
          base.Redimension ();
        }
        else {
          Debug.LogError ("UIControl_Sprite.Redimension - invalid sprite");
        }
      }
    }

    public override void DoPreserveAspect () {
      var sprite = GetSprite ();

      if (sprite != null) {
        // When height is set, width follows it at the sprite's aspect ratio, so a 100 by 50 sprite
        // at height 100 becomes 200 wide. With both set, the width block only recomputes the same
        // height.
        if (info.height != null) {
          var dims = dimensions;
          var scale = dims.height / sprite.originalHeight;
          dims.width = sprite.originalWidth * scale;
          dimensions = dims;
        }
        if (info.width != null) {
          var dims = dimensions;
          var scale = dims.width / sprite.originalWidth;
          dims.height = sprite.originalHeight * scale;
          dimensions = dims;
        }
      }
      else {
        // Do nothing
      }
    }
  }
}
