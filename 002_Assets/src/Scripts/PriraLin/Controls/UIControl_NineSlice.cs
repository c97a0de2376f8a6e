/*
 * Draws a sprite as a nine-slice panel. Corner pieces keep the border size, edge pieces stretch
 * along one axis and the centre stretches along both. Draw reads the sprite's borders from the
 * atlas and normalizes them against the texture for UVs. It then scales the pixel borders by the
 * factor from GetBorderScale and appends up to nine quads through the inherited static Draw
 * helper. Each quad adds four vertices, four colors, four UVs and six indices to the shared lists.
 */
using UnityEngine;

namespace Priralin {
  public class UIControl_NineSlice : UIControl_Sprite {
    /// <summary>
    /// Returns the atlas borders for info.spriteId. It returns null when the control has no atlas
    /// or no sprite id, and Draw then emits nothing.
    /// </summary>
    private UISprite.UITextureBorders GetBordersFromAtlas () {
      UISprite.UITextureBorders borders = null;
      var atlas = GetTextureAtlas ();
      if (atlas != null) {
        if (info.spriteId != null) {
          atlas.GetBorders (info.spriteId, ref borders);
        }
        else {
          Debug.LogError ("NineSlice controls need to have a sprite property.");
        }
      }
      else {
        // Do nothing
      }
      return borders;
    }

    /// <summary>
    /// Returns the factor that turns atlas border pixels into on-screen border pixels, resolving
    /// info.borderSize against the parent's dimensions. For example, a resolved size of 16 with a
    /// largest atlas border of 32 gives 0.5.
    /// </summary>
    private float GetBorderScale (float referenceBorderSize) {
      float scale = 1.0f;
      // The scale stays 1 (unscaled borders) when no border size is set, when there is no parent,
      // or when the reference is zero; the zero check also keeps the division below from dividing
      // by zero.
      if (info.borderSize != null && parent != null && referenceBorderSize != 0) {
        Rect ourDimensions = parent.dimensions;
        float borderSize = 0;
        // The scale also stays 1 when the encoded dimension cannot be read.
        if (ReadEncodedDimension (info.borderSize, ourDimensions, false, ref borderSize)) {
          scale = borderSize / referenceBorderSize;
        }
      }
      return scale;
    }
    public override void Draw (Texture texture,
                               UIVEList<Vector3> vertices,
                               UIVEList<Vector2> uvlist,
                               UIVEList<int> indices,
                               UIVEList<Color> colors) {
      bool flipUVsVertically = info.flipUVsVertically;
      bool flipUVsHorizontally = info.flipUVsHorizontally;
      // Snapping the outer rect keeps the pieces on whole pixels; each piece is snapped again
      // inside the quad helper.
      Rect rect = UISystem.MakePixelPerfect (ComputeRenderRect ());

      UISprite.UITextureBorders sourceBorders = GetBordersFromAtlas ();
      if (sourceBorders == null) {
        // We might not have an atlas for this control.
        return;
      }

      // UV sizes come from the unscaled pixel borders divided by the texture size, so this must
      // run before the borders are scaled below. For example, a 32 px left border on a 256 px wide
      // texture gives 0.125.
      UISprite.UITextureBorders sourceBordersNormalized = new UISprite.UITextureBorders (sourceBorders.left / texture.width,
                                                                       sourceBorders.right / texture.width,
                                                                       sourceBorders.top / texture.height,
                                                                       sourceBorders.bottom / texture.height);

      // The largest border is the reference that info.borderSize is measured against, so all four
      // borders keep their ratios. Borders of 8, 8, 16 and 16 with a resolved size of 32 give a
      // scale of 2 and screen borders of 16, 16, 32 and 32.
      float maxReferenceBorderSize = Mathf.Max(sourceBorders.top, sourceBorders.bottom, sourceBorders.left, sourceBorders.right);

      float borderScale = GetBorderScale (maxReferenceBorderSize);

      // These writes change the borders object returned by GetBordersFromAtlas in place.
      sourceBorders.left *= borderScale;
      sourceBorders.right *= borderScale;
      sourceBorders.top *= borderScale;
      sourceBorders.bottom *= borderScale;

      Color color = info.GetColor (Color.white);
      float zOffset = CalcZOffset ();
      Rect drawRect;
      Rect drawUvs;

      // Top left
      drawRect = new Rect (rect.x,
                           rect.y,
                           sourceBorders.left,
                           sourceBorders.top);
      // The quad helper puts a piece's top edge at the high end of its UV rect, so screen-top
      // pieces sample from uvs.yMax downward and take the normalized bottom border as their UV
      // height. Screen-bottom pieces further down start at uvs.y and take the normalized top
      // border.
      drawUvs = new Rect (uvs.x,
                          uvs.yMax - sourceBordersNormalized.bottom,
                          sourceBordersNormalized.left,
                          sourceBordersNormalized.bottom);
      Draw (drawRect, zOffset, color, vertices, uvlist, indices, colors, drawUvs, flipUVsHorizontally, flipUVsVertically);

      // Top
      drawRect = new Rect (rect.x + sourceBorders.left,
                           rect.y,
                           rect.width - sourceBorders.left - sourceBorders.right,
                           sourceBorders.top);
      // Edge widths are the full width minus both scaled borders, so the top, centre and bottom
      // pieces fill whatever width lies between the corners. The UV width shrinks the same way in
      // normalized units.
      drawUvs = new Rect (uvs.x + sourceBordersNormalized.left,
                          uvs.yMax - sourceBordersNormalized.bottom,
                          uvs.width - sourceBordersNormalized.left - sourceBordersNormalized.right,
                          sourceBordersNormalized.bottom);
      Draw (drawRect, zOffset, color, vertices, uvlist, indices, colors, drawUvs, flipUVsHorizontally, flipUVsVertically);

      // Top right
      drawRect = new Rect (rect.x + rect.width - sourceBorders.right,
                           rect.y,
                           sourceBorders.right,
                           sourceBorders.top);
      drawUvs = new Rect (uvs.xMax - sourceBordersNormalized.right,
                          uvs.yMax - sourceBordersNormalized.bottom,
                          sourceBordersNormalized.right,
                          sourceBordersNormalized.bottom);
      Draw (drawRect, zOffset, color, vertices, uvlist, indices, colors, drawUvs, flipUVsHorizontally, flipUVsVertically);

      // Left
      drawRect = new Rect (rect.x,
                           rect.y + sourceBorders.top,
                           sourceBorders.left,
                           rect.height - sourceBorders.top - sourceBorders.bottom);
      // Left and right pieces stretch vertically; their height is the rect height minus the scaled
      // top and bottom borders.
      drawUvs = new Rect (uvs.x,
                          uvs.y + sourceBordersNormalized.top,
                          sourceBordersNormalized.left,
                          uvs.height - sourceBordersNormalized.top - sourceBordersNormalized.bottom);
      Draw (drawRect, zOffset, color, vertices, uvlist, indices, colors, drawUvs, flipUVsHorizontally, flipUVsVertically);

      // Center
      if (!info.noCentralRectangle) {
        // When noCentralRectangle is set, this piece is skipped and only an eight-piece hollow
        // frame is drawn.
        drawRect = new Rect (rect.x + sourceBorders.left,
                             rect.y + sourceBorders.top,
                             rect.width - sourceBorders.left - sourceBorders.right,
                             rect.height - sourceBorders.top - sourceBorders.bottom);
        drawUvs = new Rect (uvs.x + sourceBordersNormalized.left,
                            uvs.y + sourceBordersNormalized.top,
                            uvs.width - sourceBordersNormalized.left - sourceBordersNormalized.right,
                            uvs.height - sourceBordersNormalized.top - sourceBordersNormalized.bottom);
        Draw (drawRect, zOffset, color, vertices, uvlist, indices, colors, drawUvs, flipUVsHorizontally, flipUVsVertically);
      }

      // Right
      drawRect = new Rect (rect.x + rect.width - sourceBorders.right,
                           rect.y + sourceBorders.top,
                           sourceBorders.right,
                           rect.height - sourceBorders.top - sourceBorders.bottom);
      drawUvs = new Rect (uvs.xMax - sourceBordersNormalized.right,
                          uvs.y + sourceBordersNormalized.top,
                          sourceBordersNormalized.right,
                          uvs.height - sourceBordersNormalized.top - sourceBordersNormalized.bottom);
      Draw (drawRect, zOffset, color, vertices, uvlist, indices, colors, drawUvs, flipUVsHorizontally, flipUVsVertically);

      // Bottom left
      drawRect = new Rect (rect.x,
                           rect.y + rect.height - sourceBorders.bottom,
                           sourceBorders.left,
                           sourceBorders.bottom);
      drawUvs = new Rect (uvs.x,
                          uvs.y,
                          sourceBordersNormalized.left,
                          sourceBordersNormalized.top);
      Draw (drawRect, zOffset, color, vertices, uvlist, indices, colors, drawUvs, flipUVsHorizontally, flipUVsVertically);

      // Bottom
      drawRect = new Rect (rect.x + sourceBorders.left,
                           rect.y + rect.height - sourceBorders.bottom,
                           rect.width - sourceBorders.left - sourceBorders.right,
                           sourceBorders.bottom);
      drawUvs = new Rect (uvs.x + sourceBordersNormalized.left,
                          uvs.y,
                          uvs.width - sourceBordersNormalized.left - sourceBordersNormalized.right,
                          sourceBordersNormalized.top);
      Draw (drawRect, zOffset, color, vertices, uvlist, indices, colors, drawUvs, flipUVsHorizontally, flipUVsVertically);

      // Bottom right
      drawRect = new Rect (rect.x + rect.width - sourceBorders.right,
                           rect.y + rect.height - sourceBorders.bottom,
                           sourceBorders.right,
                           sourceBorders.bottom);
      drawUvs = new Rect (uvs.xMax - sourceBordersNormalized.right,
                          uvs.y,
                          sourceBordersNormalized.right,
                          sourceBordersNormalized.top);
      Draw (drawRect, zOffset, color, vertices, uvlist, indices, colors, drawUvs, flipUVsHorizontally, flipUVsVertically);
    }
  }
}
