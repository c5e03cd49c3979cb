/*
 * Turns this object to face a camera after each frame's updates, using the main camera when none
 * is assigned.
 */
using UnityEngine;

public class LookAtCamera : KartMonoBehaviour
{
	public Camera m_camera;
    
	void Awake()
	{
		if (m_camera == null)
		{
			m_camera = Camera.main;
		}
	}
    // Update is called once per frame
	[ContextMenu("Look at now")]
	void LateUpdate ()
    {
		if (m_camera != null)
		{
	        transform.LookAt(m_camera.transform);
		}
    }
}
