using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

// A story race on the game's own classes: karts spawned on the grid, the countdown, placements by lap and track
// progress, laps counted at the start line's checkpoints, and the race over when the player finishes; a kart turned
// over is put back on the track, the tutorial track's trigger shows the kart the controls, and an enemy walking
// along an axis turns back at walls and at the track's edge.
public class RaceTests : GameTest
{
	public RaceTests()
	{
		PlayerProfile.gameData = new GameData();
		PlacementsController.Clear();
		UnityEngine.Random.InitState(7);
	}

	[Fact]
	public void PlayerRacesFromTheGridOverTheLastLapAndWins()
	{
		RaceScene race = new RaceScene(1, 1);

		// The karts are on the grid during the countdown, then all race when it ends.
		Assert.True(race.RunUntil(() => GameModeBase.GameModeStatus == GameModeState.Starting, 2f));
		KartBehaviourAI ai = race.Ai(0);
		Assert.False(race.Player.isRacing || ai.isRacing);
		Assert.True(race.RunUntil(() => GameModeBase.GameModeStatus == GameModeState.Playing, 4f));
		float started = Time.time;
		Assert.True(race.Player.isRacing && ai.isRacing);
		Assert.Equal("Grid_Go", ScreenRaceHUD.instance.startCounter.text);

		// Crossing the line starts the first lap; the player overtakes and leads.
		Assert.True(race.RunUntil(() => race.Player.entity.lap == 1, 5f));
		race.RunUntil(() => false, 0.1f);
		Assert.InRange(race.Player.entity.totalProgress, 0f, 0.05f);
		Assert.Equal(1, race.Player.entity.place);
		Assert.Equal(2, ai.entity.place);
		// Each wheel is given the ground cast under its own side of the kart.
		KartBuild build = race.Player.entity.build;
		Assert.True(race.Player.transform.InverseTransformPoint(build.wheelRearL.racePhysicCast.hit.point).x < 0f);
		Assert.True(race.Player.transform.InverseTransformPoint(build.wheelFrontR.racePhysicCast.hit.point).x > 0f);

		Assert.True(race.RunUntil(() => GameModeBase.GameModeStatus == GameModeState.Over, 30f));
		float finished = Time.time;
		Assert.True(race.Player.entity.hasFinished);
		Assert.Equal(2, race.Player.entity.lap);
		Assert.Equal(1, race.Player.entity.place);
		Assert.InRange(race.Player.entity.totalProgress, 0.95f, 1f);
		Assert.False(ai.entity.hasFinished);
		Assert.True(ScreenAfterRaceHUD.instance.m_uiWindow.IsVisible());
		Assert.Equal("Grid_Finish", ScreenAfterRaceHUD.instance.finishMsg.text);

		// The player's run is recorded from the start to the finish line, and no further.
		int frames = race.Player.kartPhysics.m_recorder.GetTotalFrames();
		Assert.InRange(frames * Time.fixedDeltaTime, finished - started - 0.1f, finished - started + 0.1f);
		race.RunUntil(() => false, 1f);
		Assert.Equal(frames, race.Player.kartPhysics.m_recorder.GetTotalFrames());
		Assert.Null(EngineLoop.lastException);
	}

	[Fact]
	public void KartTurnedUpsideDownIsPutBackUprightOnTheTrack()
	{
		RaceScene race = new RaceScene(2, 0);
		Assert.True(race.RunUntil(() => GameModeBase.GameModeStatus == GameModeState.Playing, 6f));
		KartBehaviour kart = race.Player;
		Assert.True(race.RunUntil(() => kart.entity.lap == 1, 5f));
		race.RunUntil(() => false, 0.5f);

		// Turned over on the straight after the line, it drives on upside down until the respawn puts it back.
		kart.transform.rotation = Quaternion.AngleAxis(180f, kart.transform.forward) * kart.transform.rotation;
		race.RunUntil(() => false, 0.5f);
		Assert.False(kart.replacement.isRespawning);
		Assert.True(race.RunUntil(() => kart.replacement.isRespawning, 1f));
		Assert.True(race.RunUntil(() => !kart.replacement.isRespawning, 2f));
		Assert.True(kart.transform.up.y > 0.9f);
		Assert.InRange(kart.transform.position.y, 0f, 2f);
		Assert.Null(EngineLoop.lastException);
	}

	[Fact]
	public void TutorialTriggerOnTheRoadWaitsForTheKartWhenAnotherObjectCrossesItFirst()
	{
		RaceScene race = new RaceScene(1, 0);
		Assert.True(race.RunUntil(() => GameModeBase.GameModeStatus == GameModeState.Playing, 6f));
		Assert.Equal(0, race.track.entity.id);
		// The tutorial track's trigger on the road ahead, made as the loader makes the track's objects.
		RaceScene.ProvideTutorialTrigger(90);
		ObjectBase placed = ObjectFactory.CreateObject(new ObjectEntity { id = 90, p = "0,0.2,30" });
		CollisionEventsToEvents placedArea = placed.GetComponentInChildren<CollisionEventsToEvents>();
		race.RunUntil(() => false, 0.1f);

		// A ball rolls through it first: the trigger stays, and no tutorial shows.
		placedArea.SendMessage("OnTriggerEnter", new GameObject("Ball").AddComponent<SphereCollider>());
		race.RunUntil(() => false, 0.1f);
		Assert.True(placedArea != null);
		Assert.False(ScreenTutorialControls.instance.m_uiWindow.IsVisible());
		// Then the kart: the controls tutorial shows and the trigger is spent.
		Assert.True(race.RunUntil(() => ScreenTutorialControls.instance.m_uiWindow.IsVisible(), 6f));
		race.RunUntil(() => false, 0.1f);
		Assert.True(placedArea == null);
		Time.timeScale = 1f; // the tutorial pauses the game
		Assert.Null(EngineLoop.lastException);
	}

	[Fact]
	public void WallHitAfterTheEnemyHasLeftTheTrackOnceShowsAsACollision()
	{
		RaceScene race = new RaceScene(3, 0);
		Assert.True(race.RunUntil(() => GameModeBase.GameModeStatus == GameModeState.Playing, 6f));
		// Beside the start line, made as the loader makes the track's objects: it walks across towards the line's wall.
		RaceScene.ProvideWalkingEnemy(91);
		EnemyMoveLinearDir enemy = (EnemyMoveLinearDir)ObjectFactory.CreateObject(new ObjectEntity { id = 91, p = "-12,0.2,20" });
		Animator animator = enemy.m_animator;

		// It turns back at the wall, then walks off the track's edge and turns back again.
		Assert.True(race.RunUntil(() => animator.GetBool("OutOfBounds"), 15f));
		Assert.True(animator.GetBool("Collide"));
		Assert.True(enemy.transform.position.x < -19f);
		animator.ResetTrigger("Collide"); // the triggers as the animator takes them
		animator.ResetTrigger("OutOfBounds");

		// Back at the wall head-on, the hit shows as a collision, not as going off the track.
		Assert.True(race.RunUntil(() => animator.GetBool("Collide") || animator.GetBool("OutOfBounds"), 15f));
		Assert.True(enemy.transform.position.x > -5f);
		Assert.True(animator.GetBool("Collide"));
		Assert.False(animator.GetBool("OutOfBounds"));
		Assert.Null(EngineLoop.lastException);
	}

	[Fact]
	public void LineCrossedBackAndForthCountsTheLapOnce()
	{
		RaceScene race = new RaceScene(3, 0);
		Assert.True(race.RunUntil(() => GameModeBase.GameModeStatus == GameModeState.Playing, 6f));
		KartBehaviour kart = race.Player;

		// From the grid over the checkpoint before the line, then the line: the first lap begins.
		race.Cross(kart, 2, 0);
		Assert.Equal(1, kart.entity.lap);
		// Back over the line and the checkpoint before it, then forward over both again.
		race.Cross(kart, 0, 2, 2, 0);
		Assert.Equal(1, kart.entity.lap);
		Assert.Equal(0, kart.entity.validCheckpoint);
		// A whole lap: after the line, round the track, before the line, the line.
		race.Cross(kart, 1, 2, 0);
		Assert.Equal(2, kart.entity.lap);
		Assert.Equal(3, kart.entity.validCheckpoint);
		// Cutting from after the line back to it, without the checkpoint before it, counts nothing.
		race.Cross(kart, 1, 0);
		Assert.Equal(2, kart.entity.lap);
		Assert.Equal(GameModeState.Playing, GameModeBase.GameModeStatus);
	}

	[Fact]
	public void AiFinishingFirstKeepsFirstPlaceAndOnlyThePlayerEndsTheRace()
	{
		RaceScene race = new RaceScene(1, 2);
		Assert.True(race.RunUntil(() => GameModeBase.GameModeStatus == GameModeState.Playing, 6f));
		KartBehaviourAI first = race.Ai(0);
		KartBehaviourAI last = race.Ai(1);

		// An AI kart over the line after its last lap finishes first, and the race goes on.
		race.Finish(first);
		Assert.True(first.entity.hasFinished);
		Assert.Equal(GameModeState.Playing, GameModeBase.GameModeStatus);
		Assert.Equal(1, first.entity.place);

		// The player finishing second ends the race.
		race.Finish(race.Player);
		Assert.Equal(GameModeState.Over, GameModeBase.GameModeStatus);
		Assert.True(race.Player.entity.hasFinished);
		Assert.Equal(2, race.Player.entity.place);
		Assert.Equal(1, first.entity.place);

		// A kart arriving after the race is over is not counted as finished.
		race.Finish(last);
		Assert.False(last.entity.hasFinished);
		Assert.Equal(3, last.entity.place);
		Assert.Null(EngineLoop.lastException);
	}

	[Fact]
	public void AiKartSteersLeftIntoALeftHandCorner()
	{
		RaceScene race = new RaceScene(1, 1, true);
		Assert.True(race.RunUntil(() => GameModeBase.GameModeStatus == GameModeState.Playing, 6f));
		KartBehaviourAI ai = race.Ai(0);

		// Coming up to the first corner, a left one, the AI kart turns its steering to the left.
		Assert.True(race.RunUntil(() => ai.kartPhysics.m_turning < 0f, 15f));
		Assert.True(ai.kartPhysics.m_isTurningLeft);
		Assert.InRange(ai.transform.position.z, RaceScene.SIDE - 10f, RaceScene.SIDE);
		Assert.Null(EngineLoop.lastException);
	}

	[Fact]
	public void TimeTrialRunComesBackAsAGhostOnTheTracksPathInTheNextTimeTrial()
	{
		RaceScene first = new RaceScene(1, new List<RaceResults>(), GameModesEnum.TimeTrial);
		List<Vector3> path = new List<Vector3>();
		Assert.True(first.RunUntil(() => GameModeBase.GameModeStatus == GameModeState.Playing, 6f));
		Assert.True(first.RunUntil(() => { path.Add(first.Player.transform.position); return GameModeBase.GameModeStatus == GameModeState.Over; }, 30f));
		// As the time trial's results do: the player's run kept as the track's ghost.
		TrackEntity entity = first.track.entity;
		Assert.True(first.track.CommitKartStateRecord(first.Player, first.Player.kartPhysics.m_recorder));

		EngineLoop.Reset();
		PlacementsController.Clear();
		RaceScene next = new RaceScene(1, new List<RaceResults>(), GameModesEnum.TimeTrial, entity);
		Assert.True(next.RunUntil(() => GameModeBase.GameModeStatus == GameModeState.Playing, 6f));
		KartBehaviourGhost ghost = Assert.Single(next.track.ghosts);
		next.RunUntil(() => false, 2f);
		Assert.True(ghost.isGhostActive);
		int frame = (int)Mathf.Round(2f / Time.fixedDeltaTime);
		Assert.InRange(Vector3.Distance(ghost.transform.position, path[frame]), 0f, 1f);
		Assert.InRange(Vector3.Distance(path[frame], path[0]), 5f, 100f);
		Assert.Null(EngineLoop.lastException);
	}
}

/// <summary>
/// The race scene: a square circuit of four straight parts (the start line first, its line across the middle),
/// the race screens, the camera rig, the kart prefab and a story race controller with its karts to spawn.
/// </summary>
internal class RaceScene
{
	internal const float SIDE = 40f;
	internal const float LINE_Z = 20f;

	internal readonly TrackBehaviour track;
	internal readonly GameModeBase mode;

	internal RaceScene(int laps, int aiKarts, bool leftTurns = false) : this(laps, AiCars(aiKarts), GameModesEnum.StoryRace, null, leftTurns)
	{
	}

	// The level picked: a story race against the AI karts of the level's results, with them the boss fight of
	// world 1, or a time trial (on the given track entity when there is one); the circuit turning left if asked.
	internal RaceScene(int laps, List<RaceResults> aiCars, GameModesEnum type, TrackEntity entity = null, bool leftTurns = false)
	{
		Prefabs();
		new GameObject("Analytics").AddComponent<ManagerAnalytics>();
		Screens();
		GameObject rig = new GameObject("Camera Rig");
		GameObject camera = Child(Child(rig, "Pivot"), "Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		rig.AddComponent<OurAutoCam>();
		// the bounds of an earlier race's track are gone, as the track loader clears them when its scene is left
		TrackOccupation.ClearGeneration();
		track = Track(laps, entity, leftTurns ? -1f : 1f);

		// The player's selected car.
		Garage garage = PlayerProfile.gameData.garage;
		garage.parts.AddRange(Parts());
		garage.cars.Add(new KartStatsPlayer("1", "Cockpit", "Front", "Rear", "FrontWheel", "RearWheel", "Spoiler", "0"));
		garage.selCarId = "1";

		// As the race scene does once the track is loaded: the mode on the scene's object, the track set, then
		// the karts spawned on the grid once the race HUD is up.
		GameObject modeObject = new GameObject("GameMode");
		switch (type)
		{
		case GameModesEnum.TimeTrial:
			GameModeFactory.CreateRaceMode(track.entity);
			mode = modeObject.AddComponent<TimeTrialController>();
			break;
		case GameModesEnum.StoryBossFight:
			GameModeFactory.CreateStoryBossMode(track.entity, aiCars);
			mode = modeObject.AddComponent<BossFightW1>();
			break;
		default:
			GameModeFactory.CreateStoryMode(track.entity, aiCars);
			mode = modeObject.AddComponent<StoryRaceController>();
			break;
		}
		mode.Track = track;
		track.gameMode = mode;
		track.SetTrack();
		GameModeBase.GameModeStatus = GameModeState.WaitingPlayers;
		mode.InvokeRepeating("UpdateWaitingPlayers", 1f, 1f);
	}

	// AI karts of a level's results, of the same parts.
	static List<RaceResults> AiCars(int count)
	{
		List<RaceResults> aiCars = new List<RaceResults>();
		for (int i = 0; i < count; i++)
		{
			aiCars.Add(new RaceResults(new PlayerInfo(), 60000, null, new AIData(50, StorageManager.GetGhostKartStr(new KartStatsGhost(Parts()), true))));
		}
		return aiCars;
	}

	internal KartBehaviour Player
	{
		get { return KartBehaviour.instance; }
	}

	internal KartBehaviourAI Ai(int index)
	{
		return track.karts.GetComponentsInChildren<KartBehaviourAI>()[index];
	}

	// Steps frames of the fixed step, the player at the controls, until done or out of time.
	internal bool RunUntil(Func<bool> done, float seconds)
	{
		for (float t = 0f; t < seconds; t += Time.fixedDeltaTime)
		{
			if (done())
			{
				return true;
			}
			Drive();
			EngineLoop.Step(Time.fixedDeltaTime);
		}
		return done();
	}

	// The start line's checkpoints reached one after the other (0 the line, 1 after it, 2 before it).
	internal void Cross(KartBehaviour kart, params int[] checkpoints)
	{
		foreach (int checkpoint in checkpoints)
		{
			track.CheckpointRegister(checkpoint, kart);
		}
	}

	// The kart over the line lap after lap until its last, a moment apart.
	internal void Finish(KartBehaviour kart)
	{
		while (kart.entity.lap <= mode.LapsTotal)
		{
			PlacementsController.SetLapForKart(kart);
			RunUntil(() => false, 0.1f);
		}
	}

	// The player's controls: accelerate, and steer towards the next waypoints of the circuit.
	void Drive()
	{
		KartBehaviour kart = KartBehaviour.instance;
		if (kart == null || kart.entity == null || !kart.isRacing || kart.isAutoPlayEnabled)
		{
			return;
		}
		WaypointSegment segment = TrackBehaviour.GetRoutePointInMainCircuit(kart.transform.position);
		Vector3 ahead = segment.next.Position - kart.transform.position;
		if (ahead.magnitude < 5f)
		{
			ahead = segment.nextNext.Position - kart.transform.position;
		}
		KartInputState input = new KartInputState();
		input.SetButton(InputButtonType.Accelerate, true);
		input.SetAxis(Mathf.Clamp(Vector3.Dot(kart.transform.right, ahead.normalized) * 3f, -1f, 1f));
		kart.kartPhysics.SetInputState(input);
	}

	static void Prefabs()
	{
		PrefabEntity prefabs = ScriptableObject.CreateInstance<PrefabEntity>();
		prefabs.visualConfigGlobal = ScriptableObject.CreateInstance<KartVisualConfigGlobal>();
		prefabs.inputConfigGlobal = ScriptableObject.CreateInstance<KartConfigGlobal>();
		foreach (object config in new object[] { prefabs.visualConfigGlobal, prefabs.inputConfigGlobal })
		{
			foreach (FieldInfo field in config.GetType().GetFields())
			{
				if (field.FieldType == typeof(AnimationCurve))
				{
					field.SetValue(config, AnimationCurve.Linear(0f, 1f, 1f, 1f));
				}
			}
		}
		prefabs.inputConfigGlobal.minTopSpeed = prefabs.inputConfigGlobal.maxTopSpeed = 10f;
		prefabs.inputConfigGlobal.minTopAcceleration = prefabs.inputConfigGlobal.maxTopAcceleration = 5f;
		prefabs.inputConfigGlobal.minTurnSpeed = prefabs.inputConfigGlobal.maxTurnSpeed = 2f;
		prefabs.Kart = KartPrefab();
		prefabs.trackMaterial = new Material(Shader.Find("Standard"));
		prefabs.kartDustParticles = new GameObject("Dust").transform;
		PrefabManager.PrefabEntity = prefabs;
		// the world's skin, as the engine's project holds it, with its background model
		SkinData skin = new GameObject("Skin").AddComponent<SkinData>();
		skin.ambientLight = new AmbientLight();
		skin.background = Child(skin.gameObject, "Background");
		Resources.Provide(Paths.GetSkinsPath() + "/Skin", skin);
	}

	// The kart prefab: the body with its rigidbody, the track logic collider first, effects, sounds and shadow.
	static GameObject KartPrefab()
	{
		GameObject root = new GameObject("Kart");
		root.transform.position = new Vector3(0f, -500f, 0f);
		GameObject body = new GameObject("Body");
		body.transform.SetParent(root.transform, false);
		body.AddComponent<Rigidbody>().useGravity = false;
		GameObject logic = new GameObject("TrackLogic");
		logic.transform.SetParent(body.transform, false);
		logic.AddComponent<BoxCollider>().isTrigger = true;
		KartEffectController effect = Child(body, "Effects").AddComponent<KartEffectController>();
		effect.m_prefabHitFX = new GameObject("HitFX");
		effect.wheelFrontLeft = new KartEffectController.WheelFX();
		effect.wheelFrontRight = new KartEffectController.WheelFX();
		effect.wheelRearLeft = new KartEffectController.WheelFX();
		effect.wheelRearRight = new KartEffectController.WheelFX();
		Child(body, "Sounds").AddComponent<KartSoundController>();
		Child(body, "Shadow").AddComponent<ShadowController>();
		Child(body, "Voices").AddComponent<KartVoices>();
		return root;
	}

	static GameObject Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	static T Widget<T>(string name) where T : Component
	{
		return new GameObject(name).AddComponent<T>();
	}

	// The race screens under the UI root, with the screen manager.
	static void Screens()
	{
		GameObject root = new GameObject("UI Root");
		root.AddComponent<UIRoot>();
		ScreenStartLine line = Screen<ScreenStartLine>(root);
		line.m_signalTransform = new Transform[0];
		line.m_labelTop = Widget<UILabel>("Top");
		line.m_labelBottom = Widget<UILabel>("Bottom");
		line.m_labelCenter = Widget<UILabel>("Center");
		line.m_introContainer = new GameObject("Intro").transform;
		line.m_lapsMessageContainer = new GameObject("Laps").transform;
		ScreenRaceHUD hud = Screen<ScreenRaceHUD>(root);
		hud.startCounter = Widget<UILabel>("Counter");
		hud.CountInScaleAnim = Widget<TweenScale>("Scale");
		hud.CountInScaleAnim2 = Widget<TweenScale>("Scale2");
		hud.CountInAlphaAnim = Widget<TweenAlpha>("Alpha");
		hud.m_turboBar = Widget<UIWidget>("Turbo");
		ScreenAfterRaceHUD after = Screen<ScreenAfterRaceHUD>(root);
		after.finishMsg = Widget<UILabel>("Finish");
		after.finishMsgAnim = Widget<TweenScale>("FinishScale");
		after.finishMsgAnim2 = Widget<TweenScale>("FinishScale2");
		after.finishMsgAlphaAnim = Widget<TweenAlpha>("FinishAlpha");
		Screen<ScreenLoadingModal>(root);
		Screen<ScreenTutorialControls>(root).m_steerLabel = Widget<UILabel>("Steer");
		// the fade shows its panel, a child, as it fades
		GameObject fadeObject = Child(root, "ScreenGameplayFade");
		fadeObject.SetActive(false);
		ScreenGameplayFade fade = fadeObject.AddComponent<ScreenGameplayFade>();
		fade.m_uiWindow = fadeObject.AddComponent<UIWindow>();
		fade.m_uiWindow.m_fadeIn = new UIWindow.FadeIn();
		fade.m_uiWindow.m_fadeOut = new UIWindow.FadeOut();
		fade.m_panel = Child(fadeObject, "Panel").AddComponent<UIPanel>();
		fade.m_background = Widget<UISprite>("Fade");
		fade.fadeInCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
		fade.fadeOutCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		new GameObject("ScreenManager").AddComponent<ScreenManager>();
	}

	// The tutorial track's trigger, as the engine's project holds it among the track objects: an area that reports
	// what enters it.
	internal static void ProvideTutorialTrigger(int id)
	{
		ProvideObject<ObjectTutorialTrigger>("TutorialTrigger", id, trigger =>
		{
			GameObject area = Child(trigger.gameObject, "Area");
			area.AddComponent<BoxCollider>().isTrigger = true;
			trigger.collider = area.AddComponent<CollisionEventsToEvents>();
		});
	}

	// A walking enemy, as the engine's project holds it among the track objects: moving along the x axis, with its
	// body, collider and animator.
	internal static void ProvideWalkingEnemy(int id)
	{
		ProvideObject<EnemyMoveLinearDir>("Enemy", id, enemy =>
		{
			enemy.gameObject.layer = LayerManager.TrackObjects;
			enemy.m_movementAxis = MovementAxis.X;
			enemy.m_visual = Child(enemy.gameObject, "Visual");
			BoxCollider box = enemy.gameObject.AddComponent<BoxCollider>();
			box.center = new Vector3(0f, 0.5f, 0f);
			enemy.m_collider = box;
			enemy.m_rigidBody = enemy.gameObject.AddComponent<Rigidbody>();
			enemy.m_rigidBody.useGravity = false;
			enemy.m_animator = enemy.gameObject.AddComponent<Animator>();
		});
	}

	// A track object's prefab under Data/Objects, set up before it wakes, and the factory's list read again.
	static void ProvideObject<T>(string name, int id, Action<T> setUp) where T : ObjectBase
	{
		GameObject prefab = new GameObject(name);
		prefab.SetActive(false);
		T trackObject = prefab.AddComponent<T>();
		trackObject.id = id;
		setUp(trackObject);
		prefab.SetActive(true);
		Resources.Provide("Data/Objects/" + name, prefab);
		ObjectFactory.ClearAll();
	}

	internal static T Screen<T>(GameObject root) where T : ScreenBase
	{
		GameObject go = new GameObject(typeof(T).Name);
		go.SetActive(false);
		go.transform.SetParent(root.transform, false);
		T screen = go.AddComponent<T>();
		screen.m_panel = go.AddComponent<UIPanel>();
		screen.m_uiWindow = go.AddComponent<UIWindow>();
		return screen;
	}

	static TrackBehaviour Track(int laps, TrackEntity entity, float turn)
	{
		GameObject go = new GameObject("Track");
		foreach (string child in new[] { "Segments", "Scenery", "Paths", "Karts" })
		{
			new GameObject(child).transform.SetParent(go.transform, false);
		}
		TrackBehaviour track = go.AddComponent<TrackBehaviour>();
		track.entity = entity ?? track.entity;
		track.entity.laps = laps;
		track.skybox = Child(go, "Skybox");
		track.skybox.AddComponent<MeshRenderer>();
		track.worldBackground = Child(go, "Background");

		// the road: flat ground of the track layer, with walls along the start line
		GameObject ground = track.ground = Child(track.segmentsContainer.gameObject, "Ground");
		ground.layer = LayerManager.Track;
		BoxCollider box = ground.AddComponent<BoxCollider>();
		box.center = new Vector3(turn * SIDE / 2f, -0.5f, SIDE / 2f);
		box.size = new Vector3(SIDE * 2f, 1f, SIDE * 2f);
		foreach (float x in new[] { -4f, 4f })
		{
			GameObject wall = Child(track.segmentsContainer.gameObject, "Wall");
			wall.layer = LayerManager.Walls;
			wall.transform.position = new Vector3(x, 1f, LINE_Z);
			wall.AddComponent<BoxCollider>().size = new Vector3(0.5f, 2f, 20f);
		}

		Vector3[] corners = { Vector3.zero, new Vector3(0f, 0f, SIDE), new Vector3(turn * SIDE, 0f, SIDE), new Vector3(turn * SIDE, 0f, 0f) };
		GameObject waypoints = Waypoints(2f, SIDE - 2f);
		for (int i = 0; i < 4; i++)
		{
			GameObject partGo = Child(track.segmentsContainer.gameObject, "Part" + i);
			Child(partGo, "Mesh").AddComponent<MeshRenderer>();
			Child(partGo, "Colliders");
			partGo.transform.position = corners[i];
			partGo.transform.rotation = Quaternion.Euler(0f, turn * i * 90f, 0f);
			TrackPartInfoEntity info = ScriptableObject.CreateInstance<TrackPartInfoEntity>();
			info.pivots = new TrackPartConnector[0];
			info.targets = new TrackPartConnector[0];
			info.width = TrackPartWidth.Medium;
			info.waypoint = i == 0 ? Waypoints(2f, LINE_Z, SIDE - 2f) : waypoints;
			TrackPart part = i == 0 ? StartLine(partGo) : partGo.AddComponent<TrackPart>();
			part.SetEntity(info);
			track.trackParts.Add(part);
		}
		track.startLine = (TrackPartStartline)track.trackParts[0];
		for (int i = 0; i < 4; i++)
		{
			track.trackParts[i].nexts[0] = track.trackParts[(i + 1) % 4];
			track.trackParts[i].previous[0] = track.trackParts[(i + 3) % 4];
		}
		track.BuildWaypoints();
		SkinManager.LoadSkinDataByTrack(track);
		return track;
	}

	// The start line part: the line and the checkpoints before and after it, the grid behind it.
	static TrackPartStartline StartLine(GameObject go)
	{
		TrackPartStartline line = go.AddComponent<TrackPartStartline>();
		line.lastCheckpoint = Checkpoint(go, LINE_Z - 6f);
		line.startCheckpoint = Checkpoint(go, LINE_Z);
		line.firstCheckpoint = Checkpoint(go, LINE_Z + 6f);
		line.startPositionsStoryRace = Child(go, "Grid").transform;
		// a boss fight starts from the solo start (TrackBehaviour takes the grid for story races only)
		line.startPositionSolo = line.startPositionsStoryRace;
		for (int i = 0; i < 4; i++)
		{
			Transform spot = Child(line.startPositionsStoryRace.gameObject, "Spot" + i).transform;
			spot.localPosition = new Vector3(i % 2 == 0 ? -1.5f : 1.5f, 0.5f, LINE_Z - 8f - i * 2f);
		}
		return line;
	}

	static CollisionEventsToEvents Checkpoint(GameObject part, float z)
	{
		GameObject go = Child(part, "Checkpoint" + z);
		go.transform.localPosition = new Vector3(0f, 1f, z);
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(1f, 2f, 0.5f);
		return go.AddComponent<CollisionEventsToEvents>();
	}

	// The waypoints of a part, one after the other along it (the prefab the part's entity points to).
	static GameObject Waypoints(params float[] zs)
	{
		GameObject go = new GameObject("Waypoints");
		go.transform.position = new Vector3(0f, -500f, 0f);
		WaypointContainer container = go.AddComponent<WaypointContainer>();
		WaypointGO[] points = new WaypointGO[zs.Length];
		for (int i = 0; i < zs.Length; i++)
		{
			points[i] = Child(go, "Waypoint" + i).AddComponent<WaypointGO>();
			points[i].transform.localPosition = new Vector3(0f, 0f, zs[i]);
		}
		for (int i = 0; i < zs.Length; i++)
		{
			points[i].previous = new[] { i > 0 ? points[i - 1] : null };
			points[i].next = new[] { i < zs.Length - 1 ? points[i + 1] : null };
		}
		container.pivots = new[] { points[0] };
		container.targets = new[] { points[zs.Length - 1] };
		return go;
	}

	internal static List<KartPartStats> Parts()
	{
		List<KartPartStats> parts = new List<KartPartStats>();
		foreach (string part in new[] { "Cockpit", "Front", "Rear", "FrontWheel", "RearWheel", "Spoiler" })
		{
			parts.Add(new KartPartStats { id = part, car = "CarDragon", part = part, rarity = "Normal", speed = 5, acceleration = 5, handling = 5, drifting = 5, boost = 5, offroad = 5, weight = 5 });
		}
		return parts;
	}
}
