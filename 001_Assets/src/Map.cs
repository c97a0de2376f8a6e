/*
 * Holds the shared state for an isometric 50×50 tile map and converts between map tile
 * coordinates, UI pixel coordinates and screen coordinates. Panning and zooming change a stored
 * screen offset and scale through SetMapPosition and SetMapScale, which reposition the
 * orthographic game camera through UpdateCamera. The public Translate and zoom setter then call
 * KeepMapWithinView so the background keeps covering the screen. Create builds the draw-call
 * controls and turns the background renderers on, and Destroy reverses that. Camera updates need
 * an object named "GameCamera" that has a parent.
 */
using UnityEngine;
using Priralin;
using System.Collections.Generic;
using System.Linq;
using Random = UnityEngine.Random;

public static class Map
{
	public const int tileWidthPixels = 130;
	public const int tileHeightPixels = 90;
	public const int backgroundSizeTiles = 54;
	public const int backgroundOffsetTilesX = -2;
	public const int backgroundOffsetTilesY = 0;
	public const int tilesPerRow = 50;

	public static UIControl_DrawCall mapRoot = null;
	public static UIControl_DrawCall mapTiles = null;

	public static Vector2 additionalCameraOffset = Vector2.zero;

	/// <summary>
	/// Cached name lookup; while the cached value compares equal to null, each access searches the
	/// scene again.
	/// </summary>
	private static GameObject _gameCamera = null;
	public static GameObject gameCamera {
		get {
			if (_gameCamera == null) {
				_gameCamera = GameObject.Find ("GameCamera");
			}
			return _gameCamera;
		}
	}
	
	private static Vector2 mapPosition = Vector2.zero;
	private static float mapScale = 1f;
	/// <summary>
	/// A value of -1 means the limit has not yet been read from the config file.
	/// </summary>
	private static float _maxZoom = -1;
	
	private static void SetMapPosition (Vector2 position)
	{
		mapPosition = position;
		UpdateCamera ();
	}
	
	private static Vector2 GetMapPosition ()
	{
		return mapPosition;
	}
	
	private static float GetMapScale ()
	{
		return mapScale;
	}
	
	private static void SetMapScale (float scale)
	{
		Vector2 previousMapPos = GetMapPosition ();
		mapScale = scale;
		SetMapPosition (previousMapPos);
		UpdateCamera ();
	}
	
	public static void UpdateCamera ()
	{
		float originalScale = gameCamera.transform.parent.localScale.x;
		Vector2 wp = new Vector2 (-mapPosition.x, mapPosition.y);
		// At mapPosition zero the camera sits at (w/2, -h/2) divided by the scale, so the map
		// origin lands at the screen's top-left corner. The x offset is negated and the parent's x
		// scale converts the result into parent-scaled world units.
		gameCamera.transform.position = additionalCameraOffset + ((wp / mapScale) + new Vector2 (Screen.width * 0.5f, -Screen.height * 0.5f) * 1 / mapScale) * originalScale;
		// Half the screen height divided by the scale makes one world unit one screen pixel at
		// zoom 1. At zoom 2 on a 1080-pixel screen the size is 270, so 540 units are visible
		// vertically.
		float size = Screen.height * 0.5f * (1 / mapScale);
		gameCamera.GetComponent<Camera> ().orthographicSize = size * originalScale;
	}
	
	public static float minZoom {
		get {
			// The zoom that makes the 7020×4860 background just fill the screen on each axis. At
			// 1920×1080 these are 0.274 and 0.222, and the larger one is used so both axes are
			// filled. Either quality flag replaces this with a fixed value.
			float horizontalZoom = Screen.width / totalWidth;
			float verticalZoom = Screen.height / totalHeight;

			if (DEQualitySettings.halfWorldResolution) {
				return 0.45f;
			}

			if (DEQualitySettings.reducedScreenResolution) {
				return 0.225f;					
			}

			return Mathf.Max (horizontalZoom, verticalZoom);
		}
	}
	
	public static float totalHeight {
		get {
			return backgroundSizeTiles * tileHeightPixels;
	   }
	}
	
	public static float totalWidth {
		get {
			return backgroundSizeTiles * tileWidthPixels;
		}
	}
	
	public static float maxZoom { 
		get {
			if (_maxZoom > 0f) {
				return _maxZoom;
			}
			// The value is read once, with a default of 1.7 and clamped to 0.2–10. Because the
			// result is positive, the recursive call returns the cached value.
			_maxZoom = DEMath.Clamp (Game.configFileContents.GetFloat ("camera_max_zoom", 1.7f), 0.2f, 10f);
			return maxZoom;
		}
	}
	
	public static float zoomToTiles { 
		get {
			// The number of tile heights that fit across the shorter screen side, for example 1080
			// / (1 × 90) = 12 tiles. The setter inverts this and the zoom setter then clamps the
			// result.
			float dim = Screen.width > Screen.height ? Screen.height : Screen.width;
			return dim / (zoom * tileHeightPixels);
		}
		
		set {
			float dim = Screen.width > Screen.height ? Screen.height : Screen.width;
			float zoomLevel = dim / (value * tileHeightPixels); // This is in the original units
			zoom = zoomLevel;
		}
	}

	public static void Create ()
	{	
		mapRoot = UISystem.CreateControl<UIControl_DrawCall> ("mapDrawCall");
		mapTiles = UISystem.CreateControl<UIControl_DrawCall> ("mapDrawCall");
		mapTiles.MakeInfoUnique ();
		mapTiles.info.zOffset = 199f;
		mapTiles.info.sortChildren = true;
		mapTiles.info.updateChildren = false;
		mapRoot.Add (mapTiles);

		Game.uiSafeArea.Add (mapRoot);
		mapRoot.GetGameObject ().layer = 0;

		UIHandler_GameRenderDisabler.EnableGameRendering (true);

		// The Euler rotation (0,180,180) keeps x and negates y and z, so UI coordinates that grow
		// downward become negative world y, matching the camera's -h/2 offset.
		mapRoot.GetGameObject ().transform.parent = GameObject.Find ("Game").transform;
		mapRoot.GetGameObject ().transform.localScale = new Vector3 (1, 1, 1);
		mapRoot.GetGameObject ().transform.localPosition = new Vector3 (0, 0, 0);
		mapRoot.GetGameObject ().transform.localRotation = Quaternion.Euler (0, 180, 180);

		SetBackgroundEnabled (true);
		// Tile (25,25) is the middle of the 50-tile grid.
		SetCameraWorldPos (new Vector2 (25, 25));
	}
	
	public static void Destroy ()
	{
		// Clearing mapRoot makes a second Destroy skip the removal. The background is switched off
		// in either case.
		if (mapRoot != null) {
			Game.uiSafeArea.Remove (mapRoot);
			mapRoot = null;
		}

		SetBackgroundEnabled (false);
	}

	private static void SetBackgroundEnabled (bool enabled)
	{
		SetRendererEnabled ("/3D Objects/background_geom", enabled);
		SetRendererEnabled ("/3D Objects/repeating_grass_geom", enabled);
	}

	private static void SetRendererEnabled (string gameObjectPath, bool enabled)
	{
		GameObject bgGM = GameObject.Find (gameObjectPath);
		if (bgGM != null) {
			bgGM.GetComponent<Renderer> ().enabled = enabled;
		}
	}
	
	public static Vector2 MapToUI3D_Legacy (Vector3 v)
	{
		Vector2 result = MapToUI (v);
		// Raises the point a full tile height for each unit of z, where MapToUI3D uses three
		// quarters.
		result.y -= v.z * tileHeightPixels;
		return result;
	}

	public static Vector2 UIToMap (Vector2 v)
	{
		// The inverse of MapToUI. For example, (65,-45) gives p=0.5 and q=-0.5, which returns tile
		// (1,0).
		float p = v.x / tileWidthPixels;
		float q = v.y / tileHeightPixels;
		return new Vector2 (p - q, p + q);
	}

	public static Vector2 MapToScreen (Vector2 v)
	{
		Vector2 p = MapToUI (v);
		// Screen coordinates here have their origin at the top-left with y growing downward, as
		// TouchPosToMap shows.
		Vector2 s = GetMapPosition () + (p * zoom);
		return s;
	}
	
	public static Vector2 ScreenToMap (Vector2 screen)
	{	
		float x = screen.x;
		float y = screen.y;
		
		Vector2 mapPos = GetMapPosition ();
		x -= mapPos.x;
		y -= mapPos.y;
		
		float z = zoom;
		
		// Undoes MapToScreen. After removing the offset, x/(130z) equals (vx+vy)/2 and y/(90z)
		// equals (vy-vx)/2, so their difference and sum recover vx and vy.
		float a = ((x / (tileWidthPixels * z)) - (y / (tileHeightPixels * z)));
		float b = ((y / (tileHeightPixels * z)) + (x / (tileWidthPixels * z)));
		
		return new Vector2 (a, b);
	}
	
	public static Vector2 ScreenToUI (Vector2 screen)
	{
		return MapToUI (ScreenToMap (screen));
	}
	
	public static Vector2 TouchPosToMap (Vector2 touchPos)
	{	
		// Touch input has its origin at the bottom, so y is flipped into this top-down screen
		// space.
		Vector2 screenPos = new Vector2 (touchPos.x, Screen.height - touchPos.y);
		return ScreenToMap (screenPos);
	}
	
	public static float zoom {
		get {
			return GetMapScale ();
		}	
		set {
			Vector2 centre = new Vector2 (Screen.width / 2f, Screen.height / 2f);
			
			// The zoom pivots on the screen centre. The map point under the centre is recorded,
			// the clamped scale is applied, and the position is shifted by the distance that point
			// has drifted. KeepMapWithinView may then move it further.
			Vector2 worldCentre = ScreenToMap (centre);
			float zoom = Mathf.Clamp (value, minZoom, maxZoom);
			SetMapScale (zoom);	
			// Keep that point in the same place from the centre
			Vector2 staticScreenPoint = MapToScreen (worldCentre);
			Vector2 d = centre - staticScreenPoint;
			SetMapPosition (GetMapPosition () + d);
			KeepMapWithinView ();
		}
	}

	public static float zoomPercentage {
		get {
			// Maps minZoom to 0 and maxZoom to 1. With a minimum of 0.25, a maximum of 1.75 and a
			// zoom of 1, the result is 0.5.
			return DEMath.Clamp01 ((zoom - minZoom) / (maxZoom - minZoom));
		}
	}
	
	public static void Translate (Vector2 d)
	{
		SetMapPosition (GetMapPosition () + d);
		KeepMapWithinView ();

	}
	
	public static void KeepMapWithinView ()
	{
		// These are the screen positions of the background's corners, widened by the -2 tile
		// offset, which becomes -4 here.
		Vector2 bottomLeft = MapToScreen (new Vector2 (tilesPerRow, 2 * backgroundOffsetTilesX));
		Vector2 topLeft = MapToScreen (new Vector2 (2 * backgroundOffsetTilesX, 0));
		Vector2 bottomRight = MapToScreen (new Vector2 (0, backgroundSizeTiles));
		Vector2 topRight = MapToScreen (new Vector2 (backgroundSizeTiles, 50));
		
		Vector2 translate = Vector2.zero;
		
		Vector2 mapSize = new Vector2 (topRight.x - topLeft.x, bottomRight.y - bottomLeft.y);
		
		// If the background is smaller than the screen along an axis, it is centred on that axis.
		// Otherwise an edge that has moved inside the screen is pushed back to the border, and the
		// second check wins when both apply.
		if (mapSize.y < Screen.height) {
			float offset = ((Screen.height - mapSize.y) / 2);
			translate.y = offset - bottomLeft.y;
		} else {
			if (bottomLeft.y > 0) {
				translate.y = -bottomLeft.y;
			}
			if (bottomRight.y < Screen.height) {
				translate.y = Screen.height - bottomRight.y;
			}
		}
		if (mapSize.x < Screen.width) {
			float offset = ((Screen.width - mapSize.x) / 2);
			translate.x = offset - topLeft.x;
		} else {
			if (topLeft.x > 0) {
				translate.x = -topLeft.x;
			}
			if (topRight.x < Screen.width) {
				translate.x = Screen.width - topRight.x;
			}
		}
		
		// The map is moved only when a correction is needed, so the camera is not refreshed for
		// nothing.
		if (translate.sqrMagnitude > 0) {
			SetMapPosition (GetMapPosition () + translate);
		}
	}
	
	public static Vector2 GetCameraWorldPos ()
	{	
		return ScreenToMap (new Vector2 (Screen.width / 2, Screen.height / 2));
	}
	
	public static void SetCameraWorldPos (Vector2 p)
	{	
		// The difference is in UI units, and multiplying by zoom turns it into screen pixels for
		// Translate. Near the map edge, clamping can leave p off-centre.
		Vector2 l = MapToUI (p);
		Vector2 v = ScreenToUI (new Vector2 (Screen.width / 2f, Screen.height / 2f));
		Vector2 dif = v - l;
		Translate (dif * zoom);
	}
	
	public static float defaultLootPercentageOnAttacks {
		get {
			return 0.1f;
		}
	}

	public static FShape_Rect bounds {
		get {
			Vector2 size = new Vector2(tilesPerRow, tilesPerRow);
			// A new rect is built on each access from (25,25) and (50,50). buildableBounds is
			// built once, two tiles smaller.
			return new FShape_Rect(size / 2f, size);
		}
	}

	private static FShape_Rect _buildableBounds = null;
	public static FShape_Rect buildableBounds {
		get {
			if (_buildableBounds == null) {
				Vector2 size = new Vector2(tilesPerRow, tilesPerRow);
				_buildableBounds = new FShape_Rect(size / 2f, size - new Vector2(2,2));
			}

			return _buildableBounds;
		}
	}
	
	/// <summary>
	/// The point on the map's border nearest to position (just inside the map), and a point beyond that border
	/// outside the map (where units leave or arrive).
	/// </summary>
	public static void FindClosestEdge (Vector2 position, out Vector2 edge, out Vector2 outside)
	{
		const float inset = 0.5f;
		const float beyond = 5f;
		float max = tilesPerRow;
		float x = Mathf.Clamp (position.x, inset, max - inset);
		float y = Mathf.Clamp (position.y, inset, max - inset);
		// For position (3,40) the distances are 3, 47, 40 and 10, so the left edge wins, giving
		// edge (0.5,40) and outside (-5,40). Ties resolve in the order left, right, bottom, top.
		float toLeft = x, toRight = max - x, toBottom = y, toTop = max - y;
		float nearest = Mathf.Min (Mathf.Min (toLeft, toRight), Mathf.Min (toBottom, toTop));
		if (nearest == toLeft) {
			edge = new Vector2 (inset, y);
			outside = new Vector2 (-beyond, y);
		} else if (nearest == toRight) {
			edge = new Vector2 (max - inset, y);
			outside = new Vector2 (max + beyond, y);
		} else if (nearest == toBottom) {
			edge = new Vector2 (x, inset);
			outside = new Vector2 (x, -beyond);
		} else {
			edge = new Vector2 (x, max - inset);
			outside = new Vector2 (x, max + beyond);
		}
	}

	public static bool IsWithinBounds (DEObject obj)
	{
		return bounds.Contains (obj.outerBounds);
	}

	public static bool IsWithinBounds (Vector2 point)
	{
		return bounds.ContainsPoint (point);
	}

	public static bool IsWithinVisibleBounds (Vector3 point)
	{
		if (bounds.ContainsPoint (point)) {
			return true;
		}
		
		// A point outside the grid is still visible if its height-adjusted UI position lies within
		// the box between MapToUI(25,-29)=(-260,-2430) and MapToUI(25,79)=(6760,2430).
		Vector2 pointUI = MapToUI3D (point);
		Vector2 topLeftUI = MapToUI (new Vector2 (tilesPerRow / 2, tilesPerRow / 2 - backgroundSizeTiles));
		Vector2 topMidUI = MapToUI (new Vector2 (tilesPerRow / 2, tilesPerRow / 2 + backgroundSizeTiles));
		
		if (pointUI.x < topLeftUI.x ||
			pointUI.y < topLeftUI.y ||
			pointUI.x > topMidUI.x ||
			pointUI.y > topMidUI.y) {
			return false;
		}
		
		return true;
	}

	public static bool IsWithinBuildableBounds (DEObject obj)
	{
		return buildableBounds.Contains (obj.outerBounds);
	}

	public static bool IsWithinBuildableBounds (Vector2 p)
	{
		return buildableBounds.ContainsPoint (p);
	}

	public static Vector2 AlignToMapTile (Vector2 v)
	{
		// C# % keeps the sign of its operand, so this truncates toward zero: 3.7 becomes 3 and
		// -1.5 becomes -1.
		return new Vector2 (v.x - v.x % 1, v.y - v.y % 1);
	}

	public static Vector2 TileIndexToCentre (int index)
	{
		// Index 123 gives x=23 and y=2, which returns centre (23.5,2.5). PositionToTileIndex maps
		// (23.7,2.1) back to 123.
		int x = index % tilesPerRow;
		int y = index / tilesPerRow;
		return new Vector2 (x + 0.5f, y + 0.5f);
	}

	public static int PositionToTileIndex (Vector2 pos)
	{
		return ((int)pos.y * tilesPerRow) + (int)pos.x;
	}

	public static bool IsValidTileIndex (int index)
	{
		// Valid indices run from 0 to 2499.
		return index >= 0 && index < (tilesPerRow * tilesPerRow);
	}

	public static bool IsOnMapEdge (Vector2 position)
	{
		int index = Map.PositionToTileIndex (position);

		bool q1 = index < tilesPerRow;
		// Index 2450 fails this test but is caught by the column check, since 2450 % 50 is 0.
		bool q2 = index > ((tilesPerRow * tilesPerRow) - tilesPerRow);
		bool q3 = (index % tilesPerRow) == 0;
		bool q4 = (index % tilesPerRow) == (tilesPerRow - 1);

		return q1 || q2 || q3 || q4;
	}

	public static Vector2 MapToUI (Vector2 v)
	{
		float a = tileWidthPixels / 2f;
		float b = tileHeightPixels / 2f;
		// Each step in x moves the point (65,-45) and each step in y moves it (65,45), so tile
		// (1,1) maps to (130,0).
		float p = (a * v.x) + (a * v.y);
		float q = (-b * v.x) + (b * v.y);

		return new Vector2 (p, q);
	}

	public static Vector2 MapToUI3D (Vector3 v)
	{
		Vector2 result = MapToUI (v);
		// Each unit of z lifts the point 67.5 pixels, so z=2 moves it 135 pixels up.
		result.y -= v.z * (tileHeightPixels * 0.75f);
		return result;
	}
}
