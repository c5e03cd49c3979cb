/*
 * Spins this object about its local X axis at the rate a wheel of radius m_radius would roll at
 * the rigidbody's speed.
 */
using UnityEngine;

public class RotateWithMovement : MonoBehaviour
{
	public Rigidbody m_rigidBody;
	public float m_radius = 15f;

	void Start ()
	{
	}
	
	void FixedUpdate ()
	{
		// Speed over circumference times 360 gives degrees per second: 15 units/s at radius 15
		// gives about 57.
		float rps = ((m_rigidBody.velocity.magnitude * 360.0f) / (m_radius * 2 * Mathf.PI));

		transform.Rotate(rps * Time.fixedDeltaTime, 0, 0, Space.Self);
	}

	void Update()
	{
		
	}
}
