/*
 * Holds connector data: TrackPartConnector serializes a local position and Euler rotation, while
 * TrackPartConnector2 binds a live connector Transform to its part, its pivot or target index, and
 * a width.
 */
using UnityEngine;

[System.Serializable]
public class TrackPartConnector
{
    public Vector3 position;
    public Vector3 rotation;
}

//Connector combining TrackPart
internal class TrackPartConnector2
{
    internal readonly TrackPart part;
    internal readonly Transform connector;
    internal readonly TrackPartWidth width;
    internal readonly bool isPivot;
    internal readonly int connIndex;

    public TrackPartConnector2(TrackPart part, Transform connector)
    {
        this.part = part;
        this.connector = connector;
        // The pivot lookup runs first, and -1 means the connector is not a pivot, so the target
        // list is searched next.
        connIndex = part.GetPivotIndex(connector);
        if (connIndex == -1)
        {
            connIndex = part.GetTargetIndex(connector);
        }
        else
        {
            isPivot = true;
        }
        // Width connectors use endWidth only on their target side; pivots keep the entry width.
        width = part.Entity.isWidthConnector && !isPivot ? part.Entity.endWidth : part.Entity.width;
    }
}
