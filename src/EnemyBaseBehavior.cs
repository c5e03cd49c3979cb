/*
 * Drives a track enemy built on ObjectBase. Each physics step it runs an optional alpha flicker
 * after a hit, switches the rigidbody between kinematic and simulated according to the game mode
 * state, and pulls the enemy onto the track with its own gravity. Hit is called by subclasses and
 * does one of two things: it deactivates the enemy and hides its visual half a second later, or it
 * starts the flicker; either way it plays the configured sounds. Start records the pose that
 * ResetEnemy restores, and EnableObject and DisableObject go through Reactivate and Deactivate so
 * that collider, collision detection and the alive flag change together.
 */
using UnityEngine;

public class EnemyBaseBehavior : ObjectBase
{
    [Header("Enemy Base")]
    public ParticleSystem m_hitEffect;

    private GameModeState _lastObservedStatus;

	/// <summary>
	/// Multiplies Time.unscaledTime inside the sine that drives renderer alpha while flickering; at
	/// 60 the alpha completes a cycle roughly every 0.1 seconds (2π/60).
	/// </summary>
	public float m_flickerEffectSpeed = 60.0f;

	/// <summary>
	/// Seconds the flicker lasts after Hit; m_flickerTimer counts down from this value in fixed
	/// steps.
	/// </summary>
	public float m_flickerEffectDuration = 2.0f;

	public string m_hitPlayerSoundName = "Crash";

	public float m_hitPlayerSoundRadius = 10.0f;

	public float m_hitPlayerSoundPitch = 1.25f;

	public string m_dieSoundName = "Enemy_die";

	public float m_dieSoundRadius = 10.0f;

	public float m_dieSoundPitch = 1.0f;

    /// <summary>
    /// Shared by every enemy instance and null until InitRandomGenerator is called, so any subclass
    /// drawing from it needs that call first.
    /// </summary>
    protected static Troschuetz.Random.StandardGenerator m_randomGenerator;

    /// <summary>
    /// Captured in Start and restored by ResetEnemy.
    /// </summary>
    private Quaternion originalRotation;

    public GameObject m_visual;

    public Collider m_collider;

    public Rigidbody m_rigidBody;

    /// <summary>
    /// Refreshed each FixedUpdate while the enemy is alive and the state is not Building; true only
    /// when the state is Playing.
    /// </summary>
    protected bool m_isActive;

	/// <summary>
	/// Cleared by Deactivate and set by Reactivate; while false, FixedUpdate keeps the rigidbody
	/// kinematic and skips gravity.
	/// </summary>
	protected bool m_isAlive = true;

    public Animator m_animator;

    public EnemyHitForce m_hitForce;

    /// <summary>
    /// Chooses what Hit does: true disables and hides the enemy, false keeps it and flickers. When
    /// true, m_renderers is never collected.
    /// </summary>
    public bool m_deactivateOnHit;

    /// <summary>
    /// Remaining flicker time in seconds; zero or less means no flicker is running.
    /// </summary>
    private float m_flickerTimer;

    public AnimationCurve m_flickerCurve;

    /// <summary>
    /// Filled in Start only for enemies that flicker and left null otherwise, which is why
    /// EnableObject checks it for null.
    /// </summary>
    private Renderer[] m_renderers;

    //Initialization

    public static void InitRandomGenerator(int seed)
    {
        // Replaces the shared generator for all enemies; the same seed gives the same sequence.
        m_randomGenerator = new Troschuetz.Random.StandardGenerator(seed);
    }

    /// <summary>
    /// Subclasses return false to stop FixedUpdate from calling UpdateObjectGravity.
    /// </summary>
    protected virtual bool UseTrackGravity()
    {
        return true;
    }

    protected override void Awake()
    {
        base.Awake();
        
    }

    void OnDisable()
    {
        // While building in the Testing mode, disabling leaves the enemy where it is; in every
        // other case ResetEnemy snaps it back to its recorded pose.
        if (GameModeBase.GameModeSelected == GameModesEnum.Testing && GameModeBase.GameModeStatus == GameModeState.Building)
            return;
        ResetEnemy();
    }

    protected override void Start()
    {
        base.Start();

        // Only enemies that flicker need the renderer list; m_visual must be assigned by this
        // point.
        if (!m_deactivateOnHit)
            m_renderers = m_visual.GetComponentsInChildren<Renderer>();

        //register the target position for the rest of the executions
        targetPosition = transform.position;
        // targetPosition and this rotation together form the pose that ResetEnemy returns to.
        originalRotation = transform.rotation;
    }

    /// <summary>
    /// The initial-state hook runs only when the base reports that the spawn transform changed;
    /// otherwise the method returns false without touching any state.
    /// </summary>
    internal override bool SetSpawnTransform(bool isSpawn)
    {
        bool spawnChanged = base.SetSpawnTransform(isSpawn);
        if (!spawnChanged)
        {
            return false;
        }

        SetInitialVariables();

        return true;
    }

    /// <summary>
    /// Empty hook for subclasses to reset their own variables after the spawn transform changes.
    /// </summary>
    protected virtual void SetInitialVariables()
    {
        
    }

    protected override void Update()
    {
        base.Update();
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();
        // Flicker runs only for enemies that survive hits, which is exactly the case where Start
        // filled m_renderers.
        if (!m_deactivateOnHit && m_flickerTimer > 0.0f)
        {
            //value to apply alpha effect
            float effValue = m_flickerCurve.Evaluate(m_flickerTimer / m_flickerEffectDuration) * m_flickerEffectSpeed;

            //the last iteration
            bool lastIteration = (m_flickerTimer - Time.fixedDeltaTime) <= 0.0f;

            //apply effect only if it has rendered element assigned
            for (int i = 0; i < m_renderers.Length; i++)
            {
                // On the step where less than one fixed step remains, alpha is forced back to 1 so
                // the enemy does not stay semi-transparent.
                if (lastIteration)
                {
                    Color c = m_renderers[i].material.color;
                    c.a = 1.0f;
                    m_renderers[i].material.color = c;
                }
                else
                {
                    Color c = m_renderers[i].material.color;
                    // Alpha swings between 0 and 1: a sine of -1 gives 0 and a sine of 1 gives 1.
                    c.a = 0.5f + Mathf.Sin(Time.unscaledTime * m_flickerEffectSpeed) * 0.5f;
                    m_renderers[i].material.color = c;
                }
            }

            // Counts down in fixed steps; with a duration of 2 and a step of 0.02, the flicker
            // lasts 100 physics steps.
            m_flickerTimer -= Time.fixedDeltaTime;
        }

        // A living enemy is simulated in any state except Building; while building or once dead,
        // the rigidbody is made kinematic.
        if (GameModeBase.GameModeStatus != GameModeState.Building && m_isAlive)
        {
            m_isActive = GameModeBase.GameModeStatus == GameModeState.Playing;

            if (m_rigidBody)
            {
                m_rigidBody.isKinematic = false;
            }

            // Gravity applies only while the collider is enabled, and Deactivate turns the
            // collider off.
            if (UseTrackGravity() && m_collider.enabled)
            {
                UpdateObjectGravity();
            }
        }

        else if (m_rigidBody)
        {
            m_rigidBody.isKinematic = true;
        }
    }

    /// <summary>
    /// Aligns the enemy to the track and replaces world gravity with a push into the track surface,
    /// along the normal that FindTrackNormal reports.
    /// </summary>
    protected virtual void UpdateObjectGravity()
    {
        Vector3 normal;
        TrackPartUtils.FindTrackNormal(transform, 10f, out normal);

        // The lerp factor is fixedDeltaTime times 8, so at a 0.02 step each step covers 16 percent
        // of the remaining angle toward the normal.
        transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.FromToRotation(transform.up, normal) * transform.rotation, Time.fixedDeltaTime * 8.0f);

        Vector3 gravity = (normal * -1).normalized;
        // A force of magnitude 15 along the negative normal, added each fixed step with AddForce's
        // default force mode.
        gravity *= 15.0f;

        if (m_rigidBody)
        {
            m_rigidBody.AddForce(gravity);
        }
    }

    internal override int GetPositionTestMask()
    {
        return LayerManager.AllTrackMask;
    }

    /// <summary>
    /// Predicts the position one fixed step ahead from the current velocity, then casts downward
    /// from 1 unit above it against all track layers, ignoring triggers. True means track lies
    /// below that point.
    /// </summary>
    protected virtual bool InTrack()
    {
        RaycastHit hit;
        Vector3 nextPos = transform.position + (m_rigidBody.velocity * Time.fixedDeltaTime);
        return OnWheelsPhysics.Raycast(nextPos + transform.up * 1f, -transform.up, out hit, Mathf.Infinity, LayerManager.AllTrackMask, QueryTriggerInteraction.Ignore);
    }

    /// <summary>
    /// Same downward test as the overload above, at a position the caller gives instead of the
    /// predicted one.
    /// </summary>
    protected virtual bool InTrack(Vector3 testPos)
    {
        RaycastHit hit;
        return OnWheelsPhysics.Raycast(testPos + transform.up * 1f, -transform.up, out hit, Mathf.Infinity, LayerManager.AllTrackMask, QueryTriggerInteraction.Ignore);
    }

    //apply the hit to this enemy
    //hitDone - means the enemy hit a kart and the HIT SOUND IS PLAYED
    protected virtual void Hit(bool isPlayer, bool hitDone)
    {
        //hit effect
        if (m_hitEffect)
        {
            m_hitEffect.Play();
        }

        // Deactivate stops collisions at once, while HideVisual runs 0.5 seconds later;
        // EnableObject cancels that call if it is still pending.
        if (m_deactivateOnHit)
        {
            //disable colliders and rigid body
            Deactivate();

            //Invoke to hide
            Invoke(new System.Action(HideVisual), 0.5f);
        }

        // Hit effect to enemies that can't die with car hit
        else 
        {
            // lets start the flicker animation
            m_flickerTimer = m_flickerEffectDuration;
        }

        // The hit sound needs both hitDone and a non-empty name. The die sound depends only on its
        // name, so it plays on every hit.
        if (hitDone && m_hitPlayerSoundName.Length > 0)
        {
            ManagerSounds.Play3D(transform.position, m_hitPlayerSoundRadius, m_hitPlayerSoundName, 0, 1.0f, m_hitPlayerSoundPitch, -1, string.Empty);
        }

        if (m_dieSoundName.Length > 0)
        {
            ManagerSounds.Play3D(transform.position, m_dieSoundRadius, m_dieSoundName, 0, 1.0f, m_dieSoundPitch, -1, string.Empty);
        }
    }

    /// <summary>
    /// Restores the pose recorded in Start; velocity and the alive flag are left unchanged.
    /// </summary>
    public void ResetEnemy()
    {

        transform.rotation = originalRotation;
        transform.position = targetPosition;
    }

    void HideVisual()
    {
        //disable gameobject visual
        m_visual.SetActive(false);
    }

    /// <summary>
    /// Restores full alpha in case a flicker was cut short, then reactivates and runs the base
    /// enable. Last, it cancels any HideVisual still pending from Hit so the visual that Reactivate
    /// showed is not hidden again.
    /// </summary>
    public override void EnableObject()
    {
        //Cancel any flickering
        if(!m_deactivateOnHit && m_renderers != null)
        {
            for (int i = 0; i < m_renderers.Length; i++)
            {
                Color c = m_renderers[i].material.color;
                c.a = 1.0f;
                m_renderers[i].material.color = c;
            }
        }

        //Reposition
        Reactivate();

        base.EnableObject();

        //cancel turning of object visual
        CancelInvoke(new System.Action(HideVisual));
    }

    /// <summary>
    /// Follows the base disable with Deactivate, so a disabled enemy is also not alive and has no
    /// active collider.
    /// </summary>
    public override void DisableObject()
    {
        base.DisableObject();
        Deactivate();
    }

    protected void Deactivate()
    {
        if (m_rigidBody)
        {
            m_rigidBody.detectCollisions = false;
        }
        m_collider.enabled = false;
        m_isAlive = false;

        StopRigidBody();
    }

    /// <summary>
    /// Resets the pose, shows the visual, turns collisions back on and marks the enemy alive;
    /// m_visual and m_collider must be assigned.
    /// </summary>
    protected virtual void Reactivate()
    {
        ResetEnemy();
        m_visual.SetActive(true);

        if (m_rigidBody)
        {
            m_rigidBody.detectCollisions = true;
        }
        m_collider.enabled = true;
        m_isAlive = true;

        StopRigidBody();
    }

    /// <summary>
    /// Zeroes linear and angular velocity so no motion carries across a deactivate or reactivate.
    /// </summary>
    protected void StopRigidBody()
    {
        if (m_rigidBody)
        {
            m_rigidBody.velocity = Vector3.zero;
            m_rigidBody.angularVelocity = Vector3.zero;
        }
    }
}
