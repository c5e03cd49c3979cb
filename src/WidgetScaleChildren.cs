/*
 * Keeps a Transform's local scale in proportion to a watched NGUI widget's size, measured against
 * a stored reference size. Start and OnEnable run a first pass through FirstScale, and Update runs
 * DoScale every frame. Both check for missing references and a zero reference axis before
 * ApplyScale does the work. ApplyScale clamps the current size, divides it by the reference size
 * (or the other way round), and writes the result onto the axes the mode selects, leaving the
 * target's z scale as it was. A separate path works out a size for a widget on the target from its
 * stored size and a given scale. That path shares the previous width and height fields with
 * DoScale's change check.
 */
using UnityEngine;

/// <summary>
/// This could could have been modified for full
/// 3D support, but by keeping the script 1:1 we
/// don't break backwards compatibility in which
/// we would have had to add a Z field
/// </summary>
[ExecuteInEditMode]
public class WidgetScaleChildren : MonoBehaviour {

    #region proporties
    //========================================
    // Public
    //========================================

    /// <summary>
    /// This is the widget we are gonna look at
    /// </summary>
    public UIWidget m_widget = null;

    /// <summary>
    /// This is the image that we gonna scale
    /// </summary>
    public Transform m_target;

    // Widget found on the target, if there is one
    public UIWidget m_targetWidget = null;

    /// <summary>
    /// This defines the mode in which we would apply the scaling
    /// </summary>
    public WidgetScaleChildrenMode m_mode;

    // Original widget dimensions that are given to the script on start
    // From thi point on the widget and their sibilings can sort itself using
    // code instead of manually on top of eachother
    public Vector2 m_originalWidgetDimensions = Vector2.zero;

    // The size of the widget on the target
    public Vector2 m_targetWidgetSize = Vector2.zero;

    // If enabled, there is a minimum width and height to use for the widget
    public bool m_useMinDimensions = false;

    /// <summary>
    /// Only positive components take effect, so a zero on one axis leaves that axis unclamped even
    /// when m_useMinDimensions is on.
    /// </summary>
    public Vector2 m_minWidgetDimensions = Vector2.zero;


    // If enabled, there is a maximum width and height to use for the widget
    public bool m_useMaxDimensions = false;

    /// <summary>
    /// As with the minimum, a zero component leaves that axis without an upper clamp.
    /// </summary>
    public Vector2 m_maxWidgetDimensions = Vector2.zero;

    /// <summary>
    /// Serialized copy of the target's local scale after the last ApplyScale, so it can be read in
    /// the inspector.
    /// </summary>
    [ReadOnly]
    [SerializeField]
    private Vector2 m_targetScale = Vector2.zero;

    /// <summary>
    /// Clamped widget size that the last ApplyScale divided by the reference size.
    /// </summary>
    [ReadOnly]
    [SerializeField]
    private Vector2 m_result = Vector2.zero;

    /// <summary>
    /// When set, the ratio is reference over current, so the target shrinks as the widget grows: a
    /// reference width of 200 and a width of 400 give 0.5 instead of 2.
    /// </summary>
    public bool m_inverse = false;


    public bool m_applyReversedHeight;
    public bool m_applyReversedWidth;

    /// <summary>
    /// Last width and height written by ApplyReverseDimensions. DoScale also compares the watched
    /// widget's size against these values to decide whether to rescale.
    /// </summary>
    private float m_previousHeight;
    private float m_previousWidth;


    /// <summary>
    /// The word before "To" names the widget axis that drives the ratio, and the word after names
    /// the target axis it is written to. Full maps each axis to itself.
    /// </summary>
    public enum WidgetScaleChildrenMode {

        Full,

        HorizontalToBoth,
        HorizontalToX,
        HorizontalToY,

        VerticalToBoth,
        VerticalToX,
        VerticalToY
    }


    /// <summary>
    /// This is simple helper for quick access to check if there is a UIWidget on target, since the target isn't always meant to be a UIWidget as well
    /// </summary>
    public UIWidget TargetWidget {

        get {

            // Looked up on every access and cached in m_targetWidget, so that field is only
            // current after this property has been read.
            m_targetWidget = this.m_target.GetComponent<UIWidget> ();

            if (m_targetWidget != null) {

                // The size is only filled in while it is zero or less, so the first positive size
                // read sticks and later resizes of the target widget are not picked up here.
                if (m_targetWidgetSize.x <= 0)
                    m_targetWidgetSize.x = m_targetWidget.width;

                if (m_targetWidgetSize.y <= 0)
                    m_targetWidgetSize.y = m_targetWidget.height;
            }

            return m_targetWidget;


        }
    }
    #endregion proporties

    /// <summary>
    /// This solves an issue where we accept anything from both directions
    /// if we are in 1 direction and a value is zero, then we are not
    /// </summary>
    /// <param name="v">Target value to check</param>
    /// <param name="mode">Current mode of the script that we use to compare them</param>
    private static bool ValidVector(Vector2 v, WidgetScaleChildrenMode mode) {

        // Check Horizontal
        WidgetScaleChildrenMode[] horizontal = new WidgetScaleChildrenMode[] {
            WidgetScaleChildrenMode.Full,
            WidgetScaleChildrenMode.HorizontalToBoth,
            WidgetScaleChildrenMode.HorizontalToX,
            WidgetScaleChildrenMode.HorizontalToY
        };

        // Full is in both lists, so it needs both axes to be nonzero, while the other modes only
        // check the axis that drives them: VerticalToY with (0, 100) is valid, but HorizontalToX
        // with the same vector is not.
        foreach (WidgetScaleChildrenMode ws in horizontal) {

            if (mode == ws && Mathf.Approximately (v.x, 0)) {
                return false;
            }
        }


        // Check Vertical
        WidgetScaleChildrenMode[] vertical = new WidgetScaleChildrenMode[] {
            WidgetScaleChildrenMode.Full,
            WidgetScaleChildrenMode.VerticalToBoth,
            WidgetScaleChildrenMode.VerticalToX,
            WidgetScaleChildrenMode.VerticalToY
        };

        foreach (WidgetScaleChildrenMode ws in vertical) {

            if (mode == ws && Mathf.Approximately (v.y, 0)) {
                return false;
            }
        }

        return true;

    }

    /// <summary>
    /// Should we find the desired scaling, we get the opposite direction
    /// on the target. This can be used to divide the raw atlas resolution into
    /// the desired image size.
    /// 
    /// Not used to find the dimensions for this FSI
    /// </summary>
    /// <returns>The reverse dimensions.</returns>
    /// <param name="appliedScale">Applied scale.</param>
    public Vector2 GetReverseDimensions(Vector3 appliedScale){
        return GetReverseDimensions(appliedScale, m_targetWidgetSize);
    }

    /// <summary>
    /// Divides each positive size component by the matching scale and rounds to whole units, so a
    /// size of 300 at a scale of 1.5 gives 200. An axis whose size is zero or less, or whose scale
    /// is negative, keeps the size unchanged.
    /// </summary>
    public static Vector2 GetReverseDimensions(Vector3 appliedScale, Vector2 widgetSize){
        Vector2 adjustedScale = new Vector2(widgetSize.x, widgetSize.y);

        if (widgetSize.x > 0 && appliedScale.x >= 0) {
            adjustedScale.x = Mathf.RoundToInt((widgetSize.x / appliedScale.x));
        }

        if (widgetSize.y > 0 && appliedScale.y >= 0) {
            adjustedScale.y = Mathf.RoundToInt((widgetSize.y / appliedScale.y));
        }

        return adjustedScale;
    }

    private void ApplyReverseDimensions(Vector3 appliedScale){

        if (!m_applyReversedHeight && !m_applyReversedWidth) {
            return;
        }

        // Reading TargetWidget also fills m_targetWidgetSize, which the next steps read.
        if(TargetWidget == null){
            return;
        }

        bool	hasChanged = false;
        Vector2 adjustedScale = GetReverseDimensions (appliedScale, m_targetWidgetSize);

        if (m_applyReversedWidth) {
            adjustedScale.x = m_targetWidgetSize.x;
        }

        if (m_applyReversedHeight) {
            adjustedScale.y = m_targetWidgetSize.y;
        }

        // Each value is compared with what was last written, so the widget is only resized, and
        // the panel only rebuilt, when a dimension actually changes.
        if (adjustedScale.x != m_previousWidth) {

            m_targetWidget.width = Mathf.RoundToInt (adjustedScale.x);
            m_previousWidth = m_targetWidget.width;
            hasChanged = true;
        }

        if (adjustedScale.y != m_previousHeight) {

            m_targetWidget.height = Mathf.RoundToInt (adjustedScale.y);
            m_previousHeight = m_targetWidget.height;
            hasChanged = true;
        }

        // Rebuilding the panel's draw calls makes the new size show, and it happens once even when
        // both axes changed.
        if (hasChanged && m_targetWidget.panel != null) {
            m_targetWidget.panel.RebuildAllDrawCalls ();
        }
    }

    /// <summary>
    /// When we start, there could be a need for instantly adjusting the size
    /// of the target widget. To prevent division with 0, we're gonna discard
    /// incompatible vectors on the widget we are attached to
    /// </summary>
    private void FirstScale() {

        // Check for invalid setups
        if (m_widget == null) {
            return;
        }

        if (m_target == null) {
            return;
        }

        // Checked before ApplyScale because that method divides by these dimensions.
        if (!ValidVector (this.m_originalWidgetDimensions, this.m_mode)) { // This will only happen if 0
            return;
        }

        ApplyScale ();
    }

    /// <summary>
    /// This is the processing call where we continually
    /// apply the scale based on the resize
    /// </summary>
    private void DoScale() {
        // Check for invalid setups
        if (m_widget == null) {
            return;
        }

        if (m_target == null) {
            return;
        }

        if (!ValidVector (this.m_originalWidgetDimensions, this.m_mode)) { // This will only happen if 0
            return;
        }

        // Skips the work when the watched widget still has the width and height held in the
        // previous fields.
        if (this.m_widget.height == m_previousHeight && this.m_widget.width == m_previousWidth) {
            return;
        }

        ApplyScale ();
    }

    private void ApplyScale(){

        // Setup the base variables
        Vector2 InWidgetDimensions = new Vector2 ((float)this.m_widget.width, (float)this.m_widget.height);

        // Setup the min
        if (m_useMinDimensions) {
            // A minimum of 250 on a widget 200 wide raises the width used to 250. Only the value
            // the ratio is computed from changes; the widget itself is not resized.
            if ((m_minWidgetDimensions.x > 0) && m_minWidgetDimensions.x >= InWidgetDimensions.x)
                InWidgetDimensions.x = m_minWidgetDimensions.x;

            if ((m_minWidgetDimensions.y > 0) && m_minWidgetDimensions.y >= InWidgetDimensions.y)
                InWidgetDimensions.y = m_minWidgetDimensions.y;
        }

        // Setup the max
        if (m_useMaxDimensions) {
            if ((m_maxWidgetDimensions.x > 0) && m_maxWidgetDimensions.x <= InWidgetDimensions.x)
                InWidgetDimensions.x = m_maxWidgetDimensions.x;

            if ((m_maxWidgetDimensions.y > 0) && m_maxWidgetDimensions.y <= InWidgetDimensions.y)
                InWidgetDimensions.y = m_maxWidgetDimensions.y;
        }

        // Find scale inversed
        Vector2 Scale;

        // Worked case: a reference of (200, 100) and a clamped size of (300, 100) give (1.5, 1),
        // or about (0.667, 1) with m_inverse.
        if (m_inverse) {

            Scale = new Vector2 (this.m_originalWidgetDimensions.x / InWidgetDimensions.x,
                this.m_originalWidgetDimensions.y / InWidgetDimensions.y);
        }

        else {

            Scale = new Vector2 (InWidgetDimensions.x / this.m_originalWidgetDimensions.x,
                InWidgetDimensions.y / this.m_originalWidgetDimensions.y);
        }

        this.m_result = InWidgetDimensions;

        // Setup the new local scaling
        Vector3 localScale = m_target.localScale;

        // HorizontalToBoth with that (1.5, 1) writes (1.5, 1.5, z), keeping the target's aspect.
        // Axes the mode does not name keep their current scale, so a quotient on an axis the mode
        // does not use is never applied.
        switch (this.m_mode) {

        case WidgetScaleChildrenMode.HorizontalToX:
            localScale = new Vector3 (Scale.x, m_target.localScale.y, m_target.localScale.z);
            break;

        case WidgetScaleChildrenMode.VerticalToX:
            localScale = new Vector3 (Scale.y, m_target.localScale.y, m_target.localScale.z);
            break;

        case WidgetScaleChildrenMode.HorizontalToY:
            localScale = new Vector3 (m_target.localScale.x, Scale.x, m_target.localScale.z);
            break;

        case WidgetScaleChildrenMode.VerticalToY:
            localScale = new Vector3 (m_target.localScale.x, Scale.y, m_target.localScale.z);
            break;

        case WidgetScaleChildrenMode.Full:
            localScale = new Vector3 (Scale.x, Scale.y, m_target.localScale.z);
            break;

        case WidgetScaleChildrenMode.HorizontalToBoth:
            localScale = new Vector3 (Scale.x, Scale.x, m_target.localScale.z);
            break;

        case WidgetScaleChildrenMode.VerticalToBoth:
            localScale = new Vector3 (Scale.y, Scale.y, m_target.localScale.z);
            break;
        }

        m_target.localScale = localScale;
        this.m_targetScale = m_target.localScale;
    }

    /// <summary>
    /// Return the current dimensions of widget
    /// </summary>
    /// <returns>The dimensions.</returns>
    /// <param name="widget">Widget.</param>
    public static Vector2 Sample(UIWidget widget) {
        // Reads width and height as floats, the same pair ApplyScale starts from.
        return new Vector2 ((float)widget.width, (float)widget.height);
    }

    /// <summary>
    /// This is the initial setup, ex for the logo, a widgetscaler which has the logo.cs
    /// As target gives us the original size of the logo
    /// </summary>
    private void Start() {

        // Automatically handle assignment
        if (m_widget == null) {

            // The reference size is taken from the widget only when the widget is found
            // automatically. An assigned widget keeps the reference set in the inspector.
            this.m_widget = this.gameObject.GetComponent<UIWidget> ();
            this.m_originalWidgetDimensions = this.m_widget.localSize;
        }

        // Unity calls OnEnable before the first Start, so on the first enable the OnEnable pass
        // returns early if m_widget was unassigned, and this call does the first scale.
        this.FirstScale ();
    }

    // Unity
    private void OnEnable() {
        this.FirstScale ();
    }

    // Unity
    private void Update() {
        // With ExecuteInEditMode this also runs in the editor, so changes to the widget's size
        // rescale the target without entering play mode.
        this.DoScale ();
    }
}
