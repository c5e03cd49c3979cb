/*
 * Lets a branching piece choose which of several pivots or targets to build from, based on the
 * collider that was hit.
 */
using UnityEngine;

internal class TrackPartBifurcation : TrackPart
{
    internal override Transform BuildPoint(GameObject goColHit, bool isInverse)
    {
        // The hit object's sibling position selects the connector, e.g. the second sibling gives
        // targets[1]. A missing hit gives 0, and an out-of-range index falls back to the first
        // connector.
        int index = (goColHit) ? goColHit.transform.GetSiblingIndex() : 0;

        if (isInverse)
        {
            if (index >= pivots.Length)
                return pivot;
            return pivots[index];
        }

        if (index >= targets.Length)
            return target;
        return targets[index];
    }

    [ContextMenu("Invert")]
    internal override void Invert()
    {
        base.Invert();
    }
}
