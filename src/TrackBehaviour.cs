/*
 * Scene component for the loaded track. It holds the track entity, the placed parts, race objects
 * and ghost karts, and publishes itself through the static instance. Awake creates the entity and
 * lists and caches child containers, while trackParts is filled from outside. SetTrack then
 * prepares a lap race with checkpoints, or a point-to-point race with portals at open ends, and
 * picks the start points. BuildWaypoints must run before the static circuit queries return
 * anything other than null or 0. CommitKartStateRecord turns a finished run into a network result,
 * a saved ghost, or both, depending on the track status.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using ObjectType = ObjectBase.ObjectType;

internal class TrackBehaviour : KartMonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so the most recently awakened track wins; the static helpers and
    /// TrackPartsFactory read it.
    /// </summary>
    internal static TrackBehaviour instance;

    public TrackPartStartline startLine;
    public PortalBoothBehaviour portalBooth;

    public GameObject            skybox;
    public GameObject            ground;
    public GameObject            segments;
    public GameObject            worldBackground;

    internal Transform           segmentsContainer { get; private set; }                  // container for segments
    internal Transform           sceneryContainer  { get; private set; }                  // container for scenery objects
    internal Transform           objectContainer   { get; private set; }                  // container for special race objects
    internal Transform           wallsContainer    { get; private set; }                  // container for walls
    internal Transform           portalContainer   { get; private set; }                  // container for portals
    internal Transform           karts             { get; private set; }                  // container for karts
    internal Transform[]         startPoints       { get; private set; }

    internal GameModeBase        gameMode          { get; set; }

    internal TrackEntity         entity;                                           // track entity (for save on database)

    /// <summary>
    /// Zero or negative laps means point-to-point, and SetTrack then spawns portals instead of
    /// checkpoints.
    /// </summary>
    internal bool IsCircuit => entity.laps > 0;                                    // if is track track lap race
    internal bool IsInvalid => entity.invalidCode != 0;                            // if is invalid track (same id, not completed, not valid)

    /// <summary>
    /// Casts between the stored int code and the enum, so a code of 0 is the one value that makes
    /// IsInvalid false.
    /// </summary>
    internal TrackInvalidType InvalidType
    {
        get
        {
            return (TrackInvalidType)entity.invalidCode;
        }
        set
        {
            entity.invalidCode = (int)value;
        }
    }

    private Transform            paths;                                            // container for checkpoints
    private Transform            limits;                                           // container for limits

    /// <summary>
    /// Null until BuildWaypoints runs; the static accessors and OnDrawGizmos check for that.
    /// </summary>
    internal TrackCircuit        circuit;                                          // waypoints circuits

    internal List<TrackPart>     trackParts;                                       // track parts
    internal List<ObjectBase>    objects;                                          // race objects
    internal List<KartBehaviourGhost>
                                 ghosts    ;                                       // ghost karts
    private  float               startDistance;                                    // track distance
 

    /// <summary>
    /// Returns true when a result was queued for a ValidWithNoSave track, or when a Valid track's
    /// run entered the top three ghosts. For invalid tracks, New tracks and any other status it
    /// returns false. For New, the result is still queued before returning false.
    /// </summary>
    public bool CommitKartStateRecord(KartBehaviour kart,KartStateRecorder stateRecord)
    {
        if (!IsInvalid)
        {
            
            // With ValidWithNoSave, both ghostStats and rec stay null, so no ghost data travels
            // with the result.
            KartStatsGhost ghostStats =
                entity.status != (int)TrackStatus.ValidWithNoSave ? new KartStatsGhost((kart).entity.build.buildStats) : null;
            KartStateRecorder rec
                = entity.status != (int)TrackStatus.ValidWithNoSave ? new KartStateRecorder(stateRecord) : null;

            if (rec != null)
            {
                // Rewinds the recorder built from stateRecord, not stateRecord itself, before it
                // is stored or sent.
                rec.Rewind();
            }
            

            // Assigning the static field replaces any result already waiting there. Only New
            // attaches a ghost record; ValidWithNoSave sends a null one.
            if (entity.status == (int)TrackStatus.New || entity.status == (int)TrackStatus.ValidWithNoSave)
            {
                GhostRecord ghostRecord =
                    entity.status == (int)TrackStatus.New ? new GhostRecord(rec, ghostStats, null) : null;
                ManagerNetwork.m_sendResultDataStack
                    = new SendResultData(entity.cupId, entity.id, ghostRecord);
            }

            if (entity.status == (int)TrackStatus.ValidWithNoSave)
            {
                return true;
            }

            // Valid tracks send nothing here: the play count is saved first, and the ghost prefs
            // are written only when AddGhostRecord reports a new top-three entry.
            if (entity.status == (int)TrackStatus.Valid)
            {
                entity.yourPlays++;
                StorageManager.SavePlayerTracks(); // update yorPlays on tracks
                 bool newTop3 = entity.ghosts.AddGhostRecord(rec, ghostStats, true);    //top3

                if (newTop3 == true)
                {


                    StorageManager.SaveTrackGhostsToPlayerPrefs(entity.id);
                    
                    return true;
                }

                
            }
        }
        return false;
    }

    /// <summary>
    /// Needs PlayGhosts to have run first, because ghosts is only assigned there.
    /// </summary>
    public virtual void DeleteGhostKarts()
    {
        for (int i = 0; i < ghosts.Count; i++)
        {
            // Destroys each ghost's parent object, so the whole wrapper hierarchy around the kart
            // goes with it.
            Destroy(ghosts[i].transform.parent.gameObject);
        }

        ghosts.Clear();
    }

    /// <summary>
    /// Plays at most the smaller of the stored record count and ghostCount; with 3 records and
    /// ghostCount 5, three ghosts play. The list is replaced, not emptied, so call DeleteGhostKarts
    /// first to remove ghosts that are already running.
    /// </summary>
    public virtual void PlayGhosts(int ghostCount)
    {
        ghosts = new List<KartBehaviourGhost>();

        for (int i = 0; i < entity.ghosts.GetRecordCount() && i < ghostCount; i++)
        {
            

            var ghostKart = GameModeBase.Instance.CreateGhostKart(entity.ghosts.GetGhostKart(i));
            if (ghostKart != null)
            {
                // Names keep the record index, so if creation fails for record 1 the list still
                // holds "Ghost 0" and "Ghost 2".
                ghostKart.gameObject.name = "Ghost " + i.ToString();
                ghostKart.gameObject.SetActive(true);
                // The object is activated before its record is set and playback starts.
                ghostKart.SetRecord(new KartStateRecorder(entity.ghosts.GetGhostRecord(i)));
                ghostKart.PlayGhost();
                ghosts.Add(ghostKart);
            }
            else
            {
                // Failed creations are logged and skipped, so ghosts can end up shorter than the
                // loop count.
                string generatedInfo =
                    entity.ghosts.GetGhostKart(i).ToString();

                Debug.LogError("Error: Could not find this car > " + generatedInfo);
                    
            }
        }
    }

    /// <summary>
    /// Linear scan with exact type equality; returns false on an empty list.
    /// </summary>
    public bool HasObject(ObjectType objType)
    {
        for (int i = 0; i < objects.Count; i++)
        {
            if (objects[i].type == objType) return true;
        }

        return false;
    }

    /// <summary>
    /// The entity and lists are created before SetChildren so that other components waking later
    /// find them non-null.
    /// </summary>
    void Awake()
    {
        instance = this;

        // Mirrors the play state into a global flag, which OnDestroy sets back to false.
        g_Globals.IsPlaying = Application.isPlaying;

        entity     = new TrackEntity();

        trackParts = new List<TrackPart>();
        objects    = new List<ObjectBase>();
        SetChildren();
    }

    /// <summary>
    /// Key shortcuts for the camera view distance: 0 sets 1, [ sets 0.025, ] sets 0.05, and digits
    /// 1 to 9 set that digit divided by 10.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Alpha0))
            CameraUtils.SetViewDistance(1);
        if (Input.GetKeyDown(KeyCode.LeftBracket))
            CameraUtils.SetViewDistance(0.025f);
        if (Input.GetKeyDown(KeyCode.RightBracket))
            CameraUtils.SetViewDistance(0.05f);
        if (Input.GetKeyDown(KeyCode.Alpha1))
            CameraUtils.SetViewDistance(0.1f);
        if (Input.GetKeyDown(KeyCode.Alpha1))
            CameraUtils.SetViewDistance(0.1f);
        if (Input.GetKeyDown(KeyCode.Alpha2))
            CameraUtils.SetViewDistance(0.2f);
        if (Input.GetKeyDown(KeyCode.Alpha3))
            CameraUtils.SetViewDistance(0.3f);
        if (Input.GetKeyDown(KeyCode.Alpha4))
            CameraUtils.SetViewDistance(0.4f);
        if (Input.GetKeyDown(KeyCode.Alpha5))
            CameraUtils.SetViewDistance(0.5f);
        if (Input.GetKeyDown(KeyCode.Alpha6))
            CameraUtils.SetViewDistance(0.6f);
        if (Input.GetKeyDown(KeyCode.Alpha7))
            CameraUtils.SetViewDistance(0.7f);
        if (Input.GetKeyDown(KeyCode.Alpha8))
            CameraUtils.SetViewDistance(0.8f);
        if (Input.GetKeyDown(KeyCode.Alpha9))
            CameraUtils.SetViewDistance(0.9f);
    }

    void OnDestroy()
    {
        g_Globals.IsPlaying = false;
    }

    /// <summary>
    /// The prefab's first four children must be, in order, segments, scenery, paths and karts;
    /// reordering them breaks every cached reference.
    /// </summary>
    internal void SetChildren()
    {
        int childId = 0;
        segmentsContainer = transform.GetChild(childId++);                // cache container of segments
        sceneryContainer  = transform.GetChild(childId++);                // cache container of scenario
         
        paths             = transform.GetChild(childId++);                // cache container of paths
        karts             = transform.GetChild(childId++);                // cache karts container prefab

        // Each container is created only while null, so repeated calls never add duplicates. New
        // children are appended after the first four, so the index lookups above stay valid.
        if (objectContainer == null)
        {
            objectContainer = new GameObject("Objects").transform;      // cache container of objects and config its parent
            objectContainer.SetParent(transform);
        }

        if (wallsContainer == null)
        {
            wallsContainer = new GameObject("Walls").transform;         // cache container of walls and config its parent
            wallsContainer.SetParent(transform);
        }

        if (portalContainer == null)
        {
            portalContainer = new GameObject("Portals").transform;      // cache container of portals and config its parent
            portalContainer.SetParent(transform);
        }
    }

    /// <summary>
    /// Call after the parts are placed: portals are derived from trackParts, and start points from
    /// the start line.
    /// </summary>
    internal void SetTrack()
    {
        wallsContainer.gameObject.SetActive(true);
        sceneryContainer.gameObject.SetActive(true);
        objectContainer.gameObject.SetActive(true);

        if (IsCircuit)
            SetCheckpoints();
        else
            SetPortals();

        SetStartPositions();

        CameraUtils.ApplyDefaultViewDistance();
    }

    private void SetPortals()
    {
        // Old portals are cleared first, so calling this again rebuilds them rather than stacking
        // them.
        portalContainer.gameObject.SetActive(true);
        portalContainer.ClearChildrens();
        
        foreach (var part in trackParts)
        {
            for (int i = 0; i < part.nexts.Length; i++)
            {
                // A null entry in nexts marks an open end, and targets[i] gives the pose of that
                // exit. A target at (0,0,10) facing +z puts the portal at (0,0,12.5).
                if (part.nexts[i] == null)
                {
                    Transform new_portal = GameObject.Instantiate(PrefabManager.PrefabEntity.Portals).transform;
                    new_portal.position = part.targets[i].position + part.targets[i].forward * 2.5f;
                    new_portal.rotation = part.targets[i].rotation;

                    // Narrow ends scale the portal to 0.8 and Narrowest to 0.6; any other width
                    // keeps the prefab scale.
                    if (part.Entity.endWidth == TrackPartWidth.Narrow)
                        new_portal.localScale = Vector3.one * 0.8f;
                    else if (part.Entity.endWidth == TrackPartWidth.Narrowest)
                        new_portal.localScale = Vector3.one * 0.6f;

                    new_portal.SetParent(portalContainer);
                }
            }
        }
    }

    private void SetCheckpoints()
    {
        // Lap races use the start line as a checkpoint, so portals are hidden rather than built.
        DisablePortals();
        startLine.ResetCheckpointSize();
    }

    private void SetStartPositions()
    {
        Transform startPositions;


        // TimeTrial is the fallback when no mode is selected, and so ends up with the solo start
        // positions.
        GameModesEnum gameModeType = GameModesEnum.TimeTrial;

        if (GameModeBase.GameModeSelected != null)
        {
            if (GameModeBase.GameModeSelected != null)
                gameModeType = (GameModesEnum)GameModeBase.GameModeSelected;
        }

        switch (gameModeType)
        {
            case GameModesEnum.StoryRace:
                startPositions = startLine.startPositionsStoryRace;
                break;
            default:
                startPositions = startLine.startPositionSolo;
                break;
        }

        // Start points follow the child order of the chosen container, so slot 0 is its first
        // child.
        startPoints = new Transform[startPositions.childCount];
        for (int i = 0; i < startPoints.Length; i++)
        {
            startPoints[i] = startPositions.GetChild(i);
        }
    }

    internal void DisablePortals() =>
        portalContainer.gameObject.SetActive(false);

    /// <summary>
    /// Only forwards to PlacementsController; this class stores no checkpoint state itself.
    /// </summary>
    internal void CheckpointRegister(int checkpointValue, KartBehaviour kart)
    {
        PlacementsController.OnKartReachCheckpoint(kart, checkpointValue);
    }

    /// <summary>Get closest point in main circuit (prefer use PlacementController)</summary>
    internal static WaypointEntity GetClosestPointInMainCircuit(Vector3 point)
    {
        // Returns null when no track exists or before BuildWaypoints has built a center circuit.
        if (instance == null || instance.circuit == null || instance.circuit.centerCircuit == null)
            return null;

        return instance.circuit.centerCircuit.ClosestPoint(point);
    }

    /// <summary>Get closest point in main circuit from a route (prefer use PlacementController)</summary>
    internal static WaypointSegment GetRoutePointInMainCircuit(Vector3 point, WaypointSegment last = null)
    {
        // last is passed on so the route lookup can continue from the previous segment; returns
        // null in the same cases as above.
        if (instance == null || instance.circuit == null || instance.circuit.centerCircuit == null)
            return null;

        return instance.circuit.centerCircuit.GetRoutePoint(point, last);
    }

    internal static float StartDistance()
    {
        // Returns 0 when no track or circuit exists.
        if (instance == null || instance.circuit == null || instance.circuit.centerCircuit == null)
            return 0;

        return instance.circuit.centerCircuit.startDistance;
    }

    internal static float Distance()
    {
        // Returns 0 when no track or circuit exists, so callers dividing by this value must guard
        // against it.
        if (instance == null || instance.circuit == null || instance.circuit.centerCircuit == null)
            return 0;

        return instance.circuit.centerCircuit.maxDistance;
    }

    internal void BuildWaypoints()
    {
        // Uses a snapshot array of trackParts, so parts added later are not included until this is
        // called again.
        circuit = new TrackCircuit(paths, trackParts.ToArray(), IsCircuit);
    }

    /// <summary>
    /// Enables guardrail collision for the kart's colliders only on the parts near current, and
    /// disables it on all others. Returns early on null or empty input.
    /// </summary>
    internal void CollisionTrackGuardrailsForKart(Collider[] kartCols, TrackPart current)
    {
        if ( kartCols == null || current == null || kartCols.Length == 0)
        {
            return;
        }

        // Covers current, up to two steps forward through nexts, and one step back. In a chain
        // A-B-C-D-E with current C, B to E collide and A does not.
        List<TrackPart> partsToCollisionGuardrail = new List<TrackPart>() {current};
        foreach (var part in current.nexts)
        {
            if (part != null)
            {
                partsToCollisionGuardrail.Add(part);
                foreach (var part2 in part.nexts)
                {
                    if (part2 != null)
                    {
                        partsToCollisionGuardrail.Add(part2);
                    }
                }
            }
        }

        foreach (var part in current.previous)
        {
            if (part != null)
            {
                partsToCollisionGuardrail.Add(part);
            }
        }

        foreach (var part in trackParts)
        {
            // Parts reached twice may appear twice in the list, which is harmless because Contains
            // only tests presence.
            part.EnableGuardrailCollision(kartCols, partsToCollisionGuardrail.Contains(part));
        }
    }


    private void OnDrawGizmos()
    {
        // Draws only in the editor view, and only after BuildWaypoints has created the circuit.
        if (circuit == null || circuit.centerCircuit == null)
            return;

        circuit.Draw(true);
    }
    
    [SerializeField]
    public float GravityMaxSpdUp;
    [SerializeField]
    public float GravityMaxSpdDown;
    [SerializeField]
    public float GravityAccelUp;
    [SerializeField]
    public float GravityAccelDown;
    
    
}
