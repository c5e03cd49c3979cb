/*
 * Holds one capsule collider's axis, center, radius and height.
 */
using UnityEngine;

public class KartBuildColliderInfo
{
    public int      direction;
    public Vector3  center;
    public float    radius;
    public float    height;
}
