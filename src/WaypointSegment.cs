using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The stretch of road between two waypoints (previous and next), with the waypoints before and
/// after it (prevPrevious, nextNext) that bend it: a Catmull-Rom curve sampled into points, from
/// previous (points[0]) to next. A point defined in it gives the track distance at that place.
/// </summary>
public class WaypointSegment
{
	private const int CURVE_STEPS = 4;

	public WaypointEntity previous;
	public WaypointEntity next;
	public WaypointEntity prevPrevious;
	public WaypointEntity nextNext;

	public Vector3[] points;
	public float totalDist;

	private float m_pointRatio;		// where the defined point lies: 0 at previous, 1 at next

	public WaypointSegment(WaypointEntity previous, WaypointEntity next, WaypointEntity prevPrevious, WaypointEntity nextNext)
	{
		this.previous = previous;
		this.next = next;
		this.prevPrevious = prevPrevious;
		this.nextNext = nextNext;
		BuildPoints();
	}

	public WaypointSegment(WaypointSegment other)
	{
		previous = other.previous;
		next = other.next;
		prevPrevious = other.prevPrevious;
		nextNext = other.nextNext;
		points = (Vector3[])other.points.Clone();
		totalDist = other.totalDist;
		m_pointRatio = other.m_pointRatio;
	}

	/// <summary>
	/// Unit direction from previous to next.
	/// </summary>
	public Vector3 Direction { get { return (next.Position - previous.Position).normalized; } }

	/// <summary>
	/// Waypoint distance (counted back from the end) at the defined point.
	/// </summary>
	public float Distance { get { return Mathf.Lerp(previous.distance, next.distance, m_pointRatio); } }

	/// <summary>
	/// Distance from the start at the defined point.
	/// </summary>
	public float DistanceFromStart { get { return Mathf.Lerp(previous.distanceFromStart, next.distanceFromStart, m_pointRatio); } }

	public Vector3 GetUp(float distance)
	{
		return Vector3.Lerp(previous.Up, next.Up, Ratio(distance)).normalized;
	}

	/// <summary>
	/// The point of the curve that lies this far along it from previous.
	/// </summary>
	public Vector3 GetPointFromStart(float distance)
	{
		if (distance <= 0f)
		{
			return points[0];
		}
		for (int i = 1; i < points.Length; i++)
		{
			float length = Vector3.Distance(points[i - 1], points[i]);
			if (distance <= length)
			{
				return length > 0f ? Vector3.Lerp(points[i - 1], points[i], distance / length) : points[i];
			}
			distance -= length;
		}
		return points[points.Length - 1];
	}

	/// <summary>
	/// The point of the curve closest to the position.
	/// </summary>
	public Vector3 GetClosestPosition(Vector3 position)
	{
		float along;
		return Closest(position, out along);
	}

	/// <summary>
	/// Remembers where the position lies along the segment, for Distance and DistanceFromStart.
	/// </summary>
	public void DefinePointInSegment(Vector3 position)
	{
		float along;
		Closest(position, out along);
		m_pointRatio = Ratio(along);
	}

	public List<WaypointEntity> GetWaypointsInSegment()
	{
		List<WaypointEntity> waypoints = new List<WaypointEntity>(4);
		if (prevPrevious != null)
		{
			waypoints.Add(prevPrevious);
		}
		waypoints.Add(previous);
		waypoints.Add(next);
		if (nextNext != null)
		{
			waypoints.Add(nextNext);
		}
		return waypoints;
	}

	public bool IsValid()
	{
		return previous != null && next != null && points != null && points.Length > 1;
	}

	public void Draw()
	{
		Gizmos.color = Color.cyan;
		for (int i = 1; i < points.Length; i++)
		{
			Gizmos.DrawLine(points[i - 1], points[i]);
		}
	}

	private void BuildPoints()
	{
		Vector3 p1 = previous.Position;
		Vector3 p2 = next.Position;
		Vector3 p0 = prevPrevious != null ? prevPrevious.Position : p1 - (p2 - p1);
		Vector3 p3 = nextNext != null ? nextNext.Position : p2 + (p2 - p1);

		points = new Vector3[CURVE_STEPS + 1];
		totalDist = 0f;
		for (int i = 0; i <= CURVE_STEPS; i++)
		{
			float t = (float)i / CURVE_STEPS;
			float t2 = t * t;
			float t3 = t2 * t;
			points[i] = 0.5f * ((2f * p1) + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
			if (i > 0)
			{
				totalDist += Vector3.Distance(points[i - 1], points[i]);
			}
		}
	}

	private Vector3 Closest(Vector3 position, out float along)
	{
		Vector3 best = points[0];
		float bestSqr = float.PositiveInfinity;
		along = 0f;
		float walked = 0f;
		for (int i = 1; i < points.Length; i++)
		{
			Vector3 candidate = Vector3Utils.NearestPointOnFiniteLine(points[i - 1], points[i], position);
			float sqr = (candidate - position).sqrMagnitude;
			if (sqr < bestSqr)
			{
				bestSqr = sqr;
				best = candidate;
				along = walked + Vector3.Distance(points[i - 1], candidate);
			}
			walked += Vector3.Distance(points[i - 1], points[i]);
		}
		return best;
	}

	private float Ratio(float distance)
	{
		return totalDist > 0f ? Mathf.Clamp01(distance / totalDist) : 0f;
	}
}
