/*
 * A state of the track editor's auto-connect search: the end of a road being laid on the world
 * occupation grid. Position is the grid cell of the road's last tile (where a track part's target
 * sits), Rotation the road's direction there (forward and up always along grid axes), Width its
 * width; the next part would start one cell forward. Two nodes with the same cell, direction and
 * width are the same state and have the same hash. A node reached by the search also keeps the
 * track part laid next to it (partPivot/partRotation: where that part's pivot sits and how it is
 * turned), its parent node and the costs.
 */
using UnityEngine;

class AStarVoxelNode
{
	internal readonly Vector3Int Position;
	internal readonly Quaternion Rotation;
	internal readonly TrackPartWidth Width;
	internal readonly Vector3Int Forward;
	internal readonly Vector3Int Up;
	internal readonly uint hash;

	internal AStarVoxelNode parent;
	internal TrackPartInfoEntity part;
	internal Vector3Int partPivot;
	internal Quaternion partRotation;

	internal float g;
	internal float h;
	internal int heapIndex = -1;

	internal AStarVoxelNode(Vector3Int position, Quaternion rotation, TrackPartWidth width)
	{
		Position = position;
		Width = width;
		Forward = AxisOf(rotation * Vector3.forward);
		Up = AxisOf(rotation * Vector3.up);
		if (Forward == Up || Forward.x == -Up.x && Forward.y == -Up.y && Forward.z == -Up.z)
		{
			// Never happens for a turn made of right angles; pick an up at right angles.
			Up = Forward.y == 0 ? new Vector3Int(0, 1, 0) : new Vector3Int(0, 0, 1);
		}
		Rotation = Quaternion.LookRotation(Forward.ToVector3(), Up.ToVector3());

		uint orientation = (uint)(AxisIndex(Forward) * 6 + AxisIndex(Up));
		hash = ((uint)(position.x + 64) & 255)
			| (((uint)(position.y + 32) & 127) << 8)
			| (((uint)(position.z + 64) & 255) << 15)
			| (orientation << 23)
			| (((uint)width & 3) << 29);
	}

	internal float F
	{
		get { return g + h; }
	}

	/// <summary>
	/// The cell one step forward: where a part laid after this node has its pivot.
	/// </summary>
	internal Vector3Int NextCell
	{
		get { return Add(Position, Forward); }
	}

	internal bool SameState(AStarVoxelNode other)
	{
		return other != null && Position == other.Position && Forward == other.Forward && Up == other.Up && Width == other.Width;
	}

	internal static Vector3Int Add(Vector3Int a, Vector3Int b)
	{
		return new Vector3Int(a.x + b.x, a.y + b.y, a.z + b.z);
	}

	internal static Vector3Int Sub(Vector3Int a, Vector3Int b)
	{
		return new Vector3Int(a.x - b.x, a.y - b.y, a.z - b.z);
	}

	/// <summary>
	/// The grid axis (unit vector) nearest to a direction.
	/// </summary>
	internal static Vector3Int AxisOf(Vector3 v)
	{
		float ax = Mathf.Abs(v.x);
		float ay = Mathf.Abs(v.y);
		float az = Mathf.Abs(v.z);
		if (ax >= ay && ax >= az)
		{
			return new Vector3Int(v.x >= 0f ? 1 : -1, 0, 0);
		}
		if (ay >= az)
		{
			return new Vector3Int(0, v.y >= 0f ? 1 : -1, 0);
		}
		return new Vector3Int(0, 0, v.z >= 0f ? 1 : -1);
	}

	private static int AxisIndex(Vector3Int axis)
	{
		if (axis.x != 0)
		{
			return axis.x > 0 ? 0 : 1;
		}
		if (axis.y != 0)
		{
			return axis.y > 0 ? 2 : 3;
		}
		return axis.z > 0 ? 4 : 5;
	}
}
