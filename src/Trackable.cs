/*
 * Keeps an object attached to a point on the track's waypoint path. It holds a current segment and
 * a distance along it, and turns these into a centreline point plus a sideways offset scaled by
 * the track width. Each frame it advances that point by eased touch input. ResetPosition or
 * SetInitialOffset must first locate a segment through TrackBehaviour. Every movement path then
 * goes through UpdateWaypoint, which walks backward or forward across segments and writes its
 * results through ref parameters, so GetTrackablePosition can preview a move on local copies.
 */
using UnityEngine;

class Trackable : KartMonoBehaviour
{
    /// <summary>
    /// Rate at which Update drains the pending move amount: each frame removes amount * deltaTime *
    /// m_moveSpeed.
    /// </summary>
    private float m_moveSpeed = 3;

    /// <summary>
    /// Together with m_currWaypointDist, this defines progress: the segment the object is on and
    /// the distance from that segment's start.
    /// </summary>
    internal WaypointSegment m_currWaypointSegment;
    internal float m_currWaypointDist;

    /// <summary>
    /// Pending distance still to travel. MoveWithTouchDelta adds to it and Update drains it, so one
    /// input spreads over several frames.
    /// </summary>
    private float m_currMoveAmount;
    /// <summary>
    /// x picks the branch at a bifurcation (positive takes index 1, otherwise index 0); y mirrors
    /// the pending amount.
    /// </summary>
    private Vector2 m_currMoveDir;

    /// <summary>
    /// Signed lateral position as a fraction of half the track width, measured by
    /// GetCurrTrackOffset. UpdateWaypoint multiplies it by width * 0.45, so a value of 1 lands
    /// slightly inside the edge.
    /// </summary>
    public float m_centerOffset;

    /// <summary>
    /// Centreline point at the current distance, before the side offset is added.
    /// </summary>
    private Vector3 m_waypointPos;
    public Vector3 m_currPosition;
    public Vector3 m_currPositionOffset;

    /// <summary>
    /// Snapshot written by SetInitialOffset and restored by ResetToInitialOffset.
    /// </summary>
    public TrackableSetting m_initialSettings;

    /// <summary>
    /// Width of the track part after the current segment. It keeps its last value when that entity
    /// has no track part. It is written even during GetTrackablePosition previews.
    /// </summary>
    private float m_currTrackLength;

    /// <summary>
    /// Difference between the forward vectors of the next two entities; zero if any link is
    /// missing.
    /// </summary>
    internal Vector3 NextWaypointDir
    {
        get
        {
            if (m_currWaypointSegment != null && m_currWaypointSegment.next != null && m_currWaypointSegment.nextNext != null)
            {
                return m_currWaypointSegment.next.Forward - m_currWaypointSegment.nextNext.Forward;
            }
            return Vector3.zero;
        }
    }

    internal Vector3 Direction
    {
        get
        {
            if (m_currWaypointSegment != null)
            {
                return m_currWaypointSegment.Direction;
            }
            return Vector3.zero;
        }
    }

    /// <summary>
    /// Cross product of the segment direction and the local up at the current distance; zero
    /// without a segment.
    /// </summary>
    internal Vector3 RightVector
    {
        get
        {
            if (m_currWaypointSegment != null)
            {
                Vector3 up = m_currWaypointSegment.GetUp(m_currWaypointDist);
                return Vector3.Cross(Direction.normalized, up.normalized);
            }
            return Vector3.zero;
        }
    }

    internal Vector3 Normal
    {
        get
        {
            if (m_currWaypointSegment != null)
            {
                return m_currWaypointSegment.GetUp(m_currWaypointDist);
            }
            return Vector3.zero;
        }
    }

    /// <summary>
    /// Blends the rotations of the two bounding entities by the fraction travelled. For example,
    /// distance 5 on a segment with totalDist 20 gives a 25% blend from previous toward next.
    /// </summary>
    internal Quaternion PointRotation
    {
        get
        {
            if (m_currWaypointSegment != null && m_currWaypointSegment.previous != null && m_currWaypointSegment.next != null)
            {
                return Quaternion.Slerp(m_currWaypointSegment.previous.Rotation, m_currWaypointSegment.next.Rotation, m_currWaypointDist / m_currWaypointSegment.totalDist);
            }
            return Quaternion.identity;
        }
    }

    public float GetObjectDelta(Vector3 position)
    {
        return (position - m_currPosition).magnitude;
    }

    public Vector2 GetCurrMoveDir()
    {
        return m_currMoveDir;
    }

    /// <summary>
    /// Relocates the segment near the given point, or near the transform, using the current segment
    /// as a search hint. It then steps by progressAmout with an eased offset. A positive step
    /// matters because UpdateWaypoint only writes a position while the distance is above zero.
    /// </summary>
    public void ResetPosition(Vector3? position = null, float progressAmout = 0.01f)
    {
        Vector3 position2 = (!position.HasValue) ? base.transform.position : position.Value;
        m_currWaypointSegment = TrackBehaviour.GetRoutePointInMainCircuit(position2, m_currWaypointSegment);
        UpdateWaypoint(progressAmout, 0, false, ref m_currWaypointDist, ref m_currWaypointSegment, ref m_waypointPos, ref m_currPosition, ref m_currPositionOffset);
    }

    public void ResetToInitialOffset()
    {
        m_currWaypointDist = m_initialSettings.m_currWaypointDist;
        m_currWaypointSegment = m_initialSettings.m_currWaypointSegment;
        m_waypointPos = m_initialSettings.m_waypointPos;
        m_currPosition = m_initialSettings.m_currPosition;
        m_currPositionOffset = m_initialSettings.m_currPositionOffset;
    }

    /// <summary>
    /// The first pass resolves the centreline point with an immediate offset so the lateral offset
    /// can be measured. The second pass reapplies the offset using the measured m_centerOffset. The
    /// result is stored as the reset snapshot. With a zero step, the position is only written if
    /// the distance is already above zero.
    /// </summary>
    public void SetInitialOffset(bool isReverse, float offset = 0f)
    {
        m_currWaypointSegment = TrackBehaviour.GetRoutePointInMainCircuit(base.transform.position, null);
        UpdateWaypoint(0f, 0, true, ref m_currWaypointDist, ref m_currWaypointSegment, ref m_waypointPos, ref m_currPosition, ref m_currPositionOffset);
        m_centerOffset = GetCurrTrackOffset();
        UpdateWaypoint(0f, 0, true, ref m_currWaypointDist, ref m_currWaypointSegment, ref m_waypointPos, ref m_currPosition, ref m_currPositionOffset);
        m_initialSettings = new TrackableSetting(m_currWaypointDist, m_currWaypointSegment, m_waypointPos, m_currPosition, m_currPositionOffset);
    }

    private void Awake()
    {
        ResetPosition(null, 0.01f);
    }

    private void Update()
    {
        float deltaTime = Time.deltaTime;
        // Exponential decay. For example, with amount 2, deltaTime 0.02 and speed 3, the step is
        // 0.12, leaving 1.88 for the next frame.
        float moveStep = m_currMoveAmount * deltaTime * m_moveSpeed;
        m_currMoveAmount -= moveStep;
        // Snaps values within ±0.05 to zero so the decay ends. The step computed on the snapping
        // frame is then not applied.
        if (m_currMoveAmount < 0f && m_currMoveAmount >= -0.05f)
        {
            m_currMoveAmount = 0f;
        }
        else if (m_currMoveAmount > 0f && m_currMoveAmount <= 0.05f)
        {
            m_currMoveAmount = 0f;
        }
        if (m_currMoveAmount != 0f)
        {
            UpdateWaypoint(moveStep, m_currMoveDir.x > 0 ? 1 : 0, false, ref m_currWaypointDist, ref m_currWaypointSegment, ref m_waypointPos, ref m_currPosition, ref m_currPositionOffset);
        }
        if (m_currWaypointSegment != null)
        {
            // Red shows the lateral part of the gap between the transform and the tracked point;
            // green shows the whole gap.
            Vector3 to = m_currPosition - base.transform.position;
            Vector3 rightOffset = Vector3.Project(to, RightVector);
            Debug.DrawLine(base.transform.position, base.transform.position + rightOffset, Color.red);
            Debug.DrawLine(base.transform.position, base.transform.position + (m_currPosition - base.transform.position), Color.green);
        }
    }

    /// <summary>
    /// In immediate mode, y moves the point at once and the offset snaps into place. Otherwise y is
    /// added to the pending amount, which Update spends over later frames.
    /// </summary>
    public void MoveWithTouchDelta(Vector2 movement, bool immidiate = false)
    {
        if (immidiate)
        {
            UpdateWaypoint(movement.y, movement.x > 0 ? 1 : 0, immidiate, ref m_currWaypointDist, ref m_currWaypointSegment, ref m_waypointPos, ref m_currPosition, ref m_currPositionOffset);
        }
        else
        {
            m_currMoveAmount += movement.y;
            m_currMoveDir = new Vector2(movement.x, m_currMoveAmount);
        }
    }

    public void MoveWithPosition(Vector3 position)
    {
        // The step is a magnitude, so it never moves backward; its size is the distance from the
        // current centreline point to the given position.
        UpdateWaypoint((m_waypointPos - position).magnitude, m_currMoveDir.x > 0 ? 1 : 0, true, ref m_currWaypointDist, ref m_currWaypointSegment, ref m_waypointPos, ref m_currPosition, ref m_currPositionOffset);
    }

    /// <summary>
    /// Predicts the tracked position delta units ahead by running UpdateWaypoint on local copies,
    /// with a new segment built from the current one. The object's own progress fields are left
    /// unchanged.
    /// </summary>
    public Vector3 GetTrackablePosition(float delta)
    {
        float wayPointDist = m_currWaypointDist;
        WaypointSegment waypointSegment = new WaypointSegment(m_currWaypointSegment);
        Vector3 waypointPos = new Vector3(m_waypointPos.x, m_waypointPos.y, m_waypointPos.z);
        Vector3 currPos = new Vector3(m_currPosition.x, m_currPosition.y, m_currPosition.z);
        Vector3 currPosOffset = new Vector3(m_currPositionOffset.x, m_currPositionOffset.y, m_currPositionOffset.z);
        UpdateWaypoint(delta, 0, true, ref wayPointDist, ref waypointSegment, ref waypointPos, ref currPos, ref currPosOffset);
        return currPos;
    }

    /// <summary>
    /// Adds amount to the distance. While the distance is negative it steps to previous segments,
    /// adding each one's length. For example, distance 2 with amount -5 gives -3, and a previous
    /// segment of length 10 turns that into 7. While the distance is positive it either resolves a
    /// point inside the current segment or subtracts the segment length and steps forward. If no
    /// neighbour exists, amount is taken back and the position stays as it was. An exact zero
    /// writes no position.
    /// </summary>
    private void UpdateWaypoint(float amount, int bifurcationDir, bool immidiate, ref float wayPointDist, ref WaypointSegment wayPointSegment, ref Vector3 wayPointPos, ref Vector3 currPos, ref Vector3 currPosOffset)
    {
        wayPointDist += amount;
        while (wayPointDist < 0f)
        {
            if (GetPreviousWaypoint(ref wayPointSegment, bifurcationDir))
            {
                wayPointDist += wayPointSegment.totalDist;
            }
            else
            {
                wayPointDist -= amount;
                break;
            }
        }
        if (wayPointSegment == null)
        {
            return;
        }
        while (wayPointDist > 0f)
        {
            if (wayPointDist < wayPointSegment.totalDist)
            {
                wayPointPos = wayPointSegment.GetPointFromStart(wayPointDist);
                currPos = wayPointPos;
                if (wayPointSegment != null && wayPointSegment.next != null && wayPointSegment.next.trackPart != null)
                {
                    m_currTrackLength = wayPointSegment.next.trackPart.GetWidth();
                }
                // For example, width 10 and m_centerOffset 0.5 give 10 * 0.45 * 0.5 = 2.25 units
                // along the cross-product axis.
                float sideOffset = m_currTrackLength * 0.45f * m_centerOffset;
                Vector3 right = Vector3.Cross(wayPointSegment.Direction.normalized, wayPointSegment.GetUp(wayPointDist).normalized);
                // When not immediate, each call moves the offset a deltaTime fraction toward its
                // target, so lane changes ease in.
                currPosOffset = (immidiate ? (right * sideOffset) : Vector3.Lerp(currPosOffset, right * sideOffset, Time.deltaTime));
                currPos += currPosOffset;
                return;
            }
            wayPointDist -= wayPointSegment.totalDist;
            // On failure the segment is unchanged, so re-adding its length and taking back amount
            // returns the distance to its starting value.
            if (!GetNextWaypoint(ref wayPointSegment, bifurcationDir))
            {
                wayPointDist += wayPointSegment.totalDist;
                wayPointDist -= amount;
                break;
            }
        }
    }

    /// <summary>
    /// Projects the gap from the transform to the tracked point onto RightVector and divides by
    /// half the width. For example, a lateral gap of 2 on a width of 8 gives 0.5. The sign comes
    /// from the dot product with the next entity's Right. This needs a segment whose next entity
    /// has a track part.
    /// </summary>
    private float GetCurrTrackOffset()
    {
        float width = m_currWaypointSegment.next.trackPart.GetWidth();
        Vector3 to = m_currPosition - base.transform.position;
        Vector3 rightOffset = Vector3.Project(to, RightVector);
        Vector3 offsetToPath = base.transform.position - (base.transform.position + rightOffset);
        float magnitude = offsetToPath.magnitude;
        float side = Vector3.Dot(offsetToPath.normalized, m_currWaypointSegment.next.Right);
        if (side > 0f)
        {
            return -(magnitude / (width * 0.5f));
        }
        return magnitude / (width * 0.5f);
    }

    private float GetDistanceToNextWaypoint(WaypointSegment waypointSegment)
    {
        return (waypointSegment.next.Position - waypointSegment.points[0]).magnitude;
    }

    private float GetCurrDistanceToNextWaypoint()
    {
        return (m_waypointPos - m_currWaypointSegment.points[0]).magnitude;
    }

    private Vector3 GetPositionInSegment(WaypointSegment waypointSegment, float distance)
    {
        return Vector3.Lerp(waypointSegment.points[0], waypointSegment.next.Position, Mathf.InverseLerp(0f, GetDistanceToNextWaypoint(waypointSegment), distance));
    }

    /// <summary>
    /// Builds the segment one step forward. The old next becomes previous, old nextNext becomes
    /// next, old previous becomes prevPrevious, and a successor of nextNext becomes the new
    /// nextNext. bifurcationDir picks that successor only when there are several. Returns false
    /// when nextNext is missing.
    /// </summary>
    private bool GetNextWaypoint(ref WaypointSegment waypointSegment, int bifurcationDir = 0)
    {
        WaypointEntity nextNext = waypointSegment.nextNext;
        if (nextNext == null)
        {
            return false;
        }
        WaypointEntity nextNext2;
        if (nextNext.next == null || nextNext.next.Count == 0)
        {
            nextNext2 = null;
        }
        else if (nextNext.next.Count > 1)
        {
            nextNext2 = nextNext.next[bifurcationDir];
        }
        else
        {
            nextNext2 = nextNext.next[0];
        }
        waypointSegment = WaypointCircuit.GetWaypointSegment(waypointSegment.next, nextNext, waypointSegment.previous, nextNext2);
        return true;
    }

    /// <summary>
    /// Mirror of GetNextWaypoint: shifts the segment one step back and uses bifurcationDir to pick
    /// among several predecessors.
    /// </summary>
    private bool GetPreviousWaypoint(ref WaypointSegment waypointSegment, int bifurcationDir = 0)
    {
        WaypointEntity prevPrevious = waypointSegment.prevPrevious;
        if (prevPrevious == null)
        {
            return false;
        }
        WaypointEntity previous;
        if (prevPrevious.previous == null || prevPrevious.previous.Count == 0)
        {
            previous = null;
        }
        else if (prevPrevious.previous.Count > 1)
        {
            previous = prevPrevious.previous[bifurcationDir];
        }
        else
        {
            previous = prevPrevious.previous[0];
        }
        waypointSegment = WaypointCircuit.GetWaypointSegment(prevPrevious, waypointSegment.previous, previous, waypointSegment.next);
        return true;
    }

    private void OnDrawGizmos()
    {
        if (m_currWaypointSegment != null && m_currWaypointSegment.IsValid())
        {
            m_currWaypointSegment.Draw();
            Gizmos.color = Color.yellow;
            Gizmos.DrawSphere(m_currPosition, 0.5f);
            // Uses the implicit Vector3 conversion of WaypointEntity, lifted 0.1 along each
            // entity's up so the line sits above the track.
            Gizmos.DrawLine(m_currWaypointSegment.previous + m_currWaypointSegment.previous.Up * 0.1f, m_currWaypointSegment.next + m_currWaypointSegment.next.Up * 0.1f);
        }
    }
}
