/*
 * Stores global kart tuning values as a ScriptableObject asset, grouped under Inspector headers:
 * speed, acceleration, steering, drift, boost, stat and weight factors, input, physics, collision
 * and item effects. It holds data only, as plain floats, flags and AnimationCurves, and defines no
 * behaviour of its own. Field initializers give the defaults a newly created asset starts with,
 * and values saved in the asset replace them.
 */
using System;
using UnityEngine;

[Serializable]
public class KartConfigGlobal : ScriptableObject
{
    /// <summary>
    /// The top speed limits have no initializer, so a new asset starts with 0 for both until they
    /// are set in the Inspector.
    /// </summary>
    [Header("Speed")]
    public float minTopSpeed;
    public float maxTopSpeed;
    public float maxWrongWaySpeed = 1.5f;
    public float maxReverseSpeed = 3f;

    [Header("Acceleration")]
    public AnimationCurve accelerationCurve;
    public float minTopAcceleration;
    public float maxTopAcceleration;
    public bool autoAcceleration = true;
    /// <summary>
    /// Range only constrains Inspector editing, here 1 to 5; assignments made from code are not
    /// clamped.
    /// </summary>
    [Range(1f, 5f)]
    public float basicDecelerationFactor = 1.5f;
    [Range(1f, 5f)]
    public float brakeDecelerationFactor = 2.5f;
    [Range(1f, 5f)]
    public float RampAccelerationBonus = 2f;

    [Header("Steering")]
    public AnimationCurve turningCurve;
    public float minTurnSpeed;
    public float maxTurnSpeed;
    public float minSpeedToLossInTurnig;
    public AnimationCurve minTimeTurningToLossSpeed;
    public AnimationCurve maxTimeTurningToLossSpeed;
    public float reverseTurnSpeedFactor = 2f;
    [Range(0f, 1f)]
    public float skiddingOffset;
    public AnimationCurve amountOfSpeedLostByTurning;
    public AnimationCurve driftTurnBonus;
    [Header("Drifting")]
    public float driftMinumumSpeed = 4f;
    public AnimationCurve dritBoostTotalTime;
    public float firstDriftTimePercent;
    public float secondDriftTimePercent;
    public float firstDriftBoostPercent;
    public float secondDriftBoostPercent;
    public AnimationCurve amountOfSpeedLostByDrifting;
    public AnimationCurve offRoadModifier;
    public AnimationCurve offRoadImmunityTime;
    public AnimationCurve gravityFlyingBonusCurve;

    [Header("Boost")]
    public AnimationCurve boostBonus;
    public AnimationCurve boostForDriftPercent;
    public AnimationCurve driftBoostDuration;
    public float firstDriftBoostDurationPercent;
    public float secondDriftBoostDurationPercent;
    public float superDriftBoostDurationPercent;
    public AnimationCurve dashCurve;
    
    [Header("Stats factor")]
    public AnimationCurve speedFactor;
    public AnimationCurve accelerationFactor;
    public AnimationCurve driftFactor;
    public AnimationCurve handlingFactor;
    public AnimationCurve boostFactor;
    public AnimationCurve offRoadFactor;

    [Header("Weight factor")]
    public float weightInTrackGravityFactor;
    /// <summary>
    /// Each weight factor from here on is limited to 0 to 100 in the Inspector;
    /// weightInTrackGravityFactor above has no such limit.
    /// </summary>
    [Range(0, 100)]
    public float weightSpeedFactor;
    [Range(0, 100)]
    public float weightAccelerationFactor;
    [Range(0, 100)]
    public float weightDriftFactor;
    [Range(0, 100)]
    public float weightHandleFactor;
    [Range(0, 100)]
    public float weightBoostFactor;
    [Range(0, 100)]
    public float weightOffRoadFactor;

    [Header("Input modifiers")]
    public AnimationCurve curveInputFactor;
    /// <summary>
    /// deadInputFactor is limited to 0 to 1 in the Inspector.
    /// </summary>
    [Range(0, 1)]
    public float deadInputFactor;

    [Header("Offroad")]
    public float offroadSlowEffect = -0.65f;


    [Header("Physics")]
    public float driftControlCorrectionFactor = 0.25f;
    public float gravityMagnitude = 15f;
    public float gravityFlyingBonus = 0.45f;
    public float distanceToTrackGravitate = 0.5f;
    public float distanceToTrackAndKart = 0.2f;
    public float stabilizerRayDistance = 15;
    public float maxDistanceToTrack = 5;
    public float kartRotationToTrackNormalAmount = 15;
    [Header("Collisions")]
    public float minCollisionTurnTime;
    public float maxCollisionTurnTime;
    
    [Header("Items Effect")]
    public float frozenDecelerationFactor = 0.5f;
    public float bubledDecelerationFactor = 2.50f;
    public float oiledDecelerationFactor = 2.50f;
    public float hookedMaxSpeedFactor = 0.75f;
    public float hookingMaxSpeedFactor = 1.25f;
    public float vacuumBoostFactor = 2.0f;
}
