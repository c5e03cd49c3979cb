/*
 * Holds a kart's seven stats on a 1–100 scale as a ScriptableObject. Each helper builds a fresh
 * instance through CreateInstance: scaled, copied, all-minimum, all-maximum, or converted from a
 * KartStatsBase. KartInputConfig reads these values through GetStatNormalized.
 */
using UnityEngine;

[System.Serializable]
public class KartInputStatus : ScriptableObject
{
    [Range(1, 100)] public float speed;
    [Range(1, 100)] public float acceleration;
    [Range(1, 100)] public float handling;
    [Range(1, 100)] public float drift;
    [Range(1, 100)] public float boost;
    [Range(1, 100)] public float offRoad;
    [Range(1, 100)] public float weight;

    /// <summary>
    /// Multiplies every stat by f into a new object and leaves the input unchanged. Results are not
    /// clamped to 1–100, so a factor of 1.5 turns 80 into 120.
    /// </summary>
    public static KartInputStatus operator *(KartInputStatus input, float f)
    {
        KartInputStatus result = CreateInstance<KartInputStatus>();
        result.speed = input.speed * f;
        result.acceleration = input.acceleration * f;
        result.handling = input.handling * f;
        result.drift = input.drift * f;
        result.boost = input.boost * f;
        result.offRoad = input.offRoad * f;
        result.weight = input.weight * f;

        return result;
    }

    /// <summary>
    /// A field-by-field duplicate, so later edits to the copy don't change this object.
    /// </summary>
    public KartInputStatus Copy()
    {
        KartInputStatus result = CreateInstance<KartInputStatus>();
        result.speed = speed;
        result.acceleration = acceleration;
        result.handling = handling;
        result.drift = drift;
        result.boost = boost;
        result.offRoad = offRoad;
        result.weight = weight;

        return result;
    }

    public static KartInputStatus GetMinStats()
    {
        KartInputStatus result = CreateInstance<KartInputStatus>();
        result.speed = 1;
        result.acceleration = 1;
        result.handling = 1;
        result.drift = 1;
        result.boost = 1;
        result.offRoad = 1;
        result.weight = 1;

        return result;
    }

    public static KartInputStatus GetMaxStats()
    {
        KartInputStatus result = CreateInstance<KartInputStatus>();
        result.speed = 100;
        result.acceleration = 100;
        result.handling = 100;
        result.drift = 100;
        result.boost = 100;
        result.offRoad = 100;
        result.weight = 100;

        return result;
    }

    /// <summary>
    /// Maps the 1–100 scale to 0.01–1 by dividing by 100, so 75 becomes 0.75.
    /// </summary>
    public static float GetStatNormalized(float stat)
    {
        return stat * 0.01f;
    }

    /// <summary>
    /// Divides each full stat by ten, so a full stat of 450 becomes 45. The full stats' drifting
    /// and offroad values feed drift and offRoad.
    /// </summary>
    public static KartInputStatus CreateInputStatusFromStats(KartStatsBase stats)
    {
        KartInputStatus result = CreateInstance<KartInputStatus>();

        var kartStats = stats.GetFullStats(false);
        result.speed = kartStats.speed * 0.1f;
        result.acceleration = kartStats.acceleration * 0.1f;
        result.handling = kartStats.handling * 0.1f;
        result.drift = kartStats.drifting * 0.1f;
        result.boost = kartStats.boost * 0.1f;
        result.offRoad = kartStats.offroad * 0.1f;
        result.weight = kartStats.weight * 0.1f;

        return result;
    }
}
