/*
 * Turns the garage car with the finger, as a trackball: a drag turns the object about the axis
 * that lies in the screen plane at right angles to the drag (sideways drags spin it about the
 * vertical, up and down drags tip it), by an angle in proportion to the drag. NGUI sends the drag
 * to this object's collider (OnPress/OnDrag); UpdateRotation, called each frame by the screen,
 * applies it, and after the release the turn runs on and dies down. ResetRotation puts the object
 * back as it was at start.
 */
using UnityEngine;

public class ArcBall : MonoBehaviour
{
	public float m_degreesPerPixel = 0.4f;
	public float m_damping = 4f;

	private Quaternion m_startRotation;
	private bool m_pressed;
	private Vector2 m_pendingDrag;
	private Vector2 m_velocity;

	void Awake()
	{
		m_startRotation = transform.localRotation;
	}

	void OnPress(bool pressed)
	{
		m_pressed = pressed;
		if (pressed)
		{
			m_velocity = Vector2.zero;
			m_pendingDrag = Vector2.zero;
		}
	}

	void OnDrag(Vector2 delta)
	{
		m_pendingDrag += delta;
	}

	public void ResetRotation()
	{
		m_pressed = false;
		m_pendingDrag = Vector2.zero;
		m_velocity = Vector2.zero;
		transform.localRotation = m_startRotation;
	}

	public void UpdateRotation()
	{
		float dt = Time.deltaTime;
		Vector2 drag;

		if (m_pendingDrag != Vector2.zero)
		{
			drag = m_pendingDrag;
			m_pendingDrag = Vector2.zero;
			if (dt > 0f)
			{
				m_velocity = drag / dt;
			}
		}
		else if (!m_pressed && m_velocity.sqrMagnitude > 0.01f)
		{
			m_velocity = Vector2.Lerp(m_velocity, Vector2.zero, Mathf.Clamp01(dt * m_damping));
			drag = m_velocity * dt;
		}
		else
		{
			m_velocity = Vector2.zero;
			return;
		}

		Rotate(drag);
	}

	private void Rotate(Vector2 drag)
	{
		float angle = drag.magnitude * m_degreesPerPixel;
		if (angle <= 0f)
		{
			return;
		}

		Vector3 axis = new Vector3(drag.y, -drag.x, 0f).normalized;
		transform.localRotation = Quaternion.AngleAxis(angle, axis) * transform.localRotation;
	}
}
