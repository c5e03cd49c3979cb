// Stand-in for NGUI's UIRect: base of widgets and panels (alpha, corners, anchor calls that have nothing to do).
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public abstract float alpha { get; set; }

	// The nearest widget or panel above this one.
	public UIRect parent
	{
		get
		{
			Transform p = transform.parent;
			return p != null ? NGUITools.FindInParents<UIRect>(p) : null;
		}
	}

	// Own alpha times the final alpha of the widget or panel above (so panels and container widgets fade what they hold).
	public float finalAlpha
	{
		get
		{
			UIRect pt = parent;
			return pt != null ? pt.finalAlpha * alpha : alpha;
		}
	}

	public abstract Vector3[] localCorners { get; }

	public Vector3[] worldCorners
	{
		get
		{
			Vector3[] corners = localCorners;
			Transform t = transform;
			for (int i = 0; i < 4; ++i) corners[i] = t.TransformPoint(corners[i]);
			return corners;
		}
	}

	// No anchors are kept by the stand-in: these have nothing to update.
	public void ResetAnchors()
	{
	}

	public void ResetAndUpdateAnchors()
	{
	}
}
