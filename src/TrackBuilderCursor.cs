/*
 * Drives the drag cursor used to extend the track. After StartTracking, each frame while the left
 * mouse button is held, it raycasts from the mouse and snaps a cursor to the grid. It then either
 * previews a part there or points the cursor at an open end of another edge part, and draws an
 * animated line from the pivot to the cursor. Releasing the button calls StopTracking, which
 * builds, starts an autoconnect or reports that the cursor is too far. The pivot and cursor are
 * this object's first two children, and the cursor's local distance is capped at 60 units.
 */
using System.Collections.Generic;
using UnityEngine;

class TrackBuilderCursor : KartMonoBehaviour {
    internal const int MAX_TILE_DIST = 12;

    internal static TrackBuilderCursor instance { get; private set; }

    bool enablePreviwes;

    bool isTracking;
    bool isBlocked;
    /// <summary>
    /// Set when the mouse is over an open end of another edge part; it selects autoconnect on
    /// release and the yellow line.
    /// </summary>
    bool isAutoconnect;

    LineRenderer line;
    Transform pivot, cursor;
    float lineOffset;
    /// <summary>
    /// The last previewed tile. It is reset to infinity so that any next tile counts as new.
    /// </summary>
    Vector3 currentTile;
    /// <summary>
    /// Compared with cursor.localPosition.sqrMagnitude, so the limit is a 60-unit distance from
    /// this object without taking a square root.
    /// </summary>
    float builderDistLimitSqr;

    TrackPartConnector2 target;
    TrackPartConnector2 autoconnectTarget;

    void Awake() {
        instance = this;
        line = gameObject.GetComponent<LineRenderer>();
        pivot = transform.GetChild(0);
        cursor = transform.GetChild(1);
        // Hidden until StartTracking shows it, and Update does not run while the object is
        // inactive.
        gameObject.SetActive(false);
        builderDistLimitSqr = 60f * 60f;
    }

    void Update() {
        if (!TrackBuilderBehaviour.IsReady)
            return;

        // Releasing the button ends tracking even when previews are off. StopTracking acts on the
        // build only if tracking had been started.
        if (!Input.GetKey(KeyCode.Mouse0)) {
            StopTracking();
            return;
        }

        if (!enablePreviwes)
            return;

        UpdateCursor();
        AnimateLine();
        UpdateLine();
    }

    /// <summary>
    /// This object takes the given transform's pose, so the pivot child starts at the builder
    /// button. The connector records the part and the end being extended.
    /// </summary>
    internal void StartTracking(Transform transform, TrackPart trackPart, Transform target) {
        ScreenRoadEditor.instance.isLocked = true;

        this.transform.position = transform.position;
        this.transform.rotation = transform.rotation;

        this.target = new TrackPartConnector2(trackPart, target);
        isTracking = true;
        gameObject.SetActive(true);
        enablePreviwes = true;
    }

    internal void StopTracking() {
        enablePreviwes = false;
        ScreenRoadEditor.instance.isLocked = false;

        // Blocked is checked first, so a too-far cursor over an autoconnect target shows the
        // message instead of connecting.
        if (isTracking) {
            if (isBlocked)
                ScreenCommonEditor.instance.SetMessage("Too far to build!", true);
            else if (isAutoconnect)
                TrackAutoconnect.instance.InitializeAutoconnect(target, autoconnectTarget);
            else
                TrackBuilderBehaviour.Instance.MarkReadyToAddTrackParts();
        }

        isTracking = false;
        gameObject.SetActive(false);
    }

    void AnimateLine() {
        if (isBlocked)
            ApplyLine(1.5f, 3f, Color.red);
        else if (isAutoconnect)
            ApplyLine(6f, 1.5f, Color.yellow);
        else
            ApplyLine(3f, 1f, Color.white);
    }

    void ApplyLine(float speed, float width, Color color) {
        // The modulo keeps the offset within (-1, 1), so the texture scroll never grows without
        // bound; a larger speed scrolls faster.
        lineOffset = (lineOffset - Time.deltaTime * speed) % 1f;
        line.startWidth = line.endWidth = width;
        line.material.SetTextureOffset("_MainTex", new Vector2(lineOffset, 0));
        line.material.SetColor("_TintColor", color);
    }

    void UpdateCursor() {
        var screenRay = TrackBuilderBehaviour.Instance.editCamera.camera.ScreenPointToRay(Input.mousePosition);

        // Previews are hidden first and shown again only when neither the part being extended nor
        // an edge part is under the mouse.
        TrackBuilderBehaviour.Instance.SetActivePreviews(false);

        RaycastHit hit;

        if (OnWheelsPhysics.Raycast(screenRay, out hit, float.PositiveInfinity, LayerManager.TrackMask)) {
            var trackPart = hit.collider.GetComponentInParent<TrackPart>();

            if (trackPart != null) {
                // Hovering the part being extended snaps the cursor to that part's own connector.
                if (trackPart.Equals(target.part)) {
                    isAutoconnect = false;
                    UpdateCursorAsStandardBulder(target.connector.position);
                    return;
                }
                // Only placed edge parts count; preview parts are skipped.
                if (trackPart.isEdge && !trackPart.isPreview) {
                    UpdateCursorAsAutoconnect(trackPart, hit.point);
                    return;
                }
            }
        }

        isAutoconnect = false;
        TrackBuilderBehaviour.Instance.SetActivePreviews(true);

        // If the grid is missed too, the cursor keeps its last position.
        if (OnWheelsPhysics.Raycast(screenRay, out hit, float.PositiveInfinity, LayerManager.GridMask)) {
            UpdateCursorAsStandardBulder(hit.point);
        }
    }

    void UpdateCursorAsAutoconnect(TrackPart part, Vector3 hitPoint) {
        isAutoconnect = true;
        var pivots = new List<Transform>();

        // Open ends are pivots with no previous part and targets with no next part; TrackBuilderUI
        // uses the same rule to place builder buttons.
        for (var i = 0; i < part.pivots.Length; i++) {
            if (part.previous[i] == null)
                pivots.Add(part.pivots[i]);
        }

        for (var i = 0; i < part.targets.Length; i++) {
            if (part.nexts[i] == null)
                pivots.Add(part.targets[i]);
        }

        // get closest
        var closesDist = float.PositiveInfinity;
        Transform closestPivot = null;

        for (var u = 0; u < pivots.Count; u++) {
            var dist = (hitPoint - pivots[u].position).sqrMagnitude;

            if (dist < closesDist) {
                closesDist = dist;
                closestPivot = pivots[u];
            }
        }

        autoconnectTarget = new TrackPartConnector2(part, closestPivot);
        cursor.position = closestPivot.position;
        cursor.SnapToGrid();
        // The 0.3 lift along the end's up axis is applied after snapping, so the snap does not
        // change it.
        cursor.position = cursor.position + closestPivot.up * 0.3f;
        isBlocked = cursor.localPosition.sqrMagnitude > builderDistLimitSqr;
        // Autoconnect shows no part preview.
        ClearPreview();
    }

    // Clears the preview and forgets its tile, so the next tile is previewed again
    void ClearPreview() {
        TrackBuilderBehaviour.Instance.ClearPreview();
        currentTile = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
    }

    void UpdateCursorAsStandardBulder(Vector3 hitPoint) {
        cursor.position = hitPoint;
        cursor.SnapToGrid();

        // The preview is rebuilt only when the tile changes by a squared distance above 0.2 from
        // currentTile.
        var tile = cursor.position.InGridNormalize();

        isBlocked = cursor.localPosition.sqrMagnitude > builderDistLimitSqr;

        if (isBlocked)
            ClearPreview();
        else if ((tile - currentTile).sqrMagnitude > .2f) {
            // Passes the snapped position, the pivot's forward direction and the offset from the
            // pivot to the cursor.
            TrackBuilderBehaviour.Instance
                .SetPreviewForPosition(cursor.position, pivot.transform.forward,
                                      cursor.position - pivot.transform.position);
            currentTile = tile;
        }

        // The lift and rotation come after the preview call, so the preview uses the unlifted
        // snapped position.
        cursor.position = cursor.position + cursor.up * 0.3f;
        cursor.rotation = pivot.rotation;
    }

    void UpdateLine() {
        Vector3[] lineArray = new Vector3[2];
        // Both ends of the line are raised half a unit along the pivot's up axis.
        lineArray[0] = pivot.position + pivot.up * .5f;
        lineArray[1] = cursor.position + pivot.up * .5f;
        line.SetPositions(lineArray);
    }
}
