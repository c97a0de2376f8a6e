/*
 * Keeps one font's bitmap sizes in ascending charSize order and picks the size that fits a
 * request.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Priralin {
  public class UIFont {
    public UIFontInfo info;
    List<UIBitmapFont> fontSizes = new List<UIBitmapFont> ();

    public void AddBitmapFont (UIBitmapFont bitmapFont) {
      if (bitmapFont != null) {
        for (int i = 0; i < fontSizes.Count; i++) {
          // Inserts before the first larger size, so fonts of equal size keep the order they
          // arrived in.
          if (bitmapFont.charSize < fontSizes[i].charSize) {
            fontSizes.Insert (i, bitmapFont);
            return;
          }
        }
        fontSizes.Add (bitmapFont);
      }
    }

    /// <summary>
    /// Returns the first size whose [rangeMin, rangeMax) range contains the request, otherwise the
    /// last and largest one. With ranges 0–12 and 12–24, requests of 12 and of 30 both get the
    /// second size.
    /// </summary>
    public UIBitmapFont GetBestSize (float desiredSize) {
      int bestSize = fontSizes.Count - 1;

      for (int i = 0; i < fontSizes.Count; i++) {
        if (fontSizes[i].info.rangeMin <= desiredSize && desiredSize < fontSizes[i].info.rangeMax) {
          bestSize = i;
          break;
        }
      }

      return fontSizes[bestSize];
    }

    public static UIFont FromInfo (UIFontInfo fontInfo) {
      if (fontInfo == null || fontInfo.sizes == null || fontInfo.sizes.Length == 0) {
        UnityEngine.Debug.LogError ("fontInfo is null or doesn't contain any <fontsize /> elements");
        return null;
      }

      var retval = new UIFont ();
      retval.info = fontInfo;

      for (int i = 0; i < fontInfo.sizes.Length; i++) {
        retval.AddBitmapFont (UIBitmapFont.FromInfo (fontInfo.sizes[i]));
      }

      return retval;
    }
  }
}
