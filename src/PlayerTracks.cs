/*
 * Holds a list of track entities, empty after construction.
 */
using System.Collections.Generic;

class PlayerTracks
{
    public List<TrackEntity> tracks;
    public PlayerTracks()
    {
        tracks = new List<TrackEntity>();
    }
}
