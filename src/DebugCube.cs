/*
 * Spawns a cube primitive with a given position, rotation and scale that destroys itself after a
 * time-to-live. Create stores the lifetime, and Start later uses it to schedule the destruction.
 */
using UnityEngine;

class DebugCube : KartMonoBehaviour
{
    private float ttl = 0.0f;

    internal static DebugCube Create(Vector3 pos, Quaternion rot, Vector3 scale, float ttl)
    {
        GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);
        go.transform.position = pos;
        go.transform.rotation = rot;
        go.transform.localScale = scale;
        // Removing the collider keeps the marker out of physics and raycasts.
        Destroy(go.GetComponent<Collider>());

        DebugCube cube = go.AddComponent<DebugCube>();
        cube.ttl = ttl;

        return cube;
    }

    private void Start()
    {
        Destroy(this.gameObject, ttl);
    }
}
