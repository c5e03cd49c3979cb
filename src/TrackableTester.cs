/*
 * Debug helper that adds a Trackable, relocates it from the transform on every physics step, and
 * draws a green line to the nearest point between the segment's previous and next entities.
 */
using UnityEngine;

class TrackableTester : KartMonoBehaviour
{
    private Trackable trackable;

    private void Awake()
    {
        trackable = gameObject.AddComponent<Trackable>();
    }

    private void FixedUpdate()
    {
        trackable.ResetPosition(null, 0.01f);
        WaypointSegment m_currWaypointSegment = trackable.m_currWaypointSegment;
        Vector3 position = Vector3Utils.NearestPointOnFiniteLine(m_currWaypointSegment.previous, m_currWaypointSegment.next, base.transform.position);
        Debug.DrawLine(base.transform.position, position, Color.green);
    }
}
