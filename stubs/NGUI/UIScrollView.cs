// Stand-in for NGUI's UIScrollView: moves its panel (position and clip offset together) by drags and momentum, kept within its content.
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
	public delegate void OnDragNotification();

	public enum Movement
	{
		Horizontal,
		Vertical,
		Unrestricted,
	}

	public enum DragEffect
	{
		None,
		Momentum,
		MomentumAndSpring,
	}

	public Movement movement = Movement.Horizontal;
	public DragEffect dragEffect = DragEffect.MomentumAndSpring;
	public bool restrictWithinPanel = true;
	public float momentumAmount = 35f;

	public OnDragNotification onDragFinished;
	public UICenterOnChild centerOnChild;

	protected Vector3 mMomentum = Vector3.zero;
	protected bool mPressed;
	protected bool mDragStarted;

	public UIPanel panel
	{
		get { return GetComponent<UIPanel>(); }
	}

	public Vector3 currentMomentum
	{
		get { return mMomentum; }
		set { mMomentum = value; }
	}

	public bool canMoveHorizontally
	{
		get { return movement != Movement.Vertical; }
	}

	public bool canMoveVertically
	{
		get { return movement != Movement.Horizontal; }
	}

	// Bounds of the content (the widgets below the scroll view) in the panel's local space.
	public Bounds bounds
	{
		get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform); }
	}

	public void Press(bool pressed)
	{
		if (!enabled || !gameObject.activeInHierarchy) return;
		if (pressed)
		{
			mMomentum = Vector3.zero;
			mPressed = true;
			mDragStarted = false;
			DisableSpring();
		}
		else if (mPressed)
		{
			mPressed = false;
			if (restrictWithinPanel) RestrictWithinBounds(dragEffect == DragEffect.None);
			if (mDragStarted)
			{
				mDragStarted = false;
				if (onDragFinished != null) onDragFinished();
			}
		}
	}

	// Moves by the current touch's delta (screen pixels, scaled to the UI's virtual pixels).
	public void Drag()
	{
		if (!enabled || !gameObject.activeInHierarchy) return;
		UICamera.MouseOrTouch touch = UICamera.currentTouch;
		if (touch == null) return;
		mDragStarted = true;

		Vector3 offset = touch.delta;
		UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
		if (root != null) offset *= root.pixelSizeAdjustment;
		offset = ConstrainToMovement(offset);
		mMomentum = Vector3.Lerp(mMomentum, mMomentum + offset * (0.01f * momentumAmount), 0.67f);
		// The full offset is applied even when the content is dragged past its edge. NGUI, with
		// its default iOS drag emulation and MomentumAndSpring, moves only half the offset and
		// halves the momentum once the constraint exceeds one unit.
		MoveRelative(offset);
		if (restrictWithinPanel && dragEffect != DragEffect.MomentumAndSpring) RestrictWithinBounds(true);
	}

	Vector3 ConstrainToMovement(Vector3 offset)
	{
		if (movement == Movement.Horizontal) offset = new Vector3(offset.x, 0f, 0f);
		else if (movement == Movement.Vertical) offset = new Vector3(0f, offset.y, 0f);
		else offset.z = 0f;
		return offset;
	}

	public void MoveRelative(Vector3 relative)
	{
		transform.localPosition += relative;
		UIPanel p = panel;
		if (p != null)
		{
			Vector2 co = p.clipOffset;
			co.x -= relative.x;
			co.y -= relative.y;
			p.clipOffset = co;
		}
	}

	// Pulls the content back inside the clipped area: springs there unless instant.
	public bool RestrictWithinBounds(bool instant)
	{
		UIPanel p = panel;
		if (p == null || !p.hasClipping) return false;
		Bounds b = bounds;
		Vector3 constraint = CalculateConstrainOffset(p, b.min, b.max);
		if (!canMoveHorizontally) constraint.x = 0f;
		if (!canMoveVertically) constraint.y = 0f;
		if (constraint.sqrMagnitude <= 0.1f) return false;
		if (!instant && dragEffect == DragEffect.MomentumAndSpring)
		{
			Vector3 pos = transform.localPosition + constraint;
			pos.x = Mathf.Round(pos.x);
			pos.y = Mathf.Round(pos.y);
			SpringPanel.Begin(gameObject, pos, 13f);
		}
		else
		{
			MoveRelative(constraint);
			if (Mathf.Abs(constraint.x) > 0.01f) mMomentum.x = 0f;
			if (Mathf.Abs(constraint.y) > 0.01f) mMomentum.y = 0f;
		}
		return true;
	}

	static Vector2 CalculateConstrainOffset(UIPanel p, Vector2 minRect, Vector2 maxRect)
	{
		Vector4 cr = p.finalClipRegion;
		Vector2 minArea = new Vector2(cr.x - cr.z * 0.5f, cr.y - cr.w * 0.5f);
		Vector2 maxArea = new Vector2(cr.x + cr.z * 0.5f, cr.y + cr.w * 0.5f);
		if (p.clipping == UIDrawCall.Clipping.SoftClip)
		{
			minArea += p.clipSoftness;
			maxArea -= p.clipSoftness;
		}
		// Content larger than the area may move across the whole difference.
		float contentX = maxRect.x - minRect.x;
		float contentY = maxRect.y - minRect.y;
		float areaX = maxArea.x - minArea.x;
		float areaY = maxArea.y - minArea.y;
		if (contentX > areaX)
		{
			float diff = contentX - areaX;
			minArea.x -= diff;
			maxArea.x += diff;
		}
		if (contentY > areaY)
		{
			float diff = contentY - areaY;
			minArea.y -= diff;
			maxArea.y += diff;
		}
		Vector2 offset = Vector2.zero;
		if (minRect.x < minArea.x) offset.x += minArea.x - minRect.x;
		if (maxRect.x > maxArea.x) offset.x -= maxRect.x - maxArea.x;
		if (minRect.y < minArea.y) offset.y += minArea.y - minRect.y;
		if (maxRect.y > maxArea.y) offset.y -= maxRect.y - maxArea.y;
		return offset;
	}

	public void DisableSpring()
	{
		SpringPanel sp = GetComponent<SpringPanel>();
		if (sp != null) sp.enabled = false;
	}

	// Momentum carries the content on after a release and dies down, as NGUI's SpringDampen.
	void LateUpdate()
	{
		// While the view is pressed, its momentum is kept as it is. NGUI dampens the momentum on
		// every frame of the press too, so a long hold before release leaves less of it there.
		if (mPressed) return;
		float delta = RealTime.deltaTime;
		if (mMomentum.sqrMagnitude > 0.0001f)
		{
			MoveRelative(ConstrainToMovement(SpringDampen(ref mMomentum, 9f, delta)));
			if (restrictWithinPanel && panel != null && panel.hasClipping)
			{
				if (NGUITools.GetActive(centerOnChild)) centerOnChild.Recenter();
				else RestrictWithinBounds(false);
			}
			return;
		}
		mMomentum = Vector3.zero;
	}

	static Vector3 SpringDampen(ref Vector3 velocity, float strength, float deltaTime)
	{
		if (deltaTime > 1f) deltaTime = 1f;
		float dampeningFactor = 1f - strength * 0.001f;
		int ms = Mathf.RoundToInt(deltaTime * 1000f);
		float totalDampening = Mathf.Pow(dampeningFactor, ms);
		Vector3 vTotal = velocity * ((totalDampening - 1f) / Mathf.Log(dampeningFactor));
		velocity = velocity * totalDampening;
		return vTotal * 0.06f;
	}
}
