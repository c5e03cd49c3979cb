/*
 * Drags a target object across a camera-facing plane in response to NGUI press and drag events. A
 * press records the hit point and builds the plane. Each drag event raycasts the touch onto that
 * plane, and a drag only starts once a step heads in the configured start direction. From then on,
 * the target set through SetTarget follows the touch and grows toward a scaled-up size. Release
 * ends the drag, reports the collider under the touch and by default destroys the target.
 */
using UnityEngine;

public class DrapAndDropObject : MonoBehaviour 
{
    private OnDragStartItem m_onDragStartItem;
	private OnDropItem m_onDropItem;
	private OnDragItem m_onDragItem;

    private Plane m_plane;
    private Vector3 m_lastPos;
    private bool m_isPressed = false;
    private bool m_isDragging = false;
    private Transform m_target = null;
    public bool m_destroyOnDrop = true;

        
    Vector3 m_scaleTarget;

    /// <summary>
    /// Factor applied to the target's scale when SetTarget runs; it is 4 unless setup changes it
    /// first.
    /// </summary>
    private float m_scaleMultiplier = 4.0f;
    private DragStartDir m_dragStartDir = DragStartDir.Down;

	/// <summary>
	/// SetTarget reads m_scaleMultiplier at assignment, so a multiplier set after SetTarget only
	/// affects the next target.
	/// </summary>
	public void SetupDrapAndDropCarItem(DragStartDir dir, float scaleMult, OnDragStartItem callbackStart, OnDropItem callbackDrop, OnDragItem callbackDrag)
	{
        m_dragStartDir = dir;
        m_onDragStartItem = callbackStart;
		m_onDropItem = callbackDrop;
		m_onDragItem = callbackDrag;
        m_scaleMultiplier = scaleMult;
    }


    protected virtual void OnPress(bool isPressed)
    {
        if (enabled)
        {
            m_isPressed = isPressed;

            if (isPressed)
            {
                // Keep track of the position of the pressed touch
                m_lastPos = UICamera.lastHit.point;

                // The plane we'll be using is looking back at the camera
                Transform t = UICamera.currentCamera.transform;
                // The plane passes through the hit point and faces the camera, so later touch rays
                // land at the depth of the pressed object.
                m_plane = new Plane(t.rotation * Vector3.back, m_lastPos);
            }
            else
            {
                // Button has just been released
                OnDrop();
            }
        }
    }

    private void OnDrag()
    {
        if (enabled && m_isPressed)
        {
            // Lets NGUI decide from how far the touch has moved whether this press still counts as
            // a click.
            UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;
            // Create a ray from the mouse click position

            Ray ray = UICamera.currentCamera.ScreenPointToRay((Vector3)UICamera.currentTouch.pos);

            float dist = 0f;
            Vector3 newPos = Vector3.zero;
            Vector3 offset = Vector3.zero;

            // A ray parallel to the plane misses, and that drag event is ignored.
            if (m_plane.Raycast(ray, out dist))
            {
                newPos = ray.GetPoint(dist);
                // The offset covers only the latest step, not the total since the press, so the
                // direction test below judges each step on its own.
                offset = newPos - m_lastPos;
                m_lastPos = newPos;

                // Only start the drag if the user has moved a minimum distance away
                if (!m_isDragging)
                {
                    // A step must exceed 0.01 units along the chosen axis and stay under 0.01
                    // across it. For Down, a step of (0.005, -0.02) starts the drag, while (0.02,
                    // -0.02) does not and the next event is tested again.
                    bool overCome = false;

                    if (m_dragStartDir == DragStartDir.Up)
                        overCome = (offset.y >= 0 && Mathf.Abs(offset.x) < 0.01f && Mathf.Abs(offset.y) > 0.01f);
                    else if (m_dragStartDir == DragStartDir.Down)
                        overCome = (offset.y <= 0 && Mathf.Abs(offset.x) < 0.01f && Mathf.Abs(offset.y) > 0.01f);
                    else if (m_dragStartDir == DragStartDir.Right)
                        overCome = (offset.x >= 0 && Mathf.Abs(offset.x) > 0.01f && Mathf.Abs(offset.y) < 0.01f);
                    else if (m_dragStartDir == DragStartDir.Left)
                        overCome = (offset.x <= 0 && Mathf.Abs(offset.x) > 0.01f && Mathf.Abs(offset.y) < 0.01f);
                    else if (m_dragStartDir == DragStartDir.Any)
                        overCome = (Mathf.Abs(offset.x) > 0.01f || Mathf.Abs(offset.y) > 0.01f);

                    if (overCome)
                    {
                        // The target does not move on the event that starts the drag; it follows
                        // from the next event on, once m_target is set.
                        m_isDragging = true;
                        if (m_onDragStartItem != null)
                        {
                            m_onDragStartItem();
                        }
                    }
                }
                else if(m_isDragging && m_target != null)
                {
                    // Z is kept, so the target stays at its own depth while x and y follow the
                    // touch.
                    m_target.position = new Vector3(newPos.x, newPos.y, m_target.position.z);

					if(m_onDragItem != null)
					{
                        // Passes the collider under the touch, so the caller can tell what the
                        // item is over.
                        m_onDragItem(m_target, UICamera.lastHit.collider);
					}
                }
            }
        }
    }

    /// <summary>
    /// Runs on release through OnPress(false); a press that never started a drag leaves everything
    /// unchanged.
    /// </summary>
    protected virtual void OnDrop()
    {
        if (enabled && m_isDragging)
        {
			m_isDragging = false;
			Collider col = UICamera.lastHit.collider;

			if (m_onDropItem != null)
			{
				m_onDropItem(col);
			}

            if (m_target != null)
            {
                if(m_destroyOnDrop)
                    Destroy(m_target.gameObject);

                m_target = null;
            }
        }
    }

    /// <summary>
    /// The target scale is fixed here: a local scale of 1 with multiplier 4 aims for 4, which
    /// LateUpdate reaches gradually.
    /// </summary>
    public void SetTarget(Transform target)
    {
        m_target = target;
        m_scaleTarget = m_target.localScale * m_scaleMultiplier;
    }

    void LateUpdate()
    {
        // Each frame closes deltaTime*12 of the remaining gap, about 0.2 at 60 frames per second,
        // so the growth eases out.
        if(m_target != null)
            m_target.localScale = Vector3.Lerp(m_target.localScale, m_scaleTarget,Time.deltaTime * 12);
    }

}
