/*
 * Places a builder button at each open end of a track part and turns a press on one into cursor
 * tracking. OnBuildButtonClicked locks the editor, tells the builder which end is being extended,
 * and schedules StartTracking after 0.15 seconds. A release before then cancels tracking, unlocks
 * the editor, and centers the camera on that end unless the part was already current.
 */
using System.Collections.Generic;
using UnityEngine;

class TrackBuilderUI : KartMonoBehaviour {
    const float PRESS_COOLDOWN = .15f;

    public TrackBuilderCursor cursor;
    public GameObject buildButton;

    public TrackPart trackPart;
    public Transform target;
    public bool isInverse;
    public TrackPartWidth width;

    bool isPressed;
    bool wasCurrentBefore;

    void Update() {
        // StartTracking clears isPressed, so this branch runs only for a release within the
        // cooldown.
        if (isPressed && !Input.GetKey(KeyCode.Mouse0)) {
            isPressed = false;

            if (!wasCurrentBefore)
                TrackBuilderBehaviour.Instance.editCamera.CentralizeIn(target.position, target.forward, target.up, true);

            CancelInvoke();
            ScreenRoadEditor.instance.isLocked = false;
        }
    }

    /// <summary>
    /// Entry ends (pivots without a previous part) get flipped, reversed buttons and the part's
    /// start width; exit ends (targets without a next part) use its end width.
    /// </summary>
    internal static List<TrackBuilderUI> CreateBuilderUIsForTrackPart(TrackPart part) {
        var uis = new List<TrackBuilderUI>();

        for (var i = 0; i < part.pivots.Length; i++) {
            if (part.previous[i] == null)
                uis.Add(CreateUIBuilder(part, part.pivots[i], true, part.Entity.width));
        }

        for (var i = 0; i < part.targets.Length; i++) {
            if (part.nexts[i] == null)
                uis.Add(CreateUIBuilder(part, part.targets[i], false, part.Entity.endWidth));
        }

        return uis;
    }

    static TrackBuilderUI CreateUIBuilder(TrackPart part, Transform target, bool inverse, TrackPartWidth width) {
        var prefabBuilder = PrefabManager.PrefabEntity.trackBuilderUI;
        var go = Instantiate(prefabBuilder);
        go.transform.position = target.position;
        // Reversed buttons are turned 180 degrees about the end's local up axis.
        go.transform.rotation = target.rotation * (inverse ? Quaternion.Euler(new Vector3(0, 180, 0)) : Quaternion.identity);

        var trackBuilderUI = go.GetComponent<TrackBuilderUI>();
        trackBuilderUI.trackPart = part;
        trackBuilderUI.target = target;
        trackBuilderUI.isInverse = inverse;
        trackBuilderUI.width = width;

        if (inverse)
            trackBuilderUI.GetComponentInChildren<SpriteRenderer>().flipX = true;

        return trackBuilderUI;
    }

    internal void OnBuildButtonClicked() {
        ScreenRoadEditor.instance.isLocked = true;
        wasCurrentBefore = TrackBuilderBehaviour.Instance.current == trackPart;
        TrackBuilderBehaviour.Instance.OnCursorBuilderStarted(trackPart, target, isInverse, width);
        isPressed = true;
        CancelInvoke();
        // The cooldown separates a quick tap, handled in Update, from a hold that starts the drag.
        Invoke(StartTracking, PRESS_COOLDOWN);
    }

    void StartTracking() {
        isPressed = false;
        TrackBuilderCursor.instance.StartTracking(transform, trackPart, target);
    }
}
