/*
 * Drives an enemy that moves along its facing direction, or along the track through a follower
 * component, and turns when it meets an obstacle or leaves the track. FixedUpdate feeds a
 * four-state machine (Idle, Moving, ObstacleHitReaction, Rotating). EnterState runs LeaveState for
 * the old state and then the new state's entry actions, and UpdateState ticks the current state
 * each physics step. Collisions and off-track checks store the hit kind and the last collision,
 * which StartRotation and GetTargetRotation turn into a start and target rotation that Rotating
 * interpolates. When selected, a quad preview is stretched between two wall points found by
 * raycasts.
 */
using UnityEngine;

public class EnemyMoveLinearDir : EnemyBaseBehavior {
    [Header("Enemy Move Linear Direction")]
    public MovementAxis m_movementAxis;
    public ObstacleHitReaction m_obstacleHitReaction;       // what should it do when colliding
    
    /// <summary>
    /// Only EnterState changes this, so entry and exit actions run on every change of state.
    /// </summary>
    protected EnemyMoveState m_currState;

    /// <summary>
    /// Kart distance that separates idle from active: at or below 6 the enemy leaves Idle, and
    /// above 6 any other state is forced back to Idle.
    /// </summary>
    private const float LEAVE_IDLE_DISTANCE = 6;

    public float m_waitTime = 0.1f;      // time to wait before it changes direction
    public float m_moveSpeed = 4;          // movement direction speed, magnitude of the acceleration applied to it's horizontal movement
    public float m_rotationTime = 0.5f;     // if it's rotating, the time it takes to rotate
    
    private float m_waitTimer;              // counter for the waitTimer, writing that instead of creating a new var each change
    /// <summary>
    /// Seconds spent in the current turn; reset to 0 on entering Rotating and divided by
    /// m_rotationTime to get the lerp fraction.
    /// </summary>
    private float m_rotateAmount = 1;
    /// <summary>
    /// End rotation of the turn; LeaveState writes it to the transform whenever Rotating is left,
    /// so the turn ends exactly on it.
    /// </summary>
    private Quaternion m_tgtRotation;
    /// <summary>
    /// Start rotation of the turn, used as the lerp origin while rotating.
    /// </summary>
    private Quaternion m_lastRotation;

    private Quaternion m_originalRot;        // used when inverting back and forth between 2 rotations
    /// <summary>
    /// For reactions other than Reflect, this is computed once in Start from the spawn rotation,
    /// and StartRotation swaps between it and m_originalRot using m_isInverted.
    /// </summary>
    private Quaternion m_invertedRot;
    private bool m_isInverted;
    /// <summary>
    /// Set when the enemy first leaves the track while moving, so the off-track reaction fires once
    /// and does not fire again until InTrack is true.
    /// </summary>
    private bool m_isOfftrack;
    /// <summary>
    /// Collision behind a wall reaction; null for out-of-bounds reactions, which makes
    /// StartRotation aim back towards the route instead of reflecting off a contact normal.
    /// </summary>
    private Collision m_lastCollision;
    private HitType m_hitType;

    /// <summary>
    /// Enables recording of the hit position, normal, reflection and incoming direction drawn by
    /// OnDrawGizmos.
    /// </summary>
    public bool m_showDebug;
    private Vector3 m_lastHitPos = Vector3.zero;
    private Vector3 m_lastHitNormal = Vector3.zero;
    private Vector3 m_lastReflect = Vector3.zero;
    private Vector3 m_lastDir = Vector3.zero;
    /// <summary>
    /// Wall hit points on either side along the movement axis, found by FindHitPoints; they are the
    /// ends of the preview quad and the red gizmo spheres.
    /// </summary>
    private Vector3 m_aPoint;
    private Vector3 m_bPoint;
    private GameObject m_movementPreview;

    public ObjectFollowTrack m_trackFollower;

    /// <summary>
    /// Animator parameter ids are hashed once per instance, so the animator calls don't hash the
    /// names again.
    /// </summary>
    int m_triggerPlayerHit = Animator.StringToHash("PlayerHit");
    int m_triggerSpawn = Animator.StringToHash("Spawn");
    int m_triggerCollide = Animator.StringToHash("Collide");
    int m_triggerOffBounds = Animator.StringToHash("OutOfBounds");

    int m_boolRotate = Animator.StringToHash("Rotate");
    int m_boolWalk = Animator.StringToHash("Walk");

    int m_floatIdleOffset = Animator.StringToHash("IdleOffset");
    int m_intIdleIndex = Animator.StringToHash("IdleIndex");

    public override void RemoveObject()
    {
        // The movement preview and its material are destroyed before the base removal runs.
        ClearOutLine();

        base.RemoveObject();
    }

    protected override void Start() {
        base.Start();

        m_currState = EnemyMoveState.Idle;

        // Reflect computes its target on every hit, so only the fixed reactions precompute a pair
        // of rotations. With Rotate180 and a spawn yaw of 30, the inverted rotation has a yaw of
        // 30 - 180 = -150. Any other reaction takes the default case and gets the spawn rotation
        // unchanged.
        if (m_obstacleHitReaction != ObstacleHitReaction.Reflect) {
            m_originalRot = transform.localRotation;
            float a;
            m_invertedRot = GetTargetRotation(Vector3.zero, out a);
            m_isInverted = false;
        }

        if (IsAnimatorAvailable(m_animator)) {
            // Each enemy gets an idle offset in [0,1] and an idle index of 0 or 1, because the int
            // overload of Random.Range excludes its maximum.
            m_animator.SetFloat(m_floatIdleOffset, Random.Range(0f, 1f));
            m_animator.SetInteger(m_intIdleIndex, Random.Range(0, 2));
        }
    }

    protected override bool UseTrackGravity()
    {
        return false;
    }

    protected override void SetInitialVariables()
    {
        // The wall points are found before SetRotation turns the enemy, so the raycasts use the
        // unrotated right and forward axes.
        FindHitPoints();
        SetRotation();
        base.SetInitialVariables();
    }

    protected override void FixedUpdate() {
        base.FixedUpdate();
        // The base update still runs, but nothing moves during the Building game state.
        if (GameModeBase.GameModeStatus == GameModeState.Building) return;

        // Once the closest kart is farther than LEAVE_IDLE_DISTANCE, any active state drops back
        // to Idle, and entering Idle calls Reactivate.
        if (m_currState != EnemyMoveState.Idle && closestKartDistance > LEAVE_IDLE_DISTANCE) {
            EnterState(EnemyMoveState.Idle);
        }

        UpdateState(Time.fixedDeltaTime);
    }

    protected virtual void EnterState(EnemyMoveState nextState)
    {
        if (nextState == m_currState) return;        // in case our current state is correct, no need to call LeaveState/EnterState

        EnemyMoveState prevState = m_currState;
        m_currState = nextState;

        // m_currState already holds the new state here, so exit actions must use prevState.
        LeaveState(prevState, nextState);

        switch (m_currState) {
            case EnemyMoveState.Idle: Reactivate(); break;
            case EnemyMoveState.Moving:
                if (IsAnimatorAvailable(m_animator)) {
                    m_animator.SetBool(m_boolWalk, true);
                }
                if (m_movementAxis == MovementAxis.FollowTrack && m_trackFollower) {
                    m_trackFollower.ToggleMove(true);
                }
                break;
            case EnemyMoveState.ObstacleHitReaction:
                // Starts the countdown for the pause before the turn; UpdateState counts it down.
                m_waitTimer = m_waitTime;
                StopRigidBody();

                switch (m_hitType) {
                    case HitType.WallHit:
                        if (IsAnimatorAvailable(m_animator)) {
                            m_animator.SetTrigger(m_triggerCollide);
                        }
                        break;
                    case HitType.OutOfBoundHit:
                        if (IsAnimatorAvailable(m_animator)) {
                            m_animator.SetTrigger(m_triggerOffBounds);
                        }
                        break;
                }

                break;
            case EnemyMoveState.Rotating:
                m_rotateAmount = 0;

                if (IsAnimatorAvailable(m_animator)) {
                    m_animator.SetBool(m_boolRotate, true);
                }

                float angle;
                // For out-of-bounds hits m_lastCollision is null, so this aims towards the nearest
                // route position.
                StartRotation(m_lastCollision, out angle);

                if (m_hitType == HitType.OutOfBoundHit) {
                    // Up to three candidate turns are tested. Each one is applied for a moment, a
                    // point 3 units ahead is checked against the track, and the start rotation is
                    // restored. Each failed try asks for a larger forced angle, and if no try
                    // lands on the track, a forced 180 is requested.
                    int rotationTests = 3;
                    bool isInTrack = false;

                    for (int i = 0; i < rotationTests; i++) {
                        transform.localRotation = m_tgtRotation;
                        isInTrack = InTrack(transform.position + transform.forward * 3);
                        transform.localRotation = m_lastRotation;

                        if (isInTrack) break;

                        StartRotation(null, out angle, angle + Mathf.Sign(angle) * (i + 1) * 45);
                    }

                    if (!isInTrack) {
                        StartRotation(null, out angle, 180);
                    }
                }

                break;
        }
    }

    protected virtual void UpdateState(float dt)
    {
        switch (m_currState)
        {
            case EnemyMoveState.Idle:
                // Idle is left only when the base marks the enemy active and a kart is within 6
                // units.
                if (m_isActive && closestKartDistance <= LEAVE_IDLE_DISTANCE) {
                    EnterState(EnemyMoveState.Moving);
                }
				break;

            case EnemyMoveState.Moving:
                if (IsAnimatorAvailable(m_animator)) {
                    m_animator.SetBool(m_boolWalk, true);
                }
                // Force is added along the facing direction in acceleration mode, then the
                // velocity is clamped to m_moveSpeed; with a speed of 4, a velocity of length 5 is
                // scaled back to length 4.
                if (m_movementAxis != MovementAxis.FollowTrack) {
                    m_rigidBody.AddForce(transform.forward * m_moveSpeed, ForceMode.Acceleration);
                    if (m_rigidBody.velocity.magnitude > m_moveSpeed) {
                        m_rigidBody.velocity = m_rigidBody.velocity.normalized * m_moveSpeed;
                    }
                }
                // Leaving the track counts as an out-of-bounds hit with no collision. m_isOfftrack
                // is set after EnterState and cleared only once InTrack is true again, so the
                // reaction fires once per exit.
                if (!InTrack() && !m_isOfftrack && m_movementAxis != MovementAxis.FollowTrack) {
                    m_hitType = HitType.OutOfBoundHit;
                    m_lastCollision = null;
                    EnterState(EnemyMoveState.ObstacleHitReaction);
                    m_isOfftrack = true;
                } else if (InTrack() && m_isOfftrack) {
                    m_isOfftrack = false;
                }
                break;

            case EnemyMoveState.ObstacleHitReaction:
                // wait a fashion before going to the rotating state
                m_waitTimer -= dt;

                // The timer is clamped to 0 before switching. With a 0.1 s wait and 0.02 s steps,
                // the pause lasts about five steps.
                if (m_waitTimer <= 0)
                {
                    m_waitTimer = 0;
                    EnterState(EnemyMoveState.Rotating);
                }

                break;

            case EnemyMoveState.Rotating:
                m_rotateAmount += dt;
                // The 0.01 floor keeps a zero or negative rotation time from dividing by zero and
                // makes such a turn finish on the next step. With 0.5 s and 0.25 s elapsed, the
                // fraction is 0.5, halfway to the target.
                float lerpAmount = m_rotateAmount / Mathf.Max(m_rotationTime, 0.01f);

                if (lerpAmount < 1f)
                {
                    transform.localRotation = Quaternion.Lerp(m_lastRotation, m_tgtRotation, lerpAmount);
                }
                else
                {
                    // LeaveState snaps to the exact target before Moving starts, because the lerp
                    // branch never applies a fraction of 1.
                    EnterState(EnemyMoveState.Moving);
                }

                break;
        }
    }

    protected virtual void LeaveState(EnemyMoveState prevState, EnemyMoveState nextState)
    {
        switch (prevState)
        {
            case EnemyMoveState.Idle: break;

            case EnemyMoveState.Moving:
                if (IsAnimatorAvailable(m_animator)) {
                    m_animator.SetBool(m_boolWalk, false);
                }

                // The track follower is stopped, so it only advances while in the Moving state.
                if (m_movementAxis == MovementAxis.FollowTrack && m_trackFollower) {
                    m_trackFollower.ToggleMove(false);
                }
                break;

            case EnemyMoveState.ObstacleHitReaction: break;

            case EnemyMoveState.Rotating:
                // Snaps to the target both when a turn completes and when Idle cuts a turn short.
                transform.localRotation = m_tgtRotation;

                if (IsAnimatorAvailable(m_animator)) {
                    m_animator.SetBool(m_boolRotate, false);
                }
				break;
        }
    }

    protected override void Hit(bool isPlayer, bool hitDone) {
        base.Hit(isPlayer, hitDone);

        if (IsAnimatorAvailable(m_animator)) {
            m_animator.SetTrigger(m_triggerPlayerHit);
        }
    }

    protected override void Reactivate() {
        // Reactivation plays the spawn trigger, resets the turn toggle so the next fixed reaction
        // goes from the original to the inverted rotation, and rearms the wait timer.
        base.Reactivate();

        if (IsAnimatorAvailable(m_animator)) {
            m_animator.SetTrigger(m_triggerSpawn);
        }

        m_isInverted = false;
        m_waitTimer = m_waitTime;

        if (m_movementAxis == MovementAxis.FollowTrack && m_trackFollower) {
            m_trackFollower.ResetFollower();
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        // Track-following enemies ignore physics collisions entirely.
        if (m_movementAxis == MovementAxis.FollowTrack) return;

        // Layer bit test: 1 << layer selects the collider's layer in the mask, and the shift binds
        // tighter than the &.
        if ((LayerManager.EnemyObstacleHitMask & 1 << collision.collider.gameObject.layer) != 0)
        {
            // Velocity is stopped on every obstacle contact, even when the contact is then
            // ignored.
            StopRigidBody();
            // check if it is already handling a collision
            if (m_currState == EnemyMoveState.Rotating || m_currState == EnemyMoveState.ObstacleHitReaction) return;

            // check if the angle is positive or negative
            float angleOfCollision = Vector3.Dot(transform.forward, collision.contacts[0].normal);

            // only change direction if the angle is negative
            if (angleOfCollision >= 0) return;
            // Only contacts whose normal points against the forward direction reach this line.
            // Running head-on into a wall gives a dot of -1, while a wall beside or behind the
            // enemy gives 0 or more and is ignored.
            m_lastCollision = collision;
            m_hitType = HitType.WallHit;

            EnterState(EnemyMoveState.ObstacleHitReaction);
        }
    }

    public void OnCollisionStay(Collision collision) {
        // Repeats the enter logic on every contact step, so a wall that is still touching after a
        // turn starts a new reaction once the state is back to Moving.
        OnCollisionEnter(collision);
    }

    void OnTriggerEnter(Collider other) {
        if (other.tag == TagManager.Kart)
        {
            bool hitDone = false;
            // The KartBehaviour is searched for below the trigger's object first, then above it;
            // without one, hitDone stays false.
            var kb = other.transform.GetComponentInChildren<KartBehaviour>();
            if (!kb)
                kb = other.transform.GetComponentInParent<KartBehaviour>();
            if (kb) hitDone = kb.EnemyHit(m_hitForce);
            // Vector from the kart to the enemy. The effect ends up at the kart's own position
            // (enemy position minus this vector), raised half a unit along the kart's up, and
            // faces the enemy.
            Vector3 kartToObjectVector = transform.position - other.transform.position;

            m_hitEffect.transform.localPosition = Vector3.zero;
            m_hitEffect.transform.position = (transform.position - kartToObjectVector) + other.transform.up * 0.5f;
            m_hitEffect.transform.rotation = Quaternion.LookRotation(kartToObjectVector);
            // Counts as a player hit only when the kart's behaviour type is Player.
            Hit(kb != null && kb.behaviourType == KartBehaviourType.Player, hitDone);
        }
    }

    void StartRotation(Collision collision, out float angle, float forceAngle = 0)
    {
        // angle stays 0 for track followers and for fixed reactions other than Rotate180.
        angle = 0;

        if (m_movementAxis == MovementAxis.FollowTrack) return;

        if (m_obstacleHitReaction == ObstacleHitReaction.Reflect) {
            if (collision != null) {
                m_lastRotation = transform.localRotation;
                // The contact normal is flattened onto the enemy's horizontal plane, so the turn
                // is only a yaw about its up axis.
                Vector3 hitNormal = Vector3.ProjectOnPlane(collision.contacts[0].normal, transform.up);
                m_tgtRotation = GetTargetRotation(hitNormal, out angle, forceAngle);
                // debug variables
                if (m_showDebug)
                {
                    m_lastHitPos = collision.contacts[0].point;
                    m_lastHitNormal = hitNormal;
                    m_lastReflect = Vector3.Reflect(transform.forward, hitNormal);
                    m_lastDir = transform.forward;
                }
            }
            else {
                m_lastRotation = transform.localRotation;

                // Without a collision, the direction points from the enemy to the closest position
                // of the main circuit route point found for this position, then is flattened and
                // normalized.
                Vector3 closestPoint = TrackBehaviour
                    .GetRoutePointInMainCircuit(transform.position, null)
                    .GetClosestPosition(transform.position);

                Vector3 awayFromEdge = closestPoint - transform.position;

                awayFromEdge = Vector3.ProjectOnPlane(awayFromEdge, transform.up).normalized;
                m_tgtRotation = GetTargetRotation(awayFromEdge, out angle, forceAngle);

                // debug variables
                if (m_showDebug) {
                    m_lastHitPos = transform.position;
                    m_lastHitNormal = awayFromEdge;
                    m_lastReflect = Vector3.Reflect(transform.forward, awayFromEdge);
                    m_lastDir = transform.forward;
                }
            }
        } else {
            // Fixed reactions ignore both the collision and the forced angle, and swap between the
            // two rotations set in Start; the toggle makes successive hits go back and forth.
            if (m_obstacleHitReaction == ObstacleHitReaction.Rotate180) {
                angle = 180;
            }
            if (m_isInverted) {
                m_lastRotation = m_invertedRot;
                m_tgtRotation = m_originalRot;
            } else {
                m_lastRotation = m_originalRot;
                m_tgtRotation = m_invertedRot;
            }
            m_isInverted = !m_isInverted;
        }
    }

    Quaternion GetTargetRotation(Vector3 collisionNormal, out float angle, float forceAngle = 0)
    {
        angle = 0;
        switch (m_obstacleHitReaction)
        {
            case ObstacleHitReaction.Rotate180:
                // Rotate180 turns by -angle about up; a forced angle of 0 gives a 180 degree turn,
                // and a forced angle of 225 turns by -225.
                angle = forceAngle != 0 ? forceAngle : 180;
                return transform.localRotation * Quaternion.Euler(Vector3.up * -angle);

            case ObstacleHitReaction.Reflect:
                // Note: force angle should always be 0 for this, it's only for secondary attempts

                Vector3 reflectVector = Vector3.Reflect(transform.forward, collisionNormal);

                // Unsigned angle between forward and its reflection: a head-on hit reflects
                // straight back at 180, and a hit at 45 degrees to the normal gives 90.
                angle = forceAngle != 0 ? forceAngle : Vector3.Angle(transform.forward, reflectVector);

                // Cross(up, forward) is the enemy's right vector, so the sign is positive when the
                // reflection lies to the right and the positive yaw turns right. A reflection
                // straight back gives a dot of 0, which Mathf.Sign treats as positive.
                Vector3 takeVector = Vector3.Cross(transform.up, transform.forward);
                angle = angle * Mathf.Sign(Vector3.Dot(takeVector, reflectVector));

                // Different way of turning: reflect with same angle
                return transform.localRotation * Quaternion.Euler(Vector3.up * angle);
            default:
                return transform.localRotation;
        }
    }

    /// <summary>
    /// Adds a fixed yaw based on which side of the closest main circuit point the enemy stands,
    /// measured by projecting its offset on Cross(forward, up). For X this picks +90 or -90, and
    /// for Z and FollowTrack it picks +180 or -180.
    /// </summary>
    void SetRotation() {
        switch (m_movementAxis) {
            case MovementAxis.X:
                var pointX = TrackBehaviour.GetClosestPointInMainCircuit(transform.position);
                Vector3 upCrossX = Vector3.Cross(pointX.Forward, pointX.Up);
                float dotVertX = Vector3.Dot(transform.position - pointX, upCrossX);
                if (dotVertX > 0) {
                    transform.localRotation *= Quaternion.Euler(Vector3.up * 90);
                } else {
                    transform.localRotation *= Quaternion.Euler(Vector3.up * -90);
                }
                break;

            case MovementAxis.Z:
                var pointZ = TrackBehaviour.GetClosestPointInMainCircuit(transform.position);
                Vector3 upCrossZ = Vector3.Cross(pointZ.Forward, pointZ.Up);
                float dotVertZ = Vector3.Dot(transform.position - pointZ, upCrossZ);
                if (dotVertZ > 0) {
                    transform.localRotation *= Quaternion.Euler(Vector3.up * 180);
                } else {
                    transform.localRotation *= Quaternion.Euler(Vector3.up * -180);
                }
                break;
            case MovementAxis.FollowTrack:
                var pointF = TrackBehaviour.GetClosestPointInMainCircuit(transform.position);
                Vector3 upCrossF = Vector3.Cross(pointF.Forward, pointF.Up);
                float dotVertF = Vector3.Dot(transform.position - pointF, upCrossF);
                if (dotVertF > 0) {
                    transform.localRotation *= Quaternion.Euler(Vector3.up * 180);
                } else {
                    transform.localRotation *= Quaternion.Euler(Vector3.up * -180);
                }
                break;
        }
    }

    void FindHitPoints()
    {
        var p = TrackBehaviour.GetClosestPointInMainCircuit(transform.position);
        var s = transform.position;

        // Casts two unbounded rays against the walls mask in opposite directions along the axis:
        // right and left for X, forward and back for Z. FollowTrack stores nothing.
        switch (m_movementAxis)
        {
            case MovementAxis.X:
                RaycastHit hitInfo;
                OnWheelsPhysics.Raycast(s, transform.right, out hitInfo, Mathf.Infinity, LayerManager.WallsMask, QueryTriggerInteraction.Ignore);
                m_aPoint = hitInfo.point;
                OnWheelsPhysics.Raycast(s, -transform.right, out hitInfo, Mathf.Infinity, LayerManager.WallsMask, QueryTriggerInteraction.Ignore);
                m_bPoint = hitInfo.point;
                break;

            case MovementAxis.Z:
                RaycastHit hitInfo2;
                OnWheelsPhysics.Raycast(s, transform.forward, out hitInfo2, Mathf.Infinity, LayerManager.WallsMask, QueryTriggerInteraction.Ignore);
                m_aPoint = hitInfo2.point;
                OnWheelsPhysics.Raycast(s, -transform.forward, out hitInfo2, Mathf.Infinity, LayerManager.WallsMask, QueryTriggerInteraction.Ignore);
                m_bPoint = hitInfo2.point;
                break;
        }
    }

    protected override void SetSelectedEffect(bool show)
    {
        base.SetSelectedEffect(show);
        // The preview is built only when showing, and never for track followers.
        if (!show) return;

        if (m_movementAxis == MovementAxis.FollowTrack) return;

        // The quad and its outline material are created once. The material is owned here and is
        // destroyed in ClearOutLine; later updates come from UpdateSelected.
        if (!m_movementPreview) {
            m_movementPreview = GameObject.CreatePrimitive(PrimitiveType.Quad);
            m_movementPreview.name = ("gyroMovePreview");

            Renderer r = m_movementPreview.GetComponent<Renderer>();
            Material m = new Material(PrefabManager.PrefabEntity.outlineShader);

            m.SetColor("_Color", ObjectBase.SelectedValidColor);

            r.material = m;

            UpdateMovementPreview();
        }
    }

    internal override void ClearOutLine()
    {
        base.ClearOutLine();
        
        // Remove movement preview
        if (m_movementPreview) {
            // Destroying the GameObject does not destroy the material made with new Material, so
            // it is freed first.
            Destroy(m_movementPreview.GetComponent<Renderer>().sharedMaterial);
            Destroy(m_movementPreview.gameObject);
            m_movementPreview = null;
        }
    }

    void UpdateMovementPreview() {
        // The quad is centred between the wall points and stretched along its local x by their
        // distance on top of its unit size, then turned so local x lies along the line between
        // them; points 8 units apart give an x scale of 9.
        Vector3 vec1 = m_aPoint - m_bPoint;
        switch (m_movementAxis) {
            case MovementAxis.X:
                m_movementPreview.transform.position = (m_bPoint + m_aPoint) * 0.5f;
                m_movementPreview.transform.localScale = Vector3.one + Vector3.right * vec1.magnitude;
                m_movementPreview.transform.localRotation = Quaternion.LookRotation(vec1, Vector3.up) * Quaternion.Euler(0, 90, 0);
                break;

            case MovementAxis.Z:
                m_movementPreview.transform.position = (m_bPoint + m_aPoint) * 0.5f;
                m_movementPreview.transform.localScale = Vector3.one + Vector3.right * vec1.magnitude;
                m_movementPreview.transform.localRotation = Quaternion.LookRotation(vec1, Vector3.up) * Quaternion.Euler(0, 90, 0);
                break;
        }
    }

    internal override void UpdateSelected() {
        // While the preview exists, each call recomputes the wall points, repositions the quad and
        // applies SetRotation again.
        if (m_movementPreview) {
            FindHitPoints();
            UpdateMovementPreview();
            SetRotation();
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(m_aPoint, 0.25f);
        Gizmos.DrawSphere(m_bPoint, 0.25f);
    }

    void OnDrawGizmos()
    {
        // Debug lines from the last hit, each START_RANGE long: the used normal in the current
        // gizmo colour, the reflection in red, and the incoming direction drawn backwards in blue.
        Gizmos.DrawLine(m_lastHitPos, m_lastHitPos + m_lastHitNormal * START_RANGE);
        Gizmos.color = Color.red;
        Gizmos.DrawLine(m_lastHitPos, m_lastHitPos + m_lastReflect * START_RANGE);
        Gizmos.color = Color.blue;
        Gizmos.DrawLine(m_lastHitPos, m_lastHitPos - m_lastDir * START_RANGE);
    }
}
