/*
 * Stores global visual tuning values for karts as a ScriptableObject asset: visual offsets, drift
 * angles, body motion and roll, ghost, shadow and hit animation settings. It holds data only, and
 * initializers set the defaults a new asset starts with.
 */
using UnityEngine;

[System.Serializable]
public class KartVisualConfigGlobal : ScriptableObject
{
    [Header("Offsets")]
    public float VisualYOffset;
    public AnimationCurve BodyEngineEffectSpeedFactor;
    public AnimationCurve GhostLODCurve;

    [Header("Drift")]
    public float DriftAngleMin = 25f;
    public float DriftAngleMax = 45f;
    public float WheelYOffset = -0.035f;

    [Header("Body")]
    public float BodyMovY = 0.01f;
    public float BodyMovSpeed = 0.35f;
    public float BodyRotMax = 3f;
    public float BodyRotSpeed = 15f;

    [Header("Body Roll")]
    public float BodyRollEffectMaxXAngle = 10f;
    public float BodyRollEffectMaxZAngle = 15f;
    public float BodyRollEffectSpeedMin = 45f;
    public float BodyRollEffectSpeedMax = 90f;
    public float BodyRollSpeedDeltaMin = 0.005f;
    public float BodyRollSpeedDeltaMax = 0.005f;


    [Header("Ghost")]
    public float GhostLod = 2f;
    /// <summary>
    /// Ghost transparency and shadow intensity are the only fields limited to 0 to 1 in the
    /// Inspector.
    /// </summary>
    [Range(0f, 1f)]
    public float GhostTransparenceMin = 0.1f;

    [Header("Shadow")]
    [Range(0f, 1f)]
    public float ShadowIntensityMax = 0.75f;
    public float ShadowDistanceMax = 1f;

    [Header("Hit")]
    public AnimationCurve HitAnimationCurve;
    /// <summary>
    /// The hit rotation and the three hit durations have no initializer and start at 0.
    /// </summary>
    public float HitRotationAmount;
    public float HitAnimationDurationLight;
    public float HitAnimationDurationMedium;
    public float HitAnimationDurationHard;
}
