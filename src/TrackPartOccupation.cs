/*
 * Measures and stores which space a track part takes up on a 5-unit tile grid. ComputeOccupation
 * probes physics colliders over an 11×11×6 block of tiles based at the world origin, or at the
 * safe copy's position. Each tile's eight octants are packed into one byte, and the tiles on the
 * base level also get a finer 8×8 column mask; both grids are written into the entity. The decode
 * helpers rebuild those grids from the entity's compacted strings. The visualisation methods draw
 * set bits as cubes under one debug container, which each run replaces.
 */
using System;
using UnityEngine;

internal static class TrackPartOccupation
{
    private const float TILE_SIZE = 5.0f;
    private const int DETAILED_SIZE = 8;
    internal const int TRACK_PART_MAX_OCCUPATION_RANGE = 5;

    private static Transform debugContainer = null;
    /// <summary>
    /// Each access builds a new zeroed array: 11 tiles in x and y (range 5 either side) by 6 in z,
    /// which only extends to positive z.
    /// </summary>
    internal static byte[,,] localOccSize => new byte[(TRACK_PART_MAX_OCCUPATION_RANGE * 2) + 1, (TRACK_PART_MAX_OCCUPATION_RANGE * 2) + 1, 6];
    /// <summary>
    /// One row of 11×6 tiles, each with 8 bytes of 8 bits, for the detailed mask.
    /// </summary>
    internal static byte[,,] localDetailedOccSize => new byte[(TRACK_PART_MAX_OCCUPATION_RANGE * 2) + 1, 6, DETAILED_SIZE];
    internal static Vector3 localOccOffset => new Vector3(1, 1, 0) * TILE_SIZE;

    /// <summary>
    /// With safe set, a copy of the part at (1000,1000,1000) is probed instead of the original, and
    /// every probe centre is shifted by the same amount.
    /// </summary>
    internal static void ComputeOccupation(TrackPart part, bool safe = false)
    {
        Vector3 testOffset = Vector3.zero;
        GameObject testObject = null, startlineObject = null;
        if (safe)
        {
            testOffset = Vector3.one * 1000f;
            testObject = GameObject.Instantiate(part.gameObject, testOffset, Quaternion.identity);
        }
        // Start-line parts get a duplicate stacked one tile above, so its colliders count towards
        // the occupation; it is destroyed once probing ends.
        if (part.Entity.isStartline)
        {
            startlineObject = GameObject.Instantiate(part.gameObject);
            startlineObject.transform.SetParent(safe ? testObject.transform : part.gameObject.transform);
            startlineObject.transform.localPosition = TILE_SIZE * Vector3.up;
        }

        float halfOffset = TILE_SIZE * TRACK_PART_MAX_OCCUPATION_RANGE;
        byte[,,] simple = localOccSize;
        byte[,,] detailed = localDetailedOccSize;
        int occCount = 0;
        // x and y run from -25 to +25 and z from 0 to 25 in tile steps; for example, index (0,5,2)
        // probes offset (-25,0,10).
        for (float x = -halfOffset, x_i = 0; x_i < simple.GetLength(0); x += TILE_SIZE, x_i++)
        {
            for (float y = -halfOffset, y_i = 0; y_i < simple.GetLength(1); y += TILE_SIZE, y_i++)
            {
                float z = 0;
                for (int z_i = 0; (z_i < simple.GetLength(2)); z += TILE_SIZE, z_i++)
                {
                    byte simpleTile = VerifyCollision(testOffset + new Vector3(x, y, z));
                    simple[(int)x_i, (int)y_i, z_i] = simpleTile;
                    if (simpleTile != 0)
                        occCount++;
                    // Only the middle row, y_i 5 at height 0, gets the detailed mask; empty tiles
                    // store eight zero bytes without probing.
                    if (y_i == TRACK_PART_MAX_OCCUPATION_RANGE)
                    {
                        byte[] detailedTile = (simpleTile == 0) ? new byte[DETAILED_SIZE] : VerifyCollisionDetailed(testOffset + new Vector3(x, y, z));
                        for (int n = 0; n < DETAILED_SIZE; n++)
                        {
                            detailed[(int)x_i, z_i, n] = detailedTile[n];
                        }
                    }
                }

            }
        }

        Debug.Log("Tiles occupated: " + occCount);
        // Assigning through the properties also rewrites the compacted strings on the entity.
        part.Entity.OccupationArray = simple;
        part.Entity.DetailedOccupationArray = detailed;

        if (startlineObject != null) GameObject.DestroyImmediate(startlineObject);
        if (testObject != null) GameObject.DestroyImmediate(testObject);
    }
    /// <summary>
    /// Returns 0 when a slightly shrunk tile-sized box hits nothing on the track mask. Otherwise it
    /// tests each 2.5-unit octant and sets one bit per colliding octant.
    /// </summary>
    private static byte VerifyCollision(Vector3 center)
    {
        byte value = 0;
        float halfSizeXYZ = TILE_SIZE * 0.5f;
        Vector3 halfSize = 0.96f * halfSizeXYZ * Vector3.one;
        Collider[] colls = Physics.OverlapBox(center, halfSize, Quaternion.identity, LayerManager.TrackMask);
        if (colls == null || colls.Length == 0) return value;
        float offsetXYZ = halfSizeXYZ * 0.5f;
        Vector3 offset = offsetXYZ * Vector3.one;
        Vector3 testOffset = center - offset;
        // def doubles per octant with z changing fastest, so the bit index is 4x + 2y + z over
        // low/high halves; the octant at high x, low y, high z sets bit 5, value 32.
        byte def = 1;
        for (float x_i = 0; x_i < TILE_SIZE; x_i += TILE_SIZE * 0.5f)
        {
            for (float y_i = 0; y_i < TILE_SIZE; y_i += TILE_SIZE * 0.5f)
            {
                for (float z_i = 0; z_i < TILE_SIZE; z_i += TILE_SIZE * 0.5f)
                {
                    Collider[] itmColls = Physics.OverlapBox(new Vector3(testOffset.x + x_i, testOffset.y + y_i, testOffset.z + z_i), offset, Quaternion.identity, LayerManager.OccupationTestMask);
                    if (OccupationBase.IsColliding(itmColls))
                    {
                        value += def;
                    }
                    def += def;
                }
            }
        }
        return value;

    }
    /// <summary>
    /// Splits the tile into 8×8 columns of 0.625 units, each 5 units tall around the centre; byte i
    /// holds column row i along x, and bit j the column at step j along z.
    /// </summary>
    private static byte[] VerifyCollisionDetailed(Vector3 center)
    {
        byte[] result = new byte[DETAILED_SIZE];
        int blockCount = 0;
        float blockSide = TILE_SIZE / DETAILED_SIZE;
        Vector3 halfSize = new Vector3(blockSide * 0.5f, 2.5f, blockSide * 0.5f);
        // Moves back 3.5 column widths (2.1875) on x and z, so the first probe sits at the centre
        // of the corner column.
        Vector3 testOffset = center - new Vector3(1, 0, 1) * (blockSide * 0.5f) * (DETAILED_SIZE - 1);
        // 0.625 and its multiples up to 5 are exact in binary floating point, so both loops run
        // exactly eight times.
        for (float x_i = 0; x_i < TILE_SIZE; x_i += blockSide)
        {
            byte def = 1;
            for (float y_i = 0; y_i < TILE_SIZE; y_i += blockSide)
            {
                Collider[] itmColliders = Physics.OverlapBox(new Vector3(testOffset.x + x_i, testOffset.y, testOffset.z + y_i), halfSize, Quaternion.identity, LayerManager.OccupationTestMask);
                if (OccupationBase.IsColliding(itmColliders))
                {
                    result[blockCount] += def;
                }
                def += def;
            }
            blockCount++;
        }
        return result;
    }


    /// <summary>
    /// Reads bytes with x slowest and z fastest, so the compacted data must follow that order. An
    /// empty decode gives null, and fewer than 726 bytes throws IndexOutOfRangeException.
    /// </summary>
    internal static byte[,,] GetOccupationArray(string compact)
    {
        byte[] ocupCompact = Convert.FromBase64String(compact);
        if (ocupCompact == null || ocupCompact.Length == 0) return null;
        byte[,,] ocupation = localOccSize;
        int count = 0;
        for (int x = 0; x < ocupation.GetLength(0); x++)
            for (int y = 0; y < ocupation.GetLength(1); y++)
                for (int z = 0; z < ocupation.GetLength(2); z++)
                    ocupation[x, y, z] = ocupCompact[count++];
        return ocupation;
    }
    /// <summary>
    /// The detailed grid uses the same layout and needs 528 bytes.
    /// </summary>
    internal static byte[,,] GetOccupationDetailed(string compact)
    {
        byte[] detlCompact = Convert.FromBase64String(compact);
        if (detlCompact == null || detlCompact.Length == 0) return null;
        byte[,,] detailed = localDetailedOccSize;
        int count = 0;
        for (int x = 0; x < detailed.GetLength(0); x++)
            for (int y = 0; y < detailed.GetLength(1); y++)
                for (int z = 0; z < DETAILED_SIZE; z++)
                    detailed[x, y, z] = detlCompact[count++];
        return detailed;
    }

    /// <summary>
    /// Draws one 2.5-unit cube per set octant bit, offset from its tile position by the octant
    /// vector times 1.25, a quarter tile.
    /// </summary>
    internal static void VisulizeTrackPartTilesOccupation(TrackPart trackPart)
    {
        ClearDebug(trackPart.transform.position);
        byte[,,] occArray = trackPart.Entity.OccupationArray;
        if (occArray == null || occArray.Length == 0) return;
        for (int x = 0; x < occArray.GetLength(0); x++)
        {
            for (int y = 0; y < occArray.GetLength(1); y++)
            {
                for (int z = 0; z < occArray.GetLength(2); z++)
                {
                    if (occArray[x, y, z] != 0)
                    {
                        for (int i = 0; i < DETAILED_SIZE; i++)
                        {
                            if (OccupationBase.ByteContainBit(occArray[x, y, z], i))
                            {
                                Vector3 pos = trackPart.transform.position;
                                pos += (LocalArrToLocalPos(x, y, z) + OccupationBase.OccByteToVector((byte)(1 << i)) * TILE_SIZE / 4.0f);
                                CreatePartialDebugBox(pos, debugContainer);
                            }
                        }
                    }
                }
            }
        }

    }
    /// <summary>
    /// Rebuilds column positions on the middle row: the byte index steps along x and the bit along
    /// z, in 0.625-unit steps, mirroring the probe layout.
    /// </summary>
    internal static void VisulizeTrackPartDetailedOccupation(TrackPart trackPart)
    {
        ClearDebug(trackPart.transform.position);
        byte[,,] occArray = trackPart.Entity.DetailedOccupationArray;
        if (occArray == null || occArray.Length == 0) return;
        float sizeDetail = TILE_SIZE / DETAILED_SIZE;
        Vector3 occDisplacement = new Vector3(1, 0, 1) * (sizeDetail * 0.5f) * (DETAILED_SIZE - 1);
        for (int x = 0; x < occArray.GetLength(0); x++)
        {
            for (int y = 0; y < occArray.GetLength(1); y++)
            {
                for (int z = 0; z < occArray.GetLength(2); z++)
                {
                    if (occArray[x, y, z] != 0)
                    {
                        for (int i = 0; i < DETAILED_SIZE; i++)
                        {
                            if (OccupationBase.ByteContainBit(occArray[x, y, z], i))
                            {
                                Vector3 pos = trackPart.transform.position;
                                pos += LocalArrToLocalPos(x, TRACK_PART_MAX_OCCUPATION_RANGE, y) - occDisplacement + new Vector3(z, 0, i) * sizeDetail;
                                CreatePartial8DebugBox(pos, debugContainer);
                            }
                        }
                    }
                }
            }
        }

    }

    /// <summary>
    /// Turns grid indices back into local offsets, the inverse of the probe loop: (5,5,0) gives the
    /// origin and (0,0,0) gives (-25,-25,0).
    /// </summary>
    private static Vector3 LocalArrToLocalPos(in int x, in int y, in int z) => new Vector3(x - TRACK_PART_MAX_OCCUPATION_RANGE, y - TRACK_PART_MAX_OCCUPATION_RANGE, z) * TILE_SIZE;

    /// <summary>
    /// Destroying the previous container removes every cube from an earlier visualisation before a
    /// new container is placed at the part.
    /// </summary>
    private static void ClearDebug(Vector3 center)
    {
        if (debugContainer != null)
            GameObject.DestroyImmediate(debugContainer.gameObject);
        debugContainer = new GameObject("TrackCheckerDebug").transform;
        debugContainer.transform.position = center;
    }
    internal static void CreateFullDebugBox(Vector3 worldPos, Transform parent, string name = "None")
    {
        GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Cube);
        sphere.transform.position = worldPos;
        sphere.transform.localScale = Vector3.one * TILE_SIZE;
        sphere.GetComponent<MeshRenderer>().material = PrefabManager.PrefabEntity.trackPreview;
        sphere.name = $"FullCube{worldPos}, {name}";
        // With worldPositionStays false, worldPos becomes the local position under parent.
        sphere.transform.SetParent(parent, false);
    }
    internal static void CreatePartialDebugBox(Vector3 position, Transform parent)
    {
        GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Cube);
        sphere.transform.position = position;
        sphere.transform.localScale = new Vector3(2.5f, 2.5f, 2.5f);
        sphere.GetComponent<MeshRenderer>().material = PrefabManager.PrefabEntity.trackBlocked;
        sphere.transform.SetParent(parent, true);
        // The collider that CreatePrimitive adds is removed, so the cube has no physics presence.
        GameObject.DestroyImmediate(sphere.GetComponent<Collider>());

    }
    internal static void CreatePartial8DebugBox(Vector3 position, Transform parent)
    {
        GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Cube);
        sphere.transform.position = position;
        // Scaled to 0.625, one detailed column width.
        sphere.transform.localScale = 0.125f * Vector3.one * 5.0f;
        sphere.GetComponent<MeshRenderer>().material = PrefabManager.PrefabEntity.trackSelected;
        sphere.transform.SetParent(parent, true);
    }
}
