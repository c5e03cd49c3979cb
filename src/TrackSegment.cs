using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A run of road parts with no fork or join inside: the ids of its parts in driving order, where
/// its first part lies and how it is turned, and which segments lead into its start (si, one
/// entry per entry point of the first part) and out of its end (so, one entry per exit of the
/// last part), up to the last one joined, -1 where one before it is not. Segment 0 is the main
/// one: it starts with the start line, whose grid cell is p; it is cyclic when its end leads
/// straight back into the start line.
/// </summary>
[Serializable]
public class TrackSegment
{
	public List<int> parts = new List<int>();	// part ids in driving order
	public int[] p;								// tile of the first part (position / 5)
	public float[] tp;							// where the first built part's entry lies
	public float[] tr;							// how the first built part is turned (euler angles)
	public int[] si;							// segments whose end leads into this start
	public int[] so;							// segments whose start follows this end
	public bool isCyclic;

	[NonSerialized]
	public bool isMain;
	[NonSerialized]
	public TrackPart start;
	[NonSerialized]
	private TrackPart m_end;

	/// <summary>
	/// The last part; a segment made only of its first part ends where it starts.
	/// </summary>
	public TrackPart end
	{
		get { return m_end != null ? m_end : start; }
		set { m_end = value; }
	}

	/// <summary>
	/// Where the first part that the loader builds goes (the second one for the main segment, whose
	/// start line is already in the scene): built there as a pivot, it lands where it was saved.
	/// </summary>
	internal TransformContainer GetInitTarget()
	{
		Vector3 position = tp.FloatArrayToVector3();
		Quaternion rotation = Quaternion.Euler(tr.FloatArrayToVector3());
		return new TransformContainer(position, rotation);
	}

	/// <summary>
	/// Splits the road into segments: the main one from the start line, then the ones reached
	/// from it through the exits, in the order they are met, then any piece not joined to it.
	/// </summary>
	internal static List<TrackSegment> ConsolidateSegments(List<TrackPart> trackParts)
	{
		List<TrackSegment> segments = new List<TrackSegment>();
		if (trackParts == null || trackParts.Count == 0)
		{
			return segments;
		}

		TrackPart startLine = trackParts[0];
		for (int i = 0; i < trackParts.Count; i++)
		{
			if (trackParts[i] != null && trackParts[i].Entity != null && trackParts[i].Entity.isStartline)
			{
				startLine = trackParts[i];
				break;
			}
		}

		HashSet<TrackPart> visited = new HashSet<TrackPart>();
		Queue<TrackSegment> pending = new Queue<TrackSegment>();

		TrackSegment main = CreateSegment(startLine, startLine, visited);
		main.isMain = true;
		segments.Add(main);
		pending.Enqueue(main);
		FollowExits(segments, pending, startLine, visited);

		// pieces that the main road does not lead to: first those with a beginning, then loops
		for (int pass = 0; pass < 2; pass++)
		{
			for (int i = 0; i < trackParts.Count; i++)
			{
				TrackPart part = trackParts[i];
				if (part == null || visited.Contains(part) || (pass == 0 && !IsSegmentStart(part, startLine)))
				{
					continue;
				}
				TrackSegment segment = CreateSegment(part, startLine, visited);
				segments.Add(segment);
				pending.Enqueue(segment);
				FollowExits(segments, pending, startLine, visited);
			}
		}

		LinkSegments(segments);
		return segments;
	}

	static void FollowExits(List<TrackSegment> segments, Queue<TrackSegment> pending, TrackPart startLine, HashSet<TrackPart> visited)
	{
		while (pending.Count > 0)
		{
			TrackSegment segment = pending.Dequeue();
			TrackPart[] nexts = segment.end.nexts;
			if (nexts == null)
			{
				continue;
			}
			for (int i = 0; i < nexts.Length; i++)
			{
				TrackPart next = nexts[i];
				if (next == null || visited.Contains(next) || !IsSegmentStart(next, startLine))
				{
					continue;
				}
				TrackSegment created = CreateSegment(next, startLine, visited);
				segments.Add(created);
				pending.Enqueue(created);
			}
		}
	}

	/// <summary>
	/// A part begins a segment unless it is the only exit of the part before it and that part is
	/// its only entry. The start line always begins the main segment.
	/// </summary>
	static bool IsSegmentStart(TrackPart part, TrackPart startLine)
	{
		if (part == startLine)
		{
			return true;
		}
		return !Chains(part.previous != null && part.previous.Length == 1 ? part.previous[0] : null, part);
	}

	static bool Chains(TrackPart from, TrackPart to)
	{
		return from != null && to != null
			&& from.nexts != null && from.nexts.Length == 1 && from.nexts[0] == to
			&& to.previous != null && to.previous.Length == 1 && to.previous[0] == from;
	}

	static TrackSegment CreateSegment(TrackPart first, TrackPart startLine, HashSet<TrackPart> visited)
	{
		TrackSegment segment = new TrackSegment();
		segment.start = first;
		segment.p = ToIntArray(first.transform.position.InGridNormalize());

		TrackPart current = first;
		visited.Add(current);
		segment.parts.Add(current.Entity.id);
		while (true)
		{
			TrackPart next = current.nexts != null && current.nexts.Length == 1 ? current.nexts[0] : null;
			if (!Chains(current, next) || next == startLine || visited.Contains(next))
			{
				break;
			}
			current = next;
			visited.Add(current);
			segment.parts.Add(current.Entity.id);
		}
		segment.end = current;
		segment.isCyclic = Chains(current, first);

		// the main segment's start line stays in the scene; the loader builds from its second part
		TrackPart firstBuilt = first;
		if (first == startLine)
		{
			firstBuilt = first != current ? first.nexts[0] : null;
		}
		if (firstBuilt != null)
		{
			Transform pivot = firstBuilt.pivot;
			Vector3 entry = pivot != null ? pivot.position : firstBuilt.transform.position;
			segment.tp = entry.ToFloatArray();
			Vector3 euler = firstBuilt.transform.rotation.eulerAngles;
			segment.tr = new float[] { Mathf.Round(euler.x), Mathf.Round(euler.y), Mathf.Round(euler.z) };
		}
		return segment;
	}

	static void LinkSegments(List<TrackSegment> segments)
	{
		for (int s = 0; s < segments.Count; s++)
		{
			TrackSegment segment = segments[s];
			if (segment.isCyclic)
			{
				segment.si = new int[0];
				segment.so = new int[0];
				continue;
			}

			segment.si = Links(segments, segment.start.previous, false);
			segment.so = Links(segments, segment.end.nexts, true);
		}
	}

	/// <summary>
	/// The segments joined at each entry point (or exit), up to the last one joined: a -1 keeps the
	/// place of one not joined before it, and a start or end joined to nothing has no entry.
	/// </summary>
	static int[] Links(List<TrackSegment> segments, TrackPart[] parts, bool byStart)
	{
		parts = parts ?? new TrackPart[0];
		int count = parts.Length;
		while (count > 0 && IndexOf(segments, parts[count - 1], byStart) == -1)
		{
			count--;
		}
		int[] links = new int[count];
		for (int i = 0; i < count; i++)
		{
			links[i] = IndexOf(segments, parts[i], byStart);
		}
		return links;
	}

	static int IndexOf(List<TrackSegment> segments, TrackPart part, bool byStart)
	{
		if (part == null)
		{
			return -1;
		}
		for (int s = 0; s < segments.Count; s++)
		{
			if ((byStart ? segments[s].start : segments[s].end) == part)
			{
				return s;
			}
		}
		return -1;
	}

	static int[] ToIntArray(Vector3 v)
	{
		return new int[] { Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y), Mathf.RoundToInt(v.z) };
	}
}
