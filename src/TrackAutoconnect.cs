/*
 * The track editor's auto-connect: when the player drags from an open end of the road onto another
 * open end, it looks for a road of known track parts that joins them and builds it. The road is
 * always laid forward from a target (an end with no next part): from the end dragged from, or from
 * the one dropped on when the drag started at a pivot. It may end at a pivot (an end with no
 * previous part: the road joins it the usual way) or at another target (met head on; the editor
 * then turns the side that is not connected to the start line round). Two pivots cannot be joined
 * this way. Two A* searches, one forward from the start and one backward from the goal, run on
 * their own threads while the editor shows the autocomplete modal; the first road found is built
 * as previews and added to the track. The modal's cancel button, or a time-out, stops them both
 * (stopAllSearches).
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

class TrackAutoconnect : KartMonoBehaviour
{
	private const double SEARCH_TIMEOUT_SECONDS = 20.0;

	/// <summary>
	/// Read by the searches at every step; set to end them all.
	/// </summary>
	internal static volatile bool stopAllSearches;

	private static TrackAutoconnect s_instance;

	private TrackPartConnector2 m_start;
	private Astar[] m_searches;
	private Thread[] m_threads;
	private int[] m_results;
	private System.Diagnostics.Stopwatch m_watch;
	private bool m_searching;
	private bool m_cancelled;

	/// <summary>
	/// The auto-connect of the scene; one is made when the scene has none.
	/// </summary>
	internal static TrackAutoconnect instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = FindObjectOfType<TrackAutoconnect>();
			}
			if (s_instance == null)
			{
				s_instance = new GameObject("TrackAutoconnect").AddComponent<TrackAutoconnect>();
			}
			return s_instance;
		}
	}

	internal bool IsSearching
	{
		get { return m_searching; }
	}

	/// <summary>
	/// Ids of the parts of the last road found, in the order they are laid from the start end.
	/// </summary>
	internal List<int> LastRoad { get; private set; }

	void Awake()
	{
		if (s_instance == null)
		{
			s_instance = this;
		}
	}

	void OnDestroy()
	{
		if (m_searching)
		{
			stopAllSearches = true;
		}
		if (s_instance == this)
		{
			s_instance = null;
		}
	}

	internal void InitializeAutoconnect(TrackPartConnector2 from, TrackPartConnector2 to)
	{
		if (m_searching || from == null || to == null || from.part == null || to.part == null)
		{
			return;
		}

		TrackPartConnector2 start;
		TrackPartConnector2 end;
		if (!from.isPivot)
		{
			start = from;
			end = to;
		}
		else if (!to.isPivot)
		{
			start = to;
			end = from;
		}
		else
		{
			ShowMessage("Can't connect these ends!");
			return;
		}

		if (end.isPivot == start.isPivot && TrackPartHelper.IsPartConnectedToPart(start.part, end.part))
		{
			// Meeting head on needs one side turned round, which only a side apart from it allows.
			ShowMessage("Can't connect these ends!");
			return;
		}

		TrackOccupation.GenerateVoxelWorld(false);

		AStarVoxelNode startNode = StartNodeOf(start);
		AStarVoxelNode endNode = GoalNodeOf(end);

		m_start = start;
		LastRoad = null;
		m_cancelled = false;
		stopAllSearches = false;

		m_searches = new Astar[]
		{
			new AStarForward(startNode, endNode),
			new AStarBackward(StartNodeOf(start), GoalNodeOf(end)),
		};
		m_results = new int[m_searches.Length];
		m_threads = new Thread[m_searches.Length];
		for (int i = 0; i < m_searches.Length; i++)
		{
			int index = i;
			Astar search = m_searches[i];
			m_threads[i] = new Thread(() =>
			{
				bool found = false;
				try
				{
					found = search.Search();
				}
				catch (System.Exception e)
				{
					Debug.LogException(e);
				}
				Interlocked.Exchange(ref m_results[index], found ? 1 : -1);
			});
			m_threads[i].IsBackground = true;
		}

		m_searching = true;
		m_watch = System.Diagnostics.Stopwatch.StartNew();
		SetModalActive(true);

		for (int i = 0; i < m_threads.Length; i++)
		{
			m_threads[i].Start();
		}
	}

	/// <summary>
	/// Cancels the searches under way; nothing is built.
	/// </summary>
	internal void StopAllSearches()
	{
		stopAllSearches = true;
		if (m_searching)
		{
			m_cancelled = true;
		}
	}

	void Update()
	{
		if (!m_searching)
		{
			return;
		}

		int found = -1;
		bool allDone = true;
		for (int i = 0; i < m_results.Length; i++)
		{
			int result = Volatile.Read(ref m_results[i]);
			if (result == 1 && found == -1)
			{
				found = i;
			}
			if (result == 0)
			{
				allDone = false;
			}
		}

		if (found >= 0 && !m_cancelled)
		{
			stopAllSearches = true;
			if (!allDone)
			{
				// Wait for the other search to stop before touching the track.
				return;
			}
			Finish();
			LastRoad = m_searches[found].Solution;
			BuildRoad(LastRoad);
			return;
		}

		if (!allDone)
		{
			if (!stopAllSearches && m_watch.Elapsed.TotalSeconds > SEARCH_TIMEOUT_SECONDS)
			{
				stopAllSearches = true;
			}
			return;
		}

		bool cancelled = m_cancelled;
		Finish();
		if (!cancelled)
		{
			ShowMessage("No way found to connect!");
		}
	}

	private void Finish()
	{
		m_searching = false;
		m_cancelled = false;
		stopAllSearches = false;
		SetModalActive(false);
	}

	/// <summary>
	/// Lays the parts after the start end as previews and adds them to the track, which joins the
	/// last one to the other end.
	/// </summary>
	private void BuildRoad(List<int> ids)
	{
		TrackBuilderBehaviour builder = TrackBuilderBehaviour.Instance;
		if (builder == null || ids == null)
		{
			return;
		}

		if (ids.Count == 0)
		{
			TrackPartHelper.ConnectEdges(builder.track.trackParts);
			return;
		}

		builder.SelectTrackPart(m_start);
		builder.SetPreviews(ids.ToArray());
		builder.AddTrackParts();
	}

	/// <summary>
	/// The end of the road at a target: its own cell, direction and width.
	/// </summary>
	private static AStarVoxelNode StartNodeOf(TrackPartConnector2 conn)
	{
		Transform t = conn.connector;
		return new AStarVoxelNode(CellOf(t.position), t.rotation, conn.width);
	}

	/// <summary>
	/// Where the last part of the road must end to meet the other end: the cell before a pivot,
	/// facing the way it faces; or the cell in front of a target, facing it.
	/// </summary>
	private static AStarVoxelNode GoalNodeOf(TrackPartConnector2 conn)
	{
		Transform t = conn.connector;
		Vector3Int cell = CellOf(t.position);
		Vector3Int forward = AStarVoxelNode.AxisOf(t.forward);
		if (conn.isPivot)
		{
			return new AStarVoxelNode(AStarVoxelNode.Sub(cell, forward), t.rotation, conn.width);
		}
		return new AStarVoxelNode(AStarVoxelNode.Add(cell, forward), Quaternion.LookRotation(-t.forward, t.up), conn.width);
	}

	private static Vector3Int CellOf(Vector3 position)
	{
		return new Vector3Int(position.InTrackGrid());
	}

	private static void SetModalActive(bool active)
	{
		if (ScreenRoadEditor.instance != null && ScreenRoadEditor.instance.autocompleteModal != null)
		{
			ScreenRoadEditor.instance.autocompleteModal.SetActive(active);
		}
	}

	private static void ShowMessage(string message)
	{
		if (ScreenCommonEditor.instance != null)
		{
			ScreenCommonEditor.instance.SetMessage(message, true);
		}
		else
		{
			Debug.Log(message);
		}
	}
}
