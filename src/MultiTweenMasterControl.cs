/*
 * Sets the m_speed of every listed MultiTween from a curve evaluated over its own status, which
 * advances once every m_time seconds. Play restarts from 0 with the curve in use. Update advances
 * the status through Animate and pushes the resulting speed whenever the status changes. Without
 * looping, the status stops at its end, the last speed is pushed and the controller deactivates,
 * after which SetSpeed does nothing.
 */
using UnityEngine;

public class MultiTweenMasterControl : MonoBehaviour
{

    [Range(0f, 1f)]
    public float m_status;
    public float m_previous;
    public MultiTween[] m_multitweens;
    public bool m_active = true, m_useCurve = true, m_loop = true;
    /// <summary>
    /// The default curve is flat at 1, which keeps the speed at 1.
    /// </summary>
    public AnimationCurve m_curve = AnimationCurve.Linear(0, 1, 1, 1);
    public float m_time = 5;

    [Range(0f, 10f)]
    public float m_speed = 1f;

    public float speed {
        get { return m_speed; }
        set {
            m_speed = value;
            SetSpeed();
        }
    }

    [ContextMenu("Collect MultiTween children")]
    public void CollectChildren() {
        m_multitweens = GetComponentsInChildren<MultiTween>(true);
    }

    public void Play(bool loop) {
        m_status = 0;
        m_previous = 0;
        m_active = true;
        m_loop = loop;
        m_useCurve = true;
    }

    public void SetSpeed() {

        if (!m_active) {
            return;
        }

        if (m_multitweens == null) {
            return;
        }
        for (int i = 0; i < m_multitweens.Length; i++) {
            if (m_multitweens[i] == null) {
                continue;
            }
            m_multitweens[i].m_speed = m_speed;
        }
    }

    public void EvaluateCurve() {
        m_speed = MultiTween.EvaluateCurve(m_curve, m_status);
    }

    public void Animate() {
        m_status += Time.deltaTime / m_time;
        if (m_loop) {
            m_status = MultiTween.Wrap01(m_status);
        } else {
            m_status = Mathf.Clamp01(m_status);
            // && binds before ||, so the end is 1 when m_time is positive and 0 when it is
            // negative.
            if (m_time > 0 && m_status == 1 || m_time < 0 && m_status == 0) {
                EvaluateCurve();
                SetSpeed();
                m_active = false;
            }
        }
        EvaluateCurve();
    }

    private void Update() {
        if (m_active) {
            if (m_useCurve) {
                Animate();
            }
            if (!Mathf.Approximately(m_status, m_previous)) {

                m_previous = m_status;
                SetSpeed();
            }
        }
    }
}
