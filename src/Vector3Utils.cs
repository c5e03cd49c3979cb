// Vector helpers for placing objects on the track and following waypoints.
using UnityEngine;

public static class Vector3Utils
{
	private static Vector3[] m_allDirectionsWithDiagonal;

	/// <summary>
	/// The 26 unit directions from a cell to its neighbours: the six axes first (down leading),
	/// then the edge and corner diagonals.
	/// </summary>
	public static Vector3[] AllDirectionsWithDiagonal()
	{
		if (m_allDirectionsWithDiagonal == null)
		{
			var directions = new System.Collections.Generic.List<Vector3>
			{
				Vector3.down, Vector3.up, Vector3.forward, Vector3.back, Vector3.right, new Vector3(-1f, 0f, 0f)
			};
			for (int x = -1; x <= 1; x++)
			{
				for (int y = -1; y <= 1; y++)
				{
					for (int z = -1; z <= 1; z++)
					{
						if (Mathf.Abs(x) + Mathf.Abs(y) + Mathf.Abs(z) >= 2)
						{
							directions.Add(new Vector3(x, y, z).normalized);
						}
					}
				}
			}
			m_allDirectionsWithDiagonal = directions.ToArray();
		}
		return (Vector3[])m_allDirectionsWithDiagonal.Clone();
	}

	public static Vector3 RoundTo2Decimals(Vector3 v)
	{
		return new Vector3(Mathf.Round(v.x * 100f) / 100f, Mathf.Round(v.y * 100f) / 100f, Mathf.Round(v.z * 100f) / 100f);
	}

	/// <summary>
	/// Whether the target lies ahead of the origin along the forward direction.
	/// </summary>
	public static bool IsInFront(Vector3 origin, Vector3 target, Vector3 forward)
	{
		return Vector3.Dot(target - origin, forward) > 0f;
	}

	/// <summary>
	/// The point of the segment from start to end that is closest to the point.
	/// </summary>
	public static Vector3 NearestPointOnFiniteLine(Vector3 start, Vector3 end, Vector3 point)
	{
		Vector3 line = end - start;
		float length = line.magnitude;
		if (length < 1E-05f)
		{
			return start;
		}
		Vector3 direction = line / length;
		float distance = Mathf.Clamp(Vector3.Dot(point - start, direction), 0f, length);
		return start + direction * distance;
	}
}
