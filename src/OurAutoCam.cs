/*
 * Drives the root of a chase camera rig that follows a kart. FollowTargetStability moves the rig
 * onto the target, while FollowTarget either plays a one-time intro sweep or turns the rig toward
 * the kart's heading and then offsets the camera's local position and field of view.
 * UpdateCameraRotation works out the ramp and drop tilt amounts that UpdatePositionAndFOV reads
 * later, so rotation must run before position in each frame. The boost effect flag is refreshed
 * every frame from the kart physics.
 */
using System;
using UnityEngine;
using Object = System.Object;

[ExecuteInEditMode]
public class OurAutoCam : OurPivotBasedCameraRig
{
    // This script is designed to be placed on the root object of a camera rig,
    // comprising 3 gameobjects, each parented to the next:

    // 	Camera Rig
    // 		Pivot
    // 			Camera

    [SerializeField]
    private bool m_FollowVelocity; // Whether the rig will rotate in the direction of the car's velocity.

    /// <summary>
    /// Heading about the world Y axis in degrees, used to measure how fast the target spins between
    /// frames.
    /// </summary>
    private float m_LastFlatAngle;
    // The relative angle of the target and the rig from the previous frame.
    private float m_CurrentTurnAmount;
    // How much to turn the camera
    private float m_TurnSpeedVelocityChange;
    // The change in the turn speed velocity
    public StabilizerController myStabilizer;
    public KartPhysics targetKartPhysics;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy only when it still points here; GetStartAnimationTime
    /// throws if no rig exists.
    /// </summary>
    internal static OurAutoCam Instance;

    // camera effects

    public AnimationCurve boostFOVCurve;
    
    /// <summary>
    /// Targets are chosen each frame in UpdateCameraRotation as 0..1 amounts, and the current
    /// values are blended toward them.
    /// </summary>
    private float upEffectTgt;
    private float upEffectCurr;

    private float downEffectTgt;
    private float downEffectCurr;

    /// <summary>
    /// Ramps between 0 and 1 at 5 per second, so it takes 0.2 s to go fully in or out.
    /// </summary>
    private float currColisionAvoidAmount;

    /// <summary>
    /// Set by FallImpact and decayed in UpdatePositionAndFOV.
    /// </summary>
    private float impactShakeAmount;

    // interpolation

    private Single tgtFOV;
    private Vector3 tgtLocalPos;

    // start animation
    public float startAnimationTime;
    /// <summary>
    /// The intro is done once this equals startAnimationTime exactly; OnEnable resets it to 0, so
    /// the intro replays.
    /// </summary>
    private float startAnimationTimer;
    public AnimationCurve startAnimationRotCurve;
    public AnimationCurve startAnimationPosCurve;

    public Vector3 startAnimationRotation;
    public Vector3 startAnimationPosition;

    public bool orbitAroundPlayer;
    public Vector3 orbitAroundPosOffset;
    private float orbitAcc;
    public bool immediateRotation;

    public float driftCameraAdjustmentMaxAngle = 35f;


    public Vector3 defaultLocalPos = new Vector3(0f, 0.6f, -3.26f);
    public Vector3 boostLocalPosAdd = new Vector3(0f, -0.3f, 0.75f);
    public Vector3 upEffectLocalPosAdd = new Vector3(0f, 0.3f, 0f);
    public Vector3 downEffectLocalPosAdd = new Vector3(0f, 0.15f, 0f);
    public Vector3 collisionAvoidPosAdd = new Vector3(0f, 0f, 1.5f);

    public float defaultFOV = 78.8f;
    public float boostFOVAdd = 12.2f;
    public float boostCameraShake = 0.3f;
    public float rotationUpEffectMax = -4f;
    public float rotationDownEffectMax = 3f;
    [SerializeField] private float m_TurnSpeed = 1f; // How fast the rig will rotate from user input.
    [SerializeField] private bool m_FollowTilt = true; // Whether the rig will tilt (around X axis) with the target.
    [SerializeField] private float m_SpinTurnLimit = 90f; // The threshold beyond which the camera stops following the target's rotation.
    [SerializeField] private float m_SmoothTurnTime = 0.2f; // How much smoothing to use when rotating the camera
    private bool isFollowingTarget = true;

    public float orbitAroundFovAdjust = 1f;
    public float orbitCameraSpeed = 25f;
    private float resetRotationTimer = 0f;

    bool cameraBoostEffectActive;

    public static float GetStartAnimationTime()
    {
        return Instance.startAnimationTime;
    }

    public void ToggleFollow(bool option)
    {
        isFollowingTarget = option;
    }

    /// <summary>
    /// Re-enabling resets the intro, turns orbit off and clears any pivot rotation left by
    /// orbiting.
    /// </summary>
    private void OnEnable()
    {
        startAnimationTimer = 0f;
        orbitAcc = 0;
        orbitAroundPlayer = false;
        transform.localPosition = defaultLocalPos;
        m_Pivot.localRotation = Quaternion.identity;
    }

    protected void Awake()
    {
        Instance = this;
        base.Awake();

        SetNormalConfig();
        transform.localPosition = defaultLocalPos;
        startAnimationTimer = 0f;
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// m_TurnSpeed scales the rotation Slerp factor, so drifting follows the kart's heading about
    /// twice as fast as normal driving.
    /// </summary>
    public void SetDriftConfig()
    {
        m_TurnSpeed = 15f;
    }

    public void SetNormalConfig()
    {
        m_TurnSpeed = 7f;
    }

    // update camera
    public void FallImpact(float distance) {
        // InverseLerp clamps, so a distance of 0 gives no shake, 1 gives 0.5 and 2 or more gives
        // full shake.
        impactShakeAmount = Mathf.InverseLerp(0f, 2f, distance);
    }

    protected override void FollowTarget(float deltaTime)
    {
        // Writing !(deltaTime > 0) also rejects a NaN delta.
        if (!isFollowingTarget || !(deltaTime > 0) || m_Target == null || targetKartPhysics == null)
        {
            return;
        }


        // The intro runs only while startAnimationTime is positive; UpdateStartCameraAnimation
        // snaps the timer to that exact value at the end, which lets the equality test stop it.
        if (startAnimationTime > 0f && startAnimationTimer != startAnimationTime) {
            UpdateStartCameraAnimation(deltaTime);
        } else {
            Vector3 targetForward;

            var targetUp = m_Target.up;

            UpdateForward(deltaTime, targetUp, out targetForward);

            UpdateCameraRotation(deltaTime, targetForward, targetUp);

            if (targetKartPhysics.m_isBoosted || targetKartPhysics.m_isDriftBoosted) {
                StartBoostCameraEffect();
            } else {
                StopBoostCameraEffect();
            }
            
            UpdatePositionAndFOV(deltaTime);
        }
    }

    internal void UpdateStartCameraAnimation(float deltaTime)
    {
        startAnimationTimer += deltaTime;
        
        // With startAnimationTime 2 and timer 1, normalTime is 0.5; the curve results are capped
        // at 1 but not raised above 0.
        float normalTime = startAnimationTimer / startAnimationTime;

        float rotationAmount = Mathf.Min(1f, startAnimationRotCurve.Evaluate(normalTime));
        float posAmount = Mathf.Min(1f, startAnimationPosCurve.Evaluate(normalTime));

        // The rig's world rotation goes from startAnimationRotation to identity, and the camera
        // moves from startAnimationPosition to defaultLocalPos.
        transform.rotation = Quaternion.Slerp(Quaternion.Euler(startAnimationRotation), Quaternion.identity, rotationAmount);
        m_CamInfo.transform.localPosition = Vector3.Lerp(startAnimationPosition, defaultLocalPos, posAmount);

        if (normalTime >= 1f) {
            startAnimationTimer = startAnimationTime;
        }
    }

    internal void UpdateForward(float deltaTime, Vector3 targetUp, out Vector3 targetForward)
    {
        // Camera forward is always straight forward
        targetForward = m_Target.forward;

        if (m_FollowVelocity && Application.isPlaying)
        {
            // in follow velocity mode, the camera's rotation is aligned towards the object's velocity direction
            // but only if the object is moving sufficiently fast.
            var groundVel = targetRigidbody.velocity - Vector3.Project(targetRigidbody.velocity, targetRigidbody.transform.up) * 0.5f;
                
            targetForward = groundVel.normalized;
            m_CurrentTurnAmount = Mathf.SmoothDamp(m_CurrentTurnAmount, 1, ref m_TurnSpeedVelocityChange, m_SmoothTurnTime);

            // Normalizing a zero vector yields zero, so a stopped kart falls back to its own
            // forward.
            if (targetForward.magnitude == 0f)
            {
                targetForward = m_Target.forward;
            }
        }
        else
        {
            // We don't want to follow the target if the target is turning too quickly. Instead we
            // should just stablise on the Y axis
            // calculate the difference of the angles since the last frame
            var currentFlatAngle = Mathf.Atan2(targetForward.x, targetForward.z) * Mathf.Rad2Deg;
            if (m_SpinTurnLimit > 0)
            {
                // Spin speed is in degrees per second. With a limit of 90, desired turn is 1 at
                // 67.5 or below, 0 at 90 or above, and 0.5 at 78.75; it falls within about 0.1 s
                // but rises over about 1 s.
                var targetSpinSpeed = Mathf.Abs(Mathf.DeltaAngle(m_LastFlatAngle, currentFlatAngle)) / deltaTime;
                var desiredTurnAmount = Mathf.InverseLerp(m_SpinTurnLimit, m_SpinTurnLimit*0.75f, targetSpinSpeed);
                var turnReactSpeed = (m_CurrentTurnAmount > desiredTurnAmount ? .1f : 1f);
                if (Application.isPlaying)
                {
                    m_CurrentTurnAmount = Mathf.SmoothDamp(m_CurrentTurnAmount, desiredTurnAmount, ref m_TurnSpeedVelocityChange, turnReactSpeed);
                }
                else
                {
                    // for editor mode, smoothdamp won't work because it uses deltaTime internally
                    m_CurrentTurnAmount = desiredTurnAmount;
                }
            }
            else
            {
                m_CurrentTurnAmount = 1;
            }

            m_LastFlatAngle = currentFlatAngle;
        }
            
        // Flattens the heading to the horizontal plane and keeps the rig's forward when the target
        // points straight up or down.
        if (!m_FollowTilt) {
            targetForward.y = 0;
            if (targetForward.sqrMagnitude < float.Epsilon)
            {
                targetForward = transform.forward;
            }
        }
    }

    /// <summary>
    /// Still returns early while a ResetCamera hold is active.
    /// </summary>
    public void ImmidiateUpdateCamera()
    {
        UpdateCameraRotation(Time.fixedDeltaTime, m_Target.forward, m_Target.up);
    }
    

    internal void UpdateCameraRotation(float deltaTime, Vector3 targetForward, Vector3 targetUp)
    {
        // While the hold lasts the rotation is frozen, and the tilt targets and current tilt
        // values are left unchanged.
        if (resetRotationTimer > 0f) {
            resetRotationTimer -= deltaTime;
            return;
        }

        Quaternion newRot = Quaternion.LookRotation(targetForward, targetUp);
        upEffectTgt = 0f;
        downEffectTgt = 0f;

        RaycastHit hit;
        float maxDist = 6f;
        Vector3 originRay = Target.position + Target.up;
        // Casts 6 units ahead from one unit above the kart; the tilt is |dot(normal, up)|, so a
        // slope inclined 30 degrees gives about 0.87.
        if (OnWheelsPhysics.Raycast(originRay, targetForward, out hit, maxDist, LayerManager.RaceableMask)) {
            upEffectTgt = Mathf.Abs(Vector3.Dot(hit.normal, targetUp));
        } else {
            // On the ground with no wall within 6 units ahead, the code casts 2 units down from a
            // point 5 ahead; if no track or ground is found there, a drop is treated as coming.
            if (targetKartPhysics && !targetKartPhysics.m_isOnAir) {
                if (!OnWheelsPhysics.Raycast(Target.position, targetForward, out hit, maxDist, LayerManager.WallsMask)) {
                    originRay = Target.position + Target.up + targetForward * 5f;
                    maxDist = 2f;
                    if (OnWheelsPhysics.Raycast(originRay, -targetUp, out hit, maxDist, (1 << LayerManager.Track) | (1 << LayerManager.Ground))) {
                        downEffectTgt = 0f;
                    } else {
                        downEffectTgt = 1f;
                    }
                }
            } else {
                upEffectTgt = 0f;
            }
        }

        // The blend factor is m_TurnSpeed * turn amount * deltaTime, for example 7 * 1 * 0.02 =
        // 0.14 of the way per frame.
        transform.rotation = immediateRotation ? newRot : Quaternion.Slerp(transform.rotation, newRot, m_TurnSpeed * m_CurrentTurnAmount * deltaTime);

        if (orbitAroundPlayer) {
            m_Pivot.Rotate(new Vector3(0f, orbitCameraSpeed * -deltaTime, 0f));
        }

        // Pitches about local X by up to -4 degrees for ramps and 3 degrees for drops. The result
        // is the starting rotation for the next frame's Slerp.
        transform.Rotate(new Vector3(rotationUpEffectMax * upEffectCurr, 0f, 0f));
        transform.Rotate(new Vector3(rotationDownEffectMax * downEffectCurr, 0f, 0f));

        // This uses Time.deltaTime rather than the passed delta, blending tilt at 4 per second.
        float t = Time.deltaTime * 4f;
        upEffectCurr = Mathf.Lerp(upEffectCurr, upEffectTgt, t);
        downEffectCurr = Mathf.Lerp(downEffectCurr, downEffectTgt, t);
    }

    internal void UpdatePositionAndFOV(float deltaTime)
    {
        // The target is rebuilt from the defaults every frame and each effect is added on top.
        tgtLocalPos = defaultLocalPos;
        tgtFOV = defaultFOV;


        if (cameraBoostEffectActive) {
            // Adds a fresh random jitter of radius boostCameraShake every frame.
            tgtLocalPos += (boostLocalPosAdd + UnityEngine.Random.insideUnitSphere * boostCameraShake);
        }

        // The 0.1 threshold makes these offsets all or nothing instead of proportional.
        if (upEffectCurr > 0.1f) {
            tgtLocalPos += upEffectLocalPosAdd;
        }

        if (downEffectCurr > 0.1f) {
            tgtLocalPos += downEffectLocalPosAdd;
        }

        // The check is around the rig root, which sits on the target, not around the camera.
        var wallsAround = Physics.OverlapSphere(transform.position, 0.5f, LayerManager.WallsMask);
        if (wallsAround.Length > 0) {
            currColisionAvoidAmount = Mathf.Min(1f, currColisionAvoidAmount + deltaTime * 5f);
        } else {
            currColisionAvoidAmount = Mathf.Max(0f, currColisionAvoidAmount - deltaTime * 5f);
        }

        // At an amount of 0.4, the default add gives (0,0,0.6), moving the camera forward.
        tgtLocalPos += Vector3.Lerp(Vector3.zero, collisionAvoidPosAdd, currColisionAvoidAmount);

        var impactAmount = UnityEngine.Random.insideUnitSphere;
        // Full shake jitters up to 1.5 sideways and 3 vertically, with no depth jitter.
        tgtLocalPos += new Vector3(impactAmount.x * impactShakeAmount * 1.5f, impactAmount.y * impactShakeAmount * 3.0f);

        if (orbitAroundPlayer) {
            orbitAcc += deltaTime;
            // Sways by a quarter of collisionAvoidPosAdd, one cycle every 2π seconds.
            tgtLocalPos += Mathf.Cos(orbitAcc) * collisionAvoidPosAdd * 0.25f;
        }

        if (cameraBoostEffectActive) {
            // A dash adds the full boostFOVAdd; other boosts scale it by the curve at the boost
            // level.
            tgtFOV += targetKartPhysics.IsBoostDash() ? boostFOVAdd : boostFOVAdd * boostFOVCurve.Evaluate(targetKartPhysics.GetBoostLvl());
        }
        
        if (orbitAroundPlayer) {
            tgtFOV *= orbitAroundFovAdjust;
        }

        // Moves 2 * deltaTime of the way each frame; the orbit offset is part of the target, so
        // it is smoothed with the rest.
        if (orbitAroundPlayer) {
            tgtLocalPos += orbitAroundPosOffset;
        }
        m_CamInfo.transform.localPosition = Vector3.Lerp(m_CamInfo.transform.localPosition, tgtLocalPos, deltaTime * 2f);

        // FOV moves at 3 per second during a dash, 3.5 when returning to default and 2 otherwise.
        var fovSpeed = targetKartPhysics.IsBoostDash() ? deltaTime * 3f : (tgtFOV == defaultFOV ? deltaTime * 3.5f : deltaTime * 2f);
        m_CamInfo.fieldOfView = Mathf.Lerp(m_CamInfo.fieldOfView, tgtFOV, fovSpeed);
        impactShakeAmount = Mathf.Lerp(impactShakeAmount, 0f, deltaTime * 2f);
    }

    /// <summary>
    /// Snaps to the target's heading, then holds that rotation for 0.5 s.
    /// </summary>
    internal void ResetCamera()
    {
        if (m_Target)
        {
            Quaternion newRot = Quaternion.LookRotation(m_Target.forward, m_Target.up);
            this.transform.rotation = newRot;
            
            resetRotationTimer = 0.5f;
        }
    }

    protected override void FollowTargetStability(float deltaTime)
    {
        if (!(deltaTime > 0) || m_Target == null)
        {
            return;
        }

        // The root tracks the target position exactly, with no smoothing; any lag comes only from
        // rotation and the camera's local offsets.
        transform.position = m_Target.position;
    }

    public void StartBoostCameraEffect()
    {
        if (!cameraBoostEffectActive) {
            cameraBoostEffectActive = true;
        }
    }

    public void StopBoostCameraEffect()
    {
        if (cameraBoostEffectActive) {
            cameraBoostEffectActive = false;
        }
    }

    /// <summary>
    /// These setters write the camera directly, bypassing the smoothing, and the next
    /// UpdatePositionAndFOV blends from the values they set.
    /// </summary>
    private void updateFoVValueCallback(float val)
    {
        DefineCameraFieldOfView(val);
    }

    private void updatePosValueCallback(Vector3 val)
    {
        DefineCameraPosition(val);
    }

    void DefineCameraFieldOfView(float value)
    {
        m_CamInfo.fieldOfView = value;
    }

    void DefineCameraPosition(Vector3 value)
    {
        m_CamInfo.transform.localPosition = value;
    }
}
