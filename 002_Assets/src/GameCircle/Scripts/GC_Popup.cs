using UnityEngine;

#if UNITY_ANDROID
#endif

/// <summary>
/// The enumeration of the possible popup window locations.
/// </summary>
public enum GameCirclePopupLocation { BOTTOM_LEFT, BOTTOM_CENTER, BOTTOM_RIGHT, TOP_LEFT, TOP_CENTER, TOP_RIGHT };
