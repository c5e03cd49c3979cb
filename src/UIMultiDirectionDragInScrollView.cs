/*
 * Drags reach the scroll view only when m_OnDragEvent is unset or returns false, letting a handler
 * claim a drag first.
 */
using UnityEngine;

public class UIMultiDirectionDragInScrollView : UIDragScrollView 
{
	public OnDragEvent m_OnDragEvent;

	public delegate bool OnDragEvent(Vector2 delta);

	void OnDrag(Vector2 delta)
	{
		bool dragEventHandled = false;
		if (m_OnDragEvent != null)
			dragEventHandled = m_OnDragEvent(delta);

		if (dragEventHandled)
			return;

		if (scrollView && NGUITools.GetActive(this))
			scrollView.Drag();
	}
}
