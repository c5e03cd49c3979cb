/*
 * Drives one transform and its NGUI widget along a looping 0..1 status. Position, rotation,
 * colour, gradient, alpha and dimensions are each lerped between an in and an out value by their
 * own AnimationCurve. Update advances m_status by m_speed over m_time seconds, and Animate
 * reapplies Interpolate only when the status has moved. With m_selfSize above zero, m_index and
 * m_blocks shift and widen the sampled window, so several tweens can share one cycle in slices.
 * The Get*Key methods work backwards: they turn the current widget or transform value into a
 * status and add it as a key at m_status.
 */
using UnityEngine;

public class MultiTween : MonoBehaviour
{
    public Transform m_transform;
    public UIWidget m_widget;
    [Range(0f, 1f)]
    public float m_status;
    private float m_previous;
    [Range(0f, 1f)]
    public float m_offset;
    public int m_selfSize;
    public int m_index;

    public Color
        m_inColor = Color.white,
        m_outColor = Color.white;
    public AnimationCurve m_curveColor = AnimationCurve.EaseInOut(0, 0, 1, 1);
    public AnimationCurve m_curveAlpha = AnimationCurve.EaseInOut(0, 0, 1, 1);

    public Color
        m_inColorTop = Color.white,
        m_outColorTop = Color.white;
    public AnimationCurve m_curveColorTop = AnimationCurve.EaseInOut(0, 0, 1, 1);
    public AnimationCurve m_curveAlphaTop = AnimationCurve.EaseInOut(0, 0, 1, 1);

    public Color
        m_inColorBot = Color.white,
        m_outColorBot = Color.white;
    public AnimationCurve m_curveColorBot = AnimationCurve.EaseInOut(0, 0, 1, 1);
    public AnimationCurve m_curveAlphaBot = AnimationCurve.EaseInOut(0, 0, 1, 1);
 
    public Vector3
        m_inPos = Vector3.zero,
        m_outPos = Vector3.zero;
    public AnimationCurve m_curvePos = AnimationCurve.EaseInOut(0, 0, 1, 1);

    public Vector3
        m_inRot = Vector3.zero,
        m_outRot = Vector3.zero;
    public AnimationCurve m_curveRot = AnimationCurve.EaseInOut(0, 0, 1, 1);

    public Vector2
        m_inSize = Vector2.one * 128f,
        m_outSize = Vector2.one * 128f;
    public AnimationCurve m_curveSize = AnimationCurve.EaseInOut(0, 0, 1, 1);

    public Vector2
        m_inSizeOffset = new Vector2(-4, 4),
        m_outSizeOffset = new Vector2(4, -4);
    public AnimationCurve m_curveSizeOffset = AnimationCurve.EaseInOut(0, 0, 1, 1);

    public float m_time = 3f;
    public bool m_active = true;
    public int m_blocks = 1;
    [Range(0f, 10f)]
    public float m_speed = 1f;

    /// <summary>
    /// Shifts the status by m_index slices of 1/m_selfSize and wraps once: status 0.9, index 1 and
    /// size 4 give 1.15, wrapped to 0.15. A negative index clamps a result below 0 to 0 instead of
    /// wrapping it.
    /// </summary>
    public float Prev {
        get {
            return m_selfSize > 0 ? Wrap01(m_status + m_index / (float)m_selfSize, m_index < 0) : m_status;
        }
    }
    /// <summary>
    /// End of the window m_blocks slices past Prev, for example 0.15 + 1/4 = 0.4. It is not
    /// wrapped, and without m_selfSize it is Prev + 1.
    /// </summary>
    public float Next {
        get {
            return m_selfSize > 0 ? Prev + (m_blocks / (float)m_selfSize) : Prev + 1;
        }
    }

    /// <summary>
    /// Brings a value back into 0..1 by one step only: 1.3 gives 0.3 and -0.2 gives 0.8, while 2.5
    /// would give 1.5. The flags clamp to the bound instead of wrapping.
    /// </summary>
    public static float Wrap01(float val, bool clamp0 = false, bool clamp1 = false) {
        return val > 1 ? (clamp1 ? 1 : val - 1) : (val < 0 ? (clamp0 ? 0 : val + 1) : val);
    }

    /// <summary>
    /// Unclamped inverse of a lerp: x 2, y 4 and value 5 give 1.5. Equal x and y divide by zero.
    /// </summary>
    public static float InverseUnclampedLerp(float x, float y, float value) {
        return (value - x) / (y - x);
    }

    /// <summary>
    /// Jumps straight to m_offset and applies it at once, bypassing Animate's change check. Nothing
    /// happens when the status is already there.
    /// </summary>
    public void ResetPreview() {
        if (!Mathf.Approximately(m_status, m_offset)) {
            m_status = Wrap01(m_offset);
            Interpolate();
        }
    }

    /// <summary>
    /// Without force, references already assigned in the inspector are kept. The widget is looked
    /// up on m_transform, which need not be this object.
    /// </summary>
    public void GetWidget(bool force = false) {
        if (m_transform == null || force) {
            m_transform = this.transform;
        }
        if (m_widget == null || force) {
            m_widget = m_transform.GetComponent<UIWidget>();
        }
    }

    /// <summary>
    /// Skips every write while the status is unchanged, for example when m_speed is 0.
    /// </summary>
    public void Animate() {
        if (!Mathf.Approximately(m_status, m_previous)) {
            Interpolate();
            m_previous = m_status;
        }
    }

    public static float EvaluateCurve(AnimationCurve curve, float state) {
        return curve.Evaluate(CurveTime(curve, state));
    }

    /// <summary>
    /// Normalises state against the first and last key times, clamped to 0..1, and the curve is
    /// then evaluated at that fraction: keys at 0 and 2 with state 0.5 evaluate time 0.25. The
    /// curve needs at least one key.
    /// </summary>
    public static float CurveTime(AnimationCurve curve, float state) {
        return Mathf.InverseLerp(curve.keys[0].time, curve.keys[curve.keys.Length - 1].time, state);
    }

    /// <summary>
    /// Recovers the status at which a colour lies between inColor and outColor. Gray compares
    /// grayscale brightness and hsv compares HSV triples by distance. Otherwise the RGB vectors are
    /// compared, using only the channel that changes most when widest is set.
    /// </summary>
    public static float SampleStatusFromValue(Color inColor, Color outColor, Color color, bool widest = true, bool gray = false, bool hsv = false) {
        if (gray) {
            return SampleStatusFromValue(inColor.grayscale, outColor.grayscale, color.grayscale);
        } else {
            if (hsv) {
                float h, s, v;
                Color.RGBToHSV(inColor, out h, out s, out v);
                float hh, ss, vv;
                Color.RGBToHSV(outColor, out hh, out ss, out vv);
                float hhh, sss, vvv;
                Color.RGBToHSV(color, out hhh, out sss, out vvv);
                return SampleStatusFromValue(new Vector3(h, s, v), new Vector3(hh, ss, vv), new Vector3(hhh, sss, vvv), false);

            } else {
                return SampleStatusFromValue(inColor.RGBtoVector(), outColor.RGBtoVector(), color.RGBtoVector(), widest);
            }
        }
    }

    public static float SampleStatusFromValue(Vector3 inVector, Vector3 outVector, Vector3 vector, bool widest = false) {
        // Reads only the axis where in and out differ most, with ties going to z: in (0,0,0), out
        // (10,2,0) and value (5,1,0) use x and give 0.5.
        if (widest) {
            if (Mathf.Abs(inVector.x - outVector.x) > Mathf.Abs(inVector.y - outVector.y)) {
                if (Mathf.Abs(inVector.x - outVector.x) > Mathf.Abs(inVector.z - outVector.z)) {
                    return InverseUnclampedLerp(inVector.x, outVector.x, vector.x);
                } else {
                    return InverseUnclampedLerp(inVector.z, outVector.z, vector.z);
                }
            } else {
                if (Mathf.Abs(inVector.y - outVector.y) > Mathf.Abs(inVector.z - outVector.z)) {
                    return InverseUnclampedLerp(inVector.y, outVector.y, vector.y);
                } else {
                    return InverseUnclampedLerp(inVector.z, outVector.z, vector.z);
                }
            }
        } else {
            // Distance mode divides how far vector is from in by the in-to-out distance. The
            // result is never negative, so a point past in on the far side still gives a positive
            // status.
            return InverseUnclampedLerp(0, (inVector - outVector).magnitude, (inVector - vector).magnitude);
        }
    }

    public static float SampleStatusFromValue(Vector2 inVector, Vector2 outVector, Vector2 vector, bool widest = false) {
        if (widest) {
            if (Mathf.Abs(inVector.x - outVector.x) > Mathf.Abs(inVector.y - outVector.y)) {
                return InverseUnclampedLerp(inVector.x, outVector.x, vector.x);
            } else {
                return InverseUnclampedLerp(inVector.y, outVector.y, vector.y);
            }
        } else {
            return InverseUnclampedLerp(0, (inVector - outVector).magnitude, (inVector - vector).magnitude);
        }
    }

    public static float SampleStatusFromValue(float inValue, float outValue, float value) {
        return InverseUnclampedLerp(inValue, outValue, value);
    }

    public void GetAlphaKey() {
        if (m_widget == null) return;
        // Alpha already runs from 0 to 1, so the key value equals the widget's alpha.
        float alpha = SampleStatusFromValue(0f, 1f, m_widget.alpha);
        m_curveAlpha.AddKey(new Keyframe(m_status, alpha));
        m_curveAlpha.Evaluate(0f);
        Console.Log("MultiTween: key " + alpha + " added at " + m_status + " of curve 'Alpha';");
    }

    public void GetColorKey() {
        if (m_widget == null) return;
        float rgb = SampleStatusFromValue(m_inColor, m_outColor, m_widget.color);
        m_curveColor.AddKey(new Keyframe(m_status, rgb));
        m_curveColor.Evaluate(0f);
        Console.Log("MultiTween: key " + rgb + " added at " + m_status + " of curve 'Color';");
    }

    public void GetHSVKey() {
        if (m_widget == null) return;
        float hsv = SampleStatusFromValue(m_inColor, m_outColor, m_widget.color, true, false, true);
        m_curveColor.AddKey(new Keyframe(m_status, hsv));
        m_curveColor.Evaluate(0f);
        Console.Log("MultiTween: key " + hsv + " added at " + m_status + " of curve 'Color';");
    }

    public void GetGrayKey() {
        if (m_widget == null) return;
        float gray = SampleStatusFromValue(m_inColor, m_outColor, m_widget.color, true, true);
        m_curveColor.AddKey(new Keyframe(m_status, gray));
        m_curveColor.Evaluate(0f);
        Console.Log("MultiTween: key " + gray + " added at " + m_status + " of curve 'Color';");
    }

    public void GetPositionKey() {
        if (m_transform == null) return;
        // The Vector3 overload defaults to distance mode, so the key is the fraction of the
        // in-to-out distance covered. GetSizeKey works the same way through the Vector2 overload.
        float distance = SampleStatusFromValue(m_inPos, m_outPos, m_transform.localPosition);
        m_curvePos.AddKey(new Keyframe(m_status, distance));
        m_curvePos.Evaluate(0f);
        Console.Log("MultiTween: key " + distance + " added at " + m_status + " of curve 'Position';");
    }

    public void GetRotationKey() {
        if (m_transform == null) return;
        float angle = SampleStatusFromValue(m_inRot, m_outRot, m_transform.localEulerAngles);
        m_curveRot.AddKey(new Keyframe(m_status, angle));
        m_curveRot.Evaluate(0f);
        Console.Log("MultiTween: key " + angle + " added at " + m_status + " of curve 'Rotation';");
    }

    public void GetSizeKey() {
        if (m_widget == null) return;
        float maxSize = SampleStatusFromValue(m_inSize, m_outSize, m_widget.GetDimensions());
        m_curveSize.AddKey(new Keyframe(m_status, maxSize));
        m_curveSize.Evaluate(0f);
        Console.Log("MultiTween: key " + maxSize + " added at " + m_status + " of curve 'Dimensions';");
    }

    public static void AddKeyToCurve(AnimationCurve curve, float val, float time) {
        curve.AddKey(new Keyframe(time, val));
    }

    public static Vector3 EvaluateCurveVector3(Vector3 inPos, Vector3 outPos, AnimationCurve curve, float status) {
        return Vector3.LerpUnclamped(inPos, outPos, EvaluateCurve(curve, status));
    }

    /// <summary>
    /// Returns how far the position curve moves in x and y between prev and next, which Interpolate
    /// uses as a slice's width and height. Only x and y of the Vector3 ends are kept.
    /// </summary>
    public static Vector2 EvaluateCurveVector2(float prev, float next, Vector3 inPos, Vector3 outPos, AnimationCurve curve, float status) {
        Vector3
            vectorA = EvaluateCurveVector3(inPos, outPos, curve, prev),
            vectorB = EvaluateCurveVector3(inPos, outPos, curve, next);
        return new Vector2(vectorB.x - vectorA.x, vectorB.y - vectorA.y);
    }

    /// <summary>
    /// Takes each sample component only when it is clearly positive, else the standard one:
    /// standard (128,128) and sample (40,-5) give (40,128).
    /// </summary>
    public static Vector2 CombineDimensions(Vector2 standard, Vector2 sample) {
        return new Vector2(
            sample.x < 0 || Mathf.Approximately(sample.x, 0) ? standard.x : sample.x,
            sample.y < 0 || Mathf.Approximately(sample.y, 0) ? standard.y : sample.y
            );
    }

    public void Interpolate() {
        if (!m_active) {
            return;
        }

        // Most curves below are sampled at prev, so m_index offsets them; the dimension curve
        // alone uses m_status directly.
        float prev = Prev;
        float next = Next;

        if (m_transform == null) {
            return;
        }
        m_transform.localPosition = EvaluateCurveVector3(m_inPos, m_outPos, m_curvePos, prev);
        m_transform.localEulerAngles = EvaluateCurveVector3(m_inRot, m_outRot, m_curveRot, prev);

        if (m_widget == null) {
            return;
        }
        m_widget.color = Color.LerpUnclamped(m_inColor, m_outColor, EvaluateCurve(m_curveColor, prev));
        // Gradient colours are built only for sprites and labels, and written only when that
        // widget has applyGradient set. Their alpha comes from the separate top and bottom alpha
        // curves, replacing the lerped colour's own alpha.
        if (m_widget is UISprite || m_widget is UILabel) {
            Color
                colorTop = Color.LerpUnclamped(m_inColorTop, m_outColorTop, EvaluateCurve(m_curveColorTop, prev)),
                colorBot = Color.LerpUnclamped(m_inColorBot, m_outColorBot, EvaluateCurve(m_curveColorBot, prev));
            colorTop.a = EvaluateCurve(m_curveAlphaTop, prev);
            colorBot.a = EvaluateCurve(m_curveAlphaBot, prev);

            if (m_widget is UISprite && ((UISprite)m_widget).applyGradient) {
                UISprite sprite = (UISprite)m_widget;
                sprite.gradientTop = colorTop;
                sprite.gradientBottom = colorBot;
            }
            if (m_widget is UILabel && ((UILabel)m_widget).applyGradient) {
                UILabel label = (UILabel)m_widget;
                label.gradientTop = colorTop;
                label.gradientBottom = colorBot;
            }
        }

        // Set after the colour, so the alpha curve, rather than the alpha lerped between m_inColor
        // and m_outColor, decides the final widget alpha.
        m_widget.alpha = EvaluateCurve(m_curveAlpha, prev);

        // Without slices, the size curve alone sets the dimensions. With slices, any axis where
        // the position curve moves forward between prev and next takes that movement as its size
        // instead.
        if (m_selfSize <= 0) {
            m_widget.SetDimensions(Vector2.LerpUnclamped(
            m_inSize,
            m_outSize,
            EvaluateCurve(m_curveSize, m_status)
            ));
        } else {
            m_widget.SetDimensions(CombineDimensions(Vector2.LerpUnclamped(
                m_inSize,
                m_outSize,
                EvaluateCurve(m_curveSize, m_status)),
                EvaluateCurveVector2(prev, next, m_inPos, m_outPos, m_curvePos, m_status)
            ));
        }


        // The size offset is added on top of whichever dimensions were just set.
        m_widget.SumDimensions(Vector2.LerpUnclamped(
            m_inSizeOffset,
            m_outSizeOffset,
            EvaluateCurve(m_curveSizeOffset, prev)
        ));

        m_widget.SetDirty();
        // Marks the widget changed and, when it sits under a panel, rebuilds that panel's draw
        // calls.
        if (m_widget.panel) m_widget.panel.RebuildAllDrawCalls();
    }



    void Awake() {
        GetWidget();
    }

    /// <summary>
    /// Begins at m_offset with m_previous equal to it, so nothing is applied until the status first
    /// moves.
    /// </summary>
    void Start() {
        m_status = m_offset;
        m_previous = m_offset;
    }

    private void Update() {
        // m_time is seconds per cycle at speed 1: m_time 3 with m_speed 2 completes a cycle every
        // 1.5 seconds.
        m_status += Time.deltaTime * m_speed / m_time;
        m_status = Wrap01(m_status);
        Animate();
    }

    public static AnimationCurve m_curveClipboard;
}
