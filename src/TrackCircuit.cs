/*
 * Builds a centre WaypointCircuit from the given transform, track parts and circuit flag when
 * constructed, and Draw returns early if no circuit exists.
 */
using UnityEngine;

internal class TrackCircuit {

    public WaypointCircuit centerCircuit;

    internal TrackCircuit(Transform transform, TrackPart[] parts, bool isCircuit) {
        this.centerCircuit = new WaypointCircuit();
        this.centerCircuit.CreateCircuit(transform, parts, isCircuit);
    }

    internal void Draw(bool selected) {
        if (this.centerCircuit == null) {
            return ;
        }
    }
    
}
