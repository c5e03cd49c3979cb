/*
 * A curve piece that can be mirrored to turn the other way.
 */
using UnityEngine;

internal class TrackPartCurve : TrackPart
{
    protected internal bool isLeft { get; protected set; }

    public Mesh[] alternativeCollider = new Mesh[0];

    /// <summary>
    /// Moves the mesh root and the collider root onto the target, turned 180 degrees about Y. In
    /// the editor, child references are refreshed first.
    /// </summary>
    internal virtual void SetAsLeft()
    {
        isLeft = true;

        Quaternion rotation = target.rotation * Quaternion.Euler(0, 180, 0);

        if (Application.isEditor)
            SetChildren();

        mesh.transform.parent.position = target.position;
        mesh.transform.parent.rotation = rotation;

        colliders.position = target.position;
        colliders.rotation = rotation;
    }
}
