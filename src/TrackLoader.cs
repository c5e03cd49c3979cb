/*
 * Builds the track scene from stored contents in stages. LoadTrack resolves the track entity,
 * links its parts through segments, and statically batches meshes. It then either regenerates
 * occupation data or loads it from stored serials, and both paths set isWaitingOccupations. Update
 * waits for occupation to finish, then GenerateProps creates walls, objects, scenery and
 * waypoints, saves the track, seeds enemy randomness and sets IsLoaded. Awake must run first,
 * because the static members read the track component and the Instance it records. OnDestroy
 * clears the shared factories and occupation data.
 */
using System.Collections.Generic;
using UnityEngine;

class TrackLoader : KartMonoBehaviour {
    const int BATCH_SIZE = 8;

    static TrackBehaviour track;

    internal static TrackLoader Instance { get; private set; }
    /// <summary>
    /// LoadTrack clears this, ApplyBatch sets it, and the occupation step clears it again, so only
    /// GenerateProps marks a finished load.
    /// </summary>
    internal static bool IsLoaded { get; private set; }

    bool isWaitingOccupations;
    internal static bool NeedToReloadProps {
        // True while loaded occupations are waiting for props, or when the occupation reports that
        // it must be recreated.
        get { return (TrackOccupation.HasToRecreate() || Instance.isWaitingOccupations); }
    }

    public string customSerial;
    public bool isSerialized;
    public bool activeCustomSerial;
    public bool avoidDebug;
    public Vector3 posStartLineInGrid;

    void Awake() {
        Instance = this;
        track = gameObject.GetComponent<TrackBehaviour>();
        ScreenStartLine.instance.SetupScreenLine();
    }

    void OnDestroy() {
        ObjectFactory.ClearAll();
        SceneryFactory.ClearAll();
        TrackWallsManager.ClearJunkData();
        TrackOccupation.ClearAll();
        ScreenManager.CloseScreen(typeof(ScreenStartLine), false);
    }

    internal static bool LoadTrack() {
        IsLoaded = false;

        var entity = GameModeLoader.GameModeSetting != null
                     ? GameModeLoader.GameModeSetting.track : null;

        if (entity == null) {
            Debug.LogError("Fail at track loading!");
            return false;
        }

        // Contents missing from memory are read from PlayerPrefs by track id; the second null
        // check covers a failed read.
        if (entity.contents == null)
            entity.contents = StorageManager.LoadTrackContentsFromPlayerPrefs(entity.id);

        if (entity.contents == null) {
            Debug.LogError("Fail at track loading!");
            return false;
        }

        track.entity = entity;

        if (!CreateSegments()) {
            Debug.LogError("Fail at segments creation loading!");
            return false;
        }

        ApplyBatch();

        // Walls and occupation are regenerated when either stored occupation serial is empty, or
        // when the debugger forces it; otherwise both serials are loaded.
        var buildWalls = string.IsNullOrEmpty(track.entity.contents.occWorld) ||
                         string.IsNullOrEmpty(track.entity.contents.occDetBold);

        if (TrackBuildBehaviourDebugger.ForceToBuildWalls)
            buildWalls = true;

        if (buildWalls)
            ReloadTrackAfterChange(track);
        else
            LoadOccFromTrackSerial(track);

        return true;
    }

    static void LoadOccFromTrackSerial(TrackBehaviour track) {
        Debug.Log("LoadOccFromTrackSerial");
        IsLoaded = false;
        TrackOccupation.LoadOccSerials(track.entity.contents.occWorld,
                                       track.entity.contents.occDetBold);
        Instance.isWaitingOccupations = true;
    }

    internal static void ReloadTrackAfterChange(TrackBehaviour track) {
        IsLoaded = false;
        TrackOccupation.GenerateOccupations();
        Instance.isWaitingOccupations = true;
    }

    void Update() {
        if (isWaitingOccupations && TrackOccupation.IsOccupationGenered)
            GenerateProps();
    }

    void GenerateProps() {
        // Cleared first so Update runs this once per occupation pass. SaveTrack writes only if
        // something is dirty.
        isWaitingOccupations = false;
        SkinManager.LoadSkinDataByTrack(track);
        TrackWallsManager.CreateWalls(track);
        ObjectManager.CreateObjects(track);
        SceneryManager.CreateSceneries(track);
        track.BuildWaypoints();
        TrackSaver.SaveTrack(track);
        GenerateSeedForEnemies();
        IsLoaded = true;
    }

    void GenerateSeedForEnemies() {
        // The seed is 777 plus the sum of all part entity ids, so the same set of parts gives the
        // same seed in any order. For example, ids 0, 3 and 5 give 785.
        var trackId = 777;

        for (var i = 0; i < track.trackParts.Count; i++)
            trackId += track.trackParts[i].Entity.id;

        EnemyBaseBehavior.InitRandomGenerator(trackId);
    }

    static bool CreateSegments() {
        var data = track.entity;
        var segments = data.contents.segments;
        var firstPart = track.gameObject.GetComponentInChildren<TrackPart>();
        firstPart.SetEntity(TrackPartsFactory.GetTrackPartInfo(0));

        // A nonzero editor override wins in the editor; otherwise the first stored position of
        // segment 0 is used. Either value is multiplied by 5.
        if (Application.isEditor && !Instance.posStartLineInGrid.Equals(Vector3.zero))
            firstPart.transform.position = Instance.posStartLineInGrid * 5;
        else if (segments.Count > 0 && segments[0].p != null && segments[0].p.Length > 0)
            firstPart.transform.position = segments[0].p.IntArrayToVector3() * 5;

        firstPart.UpdateGridPosition();
        firstPart.SetForTrackEditMode();
        firstPart.ApplyTrackPart();

        var allParts = new List<TrackPart>();
        allParts.Add(firstPart);

        // A track with no segments still gets one, which is then marked as main.
        if (segments.Count == 0)
            segments.Add(new TrackSegment());

        segments[0].isMain = true;
        for (var s = 0; s < segments.Count; s++) {
            var parts = TrackPartsFactory.CreateTrackPartsBySegment(segments[s]);

            // Any segment that fails to produce parts aborts the whole load.
            if (parts == null)
                return false;

            allParts.AddRange(parts);

            if (s == 0) {
                // set the start and first part of the first slot
                segments[s].start = firstPart;
                if (allParts.Count > 1) {
                    firstPart.nexts[0] = allParts[1];
                    allParts[1].previous[0] = firstPart;
                }
            }

            // allParts[0] is always the first part, so a cyclic segment links the last part
            // collected so far back to it.
            if (segments[s].isCyclic) {
                allParts[0].previous[0] = allParts[allParts.Count - 1];
                allParts[allParts.Count - 1].nexts[0] = allParts[0];
            }
        }

        // connecting segments
        for (var s = 0; s < segments.Count; s++) {
            // Each so entry is the index of a segment whose start becomes the matching next of
            // this segment's end, and si links previous parts from other segments' ends the same
            // way; -1 leaves a slot empty. For example, so = {2, -1} links only the first next, to
            // segment 2's start.
            if (segments[s].isCyclic)
                continue;

            if (segments[s].so != null) { // set the next
                for (var i = 0; i < segments[s].so.Length; i++) {
                    if (segments[s].so[i] != -1)
                        segments[s].end.nexts[i] = segments[segments[s].so[i]].start;
                }
            }
            if (segments[s].si != null) { // set the previous
                for (var i = 0; i < segments[s].si.Length; i++) {
                    if (segments[s].si[i] != -1)
                        segments[s].start.previous[i] = segments[segments[s].si[i]].end;
                }
            }
        }

        track.trackParts = allParts;
        Debug.Log("Track Parts total " + allParts.Count);

        // The voxel world is built only after all links exist.
        TrackOccupation.GenerateVoxelWorld(false);
        return true;
    }

    /// <summary>
    /// Samples every eighth part as a representative and marks each block of eight from it as used.
    /// When a sampled part is unavailable, it steps back to the nearest earlier available part.
    /// That part lies in an earlier, already used block, so it adds no new batch, and the next
    /// sample is counted from its index. For example, with 20 available parts, indices 0, 8 and 16
    /// are sampled, covering 0–7, 8–15 and 16–19.
    /// </summary>
    internal static void ApplyBatch() {
        const int batchSize = BATCH_SIZE;
        var uniqueParts = new List<TrackPart>();
        var usedParts = new List<TrackPart>();
        var visibleParts = new List<TrackPart>();

        for (var i = 0; i < track.trackParts.Count; i += batchSize) {
            var part = track.trackParts[i];

            while (!part.isAvailable) {
                i--;
                part = track.trackParts[i];
            }

            if (!visibleParts.Contains(part)) {
                visibleParts.Add(part);

                if (!usedParts.Contains(part))
                    uniqueParts.Add(part);
            }

            for (var b = i; b < i + batchSize && b < track.trackParts.Count; b++) {
                if (usedParts.Contains(track.trackParts[b])) {
                    continue;
                }

                usedParts.Add(track.trackParts[b]);
            }
        }

        if (usedParts.Count != track.trackParts.Count) {
            Debug.LogWarning("some segment was unused!");
        } else {
            Debug.Log(usedParts.Count + " of " + track.trackParts.Count + " parts will be USED!");
        }

        BatchTracks(uniqueParts);
        IsLoaded = true;
    }

    static void BatchTracks(List<TrackPart> parts) {
        var go = new List<GameObject>();
        for (var i = 0; i < parts.Count; i++) {
            parts[i].RecreateMesh();

            var currentMeshGos = parts[i].GetMeshGos();
            foreach (var mgo in currentMeshGos) {
                go.Add(mgo);
            }
        }

        // Meshes are recreated before their objects are gathered, and the objects are then
        // combined with the track object as root.
        StaticBatchingUtility.Combine(go.ToArray(), track.gameObject);
    }

    /// <summary>
    /// The Show methods switch the wall, scenery and object containers: road only, walls with
    /// scenery, walls with objects, or everything.
    /// </summary>
    internal static void ShowOnlyRoad() {
        track.wallsContainer.gameObject.SetActive(false);
        track.sceneryContainer.gameObject.SetActive(false);
        track.objectContainer.gameObject.SetActive(false);
    }

    internal static void ShowSceneries() {
        track.wallsContainer.gameObject.SetActive(true);
        track.sceneryContainer.gameObject.SetActive(true);
        track.objectContainer.gameObject.SetActive(false);
    }

    internal static void ShowObjects() {
        track.wallsContainer.gameObject.SetActive(true);
        track.sceneryContainer.gameObject.SetActive(false);
        track.objectContainer.gameObject.SetActive(true);
    }

    internal static void ShowEverything() {
        track.wallsContainer.gameObject.SetActive(true);
        track.sceneryContainer.gameObject.SetActive(true);
        track.objectContainer.gameObject.SetActive(true);
    }
}
