/*
 * Returns one instantiated material copy per path, trying the "_GC/" resource folder before the
 * plain path. Failed loads are not cached, so they are retried on the next call, and a cached
 * entry that has become null, such as a destroyed material, is loaded again.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Priralin {
  public class UIMaterialCache {
    static Dictionary <string, Material> cachedMaterials = new Dictionary <string, Material> ();

    public static Material Get (string materialPath) {
      if (cachedMaterials.ContainsKey (materialPath) && cachedMaterials[materialPath] != null) {
        return cachedMaterials[materialPath];
      }

      Material material = null;

      Object mobj = Resources.Load ("_GC/" + materialPath);

      if (mobj == null) {
        mobj = Resources.Load (materialPath);
      }

      if (mobj != null) {
        material = Material.Instantiate (mobj) as Material;
      }

      if (material != null) {
        cachedMaterials[materialPath] = material;
        return material;
      }
      else {
        Debug.LogError ("Unable to load material " + materialPath);
      }
      return null;
    }
  }
}
