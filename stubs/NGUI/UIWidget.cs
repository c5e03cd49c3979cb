// Stand-in for NGUI's UIWidget: keeps colour, size, depth, pivot and material; corners are real maths.
using UnityEngine;

public class UIWidget : UIRect
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth = 0;
	[SerializeField] protected Material mMat;

	UIDrawCall mDrawCall;

	public Color color
	{
		get { return mColor; }
		set { mColor = value; }
	}

	public override float alpha
	{
		get { return mColor.a; }
		set { mColor.a = value; }
	}

	public Pivot pivot
	{
		get { return mPivot; }
		set { mPivot = value; }
	}

	public Vector2 pivotOffset
	{
		get { return NGUIMath.GetPivotOffset(mPivot); }
	}

	public virtual int width
	{
		get { return mWidth; }
		set { mWidth = Mathf.Max(value, 2); }
	}

	public virtual int height
	{
		get { return mHeight; }
		set { mHeight = Mathf.Max(value, 2); }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public Vector2 localSize
	{
		get { return new Vector2(mWidth, mHeight); }
	}

	public virtual Material material
	{
		get { return mMat; }
		set { mMat = value; }
	}

	public virtual Texture mainTexture
	{
		get { return mMat != null ? mMat.mainTexture : null; }
		set { }
	}

	public UIPanel panel
	{
		get { return NGUITools.FindInParents<UIPanel>(gameObject); }
	}

	public UIDrawCall drawCall
	{
		get
		{
			// Only a widget with a material would be drawn.
			Material mat = material;
			if (mat == null) return null;
			if (mDrawCall == null) mDrawCall = new UIDrawCall();
			mDrawCall.baseMaterial = mat;
			return mDrawCall;
		}
	}

	// Corners in local space, in NGUI's order: bottom-left, top-left, top-right, bottom-right.
	public override Vector3[] localCorners
	{
		get
		{
			Vector2 offset = pivotOffset;
			float x0 = -offset.x * mWidth;
			float y0 = -offset.y * mHeight;
			float x1 = x0 + mWidth;
			float y1 = y0 + mHeight;
			return new Vector3[]
			{
				new Vector3(x0, y0, 0f),
				new Vector3(x0, y1, 0f),
				new Vector3(x1, y1, 0f),
				new Vector3(x1, y0, 0f),
			};
		}
	}

	public Vector3 localCenter
	{
		get
		{
			Vector3[] c = localCorners;
			return Vector3.Lerp(c[0], c[2], 0.5f);
		}
	}

	public Vector3 worldCenter
	{
		get { return transform.TransformPoint(localCenter); }
	}

	public void SetDimensions(int w, int h)
	{
		width = w;
		height = h;
	}

	// Places and sizes the widget so that it covers the given rectangle of its parent's space.
	public void SetRect(float x, float y, float width, float height)
	{
		Vector2 po = pivotOffset;
		int finalWidth = Mathf.FloorToInt(width + 0.5f);
		int finalHeight = Mathf.FloorToInt(height + 0.5f);
		if (po.x == 0.5f) finalWidth = (finalWidth >> 1) << 1;
		if (po.y == 0.5f) finalHeight = (finalHeight >> 1) << 1;
		Vector3 pos = transform.localPosition;
		pos.x = Mathf.Floor(Mathf.Lerp(x, x + width, po.x) + 0.5f);
		pos.y = Mathf.Floor(Mathf.Lerp(y, y + height, po.y) + 0.5f);
		transform.localPosition = pos;
		this.width = finalWidth;
		this.height = finalHeight;
	}

	// Nothing is drawn, so there is no geometry to rebuild.
	public void SetDirty()
	{
	}
}
