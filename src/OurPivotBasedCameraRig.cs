/*
 * Base of a camera rig made of three objects, each parented to the next: the rig root (this
 * component), a Pivot, and the Camera. Awake finds the camera below the root and its parent as the
 * pivot (and builds both when the rig has none). The rig follows a target transform, and the
 * target's rigidbody when it has one: every fixed step FollowTarget turns and frames the rig (the
 * karts move on the fixed step), and every frame, after the karts' visuals have moved,
 * FollowTargetStability puts the rig on the target.
 */
using UnityEngine;

public abstract class OurPivotBasedCameraRig : MonoBehaviour
{
	[SerializeField]
	protected Transform m_Target;
	protected Rigidbody targetRigidbody;

	protected Transform m_Pivot;
	protected Camera m_CamInfo;

	public Transform Target
	{
		get { return m_Target; }
	}

	protected void Awake()
	{
		m_CamInfo = GetComponentInChildren<Camera>(true);
		if (m_CamInfo == null)
		{
			Transform pivot = new GameObject("Pivot").transform;
			pivot.SetParent(transform, false);
			GameObject camera = new GameObject("Camera");
			camera.transform.SetParent(pivot, false);
			m_CamInfo = camera.AddComponent<Camera>();
		}

		m_Pivot = m_CamInfo.transform.parent != null ? m_CamInfo.transform.parent : transform;

		if (m_Target != null && targetRigidbody == null)
		{
			targetRigidbody = m_Target.GetComponentInParent<Rigidbody>();
		}
	}

	/// <summary>
	/// Follows the given transform from now on; without a rigidbody given, the target's own (or its
	/// parents') is used.
	/// </summary>
	public virtual void SetTarget(Transform newTransform, Rigidbody rigidbody = null)
	{
		m_Target = newTransform;
		targetRigidbody = rigidbody;
		if (targetRigidbody == null && newTransform != null)
		{
			targetRigidbody = newTransform.GetComponentInParent<Rigidbody>();
		}
	}

	protected virtual void FixedUpdate()
	{
		if (m_Target == null || !m_Target.gameObject.activeInHierarchy)
		{
			return;
		}
		FollowTarget(Time.fixedDeltaTime);
	}

	protected virtual void LateUpdate()
	{
		if (m_Target == null || !m_Target.gameObject.activeInHierarchy)
		{
			return;
		}
		FollowTargetStability(Time.deltaTime);
	}

	protected abstract void FollowTarget(float deltaTime);

	protected virtual void FollowTargetStability(float deltaTime)
	{
	}
}
