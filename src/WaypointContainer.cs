/*
 * Per-part entry (pivots) and exit (targets) waypoints, indexed by connection slot.
 */
using UnityEngine;

class WaypointContainer : KartMonoBehaviour
{
    public WaypointGO[] pivots = new WaypointGO[1];

    public WaypointGO[] targets = new WaypointGO[1];
}
