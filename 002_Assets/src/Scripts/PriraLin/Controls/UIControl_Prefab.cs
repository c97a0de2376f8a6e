/*
 * Keeps a GameObject loaded from Resources in step with a UI control's visibility. Update creates
 * the instance when the branch becomes visible, parents it and gives its whole hierarchy the
 * parent's layer. It destroys the instance when the branch is hidden, then re-centres any instance
 * that remains. Variant names are probed once per resource path and cached in a static dictionary
 * that all controls share.
 */
using UnityEngine;

using System.Collections.Generic;

namespace Priralin {
  public class UIControl_Prefab : UIControl {
    /// <summary>
    /// Maps a resource path to the names of its loadable variants. Empty lists are cached too, so a
    /// missing prefab is probed only once.
    /// </summary>
    static Dictionary <string, List<string>> allPrefabs = new Dictionary <string, List<string>> ();

    public GameObject prefabInstance;

    public override void OnRemove () {
      base.OnRemove ();
      GameObject.Destroy (prefabInstance);
    }

    private void UpdateTransform () {
      if (prefabInstance != null && info.updateTransform) {
        Rect dimensions = this.dimensions;
        Vector2 gameObjectPosition = ComputeGameObjectPosition ();
        // Centres the instance on the control (position plus half the size, at the control's z
        // offset). Scale and rotation are reset on every call.
        prefabInstance.transform.localPosition = new Vector3 (gameObjectPosition.x + dimensions.width / 2, gameObjectPosition.y + dimensions.height / 2, CalcZOffset ());
        prefabInstance.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
        prefabInstance.transform.rotation = Quaternion.identity;
      }
    }

    public override void Update () {
      base.Update ();

      var useParent = BranchVisible ();

      if (useParent && (prefabInstance == null)) {
        if (info != null && info.resourcePath != null) {

          prefabInstance = InstantiateRandomPrefab (info.resourcePath);

          var fbpganswer = FindBestParentGameObject ();

          if (fbpganswer != null && prefabInstance != null) {
            prefabInstance.transform.parent = fbpganswer.transform;
            ChangeLayersRecursively (prefabInstance.transform, fbpganswer.layer);
          }

        }
      } else if ((!useParent) && (prefabInstance != null)) {

        GameObject.Destroy (prefabInstance);
        prefabInstance = null;

      }

      // Update transform even if we reused the instance
      UpdateTransform ();
    }

    public static void ChangeLayersRecursively (Transform trans, int layer) {
      trans.gameObject.layer = layer;
      foreach (Transform child in trans) {
        ChangeLayersRecursively (child, layer);
      }
    }

    public static GameObject InstantiateRandomPrefab (string prefabPath) {
      if (prefabPath == null || prefabPath.Length <= 0) {
        UnityEngine.Debug.LogError ("prefabPath is invalid.");
        return null;
      }

      if (!allPrefabs.ContainsKey (prefabPath)) {
        var prefabList = new List<string> ();

        if (Resources.Load (prefabPath) != null) {
          prefabList.Add (prefabPath);

        } else {
          // When the exact path does not load, path_0, path_1 and so on are probed until the first
          // gap. With Tree_0 and Tree_1 present and Tree_2 absent, the list holds two names, and a
          // later Tree_3 is never reached.
          int i = 0;
          while (Resources.Load (prefabPath + "_" + i) != null) {
            prefabList.Add (prefabPath + "_" + i);
            i++;
          }
        }

        allPrefabs.Add (prefabPath, prefabList);
      }

      var prefabs = allPrefabs[prefabPath];

      if (prefabs.Count <= 0) {
        Debug.LogError ("Prefab doesn't exist: " + prefabPath);
        return null;
      }

      // Random.Range with integer bounds excludes the upper bound, so with two names the index is
      // 0 or 1.
      var choice = prefabs[UnityEngine.Random.Range (0, prefabs.Count)];
      Object prefab = Resources.Load (choice);

      if (prefab == null) {
        Debug.LogError ("Unable to load prefab " + choice);
        return null;
      }

      return Object.Instantiate (prefab) as GameObject;
    }
  }
}
