/*
 * Finds tile paths on a 50 by 50 grid, where index = y*50 + x, using A* with one shared solver
 * whose score arrays and lists are reused on every search. The public FindWaypoints converts world
 * positions to tile indices, takes the solver through Get, runs FindPath, returns it through
 * Release and turns the tile path into Waypoints without the start tile. FindWaypoints_Attack
 * retries a failed search with walls allowed. RemoveUnnecessaryWaypoints and DebugRenderPath then
 * work on the finished waypoint list.
 */
using System.Collections.Generic;
using UnityEngine;


public class AStarSolver
{
    /// <summary>
    /// Caps how many nodes FindPath expands before it gives up or returns a partial path.
    /// </summary>
    public static int MaxIterations = 200;

    /// <summary>
    /// Created lazily by Get and reused for every search, so the arrays below are allocated once.
    /// </summary>
    private static AStarSolver instance;

    private DEObjectBase objectAtStartingPoint;
    private DEObjectBase objectAtGoal;
    private bool allowWalls;
    private bool _allocated;

    /// <summary>
    /// Per-tile A* scores: g is the cost from the start, and f is g plus the straight-line distance
    /// to the goal.
    /// </summary>
    private float[] f_score = new float[50*50];
    private float[] g_score = new float[50*50];

    /// <summary>
    /// Predecessor tile for each tile on the best known route; -1 marks a tile with none, which
    /// ends ReconstructPath.
    /// </summary>
    private int[] cameFrom = new int[50*50];
    private bool allowDiagonal = true;

    /// <summary>
    /// Per-tile flags, 1 meaning the tile is in the set; they mirror membership so lookups need no
    /// list search.
    /// </summary>
    private byte[] closetSetBuffer = new byte[50*50];
    private byte[] openSetBuffer = new byte[50*50];

    private List<int> openSetList = new List<int>();
    private List<int> neighborList = new List<int>();

    private AStarSolver(){}

    private static AStarSolver Get()
    {
        if(instance == null)
        {
            instance = new AStarSolver();
        }
        // The error is only logged; the shared instance is still handed out and reset.
        if(instance.allocated)
        {
            Debug.LogError("AStar solver already allocated in game. Make sure it's released before calling Get()");
        }
        instance.OnAllocated();
        return instance;
    }

    /// <summary>
    /// Only clears the flag; the arrays stay allocated for the next Get.
    /// </summary>
    private static void Release(AStarSolver solver)
    {
        if(!solver.allocated)
        {
            Debug.Log("Solver was not allocated!");
        }
        solver._allocated = false;
    }

    public bool allocated
    {
        get{return _allocated;}
    }

    private void OnAllocated()
    {
        allowWalls = false;
        _allocated = true;
    }

    /// <summary>
    /// Zeroes every g_score, so an unvisited tile is never beaten by a new route; FindPath relies
    /// on the open-set flag to admit those tiles instead.
    /// </summary>
    private void ResetArrays()
    {
        for(int i=0; i<50*50; i++)
        {
            f_score[i] = 0;
            g_score[i] = 0;
            cameFrom[i] = -1;
        } 
    }

    private Vector2 GetPos(int nodeIndex)
    {
        // Column is index % 50 and row is index / 50, so index 105 gives (5, 2).
        return new Vector2(nodeIndex % 50, nodeIndex/50);
    }

    private float Heuristic(int a, int b)
    {
        Vector2 diff = GetPos(a) - GetPos(b);
        return diff.magnitude;
    }

    /// <summary>
    /// Step cost from current to an adjacent neighbor. The base is 1 for an index difference of 1
    /// or 50 and √2 otherwise, which covers the diagonals 49 and 51. It is then scaled, so an
    /// orthogonal step onto a road without diagonals costs 1 * 1/10000.
    /// </summary>
    private float Heuristic(DEObject_Structure[] grid, int current, int neighbor)
    {
        int diff = neighbor - current;
        if(diff < 0)
        {
            diff = -diff;
        }

        float div = 1;
        if(allowWalls && grid[neighbor] is DEObject_Wall)
        {
            div = 1.5f;
        }

        // Without diagonals, roads are strongly preferred, and leaving a road for another tile
        // doubles the cost; either case overrides the wall factor.
        if(!allowDiagonal)
        {
            if(grid[neighbor] is DEObject_Road)
            {
                div = 1f/10000;
            }
            else if(grid[current] is DEObject_Road)
            {
                div = 2;
            }
        }

        float val;
        if(diff == 1 || diff == 50)
        {
            val = 1;
        }
        else
            val = 1.4142135f;
        return val *= div;
    }

    private void AddNode(int node, DEObject_Structure[] grid, List<int> list)
    {
        if(node >= 0 && node < 50*50)
        {
            // The start and goal tiles are accepted even when occupied, so a unit can leave its
            // own tile and reach a target structure.
            if(grid[node] == null || grid[node] == objectAtStartingPoint || grid[node] == objectAtGoal || 
                (allowWalls && grid[node] is DEObject_Wall) ||
                grid[node].isNavigable)
            {
                list.Add(node);
            }
        }
    }

    /// <summary>
    /// The column checks stop left and right moves wrapping onto the neighbouring row; rows beyond
    /// the top or bottom are rejected by the range check in AddNode.
    /// </summary>
    private void NeighborNodes(int nodeIndex, DEObject_Structure[] grid, List<int> output)
    {
        output.Clear();

        // Left
        if(nodeIndex%50!=0)
        {
            AddNode(nodeIndex-1, grid, output);
            if(allowDiagonal)
            {
                AddNode(nodeIndex-50-1, grid, output);
                AddNode(nodeIndex+50-1, grid, output);
            }
        }

        // Right
        if(nodeIndex%50!=49)
        {
            AddNode(nodeIndex+1, grid, output);
            if(allowDiagonal)
            {
                AddNode(nodeIndex-50+1, grid, output);
                AddNode(nodeIndex+50+1, grid, output);
            }
        }

        // Up
        AddNode(nodeIndex-50, grid, output);

        // Down
        AddNode(nodeIndex+50, grid, output);
    }

    /// <summary>
    /// Recurses to the start first, so the list runs from start to currentNode; recursion depth
    /// equals path length.
    /// </summary>
    private List<int> ReconstructPath(int currentNode)
    {
        if(cameFrom[currentNode] != -1)
        {
            List<int> path = ReconstructPath(cameFrom[currentNode]);
            path.Add(currentNode);
            return path;
        }
        List<int> path2 = new List<int>();
        path2.Add(currentNode);
        return path2;
    }

    private byte[] InitialiseBuffer(byte[] buffer, byte value)
    {
        int len = buffer.Length;
        for(int i=0; i<len; i++)
        {
            buffer[i] = value;
        }
        return buffer;
    }

    /// <summary>
    /// The flags are stored on the instance because Heuristic and AddNode read them during the
    /// search.
    /// </summary>
    private List<int> FindPath(DEObject_Structure[] grid, int start, int goal, bool allowWalls, bool allowPartialPaths, bool allowDiagonal)
    {
        this.allowWalls = allowWalls;
        this.allowDiagonal = allowDiagonal;

        // Sanity
        if(start<0 || goal<0 || start>=50*50 || goal>=50*50)
        {
            return null;
        }

        if(start == goal)
        {
            List<int> path = new List<int>();
            path.Add(goal);
            return path;
        }

        objectAtStartingPoint = grid[start];
        objectAtGoal = grid[goal];

        ResetArrays();

        byte[] closedSet = InitialiseBuffer(closetSetBuffer, 0);
        byte[] openSet = InitialiseBuffer(openSetBuffer, 0);
        // sortedOpenSet is the same list as openSetList, kept in ascending f_score order so index
        // 0 is always the next node to expand.
        List<int> sortedOpenSet = openSetList;
        openSetList.Clear();

        sortedOpenSet.Add(start);
        openSet[start] = 1;

        g_score[start] = 0;
        // The first open node gets f = 0 + distance to the goal; start and goal are known to be
        // different here.
        f_score[start] = g_score[start] + Heuristic(start, goal);

        // Prevent infinite loops
        int iterations = 0;
        while(sortedOpenSet.Count > 0)
        {
            int current = sortedOpenSet[0];
            if(current == goal)
            {
                // We have found the shortest path to the goal - lets retrace it and make list on way back
                return ReconstructPath(goal);
            }

            int first = sortedOpenSet[0];
            sortedOpenSet.RemoveAt(0);
            openSet[first] = 0;

            closedSet[current] = 1;

            List<int> neighbors = neighborList;
            NeighborNodes(current, grid, neighbors);
            int neighborCount = neighbors.Count;
            for(int i=0; i<neighborCount; i++)
            {
                int neighbor = neighbors[i];
                float tentativeGScore = g_score[current] + Heuristic(grid, current, neighbor);

                // A closed tile is reopened only if this route is cheaper than the one it was
                // closed with.
                if(tentativeGScore >= g_score[neighbor] && closedSet[neighbor] == 1)
                {
                    // This path is already been assigned - pathes directly going towards the target
                    // will have been already assigned and not need to be used again unless going around a wall.
                    continue;
                }

                bool inOpenSetAlready = openSet[neighbor] == 1;

                // A tile not yet open is always taken, because g_score was reset to 0 and a real
                // cost could not beat it.
                if(tentativeGScore < g_score[neighbor] || !inOpenSetAlready)
                {
                    cameFrom[neighbor] = current;
                    g_score[neighbor] = tentativeGScore;
                    f_score[neighbor] = g_score[neighbor] + Heuristic(neighbor, goal);

                    if(inOpenSetAlready)
                    {
                        // The tile is removed first so its new, lower f_score can be inserted at
                        // the right place.
                        sortedOpenSet.Remove(neighbor);
                    }
                    {
                        {
                            int idx = 0;
                            for(;idx<sortedOpenSet.Count; idx++)
                            {
                                // Strict > places the tile after entries with an equal f_score, so
                                // earlier entries are expanded first on ties.
                                if(f_score[sortedOpenSet[idx]] > f_score[neighbor])
                                {
                                    break;
                                }
                            }
                            sortedOpenSet.Insert(idx, neighbor);
                            openSet[neighbor] = 1;
                        }
                    }
                }
            }

            // With MaxIterations = 200, the search stops on the 201st expansion. A partial path
            // ends at the open tile with the lowest f_score.
            if(++iterations > MaxIterations)
            {
                if(allowPartialPaths && sortedOpenSet != null && sortedOpenSet.Count>0)
                {
                    return ReconstructPath(sortedOpenSet[0]); // Closest point to target
                }
                return null;
            }
        }

        return null;
    }

    private static List<Waypoint> FindWaypoints(DEObject_Structure[] grid, int start, int goal, bool allowWalls, bool allowPartialPaths, bool allowDiagonal)
    {
        List<Waypoint> waypoints = null;

        AStarSolver solver = Get();
        List<int> tilePath = solver.FindPath(grid, start, goal, allowWalls, allowPartialPaths, allowDiagonal);

        if(tilePath != null)
        {
            // Start is not included
            waypoints = new List<Waypoint>();
            // Index 0 is the start tile, so the list is empty when start equals goal.
            for(int i=1; i<tilePath.Count; i++)
            {
                waypoints.Add(new Waypoint(tilePath[i]));
            }
        }
        // Must run on every path out of this method, or the next Get logs the allocation error.
        Release(solver);

        return waypoints;
    }

    public static List<Waypoint> FindWaypoints(DEObject_Structure[] grid, Vector2 start, Vector2 goal, bool allowWalls, bool allowPartialPaths, bool addGoalIfFullPathFound, bool allowDiagonal)
    {
        int from_index = Map.PositionToTileIndex(start);
        int to_index = Map.PositionToTileIndex(goal);
        List<Waypoint> wayPoints = FindWaypoints(grid, from_index, to_index, allowWalls, allowPartialPaths, allowDiagonal);

        if(wayPoints != null)
        {
            if(addGoalIfFullPathFound)
            {
                // The goal position is appended only when the path ends within distance 2 of it,
                // counting the start when no tiles were returned.
                if((wayPoints.Count == 0 && ArePositionsAdjacent(start, goal)) ||
                   (wayPoints.Count > 0 && ArePositionsAdjacent(wayPoints[wayPoints.Count-1].GetPosition(), goal)))
                {
                    wayPoints.Add(new Waypoint(goal));
                }
            }

            // An empty result is returned as null, so callers test only for null.
            if(wayPoints.Count == 0)
            {
                wayPoints = null;
            }
        }

        return wayPoints;
    }

    public static bool ArePositionsAdjacent(Vector2 a, Vector2 b)
    {
        // Compares squared distance with 4, which means a distance under 2: (0,0) and (1,1) give 2
        // and are adjacent, while (0,0) and (2,0) give exactly 4 and are not.
        return (a - b).sqrMagnitude < 4f;
    }
    
    public static List<Waypoint> FindWaypoints_Attack(DEObject_Structure[] navigationGrid, Vector2 start, Vector2 goal, bool forceDestinationIfNoPathPossible, bool allowPartialPathsOnFirstSearch, bool allowDiagonal)
    {
        // Find path without walls first
        List<Waypoint> wayPoints = FindWaypoints(navigationGrid, start, goal, false, allowPartialPathsOnFirstSearch, true, allowDiagonal);

        if(wayPoints == null)
        {
            // The second search allows walls at 1.5 times the cost and always accepts a partial
            // path.
            wayPoints = FindWaypoints(navigationGrid, start, goal, true, true, true, allowDiagonal);
        }

        if(forceDestinationIfNoPathPossible)
        {
            // Add final goal if it's not there
            if(wayPoints == null)
            {
                wayPoints = new List<Waypoint>();
            }
            // The goal is added when the list is empty or its last waypoint is more than 1 unit
            // away.
            if(wayPoints.Count == 0 || (wayPoints[wayPoints.Count-1].GetPosition() - goal).sqrMagnitude > 1f)
            {
                wayPoints.Add(new Waypoint(goal));
            }
        }

        return wayPoints;
    }

    /// <summary>
    /// Tries to drop the middle of the last three waypoints by stepping in 0.3 units from the
    /// third-last to the last waypoint. If every sampled tile is empty or is targetObject, the
    /// middle point goes and the next triple is tried. It stops at the first blocked sample.
    /// </summary>
    public static void RemoveUnnecessaryWaypoints(DEObject_Structure[] navigationGrid, List<Waypoint> wayPoints, DEObject targetObject)
    {
        while(wayPoints.Count > 2)
        {
            float stepSize = 0.3f;

            Vector2 start = wayPoints[wayPoints.Count-3].GetPosition();
            Vector2 end = wayPoints[wayPoints.Count-1].GetPosition();

            Vector2 d = end - start;

            float dist = d.magnitude;
            if(dist>0.001f)
            {
                d = DEMath.MakeLength(d, stepSize);
            }

            // For a distance of 2, samples are taken at 0.3, 0.6 and so on up to 1.8, which is six
            // tiles, while the remainder of 0.2 is left unchecked.
            while(dist > stepSize)
            {
                start += d;                
                dist -= stepSize;

                int gridIndex = ((int)start.y) * 50 + ((int)start.x);
                if(navigationGrid[gridIndex] != null && navigationGrid[gridIndex] != targetObject)
                {
                    // Cannot remove
                    return;
                }
            }

            wayPoints.RemoveAt(wayPoints.Count-2);
        }
    }

    public static void DebugRenderPath(DEGameState gameState, List<Waypoint> wayPoints)
    {
        for(int i=0; i<wayPoints.Count; i++)
        {
            Waypoint wp = wayPoints[i];
            // Occupied waypoints are drawn red, and the last waypoint is drawn blue over either
            // colour, all at half opacity.
            Color color = Priralin.UIColor.green;
            if(wp.ObjectAt(gameState)!=null)
            {
                color = Color.red;
            }
            if(i == wayPoints.Count - 1)
            {
                color = Color.blue;
            }
            color.a = 0.5f;
            DebugRender.DrawTile(wp.GetPosition(), color);
        }
    }

}
