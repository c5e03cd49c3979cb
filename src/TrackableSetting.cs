/*
 * Holds a tracked object's state on the waypoint circuit: distance, current segment, waypoint
 * position, and the object's position and offset, all set through the constructor.
 */
using UnityEngine;

internal struct TrackableSetting {
    public float m_currWaypointDist;
    public WaypointSegment m_currWaypointSegment;
    public Vector3 m_waypointPos;
    public Vector3 m_currPosition;
    public Vector3 m_currPositionOffset;

    public TrackableSetting(float dist, WaypointSegment segment, Vector3 waypointPos, Vector3 currPos, Vector3 posOffset) {
        m_currWaypointDist = dist;
        m_currWaypointSegment = segment;
        m_waypointPos = waypointPos;
        m_currPosition = currPos;
        m_currPositionOffset = posOffset;
    }
}
