/*
 * Runs one race kart on top of a Teleportable. It builds the kart's runtime components, colliders,
 * stabilizers and visual controllers, then passes race events (start, laps, places, items, hits,
 * race end) on to the physics, voice, animation and effect components. Setup runs in a fixed
 * order: Awake calls SetKart, which adds Trackable and KartReplacement and creates the physics
 * through CreateInput. SetEntity must run next, before StartRacing, because most later calls read
 * entity.build and the controllers built there. With autoplay on, Update turns the trackable's
 * lead point into a steering input and FixedUpdate moves that point forward and feeds the input to
 * the physics, so the kart drives itself. A group of getters reduces physics values to amounts for
 * the sound controller.
 */
using UnityEngine;

public class KartBehaviour : Teleportable
{
    /// <summary>
    /// Time in seconds the player must hold a place before a place change in SetPlace can trigger a
    /// voice line.
    /// </summary>
    private const float PLACE_MAX_TIME = 1.0f;

    /// <summary>
    /// Set in Awake only outside debug AI mode; KartBehaviourGhost overrides Awake and never
    /// assigns it.
    /// </summary>
    public static KartBehaviour instance { get; protected set;}
    
    internal KartEntity        entity                { get; private set;}
    internal KartReplacement   replacement           { get; private set;}
    internal Trackable         trackable             { get; private set;}
    public   KartPhysics       kartPhysics           { get; protected set;}
    internal KartInputStatus   inputStatus           { get; private set;}
    internal KartEffectController    effect            { get; private set;}
    internal KartSoundController    sounds            { get; private set;}
    internal KartVoices        voices                { get; private set;}
    internal Rigidbody         rigidbody             { get; private set;}
    internal Collider          trackLogicCollider    { get; private set;}
    internal OurAutoCam        camera                { get; private set;}
    internal KartWheelsController   wheelController      { get; private set;}
    internal KartVisualController   visualController     { get; private set;}
    internal KartAnimationController animController      { get; private set;}
    internal StabilizerController   stabilizerController { get; private set;}
    
    /// <summary>
    /// Child of the kart with one CapsuleCollider per build collider entry; SetEntity tilts it and
    /// reparents it under container, and StartRacing moves it to the Karts layer.
    /// </summary>
    internal Transform         kartCollider;
    internal Transform         kartOnKartCollider;
    
    /// <summary>
    /// Created in SetKart and given its height in CreateKartVisualControllers; it becomes the
    /// camera target and the parent of the kart-on-kart collider, shadow and item launcher.
    /// </summary>
    internal Transform         container;
    internal Transform         visual;
    internal ShadowController  shadowController;
    
    public bool isRacing;
    
    private LauncherBase itemLauncher;
    private ItemsEnum    itemType;
    
    /// <summary>
    /// The same capsules as kartCollider, kept so UpdateCurrentTrackPart can pass them to the
    /// track's guardrail collision setup.
    /// </summary>
    private Collider[]   kartColliders;
    
    /// <summary>
    /// Cached so the guardrail setup reruns only when the kart enters a different track part.
    /// </summary>
    private TrackPart    currentTrackPart;

    public KartBehaviourType behaviourType;

    public const float kartVisualScale = 0.25f;    
    

    /// <summary>
    /// Players are placed at the booth pose with the camera snapped to match, physics off, and auto
    /// speed and wheel auto mode on; every other kart is switched off.
    /// </summary>
    public void TeleportToPortalBooth()
    {
        if (behaviourType == KartBehaviourType.Player)
        {
            transform.position = GameModeBase.Instance.GetPortalBoothPosition();
            transform.rotation = GameModeBase.Instance.GetPortalBoothRotation();
            if (camera)
            {
                // Only FixedUpdate clears this flag, and only while autoplay is off.
                camera.immediateRotation = true;
                camera.ImmidiateUpdateCamera();
            }

            OurAutoCam.Instance.orbitAroundPlayer = true;
            
            kartPhysics.TogglePhysics(false);
            kartPhysics.ToggleAutoSpeed(true);
            wheelController.ToggleAfterRacePortalAutoMode(true);
            replacement.enabled = false;
        }
        else
        {
            kartPhysics.enabled = false;
            gameObject.SetActive(false);
        }
    }

    internal Vector3 frontPosition
    {
        get
        {
            // Point along the track logic collider's local z axis at its bounds' z extent;
            // Autoplay resets the lead point here when the kart falls too far behind it.
            return trackLogicCollider.transform.TransformPoint(0.0f, 0.0f, trackLogicCollider.bounds.extents.z);
        }
    }

    internal bool hasItem
    {
        get
        {
            return itemLauncher != null;
        }
    }
    internal ItemsEnum currentItemType()
    {
        // Returns none whenever hasItem is false, whatever itemType was last stored.
        if (hasItem)
        {
            return itemType;
        }

        return ItemsEnum.none;
    }

    protected virtual void Awake()
    {
        // Outside debug AI mode the kart becomes the static instance; subclasses that override
        // Awake call SetKart with their own type instead.
        if (!AIDifficultyManager.IsDebugAIMode())
        {
            instance = this;
        }

        SetKart(KartBehaviourType.Player);
    }
    
    public void Respawn()
    {
        // Resets the visuals, the physics variables and the entity's stored max progress.
        visualController.Reset();
        kartPhysics.ResetVars();
        entity.ClearMaxProgress();
        
        if (voices != null)
        {
            voices.Speak(KartVoices.Line.Respawn);
        }

    }

    public void AddFuel()
    {
        // Fuel and boost pickups are ignored by the physics while autoplay drives the kart;
        // AddBoost still plays the turbo voice line.
        if (!isAutoPlayEnabled)
        {
            kartPhysics.AddFuel();
        }
    }

    public void AddBoost()
    {
        if (!isAutoPlayEnabled)
        {
            kartPhysics.AddBoost();
        }

        
        if (voices != null)
        {
            voices.Speak(KartVoices.Line.Turbo);
        }
    }

    /// <summary>
    /// Impacto de Enemigo
    /// </summary>
    /// <param name="hitForce">Fuerza de impacto de Enemigo</param>
    /// <returns>True si el jugador es afectado</returns>
    public bool EnemyHit(EnemyHitForce hitForce)
    {
        // During autoplay the hit is not applied to physics, but the return value still comes from
        // the shield test.
        if (!isAutoPlayEnabled)
        {
            kartPhysics.EnemyHit(hitForce);
        }
        
        return !kartPhysics.TestShieldDefend();
    }

    /// <summary>
    /// Virtual so subclasses can supply the physics component; SetKart calls it before the camera
    /// target and the touch-ground event are wired, and both use kartPhysics.
    /// </summary>
    protected virtual void CreateInput()
    {
        kartPhysics  = gameObject.AddComponent<KartPhysics>();
    }
    
    /// <summary>
    /// The parameter hides the behaviourType field, which is assigned only at the end, so the
    /// branch below tests the argument.
    /// </summary>
    protected void SetKart(KartBehaviourType behaviourType)
    {
        trackable    = gameObject.AddComponent<Trackable>();
        replacement  = gameObject.AddComponent<KartReplacement>();

        shadowController    = gameObject.GetComponentInChildren<ShadowController>();
        // The first child must carry the collider used for track logic, which frontPosition and
        // CreateKartColliders rely on.
        trackLogicCollider  = transform.GetChild(0).GetComponent<Collider>();
        effect              = gameObject.GetComponentInChildren<KartEffectController>();
        sounds              = gameObject.GetComponentInChildren<KartSoundController>();
        voices              = gameObject.GetComponentInChildren<KartVoices>();
        rigidbody           = gameObject.GetComponent<Rigidbody>();
        
        CreateInput();

        container = new GameObject("Container").transform;
            
        replacement.trackable = trackable;
        replacement.kart = this;

        if(sounds != null)
        {
            sounds.kartBehavior = this;
        }
        
        // The player owns camera and HUD, or the AI kart does in debug AI mode; every other kart
        // gets its sounds muted and disabled.
        if ((AIDifficultyManager.IsDebugAIMode() && behaviourType == KartBehaviourType.AI) || (!AIDifficultyManager.IsDebugAIMode() && behaviourType == KartBehaviourType.Player))
        {
            // Follow AIs & kart
            replacement.isMainReplacement = true;
            ScreenRaceHUD.instance.m_kartTarget = this;
            
            // Camera
            camera = OurAutoCam.Instance;
            camera.SetTarget(container, rigidbody);
            camera.targetKartPhysics = kartPhysics;
        }
        else
        {
            // Disable kart Sounds
            if (sounds != null)
            {
                sounds.muted = true;
                sounds.enabled = false;
            }
        }
        
        // Lets KartReplacement react each time physics reports ground contact.
        kartPhysics.OnKartTouchGround += replacement.OnKartTouchGround;
        
        this.behaviourType = behaviourType;
    }
    
    public virtual int GetRecordingVersion()
    {
        // Ghost karts override this to report their loaded record's version.
        return 3;       // Current version.
    }
    
    void Update()
    {
        // Update effects
        if (kartPhysics.m_isOnAir == true && kartPhysics.m_isTouchingGround == false)
        {
            effect.DriftAmount = 0.0f;
            effect.SkiddingAmount = 0.0f;
        }
        else
        {
            effect.DriftAmount = kartPhysics.DriftTimePercentage();
            effect.SkiddingAmount = GetKartSoundDrifting(); 
        }

        if (sounds)
        {
            sounds.muted = ManagerSounds.IsGamePaused;
        }

        if (isAutoPlayEnabled)
        {
            // The lead point is the trackable's position plus the part of the kart's position that
            // lies along its up axis.
            Vector3 front = trackable.m_currPosition + Vector3.Project(transform.position, transform.up);

            Vector3 target_direction = (front - transform.position).normalized;

            // side is positive toward the kart's right and the angle runs 0 to 180 degrees; their
            // product is the steer axis. With a target 30 degrees to the right, side is 0.5 and
            // angle 30, so the axis is 15; dead ahead gives 0.
            float side = Vector3.Dot(transform.right, target_direction);
            float dot = Mathf.Abs(Vector3.Angle(transform.forward, target_direction));
            
            KartInputState k = new KartInputState();
            
            k.SetButton(InputButtonType.Accelerate, true);
            k.SetAxis(side * dot);
            
            // Only stored here; Autoplay passes it to the physics in FixedUpdate.
            currentAutoPlayInput = k;
        }
    }
    
    internal void StartRacing()
    {
        // Needs SetEntity first for animController and the collider transforms. Checkpoints are
        // set to -1 and the waypoint segment is cleared before ResetPosition(null), so progress
        // tracking starts fresh.
        if (rigidbody != null)
        {
            rigidbody.isKinematic = false;
        }
        
        isRacing = true;
        
        entity.realCheckpoint = entity.validCheckpoint = -1;
        trackable.m_currWaypointSegment = null;
        trackable.ResetPosition(null);

        animController.RaceStart();
        
        if (kartCollider)
        {
            kartCollider.SetLayer(LayerManager.Karts);
        }

        if(kartOnKartCollider)
        {
            kartOnKartCollider.SetLayer(LayerManager.KartCollision);
        }
        
        if (voices != null)
        {
            voices.Speak(KartVoices.Line.Start, 2.0f);
        }
    }
    
    internal void SetEntity(KartEntity entity)
    {
        // Order matters: colliders must exist before they are tilted and parented, the visual
        // controllers set the container height that CreateKartStabilizers reads, and the
        // stabilizer must exist before its height is used below.
        this.entity = entity;

        visual = entity.build.kartVisual;
        gameObject.name = entity.name;
        
        // AutoPlay later replaces inputStatus with its own stats and sends it to the physics
        // again.
        inputStatus = entity.status.Copy();

        kartPhysics.SetInputEntity(this, inputStatus);
        
        CreateKartColliders();
        
        float rotOffset = entity.build.RotateVisual();
        // The capsule set is tilted about the x axis by the build's visual rotation offset.
        kartCollider.Rotate(Vector3.right, rotOffset);
        kartCollider.SetParent(container);
        
        CreateKartVisualControllers();
        
        CreateKartStabilizers();

        // Same x and z as the rear-left wheel base at the stabilizer's height, so the distance is
        // the vertical gap: wheel base y 0.2 and stabilizer y 0.5 give 0.3, plus
        // distanceToTrackAndKart.
        Vector3 posOfgroundStabilizer = new Vector3(entity.build.wheelRearL.baseHelper.position.x,
                                                    stabilizerController.transform.position.y,
                                                    entity.build.wheelRearL.baseHelper.position.z);
        
        float distanceToContactPoint = (posOfgroundStabilizer - entity.build.wheelRearL.baseHelper.position).magnitude;
        entity.build.distanceToTrackContact = distanceToContactPoint + KartInputConfig.distanceToTrackAndKart;
        
        effect.SetPosition(entity.build.wheelRearL.baseHelper, 
                                entity.build.wheelRearR.baseHelper,
                                    entity.build.wheelFrontL.baseHelper,
                                        entity.build.wheelFrontR.baseHelper);
        
        effect.SetSkin();
        
        if (voices != null)
        {
            voices.SetKartName(entity.build.cockpit.kartName.ToString(), behaviourType == KartBehaviourType.Player);
        }
        
        // All four wheel rays take the stabilizer ray length from the physics config.
        entity.build.wheelFrontL.m_rayMaxDistance = kartPhysics.m_config.stabilizerRayDistance;
        entity.build.wheelFrontR.m_rayMaxDistance = kartPhysics.m_config.stabilizerRayDistance;
        entity.build.wheelRearL.m_rayMaxDistance = kartPhysics.m_config.stabilizerRayDistance;
        entity.build.wheelRearR.m_rayMaxDistance = kartPhysics.m_config.stabilizerRayDistance;

        kartPhysics.SetSpecialPoints(entity.build);
    }
    
    internal void CreateKartStabilizers()
    {
        stabilizerController = new GameObject("Stabilizer").AddComponent<StabilizerController>();
        
        // Height is the mean of the rear-right and front-right wheel helpers, e.g. 0.3 and 0.5
        // give 0.4; x and z come from container.
        float stabilizerPositionY = (entity.build.wheelRearR.helper.position.y + entity.build.wheelFrontR.helper.position.y) * 0.5f;
        stabilizerController.transform.position = new Vector3(container.transform.position.x, stabilizerPositionY, container.transform.position.z);
        stabilizerController.CreateWheelsStabilizers(entity.build);
        stabilizerController.CreateExtraStabilizers(entity.build.GetKartBoundingBox());
        
        // Assigning parent keeps the world position set above.
        stabilizerController.transform.parent = transform;
    }
    
    internal void CreateKartColliders()
    {
        kartCollider = new GameObject("KartCollider").transform;
        kartCollider.gameObject.tag = TagManager.Kart;
        kartCollider.parent = transform;
        
        // Centers arrive in world space and are converted into the kart's local space;
        // kartCollider is then moved onto the kart's position so the capsules line up.
        var colliderInfo = entity.build.GetKartColliderInfo();
        kartColliders = new Collider[colliderInfo.Count];
        for(int i = 0; i < colliderInfo.Count; i++)
        {
            var collider = colliderInfo[i];
            
            CapsuleCollider cc = kartCollider.gameObject.AddComponent<CapsuleCollider>();
            
            cc.direction = collider.direction;
            cc.center = transform.InverseTransformPoint(collider.center);
            cc.radius = collider.radius;
            cc.height = collider.height;
            
            kartColliders[i] = cc;
        }

        kartCollider.transform.position = transform.position;

        // Ghosts skip the box collider that StartRacing puts on the KartCollision layer.
        if (behaviourType != KartBehaviourType.Ghost)
        {
            kartOnKartCollider = new GameObject("KartOnKartCollider").transform;
            kartOnKartCollider.SetParent(container);
            var bound = entity.build.GetKartOnKartColliderInfo();
            BoxCollider boxCollider = kartOnKartCollider.gameObject.AddComponent<BoxCollider>();
            boxCollider.center = bound.center;
            // Bounds extents are half sizes, so they are doubled for BoxCollider.size.
            boxCollider.size = bound.extents * 2.0f;
        }

        // Needs at least two collider entries; the track logic collider is centered on the second.
        trackLogicCollider.transform.position = colliderInfo[1].center;
    }

    internal void CreateKartVisualControllers()
    {
        if (shadowController)
        {
            // The shadow is sized by the bounding box diagonal, and it follows container and is
            // parented to it.
            var box = entity.build.GetKartBoundingBox();
            shadowController.Init(box.size.magnitude);
            shadowController.SetShadowTarget(container);
            shadowController.transform.SetParent(container);
        }

        // Container is lifted to 10, then a ray up to 20 units is cast down the visual's up axis
        // from the rear-right wheel base. A hit lowers it by the hit distance, e.g. hit at 10.25
        // gives y -0.25; a miss uses the global visual Y offset.
        container.transform.localPosition = new Vector3(0.0f, 10.0f, 0.0f); 

        Vector3 pos = entity.build.wheelRearR.baseHelper.transform.position;
        RaycastHit hit;
        if (OnWheelsPhysics.Raycast(pos, -visual.transform.up, out hit, 20.0f, LayerManager.TrackMask))
        {
            container.transform.localPosition = new Vector3(0.0f, 10.0f - hit.distance, 0.0f);
        }
        else
        {
            container.transform.localPosition = new Vector3(0.0f, PrefabManager.PrefabEntity.visualConfigGlobal.VisualYOffset, 0.0f);
        }

        // Ghosts get the ghost variant of the visual controller.
        visualController = behaviourType != KartBehaviourType.Ghost ? container.gameObject.AddComponent<KartVisualController>(): container.gameObject.AddComponent<KartGhostVisualController>();
        visualController.Init(this, container, kartPhysics, shadowController, effect);
        visualController.enabled = true;

        effect.InitDriftTimers(kartPhysics.m_config.firstDriftBoostTimePercent,kartPhysics.m_config.secondDriftBoostTimePercent);

        wheelController = visual.gameObject.AddComponent<KartWheelsController>();
        // Front pair first, then rear pair.
        wheelController.Init(GetComponent<Rigidbody>(), kartPhysics, new KartWheel[]{ entity.build.wheelFrontL, entity.build.wheelFrontR}, 
                                new KartWheel[] { entity.build.wheelRearL, entity.build.wheelRearR});
        wheelController.enabled = true;
        
        animController = visual.gameObject.AddComponent<KartAnimationController>();
        animController.Init(this, entity.build);
        animController.enabled = true;
    }

    internal virtual void SetLap(int lap, int total)
    {
        // A lap marker is recorded only when the entity already has a lap, and before its lap
        // number changes.
        if (entity.lap != 0)
        {
            kartPhysics.m_recorder.SetLap();
        }

        entity.SetLap(lap);
    }

    public void RaceOver(int forceResult = 0/*1-win, -1 - lose*/)
    {
        // forceResult 0 takes the result from the place; 1 or -1 forces it. A track that is not a
        // circuit counts as a portal track.
        var isAPortalTrack = !GameModeBase.Instance.Track.IsCircuit;

        if (behaviourType == KartBehaviourType.Player)
        {
            int raceResult = forceResult == 0 ? GetRaceResult() : forceResult;
            animController.RaceOver(raceResult);

            if (voices != null)
            {
                // Only 1 counts as victory; any other value plays the defeat line.
                if (raceResult == 1)
                {
                    voices.Speak(KartVoices.Line.Victory, 1.0f);
                }
                else
                {
                    voices.Speak(KartVoices.Line.Defeat, 1.0f);
                }
            }

            // Portal tracks show portal particles. Confetti needs a positive result and plays on
            // circuits, or on a portal track that has no PortalParticles instance.
            if (isAPortalTrack && PortalParticles.instance != null)
            {
                PortalParticles.instance.TogglePortalParticles(true);
            }
            else if (raceResult > 0 && ConfetiParticles.instance != null)
            {
                ConfetiParticles.instance.ToggleConfeti(true);
            }
            
            AutoPlay();
            
            OurAutoCam.Instance.orbitAroundPlayer = true;
        }

        // On portal tracks every kart goes through TeleportToPortalBooth, which switches off
        // non-players.
        if (isAPortalTrack)
        {
            TeleportToPortalBooth();
        }
    }

    internal void ResetRecording()
    {
        kartPhysics.m_recorder.Reset();
    }

    internal int GetRaceResult()
    {
        // Places 1 to 3 win; 0, negative and 4 or higher lose.
        if (entity.place > 0 && entity.place <= 3)
        {
            return 1; // WIN
        }
        
        return -1; // LOSE
    }
    
    internal void SetNewItem(ItemsEnum item, bool isDebug = false)
    {
        // A held launcher is always destroyed first, so a new item replaces the old one; none
        // creates nothing new.
        if (itemLauncher != null)
        {
            Object.Destroy(itemLauncher.gameObject);
        }

        if (item == ItemsEnum.none) return;

        itemLauncher = LauncherBase.CreateLauncher(this, item);
        itemType = item;
        itemLauncher.transform.SetParent(container);

        if (isDebug)
        {
            // Debug items get 100 charges.
            itemLauncher.charges = 100;
        }
        
        // The launcher sits at container's origin with no rotation.
        itemLauncher.transform.localPosition = Vector3.zero;
        itemLauncher.transform.localRotation = Quaternion.identity;
    }

    internal void UseItem()
    {
        // Does nothing without a launcher or when it reports it cannot be used.
        if (itemLauncher == null || !itemLauncher.CanUse()) return;

        itemLauncher.Use();
    }

    public void SetPlace(int newPlace)
    {
        
        // Non-player karts only update their place; voice lines are for the player.
        if (behaviourType != KartBehaviourType.Player)
        {
            entity.SetPlace(newPlace);
            return;
        }
        
        if (entity.place == newPlace)
        {
            // Adds one fixed step per call with an unchanged place, so it measures time held in
            // the current place.
            placeTimer += Time.fixedDeltaTime;
        }
        else if (voices != null)
        {
            // A lower number is a better place, so this is an overtake.
            if (newPlace < entity.place)
            {
                // Overtake
                if (newPlace == 1 && placeTimer >= PLACE_MAX_TIME)
                {
                    voices.Speak(KartVoices.Line.BecomeFirst);
                }
                else if (placeTimer >= PLACE_MAX_TIME && Random.value >=0.5f)
                {
                    voices.Speak(KartVoices.Line.Overtake);
                }
            }
            else
            {
                // Losing a place speaks only when first place was lost after holding it for at
                // least 1 s.
                if (entity.place == 1 && placeTimer >= PLACE_MAX_TIME)
                {
                    voices.Speak(KartVoices.Line.LoseFirstPos);
                }
            }
        
            // Reset only on a place change while voices exists.
            placeTimer = 0.0f;
        }

        entity.SetPlace(newPlace);
    }

    private float placeTimer;

    [HideInInspector]
    public float collectLockedUntil;

    public float GetTotalTrackProgress()
    {
        return entity.totalProgress;
    }

    internal override void OnTeleported(PortalStarlit portal, Vector3 oldPosition, Quaternion oldRotation)
    {
        if (camera != null)
        {
            // diff_rot is the camera's rotation in the old kart frame; applying it to the new kart
            // rotation keeps the camera's view relative to the kart through the portal.
            Quaternion diff_rot = Quaternion.Inverse(oldRotation) * camera.transform.rotation;
            camera.transform.rotation = transform.rotation * diff_rot;
            PortalStarlit destinationPortal = portal.destination.gameObject.GetComponent<PortalStarlit>();
            destinationPortal.DesactiveMeshes();
        }   
    }

    internal void ResetCamera()
    {
        if (camera != null)
        {
            camera.ResetCamera();
        }
    }

    public bool isAutoPlayEnabled { get; protected set; }

    public void AutoPlay()
    {
        // Runs once. The lead point moves one second of velocity ahead, stats drop to the minimum
        // with handling 100, recording stops, and the input stays empty until the next Update
        // fills it.
        if (!isAutoPlayEnabled)
        {
            
            trackable.MoveWithPosition(transform.position + rigidbody.velocity);

            inputStatus = KartInputStatus.GetMinStats();
            inputStatus.handling = 100.0f;

            kartPhysics.SetInputEntity(this, inputStatus);
            kartPhysics.AdjustKartSpeedWithStats();

            isAutoPlayEnabled = true;
            
            currentAutoPlayInput = new KartInputState();
            kartPhysics.ToggleRecord(false);
        }
    }

    protected virtual void FixedUpdate()
    {
        // The track part is updated every physics step; with autoplay on, portal tracks also pin
        // the kart to the booth rotation.
        UpdateCurrentTrackPart();
        if (isAutoPlayEnabled)
        {
            Autoplay();
            
            if (!GameModeBase.Instance.Track.IsCircuit)
            {
                transform.rotation = GameModeBase.Instance.GetPortalBoothRotation();
            }
        }
        else if(camera)
        {
            // Clears the snap flag set by TeleportToPortalBooth while the kart drives normally.
            camera.immediateRotation = false;
        }
    }

    KartInputState currentAutoPlayInput;

    /// <summary>
    /// Compared with a squared distance, so the limits are 8 units and about 5.66 units (square
    /// root of 32).
    /// </summary>
    private const float AUTOPLAY_DISTANCE_MAX = 64.0f;
    private void Autoplay()
    {
        float sqrMagnitude = (trackable.m_currPosition - transform.position).sqrMagnitude;
        // The kart chases the lead point: too far behind, the point resets to the kart's front;
        // mid range, it advances at half speed; close, at full speed.
        if (sqrMagnitude >= AUTOPLAY_DISTANCE_MAX)
        {
            trackable.ResetPosition(frontPosition);
        }
        else if (sqrMagnitude >= 32.0f)
        {
            trackable.MoveWithTouchDelta(new Vector2(0, kartPhysics.m_config.maxSpeed * kartPhysics.m_maxSpeedboostFactor * Time.fixedDeltaTime * 0.5f));
        }
        else
        {
            // E.g. maxSpeed 20, boost factor 1 and a 0.02 s step move the point 0.4 per step, or
            // 0.2 in the mid range.
            trackable.MoveWithTouchDelta(new Vector2(0, kartPhysics.m_config.maxSpeed * kartPhysics.m_maxSpeedboostFactor * Time.fixedDeltaTime));
        }

        kartPhysics.SetInputState(currentAutoPlayInput);
    }
    
    protected void UpdateCurrentTrackPart()
    {
        // Reads the previous waypoint segment's track part, so the trackable must have a current
        // segment with a previous one.
        if (currentTrackPart == trackable.m_currWaypointSegment.previous.trackPart)
            return;
        
        currentTrackPart = trackable.m_currWaypointSegment.previous.trackPart;

        GameModeBase.Instance.Track.CollisionTrackGuardrailsForKart(kartColliders, currentTrackPart);
    }

    void OnDrawGizmosSelected()
    {
        if (entity == null || entity.build == null)
        {
            return;
        }
    }
    
    public float GetKartSpeed()
    {
        return kartPhysics.GetKartSpeed();
    }

    private float currKartSoundSpeedGears;

    public float GetKartSoundSpeedAbsolute()
    {
        // Zero without physics; otherwise the speed percent is clamped to 0..1.
        return kartPhysics != null ? Mathf.Clamp01(kartPhysics.SpeedPercent(1.25f)) : 0.0f;
    }

    public float GetKartSoundSpeedGears(float dt, out int currGear)
    {
        // The speed is split into 3 gears: target2 is the position inside the current third,
        // scaled to 0..1. At target 0.5 it is 0.5 and the gear is 2.
        int numGear =  3;

        float target = GetKartSoundSpeedAbsolute();
        
        float target2 = target % (1.0f / numGear)  * numGear;
        // Smoothed toward target2 at a rate of dt times 16, kept between calls in
        // currKartSoundSpeedGears.
        currKartSoundSpeedGears = Mathf.Lerp(currKartSoundSpeedGears,  target2, dt * 16.0f);

        currGear = 1 + Mathf.Clamp(Mathf.FloorToInt(target * numGear), 0, numGear - 1);
        
        // Half overall speed and half in-gear value, so the output climbs steadily with a sawtooth
        // each gear.
        return GetKartSoundSpeedAbsolute() * 0.5f + currKartSoundSpeedGears * 0.5f;
    }
    
    public float GetKartSoundDrifting()
    {
        // The larger of skidding and drift time, with drift time capped at 2; Update also feeds
        // this to the skid effect.
        return kartPhysics != null ? Mathf.Max(kartPhysics.m_skiddingValue, Mathf.Min(kartPhysics.m_driftTime, 2.0f)) : 0.0f;
    }
    
    public float GetKartSoundOffroad()
    {
        // These surface getters return absolute values and 0 without physics.
        return kartPhysics != null ? Mathf.Abs(kartPhysics.m_lastOffroadAmount)  : 0.0f;
    }
    
    public float GetKartSoundOnWater()
    {
        return kartPhysics != null ? Mathf.Abs(kartPhysics.lastWaterAmount)  : 0.0f;
    }
    
    
    public float GetKartSoundOnLava()
    {
        return kartPhysics != null ? Mathf.Abs(kartPhysics.m_burnTarget)  : 0.0f;
    }
    
    public float GetKartSoundOnIce()
    {
        return kartPhysics != null ? Mathf.Abs(kartPhysics.lastIceAmount)  : 0.0f;
    }

    public float GetKartSoundOnMud()
    {
        return kartPhysics != null ? Mathf.Abs(kartPhysics.lastMudAmount) : 0.0f;
    }
}
