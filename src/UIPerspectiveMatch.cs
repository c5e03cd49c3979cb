/*
 * Scales an object so it keeps a constant apparent size in a perspective camera, including in edit
 * mode. Awake falls back to UICamera.mainCamera when no camera is set, and ExecuteNow also runs
 * the AdjustWidth component when one is set.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIPerspectiveMatch : MonoBehaviour
{
	public Camera m_camera;
	public AdjustWidth m_adjustWidth;
	public bool m_executeOnUpdate = false;
	public float m_scale = 1.0f;

	[ContextMenu("Execute Now")]
	public void ExecuteNow()
	{
		if (m_camera != null)
		{
			MatchCamera();
		}
		if(m_adjustWidth != null)
		{
			m_adjustWidth.Adjust();
		}
	}

	private void Awake()
	{
		if (m_camera == null)
		{
			m_camera = UICamera.mainCamera;
		}
		if (m_camera != null)
		{
			MatchCamera();
		}
	}

	private void Update()
	{
		if (m_executeOnUpdate)
		{
			ExecuteNow();
		}
	}

	void MatchCamera()
	{
		float d = Vector3.Distance(transform.position, m_camera.transform.position);
		// Dividing by tan(90 - fov/2) is the same as multiplying by tan(fov/2), which gives half
		// the view height at distance d. For example, fov 60 at distance 10 gives about 5.77.
		float h = d / Mathf.Tan(Mathf.Deg2Rad * (90f - m_camera.fieldOfView / 2f));
		
		transform.localScale = new Vector3(m_scale * h, m_scale * h, m_scale * h);
	}
}
