/*
 * A curve track part that can be mirrored into a left-hand version by flipping its mesh scale and
 * swapping in alternative collider meshes. It can also be turned round by rotating it 180 degrees
 * and swapping its first target and pivot.
 */
using UnityEngine;

class TrackPartMirrorable : TrackPartCurve
{
    internal override void SetAsLeft()
    {
        isLeft = true;

        if (!Application.isPlaying)
            SetChildren();

        mesh.transform.localScale = Vector3.Scale(mesh.transform.localScale, new Vector3(1f, -1f, 1f));

        MeshCollider[] cols = colliders.GetComponentsInChildren<MeshCollider>();
        // Child collider i receives alternative mesh i.
        for (int i = 0; i < alternativeCollider.Length; i++)
            cols[i].sharedMesh = alternativeCollider[i];
    }

    [ContextMenu("Invert")]
    internal override void Invert()
    {
        transform.rotation = transform.rotation * Quaternion.Euler(0, 180, 0);
        Transform tempTarget = target;
        targets[0] = pivot;
        pivots[0] = tempTarget;

        pivot.localRotation = pivot.localRotation * Quaternion.Euler(0, 180, 0);
        target.localRotation = target.localRotation * Quaternion.Euler(0, 180, 0);
        if (Application.isEditor)
        {
            pivot.name = "pivot";
            target.name = "target";
        }
    }
}
