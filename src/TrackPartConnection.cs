/*
 * Holds a connection type and two integers, all set once by the constructor.
 */
using UnityEngine;

internal class TrackPartConnection
{
    internal TrackPartConnectionType type;
    internal int t1;
    internal int t2;

    public TrackPartConnection(TrackPartConnectionType type, int t1, int t2)
    {
        this.type = type;
        this.t1 = t1;
        this.t2 = t2;
    }
}
