/*
 * Turns one kart's stat set into the tuning values its physics reads. The constructor normalizes
 * each of the seven 1–100 stats to 0.01–1. For each setting it then copies a value from the global
 * input config held by PrefabManager, interpolates between that config's min and max, or evaluates
 * one of its curves at the relevant stat. Most fields are readonly, so a config is fixed once
 * built. The two static properties are rewritten by every construction and hold the values from
 * the most recently built instance.
 */
using UnityEngine;

public class KartInputConfig
{
    /// <summary>
    /// Shared by every instance and set from the global config in the constructor, so any reader
    /// sees the value as of the last KartInputConfig built.
    /// </summary>
    public static float maxDistanceToTrack { get; private set; }
    public static float distanceToTrackAndKart { get; private set; }

    [Header("Speed")]
    [ReadOnly]public readonly float maxSpeed;
    [ReadOnly]public readonly float maxWrongWaySpeed;
    [ReadOnly]public readonly float maxReverseSpeed;


    [Header("Acceleration")]
    [ReadOnly]public bool autoAcceleration;
    [ReadOnly]public AnimationCurve accelerationCurve;
    [ReadOnly]public readonly float maxAcceleration;
    [ReadOnly]public readonly float basicDecelerationFactor;
    [ReadOnly]public readonly float brakeDecelerationFactor;


    [Header("Steering")]
    [ReadOnly]public AnimationCurve turningCurve;
    [ReadOnly]public readonly float maxTurnSpeed;
    [ReadOnly]public readonly float reverseTurnSpeedFactor;
    [ReadOnly]public readonly float minSpeedToLossInTurnig;
    [ReadOnly]public readonly float skiddingOffset;
    [ReadOnly]public readonly float minTimeTurningToLossSpeed;
    [ReadOnly]public readonly float maxTimeTurningToLossSpeed;
    [ReadOnly]public readonly float amountOfSpeedLostByTurning;
    [ReadOnly]public readonly float driftTurnBonus;

    [Header("Drifting")]
    [ReadOnly]public readonly float driftMinumumSpeed;
    [ReadOnly]public readonly float driftTurn;
    [ReadOnly]public readonly float amountOfSpeedLostByDrifting;

    [Header("Physics")]
    [ReadOnly] public readonly float driftControlCorrectionFactor;
    [ReadOnly]public readonly float gravityMagnitude;
    [ReadOnly]public readonly float gravityBonusFlying;
    [ReadOnly]public readonly AnimationCurve gravityBonusFlyingCurve;
    [ReadOnly]public readonly float distanceToTrackGravitate;
    [ReadOnly]public readonly float stabilizerRayDistance;
    [ReadOnly]public readonly float kartRotationToTrackNormalAmount;

    [Header("Items Effect")]
    [ReadOnly]public readonly float frozenDecelerationFactor;
    [ReadOnly]public readonly float bubledDecelerationFactor;
    [ReadOnly]public readonly float oiledDecelerationFactor;
    [ReadOnly]public readonly float hookedMaxSpeedFactor;
    [ReadOnly]public readonly float hookingMaxSpeedFactor;

    [Header("Ground Effect")]
    [ReadOnly]public readonly float groundEffectFactor;
    [ReadOnly]public readonly float groundImmunityTime;
    [ReadOnly]public readonly float weightInTrackGravityFactor;

    [Header("Boost")]
    [ReadOnly] public readonly float boostBonus;
    public readonly AnimationCurve boostForDriftPercent;
    [ReadOnly] public readonly float driftBoostTotalTime;
    [ReadOnly] public readonly float firstDriftBoostTimePercent;
    [ReadOnly] public readonly float secondDriftBoostTimePercent;
    [ReadOnly] public readonly float firstDriftBoostBonusPercent;
    [ReadOnly] public readonly float secondDriftBoostBonusPercent;
    [ReadOnly] public readonly float firstDriftBoostDurationPercent;
    [ReadOnly] public readonly float secondDriftBoostDurationPercent;
    [ReadOnly] public readonly float superDriftBoostDurationPercent;
    [ReadOnly] public readonly float driftBoostDuration;
    [ReadOnly] public readonly float vacuumBoostFactor;

    [ReadOnly] public readonly float speed;
    [ReadOnly] public readonly float accel;
    [ReadOnly] public readonly float drift;
    [ReadOnly] public readonly float handle;
    [ReadOnly] public readonly float boost;
    [ReadOnly] public readonly float offRoad;
    [ReadOnly] public readonly float weight;

    [ReadOnly] public AnimationCurve dashCurve;

    [Header("Collisions")]
    [ReadOnly] public float minCollisionTurnTime;
    [ReadOnly] public float maxCollisionTurnTime;

    /// <summary>
    /// PrefabManager.PrefabEntity and its inputConfigGlobal must be set before any kart config is
    /// built. The stat fields are filled first because every derived value below reads them.
    /// </summary>
    public KartInputConfig(KartInputStatus status)
    {
        var input = PrefabManager.PrefabEntity.inputConfigGlobal;

        // A stat of 50 becomes 0.5. The 1–100 Range on KartInputStatus only limits the inspector,
        // so scaled or converted stats outside it pass through unchanged here.
        speed = KartInputStatus.GetStatNormalized(status.speed);
        accel = KartInputStatus.GetStatNormalized(status.acceleration);
        drift = KartInputStatus.GetStatNormalized(status.drift);
        handle = KartInputStatus.GetStatNormalized(status.handling);
        boost = KartInputStatus.GetStatNormalized(status.boost);
        offRoad = KartInputStatus.GetStatNormalized(status.offRoad);
        weight = KartInputStatus.GetStatNormalized(status.weight);

        // Mathf.Lerp clamps its third argument to 0–1. A speed stat of 50 gives the midpoint of
        // minTopSpeed and maxTopSpeed, and any stat above 100 gives maxTopSpeed.
        maxSpeed = Mathf.Lerp(input.minTopSpeed, input.maxTopSpeed, speed);
        maxWrongWaySpeed = input.maxWrongWaySpeed;
        maxReverseSpeed = input.maxReverseSpeed;
        maxDistanceToTrack = input.maxDistanceToTrack;

        accelerationCurve = input.accelerationCurve;
        autoAcceleration = input.autoAcceleration;
        maxAcceleration = Mathf.Lerp(input.minTopAcceleration, input.maxTopAcceleration, accel);
        basicDecelerationFactor = input.basicDecelerationFactor;
        brakeDecelerationFactor = input.brakeDecelerationFactor;

        turningCurve = input.turningCurve;
        maxTurnSpeed = Mathf.Lerp(input.minTurnSpeed, input.maxTurnSpeed, handle);
        reverseTurnSpeedFactor = input.reverseTurnSpeedFactor;
        minSpeedToLossInTurnig = input.minSpeedToLossInTurnig;
        // These handling-dependent turning penalties are read from curves rather than lerped, so
        // their shape over the stat range is set in the global config.
        minTimeTurningToLossSpeed = input.minTimeTurningToLossSpeed.Evaluate(handle);
        maxTimeTurningToLossSpeed = input.maxTimeTurningToLossSpeed.Evaluate(handle);
        skiddingOffset = input.skiddingOffset;
        amountOfSpeedLostByTurning = input.amountOfSpeedLostByTurning.Evaluate(handle);
        // Uses the mean of handling and drift, so handling 0.8 and drift 0.4 evaluate the curve at
        // 0.6.
        driftTurnBonus = input.driftTurnBonus.Evaluate((handle + drift)/2);

        driftMinumumSpeed = input.driftMinumumSpeed;
        driftControlCorrectionFactor = input.driftControlCorrectionFactor;

        gravityMagnitude = input.gravityMagnitude;
        gravityBonusFlying = input.gravityFlyingBonus;
        gravityBonusFlyingCurve = input.gravityFlyingBonusCurve;
        distanceToTrackGravitate = input.distanceToTrackGravitate;
        distanceToTrackAndKart = input.distanceToTrackAndKart;
        stabilizerRayDistance = input.stabilizerRayDistance;
        kartRotationToTrackNormalAmount = input.kartRotationToTrackNormalAmount;

        frozenDecelerationFactor = input.frozenDecelerationFactor;
        bubledDecelerationFactor = input.bubledDecelerationFactor;
        oiledDecelerationFactor = input.oiledDecelerationFactor;
        hookedMaxSpeedFactor = input.hookedMaxSpeedFactor;
        hookingMaxSpeedFactor = input.hookingMaxSpeedFactor;

        groundEffectFactor = input.offRoadModifier.Evaluate(offRoad);
        groundImmunityTime = input.offRoadImmunityTime.Evaluate(offRoad);
        // Linear in weight and not clamped: with a global factor of 2, a weight stat of 0.3 gives
        // 0.6.
        weightInTrackGravityFactor = input.weightInTrackGravityFactor * weight;

        // Drift charge time depends on the drift stat, while the boost bonus and drift boost
        // duration below depend on the boost stat. The tier percentages come straight from the
        // global config for every kart.
        driftBoostTotalTime = input.dritBoostTotalTime.Evaluate(drift);
        firstDriftBoostTimePercent = input.firstDriftTimePercent;
        secondDriftBoostTimePercent = input.secondDriftTimePercent;
        firstDriftBoostBonusPercent = input.firstDriftBoostPercent;
        secondDriftBoostBonusPercent = input.secondDriftBoostPercent;
        firstDriftBoostDurationPercent = input.firstDriftBoostDurationPercent;
        secondDriftBoostDurationPercent = input.secondDriftBoostDurationPercent;
        superDriftBoostDurationPercent = input.superDriftBoostDurationPercent;

        amountOfSpeedLostByDrifting = input.amountOfSpeedLostByDrifting.Evaluate(drift);

        boostBonus = input.boostBonus.Evaluate(boost);
        boostForDriftPercent = input.boostForDriftPercent;
        driftBoostDuration = input.driftBoostDuration.Evaluate(boost);
        vacuumBoostFactor = input.vacuumBoostFactor;

        dashCurve = input.dashCurve;

        minCollisionTurnTime = input.minCollisionTurnTime;
        maxCollisionTurnTime = input.maxCollisionTurnTime;
    }

    /// <summary>
    /// Blends a 0–100 value with a 0–100 factor reduced by weight, maps the result to 0–1 and feeds
    /// it through the curve. For value 50, factor 20 and weight 50 it gives (50·80 + 50·20·0.5) /
    /// 10000 = 0.45. With weight 0 the factor cancels out and the input is simply value / 100.
    /// </summary>
    private float FactorFormula(float value, float factor, float weight, AnimationCurve curve)
    {
        var percent = (value * (100 - factor) + value * factor * ((100 - weight) / 100f)) / 10000f;

        // The clamp keeps the result in 0–1 even if the curve's keys go outside that range.
        return Mathf.Clamp01(curve.Evaluate(percent));
    }
}
