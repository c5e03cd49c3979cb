/*
 * Holds a reference to a track tiles object and defines no methods of its own.
 */
using UnityEngine;

class TrackPartExplorer : KartMonoBehaviour
{
    
    public GameObject trackTiles;
  
}
