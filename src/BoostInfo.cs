/*
 * Boost settings: duration, auto-accelerate flag, speed and acceleration multipliers.
 */
using UnityEngine;

class BoostInfo : KartMonoBehaviour {

    public float duration;
    public bool autoAccelerate;
    public float speedBoostFactor = 1f;
    public float accelerationBoostFactor = 1f;
}
