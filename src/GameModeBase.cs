/*
 * Runs one race from track load to finish as a Unity component that later stages poll from Update.
 * OnStartGameMode starts the track load, and Update waits for TrackLoader. A once-a-second
 * repeating call then spawns every kart listed in GameModeLoader.GameModeSetting and starts the
 * countdown, which Update steps each second until StartPlaying sets the karts racing. Lap and
 * portal callbacks mark karts finished, and only a player kart finishing ends the race. The static
 * Instance and GameModeStatus hold state shared with other scripts, and GameModeFactory fills
 * GameModeSetting before a mode starts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using ObjectType = ObjectBase.ObjectType;

/// <summary>
/// Base Entity of all modes (Story, Timetrial, etc...)
/// </summary>
abstract class GameModeBase : KartMonoBehaviour
{
    /// <summary>
    /// Current Game Mode Instance
    /// </summary>
    internal static GameModeBase Instance;

    /// <summary>
    /// Backing store for GameModeStatus, kept static so the state survives across instances. Awake
    /// and each loading stage overwrite it.
    /// </summary>
    internal static GameModeState _selected = GameModeState.WaitingTrack;

    /// <summary>
    /// count in second for starting race
    /// </summary>
    internal float startTimer;

    /// <summary>
    /// Count of seconds until race start
    /// </summary>
    internal int timeToStart;

    /// <summary>
    /// Start seconds count until race start
    /// </summary>
    private const int START_TIME = 3;

    /// <summary>
    /// Maps the live controller's runtime type to a mode value. It returns null when no controller
    /// has woken yet or when the subclass is none of the five checked.
    /// </summary>
    internal static GameModesEnum? GameModeSelected
    {
        get
        {
            if (Instance == null)
                return null;

            if (Instance is TimeTrialController)
                return GameModesEnum.TimeTrial;
            if (Instance is TestingController)
                return GameModesEnum.Testing;
            if (Instance is StoryRaceController)
                return GameModesEnum.StoryRace;
            if (Instance is TutorialController)
                return GameModesEnum.Tutorial;
            if (Instance is StoryBossController)
                return GameModesEnum.StoryBossFight;

            return null;
        }
    }

    internal static GameModeState GameModeStatus 
    { 
        get => _selected; 
        set => _selected = value; 
    }

    internal TrackBehaviour Track { get; set; }

    internal int LapsTotal { get; private set; }

    protected internal KartBehaviour[] KartsPlaying { internal get; set; }


    /// <summary>
    /// A kart finishes when its lap counter passes LapsTotal: with 3 laps, finishing happens when
    /// lap becomes 4. Ghost and AI karts stop there. A finished player kart ends the race once,
    /// because the Over check blocks a second EndRace.
    /// </summary>
    internal virtual void OnKartLap(KartBehaviour kart)
    {
        if (!Track.IsCircuit)
            return;

        if (!kart.entity.hasFinished && kart.entity.lap > LapsTotal)
            KartFinished(kart);

        if (kart is KartBehaviourGhost || kart is KartBehaviourAI)
            return;

        if (kart.entity.hasFinished && GameModeStatus != GameModeState.Over)
            EndRace(false);
    }

    /// <summary>
    /// Point-to-point finish: the kart is always marked finished, but only a player kart ends the
    /// race, with the portal sounds.
    /// </summary>
    internal virtual void OnKartEndingReachPortal(KartBehaviour kart)
    {
        KartFinished(kart);

        if (kart is KartBehaviourGhost || kart is KartBehaviourAI)
            return;

        EndRace(true);
    }

    /// <summary>
    /// After the race is Over, hasFinished is no longer set, but RaceOver still runs for every kart
    /// that arrives.
    /// </summary>
    protected virtual void KartFinished(KartBehaviour kart)
    {
        Debug.Log("Kart Finished " + kart.name);

        if (GameModeStatus != GameModeState.Over)
            kart.entity.hasFinished = true;

        kart.RaceOver();
    }

    void Awake()
    {
        // Last component to wake becomes the shared Instance, and the status is reset so Update
        // waits for a fresh track load.
        Instance = this;
        GameModeStatus = GameModeState.WaitingTrack;
    }

    void Update()
    {
        // Polled each frame; OnTrackIsLoaded moves the status to WaitingPlayers, so this fires
        // once per load.
        if (GameModeStatus == GameModeState.WaitingTrack && TrackLoader.IsLoaded)
            OnTrackIsLoaded();

        // Countdown trace: after the start animation time runs out, timeToStart is 3, so no voice
        // plays, the HUD shows 3 and the signal gets 0. Each later second lowers it, giving Ready
        // at 2, Set at 1, then Go at 0 with the signal at 3, and racing begins.
        if (GameModeStatus == GameModeState.Starting)
        {
            startTimer -= Time.deltaTime;
            if (startTimer <= 0)
            {
                for (int i = 0; i < KartsPlaying.Length; i++)
                {
                    if ((KartsPlaying[i].behaviourType == KartBehaviourType.Player) && (KartsPlaying[i].voices != null))
                    {
                        switch (timeToStart)
                        {
                            case START_TIME - 1:
                                KartsPlaying[i].voices.Speak(KartVoices.Line.Ready, 0);
                                break;
                            case START_TIME - 2:
                                KartsPlaying[i].voices.Speak(KartVoices.Line.Set, 0);
                                break;
                            case START_TIME - 3:
                                KartsPlaying[i].voices.Speak(KartVoices.Line.Go, 0);
                                // Start is queued with 1.25 as its second argument, so it follows
                                // Go instead of overlapping it.
                                KartsPlaying[i].voices.Speak(KartVoices.Line.Start, 1.25f);
                                break;
                        }
                    }
                }
                ScreenRaceHUD.instance.SetCountToStart(timeToStart);
                // The signal index counts up (0, 1, 2, 3) while timeToStart counts down.
                ScreenStartLine.instance.SetupSignal((START_TIME - timeToStart));

                if (timeToStart == 0)
                    StartPlaying();
                else
                {
                    timeToStart--;
                    // Each later step waits exactly one second, whatever the start animation time
                    // was.
                    startTimer = 1f;
                }
            }
        }
    }

    /// <summary>
    /// Shows the load-failure dialog after pushing the gameplay fade panel to sorting order -100
    /// and destroying its collider, so the fade cannot cover or catch input meant for the dialog.
    /// </summary>
    protected void OnTrackLoadError()
    {
        // Hide loading screen
        ScreenLoadingModal.instance.gameObject.SetActive(false);

        if (ScreenGameplayFade.instance != null)
        {
            UIPanel uiPanel = ScreenGameplayFade.instance.gameObject.GetComponentInChildren<UIPanel>();

            if (uiPanel != null)
                uiPanel.sortingOrder = -100;

            Collider collider = ScreenGameplayFade.instance.gameObject.GetComponentInChildren<Collider>();

            if (collider != null)
                UnityEngine.Object.DestroyImmediate(collider);
        }

        DialogGeneric.instance.SetupDialogGeneric(DialogType.Information, String.Empty, Localization.Get("Track_load_error", true), OnOkInErrorMessage);
    }

    private void OnOkInErrorMessage(bool op)
    {
        // Dismissing the error loads build-index scene 2, leaving this race scene.
        SceneManager.LoadScene(2);
    }

    internal void StartGameMode()
    {
        // The load is started before the stored track is cleared, so TrackLoader reads it first.
        OnStartGameMode();

        StorageManager.ClearLoadedTrack();
    }

    protected virtual void OnStartGameMode()
    {
        if (TrackBuilderBehaviour.Instance != null)
        {
            // Destroy on a component removes only that component, not its GameObject.
            Destroy(TrackBuilderBehaviour.Instance);
        }

        Track = TrackBehaviour.instance;
        Track.gameMode = this;
        GameModeStatus = GameModeState.WaitingTrack;

        // On failure the loading modal is never shown and the status stays WaitingTrack, so Update
        // never advances.
        if (!TrackLoader.LoadTrack())
        {
            OnTrackLoadError();
            return;
        }

        ScreenLoadingModal.instance.SetupScreenLoadingModal(1f, true);
    }

    protected virtual void OnTrackIsLoaded()
    {
        Track.SetTrack();
        StartWaitingPlayers();
    }

    private void StartWaitingPlayers()
    {
        ScreenManager.NextScreen(typeof(ScreenRaceHUD));

        GameModeStatus = GameModeState.WaitingPlayers;
        // Retries kart spawning every second, starting one second after the race HUD opens, until
        // SpawnKarts returns true.
        InvokeRepeating(new Action(UpdateWaitingPlayers), 1, 1);
    }

    private void UpdateWaitingPlayers()
    {
        if (!SpawnKarts())
            return;

        // Cancelled before OnStartStarting so the karts are spawned only once.
        CancelInvoke(new Action(UpdateWaitingPlayers));
        OnStartStarting();
    }

    protected virtual void OnStartStarting()
    {
        // Lap count comes from the loaded track entity, not from GameModeEntity.laps.
        LapsTotal = Track.entity.laps;

        ScreenLoadingModal.instance.HideLoadingModal(true);

        var track = TrackBehaviour.instance;
        GameModeStatus = GameModeState.Starting;

         
        GameModesEnum gameMode = GameModeLoader.GameModeSetting.type;

        // Testing modes call PlayGhosts with 1 and time trial with 5; other modes play none here.
        if ((gameMode == GameModesEnum.Testing) || (gameMode == GameModesEnum.TestingRace))
            track.PlayGhosts(1);
        else if (gameMode == GameModesEnum.TimeTrial)
            track.PlayGhosts(5);


        // The first countdown tick waits for the camera start animation, then ticks are one second
        // apart.
        startTimer = OurAutoCam.GetStartAnimationTime();
        timeToStart = START_TIME;

        // The turbo bar and the player's fuel stats are enabled only when the track holds a Fuel1
        // object.
        bool hasFuel = track.HasObject(ObjectType.Fuel1);
        ScreenRaceHUD.instance.m_turboBar.gameObject.SetActive(hasFuel);

        if (KartBehaviour.instance)
        {
            KartBehaviour.instance.kartPhysics.m_isStatsFuelEnabled = hasFuel;
        }


    }

    private void StartPlaying()
    {
        // Placements are cleared here, before the virtual hook, so overrides of OnStartPlaying
        // still begin with an empty placement list.
        PlacementsController.Clear();
        OnStartPlaying();
    }

    protected virtual void OnStartPlaying()
    {
        ManagerMusic.m_songType = SongType.Gameplay;
        GameModeStatus = GameModeState.Playing;
        for (int i = 0; i < KartsPlaying.Length; i++)
        {
            // Every kart, ghosts and AI included, starts racing and starts a fresh recording at
            // the same moment.
            KartsPlaying[i].StartRacing();
            KartsPlaying[i].ResetRecording();
            KartsPlaying[i].kartPhysics.ToggleRecord(true);
        }

        CameraUtils.ApplyDefaultViewDistance();
    }

    public virtual void EndRace(bool isPortal)
    {
        ManagerMusic.m_songType = SongType.None;

        GameModeStatus = GameModeState.Over;

        // Opens the after-race screen before calling its instance, which ActivateFinishMsg needs.
        ScreenManager.OpenScreen(typeof(ScreenAfterRaceHUD));
        ScreenAfterRaceHUD.instance.ActivateFinishMsg();

        if (isPortal)
        {
            // A portal finish plays the portal sound with second argument 0 and the normal sound
            // with 1; other finishes play only the normal sound.
            ManagerSounds.Play("End race portal", 0);
            ManagerSounds.Play("End race normal", 1);
        }
        else
        {
            ManagerSounds.Play("End race normal", 0);
        }
    }

    /// <summary>
    /// Reports ghost karts whose replay drift exceeds the profile's ghostErrorMax. The delta is
    /// scaled by 1000 and truncated, so 0.2567 is sent as 256. Ghosts with an empty player id are
    /// skipped, and the server's reply and error are both ignored.
    /// </summary>
    public virtual void ReportGhostErrors(string raceId)
    {
        for (int i = 0; i < KartsPlaying.Length; i++)
        {
            if (KartsPlaying[i] is KartBehaviourGhost)
            {
                string playerId;
                double errorDelta;
                int ghostIndex;

                ((KartBehaviourGhost)KartsPlaying[i]).GetErrorData(out playerId, out errorDelta, out ghostIndex);

                if (playerId.Length > 0)
                {
                    if (errorDelta > PlayerProfile.gameData.gameVars.ghostErrorMax)
                    {
                        ManagerNetwork.instance.ReportGhostError(raceId, playerId, ghostIndex, (int)(errorDelta * 1000), (MsgReturnReportGhostError result) => { }, (string errCode) => { });
                    }
                }
            }
        }
    }

    /// <summary>
    /// Spawns a ghost at the world origin from the preset ghost kart with the given stats; returns
    /// null when its build is incomplete.
    /// </summary>
    public virtual KartBehaviourGhost CreateGhostKart(KartStatsGhost ghostKartStats)
    {
        KartPreload preset = GameModePresets.GhostPlayerKart();

        preset.KartBuildStats = ghostKartStats;
        return SpawnGhostKart(preset, Vector3.zero, Quaternion.identity);
    }

    /// <summary>
    /// Moves the kart's parent under Track.karts, then rebuilds KartsPlaying from that container so
    /// the list holds every registered kart. SetKartSettings must follow this, and the kart stays
    /// kinematic after registration.
    /// </summary>
    internal virtual void RegisterNewKart(KartBehaviour kart)
    {
        kart.transform.parent.SetParent(Track.karts);
        KartsPlaying = Track.karts.GetComponentsInChildren<KartBehaviour>();
        SetKartSettings(kart);
        RemoveCollisionInTrackLogic(kart);
        kart.rigidbody.isKinematic = true;
    }

    /// <summary>
    /// Builds the ghost's entity straight from the preload rather than from GameModeSetting, so it
    /// gets no kartIndex. It returns false without touching KartsPlaying when the build is
    /// incomplete, and the caller then destroys the object.
    /// </summary>
    internal virtual bool RegisterGhost(KartBehaviour kart, KartPreload preload)
    {
        kart.transform.parent.SetParent(Track.karts);

        KartEntity entity = new KartEntity();
        entity.name = preload.Name;
        entity.status = KartInputStatus.CreateInputStatusFromStats(preload.KartBuildStats);
        entity.build = new KartBuild(preload.KartBuildStats);

        if (entity.build.IsKartComplete())
        {
            entity.build.InitKart(kart.container, false);
            kart.container.parent = kart.transform;
            kart.container.transform.localPosition = Vector3.zero;
            // Kart models are built at a quarter of their scale inside the container.
            kart.container.transform.localScale = Vector3.one * 0.25f;

            entity.build.CentralizeKartPosition();

            kart.SetEntity(entity);
            KartsPlaying = Track.karts.GetComponentsInChildren<KartBehaviour>();
            RemoveCollisionInTrackLogic(kart);
            kart.rigidbody.isKinematic = true;
        }
        else
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Finds the kart's preload by matching the GameObject stored on it at spawn time. The Spawn
    /// methods must store preload.GameObject before registering, or no entry matches and the kart
    /// gets no entity. kartIndex is the preload's position in the settings array.
    /// </summary>
    private void SetKartSettings(KartBehaviour kart)
    {
        for (int i = 0; i < GameModeLoader.GameModeSetting.karts.Length; i++)
        {
            if (GameModeLoader.GameModeSetting.karts[i].GameObject == kart.gameObject)
            {
                KartPreload preload = GameModeLoader.GameModeSetting.karts[i];

                KartEntity entity = new KartEntity();
                entity.name = preload.Name;
                entity.status = KartInputStatus.CreateInputStatusFromStats(preload.KartBuildStats);
                entity.kartIndex = i;
                entity.build = new KartBuild(preload.KartBuildStats);
                entity.build.InitKart(kart.container, false);
                kart.container.parent = kart.transform;
                kart.container.transform.localPosition = Vector3.zero;
                kart.container.transform.localScale = Vector3.one * 0.25f;

                entity.build.CentralizeKartPosition();

                kart.SetEntity(entity);
                break;
            }
        }
    }

    /// <summary>
    /// Each new kart ignores collisions with every kart already registered, so all pairs of
    /// trackLogicColliders end up ignored once each.
    /// </summary>
    private void RemoveCollisionInTrackLogic(KartBehaviour kart)
    {
        for (int i = 0; i < KartsPlaying.Length; i++)
        {
            if (KartsPlaying[i] != kart)
            {
                Physics.IgnoreCollision(kart.trackLogicCollider, KartsPlaying[i].trackLogicCollider);
            }
        }
    }

    protected bool SpawnKarts()
    {
        if (!CanSpawnKarts())
            return false;

        // Reverses startPoints in place, so preload 0 takes what was the last start point. There
        // must be at least as many start points as preloads, or the indexing throws.
        Array.Reverse(Track.startPoints);

        {
            for (int i = 0; i < GameModeLoader.GameModeSetting.karts.Length; i++)
            {
                KartPreload preload = GameModeLoader.GameModeSetting.karts[i];
                Transform start = Track.startPoints[i].transform;

                switch (preload.kartBehaviourType)
                {
                    case KartBehaviourType.Player:
                        SpawnPlayerKart(preload, start);
                        break;
                    case KartBehaviourType.Ghost:
                        SpawnGhostKart(preload, start.position, start.rotation);
                        break;
                    case KartBehaviourType.AI:
                        SpawnAIKart(preload, start);
                        break;
                }
            }
        }

        return true;
    }

    private bool CanSpawnKarts()
    {
        return true;
    }

    /// <summary>
    /// The KartBehaviour lives on the prefab's first child, the same object stored in
    /// preload.GameObject, so SetKartSettings can match it.
    /// </summary>
    private void SpawnPlayerKart(KartPreload preload, Transform startPosition)
    {
        GameObject obj = InstantiateKartPrefab(startPosition);
        preload.GameObject = obj.transform.GetChild(0).gameObject;

        RegisterNewKart(obj.GetComponentInChildren<KartBehaviour>());
    }

    private void SpawnAIKart(KartPreload kartPreload, Transform startPosition)
    {
        GameObject obj = InstantiateAIKartPrefab(startPosition);
        kartPreload.GameObject = obj.transform.GetChild(0).gameObject;

        KartBehaviourAI ai = obj.GetComponentInChildren<KartBehaviourAI>();
        // Difficulty from the preload is applied before registration.
        ai.SetDifficulty(kartPreload.difficulty);

        RegisterNewKart(obj.GetComponentInChildren<KartBehaviour>());
    }

    private KartBehaviourGhost SpawnGhostKart(KartPreload kartPreload, Vector3 startPosition, Quaternion startRotation)
    {
        GameObject obj = InstantiateGhostKartPrefab(startPosition, startRotation);

        kartPreload.GameObject = obj.transform.GetChild(0).gameObject;

        KartBehaviourGhost ghost = obj.GetComponentInChildren<KartBehaviourGhost>();

        if (RegisterGhost(ghost, kartPreload))
        {
            return ghost;
        }
        else
        {
            Destroy(obj);
        }

        return null;
    }

    /// <summary>
    /// All three kart types share one prefab; only the behaviour component added to its first child
    /// differs.
    /// </summary>
    private GameObject InstantiateKartPrefab(Transform startTransform)
    {
        GameObject prefab = PrefabManager.PrefabEntity.Kart;
        GameObject instance = Instantiate(prefab, startTransform.position, startTransform.rotation);

        KartBehaviour kart = instance.transform.GetChild(0).gameObject.AddComponent<KartBehaviour>();
        kart.behaviourType = KartBehaviourType.Player;

        return instance;
    }

    private GameObject InstantiateAIKartPrefab(Transform startTransform)
    {
        GameObject prefab = PrefabManager.PrefabEntity.Kart;
        GameObject instance = Instantiate(prefab, startTransform.position, startTransform.rotation);

        KartBehaviourAI kart = instance.transform.GetChild(0).gameObject.AddComponent<KartBehaviourAI>();
        kart.behaviourType = KartBehaviourType.AI;

        return instance;
    }

    private GameObject InstantiateGhostKartPrefab(Vector3 startPosition, Quaternion startRotation)
    {
        GameObject prefab = PrefabManager.PrefabEntity.Kart;
        GameObject instance = Instantiate(prefab, startPosition, startRotation);

        KartBehaviourGhost kart = instance.transform.GetChild(0).gameObject.AddComponent<KartBehaviourGhost>();
        kart.behaviourType = KartBehaviourType.Ghost;

        return instance;
    }

    /// <summary>
    /// Teleports only while the race is Playing, a player kart exists and the booth has a position
    /// helper.
    /// </summary>
    public void TeleportPlayerToPortalBooth()
    {
        if (GameModeStatus == GameModeState.Playing)
        {
            if (KartBehaviour.instance)
            {
                if (Track.portalBooth.m_kartPositionHelper)
                {
                    KartBehaviour.instance.TeleportToPortalBooth();
                }
            }
        }
    }

    public Vector3 GetPortalBoothPosition()
    {
        return Track.portalBooth.m_kartPositionHelper.position;
    }

    public Quaternion GetPortalBoothRotation()
    {
        return Track.portalBooth.m_kartPositionHelper.rotation;
    }
}

/// <summary>
/// Settings for one race; a GameModeFactory method assigns one to GameModeLoader.GameModeSetting
/// before the mode starts.
/// </summary>
[Serializable]
class GameModeEntity
{
    public GameModesEnum type;

    public TrackEntity track;

    public int laps;

    public KartPreload[] karts;
}

[Serializable]
class KartPreload
{
    /// <summary>
    /// Name defaults to "Player" until a preset overwrites it.
    /// </summary>
    public KartPreload()
    {
        this.Name = "Player";
    }

    public string Name;

    public KartBehaviourType kartBehaviourType;

    public int ConnectionId;

    /// <summary>
    /// Not serialized; it is set only when the kart is spawned, and SetKartSettings uses it to find
    /// the preload.
    /// </summary>
    [NonSerialized]
    public GameObject GameObject;

    public KartStatsBase KartBuildStats;

    /// <summary>
    /// Read only for AI karts, through SetDifficulty.
    /// </summary>
    public int difficulty = 0;
}
class GameModeFactory
{
    /// <summary>
    /// Rebuilds settings for the same mode again. Testing and the default case take the live
    /// TrackBehaviour's entity and ignore the track argument. The story modes reuse the AI list
    /// saved by their last creation.
    /// </summary>
    internal static void RecreateMode(TrackEntity track, GameModesEnum gameMode)
    {
        switch (gameMode)
        {
            case GameModesEnum.Testing:
            case GameModesEnum.TestingRace:
                CreateTestingMode(TrackBehaviour.instance.entity);
                break;
            case GameModesEnum.StoryRace:
                CreateStoryMode(track, m_lastAICars);
                break;
            case GameModesEnum.Tutorial:
                CreateTutorialMode(track, m_lastAICars);
                break;
            case GameModesEnum.StoryBossFight:
                CreateStoryBossMode(track, m_lastAICars);
                break;
            default:
                CreateRaceMode(TrackBehaviour.instance.entity);
                break;
        }
    }

    internal static void CreateEditMode(TrackEntity track)
    {
        // Edit mode uses the Testing preset, while CreateTestingMode uses TestingRace.
        var preset = GameModePresets.Testing();

        preset.track = track;

        GameModeLoader.GameModeSetting = preset;
    }

    internal static void CreateRaceMode(TrackEntity track)
    {
        var preset = GameModePresets.Timetrial();

        preset.track = track;

        GameModeLoader.GameModeSetting = preset;
    }

    internal static void CreateTestingMode(TrackEntity track)
    {
        var preset = GameModePresets.TestingRace();

        preset.track = track;

        GameModeLoader.GameModeSetting = preset;
    }

    internal static List<RaceResults> m_lastAICars = null;

    internal static void CreateTutorialMode(TrackEntity track, List<RaceResults> aiCars = null)
    {
        // Clears the HUD record time to -1 before each tutorial. A null aiCars keeps the
        // previously saved list for RecreateMode.
        ScreenRaceHUD.m_recordTime = -1;

        if (aiCars != null)
            m_lastAICars = aiCars;

        var preset = GameModePresets.Tutorial();

        preset.track = track;

        GameModeLoader.GameModeSetting = preset;
    }

    internal static void CreateStoryMode(TrackEntity track, List<RaceResults> aiCars)
    {
        // Saved so RecreateMode can rebuild the same field of AI cars.
        m_lastAICars = aiCars;

        var preset = GameModePresets.Story(aiCars);

        preset.track = track;

        GameModeLoader.GameModeSetting = preset;
    }

    internal static void CreateStoryBossMode(TrackEntity track, List<RaceResults> aiCars)
    {
        m_lastAICars = aiCars;

        var preset = GameModePresets.StoryBoss(aiCars);

        preset.track = track;

        GameModeLoader.GameModeSetting = preset;
    }
}
