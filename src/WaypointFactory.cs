/*
 * Turns track parts into linked WaypointEntity nodes. It instantiates each part's waypoint prefab
 * at the part's pose. It links each part's exit targets to the entry pivots of the following part,
 * and its entry pivots to the exit targets of the preceding part. It then collects every entity
 * and destroys the temporary prefab instances. Links inside one prefab come from WaypointGO.Awake.
 * Plain parts use only slot 0. Bifurcations loop over all slots, and if several slots lead to the
 * same neighbour part they link by nearest position instead of by slot index.
 */
using System.Collections.Generic;
using UnityEngine;

class WaypointFactory
{
    internal static List<WaypointEntity> CreateWaypoints(TrackPart[] parts)
    {
        Dictionary<TrackPart, WaypointContainer> dictionary = new Dictionary<TrackPart, WaypointContainer>();
        for (int i = 0; i < parts.Length; i++)
        {
            // Dictionary.Add throws on a repeated part, so each part must appear once in parts.
            dictionary.Add(parts[i], GetWaypointsContainer(parts[i]));
        }
        foreach (TrackPart trackPart in parts)
        {
            if (trackPart.Entity.isBifurcation)
            {
                ConnectBifurcationWaypoints(trackPart, parts, dictionary);
            }
            else
            {
                ConnectTrackPartWaypoints(trackPart, parts, dictionary);
            }
        }
        List<WaypointEntity> list = new List<WaypointEntity>();
        foreach (KeyValuePair<TrackPart, WaypointContainer> item in dictionary)
        {
            foreach (WaypointGO waypointGO in item.Value.GetComponentsInChildren<WaypointGO>())
            {
                list.Add(waypointGO.entity);
            }
            // The entities stay alive in the returned list after their GameObjects are destroyed.
            Object.Destroy(item.Value.gameObject);
        }
        return list;
    }

    private static void ConnectTrackPartWaypoints(TrackPart part, TrackPart[] parts, Dictionary<TrackPart, WaypointContainer> partXWaypoint)
    {
        WaypointContainer waypointContainer = partXWaypoint[part];
        if (part.nexts[0] != null)
        {
            WaypointContainer waypointContainer2 = partXWaypoint[part.nexts[0]];
            // The slot this part holds in the neighbour's previous list selects which pivot to
            // link to.
            int partIndexInPrevious = part.nexts[0].GetPartIndexInPrevious(part);
            waypointContainer.targets[0].entity.AddNext(waypointContainer2.pivots[partIndexInPrevious].entity);
        }
        if (part.previous[0] != null)
        {
            WaypointContainer waypointContainer3 = partXWaypoint[part.previous[0]];
            int partIndexInNext = part.previous[0].GetPartIndexInNext(part);
            waypointContainer.pivots[0].entity.AddPrevious(waypointContainer3.targets[partIndexInNext].entity);
        }
    }

    private static void ConnectBifurcationWaypoints(TrackPart part, TrackPart[] parts, Dictionary<TrackPart, WaypointContainer> partXWaypoint)
    {
        WaypointContainer waypointContainer = partXWaypoint[part];
        // When several exits lead to the same part, the slot index cannot tell them apart, so each
        // exit links to the pivot nearest its own position.
        if (TrackPartHelper.HasMutipleConnectionsToSame(part, true))
        {
            for (int i = 0; i < part.nexts.Length; i++)
            {
                if (part.nexts[i] != null)
                {
                    WaypointEntity w = TrackPartHelper.ClosestPivotWaypointFromPoint(waypointContainer.targets[i].transform.position, partXWaypoint[part.nexts[i]]);
                    waypointContainer.targets[i].entity.AddNext(w);
                }
            }
        }
        else
        {
            for (int j = 0; j < part.nexts.Length; j++)
            {
                if (part.nexts[j] != null)
                {
                    WaypointContainer waypointContainer2 = partXWaypoint[part.nexts[j]];
                    int partIndexInPrevious = part.nexts[j].GetPartIndexInPrevious(part);
                    waypointContainer.targets[j].entity.AddNext(waypointContainer2.pivots[partIndexInPrevious].entity);
                }
            }
        }
        if (TrackPartHelper.HasMutipleConnectionsToSame(part, false))
        {
            for (int k = 0; k < part.previous.Length; k++)
            {
                if (part.previous[k] != null)
                {
                    WaypointEntity w2 = TrackPartHelper.ClosestTargetWaypointFromPoint(waypointContainer.pivots[k].transform.position, partXWaypoint[part.previous[k]]);
                    waypointContainer.pivots[k].entity.AddPrevious(w2);
                }
            }
            return;
        }
        for (int l = 0; l < part.previous.Length; l++)
        {
            if (part.previous[l] != null)
            {
                WaypointContainer waypointContainer3 = partXWaypoint[part.previous[l]];
                int partIndexInNext = part.previous[l].GetPartIndexInNext(part);
                waypointContainer.pivots[l].entity.AddPrevious(waypointContainer3.targets[partIndexInNext].entity);
            }
        }
    }

    /// <summary>
    /// Mirrors the direct children of left curves across local x and negates their yaw. For
    /// example, a child at (2,0,5) with yaw 30 moves to (-2,0,5) with yaw -30. Every WaypointGO
    /// then gets this part and a transform snapshot. A missing prefab logs an error and returns
    /// null.
    /// </summary>
    private static WaypointContainer GetWaypointsContainer(TrackPart part)
    {
        GameObject waypoint = part.Entity.waypoint;
        if (waypoint == null)
        {
            Debug.LogError("Waypoint prefab not found!");
            return null;
        }
        Transform transform = Object.Instantiate(waypoint).transform;
        transform.position = part.transform.position;
        transform.rotation = part.transform.rotation;
        if (part is TrackPartCurve && (part as TrackPartCurve).isLeft)
        {
            foreach (Transform item in transform)
            {
                item.localPosition = Vector3.Scale(item.localPosition, new Vector3(-1f, 1f, 1f));
                Vector3 eulerAngles = item.transform.localRotation.eulerAngles;
                item.transform.localRotation = Quaternion.Euler(eulerAngles.x, 0f - eulerAngles.y, eulerAngles.z);
            }
        }
        foreach (WaypointGO waypointGO in transform.gameObject.GetComponentsInChildren<WaypointGO>())
        {
            waypointGO.entity.trackPart = part;
            waypointGO.entity.SetTransform(waypointGO.transform);
        }
        return transform.gameObject.GetComponent<WaypointContainer>();
    }
}
