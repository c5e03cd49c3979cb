using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

// The road editor: its auto-connect (a road of known parts found between two open ends of the track) and the laps
// it gives the road built. The objects editor's preview of a track object.
public class TrackEditorTests : GameTest
{
	public TrackEditorTests()
	{
		TrackScene.NewRun();
	}

	[Fact]
	public void AutoconnectFindsARoadThatClosesTheLoop()
	{
		TrackBehaviour track = TrackWithStartLine();
		TrackPart start = track.trackParts[0];
		// the road turns round and ends heading left, two tiles right of the tile before the start line
		TrackScene.LayRoad(track, start.target, TrackScene.RIGHT, TrackScene.STRAIGHT, TrackScene.RIGHT,
			TrackScene.STRAIGHT, TrackScene.RIGHT);
		TrackPart end = track.trackParts.Last();

		int[] road = Autoconnect(new TrackPartConnector2(end, end.target), new TrackPartConnector2(start, start.pivot));

		Assert.NotNull(road);
		TrackScene.LayRoad(track, end.target, road);
		Assert.Same(track.trackParts.Last(), start.previous[0]);
		Assert.Equal(track.trackParts.Count, track.trackParts.Select(p => p.gridPosition).Distinct().Count());
		Assert.True(track.entity.contents.segments.Single().isCyclic);
	}

	[Fact]
	public void AutoconnectFindsNoRoadWhenTheRoadFillsTheTileBeforeTheOtherEnd()
	{
		TrackBehaviour track = TrackWithStartLine();
		TrackPart start = track.trackParts[0];
		// the road turns round and runs left across the tile just before the start line
		TrackScene.LayRoad(track, start.target, TrackScene.RIGHT, TrackScene.RIGHT, TrackScene.STRAIGHT,
			TrackScene.RIGHT, TrackScene.STRAIGHT, TrackScene.STRAIGHT);
		TrackPart end = track.trackParts.Last();

		Assert.Null(Autoconnect(new TrackPartConnector2(end, end.target), new TrackPartConnector2(start, start.pivot)));
		Assert.Equal(7, track.trackParts.Count);
		Assert.Null(start.previous[0]);
	}

	[Fact]
	public void EditorGivesLapsOnlyToARoadThatComesBackToTheStartLine()
	{
		const int S = TrackScene.STRAIGHT, R = TrackScene.RIGHT, L = TrackScene.LEFT;
		// an open road of 11 parts: a sprint
		Assert.Equal(0, LapsOfRoadsBuilt(new[] { S, S, S, S, S, S, S, S, S, S }));
		// a loop into the start line
		Assert.Equal(3, LapsOfRoadsBuilt(new[] { S, R, R, S, S, S, R, R, S }));
		// a loop whose fork's branches meet again before the start line
		Assert.Equal(3, LapsOfRoadsBuilt(new[] { TrackScene.FORK, R, S, S, R, R, TrackScene.MERGE }, new[] { L, S, L }));
	}

	// Opens a new track in the road editor and builds each road there from the first part with an open exit, as the
	// editor adds its previews; answers the laps of the valid track, which its laps box shows.
	static int LapsOfRoadsBuilt(params int[][] roads)
	{
		TrackScene.NewRun();
		TrackBehaviour track = TrackScene.OpenEditor(StorageManager.AddNewTrack());
		ScreenRoadEditor screen = OpenRoadEditor(track);
		foreach (int[] road in roads)
		{
			TrackBuilderBehaviour.Instance.SelectTrackPart(track.trackParts.First(p => p.nexts.Contains(null)), true);
			TrackBuilderBehaviour.Instance.SetPreviews(road);
			TrackBuilderBehaviour.Instance.AddTrackParts();
		}
		Assert.Equal(TrackInvalidType.none, track.InvalidType);
		Assert.Equal(track.IsCircuit, screen.lapsContainer.gameObject.activeSelf);
		return track.entity.laps;
	}

	// The road editor on the track: the builder with its camera and grid, and the editor's screens.
	static ScreenRoadEditor OpenRoadEditor(TrackBehaviour track)
	{
		new GameObject("Analytics").AddComponent<ManagerAnalytics>();
		PrefabManager.PrefabEntity = ScriptableObject.CreateInstance<PrefabEntity>();
		PrefabManager.PrefabEntity.cameraEditorCenterEffect = new GameObject("CenterEffect");
		PrefabManager.PrefabEntity.Limit = new GameObject("Limit");
		PrefabManager.PrefabEntity.trackBuilderUI = new GameObject("BuilderUI");
		PrefabManager.PrefabEntity.trackBuilderUI.AddComponent<TrackBuilderUI>().gameObject.AddComponent<SpriteRenderer>();
		track.gameObject.SetActive(false);
		track.gameObject.AddComponent<TrackBuilderBehaviour>().editCamera = TrackScene.Blank<TrackEditorCamera>();
		track.gameObject.SetActive(true);
		TrackBuilderGridManager grid = TrackScene.Blank<TrackBuilderGridManager>();
		new GameObject("Collider").transform.SetParent(grid.Grid, false);
		new GameObject("Collider").transform.SetParent(grid.GroundGrid, false);
		grid.gameObject.SetActive(true);
		TrackScene.Blank<ScreenCommonEditor>().InitScreen();
		ScreenRoadEditor screen = TrackScene.Blank<ScreenRoadEditor>();
		screen.buttons = Enumerable.Range(0, 4).Select(i => new GameObject("Button" + i).AddComponent<UIButton>()).ToArray();
		screen.m_scrollView.gameObject.AddComponent<UIPanel>();
		screen.gameObject.SetActive(true);
		screen.InitScreen();
		TrackBuilderBehaviour.Instance.StartBuilder();
		return screen;
	}

	[Fact]
	public void ObjectPickedInTheObjectsEditorIsItsPreviewAndTheSameObjectLoadedWithTheTrackIsNot()
	{
		TrackWithStartLine();
		RaceScene.ProvideTutorialTrigger(90);

		ObjectBase preview = ObjectFactory.CreateObjectPreview(new Vector3(0f, 0f, 5f), 90);
		ObjectBase loaded = ObjectFactory.CreateObject(new ObjectEntity { id = 90, p = "0,0,5" });

		Assert.True(preview.isPreview);
		Assert.False(loaded.isPreview);
		Assert.False(ObjectFactory.GetObjectById(90).isPreview);
	}

	// The editor's track right after a new track is opened: the start line alone.
	static TrackBehaviour TrackWithStartLine()
	{
		TrackBehaviour track = TrackScene.CreateTrack();
		TrackPart start = track.GetComponentInChildren<TrackPart>();
		start.SetEntity(TrackPartsFactory.GetTrackPartInfo(TrackScene.STARTLINE));
		start.UpdateGridPosition();
		track.trackParts.Add(start);
		track.entity.contents = new TrackContents();
		return track;
	}

	// Drags from one end onto the other and runs the player loop until the searches end (well before their time-out).
	static int[] Autoconnect(TrackPartConnector2 from, TrackPartConnector2 to)
	{
		TrackAutoconnect.instance.InitializeAutoconnect(from, to);
		Assert.True(TrackAutoconnect.instance.IsSearching);
		Stopwatch watch = Stopwatch.StartNew();
		while (TrackAutoconnect.instance.IsSearching && watch.Elapsed.TotalSeconds < 10)
		{
			EngineLoop.Step(0.02f);
			Thread.Sleep(1);
		}
		Assert.False(TrackAutoconnect.instance.IsSearching);
		return TrackAutoconnect.instance.LastRoad?.ToArray();
	}
}
