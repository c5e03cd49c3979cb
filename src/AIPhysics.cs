/*
 * Drives a computer-controlled kart on each physics step by steering its rigidbody toward a
 * Trackable target that it adds to its own game object and moves along the track. HandlingUpdate
 * builds a target speed from the acceleration curve, boosts and difficulty speed-up, and advances
 * the target. It then blends an arrival steer with avoidance of obstacles and pursuit of bonuses,
 * clamps velocity, applies ground gravity, eases rotation and decides drifts. The visible-object
 * list is refreshed only when StoryRaceController.AiRotation equals myRotationId.
 * ObstacleAvoidance ages and prunes that list on every step.
 */
using AsphaltLogic;
using UnityEngine;
using System.Collections.Generic;

public class AIPhysics : KartPhysics
{
    /// <summary>
    /// Separation at which an object's avoidance weight reaches zero; closer predicted separations
    /// raise the weight toward full strength.
    /// </summary>
    public float m_maxAvoidanceDistance = 1f;
    /// <summary>
    /// Numerator of each avoidance push; ObstacleAvoidance divides it by the predicted time to
    /// reach the object, so nearer objects push harder.
    /// </summary>
    public float m_avoidanceForce = 5f;


    /// <summary>
    /// Created on the first FixedUpdate; HandlingUpdate dereferences it after the racing block
    /// without a null check.
    /// </summary>
    Trackable m_target;
    KartBehaviourAI m_behaviour;
    bool m_isTurnRight;
    bool m_isTurnLeft;
    /// <summary>
    /// Smoothed sideways steering that follows turnDir; TurnPercent scales it by MaxTurning.
    /// </summary>
    float m_currTurnPercent;

    bool m_doDrift;
    /// <summary>
    /// A drift decision, once made, holds for this many seconds before another can be taken.
    /// </summary>
    const float m_driftDecisionTime = 1.25f;
    float m_driftDecisionTimer;

    internal float m_currAcceleration;
    internal float m_currTargetSpeed;
    internal float m_currAvoidanceDirDot;

    /// <summary>
    /// Random value in -1..1; only its sign reaches the target, as the horizontal part of the touch
    /// delta.
    /// </summary>
    float m_directionDecision;
    float m_directionDecisionTimer;
    const float m_directionDecisionTime = .6f;

    /// <summary>
    /// Lateral offset copied to the target's m_centerOffset on every step and re-chosen every 1.5
    /// seconds while racing.
    /// </summary>
    float m_targetOffset;
    float m_targetOffsetDecisionTimer;
    const float m_targetOffsetDecisionTime = 1.5f;

    /// <summary>
    /// Set by AddBoost; the extra target speed fades linearly from m_boostForce to zero as
    /// m_boostTimer counts down over m_boostDuration.
    /// </summary>
    float m_boostDuration;
    float m_boostForce;
    float m_boostTimer;

    /// <summary>
    /// Added to 1 to form the difficulty multiplier; 0.2 makes maximum speed and per-step
    /// acceleration 1.2 times larger.
    /// </summary>
    float m_difficultySpeedUp = 0f;

    List<AIVisableObject> m_visibleObjects;
    /// <summary>
    /// Static buffer sized for five colliders and shared by every AIPhysics instance; only the
    /// count returned by the overlap query is read.
    /// </summary>
    static Collider[] objectCols = new Collider[5];

    Vector3 m_lastNormalForce;

    public override void SetSpeedUp(float speedUp)
    {
        m_difficultySpeedUp = speedUp;
    }
    internal override bool m_isTurningRight
    {
        get
        {
            return m_isTurnRight;
        }
    }

    internal override bool m_isTurningLeft
    {
        get
        {
            return m_isTurnLeft;
        }
    }

    float GetArtificialDiffSpeed()
    {
        return 1f + m_difficultySpeedUp;
    }

    /// <summary>
    /// Example: maxSpeed 20, speed-up 0.1 and boost factor 1 give 22.
    /// </summary>
    float GetMaxSpeed()
    {
        return m_config.maxSpeed * GetArtificialDiffSpeed() * m_maxSpeedboostFactor;
    }

    protected override void Start()
    {
        base.Start();

        m_directionDecision = Random.Range(-1f, 1f);
        m_visibleObjects = new List<AIVisableObject>();

        m_directionDecisionTimer = 0f;
        m_targetOffsetDecisionTimer = 0f;

        // Copies the physics config of the KartBehaviour instance, when one exists, so this AI
        // drives with that configuration.
        if (KartBehaviour.instance != null)
        {
            m_config = KartBehaviour.instance.kartPhysics.m_config;
        }
    }

    internal override float TurnPercent()
    {
        return m_currTurnPercent * MaxTurning();
    }

    protected override void FixedUpdate()
    {
        // The behaviour is looked up and the target created on the first physics step rather than
        // in Start.
        if (m_behaviour == null)
        {
            m_behaviour = gameObject.GetComponent<KartBehaviourAI>();
        }
        float dt = Time.fixedDeltaTime;
        // The target is added to this kart's own game object and placed maxSpeed units ahead along
        // its forward direction.
        if (m_target == null)
        {
            m_target = gameObject.AddComponent<Trackable>();
            m_target.ResetPosition();
            m_target.MoveWithPosition(transform.position + transform.forward * m_config.maxSpeed);
        }
        HandlingUpdate(dt);
    }

    internal int myRotationId;

    /// <summary>
    /// Only the kart whose id matches the shared rotation value runs the overlap scan on a given
    /// step.
    /// </summary>
    bool IsMyTurn
    {
        get
        {
            return StoryRaceController.AiRotation == myRotationId;
        }
    }

    protected void HandlingUpdate(float dt)
    {
        UpdateRaceableObjectsSpeedEffects();

        UpdateMaxAccelerationBoostValue();

        UpdateMaxSpeedBoostValue(dt);

        UpdateTurningBoostValue();

        // Probes the track so that m_trackDistanceMin, m_trackNormal and TouchPercent read below
        // reflect this step.
        m_stabilizer.StabilizedNormal(m_kart.entity.build.distanceToTrackContact, m_config.stabilizerRayDistance);

        UpdateWheelsPhysic();

        var currentTrackDistance = m_stabilizer.m_trackDistanceMin;
        var groundNormal = m_stabilizer.m_trackNormal;
        var groundedState = m_stabilizer.m_onTrack;

        // Example: duration 2, timer 1 and force 6 give a fraction of 0.5 and 3 extra speed; both
        // values are taken before the timer is reduced.
        var boostPercentOverTime = m_boostTimer > 0 ? m_boostTimer / m_boostDuration : 0;

        var boostOverTimeFactor = m_boostTimer > 0 ? m_boostForce * boostPercentOverTime : 0f;

        m_boostTimer -= dt;

        var speedPercent = SpeedPercent();

        // The curve value at the current speed fraction plus the cube of the acceleration boost
        // factor, times maxAcceleration; a boost factor of 0 adds nothing.
        m_currAcceleration = (m_config.accelerationCurve.Evaluate(speedPercent) + Mathf.Pow(m_maxAccelerationBoostFactor, 3f)) * m_config.maxAcceleration;


        // Any one of the three hit flags stops the kart for this step, zeroing acceleration,
        // target speed and velocity.
        if (m_enemyHit || m_enemyHitM || m_enemyHitH)
        {
            HitEffect(EnemyHitForce.Light);
            m_currAcceleration = 0f;
            m_currTargetSpeed = 0f;
            m_rigidBody.velocity = Vector3.zero;
        }
        // While racing, the target speed rises by acceleration times dt times the difficulty
        // multiplier and is capped at GetMaxSpeed; the fading boost is added after the cap, so a
        // boost can exceed it.
        if (m_target && m_behaviour && m_behaviour.isRacing)
        {
            m_currTargetSpeed = Mathf.Min(GetMaxSpeed(), m_currTargetSpeed + m_currAcceleration * dt * GetArtificialDiffSpeed());
            m_currTargetSpeed = m_currTargetSpeed + boostOverTimeFactor;
            // The target advances by at most a tenth of base maxSpeed per step. It is held in
            // place while GetObjectDelta for the kart position exceeds the smaller of 5 and the
            // target speed.
            var touchDelta = Mathf.Min(m_config.maxSpeed / 10f, GetMaxSpeed() * dt);

            if (m_target.GetObjectDelta(transform.position) > Mathf.Min(5f, m_currTargetSpeed))
            {
                touchDelta = 0;
            }

            m_directionDecisionTimer += dt;
            if (m_directionDecisionTimer >= m_directionDecisionTime)
            {
                m_directionDecisionTimer = 0f;
                m_directionDecision = Random.Range(-1f, 1f);
            }

            m_target.MoveWithTouchDelta(new Vector2(Mathf.Sign(m_directionDecision), touchDelta));


            m_targetOffsetDecisionTimer += dt;
            if (m_targetOffsetDecisionTimer >= m_targetOffsetDecisionTime)
            {
                // The sign of this dot shows which way the next waypoint lies relative to the next
                // segment's right vector. With probability difficulty times 0.75 the offset takes
                // that sign, with magnitude between half the difficulty and 1; otherwise it is
                // uniform in -1..1. Example: difficulty 0.8 gives a 60 percent chance and a
                // magnitude in 0.4..1.
                var waypointDirDot = Vector3.Dot(m_target.m_currWaypointSegment.next.Right, m_target.NextWaypointDir);

                if (waypointDirDot != 0 && Random.value < m_behaviour.m_difficulty * 0.75f)
                {
                    m_targetOffset = Mathf.Sign(waypointDirDot) * Random.Range(0.5f * m_behaviour.m_difficulty, 1);
                }
                else
                {
                    m_targetOffset = Random.Range(-1f, 1f);
                }
                m_targetOffsetDecisionTimer = 0;
            }
        }
        m_target.m_centerOffset = m_targetOffset;
        // This tiny slowing distance makes Arrival ask for the full target speed unless the target
        // is closer than 0.001.
        var slowingDistace = 0.001f;
        var steeringForce = Arrival(slowingDistace, groundNormal);
        if (IsMyTurn)
        {
            UpdateVisibleObjectList();
        }
        Vector3 avoidance;
        float avoidanceAmount;
        // ObstacleAvoidance keeps avoidanceAmount within 0..1 whenever it returns true, so this is
        // a weighted blend of the two steers.
        if (ObstacleAvoidance(steeringForce, dt, groundNormal, out avoidance, out avoidanceAmount))
        {
            steeringForce = steeringForce * (1 - avoidanceAmount) + avoidance * avoidanceAmount;
        }
        // Steering acts as an acceleration in the ground plane, and the resulting velocity is then
        // capped at the target speed; a target speed of zero stops the kart.
        m_rigidBody.velocity += Vector3.ProjectOnPlane(steeringForce, groundNormal) * dt;

        if (m_rigidBody.velocity.magnitude > m_currTargetSpeed)
        {
            m_rigidBody.velocity = m_rigidBody.velocity.normalized * m_currTargetSpeed;
        }

        m_isTurnRight = false;
        m_isTurnLeft = false;
        // turnDir is the sideways part of the steering direction. SetTurn receives its cube,
        // capped at 0.9, or 0 when its size is below m_statsFueltMin. Example: 0.5 gives 0.125.
        var turnDir = Vector3.Dot(transform.right, steeringForce.normalized);

        if (Mathf.Abs(turnDir) >= m_statsFueltMin)
            SetTurn(Mathf.Sign(turnDir) * Mathf.Min(Mathf.Pow(Mathf.Abs(turnDir), 3f), 0.9f));
        else SetTurn(0f);
        // Above 0.1 the turn flags are set and m_currTurnPercent eases toward turnDir at rate 10;
        // otherwise it eases back to 0 at rate 6.
        if (Mathf.Abs(turnDir) > 0.1f)
        {
            if (turnDir > 0)
            {
                m_isTurnRight = true;
            }
            else if (turnDir < 0)
            {
                m_isTurnLeft = true;
            }
            m_currTurnPercent = Mathf.Lerp(m_currTurnPercent, turnDir, dt * 10f);
        }
        else
        {
            m_currTurnPercent = Mathf.Lerp(m_currTurnPercent, 0f, dt * 6f);
        }

        // rate is 0 with full track contact and 1 with none. While any contact remains, velocity
        // is flattened onto the ground plane, and gravity along the normal grows with rate.
        var rate = 1f - m_stabilizer.TouchPercent;
        var velocityTmp = Vector3.ProjectOnPlane(m_rigidBody.velocity, groundNormal);
        if (rate < 1f)
        {
            m_rigidBody.velocity = velocityTmp;
        }
        m_rigidBody.AddForce(groundNormal * -m_config.gravityMagnitude * rate);

        // Components smaller than 0.01 are zeroed so tiny residual velocity does not keep the kart
        // creeping.
        var clampedVelocity = m_rigidBody.velocity;

        if (Mathf.Abs(clampedVelocity.x) < 0.01f)
            clampedVelocity.x = 0;
        if (Mathf.Abs(clampedVelocity.y) < 0.01f)
            clampedVelocity.y = 0;
        if (Mathf.Abs(clampedVelocity.z) < 0.01f)
            clampedVelocity.z = 0;

        m_rigidBody.velocity = clampedVelocity;

        // The external speed vectors are added after the target-speed cap, so they can push the
        // kart past it.
        m_rigidBody.velocity += m_externalInnerSpeedVector;
        m_rigidBody.velocity += m_externalOuterSpeedVector;
        m_isOnAir = rate > 0;

        m_currentForwardSpeed = m_rigidBody.velocity.magnitude;

        m_currentKartDistanceToTrack = currentTrackDistance;

        // While there is any contact, the kart is pulled a 25-per-second fraction toward the
        // contact distance above the track, along the normal.
        if (rate != 1f)
        {
            SetPosition(Vector3.Lerp(transform.position, (transform.position + (groundNormal * (m_kart.entity.build.distanceToTrackContact - currentTrackDistance))), Time.fixedDeltaTime * 25f));
        }

        // Rotation eases toward the in-plane velocity direction with the ground normal as up, and
        // is skipped at zero speed.
        if (m_currentForwardSpeed > 0f)
            transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(Vector3.ProjectOnPlane(m_rigidBody.velocity.normalized, groundNormal.normalized), groundNormal.normalized), dt * 6f);

        // dirDot measures how far to the side the next waypoint lies. At sizes above 0.5, a drift
        // is chosen at most once per 1.25 seconds: always above 0.75, otherwise with the drift
        // stat as a percent chance.
        var dirDot = Vector3.Dot(transform.right, m_target.NextWaypointDir);

        if (Mathf.Abs(dirDot) > 0.5f && m_driftDecisionTimer <= 0f)
        {
            m_doDrift = Mathf.Abs(dirDot) > 0.75f ? true : Random.value <= m_originalConfigStatus.drift / 100f;
            m_driftDecisionTimer = m_driftDecisionTime;
        }
        else
            m_driftDecisionTimer -= dt;

        // A drifting kart is rotated each step by three times driftTurn about its up axis,
        // opposite to the sign of dirDot. After 0.2 seconds of turning, driftTurn is scaled by the
        // correction factor, with the turn input tripled when its sign disagrees with dirDot.
        if (m_doDrift && dirDot != 0 && Mathf.Abs(dirDot) >= 0.5f)
        {
            float driftTurn = m_config.driftTurn * MaxTurning();

            if (m_driftTime > 0.2f && m_isTurning)
                driftTurn *= 1f + m_config.driftControlCorrectionFactor * (Mathf.Sign(m_turning * dirDot) == 1f ? m_turning : m_turning * 3f) * dirDot;

            m_driftTime += Time.fixedDeltaTime;
            transform.Rotate(new Vector3(0f, driftTurn * 3f * Mathf.Sign(-dirDot), 0f));
        }
        else
        {
            // Leaving a drift clears the drift-turn flags, calls DriftBoostEffect and restarts the
            // drift time.
            m_isDriftTurningLeft = m_isDriftTurningRight = false;
            DriftBoostEffect();
            m_driftTime = 0;
        }
        // These one-step flags are cleared at the end of every step.
        m_addFuel = m_addBoost = m_enemyHit = false;

    }


    /// <summary>
    /// Time to reach objPosition at the current speed, with speed floored at 0.1; example: 10 units
    /// at speed 5 gives 2.
    /// </summary>
    protected float GetFutureTime(Vector3 position, Vector3 velocity, Vector3 objPosition)
    {
        var dist = (position - objPosition).magnitude;
        return dist / Mathf.Max(velocity.magnitude, 0.1f);
    }

    protected Vector3 GetObjectFuturePosition(Vector3 position, Vector3 velocity, Vector3 objPosition, Vector3 objVelocity)
    {
        var time = GetFutureTime(position, velocity, objPosition);
        return objPosition + objVelocity * time;
    }

    /// <summary>
    /// Scans a 5-unit sphere around the target point, not the kart. Transforms already listed get a
    /// fresh timer. New raceable objects tagged Pool are obstacles and all other raceable objects
    /// are bonuses. Track objects are added only when tagged Bonus, and any other layer counts as
    /// an obstacle.
    /// </summary>
    protected void UpdateVisibleObjectList()
    {
        var objectCount = OnWheelsPhysics.OverlapSphereNonAlloc(m_target.m_currPosition, 5f, AIPhysics.objectCols, LayerManager.AIVisibleMask);
        for (int i = 0; i < objectCount; i++)
        {
            bool objectExists = false;
            for (int j = 0; j < m_visibleObjects.Count; j++)
            {
                if (m_visibleObjects[j].IsEqual(AIPhysics.objectCols[i].transform))
                {
                    objectExists = true;
                    m_visibleObjects[j].ResetTimer();
                    break;
                }
            }
            if (!objectExists)
            {
                var type = AIObjectType.Obstacle;
                var colLayer = objectCols[i].gameObject.layer;
                if (colLayer == LayerManager.RaceableObject)
                {
                    if (objectCols[i].tag == TagManager.Pool)
                        type = AIObjectType.Obstacle;
                    else
                        type = AIObjectType.Bonus;
                }
                else if (colLayer == LayerManager.TrackObjects)
                {
                    if (objectCols[i].tag == TagManager.Bonus)
                        type = AIObjectType.Bonus;
                    else continue;
                }
                m_visibleObjects.Add(new AIVisableObject(objectCols[i].transform, type));
            }
        }
    }

    protected bool ObstacleAvoidance(Vector3 steer, float deltaTime, Vector3 normal, out Vector3 steering, out float steeringAmount)
    {
        steering = Vector3.zero;
        steeringAmount = 0;
        // The list is walked backwards so that RemoveAt keeps the indices not yet visited valid.
        for (int i = m_visibleObjects.Count - 1; i >= 0; i--)
        {
            var visibleObject = m_visibleObjects[i];
            // Entries are dropped when their seen timer expires or their transform is destroyed.
            if (visibleObject.CheckTimer(deltaTime) || visibleObject.m_transform == null)
            {
                m_visibleObjects.RemoveAt(i);
                continue;
            }
            var dirToObject = (transform.position - visibleObject.m_transform.position).normalized;
            var angle = Vector3.Dot(dirToObject, m_rigidBody.velocity.normalized);
            // A positive dot means the object lies behind the kart's direction of motion, so it is
            // dropped.
            if (angle > 0)
            {
                m_visibleObjects.RemoveAt(i);
                continue;
            }
            Vector3 nextPos;
            Vector3 nextTargetPos;
            var time = CalculateFutureTime(visibleObject, out nextPos, out nextTargetPos);

            // Obstacles use the separation from kart to object and bonuses the reverse, with the
            // side flipped, so the kart is pushed away from obstacles and drawn toward bonuses.
            // Weight is 1 minus separation over m_maxAvoidanceDistance, floored at 0, then raised
            // to 0.25; separation 0.5 with the default 1 gives 0.5, then about 0.84.
            var distance = visibleObject.m_type == AIObjectType.Obstacle ? nextTargetPos - nextPos : nextPos - nextTargetPos;
            var distanceFactor = 1f - Mathf.Min(1f, distance.magnitude / m_maxAvoidanceDistance);

            var dir = Vector3.Dot(Vector3.Cross(normal, m_rigidBody.velocity.normalized), distance.normalized);
            if (visibleObject.m_type == AIObjectType.Bonus)
                dir = -dir;

            Vector3 steeringTmp = Vector3.Cross(normal, distance.normalized) * Mathf.Pow(distanceFactor, 0.25f) * Mathf.Sign(dir) * m_avoidanceForce / time;
            // Projecting off the normal and the velocity leaves only a sideways push that turns
            // the kart without speeding it up.
            steeringTmp = Vector3.ProjectOnPlane(steeringTmp, normal.normalized);
            steeringTmp = Vector3.ProjectOnPlane(steeringTmp, m_rigidBody.velocity);
            steering += steeringTmp;
        }


        // Capping at the target speed keeps steeringAmount at most 1.
        if (steering.magnitude > m_currTargetSpeed)
        {
            steering = steering.normalized * m_currTargetSpeed;
        }
        steeringAmount = steering.magnitude / m_currTargetSpeed;
        return steering.magnitude > 0;
    }

    /// <summary>
    /// Both positions are predicted for the time the kart needs to reach the object's current spot;
    /// an object without a rigidbody is treated as still.
    /// </summary>
    private float CalculateFutureTime(AIVisableObject avoidanceTarget, out Vector3 nextPos, out Vector3 nextTargetPos)
    {
        var targetRigid = avoidanceTarget.m_rigidBody;
        var futureTime = GetFutureTime(transform.position, m_rigidBody.velocity, avoidanceTarget.m_transform.position);
        nextPos = transform.position + m_rigidBody.velocity * futureTime;
        nextTargetPos = GetObjectFuturePosition(transform.position, m_rigidBody.velocity, avoidanceTarget.m_transform.position, targetRigid ? targetRigid.velocity : Vector3.zero);
        return futureTime;
    }

    /// <summary>
    /// Returns the in-plane difference between the desired velocity toward the target and the
    /// current velocity. The desired speed grows with distance over slowingDistance and is capped
    /// at the target speed.
    /// </summary>
    protected Vector3 Arrival(float slowingDistance, Vector3 normal)
    {
        var distanceToTarget = m_target.m_currPosition - transform.position;
        var dist = distanceToTarget.magnitude;
        var rampedSpeed = m_currTargetSpeed * (dist / slowingDistance);
        var clippedSpeed = Mathf.Min(rampedSpeed, m_currTargetSpeed);
        var desiredForward = (clippedSpeed / dist) * distanceToTarget;
        var desiredSteer = desiredForward - m_rigidBody.velocity;
        var projectedDesiredSteer = Vector3.ProjectOnPlane(desiredSteer, normal.normalized);
        return projectedDesiredSteer;
    }

    /// <summary>
    /// Starts a boost lasting the drift boost duration plus 0.5 seconds at twice boostBonus,
    /// replacing any boost already running.
    /// </summary>
    public override void AddBoost()
    {
        m_boostDuration = m_config.driftBoostDuration + 0.5f;
        m_boostTimer = m_boostDuration;
        m_boostForce = m_config.boostBonus * 2f;
    }

    /// <summary>
    /// Puts the target 2 units ahead and re-randomizes the offset; resetting both timers to 0
    /// delays the next choices by their full intervals.
    /// </summary>
    public override void ResetVars()
    {
        base.ResetVars();
        if (m_target != null)
        {
            m_target.MoveWithPosition(transform.position + transform.forward * 2);
            m_targetOffset = Random.Range(-1f, 1f);
            m_target.m_centerOffset = m_targetOffset;
            m_directionDecisionTimer = 0;
            m_targetOffsetDecisionTimer = 0;
        }
    }

    protected override void KartHit(Collision collision)
    {
        base.KartHit(collision);
        // Impacts above relative speed 1 zero the acceleration, and impacts above 4 also cut the
        // target speed to a tenth.
        var force = collision.relativeVelocity.magnitude;
        if (force > 1f)
        {
            m_currAcceleration = 0f;
        }
        if (force > 4f)
        {
            m_currTargetSpeed = m_currTargetSpeed * 0.1f;
        }
    }
}
