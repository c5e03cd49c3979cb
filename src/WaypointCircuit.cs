/*
 * Builds the waypoint graph from track parts and answers where a point lies on it. CreateCircuit
 * clears the static segment cache and gets linked entities from WaypointFactory. Walking back over
 * previous links from an end, it gives each entity a distance counting down from 999, and it
 * counts hops forward from the start. It then derives the start, max and min distances and assigns
 * 1-based ids. GetRoutePoint picks the entities that bracket a point, pads missing neighbours with
 * WaypointEntityFake, and returns a segment shared through a cache keyed on four ids.
 */
using System.Collections.Generic;
using UnityEngine;

public class WaypointCircuit
{
    /// <summary>
    /// The value given to an end entity; the code below writes it as the literal 999.
    /// </summary>
    internal const int MAX_DISTANCE = 999;

    /// <summary>
    /// Static and shared by all instances. It is replaced on every CreateCircuit, so segments from
    /// earlier builds are not found.
    /// </summary>
    internal static Dictionary<ulong, WaypointSegment> cache;

    private List<WaypointEntity> waypoints;

    internal int startDistance { get; private set; }

    internal int maxDistance { get; private set; }

    internal int minDistance { get; private set; }

    /// <summary>
    /// Ids are assigned last, after all distance passes, while cache keys are built from ids.
    /// </summary>
    internal void CreateCircuit(Transform parent, TrackPart[] parts, bool isCircuit)
    {
        cache = new Dictionary<ulong, WaypointSegment>();
        parent.ClearChildrens();
        waypoints = WaypointFactory.CreateWaypoints(parts);
        if (isCircuit)
        {
            ProcessWaypoints(parent, isCircuit);
        }
        else
        {
            ProcessWaypointsForSprint(parent, isCircuit);
        }
        SetDistances(isCircuit);
        for (int i = 0; i < waypoints.Count; i++)
        {
            waypoints[i].id = i + 1;
        }
    }

    private void ProcessWaypoints(Transform parent, bool isCircuit)
    {
        // Uses waypoints[1] as the end. On circuits the forward count starts at waypoints[2], so
        // these indices depend on the order of the list WaypointFactory returns.
        List<WaypointEntity> nonProcessed = new List<WaypointEntity>(waypoints);
        WaypointEntity end = nonProcessed[1];
        ApplyDistanceFromBack(end, nonProcessed, parent);
        WaypointEntity current = waypoints[(!isCircuit) ? 1 : 2];
        ApplyDistanceFromFront(current, 0, current);
        MoveOthersWaypoints(nonProcessed, parent);
    }

    /// <summary>
    /// Every entity with no successor counts as an end. All back passes share one nonProcessed
    /// list, so anything reached from any end counts as connected.
    /// </summary>
    private void ProcessWaypointsForSprint(Transform parent, bool isCircuit)
    {
        List<WaypointEntity> list = new List<WaypointEntity>();
        foreach (WaypointEntity waypoint in waypoints)
        {
            if (waypoint.next.Count == 0)
            {
                list.Add(waypoint);
            }
        }
        List<WaypointEntity> nonProcessed = new List<WaypointEntity>(waypoints);
        foreach (WaypointEntity item in list)
        {
            ApplyDistanceFromBack(item, nonProcessed, parent);
        }
        WaypointEntity current = waypoints[(!isCircuit) ? 1 : 2];
        ApplyDistanceFromFront(current, 0, current);
        MoveOthersWaypoints(nonProcessed, parent);
    }

    /// <summary>
    /// Depth-first hop count: the start gets 0 and each successor gets one more. Reaching first
    /// again stops the walk around a loop. An entity reached by several routes keeps the value from
    /// its last visit.
    /// </summary>
    private void ApplyDistanceFromFront(WaypointEntity current, int value, WaypointEntity first)
    {
        current.distanceFromStart = (float)value;
        foreach (WaypointEntity item in current.next)
        {
            if (item == first)
            {
                break;
            }
            ApplyDistanceFromFront(item, value + 1, first);
        }
    }

    /// <summary>
    /// Breadth-first walk over previous links, with parallel queues of entities and values. The end
    /// gets 999 and each predecessor one less. A later, lower value overwrites an earlier one. For
    /// example, an entity two hops back (997) and also three hops back (996) ends at 996. Unvisited
    /// entities start at +infinity, so they always qualify. Skipping end keeps a loop from wrapping
    /// around.
    /// </summary>
    private void ApplyDistanceFromBack(WaypointEntity end, List<WaypointEntity> nonProcessed, Transform parent)
    {
        List<int> list = new List<int>();
        List<WaypointEntity> list2 = new List<WaypointEntity>();
        list.Add(999);
        list2.Add(end);
        while (list2.Count != 0)
        {
            WaypointEntity waypointEntity = list2[0];
            waypointEntity.distance = list[0];
            nonProcessed.Remove(waypointEntity);
            list2.RemoveAt(0);
            list.RemoveAt(0);
            waypointEntity.SetParent(parent);
            foreach (WaypointEntity item in waypointEntity.previous)
            {
                if (item != end && (float)item.distance > (float)waypointEntity.distance - 1f)
                {
                    list.Add((int)waypointEntity.distance - 1);
                    list2.Add(item);
                }
            }
        }
    }

    private void MoveOthersWaypoints(List<WaypointEntity> nonProcessed, Transform parent)
    {
        // Entities that no back pass reached are reported but still reparented.
        if (nonProcessed.Count != 0)
        {
            Debug.LogWarning("Not all waypoints are connected to the end " + nonProcessed.Count);
        }
        foreach (WaypointEntity item in nonProcessed)
        {
            item.SetParent(parent);
        }
    }

    /// <summary>
    /// For example, a circuit start entity at distance 950 gives startDistance 949 and maxDistance
    /// 50. minDistance counts hops from the start. At each fork it takes whichever of the first two
    /// successors has the higher distance, and it stops at a dead end or back at the start.
    /// </summary>
    private void SetDistances(bool isCircuit)
    {
        WaypointEntity entity = waypoints[(!isCircuit) ? 1 : 2];
        startDistance = (int)entity.distance;
        if (isCircuit)
        {
            startDistance--;
        }
        maxDistance = 999 - startDistance;
        WaypointEntity waypointEntity = entity;
        minDistance = 0;
        while (waypointEntity.next.Count != 0)
        {
            minDistance++;
            WaypointEntity waypointEntity2 = waypointEntity.next[0];
            if (waypointEntity2 == entity)
            {
                break;
            }
            if (waypointEntity.next.Count > 1 && (float)waypointEntity2.distance < (float)waypointEntity.next[1].distance)
            {
                waypointEntity2 = waypointEntity.next[1];
            }
            waypointEntity = waypointEntity2;
        }
    }

    /// <summary>
    /// A previous segment is used as a hint only if its nearest entity is within 8 units (64
    /// squared). If the point lies behind the closest entity along Forward, that entity becomes the
    /// segment's end; otherwise it becomes the start. The other endpoint and the outer neighbours
    /// come from the links, or are padded with fakes. DefinePointInSegment is called on the cached
    /// instance, which other callers may also hold.
    /// </summary>
    internal WaypointSegment GetRoutePoint(Vector3 point, WaypointSegment last = null)
    {
        WaypointEntity closest = null;
        if (last != null)
        {
            closest = ClosestInCollection(point, last.GetWaypointsInSegment());
            if (((Vector3)closest - point).sqrMagnitude > 64f)
            {
                closest = null;
            }
        }
        if (closest == null)
        {
            closest = ClosestPoint(point);
        }
        WaypointEntity waypointEntity;
        WaypointEntity waypointEntity2;
        if (Vector3.Dot(closest.Forward, point - closest.Position) < 0f)
        {
            waypointEntity = closest;
            waypointEntity2 = ClosestInCollection(point, closest.previous);
            if (waypointEntity2 == null)
            {
                waypointEntity2 = new WaypointEntityFake(closest, asNext: false);
            }
        }
        else
        {
            waypointEntity = ClosestInCollection(point, closest.next);
            waypointEntity2 = closest;
            if (waypointEntity == null)
            {
                waypointEntity = new WaypointEntityFake(closest, asNext: true);
            }
        }
        WaypointEntity previous = waypointEntity2.previous.Count <= 0 ? new WaypointEntityFake(waypointEntity2, asNext: false) : waypointEntity2.previous[0];
        WaypointEntity next = (waypointEntity.next.Count <= 0) ? new WaypointEntityFake(waypointEntity, asNext: true) : waypointEntity.next[0];
        WaypointSegment waypointSegment = GetWaypointSegment(waypointEntity2, waypointEntity, previous, next);
        waypointSegment.DefinePointInSegment(point);
        return waypointSegment;
    }

    /// <summary>
    /// The first pass accepts a nearer waypoint only if a raycast from the point toward 2.5 units
    /// above it hits no track mesh. If none passes, the second pass returns the plain nearest. It
    /// returns null on an empty list.
    /// </summary>
    internal WaypointEntity ClosestPoint(Vector3 point)
    {
        WaypointEntity result = null;
        float closestSqrDist = float.PositiveInfinity;
        float sqrMagnitude = 0f;
        Vector3 up = Vector3.up * 2.5f;
        for (int i = 0; i < waypoints.Count; i++)
        {
            sqrMagnitude = (point - (Vector3)waypoints[i]).sqrMagnitude;
            if (!(sqrMagnitude < closestSqrDist))
            {
                continue;
            }
            Vector3 normalized = ((Vector3)waypoints[i] + up - point).normalized;
            if (!OnWheelsPhysics.Raycast(point, normalized, Mathf.Sqrt(sqrMagnitude), LayerManager.TrackPartMeshMask))
            {
                closestSqrDist = sqrMagnitude;
                result = waypoints[i];
            }
        }
        if (result != null)
        {
            return result;
        }
        for (int j = 0; j < waypoints.Count; j++)
        {
            sqrMagnitude = (point - (Vector3)waypoints[j]).sqrMagnitude;
            if (sqrMagnitude < closestSqrDist)
            {
                closestSqrDist = sqrMagnitude;
                result = waypoints[j];
            }
        }
        return result;
    }

    /// <summary>
    /// A single candidate is returned without measuring; null or empty input gives null.
    /// </summary>
    private WaypointEntity ClosestInCollection(Vector3 point, List<WaypointEntity> waypoints)
    {
        if (waypoints == null || waypoints.Count == 0)
        {
            return null;
        }
        if (waypoints.Count == 1)
        {
            return waypoints[0];
        }
        float closestSqrDist = float.PositiveInfinity;
        WaypointEntity result = null;
        for (int i = 0; i < waypoints.Count; i++)
        {
            WaypointEntity waypointEntity = waypoints[i];
            float sqrMagnitude = ((Vector3)waypointEntity - point).sqrMagnitude;
            if (sqrMagnitude < closestSqrDist)
            {
                closestSqrDist = sqrMagnitude;
                result = waypointEntity;
            }
        }
        return result;
    }

    /// <summary>
    /// Memoised: the same four entities always yield the same segment instance from the cache.
    /// </summary>
    internal static WaypointSegment GetWaypointSegment(WaypointEntity previous, WaypointEntity next, WaypointEntity previous2, WaypointEntity next2)
    {
        WaypointSegment waypointSegment = FindInCache(previous, next, previous2, next2);
        if (waypointSegment != null)
        {
            return waypointSegment;
        }
        waypointSegment = new WaypointSegment(previous, next, previous2, next2);
        AddSegmentInCache(waypointSegment);
        return waypointSegment;
    }

    private static WaypointSegment FindInCache(WaypointEntity previous, WaypointEntity next, WaypointEntity previous2, WaypointEntity next2)
    {
        ulong key = CreateHashWaypoints(previous, next, previous2, next2);
        if (cache.ContainsKey(key))
        {
            return cache[key];
        }
        return null;
    }

    private static void AddSegmentInCache(WaypointSegment segment)
    {
        ulong key = CreateHashWaypoints(segment.previous, segment.next, segment.prevPrevious, segment.nextNext);
        cache.Add(key, segment);
    }

    /// <summary>
    /// Packs four ids as 16-bit fields, with missing outer neighbours written as 0. For example,
    /// ids 3, 4, 2 and 5 pack to 0x0005000200040003. Fakes copy their original's id, so they share
    /// keys with it.
    /// </summary>
    private static ulong CreateHashWaypoints(WaypointEntity previous, WaypointEntity next, WaypointEntity previous2, WaypointEntity next2)
    {
        short previousId = (short)previous.id;
        short nextId = (short)next.id;
        short previous2Id = (short)((previous2 != null) ? ((short)previous2.id) : 0);
        short next2Id = (short)((next2 != null) ? ((short)next2.id) : 0);
        return (ulong)previousId << 0 | (ulong)nextId << 16 | (ulong)previous2Id << 32 | (ulong)next2Id << 48;
    }
}
