/*
 * Node of the waypoint graph. It holds previous and next links, the back-walk distance, the hop
 * count from the start, an id, its owning track part, and a TransformContainer that supplies its
 * pose. Distance starts at +infinity so the back-walk pass sees it as unvisited. The implicit
 * Vector3 conversion lets an entity be used directly as its position.
 */
using System.Collections.Generic;
using UnityEngine;

public class WaypointEntity
{
    public bool isLap;

    public float distance;

    public float distanceFromStart;

    public int id;

    public List<WaypointEntity> previous;

    public List<WaypointEntity> next;

    internal TrackPart trackPart;

    internal TransformContainer transformContainer;

    private Transform transform;

    internal Vector3 Position => transformContainer.position;

    internal Vector3 Up => transformContainer.up;

    internal Vector3 Forward => transformContainer.forward;

    internal Vector3 Right => transformContainer.right;

    internal Quaternion Rotation => transformContainer.rotation;

    public WaypointEntity()
    {
        previous = new List<WaypointEntity>();
        next = new List<WaypointEntity>();
        distance = float.PositiveInfinity;
    }

    public static implicit operator Vector3(WaypointEntity w)
    {
        return w.Position;
    }

    internal void SetTransform(Transform transform)
    {
        this.transform = transform;
        transformContainer = new TransformContainer(transform);
    }

    internal void AddPrevious(WaypointEntity prev)
    {
        previous.Add(prev);
    }

    internal void AddNext(WaypointEntity next)
    {
        this.next.Add(next);
    }

    /// <summary>
    /// Only runs in the editor, where it renames the object after its distance for inspection.
    /// </summary>
    internal void SetParent(Transform parent)
    {
        if (!Application.isEditor)
        {
            return;
        }
        transform.SetParent(parent);
        transform.gameObject.name = "waypoint." + distance;
    }
}
