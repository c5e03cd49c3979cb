/*
 * Base of the track editor's auto-connect searches: A* over the ways of laying track parts from
 * one open end of the road (StartNode) to the other (EndNode). A node is the end of a road laid so
 * far (see AStarVoxelNode); its successors are the nodes reached by laying one more known track
 * part of the right width there, when the part fits in the world occupation grid without
 * overlapping the track. A forward search grows the road from StartNode; a backward search grows
 * it from EndNode back towards StartNode, laying each part before the road instead of after it.
 * The open list is kept as a binary heap on the estimated cost (the cells walked plus a weighted
 * distance to the goal). ValidSolution checks that the parts of a found road do not overlap each
 * other and keeps their ids, in track order, in Solution.
 */
using System.Collections.Generic;
using UnityEngine;

abstract class Astar
{
	protected const int MAX_SEARCHES = 20000;

	private const float PART_COST = 0.5f;
	private const float HEURISTIC_WEIGHT = 1.5f;
	private const float TURN_COST = 2f;

	/// <summary>
	/// A track part that can be laid: where its target sits and how it is turned, from its pivot
	/// (grid cells and the part's own axes), and the road width on entering and on leaving it.
	/// </summary>
	private class PartMove
	{
		internal TrackPartInfoEntity entity;
		internal Vector3Int targetOffset;
		internal Quaternion targetRotation;
		internal TrackPartWidth widthIn;
		internal TrackPartWidth widthOut;
		internal bool hasOccupation;
	}

	private readonly List<PartMove> m_moves;

	protected AStarVoxelNode StartNode { get; private set; }
	protected AStarVoxelNode EndNode { get; private set; }

	/// <summary>
	/// Ids of the parts of the road found, from the one laid after StartNode to the one before
	/// EndNode; null until a search succeeds.
	/// </summary>
	internal List<int> Solution { get; private set; }

	/// <summary>
	/// Reads the known track parts, so build it on the main thread; the search itself may run on
	/// any thread.
	/// </summary>
	protected Astar(AStarVoxelNode start, AStarVoxelNode end)
	{
		StartNode = start;
		EndNode = end;
		m_moves = BuildMoves();
	}

	internal bool Search()
	{
		Solution = null;
		StartNode.parent = null;
		StartNode.g = 0f;
		EndNode.parent = null;
		EndNode.g = 0f;
		StartNode.h = Heuristic(StartNode, EndNode);
		EndNode.h = Heuristic(EndNode, StartNode);
		StartNode.heapIndex = 0;
		EndNode.heapIndex = 0;
		return InternalSearch();
	}

	protected abstract bool InternalSearch();

	/// <summary>
	/// Takes the open node of least estimated cost into current. Answers true when it is the goal;
	/// otherwise closes it and opens (or improves) its successors.
	/// </summary>
	protected bool ProcessNextSuccessor(List<AStarVoxelNode> open, Dictionary<uint, AStarVoxelNode> openDic,
		Dictionary<uint, bool> closed, ref AStarVoxelNode current, AStarVoxelNode goal)
	{
		if (open.Count == 0)
		{
			return false;
		}

		current = HeapPop(open);
		if (openDic.TryGetValue(current.hash, out AStarVoxelNode listed) && listed == current)
		{
			openDic.Remove(current.hash);
		}

		if (current.SameState(goal))
		{
			// Left open to a later, other road should this one not be valid.
			return true;
		}

		closed[current.hash] = true;

		bool backward = goal == StartNode;
		for (int i = 0; i < m_moves.Count; i++)
		{
			AStarVoxelNode next = backward ? Predecessor(current, m_moves[i]) : Successor(current, m_moves[i]);
			if (next == null || closed.ContainsKey(next.hash))
			{
				continue;
			}

			// The part is laid after "before": after current going forward, after next going backward.
			AStarVoxelNode before = backward ? next : current;
			if (!IsPartPlaceable(m_moves[i], before, goal))
			{
				continue;
			}

			float g = current.g + StepCost(current, next);
			AStarVoxelNode existing;
			if (openDic.TryGetValue(next.hash, out existing))
			{
				if (existing.g <= g)
				{
					continue;
				}
				existing.parent = current;
				existing.part = next.part;
				existing.partPivot = next.partPivot;
				existing.partRotation = next.partRotation;
				existing.g = g;
				HeapUp(open, existing.heapIndex);
				continue;
			}

			next.parent = current;
			next.g = g;
			next.h = Heuristic(next, goal);
			openDic[next.hash] = next;
			HeapPush(open, next);
		}

		return false;
	}

	/// <summary>
	/// Whether the road ending in the two nodes given (the one reached by the search holds the
	/// road; the other is the goal) joins them and its parts do not overlap one another. When so,
	/// the part ids are kept in Solution.
	/// </summary>
	protected bool ValidSolution(AStarVoxelNode startSide, AStarVoxelNode endSide)
	{
		if (!startSide.SameState(endSide))
		{
			return false;
		}

		bool forward = startSide.parent != null;
		AStarVoxelNode reached = forward ? startSide : endSide;

		List<AStarVoxelNode> road = new List<AStarVoxelNode>();
		for (AStarVoxelNode n = reached; n != null && n.part != null; n = n.parent)
		{
			road.Add(n);
		}
		if (forward)
		{
			// Collected from the end back; the backward search collects in track order already.
			road.Reverse();
		}

		Dictionary<Vector3Int, byte> occupied = new Dictionary<Vector3Int, byte>();
		List<int> ids = new List<int>();
		foreach (AStarVoxelNode n in road)
		{
			foreach (KeyValuePair<Vector3Int, byte> cell in PartCells(n.part, n.partPivot, n.partRotation))
			{
				byte used;
				if (occupied.TryGetValue(cell.Key, out used))
				{
					if ((used & cell.Value) != 0)
					{
						return false;
					}
					occupied[cell.Key] = (byte)(used | cell.Value);
				}
				else
				{
					occupied[cell.Key] = cell.Value;
				}
			}
			ids.Add(n.part.id);
		}

		Solution = ids;
		return true;
	}

	// ---- moves ----

	private static List<PartMove> BuildMoves()
	{
		List<PartMove> moves = new List<PartMove>();
		Dictionary<int, TrackPartDataXSkin> parts = TrackPartsFactory.trackPartsData;
		if (parts == null)
		{
			return moves;
		}

		List<int> ids = new List<int>(parts.Keys);
		ids.Sort((a, b) => Mathf.Abs(a) != Mathf.Abs(b) ? Mathf.Abs(a).CompareTo(Mathf.Abs(b)) : b.CompareTo(a));

		foreach (int id in ids)
		{
			// Only parts the editor can build (with a prefab) are laid.
			TrackPartInfoEntity entity = parts[id].data;
			if (entity == null || parts[id].prefab == null || entity.isStartline || entity.targets == null || entity.targets.Length != 1
				|| (entity.pivots != null && entity.pivots.Length > 1))
			{
				continue;
			}

			Vector3 pivot = entity.pivots != null && entity.pivots.Length == 1 ? entity.pivots[0].position : Vector3.zero;
			PartMove move = new PartMove();
			move.entity = entity;
			move.targetOffset = new Vector3Int(entity.targets[0].position - pivot);
			move.targetRotation = Quaternion.Euler(entity.targets[0].rotation);
			move.widthIn = entity.width;
			move.widthOut = entity.isWidthConnector ? entity.endWidth : entity.width;
			move.hasOccupation = OccupationOf(entity) != null;
			moves.Add(move);
		}
		return moves;
	}

	/// <summary>
	/// The road end after laying the part after node, or null when its width does not fit or it
	/// leaves the grid.
	/// </summary>
	private static AStarVoxelNode Successor(AStarVoxelNode node, PartMove move)
	{
		if (move.widthIn != node.Width)
		{
			return null;
		}

		Vector3Int pivot = node.NextCell;
		Vector3Int target = AStarVoxelNode.Add(pivot, Rotate(node.Rotation, move.targetOffset));
		if (!IsInGrid(target))
		{
			return null;
		}

		AStarVoxelNode next = new AStarVoxelNode(target, node.Rotation * move.targetRotation, move.widthOut);
		next.part = move.entity;
		next.partPivot = pivot;
		next.partRotation = node.Rotation;
		return next;
	}

	/// <summary>
	/// The road end before laying the part so that its target ends at node, or null when its width
	/// does not fit or it leaves the grid.
	/// </summary>
	private static AStarVoxelNode Predecessor(AStarVoxelNode node, PartMove move)
	{
		if (move.widthOut != node.Width)
		{
			return null;
		}

		Quaternion rotation = node.Rotation * Quaternion.Inverse(move.targetRotation);
		AStarVoxelNode turned = new AStarVoxelNode(node.Position, rotation, move.widthIn);
		Vector3Int pivot = AStarVoxelNode.Sub(node.Position, Rotate(turned.Rotation, move.targetOffset));
		Vector3Int before = AStarVoxelNode.Sub(pivot, turned.Forward);
		if (!IsInGrid(before) || !IsInGrid(pivot))
		{
			return null;
		}

		AStarVoxelNode previous = new AStarVoxelNode(before, turned.Rotation, move.widthIn);
		previous.part = move.entity;
		previous.partPivot = pivot;
		previous.partRotation = turned.Rotation;
		return previous;
	}

	/// <summary>
	/// Whether the part, laid after the node "before", fits in the world occupation grid without
	/// overlapping the track. Parts with no occupation data are taken to fill their pivot and
	/// target cells whole.
	/// </summary>
	private static bool IsPartPlaceable(PartMove move, AStarVoxelNode before, AStarVoxelNode goal)
	{
		byte[,,] world = TrackOccupation.worldOccupation;
		if (world == null)
		{
			return true;
		}
		if (move.hasOccupation)
		{
			return TrackOccupation.IsTrackPartWalkable(move.entity, before, goal);
		}

		foreach (KeyValuePair<Vector3Int, byte> cell in PartCells(move.entity, before.NextCell, before.Rotation))
		{
			Vector3Int c = cell.Key;
			if (TrackOccupation.IsOutTrackGridLimits(c.x, c.y, c.z) || (world[c.x, c.y, c.z] & cell.Value) != 0)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The grid cells a part laid with its pivot at pivot fills, with the eighths of each cell it
	/// fills (as in the world occupation grid).
	/// </summary>
	private static List<KeyValuePair<Vector3Int, byte>> PartCells(TrackPartInfoEntity entity, Vector3Int pivot, Quaternion rotation)
	{
		List<KeyValuePair<Vector3Int, byte>> cells = new List<KeyValuePair<Vector3Int, byte>>();
		byte[,,] occ = OccupationOf(entity);
		Vector3 origin = pivot.ToVector3();

		if (occ == null)
		{
			cells.Add(new KeyValuePair<Vector3Int, byte>(pivot, 255));
			Vector3 target = entity.targets[0].position - (entity.pivots != null && entity.pivots.Length == 1 ? entity.pivots[0].position : Vector3.zero);
			Vector3Int targetCell = new Vector3Int(origin + rotation * target);
			if (targetCell != pivot)
			{
				cells.Add(new KeyValuePair<Vector3Int, byte>(targetCell, 255));
			}
			return cells;
		}

		for (int i = 0; i < occ.GetLength(0); i++)
		{
			for (int j = 0; j < occ.GetLength(1); j++)
			{
				for (int k = 0; k < occ.GetLength(2); k++)
				{
					if (occ[i, j, k] != 0)
					{
						Vector3Int cell = new Vector3Int(origin + rotation * (new Vector3(i, j, k) - TrackPartOccupation.localOccOffset));
						cells.Add(new KeyValuePair<Vector3Int, byte>(cell, TrackOccupation.RotateTileOcc(rotation, occ[i, j, k])));
					}
				}
			}
		}
		return cells;
	}

	private static byte[,,] OccupationOf(TrackPartInfoEntity entity)
	{
		return string.IsNullOrEmpty(entity.tileOccupationCompacted) ? null : entity.OccupationArray;
	}

	private static Vector3Int Rotate(Quaternion rotation, Vector3Int v)
	{
		return new Vector3Int(rotation * v.ToVector3());
	}

	private static bool IsInGrid(Vector3Int c)
	{
		return c.x >= 0 && c.y >= 0 && c.z >= 0
			&& c.x <= TrackOccupation.GRID_DIMS_X * 2 && c.y <= TrackOccupation.GRID_DIMS_Y && c.z <= TrackOccupation.GRID_DIMS_Z * 2;
	}

	// ---- costs ----

	private static float StepCost(AStarVoxelNode from, AStarVoxelNode to)
	{
		return Manhattan(from.Position, to.Position) + PART_COST;
	}

	private static float Heuristic(AStarVoxelNode node, AStarVoxelNode goal)
	{
		float h = Manhattan(node.Position, goal.Position);
		if (node.Forward != goal.Forward)
		{
			h += TURN_COST;
		}
		return h * HEURISTIC_WEIGHT;
	}

	private static int Manhattan(Vector3Int a, Vector3Int b)
	{
		return Mathf.Abs(a.x - b.x) + Mathf.Abs(a.y - b.y) + Mathf.Abs(a.z - b.z);
	}

	// ---- open list as a binary heap on F ----

	private static void HeapPush(List<AStarVoxelNode> heap, AStarVoxelNode node)
	{
		node.heapIndex = heap.Count;
		heap.Add(node);
		HeapUp(heap, node.heapIndex);
	}

	private static AStarVoxelNode HeapPop(List<AStarVoxelNode> heap)
	{
		AStarVoxelNode top = heap[0];
		int last = heap.Count - 1;
		heap[0] = heap[last];
		heap[0].heapIndex = 0;
		heap.RemoveAt(last);
		if (heap.Count > 0)
		{
			HeapDown(heap, 0);
		}
		top.heapIndex = -1;
		return top;
	}

	private static void HeapUp(List<AStarVoxelNode> heap, int index)
	{
		while (index > 0)
		{
			int parentIndex = (index - 1) / 2;
			if (heap[parentIndex].F <= heap[index].F)
			{
				break;
			}
			Swap(heap, index, parentIndex);
			index = parentIndex;
		}
	}

	private static void HeapDown(List<AStarVoxelNode> heap, int index)
	{
		while (true)
		{
			int left = index * 2 + 1;
			int right = left + 1;
			int smallest = index;
			if (left < heap.Count && heap[left].F < heap[smallest].F)
			{
				smallest = left;
			}
			if (right < heap.Count && heap[right].F < heap[smallest].F)
			{
				smallest = right;
			}
			if (smallest == index)
			{
				return;
			}
			Swap(heap, index, smallest);
			index = smallest;
		}
	}

	private static void Swap(List<AStarVoxelNode> heap, int a, int b)
	{
		AStarVoxelNode t = heap[a];
		heap[a] = heap[b];
		heap[b] = t;
		heap[a].heapIndex = a;
		heap[b].heapIndex = b;
	}
}
