// Stand-in for NGUI's UIPanel: keeps alpha, depth and clipping; visibility and corners are real maths; nothing is drawn.
using UnityEngine;

public class UIPanel : UIRect
{
	[SerializeField] float mAlpha = 1f;
	[SerializeField] int mDepth = 0;
	[SerializeField] int mSortingOrder = 0;
	[SerializeField] UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
	[SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
	[SerializeField] Vector2 mClipSoftness = new Vector2(4f, 4f);
	[SerializeField] Vector2 mClipOffset = Vector2.zero;

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	public UIPanel parentPanel
	{
		get
		{
			Transform parent = transform.parent;
			return parent != null ? NGUITools.FindInParents<UIPanel>(parent) : null;
		}
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public int sortingOrder
	{
		get { return mSortingOrder; }
		set { mSortingOrder = value; }
	}

	public UIDrawCall.Clipping clipping
	{
		get { return mClipping; }
		set { mClipping = value; }
	}

	public bool hasClipping
	{
		get { return mClipping == UIDrawCall.Clipping.SoftClip || mClipping == UIDrawCall.Clipping.TextureMask; }
	}

	public Vector2 clipOffset
	{
		get { return mClipOffset; }
		set { mClipOffset = value; }
	}

	public Vector2 clipSoftness
	{
		get { return mClipSoftness; }
		set { mClipSoftness = value; }
	}

	public Vector4 finalClipRegion
	{
		get
		{
			if (mClipping != UIDrawCall.Clipping.None)
				return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w);
			Vector2 size = GetViewSize();
			return new Vector4(0f, 0f, size.x, size.y);
		}
	}

	public Vector2 GetViewSize()
	{
		if (mClipping != UIDrawCall.Clipping.None) return new Vector2(mClipRange.z, mClipRange.w);
		Vector2 size = new Vector2(Screen.width, Screen.height);
		UIRoot rt = NGUITools.FindInParents<UIRoot>(gameObject);
		if (rt != null) size *= rt.pixelSizeAdjustment;
		return size;
	}

	public override Vector3[] localCorners
	{
		get
		{
			Vector4 cr = finalClipRegion;
			float x0 = cr.x - 0.5f * cr.z;
			float y0 = cr.y - 0.5f * cr.w;
			float x1 = x0 + cr.z;
			float y1 = y0 + cr.w;
			return new Vector3[]
			{
				new Vector3(x0, y0, 0f),
				new Vector3(x0, y1, 0f),
				new Vector3(x1, y1, 0f),
				new Vector3(x1, y0, 0f),
			};
		}
	}

	// Whether a quad given by world corners overlaps the clipping area (always, when not clipped).
	public bool IsVisible(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
	{
		if (!hasClipping) return true;
		Transform t = transform;
		Vector3[] pts = { t.InverseTransformPoint(a), t.InverseTransformPoint(b), t.InverseTransformPoint(c), t.InverseTransformPoint(d) };
		Vector3 min = pts[0];
		Vector3 max = pts[0];
		for (int i = 1; i < 4; ++i)
		{
			min = Vector3.Min(min, pts[i]);
			max = Vector3.Max(max, pts[i]);
		}
		Vector4 cr = finalClipRegion;
		float minX = cr.x - 0.5f * cr.z;
		float minY = cr.y - 0.5f * cr.w;
		float maxX = minX + cr.z;
		float maxY = minY + cr.w;
		if (max.x < minX || max.y < minY) return false;
		if (min.x > maxX || min.y > maxY) return false;
		return true;
	}

	public bool IsVisible(UIWidget w)
	{
		if (w == null) return false;
		Vector3[] corners = null;
		for (UIPanel p = this; p != null; p = p.parentPanel)
		{
			// A panel without clipping is skipped for every widget. NGUI still tests such a panel
			// for a widget that has hideIfOffScreen set.
			if (!p.hasClipping) continue;
			if (corners == null) corners = w.worldCorners;
			if (!p.IsVisible(corners[0], corners[1], corners[2], corners[3])) return false;
		}
		return true;
	}

	// Nothing is drawn, so there are no draw calls to rebuild.
	public void RebuildAllDrawCalls()
	{
	}
}
