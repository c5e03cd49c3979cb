/*
 * Generates or restores the track's side walls. A build marks the free cells next to each occupied
 * cell of the detailed occupation grids and reduces those cells to sample points. It then links
 * nearby points into a graph, prunes and merges nodes, and walks the graph into polylines. Each
 * polyline is simplified with Douglas–Peucker, and one wall is spawned per segment under the
 * track's wall container and recorded in wallsData. Saved wall data skips all of this and is
 * instantiated directly. The static grids and container are shared between steps, so CreateWalls
 * or UpdateSkin sets wallContainer before any wall is created, and ClearJunkData releases the
 * grids and list afterwards.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using GameDevUtils;
using DG.Tweening;
using static LayerManager;
using Unity.Profiling;

internal static partial class TrackWallsManager {
    /// <summary>
    /// Used twice: as the Douglas–Peucker tolerance, and as the squared distance under which a
    /// line's first and last nodes count as one point, which closes the line.
    /// </summary>
    private const float DOUGLAS_TOLERANCE = 1f;
    /// <summary>
    /// Squared grid distance, so any two nodes closer than 4 cells connect.
    /// </summary>
    private const float CONNECTION_RANGE = 16f;
    /// <summary>
    /// Squared distance for pairs where both nodes are origin 1, so such pairs still connect up to
    /// about 10.6 cells apart.
    /// </summary>
    private const float CONNECTION_RANGE_NORMAL_ONLY = 112f;
    /// <summary>
    /// Minimum number of nodes a walked line needs to become walls.
    /// </summary>
    private const float LINE_MINIMUM_LENGHT = 4f;
    /// <summary>
    /// Walls created during a build, filled by BuildLineWalls; BuildWalls must create the list
    /// first.
    /// </summary>
    internal static List<TrackWallData> wallsData;
    private static Transform wallContainer;
    /// <summary>
    /// Border grids for the two occupation grids: true marks a free cell next to an occupied one.
    /// </summary>
    private static bool[,] walls;
    private static bool[,] walls2;

    //Used to update current skin in edit mode
    internal static void UpdateSkin(TrackBehaviour track) {
        // Prefabs are cleared and reloaded so the saved walls are instantiated again with the
        // current skin's prefabs instead of being regenerated.
        TrackWallFactory.ClearPrefabs();
        wallContainer = track.wallsContainer;
        wallContainer.ClearChildrens();
        TrackWallFactory.LoadWallPrefabs();
        LoadWalls(track.entity.contents.walls);
        ApplyBatch(track.wallsContainer);
    }

    internal static void ClearJunkData() {
        walls = null;
        walls2 = null;
        wallsData = null;
        TrackWallFactory.ClearPrefabs();
    }

    /// <summary>
    /// Regenerates walls when the debugger forces it or the entity has no computed walls, otherwise
    /// instantiates the saved list; in both cases the container is emptied and activated first.
    /// </summary>
    internal static void CreateWalls(TrackBehaviour track) {
        DebugTimer timer = new DebugTimer("CreateWalls");
        TrackWallFactory.LoadWallPrefabs();
        wallContainer = track.wallsContainer;
        wallContainer.ClearChildrens();
        wallContainer.gameObject.SetActive(true);

        if (wallContainer.childCount > 0) {
            return;
        }

        if (TrackBuildBehaviourDebugger.ForceToBuildWalls || !track.entity.IsWallsComputed) {
            BuildWalls(track);
        } else {
            LoadWalls(track.entity.contents.walls);
        }

        ApplyBatch(track.wallsContainer);
        timer.Dispose();
    }
    /// <summary>
    /// The parameter shadows the static wallsData, so loading saved walls never adds to the built
    /// list; wallContainer must already be set by the caller.
    /// </summary>
    private static void LoadWalls(List<TrackWallData> wallsData) {
        foreach (var wall in wallsData) {
            TrackWallFactory.CreateWall(wall, wallContainer);
        }
        Debug.Log("WallsLoaded");
    }


    private static void BuildWalls(TrackBehaviour track) {
        // A fresh list means only walls from this build are recorded; a draft track edited in the
        // builder is then flagged so the new walls get saved.
        wallsData = new List<TrackWallData>();
        PopulateWalls();
        Build();

        if (track.entity.status == (int)TrackStatus.draft && TrackBuilderBehaviour.Instance != null) {
            TrackSaver.IsWallsDirty = true;
        }
    }

    private static void PopulateWalls() {
        // Both wall grids take their size from the first occupation grid, so the second grid is
        // expected to have the same dimensions. Example: a row occ = [F,T,T,F] yields walls =
        // [T,F,F,T], the free cells on either side.
        bool[,] occ = TrackOccupation.occupationDetailedBolded;
        bool[,] occ2 = TrackOccupation.occupationDetailedBolded2;
        
        var width1 = occ.GetLength(0);
        var height1 = occ.GetLength(1);

        walls = new bool[width1, height1];
        walls2 = new bool[width1, height1];

        for (int x = 0; x < width1; x++) {
            for (int z = 0; z < height1; z++) {
                if (occ[x, z]) {
                    CheckOccupation(occ, walls, x, z);
                }
                if (occ2[x, z]) {
                    CheckOccupation(occ2, walls2, x, z);
                }
            }
        }
    }

    /// <summary>
    /// Marks each in-bounds four-neighbour of (x, z) that is free in occ; diagonals are not marked,
    /// and the bounds checks keep edge cells from indexing outside the grid.
    /// </summary>
    private static void CheckOccupation(bool[,] occ, bool[,] wall, int x, int z) {
        if (x - 1 >= 0 && !occ[x - 1, z]) {
            wall[x - 1, z] = true;
        }
        if (x + 1 < occ.GetLength(0) && !occ[x + 1, z]) {
            wall[x + 1, z] = true;
        }
        if (z - 1 >= 0 && !occ[x, z - 1]) {
            wall[x, z - 1] = true;
        }
        if (z + 1 < occ.GetLength(1) && !occ[x, z + 1]) {
            wall[x, z + 1] = true;
        }
    }

    private static void Build() {
        // Debug only: spawns marker tiles for occupied cells and for border cells, with the border
        // set raised one unit.
        if (TrackBuildBehaviourDebugger.ShowWallsNodes) {
            TrackOccupation.DebugDetailedFullTrackOccupation();
            bool[,] occ = TrackOccupation.occupationDetailedBolded;
            Transform parent = new GameObject("occupationDetailedBolded").transform;
            for (int x = 0; x < occ.GetLength(0); x++) {
                for (int z = 0; z < occ.GetLength(1); z++) {
                    if (occ[x, z]) {
                        TrackWallFactory.BuildTier(parent, new Vector2(x, z), false, 0);
                    }
                }
            }
            parent = new GameObject("walls").transform;
            for (int x = 0; x < walls.GetLength(0); x++) {
                for (int z = 0; z < walls.GetLength(1); z++) {
                    if (walls[x, z]) {
                        TrackWallFactory.BuildTier(parent, new Vector2(x, z), false, 4);
                    }
                }
            }
            parent.position = new Vector3(0, 1, 0);
        }

        // Each border grid is reduced to averaged sample points in grid coordinates.
        VectorXZf[] points1 = WallGridToPointsConverter.WallOccupationToPoints(walls);
        VectorXZf[] points2 = WallGridToPointsConverter.WallOccupationToPoints(walls2);

        if (TrackBuildBehaviourDebugger.ShowWallsPoints) {
            Transform parent = new GameObject("points1").transform;
            for (int i = 0; i < points1.Length; i++) {
                TrackWallFactory.BuildTier(parent, (Vector2)points1[i], false, 4).name = "Cube" + i;
            }
            parent = new GameObject("points2").transform;
            for (int i = 0; i < points2.Length; i++) 
            {
                TrackWallFactory.BuildTier(parent, (Vector2)points2[i], false, 5).name = "Cube" + i;
            }
            parent.position = new Vector3(0, 1, 0);
        }

        // With points2 null, MergePoints2 returns right after making origin-1 nodes from points1,
        // so only the first grid feeds the graph.
        points2 = null;
        // Order matters: nodes need connections before corners and close pairs can be pruned, and
        // pruning finishes before lines are walked.
        List<WallNode> nodes = MergePoints2(points1, points2);
        ConnectPoints(nodes);
        RemoveCorners(nodes);
        MergeNodes(nodes);

        if (TrackBuildBehaviourDebugger.ShowWallsPoints) {
            Transform parent = new GameObject("RemoveCorners").transform;
            for (int i = 0; i < nodes.Count; i++) {
                TrackWallFactory.BuildTier(parent, (Vector2)nodes[i].pos, false, 3).name = "Cube" + i;
            }
            parent.position = new Vector3(0, 2, 0);
        }

        List<List<WallNode>> lines = CreateWallLines(nodes);
        BuildWallByPoints(lines);
    }

    private static List<WallNode> MergePoints2(VectorXZf[] points1, VectorXZf[] points2) {
        // Turns points1 into origin-1 nodes. Each point of points2 is then dropped if its squared
        // distance to some node is under 0.15, queued on the first node in list order within
        // squared distance 1, or else added as a new origin-2 node.
        int minDist = 1;
        int minDistSq = minDist * minDist;
        float tolerance = 0.15f; // designer error tolerance;
        List<WallNode> nodes = new List<WallNode>();

        foreach (VectorXZf pos in points1) {
            nodes.Add(new WallNode(pos, 1));
        }
        if (points2 == null) {
            return nodes;
        }

        List<WallNode> toAdd = new List<WallNode>();
        foreach (VectorXZf pos in points2) {
            bool isCorner = false;
            WallNode closest = null;
            float minDistOne = float.PositiveInfinity;
            foreach (WallNode node in nodes) {
                float dist = VectorXZf.SqrMagnitude(node.pos - pos);
                if (dist < tolerance) {
                    isCorner = true;
                    break;
                }

                if (dist < minDistOne && dist < minDistSq) {
                    closest = node;
                    break;
                }
            }
            if (isCorner) {
                continue;
            }

            if (closest == null) {
                toAdd.Add(new WallNode(pos, 2));
            } else {
                closest.posToMerge.Add(pos);
            }
        }

        // Averaging runs after every point is assigned, so each node moves once; new origin-2
        // nodes are appended only afterwards and so never serve as merge targets.
        foreach (WallNode node in nodes) {
            node.MergePos();
        }

        nodes.AddRange(toAdd);
        return nodes;
    }

    private static void ConnectPoints(List<WallNode> nodes) {
        // Links every pair in range in both directions. Example: nodes at (0,0) and (3,0) have
        // squared distance 9 < 16 and connect; at (0,0) and (8,0), the value 64 connects them only
        // if both are origin 1.
        List<WallNode> del = new List<WallNode>();
        for (int i = 0; i < nodes.Count - 1; i++) {
            for (int j = i + 1; j < nodes.Count; j++) {
                float sqrDif = VectorXZf.SqrMagnitude(nodes[i].pos - nodes[j].pos);

                if (sqrDif < CONNECTION_RANGE 
                || (sqrDif < CONNECTION_RANGE_NORMAL_ONLY && nodes[i].origin == 1 && nodes[j].origin == 1))
                {
                    nodes[i].conn.Add(nodes[j]);
                    nodes[j].conn.Add(nodes[i]);
                    if (TrackBuildBehaviourDebugger.ShowWallsConnections) {
                        Vector3 off2 = new Vector3(0.3125f, 0, 0.3125f);
                        Vector3 pos1 = new Vector3(nodes[i].pos.x * 0.125f, 0, nodes[i].pos.z * 0.125f);
                        Vector3 pos2 = new Vector3(nodes[j].pos.x * 0.125f, 0, nodes[j].pos.z * 0.125f);
                        pos1 = (pos1 - TrackOccupation.worldOccOffset) * 5f;
                        pos2 = (pos2 - TrackOccupation.worldOccOffset) * 5f;

                        pos1 += -new Vector3(1, 0, 1) * 5f * 0.5f + off2;
                        pos2 += -new Vector3(1, 0, 1) * 5f * 0.5f + off2;

                        Debug.DrawLine(pos1, pos2, Color.yellow, 50);
                    }
                }
            }

            // Node i's list is complete here because pairs with lower-index nodes were added on
            // their passes; isolated nodes are removed after the loop so indices stay valid.
            if (nodes[i].conn.Count == 0) {
                del.Add(nodes[i]);
            }
        }
        foreach (WallNode dl in del) {
            nodes.Remove(dl);
        }
    }


    /// <summary>
    /// Angle of (x, y) measured from the +y axis toward +x, in degrees within [0, 360). Example:
    /// (1, 0) gives 90, (0, -1) gives 180, and (-1, 0) gives -90 + 360 = 270.
    /// </summary>
    public static float FindDegree(int x, int y) {
        float value = Mathf.Atan2((float)x, (float)y) / Mathf.PI * 180.0f;
        if (value < 0) value += 360.0f;
        return value;
    }

    /// <summary>
    /// Merge nodes that are close together
    /// </summary>
    private static void MergeNodes(List<WallNode> nodes) {
        // Each node in list order absorbs the connected neighbours closer than 2 cells; they leave
        // both nodes and the queue, and their other neighbours are relinked to the surviving node,
        // which keeps its own position. Example: A(0,0)–B(1,0)–C(5,0) becomes A–C.
        int minDist = 2;
        int sqrMinDist = minDist * minDist;
        List<WallNode> toRemove = new List<WallNode>(nodes);
        while (toRemove.Count != 0) {
            WallNode node = toRemove[0];
            toRemove.RemoveAt(0);

            List<WallNode> toRemove2 = new List<WallNode>();
            foreach (WallNode conn in node.conn) {
                if (VectorXZf.SqrMagnitude(node.pos - conn.pos) < sqrMinDist) {
                    toRemove2.Add(conn);
                }
            }

            if (toRemove2.Count == 0) { // no near nodes
                continue;
            }

            foreach (WallNode conn in toRemove2) {
                toRemove.Remove(conn);
                nodes.Remove(conn);
                node.conn.Remove(conn);

                foreach (WallNode innerConn in conn.conn) {
                    innerConn.conn.Remove(conn);
                    // Skipping node itself and existing links prevents self-loops and duplicate
                    // connections.
                    if (innerConn != node && !node.conn.Contains(innerConn)) {
                        node.conn.Add(innerConn);
                        innerConn.conn.Add(node);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Remove nodes that are corners and that isnt connected to any of the original nodes
    /// </summary>
    private static void RemoveCorners(List<WallNode> nodes) {
        // Origin-1 nodes are always kept. Any other node is detached and removed when it has fewer
        // than two connections, or when its search through non-original nodes reaches fewer than
        // two original ones.
        List<WallNode> removed = new List<WallNode>();
        // Iterates a copy because nodes shrinks inside the loop.
        List<WallNode> toRemove = new List<WallNode>(nodes);
        // A new flag for each search marks visited nodes, so visitFlag never needs resetting
        // between searches.
        int rid = 0;
        foreach (WallNode node in toRemove) {
            if (node.origin == 1) {
                continue;
            }

            if (node.conn.Count < 2) {
                foreach (WallNode conn in node.conn) {
                    conn.conn.Remove(node);
                }
                node.conn.Clear();
                nodes.Remove(node);
                removed.Add(node);
            }

            rid++;
            node.visitFlag = rid;
            if (!HasConnWithOriginalPoints(node, rid)) {
                foreach (WallNode conn in node.conn) {
                    conn.conn.Remove(node);
                }
                node.conn.Clear();
                nodes.Remove(node);
                removed.Add(node);
            }
        }
        if (TrackBuildBehaviourDebugger.ShowWallsPoints) {
            Transform parent2 = new GameObject("removidos").transform;
            for (int i = 0; i < removed.Count; i++) {
                TrackWallFactory.BuildTier(parent2, (Vector2)removed[i].pos, false, 1).name = "Cube" + i;
            }
            parent2.position = new Vector3(0, 7, 0);
        }
    }

    /// <summary>
    /// Check if node has a connection with original walls nodes
    /// </summary>
    private static bool HasConnWithOriginalPoints(WallNode node, int flag) {
        // Breadth-first search that expands only through non-original nodes; original nodes are
        // counted but not expanded, and it returns true on reaching the second one. Example: an
        // origin-2 node linked to two origin-1 nodes gives true, and linked to one gives false.
        bool hasOriginalPoint = false;
        List<WallNode> queue = new List<WallNode>(){ node };
        while (queue.Count > 0) {
            WallNode node2 = queue[0];
            queue.RemoveAt(0);
            node2.visitFlag = flag;
            if (node2.origin != 1) {
                foreach (var conn in node2.conn) {
                    if (conn.visitFlag != flag) {
                        queue.Add(conn);
                    }
                }
            } else {
                if (hasOriginalPoint) {
                    return true;
                }
                hasOriginalPoint = true;
            }
        }
        return false;
    }

    private static List<List<WallNode>> CreateWallLines(List<WallNode> nodes) {
        // Each unexplored node becomes a line's pivot. The forward walk starts toward the up-right
        // diagonal and appends nodes from GetNextNode. It stops at a dead end or after appending
        // an already explored node, so a closed loop ends with the pivot repeated.
        List<List<WallNode>> lines = new List<List<WallNode>>();
        foreach (WallNode n in nodes) {
            if (n.isExplored) {
                continue;
            }
            WallNode node = n;
            List<WallNode> list = new List<WallNode>(){ node };
            n.isExplored = true;
            Vector2 dir = (Vector2.up + Vector2.right).normalized;
            WallNode ended = GetNextNode(node, nodes, dir, list, end: true);
            bool hitPivot = false;
            bool isEnd = false; // reach something alredy explored
            while (ended != null && !isEnd) {
                list.Add(ended);
                if (n == ended) {
                    hitPivot = true;
                }
                if (ended.isExplored) {
                    isEnd = true;
                    break;
                } else {
                    ended.isExplored = true;
                    // The next step aims along the last step's direction, so the walk prefers
                    // going straight.
                    dir = ((Vector2)(ended.pos - node.pos)).normalized;
                    node = ended;
                    ended = GetNextNode(node, nodes, dir, list, end: true);
                }
            }

            //ahead it examine the segment in the other direction;
            if (!hitPivot) {
                // Runs only when the forward walk did not return to the pivot. The first direction
                // points from the second node back through the pivot, and a first hit among the
                // line's first four entries ends the walk at once.
                node = n;
                dir = list.Count > 1 ? ((Vector2)(node.pos - list[1].pos)).normalized : (Vector2.down + Vector2.left).normalized;
                ended = GetNextNode(node, nodes, dir, list, end: false);
            
                isEnd = list.Contains(ended) && list.IndexOf(ended) < 4;
                while (ended != null && !isEnd) {
                    // Inserting at the front keeps the list ordered from the backward end to the
                    // forward end.
                    list.Insert(0, ended);
                    if (ended.isExplored) {
                        isEnd = true;
                        break;
                    } else {
                        ended.isExplored = true;
                        dir = ((Vector2)(ended.pos - node.pos)).normalized;
                        node = ended;
                        ended = GetNextNode(node, nodes, dir, list, end: false);
                    }
                }
            }
            
            if (TrackBuildBehaviourDebugger.ShowWallsLinePoints && list.Count > 1) {
                Transform parent = new GameObject("Line." + lines.Count + "." + list.Count).transform;
                TrackWallFactory.BuildTier(parent, (Vector2)list[0].pos, false, 1).name = "First";
                TrackWallFactory.BuildTier(parent, (Vector2)n.pos, false, 2).name = "Pivot";
                TrackWallFactory.BuildTier(parent, (Vector2)list[list.Count - 1].pos, false, 3).name = "Last";
            }

            // Repeats until neither end overlaps track, since each call trims at most one node per
            // end.
            while(VerifyEndings(list)) {} // if some extrem point is point is touching the track

            if (list.Count < LINE_MINIMUM_LENGHT) { // disconsider small lines
                continue;
            }

            lines.Add(list);
        }
        return lines;
    }

    private static void BuildWallByPoints(List<List<WallNode>> lines) {
        // Example: ends at (0,0) and (0.5,0.5) have squared distance 0.5 < 1, so the line counts
        // as closed; the duplicate end is dropped before simplifying, and the first point is
        // appended afterwards so the last segment returns to the start.
        foreach (var line in lines) {
            bool isClosed = false;
            float diff = ((Vector2)(line[0].pos - line[line.Count - 1].pos)).sqrMagnitude;
            if (diff < DOUGLAS_TOLERANCE) {
                isClosed = true;
                line.RemoveAt(line.Count - 1);
            }

            List<Vector2> r1 = new List<Vector2>();
            foreach (var node in line) {
                r1.Add((Vector2)node.pos);
            }

            List<Vector2> reduced = DouglasPeuckerAlgorithm.DouglasPeuckerReduction(r1, DOUGLAS_TOLERANCE);
            if (isClosed) {
                reduced.Add((Vector2)line[0].pos);
            }

            BuildLineWalls(reduced);
        }
    }

    /// <summary>
    /// Gets the closest valid node on or not on line
    /// </summary>
    private static WallNode GetNextNode(WallNode node, List<WallNode> nodes, Vector2 tendence, List<WallNode> line, bool end) {
        // Scores each connection by squared distance to a point 3.5 cells ahead along tendence and
        // keeps the lowest. Nodes already in line count only when CanAutoconnect allows.
        // Candidates scoring over 3 are rejected if a box cast between the two nodes hits track.
        // Example: from (0,0) heading (1,0), (4,0) scores 0.25 and beats (0,4) at 28.25.
        WallNode closest = null;
        float min = float.PositiveInfinity;
        bool unexplored = node.conn.Any(c => !c.isExplored);
        Vector2 tendencePoint = (Vector2)node.pos + tendence * 3.5f;
        foreach (WallNode conn in node.conn) {
            if (!conn.isExplored) {
                unexplored = true;
            }

            float dist = (tendencePoint - (Vector2)conn.pos).sqrMagnitude;
            int indexOf = line.IndexOf(conn);
            bool onLine = indexOf != -1;
            bool canAutoConnect = onLine && CanAutoconnect(line, indexOf, end);

            // Explored nodes stay eligible only when no unexplored ones remain, which is how the
            // caller's walk reaches an explored node and ends.
            if (conn.isExplored && unexplored) {
                continue;
            }
            if (dist >= min) {
                continue;
            }
            if (onLine && !canAutoConnect) {
                continue;
            }
            // The value tested is the distance to the aim point, not the distance between the two
            // nodes.
            if (dist > 3f && CheckTrackBetween((Vector2)node.pos, (Vector2)conn.pos)) {
                continue;
            }

            closest = conn;
            min = dist;
        }

        if (closest != null && TrackBuildBehaviourDebugger.ShowWallsConnections) {
            Vector3 off2 = new Vector3(0.3125f, 0, 0.3125f);
            Vector3 pos1 = new Vector3(node.pos.x * 0.125f, 0, node.pos.z * 0.125f);
            Vector3 pos2 = new Vector3(closest.pos.x * 0.125f, 0, closest.pos.z * 0.125f);
            Vector3 pos3 = new Vector3(tendencePoint.x * 0.125f, 0, tendencePoint.y * 0.125f);
            pos1 = (pos1 - TrackOccupation.worldOccOffset) * 5f;
            pos2 = (pos2 - TrackOccupation.worldOccOffset) * 5f;
            pos3 = (pos3 - TrackOccupation.worldOccOffset) * 5f;

            pos1 += -new Vector3(1, 0, 1) * 5f * 0.5f + off2;
            pos2 += -new Vector3(1, 0, 1) * 5f * 0.5f + off2;
            pos3 += -new Vector3(1, 0, 1) * 5f * 0.5f + off2;

            Debug.DrawLine(pos1+ Vector3.up * 1, pos2+ Vector3.up * 1, Color.green, 50);
            Debug.DrawLine(pos1+ Vector3.up * 2, pos3+ Vector3.up * 2, Color.blue, 50);
        }

        return closest;
    }

    private static bool CheckTrackBetween(Vector2 from, Vector2 to) {
        // Converts both grid points to world space the same way BuildLineWalls does, then
        // box-casts a box of half-extent 0.2 along the segment against TrackMask; true means track
        // lies between them.
        Vector3 off2 = new Vector3(0.3125f, 0, 0.3125f);
        Vector3 pos1 = new Vector3(from.x * 0.125f, 0, from.y * 0.125f);
        Vector3 pos2 = new Vector3(to.x * 0.125f, 0, to.y * 0.125f);
        pos1 = (pos1 - TrackOccupation.worldOccOffset) * 5f;
        pos2 = (pos2 - TrackOccupation.worldOccOffset) * 5f;

        pos1 += -new Vector3(1, 0, 1) * 5f * 0.5f + off2;
        pos2 += -new Vector3(1, 0, 1) * 5f * 0.5f + off2;
        Vector3 dir = pos2 - pos1;
        return Physics.BoxCast(pos1, Vector3.one * 0.2f, dir.normalized, Quaternion.identity, dir.magnitude, TrackMask);
    }

    private static bool CanAutoconnect(List<WallNode> line, int index, bool end) {
        // Example with 10 nodes: growing the tail (end true) allows reconnecting only at indices
        // 0–5, and growing the head only at indices 5–9.
        if (line.Count < 4) // wont reconnect if line is small
            return false;
        if (end && index > line.Count - 5)
            return false;
        if (!end && index < 5)
            return false;

        return true;
    }

    /// <summary>
    /// eventually someone builds walls in the first or last tile, in this case 
    /// remove those points to not stay through the track
    /// </summary>
    private static bool VerifyEndings(List<WallNode> points) {
        // Tests a box of half-extent 1 at each end's world position against TrackMask and removes
        // each end that overlaps; returns true if anything was removed so the caller repeats.
        // Lists shorter than two are left as they are.
        bool touch = false;
        Vector3 size = Vector3.one;
        if (points.Count < 2) {
            return false;
        }

        Vector3 off2 = new Vector3(0.3125f, 0, 0.3125f);
        Vector3 pos1 = new Vector3(points[0].pos.x * 0.125f, 0, points[0].pos.z * 0.125f);
        pos1 = (pos1 - TrackOccupation.worldOccOffset) * 5f;
        pos1 += -new Vector3(1, 0, 1) * 5f * 0.5f + off2;
        if (Physics.CheckBox(pos1, size, Quaternion.identity, TrackMask)) {
            points.RemoveAt(0);
            touch = true;
        }

        Vector3 pos2 = new Vector3(points[points.Count - 1].pos.x * 0.125f, 0, points[points.Count - 1].pos.z * 0.125f);
        pos2 = (pos2 - TrackOccupation.worldOccOffset) * 5f;
        pos2 += -new Vector3(1, 0, 1) * 5f * 0.5f + off2;
        if (Physics.CheckBox(pos2, size, Quaternion.identity, TrackMask)) {
            points.RemoveAt(points.Count - 1);
            touch = true;
        }

        return touch;
    }

    private static void BuildLineWalls(List<Vector2> points) {
        Vector3 off2 = new Vector3(0.3125f, 0, 0.3125f);

        // One wall per consecutive pair; since i stops before the last index, the modulo never
        // wraps, and closed lines rely on their appended first point.
        int count = points.Count - 1;
        for (int i = 0; i < count; i++) {
            Vector2 p1 = points[i];
            Vector2 p2 = points[(i + 1) % points.Count];
            // Grid to world: scale by 0.125, subtract worldOccOffset, scale by 5, then shift x and
            // z by -2.5 + 0.3125. Example with a zero offset: grid (8, 8) maps to (2.8125, 0,
            // 2.8125).
            Vector3 pos1 = new Vector3(p1.x * 0.125f, 0, p1.y * 0.125f);
            Vector3 pos2 = new Vector3(p2.x * 0.125f, 0, p2.y * 0.125f);
            pos1 = (pos1 - TrackOccupation.worldOccOffset) * 5f;
            pos2 = (pos2 - TrackOccupation.worldOccOffset) * 5f;

            pos1 += -new Vector3(1, 0, 1) * 5f * 0.5f + off2;
            pos2 += -new Vector3(1, 0, 1) * 5f * 0.5f + off2;

            var wallData = TrackWallFactory.CreateWall(pos1, pos2, wallContainer);
            // Only non-null results are recorded in wallsData.
            if (wallData != null) {
                wallsData.Add(wallData);
            }
        }
    }

}
