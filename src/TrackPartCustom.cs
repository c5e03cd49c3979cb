/*
 * A custom piece whose children hold start positions, checkpoints and item spots, and which marks
 * its entity as a start line.
 */
using UnityEngine;

internal class TrackPartCustom : TrackPart
{
    internal Transform checkpoints { get; set; }
    internal Transform items { get; set; }

    internal Transform startPositions;

    void Awake()
    {
        SetChildren();   
    }

    /// <summary>
    /// Expects the mesh renderer on child 0, then start positions, checkpoints and items on
    /// children 1 to 3.
    /// </summary>
    internal override void SetChildren()
    {
        int childIndex = 0;
        mesh = transform.GetChild(childIndex++).GetComponent<MeshRenderer>();

        startPositions = transform.GetChild(childIndex++);
        checkpoints = transform.GetChild(childIndex++);
        items = transform.GetChild(childIndex++);

        Entity.isStartline = true;
    }

    /// <summary>
    /// Always returns 1.
    /// </summary>
    internal int SetCheckpoints()
    {
        return 1;
    }
}
