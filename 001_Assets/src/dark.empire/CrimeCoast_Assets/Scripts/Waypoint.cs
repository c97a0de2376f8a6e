/*
 * A map point, built from a tile index (its centre) or from a position, that can look up the
 * navigation-grid entry beneath it.
 */
using UnityEngine;

public class Waypoint {
	public Vector2 position;
	
	public Waypoint(int tileIndex) {
		SetPosition(Map.TileIndexToCentre(tileIndex));
	}
	
	public Waypoint(Vector2 position) {
		SetPosition(position);
	}
	
	public void SetPosition(Vector2 position) {
		this.position = position;
	}
	
	public Vector2 GetPosition() {
		return position;
	}
	
	public DEObject ObjectAt(DEGameState world) {
		int tileIndex = Map.PositionToTileIndex(position);
		// Positions outside the grid return null instead of indexing out of range.
		if (tileIndex>=0 && tileIndex<world.navigationGrid.Length) {
			return world.navigationGrid[tileIndex];
		}
		return null;
	}
}
