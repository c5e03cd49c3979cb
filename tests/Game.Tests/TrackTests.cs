using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

// The player's tracks: laid in the editor, saved through TrackSaver and StorageManager (PlayerPrefs), then
// listed and loaded back through StorageManager and TrackLoader in a later run; offered for publishing in the HUB.
public class TrackTests : GameTest
{
	public TrackTests()
	{
		TrackScene.NewRun();
	}

	[Fact]
	public void SavedLoopLoadsBackWithTheSamePartsPlacesAndLinks()
	{
		TrackBehaviour track = TrackScene.OpenEditor(StorageManager.AddNewTrack());
		TrackPart start = track.trackParts[0];
		// the start line away from the origin: its tile is saved with the road
		start.transform.position = new Vector3(10f, 0f, -5f);
		start.UpdateGridPosition();
		// the road comes back into the start line
		TrackScene.LayRoad(track, start.target, TrackScene.RIGHT, TrackScene.RIGHT, TrackScene.STRAIGHT,
			TrackScene.RIGHT, TrackScene.RIGHT);
		string laid = TrackScene.Describe(track.trackParts);
		Assert.Equal("0@2,-1>1<5 2@2,0>2<0 2@3,0>3<1 1@3,-1>4<2 2@3,-2>5<3 2@2,-2>0<4", laid);
		TrackSaver.SaveTrack(track);

		TrackScene.NewRun();
		List<TrackEntity> stored = StorageManager.FindTracksByStatus((int)TrackStatus.Private);
		Assert.Single(stored);
		Assert.Null(stored[0].contents);
		TrackBehaviour loaded = TrackScene.OpenEditor(stored[0]);

		Assert.Equal(laid, TrackScene.Describe(loaded.trackParts));
		Assert.True(loaded.entity.contents.segments[0].isCyclic);
	}

	[Fact]
	public void SavedForkLoadsBackWithBothBranchesJoinedToIt()
	{
		TrackBehaviour track = TrackScene.OpenEditor(StorageManager.AddNewTrack());
		TrackScene.LayRoad(track, track.trackParts[0].target, TrackScene.STRAIGHT, TrackScene.FORK, TrackScene.STRAIGHT);
		TrackPart fork = track.trackParts[2];
		TrackScene.LayRoad(track, fork.targets[1], TrackScene.STRAIGHT, TrackScene.STRAIGHT);
		string laid = TrackScene.Describe(track.trackParts);
		Assert.Equal("0@0,0>1<- 1@0,1>2<0 5@0,2>3,4<1 1@1,2>-<2 1@-1,2>5<2 1@-2,2>-<4", laid);
		TrackSaver.SaveTrack(track);

		TrackScene.NewRun();
		TrackBehaviour loaded = TrackScene.OpenEditor(StorageManager.FindTracksByStatus((int)TrackStatus.Private)[0]);

		Assert.Equal(laid, TrackScene.Describe(loaded.trackParts));
	}

	[Fact]
	public void PublishedTrackKeepsItsRoadUnderTheServerId()
	{
		TrackBehaviour track = TrackScene.OpenEditor(StorageManager.AddNewTrack());
		TrackScene.LayRoad(track, track.trackParts[0].target, TrackScene.STRAIGHT, TrackScene.STRAIGHT);
		TrackSaver.SaveTrack(track);
		int localId = track.entity.id;
		TrackEntity other = StorageManager.AddNewTrack();
		Assert.True(other.id < localId);

		StorageManager.PublishTrack(localId, 4321);

		TrackScene.NewRun();
		Assert.Equal(new[] { other.id }, StorageManager.FindTracksByStatus((int)TrackStatus.Private).Select(t => t.id));
		TrackEntity published = StorageManager.FindTracksByStatus((int)TrackStatus.Published).Single();
		Assert.Equal(4321, published.id);
		Assert.Null(StorageManager.LoadTrackContentsFromPlayerPrefs(localId));
		Assert.Equal(3, TrackScene.OpenEditor(published).trackParts.Count);
	}

	[Fact]
	public void NewTrackWithoutAPictureIsNotPublished()
	{
		TrackEntity track = StorageManager.AddNewTrack();
		// made valid in the editor and played, never pictured
		track.invalidCode = 0;
		track.yourPlays = 1;
		GameObject root = new GameObject("UI Root");
		root.AddComponent<UIRoot>();
		ScreenHUBTrackDetails details = TrackScene.Blank<ScreenHUBTrackDetails>();
		details.transform.SetParent(root.transform, false);
		TrackScene.Blank<DialogGeneric>().transform.SetParent(root.transform, false);
		new GameObject("ScreenManager").AddComponent<ScreenManager>();
		ManagerTrack.m_lastSelectedTrack = track;
		ScreenManager.OpenScreen(typeof(ScreenHUBTrackDetails), true);
		Assert.True(ServerTests.StepUntil(() => details.m_uiWindow.IsInteractable));

		details.OnPressPublishTrack();

		Assert.Equal("Editor_MissingThumbnail", DialogGeneric.instance.m_description.text);
	}

	[Fact]
	public void DeletedTrackIsGoneWithItsRoadAndItsIdIsNotGivenAgain()
	{
		TrackBehaviour track = TrackScene.OpenEditor(StorageManager.AddNewTrack());
		TrackScene.LayRoad(track, track.trackParts[0].target, TrackScene.STRAIGHT);
		TrackSaver.SaveTrack(track);
		int id = track.entity.id;

		StorageManager.DeleteTrack(id);

		TrackScene.NewRun();
		Assert.Empty(StorageManager.FindTracksByStatus((int)TrackStatus.Private));
		Assert.Null(StorageManager.LoadTrackContentsFromPlayerPrefs(id));
		Assert.True(StorageManager.AddNewTrack().id < id);
	}
}

/// <summary>
/// The editor scene's track object and the track parts it is built from (no assets ship: each test registers
/// small one-tile parts with blank prefabs in TrackPartsFactory).
/// </summary>
internal static class TrackScene
{
	internal const int STARTLINE = 0;
	internal const int STRAIGHT = 1;
	internal const int RIGHT = 2;
	internal const int LEFT = -2;
	internal const int FORK = 5;		// T junction: exits to the right (0) and to the left (1)
	internal const int MERGE = 6;		// joins a road from behind (entry 0) and one from the left (entry 1)

	/// <summary>
	/// A fresh start of the game: empty scene, nothing of the tracks read yet, the parts registered.
	/// PlayerPrefs (the save folder) are kept.
	/// </summary>
	internal static void NewRun()
	{
		EngineLoop.Reset();
		foreach (string field in new[] { "m_playerTracks", "m_tutorialTrack" })
		{
			typeof(StorageManager).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		}
		StorageManager.serverTracks.Clear();
		StorageManager.lastLoadedTrack = null;
		ManagerTrack.m_lastSelectedTrack = null;
		GameModeLoader.GameModeSetting = null;
		TrackSaver.IsRoadDirty = TrackSaver.IsObjectsDirty = TrackSaver.IsSceneryDirty = TrackSaver.IsWallsDirty = false;
		TrackAutoconnect.stopAllSearches = false;
		RegisterParts();
	}

	// The track-part catalogue and the parts' models, as the engine's project holds them, read by the game's loader.
	static void RegisterParts()
	{
		Add(STARTLINE, true);
		Add(STRAIGHT, false, Vector3.zero);
		Add(RIGHT, false, new Vector3(0f, 90f, 0f));
		Add(LEFT, false, new Vector3(0f, -90f, 0f));
		Add(FORK, false, new Vector3(0f, 90f, 0f), new Vector3(0f, -90f, 0f));
		Add(MERGE, false, Vector3.zero);
		TrackPartsFactory.LoadParts(true);
		TrackPartsFactory.trackPartsData[MERGE].data.pivots = new[] { new TrackPartConnector(), new TrackPartConnector { rotation = new Vector3(0f, 90f, 0f) } };
	}

	// A part of one tile: its pivot and its targets on that tile, the road leaving each target turned by its angles.
	static void Add(int id, bool isStartline, params Vector3[] targetTurns)
	{
		TrackPartInfoEntity entity = ScriptableObject.CreateInstance<TrackPartInfoEntity>();
		entity.id = id;
		entity.name = "Part" + id;
		entity.isStartline = isStartline;
		entity.width = entity.endWidth = TrackPartWidth.Medium;
		entity.type = TrackPartType.Common;
		entity.pivots = new TrackPartConnector[0];
		entity.targets = targetTurns.Select(turn => new TrackPartConnector { position = Vector3.zero, rotation = turn }).ToArray();
		byte[,,] tiles = TrackPartOccupation.localOccSize;
		tiles[5, 5, 0] = 255;
		entity.OccupationArray = tiles;
		entity.DetailedOccupationArray = TrackPartOccupation.localDetailedOccSize;
		Resources.Provide(Paths.TRACK_PARTS_DATA + "/" + entity.name, entity);
		Resources.Provide(Paths.GetSkinPathTracksBase() + entity.name, PartObject("Prefab" + id, Vector3.zero));
	}

	// A track part's object: its mesh and its colliders as the first two children.
	static GameObject PartObject(string name, Vector3 position)
	{
		GameObject go = new GameObject(name);
		go.transform.position = position;
		GameObject mesh = new GameObject("Mesh");
		mesh.AddComponent<MeshRenderer>();
		mesh.transform.SetParent(go.transform, false);
		new GameObject("Colliders").transform.SetParent(go.transform, false);
		go.AddComponent<TrackPart>();
		return go;
	}

	/// <summary>
	/// The track object of the editor scene: segments (holding the start line), scenery, paths and karts.
	/// </summary>
	internal static TrackBehaviour CreateTrack()
	{
		GameObject go = new GameObject("Track");
		foreach (string child in new[] { "Segments", "Scenery", "Paths", "Karts" })
		{
			new GameObject(child).transform.SetParent(go.transform, false);
		}
		PartObject("StartLine", Vector3.zero).transform.SetParent(go.transform.GetChild(0), false);
		return go.AddComponent<TrackBehaviour>();
	}

	/// <summary>
	/// Opens the track in the editor as the game does: edit mode set for it, the scene's loader loads it.
	/// </summary>
	internal static TrackBehaviour OpenEditor(TrackEntity entity)
	{
		CreateStartLineScreen();
		TrackBehaviour track = CreateTrack();
		track.gameObject.AddComponent<TrackLoader>();
		GameModeFactory.CreateEditMode(entity);
		Assert.True(TrackLoader.LoadTrack());
		// the loader computes the occupation grids on threads of its own
		Assert.True(SpinWait.SpinUntil(() => TrackOccupation.IsOccupationGenered, TimeSpan.FromSeconds(10)));
		return track;
	}

	// The start line screen the loader opens, under a UI root, with the screen manager.
	static void CreateStartLineScreen()
	{
		GameObject root = new GameObject("UI Root");
		root.AddComponent<UIRoot>();
		GameObject screenObject = new GameObject("ScreenStartLine");
		screenObject.transform.SetParent(root.transform, false);
		ScreenStartLine screen = screenObject.AddComponent<ScreenStartLine>();
		screen.m_uiWindow = screenObject.AddComponent<UIWindow>();
		screen.m_signalTransform = new Transform[0];
		screen.m_labelTop = new GameObject("Top").AddComponent<UILabel>();
		screen.m_labelBottom = new GameObject("Bottom").AddComponent<UILabel>();
		screen.m_introContainer = new GameObject("Intro").transform;
		screen.m_lapsMessageContainer = new GameObject("Laps").transform;
		new GameObject("ScreenManager").AddComponent<ScreenManager>();
	}

	/// <summary>
	/// An object of a scene with its script, not woken yet: each object field the script leaves empty gets a blank
	/// child object (a widget, a container) of its own, but a screen's window is on the screen itself, with the
	/// transitions the scene sets on it, so that it fades in and takes taps.
	/// </summary>
	internal static T Blank<T>() where T : Component
	{
		GameObject go = new GameObject(typeof(T).Name);
		go.SetActive(false);
		T script = go.AddComponent<T>();
		foreach (FieldInfo field in typeof(T).GetFields().Where(f => f.FieldType == typeof(UIWindow)))
		{
			UIWindow window = go.AddComponent<UIWindow>();
			window.m_onScreen = new UIWindow.OnScreen();
			window.m_fadeIn = new UIWindow.FadeIn();
			window.m_fadeOut = new UIWindow.FadeOut();
			field.SetValue(script, window);
		}
		return Blank(script);
	}

	// A blank widget, object or transform, as the scene holds them, in each empty field of the component.
	internal static T Blank<T>(T owner) where T : Component
	{
		foreach (FieldInfo field in owner.GetType().GetFields())
		{
			Type type = field.FieldType;
			if ((type == typeof(GameObject) || type.IsSubclassOf(typeof(Component))) && field.GetValue(owner) as UnityEngine.Object == null)
			{
				GameObject go = new GameObject(field.Name);
				go.transform.SetParent(owner.transform, false);
				field.SetValue(owner, type == typeof(GameObject) ? go : type == typeof(Transform) ? go.transform : go.AddComponent(type));
			}
		}
		return owner;
	}

	/// <summary>
	/// Lays parts one after the other from an open end, as the editor adds its previews to the track, then
	/// does what the editor does after the road changed.
	/// </summary>
	internal static void LayRoad(TrackBehaviour track, Transform from, params int[] ids)
	{
		TrackPart previous = from.GetComponentInParent<TrackPart>();
		TransformContainer target = new TransformContainer(from);
		foreach (int id in ids)
		{
			TrackPart part = TrackPartsFactory.CreateTrackPart(id, target, false);
			Assert.True(TrackPartHelper.TryJoinParts(previous, part, true));
			track.trackParts.Add(part);
			part.transform.SetParent(track.segmentsContainer);
			part.ApplyTrackPart();
			target = part.TargetCont;
			previous = part;
		}
		TrackPartHelper.ConnectEdges(track.trackParts);
		TrackSaver.AfterRoadChanged(track);
		track.entity.contents.segments = TrackSegment.ConsolidateSegments(track.trackParts);
	}

	/// <summary>
	/// Each part as "id@tileX,tileZ>nexts<previous", the linked parts by their index ('-' for an open end).
	/// </summary>
	internal static string Describe(List<TrackPart> parts)
	{
		return string.Join(" ", parts.Select(p =>
		{
			Vector3 tile = p.transform.position.InGridNormalize();
			return p.Entity.id + "@" + tile.x + "," + tile.z + ">" + Links(parts, p.nexts) + "<" + Links(parts, p.previous);
		}));
	}

	static string Links(List<TrackPart> parts, TrackPart[] linked)
	{
		return string.Join(",", linked.Select(l => l == null ? "-" : parts.IndexOf(l).ToString()));
	}
}
