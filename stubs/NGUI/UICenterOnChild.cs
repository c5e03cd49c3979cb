// Stand-in for NGUI's UICenterOnChild: springs the scroll view so a chosen (or the nearest) child sits at the panel's centre.
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
	public float springStrength = 8f;
	public SpringPanel.OnFinished onFinished;

	UIScrollView mScrollView;

	void Start()
	{
		Recenter();
	}

	void OnEnable()
	{
		if (mScrollView) Recenter();
	}

	void OnDragFinished()
	{
		if (enabled) Recenter();
	}

	UIScrollView FindScrollView()
	{
		if (mScrollView == null)
		{
			mScrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
			if (mScrollView != null)
			{
				mScrollView.centerOnChild = this;
				mScrollView.onDragFinished += OnDragFinished;
			}
		}
		return mScrollView;
	}

	// Centres on the active child nearest to the panel's centre.
	public void Recenter()
	{
		UIScrollView sv = FindScrollView();
		if (sv == null || sv.panel == null) return;
		Vector3[] corners = sv.panel.worldCorners;
		Vector3 panelCenter = (corners[2] + corners[0]) * 0.5f;
		Transform closest = null;
		float min = float.MaxValue;
		Transform trans = transform;
		for (int i = 0; i < trans.childCount; ++i)
		{
			Transform t = trans.GetChild(i);
			if (!t.gameObject.activeInHierarchy) continue;
			// Distance is measured to the panel centre itself. NGUI first shifts that point back
			// by the scroll view's current momentum, so a flick there picks a child further along.
			float sqr = (t.position - panelCenter).sqrMagnitude;
			if (sqr < min)
			{
				min = sqr;
				closest = t;
			}
		}
		if (closest != null) CenterOn(closest, panelCenter);
	}

	public void CenterOn(Transform target)
	{
		UIScrollView sv = FindScrollView();
		if (sv != null && sv.panel != null)
		{
			Vector3[] corners = sv.panel.worldCorners;
			CenterOn(target, (corners[2] + corners[0]) * 0.5f);
		}
	}

	void CenterOn(Transform target, Vector3 panelCenter)
	{
		if (target != null && mScrollView != null && mScrollView.panel != null)
		{
			Transform panelTrans = mScrollView.transform;
			Vector3 localOffset = panelTrans.InverseTransformPoint(target.position) - panelTrans.InverseTransformPoint(panelCenter);
			if (!mScrollView.canMoveHorizontally) localOffset.x = 0f;
			if (!mScrollView.canMoveVertically) localOffset.y = 0f;
			localOffset.z = 0f;
			SpringPanel.Begin(mScrollView.gameObject, panelTrans.localPosition - localOffset, springStrength).onFinished = onFinished;
		}
	}
}
