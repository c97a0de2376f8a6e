/*
 * A debug tool in which the first click release sets a start tile and the second sets an end tile
 * and runs AStarSolver between them; a third click release clears both. The path is drawn on each
 * call, and before a path exists the chosen tiles are highlighted in green and blue.
 */
using UnityEngine;
using System.Collections.Generic;

public static class PathfindingTest
{
    /// <summary>
    /// (-1,-1) marks an unset point, so a click that maps to exactly (-1,-1) is treated as unset.
    /// </summary>
    static Vector2 p1 = -Vector2.one;
    static Vector2 p2 = -Vector2.one;
    static List<Waypoint> path = null;

    public static void Update(DEGameState world) {
        if (Input.GetMouseButtonUp(0)) {
            Vector2 p = Map.TouchPosToMap(Input.mousePosition);
            if (p1 == -Vector2.one) {
                p1 = p;
            }
            else if (p2 == -Vector2.one) {
                p2 = p;
                path = AStarSolver.FindWaypoints(world.navigationGrid, p1, p2, false, true, true, true);
            }
            else {
                p2 = p1 = -Vector2.one;
                path = null;
            }
        }

        if (path != null) {
            AStarSolver.DebugRenderPath(world, path);
        }
        
        if (path == null) {
            if (p1 != -Vector2.one) 
                DebugRender.DrawTile(p1, new Color(0.2f, 1, 0.2f, 0.5f));
            if (p2 != -Vector2.one) 
                DebugRender.DrawTile(p2, new Color(0.2f, 0.2f, 1, 0.5f));
        }
    }
}
