/*
 * Reduces a boolean wall grid to sample points. The detailed occupation bounds are scanned in
 * steps of four. At each step, a 4×4 patch of cells from offset -1 to 2 is sampled, and if any
 * cell is occupied, the step's anchor plus the mean offset of the occupied cells is emitted.
 * Nearby points are then clustered and averaged by up to two merge passes.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

internal class WallGridToPointsConverter {
    private const int GROUP_SIZE = 4; // 16 points
    /// <summary>
    /// Points closer than 2 cells to a cluster's first point merge into that cluster.
    /// </summary>
    private const float MERGE_RANGE = GROUP_SIZE / 2f;

    internal static VectorXZf[] WallOccupationToPoints(bool[,] walls) {
        List<VectorXZf> points = new List<VectorXZf>();
        int minX = TrackOccupation.occDetMinX;
        // Upper bounds are widened by one group so that the last patch starts at or beyond the max
        // bound.
        int maxX = TrackOccupation.occDetMaxX + GROUP_SIZE;
        int minZ = TrackOccupation.occDetMinZ;
        int maxZ = TrackOccupation.occDetMaxZ + GROUP_SIZE;

        VectorXZ[] coords = new VectorXZ[] { // 16 tiles
            new VectorXZ(-1, -1), new VectorXZ( 0, -1), new VectorXZ( 1, -1), new VectorXZ(2, -1),
            new VectorXZ(-1,  0), new VectorXZ( 0,  0), new VectorXZ( 1,  0), new VectorXZ(2,  0),
            new VectorXZ(-1,  1), new VectorXZ( 0,  1), new VectorXZ( 1,  1), new VectorXZ(2,  1),
            new VectorXZ(-1,  2), new VectorXZ( 0,  2), new VectorXZ( 1,  2), new VectorXZ(2,  2)
        };

        for (int x = minX; x < maxX; x += GROUP_SIZE) {
            for (int z = minZ; z < maxZ; z += GROUP_SIZE) {
                int tiles = 0;
                VectorXZf cogOffset = new VectorXZf(0, 0);
                foreach (var tile in coords) {
                    if (TrackOccupation.IsOccupied(walls, x + tile.x, z + tile.z)) {
                        tiles++;
                        cogOffset += new VectorXZf(tile.x, tile.z);
                    }
                }

                // Example: occupied offsets (0,0), (1,0) and (2,0) sum to (3,0); divided by 3, the
                // point is (x + 1, z).
                if (tiles != 0) {
                    VectorXZf center = new VectorXZf(x, z);
                    points.Add(center + (cogOffset / tiles));
                }
            }
        }

        VectorXZf[] p = ReducePoints(points);
        
        return p;
    }

    /// <summary>
    /// Collects the centre of each fully occupied 2×2 block and spawns a debug tile for it under a
    /// new object. It then clears those cells in walls so later blocks cannot reuse them.
    /// </summary>
    private static VectorXZf[] Prossess2x2FullOcc(bool[,] walls, int minX, int maxX, int minZ, int maxZ) {
        List<VectorXZf> points = new List<VectorXZf>();
        VectorXZ[] coords = new VectorXZ[] {
            new VectorXZ( 0, 0), new VectorXZ( 1,  0),
            new VectorXZ( 0, 1), new VectorXZ( 1,  1)
        };
        GameObject parent = new GameObject("teste");
        for (int x = minX; x < maxX - 1; x += 1) {
            for (int z = minZ; z < maxZ - 1; z += 1) {
                if (IsAFullRange(walls, x, z, coords)) {
                   points.Add(new VectorXZf(x + 0.5f, z + 0.5f));
                   TrackWallFactory.BuildTier(parent.transform, new Vector2(x + 0.5f, z + 0.5f), false, 0);
                   foreach (var c in coords) {
                        walls[x + c.x, z + c.z] = false;
                   }
                }
            }
        }

        return points.ToArray();
    }

    private static bool IsAFullRange(bool[,] walls, int x, int z, VectorXZ[] coords) {
        foreach (var coord in coords) {
            if (!TrackOccupation.IsOccupied(walls, x + coord.x, z + coord.z)) {
                return false;
            }
        }
        return true;
    }

    private static VectorXZf[] ReducePoints(List<VectorXZf> v) {
        // Runs at most two merge passes and stops early once a pass leaves the count unchanged.
        int lastPointCount = v.Count;
        List<VectorXZf> reduced = v;
        for (int i = 0; i < 2 ; i++) {
            reduced = MergePoints(reduced);
            if (lastPointCount == reduced.Count) {
                break;
            }
            lastPointCount = reduced.Count;
        }
        return reduced.ToArray();
    }

    private static List<VectorXZf> MergePoints(List<VectorXZf> points) {
        // Greedy clustering: the first remaining point and every point within squared distance
        // under 4 of it are averaged into one and removed, until the input list is empty. Indices
        // are removed from highest to lowest so the earlier ones stay valid. Example: (0,0),
        // (1,0), (5,0) become (0.5,0) and (5,0).
        List<VectorXZf> list = new List<VectorXZf>();
        while(points.Count != 0) {
            if (points.Count == 1) {
                list.Add(points[0]);
                break;
            }
            List<int> indexToRemove = new List<int>(){ 0 };
            VectorXZf mergedSum = points[0];
            for (int i = 1; i < points.Count; i++) {
                if (VectorXZf.SqrMagnitude(points[0] - points[i]) < MERGE_RANGE * MERGE_RANGE) {
                    indexToRemove.Add(i);
                    mergedSum += points[i];
                }
            }
            list.Add(mergedSum / indexToRemove.Count); // merge all
            for (int i = indexToRemove.Count - 1; i >= 0; --i) {
                points.RemoveAt(indexToRemove[i]);
            }
        }
        return list;
    }
	
}
