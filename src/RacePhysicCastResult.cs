/*
 * Holds one ground cast outcome and classifies the hit surface by layer and tag. SetResult resets
 * every flag before classifying. NoResult clears only hitFound, so the other fields keep their
 * previous values. StabilizerController sets isTouching from outside.
 */
using UnityEngine;

class RacePhysicCastResult
{
    internal bool hitFound { get; private set; }
    internal RaycastHit hit { get; private set; }
    internal bool onRaceableObject { get; private set; }
    internal bool onRamp { get; private set; }
    internal bool onOffroad { get; private set; }
    internal bool containsRaceableObjHit { get; private set; }

    internal bool isTouching = false;

    public void NoResult()
    {
        hitFound = false;
    }

    public void SetResult(RaycastHit hit, bool containsRaceableObjHit = false)
    {
        this.hitFound = true;
        this.onRaceableObject = false;
        this.onRamp = false;
        this.onOffroad = false;
        this.isTouching = false;

        this.hit = hit;
        this.containsRaceableObjHit = containsRaceableObjHit;

        // A Ground-layer hit counts as offroad. A RaceableObject-layer hit counts as a ramp only
        // when its collider has the Ramp tag. Any other layer sets no flag.
        if (hit.collider.gameObject.layer == LayerManager.Ground)
        {
            this.onOffroad = true;
        }
        else if (hit.collider.gameObject.layer == LayerManager.RaceableObject)
        {
            this.onRaceableObject = true;

            if (hit.collider.tag == TagManager.Ramp)
            {
                this.onRamp = true;
            }
        }
    }
}
