/*
 * Checks whether a track part placed at a given world position and rotation keeps its tilted
 * connectors clear of the ground. The reason for a rejection is left in the static message, which
 * is cleared at the start of each call.
 */
using UnityEngine;

internal class TrackPartInfoValidation
{
    internal static string message { get; private set; }
    internal static bool ValidInWorldTransform(TrackPartInfoEntity entity, Vector3 position, Quaternion rotation)
    {
        message = string.Empty;
        // A part without targets is tested as if it had one connector at its origin.
        TrackPartConnector[] targets = (entity.targets.Length == 0) ? new TrackPartConnector[1] { new TrackPartConnector() } : entity.targets;
        foreach (var target in targets)
        {
            Quaternion targetRot = rotation * Quaternion.Euler(target.rotation);
            float dot = Vector3.Dot(Vector3.up, targetRot * Vector3.up);
            // Connectors whose up axis lies within about 26 degrees of world up are skipped. Any
            // other connector fails when its outward direction is not near vertical and its world
            // height is below 6, where the local position is scaled by 5.
            if (dot > 0.9f) continue;
            Vector3 worldConn = position + rotation * target.position * TrackPartOccupation.localOccOffset.x;
            Vector3 upNext = targetRot * Vector3.forward;
            float upDot = Vector3.Dot(Vector3.up, upNext);
            if (upDot < 0.9f && worldConn.y < 6)
            {
                message = "Track is too close to the ground!";
                return false;
            }
        }

        TrackPartConnector[] pivots = (entity.pivots.Length == 0) ? new TrackPartConnector[1] { new TrackPartConnector() } : entity.pivots;
        foreach (var pivot in pivots)
        {
            Quaternion pivotRot = rotation * Quaternion.Euler(pivot.rotation);
            float dot = Vector3.Dot(Vector3.up, pivotRot * Vector3.up);
            if (dot > 0.9f) continue;
            Vector3 worldConn = position + rotation * pivot.position * TrackPartOccupation.localOccOffset.x;
            // Pivots face the other way, so their outward direction is backward.
            Vector3 upNext = pivotRot * -Vector3.forward;
            float upDot = Vector3.Dot(Vector3.up, upNext);
            if (upDot < 0.9f && worldConn.y < 6)
            {
                message = "Track is too close to the ground!";
                return false;
            }
        }

        return true;
    }
}
