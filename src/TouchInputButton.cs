/*
 * Keeps isPressed in step with NGUI press and drag events on this object, for code that polls the
 * button's state.
 */
using UnityEngine;

public class TouchInputButton : KartMonoBehaviour
{
	internal bool isPressed = false;

	private void OnDragOver()
	{
		isPressed = true;
	}

	private void OnDragOut()
	{
		// Clears this object from whichever touch, mouse button or controller is dragging it,
		// stopping at the first match, so that drag no longer targets the button after leaving it.
		RemoveObjectFromDrag();
		isPressed = false;
	}

	private void OnPress(bool isDown)
	{
		isPressed = isDown;
	}

	private void RemoveObjectFromDrag()
	{
		for (int i = 0, imax = UICamera.activeTouches.Count; i < imax; ++i)
		{
			UICamera.MouseOrTouch mot = UICamera.activeTouches[i];
			if (mot.dragged == gameObject)
			{
				mot.dragged = null;
				return;
			}
		}

		if (UICamera.mouse0.dragged == gameObject)
		{
			UICamera.mouse0.dragged = null;
			return;
		}

		if (UICamera.mouse1.dragged == gameObject)
		{
			UICamera.mouse1.dragged = null;
			return;
		}

		if (UICamera.mouse2.dragged == gameObject)
		{
			UICamera.mouse2.dragged = null;
			return;
		}

		if (UICamera.controller.dragged == gameObject)
		{
			UICamera.controller.dragged = null;
			return;
		}
	}
}
