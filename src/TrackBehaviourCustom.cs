/*
 * Subclass of TrackBehaviour that adds nothing and inherits all of it.
 */
using UnityEngine;

internal class TrackBehaviourCustom : TrackBehaviour {
    
}
