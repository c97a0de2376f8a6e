/*
 * Draws temporary debug sprites on the map, such as tiles, markers, and circles and arrows built
 * from markers. Every draw call goes through RenderSprite, which adds a new sprite to one shared
 * draw-call control under Map.mapRoot, so sprites pile up until FrameStart clears them. Reset
 * detaches that control, and the next draw rebuilds it.
 */
using Priralin;
using UnityEngine;

public class DebugRender {
	
	private static UIControl_DrawCall drawCall = null;

	public DebugRender() {}

	/// <summary>
	/// Creates the shared container on first use, attaches it to the map root and gives it zOffset
	/// -1000. Later calls return the same instance.
	/// </summary>
	private static UIControl_DrawCall GetDrawCall() {
		if (drawCall == null) {
			drawCall = UISystem.CreateControl<UIControl_DrawCall>("mapDrawCall");
			Map.mapRoot.Add(drawCall);
			drawCall.info.zOffset = -1000;
		}

		return drawCall;
	}

	public static void FrameStart() {
		if(drawCall != null) {
			drawCall.RemoveAll ();
		}
	}

	public static void Reset() {
		if (drawCall != null) {
			drawCall.RemoveFromTree();
			drawCall = null;
		}
	}

	public static void DrawTile(Vector3 pos) {
		DebugRender.DrawTile (pos, Color.white);
	}

	public static void DrawTile(Vector3 pos, Color color) {
		DebugRender.RenderSprite ("debug_tile", pos, color);
	}

	public static void DrawMarker(Vector3 pos) {
		DebugRender.DrawMarker (pos, Color.white);
	}

	public static void DrawMarker(Vector3 pos, Color color) {
		DebugRender.RenderSprite ("debug_marker", pos, color);
	}

	/// <summary>
	/// Places the markers evenly on a circle in the XY plane and keeps position.z. With the default
	/// of 20, theta steps by 18 degrees. Zero or fewer subdivisions draws nothing.
	/// </summary>
	public static void DrawCircle(Vector3 position, float radius, Color color, int subdivisions = 20) {
		for(int i = 0; i < subdivisions; i++) {
			float theta = 2*Mathf.PI * i / subdivisions;
			DebugRender.DrawMarker (new Vector3 (position.x + Mathf.Cos (theta) * radius, position.y + Mathf.Sin (theta) * radius, position.z), color);
		}
	}

	/// <summary>
	/// Draws markers at 0, 0.1 … 0.9 of direction from pos, so the tip at pos + direction gets no
	/// marker.
	/// </summary>
	public static void DrawArrow(Vector3 pos, Vector3 direction, Color color) {
		int subdivisions = 10;
		for (int i = 0; i < subdivisions; i++) {
			DrawMarker (pos + i * (direction * (1f / subdivisions)), color);
		}
	}

	private static void RenderSprite(string spriteId, Vector3 pos, Color color) {
		UIControl_DrawCall parent = DebugRender.GetDrawCall ();

		UISprite newSprite = parent.atlas.FindSprite(spriteId);

		UIControl_Sprite template = UISystem.CreateControl<UIControl_Sprite>("spriteTemplate");

		template.MakeInfoUnique ();

		template.info.spriteId = spriteId;
		template.info.size = newSprite.originalWidth + "," + newSprite.originalHeight;
		template.info.SetColor (color);

		Vector2 ui_pos = Map.MapToUI3D_Legacy (pos);
		// Moves the sprite back by half its original size so it is centred on the projected point.
		// For example, a sprite 64 wide moves 32 left.
		ui_pos.x -= newSprite.originalWidth / 2;
		ui_pos.y -= newSprite.originalHeight / 2;

		template.info.offset = ui_pos.x + "," + ui_pos.y;
		
		parent.Add (template);
	}

	public static void DebugNavigationGrid(DEGameState world) {
		var nav_grid = world.navigationGrid;

		for (int i = 0; i < nav_grid.Length; i++) {
			if (nav_grid [i] != null) {
				Color color = new Color (0, 1, 0, 0.3f);
				if (nav_grid [i].isNavigable) {
					color = new Color (1, 1, 0, 0.3f);
				}

				if (nav_grid [i] is DEObject_Road) {
					color = new Color (0, 1, 1, 0.3f);
				}


				// Reads i as a row-major grid 50 cells wide, with 0.5 placing the tile at the cell
				// centre; i = 123 gives (23.5, 2.5). The colour starts green, becomes yellow if
				// the cell is navigable, and becomes cyan if it is a road.
				DebugRender.DrawTile (new Vector2 (i % 50 + 0.5f, (int)(i / 50) + 0.5f), color);
			}
		}
	}

	protected static void DrawFlockingPoints(DEObject_Unit owner) {
		
		if (owner.targetObject == null) {
			return;
		}


		Vector2 pos = owner.position2D;
		int radius = 6;
		int flockingPointsCount = radius;

		// Runs six times, because the count starts at radius. Each call post-increments
		// world.flockingPointCounter, so drawing these points also advances that world counter.
		do {
			Vector2 newTarget	= owner.targetObject.shape.FlockingPoint ( pos, radius, owner.world.flockingPointCounter++		);
			flockingPointsCount--;

			DebugRender.DrawMarker (newTarget, Color.red);
		} while (flockingPointsCount > 0);
	}
}
