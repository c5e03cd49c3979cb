/*
 * Joins and queries a graph of track parts whose nexts and previous arrays hold one neighbour per
 * target slot and per pivot slot. CheckForConnection finds the first compatible pair of free
 * connection points by position, facing and width. TryJoinParts writes both sides of the link,
 * inverting one part when the two meet head-on, and ConnectEdges repeats this over all edge parts
 * until a full pass joins nothing. Breadth-first searches answer whether two parts are linked, in
 * any direction or along one, and smaller helpers check duplicate links, clear references that
 * compare equal to null and pick the nearest waypoint.
 */
using UnityEngine;
using System.Collections.Generic;

internal static class TrackPartHelper
{
    /// <summary>
    /// Tries four point pairings in a fixed order and returns the first match: part1 target to
    /// part2 pivot, part1 pivot to part2 target, target to target, then pivot to pivot. Each
    /// pairing needs equal widths at those ends, points closer than 5.01 units, free slots on both
    /// sides, and dot products past 0.95, which is an angle under about 18 degrees. Example: a
    /// target at the origin facing +z and a pivot at (0,0,3) facing +z give distance 3 and both
    /// dots 1, so the result is track1Totrack2 with their indices. No match yields none with -1,
    /// -1.
    /// </summary>
    internal static TrackPartConnection CheckForConnection(TrackPart part1, TrackPart part2)
    {
        float distance = 5.01f;
        if(CompareWidth(part1, part2, true, false))
            for (int i = 0; i < part1.targets.Length; i++)
            {
                for (int j = 0; j < part2.pivots.Length; j++)
                {
                    Transform target1 = part1.targets[i];
                    Transform pivot2 = part2.pivots[j];
                    // Unit direction from the target to the pivot. The second dot test needs the
                    // pivot to lie ahead of the target along its facing, not merely nearby.
                    Vector3 distanceVector = (pivot2.position - target1.position).normalized;
                    if (Vector3.Distance(target1.position, pivot2.position) < distance
                        && Vector3.Dot(pivot2.forward, target1.forward) > 0.95f
                        && Vector3.Dot(pivot2.forward, distanceVector) > 0.95f
                        && part1.nexts[i] == null
                        && part2.previous[j] == null
                        )
                    {
                        return new TrackPartConnection(TrackPartConnectionType.track1Totrack2, i, j);
                    }
                }
            }

        if(CompareWidth(part1, part2, false, true))
            for (int i = 0; i < part1.pivots.Length; i++)
            {
                for (int j = 0; j < part2.targets.Length; j++)
                {
                    Transform pivot1 = part1.pivots[i];
                    Transform target2 = part2.targets[j];
                    Vector3 distanceVector = (pivot1.position - target2.position).normalized;
                    if (Vector3.Distance(pivot1.position, target2.position) < distance
                        && Vector3.Dot(pivot1.forward, target2.forward) > 0.95f
                        && Vector3.Dot(pivot1.forward, distanceVector) > 0.95f
                        && part1.previous[i] == null
                        && part2.nexts[j] == null
                        )
                    {
                        return new TrackPartConnection(TrackPartConnectionType.track2ToTrack1, i, j);
                    }
                }
            }

        if(CompareWidth(part1, part2, true, true))
            for (int i = 0; i < part1.targets.Length; i++)
            {
                for (int j = 0; j < part2.targets.Length; j++)
                {
                    Transform target1 = part1.targets[i];
                    Transform target2 = part2.targets[j];
                    Vector3 distanceVector = (target2.position - target1.position).normalized;
                    // Target to target: the two must face opposite ways, and target2 must lie
                    // ahead of target1.
                    if (Vector3.Distance(target1.position, target2.position) < distance
                        && Vector3.Dot(target1.forward, target2.forward) < -0.95f
                        && Vector3.Dot(target1.forward, distanceVector) > 0.95f
                        && part1.nexts[i] == null
                        && part2.nexts[j] == null
                        )
                    {
                        return new TrackPartConnection(TrackPartConnectionType.trackAgainstTrackTargets, i, j);
                    }
                }
            }

        if(CompareWidth(part1, part2, false, false))
            for (int i = 0; i < part1.pivots.Length; i++)
            {
                for (int j = 0; j < part2.pivots.Length; j++)
                {
                    Transform pivot1 = part1.pivots[i];
                    Transform pivot2 = part2.pivots[j];
                    Vector3 distanceVector = (pivot2.position - pivot1.position).normalized;
                    // Pivot to pivot: facings are again opposite, but pivot2 must lie behind
                    // pivot1, so the dot with the direction must be below -0.95.
                    if (Vector3.Distance(pivot1.position, pivot2.position) < distance
                        && Vector3.Dot(pivot1.forward, pivot2.forward) < -0.95f
                        && Vector3.Dot(pivot1.forward, distanceVector) < -0.95f
                        && part1.previous[i] == null
                        && part2.previous[j] == null
                        )
                    {
                        return new TrackPartConnection(TrackPartConnectionType.trackAgainstTrackPivots, i, j);
                    }
                }
            }

        return new TrackPartConnection(TrackPartConnectionType.none, -1, -1);
    }

    /// <summary>
    /// A part's endWidth replaces its width only when that side is a target and the entity is a
    /// width connector. A part that changes width is therefore matched by its start width at pivots
    /// and by its end width at targets.
    /// </summary>
    static bool CompareWidth(TrackPart part1, TrackPart part2, bool isTarget1, bool isTarget2)
    {
        TrackPartWidth width1 = part1.Entity.width;
        if (isTarget1 && part1.Entity.isWidthConnector)
            width1 = part1.Entity.endWidth;
        
        TrackPartWidth width2 = part2.Entity.width;
        if (isTarget2 && part2.Entity.isWidthConnector)
            width2 = part2.Entity.endWidth;

        return width1 == width2;
    }

    /// <summary>
    /// True when part2 occupies any next or previous slot of part1; part2's own arrays are not
    /// consulted.
    /// </summary>
    internal static bool IsDirectlyConnected(TrackPart part1, TrackPart part2)
    {
        if (part1.GetPartIndexInNext(part2) != -1 || part1.GetPartIndexInPrevious(part2) != -1) return true;

        return false;
    }

    /// <summary>
    /// Loops until ConnectEdges2 makes a full pass with no join. Edges are gathered again before
    /// each pass because a join can change which parts report isEdge.
    /// </summary>
    internal static void ConnectEdges(List<TrackPart> parts)
    {
        bool done = false;
        while (!done)
            done = ConnectEdges2(GetEdges(parts));
    }

    static bool ConnectEdges2(TrackPart[] edges)
    {
        // Loop to try every combination of parts with edges
        for (int i = 0; i < edges.Length; i++)
        {
            for (int j = 0; j < edges.Length; j++)
            {
                if (edges[i] != edges[j] // Same instance
                    && TryJoinParts(edges[i], edges[j])) // If we joined them successfully
                    return false; // Return false so the edges are calculated again and the function is called again
            }
        }

        // Return true if we went through the cross-referece list without connecting anything
        return true;
    }

    /// <summary>
    /// Keeps list order and returns an empty array when no part is an edge.
    /// </summary>
    internal static TrackPart[] GetEdges(List<TrackPart> parts)
    {
        List<TrackPart> edges = new List<TrackPart>();
        for (int i = 0; i < parts.Count; i++)
        {
            if (parts[i].isEdge)
                edges.Add(parts[i]);
        }

        return edges.ToArray();
    }

    /// <summary>
    /// Direct connections write the link on both parts and return true. Head-on cases, target
    /// against target or pivot against pivot, are refused when preventAgaists is set or when both
    /// parts already reach trackParts[0]. Otherwise the part that does not reach it is inverted,
    /// and part2 is inverted when neither does. The join is then retried with the part returned by
    /// InvertTracksConnected.
    /// </summary>
    internal static bool TryJoinParts(TrackPart part1, TrackPart part2, bool preventAgaists = false)
    {
        TrackPartConnection type = CheckForConnection(part1, part2);

        if (type.type == TrackPartConnectionType.none)
            return false;

        if (type.type == TrackPartConnectionType.track1Totrack2)
        {
            part1.nexts[type.t1] = part2;
            part2.previous[type.t2] = part1;
        }
        else if (type.type == TrackPartConnectionType.track2ToTrack1)
        {
            part1.previous[type.t1] = part2;
            part2.nexts[type.t2] = part1;
        }
        else
        {
            if (preventAgaists)
                return false;

            if (type.type == TrackPartConnectionType.trackAgainstTrackPivots)
            {
                bool part1InMain = IsPartConnectedToMain(part1);
                bool part2InMain = IsPartConnectedToMain(part2);

                if (part1InMain && part2InMain)
                    return false;

                if (part2InMain)
                {
                    part1 = TrackBuilderBehaviour.Instance.InvertTracksConnected(part1);
                    return TryJoinParts(part1, part2);
                }
                else
                {
                    part2 = TrackBuilderBehaviour.Instance.InvertTracksConnected(part2);
                    return TryJoinParts(part1, part2);
                }
            }

            if (type.type == TrackPartConnectionType.trackAgainstTrackTargets)
            {
                bool part1InMain = IsPartConnectedToMain(part1);
                bool part2InMain = IsPartConnectedToMain(part2);

                if (part1InMain && part2InMain)
                    return false;

                if (part2InMain)
                {
                    part1 = TrackBuilderBehaviour.Instance.InvertTracksConnected(part1);
                    return TryJoinParts(part1, part2);
                }
                else
                {
                    part2 = TrackBuilderBehaviour.Instance.InvertTracksConnected(part2);
                    return TryJoinParts(part1, part2);
                }
            }

            return false;
        }

        return true;
    }

    /// <summary>
    /// Main means linked, through any chain of nexts or previous, to the first entry of
    /// TrackBehaviour.instance.trackParts; that part itself counts as main.
    /// </summary>
    internal static bool IsPartConnectedToMain(TrackPart part)
    {
        return IsPartConnectedToPart(part, TrackBehaviour.instance.trackParts[0]);
    }

    /// <summary>
    /// Runs a breadth-first search from part's direct neighbours across both nexts and previous.
    /// With stopAtStartline, a startline part can still be the match, but its own neighbours are
    /// not queued, so paths through it are cut. Returns false when other is not reachable.
    /// </summary>
    internal static bool IsPartConnectedToPart(TrackPart part, TrackPart other, bool stopAtStartline = false)
    {
        if (part == other)
            return true;

        List<TrackPart> partsAlreadyChecked = new List<TrackPart>();
        List<TrackPart> partsToCheck = new List<TrackPart>();

        for (int i = 0; i < part.nexts.Length; i++)
            if (part.nexts[i] != null)
                partsToCheck.Add(part.nexts[i]);

        for (int i = 0; i < part.previous.Length; i++)
            if (part.previous[i] != null)
                partsToCheck.Add(part.previous[i]);

        while(partsToCheck.Count != 0)
        {
            TrackPart tp = partsToCheck[0];
            partsAlreadyChecked.Add(tp);
            partsToCheck.RemoveAt(0);

            if (((object)tp).Equals(other))
                return true;

            if (stopAtStartline && tp.Entity.isStartline)
                continue;

            for (int i = 0; i < tp.nexts.Length; i++)
                if (tp.nexts[i] != null && ((object)tp).Equals(part) == false && !partsAlreadyChecked.Contains(tp.nexts[i]))
                    partsToCheck.Add(tp.nexts[i]);

            for (int i = 0; i < tp.previous.Length; i++)
                if (tp.previous[i] != null && ((object)tp).Equals(part) == false && !partsAlreadyChecked.Contains(tp.previous[i]))
                    partsToCheck.Add(tp.previous[i]);
        }

        return false;
    }

    /// <summary>
    /// A pivot connector searches forward through nexts, and any other connector searches backward
    /// through previous. Both searches start from the connector's part and look for partConn2's
    /// part.
    /// </summary>
    internal static bool IsPartIsSequenceToPart(TrackPartConnector2 partConn1, TrackPartConnector2 partConn2, bool stopAtStartline = false)
    {
        if(partConn1.isPivot)
            return IsPartNextToPart(partConn1, partConn2, stopAtStartline);
        else
            return IsPartPreviousToPart(partConn1, partConn2, stopAtStartline);
    }

    /// <summary>
    /// Uses the same breadth-first pattern as IsPartConnectedToPart but follows only previous
    /// links, so it answers whether partConn2's part lies upstream. The start part itself is not
    /// matched unless it is reached again through a loop.
    /// </summary>
    static bool IsPartPreviousToPart(TrackPartConnector2 partConn1, TrackPartConnector2 partConn2, bool stopAtStartline = false)
    {
        List<TrackPart> partsAlreadyChecked = new List<TrackPart>();
        List<TrackPart> partsToCheck = new List<TrackPart>();

        for (int i = 0; i < partConn1.part.previous.Length; i++)
            if (partConn1.part.previous[i] != null)
                partsToCheck.Add(partConn1.part.previous[i]);

        while (partsToCheck.Count != 0)
        {
            TrackPart tp = partsToCheck[0];
            partsAlreadyChecked.Add(tp);
            partsToCheck.RemoveAt(0);

            if (((object)tp).Equals(partConn2.part))
                return true;

            if (stopAtStartline && tp.Entity.isStartline)
                continue;

            for (int i = 0; i < tp.previous.Length; i++)
                if (tp.previous[i] != null && ((object)tp).Equals(partConn1.part) == false && !partsAlreadyChecked.Contains(tp.previous[i]))
                    partsToCheck.Add(tp.previous[i]);
        }

        return false;
    }

    /// <summary>
    /// Mirrors IsPartPreviousToPart but follows only nexts, so it finds partConn2's part
    /// downstream.
    /// </summary>
    static bool IsPartNextToPart(TrackPartConnector2 partConn1, TrackPartConnector2 partConn2, bool stopAtStartline = false)
    {
        List<TrackPart> partsAlreadyChecked = new List<TrackPart>();
        List<TrackPart> partsToCheck = new List<TrackPart>();

        for (int i = 0; i < partConn1.part.nexts.Length; i++)
            if (partConn1.part.nexts[i] != null)
                partsToCheck.Add(partConn1.part.nexts[i]);

        while (partsToCheck.Count != 0)
        {
            TrackPart tp = partsToCheck[0];
            partsAlreadyChecked.Add(tp);
            partsToCheck.RemoveAt(0);

            if (((object)tp).Equals(partConn2.part))
                return true;

            if (stopAtStartline && tp.Entity.isStartline)
                continue;

            for (int i = 0; i < tp.nexts.Length; i++)
                if (tp.nexts[i] != null && ((object)tp).Equals(partConn1.part) == false && !partsAlreadyChecked.Contains(tp.nexts[i]))
                    partsToCheck.Add(tp.nexts[i]);
        }

        return false;
    }

    /// <summary>
    /// Reports whether one part fills two or more slots on the chosen side. For example, nexts
    /// holding A, null, A returns true; null slots are ignored.
    /// </summary>
    internal static bool HasMutipleConnectionsToSame(TrackPart part, bool testNext)
    {
        List<TrackPart> partsAlreadyChecked = new List<TrackPart>();

        if (testNext)
        {
            for (int i = 0; i < part.nexts.Length; i++)
            {
                if (part.nexts[i] != null)
                {
                    if (partsAlreadyChecked.Contains(part.nexts[i]))
                        return true;
                    else
                        partsAlreadyChecked.Add(part.nexts[i]);
                }
            }
        }
        else
        {
            for (int i = 0; i < part.previous.Length; i++)
            {
                if (part.previous[i] != null)
                {
                    if (partsAlreadyChecked.Contains(part.previous[i]))
                        return true;
                    else
                        partsAlreadyChecked.Add(part.previous[i]);
                }
            }
        }

        return false;
    }

    /// <summary>
    /// With a single target, the part always goes into slot 0 and index is ignored. With several
    /// targets, a non-negative index picks the slot, and a negative index leaves nexts unchanged
    /// without any log.
    /// </summary>
    internal static void ConnectTrackPartAsNext(TrackPart part1, TrackPart part2, int index = -1)
    {
        if(part1.targets == null || part1.targets.Length == 0)
        {
            Debug.LogError("No target found to connect!");
            return;
        }

        if (part1.targets.Length == 1)
        {
            part1.nexts[0] = part2;
            return;
        }
        else if (index >= 0)
        {
            part1.nexts[index] = part2;
            return;
        }
    }

    /// <summary>
    /// Clears slots whose reference is non-null yet whose Equals(null) returns true, which is how a
    /// destroyed Unity object compares. This keeps later traversals from walking into dead parts.
    /// </summary>
    internal static void ClearNullReferences(TrackPart part)
    {
        for (int i = 0; i < part.nexts.Length; i++)
            if (part.nexts[i] != null && part.nexts[i].Equals(null))
                part.nexts[i] = null;

        for (int i = 0; i < part.previous.Length; i++)
            if (part.previous[i] != null && part.previous[i].Equals(null))
                part.previous[i] = null;
    }

    internal static WaypointEntity ClosestPivotWaypointFromPoint(Vector3 position, WaypointContainer container)
    {
        return ClosestWaypointFromPoint(position, container.pivots);
    }

    internal static WaypointEntity ClosestTargetWaypointFromPoint(Vector3 position, WaypointContainer container)
    {
        return ClosestWaypointFromPoint(position, container.targets);
    }
    
    /// <summary>
    /// Compares squared distances, which keep the same order as real distances without a square
    /// root. Returns null for an empty array, and on a tie the earlier waypoint stays.
    /// </summary>
    static WaypointEntity ClosestWaypointFromPoint(Vector3 position, WaypointGO[] waypoints)
    {
        WaypointEntity closest = null;
        float distance = float.PositiveInfinity;
        for (int i = 0; i < waypoints.Length; i++)
        {
            float distanceToWaypoint = (position - waypoints[i].transform.position).sqrMagnitude;
            if (distanceToWaypoint < distance)
            {
                closest = waypoints[i].entity;
                distance = distanceToWaypoint;
            }
        }

        return closest;
    }
}
