// Vector helpers of the track editor and the track files: tile and detailed grids, comparison, array conversions.
using UnityEngine;

public static class VectorExtensions
{
	private const float TILE_SIZE = 5f;								// side of a track tile
	private const float DETAILED_CELL_SIZE = TILE_SIZE / 8;			// detailed (object) grid: 8 cells per tile side
	private const int TRACK_GRID_CENTER_X = 24;						// cell of the world origin in TrackOccupation's grid
	private const int TRACK_GRID_CENTER_Z = 24;
	private const float EQUAL_TOLERANCE = 0.0001f;

	/// <summary>
	/// Tile coordinates of a position: tile centres sit on multiples of the tile size.
	/// </summary>
	public static Vector3 InGridNormalize(this Vector3 v)
	{
		return new Vector3(Mathf.Round(v.x / TILE_SIZE), Mathf.Round(v.y / TILE_SIZE), Mathf.Round(v.z / TILE_SIZE));
	}

	/// <summary>
	/// The centre of the tile the position is in.
	/// </summary>
	public static Vector3 SnapToGrid(this Vector3 v)
	{
		return v.InGridNormalize() * TILE_SIZE;
	}

	/// <summary>
	/// Cell of the track occupation grid, whose origin cell is (24, 0, 24).
	/// </summary>
	public static Vector3 InTrackGrid(this Vector3 v)
	{
		return v.InGridNormalize() + new Vector3(TRACK_GRID_CENTER_X, 0, TRACK_GRID_CENTER_Z);
	}

	/// <summary>
	/// Detailed cell coordinates, counted from the corner the position is measured from.
	/// </summary>
	public static Vector3 InDetailedGridNormalize(this Vector3 v)
	{
		return new Vector3(Mathf.Floor(v.x / DETAILED_CELL_SIZE), Mathf.Floor(v.y / DETAILED_CELL_SIZE), Mathf.Floor(v.z / DETAILED_CELL_SIZE));
	}

	/// <summary>
	/// Rounds each component to a multiple of the detailed cell size.
	/// </summary>
	public static Vector3 SnapToDetailedGrid(this Vector3 v)
	{
		return new Vector3(Mathf.Round(v.x / DETAILED_CELL_SIZE), Mathf.Round(v.y / DETAILED_CELL_SIZE), Mathf.Round(v.z / DETAILED_CELL_SIZE)) * DETAILED_CELL_SIZE;
	}

	public static bool IsEqual(this Vector3 a, Vector3 b)
	{
		return Mathf.Abs(a.x - b.x) < EQUAL_TOLERANCE && Mathf.Abs(a.y - b.y) < EQUAL_TOLERANCE && Mathf.Abs(a.z - b.z) < EQUAL_TOLERANCE;
	}

	public static float[] ToFloatArray(this Vector3 v)
	{
		return new float[] { v.x, v.y, v.z };
	}

	/// <summary>
	/// Missing components read as 0.
	/// </summary>
	public static Vector3 FloatArrayToVector3(this float[] a)
	{
		if (a == null)
		{
			return Vector3.zero;
		}
		return new Vector3(a.Length > 0 ? a[0] : 0f, a.Length > 1 ? a[1] : 0f, a.Length > 2 ? a[2] : 0f);
	}

	/// <summary>
	/// Missing components read as 0.
	/// </summary>
	public static Vector3 IntArrayToVector3(this int[] a)
	{
		if (a == null)
		{
			return Vector3.zero;
		}
		return new Vector3(a.Length > 0 ? a[0] : 0, a.Length > 1 ? a[1] : 0, a.Length > 2 ? a[2] : 0);
	}
}
