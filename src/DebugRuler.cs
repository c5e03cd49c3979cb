/*
 * Each frame measures the vector, direction, distance and squared distance from its own transform
 * to a target transform, skipping frames where either end is missing.
 */
using UnityEngine;

class DebugRuler : KartMonoBehaviour
{

    public Transform from;
    public Transform to;

    [ReadOnly] public Vector3 diffrence;
    [ReadOnly] public Vector3 direction;
    [ReadOnly] public float distance;
    [ReadOnly] public float srqmanetude;

    private void Awake()
    {
        // Replaces any inspector-assigned origin.
        from = transform;  
    }
    void Update ()
    {

        if (from == null || to == null)
        {
            return;
        }
        diffrence = (to.position - from.position);

        direction = diffrence.normalized;
        distance = Vector3.Distance(to.position, from.position);

        srqmanetude = diffrence.sqrMagnitude;
    }
}
