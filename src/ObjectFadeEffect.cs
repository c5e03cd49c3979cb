/*
 * Scales a target transform by a curve over time. Init records the target and its scale, Rewind
 * restarts the clock, and each UpdateAnimation call advances the clock and returns true once the
 * duration is reached.
 */
using UnityEngine;

public class ObjectFadeEffect : MonoBehaviour 
{
	public AnimationCurve m_fadeCurve;

    public float m_duration;

    private float m_currAmount;

	private Vector3 m_originalScale;

	private Transform m_target;

	public void Init(Transform target)
	{
		m_target = target;
		m_originalScale = target.localScale;
	}

	public void Rewind()
	{
        m_currAmount = 0.0f;
	}

	public void ResetScale()
	{
		transform.localScale = m_originalScale;
	}

	public bool UpdateAnimation(float dt)
	{
		m_currAmount += dt;
		// The duration is floored at 0.05 to avoid dividing by zero, and the multiplier below is
		// floored at 0.01.
		float value = m_currAmount / Mathf.Max(m_duration, 0.05f);

		float mult = Mathf.Max(m_fadeCurve.Evaluate(value), 0.01f);

		m_target.localScale = m_originalScale * mult;

        return (value >= 1.0f);
	}
}
