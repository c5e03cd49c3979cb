/*
 * Scene-side holder of one WaypointEntity. Awake copies the lap flag and the inspector links into
 * the entity, skipping empty slots. While playing, selecting it fills read-only debug fields.
 * Gizmos draw its links.
 */
using UnityEngine;

public class WaypointGO : KartMonoBehaviour
{
    public bool isLap;

    [Header("Debug")]
    [SerializeField]
    private float progress;

    [SerializeField]
    private int id;

    [SerializeField]
    private int nextId;

    [SerializeField]
    private float nextDist;

    [SerializeField]
    private int prevId;

    [SerializeField]
    private float prevDist;

    [SerializeField]
    private float distanceFromStart;

    public WaypointGO[] previous = new WaypointGO[1];

    public WaypointGO[] next = new WaypointGO[1];

    public WaypointEntity entity = new WaypointEntity();

    private void Awake()
    {
        entity.isLap = isLap;
        foreach (WaypointGO previousWaypoint in previous)
        {
            if (previousWaypoint != null)
            {
                entity.previous.Add(previousWaypoint.entity);
            }
        }
        foreach (WaypointGO nextWaypoint in next)
        {
            if (nextWaypoint != null)
            {
                entity.next.Add(nextWaypoint.entity);
            }
        }
    }

    private void OnDrawGizmosSelected()
    {
        if (Application.isPlaying)
        {
            // For example, with startDistance 949, an entity at distance 974 shows 25 / 50 = 0.5.
            progress = Mathf.InverseLerp(TrackBehaviour.StartDistance(), 999f, entity.distance);
            id = entity.id;
            distanceFromStart = entity.distanceFromStart;
            if (entity.next.Count > 0)
            {
                nextId = entity.next[0].id;
                nextDist = entity.next[0].distance;
            }
            if (entity.previous.Count > 0)
            {
                prevId = entity.previous[0].id;
                prevDist = entity.previous[0].distance;
            }
        }
    }

    private void OnDrawGizmos()
    {
        // Red lines go to predecessors and green lines to successors. They start 0.25 above this
        // waypoint and end 0.75 above each linked entity, through the implicit Vector3 conversion.
        if (TrackBuildBehaviourDebugger.WaypointsConnections)
        {
            Vector3 vector = base.transform.position + base.transform.up * 0.25f;
            Gizmos.color = Color.red;
            foreach (WaypointEntity item in entity.previous)
            {
                Gizmos.DrawLine(vector, item + item.Up * 0.75f);
            }
            Gizmos.color = Color.green;
            foreach (WaypointEntity item2 in entity.next)
            {
                Gizmos.DrawLine(vector, item2 + item2.Up * 0.75f);
            }
        }
    }
}
