// Stand-in for NGUI's UICamera: event state and delegates; SendClick/SendPress/SendDrag (stand-in entry points) replace input raycasts.
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class UICamera : MonoBehaviour
{
	public enum ClickNotification
	{
		None,
		Always,
		BasedOnDelta,
	}

	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 lastPos;
		public Vector2 delta;
		public Vector2 totalDelta;
		public GameObject last;
		public GameObject current;
		public GameObject pressed;
		public GameObject dragged;
		public float pressTime;
		public float clickTime;
		public ClickNotification clickNotification = ClickNotification.Always;
		public bool touchBegan = true;
		public bool pressStarted;
		public bool dragStarted;

		public bool isOverUI
		{
			get { return current != null && NGUITools.FindInParents<UIRoot>(current) != null; }
		}
	}

	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);

	public static List<UICamera> list = new List<UICamera>();

	public static VoidDelegate onClick;
	public static BoolDelegate onPress;

	public static UICamera current;
	static Camera mCurrentCamera;
	public static MouseOrTouch currentTouch;
	public static int currentTouchID = -100;
	public static GameObject hoveredObject;
	public static RaycastHit lastHit;

	public static List<MouseOrTouch> activeTouches = new List<MouseOrTouch>();
	public static MouseOrTouch controller = new MouseOrTouch();

	static readonly MouseOrTouch[] mMouse = { new MouseOrTouch(), new MouseOrTouch(), new MouseOrTouch() };
	static readonly Dictionary<int, MouseOrTouch> mTouches = new Dictionary<int, MouseOrTouch>();

	// NGUI's drag and click thresholds for the mouse, in pixels.
	public static float mouseDragThreshold = 4f;
	public static float mouseClickThreshold = 10f;

	public static MouseOrTouch mouse0
	{
		get { return mMouse[0]; }
	}

	public static MouseOrTouch mouse1
	{
		get { return mMouse[1]; }
	}

	public static MouseOrTouch mouse2
	{
		get { return mMouse[2]; }
	}

	public static UICamera eventHandler
	{
		get
		{
			foreach (UICamera cam in list)
			{
				if (cam != null) return cam;
			}
			return null;
		}
	}

	// The camera of the last event; before any event (or once it is gone), the main UI camera.
	public static Camera currentCamera
	{
		get { return mCurrentCamera != null ? mCurrentCamera : mainCamera; }
		set { mCurrentCamera = value; }
	}

	public static Camera mainCamera
	{
		get
		{
			UICamera handler = eventHandler;
			return handler != null ? handler.cachedCamera : null;
		}
	}

	public static bool isOverUI
	{
		get
		{
			if (currentTouch != null) return currentTouch.isOverUI;
			foreach (MouseOrTouch touch in activeTouches)
			{
				if (touch.isOverUI) return true;
			}
			foreach (MouseOrTouch mouse in mMouse)
			{
				if (mouse.isOverUI) return true;
			}
			return controller.isOverUI;
		}
	}

	public Camera cachedCamera
	{
		get { return GetComponent<Camera>(); }
	}

	void OnEnable()
	{
		// Cameras stay in the order they were enabled, and nothing sorts them. NGUI sorts its list
		// by camera depth, so here eventHandler is the earliest enabled camera rather than the
		// first one by depth.
		list.Add(this);
	}

	void OnDisable()
	{
		list.Remove(this);
	}

	// Number of mouse buttons, touches and controller presses currently held.
	public static int CountInputSources()
	{
		int count = 0;
		foreach (MouseOrTouch touch in activeTouches)
		{
			if (touch.pressed != null) ++count;
		}
		foreach (MouseOrTouch mouse in mMouse)
		{
			if (mouse.pressed != null) ++count;
		}
		if (controller.pressed != null) ++count;
		return count;
	}

	// Touch by id: -1, -2, -3 are the mouse buttons, -100 the controller, others are finger touches.
	public static MouseOrTouch GetTouch(int id, bool createIfMissing = false)
	{
		if (id < 0)
		{
			if (id >= -3) return mMouse[-id - 1];
			return controller;
		}
		MouseOrTouch touch;
		if (mTouches.TryGetValue(id, out touch)) return touch;
		if (!createIfMissing) return null;
		touch = new MouseOrTouch();
		touch.pressTime = RealTime.time;
		touch.touchBegan = true;
		mTouches.Add(id, touch);
		activeTouches.Add(touch);
		return touch;
	}

	static void Notify(GameObject go, string funcName, object obj)
	{
		if (go != null && go.activeInHierarchy) go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}

	static void Notify(GameObject go, string funcName)
	{
		if (go != null && go.activeInHierarchy) go.SendMessage(funcName, SendMessageOptions.DontRequireReceiver);
	}

	// Makes the left mouse button, at Input.mousePosition and over go, the touch being processed.
	// As a raycast would, it misses an inactive object or one whose collider is turned off.
	static void BeginEvent(GameObject go)
	{
		if (go != null)
		{
			Collider col = go.GetComponent<Collider>();
			if (!go.activeInHierarchy || (col != null && !col.enabled)) go = null;
		}
		current = eventHandler;
		currentCamera = current != null ? current.cachedCamera : Camera.main;
		currentTouchID = -1;
		currentTouch = mMouse[0];
		Vector2 pos = Input.mousePosition;
		currentTouch.lastPos = currentTouch.pos;
		currentTouch.pos = pos;
		currentTouch.delta = Vector2.zero;
		currentTouch.last = currentTouch.current;
		currentTouch.current = go;
		hoveredObject = go;
	}

	// Stand-in entry point: presses (true) or releases (false) the left mouse button over go, as NGUI does on input.
	public static void SendPress(GameObject go, bool pressed)
	{
		BeginEvent(go);
		MouseOrTouch touch = currentTouch;
		if (pressed)
		{
			touch.pressStarted = true;
			if (touch.pressed != null)
			{
				if (onPress != null) onPress(touch.pressed, false);
				Notify(touch.pressed, "OnPress", false);
			}
			// A press here never changes the selection or sends OnSelect, unlike NGUI's press
			// handling.
			touch.pressed = go;
			touch.dragged = go;
			touch.clickNotification = ClickNotification.BasedOnDelta;
			touch.totalDelta = Vector2.zero;
			touch.dragStarted = false;
			touch.pressTime = RealTime.time;
			if (onPress != null && touch.pressed != null) onPress(touch.pressed, true);
			Notify(touch.pressed, "OnPress", true);
			return;
		}

		touch.pressStarted = false;
		GameObject pressedGo = touch.pressed;
		if (pressedGo != null)
		{
			if (touch.dragStarted) Notify(touch.dragged, "OnDragEnd");
			if (onPress != null) onPress(pressedGo, false);
			Notify(pressedGo, "OnPress", false);
			bool clickable = touch.dragged == touch.current ||
				(touch.clickNotification != ClickNotification.None && touch.totalDelta.sqrMagnitude < mouseDragThreshold * mouseDragThreshold);
			if (clickable)
			{
				if (touch.clickNotification != ClickNotification.None && pressedGo == touch.current)
				{
					// This stub never sends OnDoubleClick. NGUI sends it when two clicks on the
					// same object come in quick succession.
					if (onClick != null) onClick(pressedGo);
					Notify(pressedGo, "OnClick");
					touch.clickTime = RealTime.time;
				}
			}
			else if (touch.dragStarted)
			{
				Notify(touch.current, "OnDrop", touch.dragged);
			}
		}
		touch.dragStarted = false;
		touch.pressed = null;
		touch.dragged = null;
	}

	// Stand-in entry point: a full click on go (press, release, OnClick, UICamera.onClick).
	public static void SendClick(GameObject go)
	{
		SendPress(go, true);
		SendPress(go, false);
	}

	// Stand-in entry point: moves the pressed left mouse button by delta (OnDragStart, OnDrag).
	public static void SendDrag(Vector2 delta)
	{
		MouseOrTouch touch = mMouse[0];
		if (touch.pressed == null) return;
		current = eventHandler;
		currentCamera = current != null ? current.cachedCamera : Camera.main;
		currentTouchID = -1;
		currentTouch = touch;
		touch.lastPos = touch.pos;
		touch.pos += delta;
		touch.delta = delta;
		touch.totalDelta += delta;
		float mag = touch.totalDelta.magnitude;
		if (!touch.dragStarted && mag > mouseDragThreshold)
		{
			touch.dragStarted = true;
			touch.delta = touch.totalDelta;
			Notify(touch.dragged, "OnDragStart");
		}
		if (touch.dragStarted)
		{
			// Only the dragged object hears of the drag. With no raycast, the touch's current
			// object never changes, so none of NGUI's OnDragOver or OnDragOut messages are sent.
			Notify(touch.dragged, "OnDrag", touch.delta);
			if (touch.clickNotification == ClickNotification.BasedOnDelta && mag > mouseClickThreshold)
				touch.clickNotification = ClickNotification.None;
		}
	}
}
