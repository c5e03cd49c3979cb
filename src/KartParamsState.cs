/*
 * Snapshot of a kart's position and rotation for one ghost frame; IsEqual compares both with
 * Unity's approximate equality for vectors and quaternions.
 */
using UnityEngine;

public class KartParamsState
{
    public KartParamsState()
    {
        this.currPosition = Vector3.zero;
        this.currRotation = Quaternion.identity;
    }

    public KartParamsState(KartParamsState other)
    {
        this.currPosition =           other.currPosition;
        this.currRotation =           other.currRotation;
    }

    internal Vector3 currPosition;

    internal Quaternion currRotation;

    public bool IsEqual(KartParamsState other)
    {
        return (
            this.currPosition == other.currPosition &&
            this.currRotation == other.currRotation);
    }
}
