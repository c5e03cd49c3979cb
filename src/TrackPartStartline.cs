/*
 * A startline track part that turns three trigger volumes into lap checkpoints and fits their
 * width to the track walls. Start subscribes one handler to all three triggers. The handler finds
 * the kart above the entering collider and reports checkpoint 0, 1 or 2 to TrackBehaviour,
 * depending on which trigger fired. ResetCheckpointSize measures the walls by raycast, so it only
 * works once they exist.
 */
using System;
using UnityEngine;

public class TrackPartStartline : TrackPart
{
    public Transform startPositionSolo;
    public Transform startPositionsStoryRace;

    public CollisionEventsToEvents startCheckpoint;
    public CollisionEventsToEvents firstCheckpoint;
    public CollisionEventsToEvents lastCheckpoint;

    void Start()
    {
        startCheckpoint.OnTriggerEnterEvent += OnCheckpointReached;
        firstCheckpoint.OnTriggerEnterEvent += OnCheckpointReached;
        lastCheckpoint.OnTriggerEnterEvent += OnCheckpointReached;
    }

    /// <summary>
    /// Colliders with no KartBehaviour on themselves or on a parent are ignored.
    /// </summary>
    void OnCheckpointReached(GameObject thisGo, Collider other)
    {
        var kart = other.GetComponentInParent<KartBehaviour>();
        if (kart == null)
            return;

        if (((object)thisGo).Equals(startCheckpoint.gameObject))
            TrackBehaviour.instance.CheckpointRegister(0, kart);
        else if (((object)thisGo).Equals(firstCheckpoint.gameObject))
            TrackBehaviour.instance.CheckpointRegister(1, kart);
        else if (((object)thisGo).Equals(lastCheckpoint.gameObject))
            TrackBehaviour.instance.CheckpointRegister(2, kart);
    }

    internal void ResetCheckpointSize()
    {
        SetCheckpointTransform(startCheckpoint.transform);
        SetCheckpointTransform(firstCheckpoint.transform);
        SetCheckpointTransform(lastCheckpoint.transform);
    }

    /// <summary>
    /// Casts from half a unit up, reaching up to 20 units each way. A missing right wall is logged
    /// and treated as 20 units out, while a missing left wall leaves the checkpoint as it was.
    /// Example: walls at local x 6 and -2 give a middle of 2 and a scale of 8.
    /// </summary>
    void SetCheckpointTransform(Transform check)
    {
        RaycastHit hit;
        Vector3 right;
        Vector3 left;

        Transform parent = check.parent;
        Vector3 pos = parent.TransformPoint(new Vector3(check.localPosition.x, 0.5f, check.localPosition.z));

        if (OnWheelsPhysics.Raycast(pos, check.right, out hit, 20f, LayerManager.WallsMask))
            right = parent.InverseTransformPoint(hit.point);
        else
        {
            Debug.LogError("Right wall not found!");
            right = parent.InverseTransformPoint(pos + check.right * 20f);
        }
        
        if (OnWheelsPhysics.Raycast(pos, -check.right, out hit, 20f, LayerManager.WallsMask))
            left = parent.InverseTransformPoint(hit.point);
        else
            return;
        

        float middle = (right.x + left.x) * 0.5f;
        float scale = (Math.Abs(right.x - middle)) * 2f;

        check.localPosition = new Vector3(middle, check.localPosition.y, check.localPosition.z);
        check.localScale = new Vector3(scale, check.localScale.y, check.localScale.z);

    }
}
