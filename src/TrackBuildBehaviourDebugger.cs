/*
 * Holds inspector-set debug switches in one scene-wide instance and exposes each switch as a
 * static property. Awake registers the instance. Every flag property returns false while no
 * instance exists, so callers can query flags without looking for the debugger first.
 * IsInProgressRange is the exception: it reads the instance directly and needs one to exist.
 */
using UnityEngine;

class TrackBuildBehaviourDebugger : KartMonoBehaviour {
    /// <summary>
    /// Set by Awake, so when several debuggers exist, the one whose Awake ran last is used.
    /// </summary>
    internal static TrackBuildBehaviourDebugger instance;

    [Header("Features")]
    public bool avoidClearPreview;

    [Header("Draws")]
    public bool sceneryOccupation;
    public bool pivotAndTargers;
    public bool waypointsConnections;

    [Header("Walls")]
    public bool showForceWall;
    public bool showForceWallWhenHit;

    [Header("Walls Manager")]
    public bool showWallsNodes;
    public bool showWallsPoints;
    public bool showWallsLinePoints;
    public bool showWallsConnections;
    public bool forceToBuildWalls;


    [Header("Track Progress")]
    public bool enabledProgressRange;
    /// <summary>
    /// Read by IsInProgressRange as an interval that excludes both ends: x is the lower bound and y
    /// the upper.
    /// </summary>
    public Vector2 progressRange;
    public Vector3 progressStartPosition;

    [Header("Kart Builder")]
    public bool onlyDebugKartKit;
    public bool hideKartParts;
    public bool debugKartJump;

    /// <summary>
    /// Each flag property below checks this first, so all of them read false when no debugger is in
    /// the scene.
    /// </summary>
    internal static bool IsValid { get { return instance != null; } }
    internal static bool AvoidClearPreview { get { return IsValid && instance.avoidClearPreview; } }
    internal static bool DebugSceneryOccupation { get { return IsValid && instance.sceneryOccupation; } }
    internal static bool DebugPivotAndTargers { get { return IsValid && instance.pivotAndTargers; } }
	internal static bool WaypointsConnections { get { return IsValid && instance.waypointsConnections; } }
	internal static bool ShowForceWall { get { return IsValid && instance.showForceWall; } }
	internal static bool ShowForceWallWhenHit { get { return IsValid && instance.showForceWallWhenHit; } }
	internal static bool ShowWallsNodes { get { return IsValid && instance.showWallsNodes; } }
	internal static bool ShowWallsPoints { get { return IsValid && instance.showWallsPoints; } }
	internal static bool ShowWallsLinePoints { get { return IsValid && instance.showWallsLinePoints; } }
	internal static bool ShowWallsConnections { get { return IsValid && instance.showWallsConnections; } }
	internal static bool ForceToBuildWalls { get { return IsValid && instance.forceToBuildWalls; } }
    internal static bool ProgressRangeEnabled { get { return IsValid && instance.enabledProgressRange; } }
    internal static bool OnlyDebugKartKit { get { return IsValid && instance.onlyDebugKartKit; } }
    internal static bool HideKartParts { get { return IsValid && instance.hideKartParts; } }
    internal static bool DebugKartJump { get { return IsValid && instance.debugKartJump; } }

    void Awake () {
        instance = this;
    }

    /// <summary>
    /// Both bounds are excluded: with range (0.2, 0.8), 0.2 returns false and 0.5 returns true. The
    /// instance is read without a check, so a debugger must exist, for example as confirmed through
    /// ProgressRangeEnabled.
    /// </summary>
    internal static bool IsInProgressRange(float value) {
        return value > instance.progressRange.x && value < instance.progressRange.y;
    }
}
