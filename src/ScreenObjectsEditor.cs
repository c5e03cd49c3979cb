/*
 * Lets the player place, drag, check and delete objects on a track in the editor, and steers the
 * camera from touch. A press first tries to pick an existing object; failing that, it goes to the
 * base class for camera navigation. Dragging a list entry sideways out of the grid creates a
 * preview object instead. While an object is held, Update calls UpdatePosition each frame to
 * raycast from the touch, run the placement checks and remember the last valid pose. On release,
 * StopMovingObject commits that pose or discards a new object that never became valid, unless the
 * trash icon removes it.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using ObjectType = ObjectBase.ObjectType;
using System;

public class ScreenObjectsEditor : ScreenTrackEditorBase
{
	/// <summary>
	/// Screen-space lift scaled by the device's physical height, used only outside the editor;
	/// placement rays and the invalid icon aim this far above the finger.
	/// </summary>
	private const float SCREEN_OFFSET = 20f; //pixels
	#region Fields
	[Header("Elements")]
	public Transform m_containerScroll;
	/// <summary>
	/// m_scrollStartX and m_scrollTargetX are the container's local x at panel progress 0 and 1;
	/// LateUpdate interpolates between them.
	/// </summary>
	public float m_scrollStartX;
	public float m_scrollTargetX;

	[Header("Track Objects Editor")]
	public UIScrollView m_scrollObjects;
	public UIGrid m_gridContainer;

	public UITexture scenerySelectedPrevew;

	public UIEventTrigger eventTriggerbt;
	public GameObject invalidIcon;

	public UISprite trashIcon;

	/// <summary>
	/// Seconds after camera movement stops during which SelectObject refuses to pick an object.
	/// </summary>
	private const float MOVE_CD = 0.45f;

	private VirtualJoystickFixed cameraJoystick;

	/// <summary>
	/// Panel progress eased toward m_scrollXAmountTarget, where target 1 opens the editor panel and
	/// 0 closes it. The initial -1 makes the first LateUpdate run, and because Mathf.Lerp clamps
	/// its t, negative progress still yields m_scrollStartX.
	/// </summary>
	private float m_scrollXAmount;
	private float m_scrollXAmountTarget = -1f;
	
	private Camera camera; //cached for better performance

	/// <summary>
	/// Set by StopMoving and cleared MOVE_CD seconds later by RemoveSelectionCoolDown.
	/// </summary>
	private bool isMoveObjectLocked = false;
	
	private bool isAdding;
	private bool isValid = false;

	/// <summary>
	/// Last pose that passed every check in UpdatePosition. A zero position after CreateNewObject
	/// marks a new object that has not yet been valid, and StopMovingObject uses this to discard
	/// it.
	/// </summary>
	private Vector3 lastValidPos;
	private Vector3 lastValidNormal;
	/// <summary>
	/// When true, the next UpdatePosition records the screen offset between the touch and the
	/// selected object, so the object keeps that offset instead of jumping under the finger.
	/// </summary>
	private bool keepPivot;

	private ObjectBase selected;
	private ObjectBase currentTypeSelected;

	private Vector3 screenOffset;
	private bool isObjectsLoaded;
	private Vector2 touchPivot;

	internal static ScreenObjectsEditor instance { get; private set; }
	
	private bool IsHoveringTrash { get { return UICamera.hoveredObject == trashIcon.gameObject; } }

	#endregion Fields

	#region  Init
	public override void InitScreen()
	{
		base.InitScreen();

		instance = this;

		cameraJoystick = gameObject.GetComponentInChildren<VirtualJoystickFixed>(true);
		trashIcon.gameObject.SetActive(false);
	}

	protected void Start()
	{
		camera = trackBuilder.editCamera.camera;

		SetGrid();

		if (!Application.isEditor)
		{
			screenOffset = Vector3.up * SCREEN_OFFSET * UIDPISettings.instance.physicalHeight;
		}
	}

	#endregion Init

	#region Update
	protected override void Update()
	{
		base.Update();

		// Until the occupation data exists, nothing else runs. On the first frame it is ready, the
		// loading modal is hidden and LoadObjects sets isObjectsLoaded.
		if (!isObjectsLoaded)
		{
			if (TrackOccupation.IsOccupationGenered)
			{
				ScreenLoadingModal.instance.HideLoadingModal();
				LoadObjects();
			}
			return;
		}

		if (cameraJoystick != null && cameraJoystick.isAtUsing)
		{
			trackBuilder.editCamera.AddRotationInput(cameraJoystick.inputVector);
		}

		// The trash target is shown whenever an object is being added or held, and UpdatePosition
		// then follows the touch.
		if (isAdding || selected != null)
		{
			if (!this.trashIcon.isActiveAndEnabled)
			{
				NGUITools.SetActive(trashIcon.gameObject, true);
			}

			UpdatePosition();
		}
	}


	private void LateUpdate()
	{
		// Closes a fraction deltaTime * 8 of the remaining gap each frame, about 0.13 at 60 fps,
		// so going from 0 to 1 the amount reads 0.13, 0.25, 0.35 and so on.
		if (m_scrollXAmount != m_scrollXAmountTarget)
		{
			m_scrollXAmount = Mathf.Lerp(m_scrollXAmount, m_scrollXAmountTarget, Time.deltaTime * 8);
			var pX = Mathf.Lerp(m_scrollStartX, m_scrollTargetX, m_scrollXAmount);
			m_containerScroll.localPosition = new Vector3(pX, m_containerScroll.localPosition.y, m_containerScroll.localPosition.z);
		}
	}

	#endregion Update

	#region Screen Management

	internal override void ScreenEnable()
	{
		GainTouchFocus(true);
		base.ScreenEnable();

		TrackBuilderGridManager.instance.Deactivate();

		// When the track is not loaded yet, the edit camera is hidden and Update finishes the load
		// once TrackOccupation reports ready.
		if (TrackLoader.IsLoaded)
		{
			LoadObjects();
		}
		else
		{
			ScreenLoadingModal.instance.SetupScreenLoadingModal(.5f);
			isObjectsLoaded = false;

			trackBuilder.editCamera.gameObject.SetActive(false);
		}
	}

	internal override void ScreenDisable()
	{
		GainTouchFocus(false);
		base.ScreenDisable();
	}

	private void LoadObjects()
	{
		trackBuilder.editCamera.gameObject.SetActive(true);

		ScreenCommonEditor.instance.EnableCameraNavigationMode(true, true);

		ShowObjectsLimitInUI();
		TrackLoader.ShowObjects();

		selected = null;

		isObjectsLoaded = true;

	}

	#endregion Screen Management

	#region UI

	private void SetGrid()
	{
		// Clears earlier entries so calling SetGrid again does not duplicate the list.
		foreach(Transform child in m_gridContainer.transform)
		{
			Destroy(child.gameObject);
		}

		var objects = ObjectFactory.GetAllObjects();

		for(int i = 0; i < objects.Length; i++)
		{
			if(objects[i].type == ObjectType.Trigger) { continue; }//ignores trigger on object list
			Transform element = NGUITools.AddChild(m_gridContainer.gameObject, PrefabManager.PrefabEntity.objectListElement).transform;
			// Names use the factory index padded to two digits, for example "03_objectItem", so
			// skipped triggers leave gaps in the numbering.
			element.name = i.ToString("D2") + "_objectItem";

			TrackObjectListElement trackObj = element.GetComponent<TrackObjectListElement>();

			trackObj.SetEntity(objects[i], i, objects.Length);
			// A sideways drag start picks the type, dragging out of the button starts creating the
			// object, and release ends the placement.
			EventDelegate.Set(trackObj.m_eventTrigger.onDragStart, () =>
				{
					OnDragStartObjectType(trackObj);
				});
			EventDelegate.Set(trackObj.m_eventTrigger.onRelease, () =>
				{
					OnAddObjectButtonRelease(trackObj);
				});
			EventDelegate.Set(trackObj.m_eventTrigger.onDragOut, () =>
				{
					OnAddObjectButtonDragOut();
				});
			
		}

		m_gridContainer.Reposition();
		m_gridContainer.repositionNow = true;
	}

	public bool TestTouchObject(out RaycastHit hit)
	{
		hit = new RaycastHit();

		Vector2 touch = UICamera.currentTouch.pos;
		Ray ray = camera.ScreenPointToRay(touch);
		// Casts a 0.25-radius sphere up to 100 units against selectable objects, trigger colliders
		// included; a hit on the Track layer counts as no object.
		if (Physics.SphereCast(ray, 0.25f, out hit, 100, LayerManager.SelectableTrackObjectsMask, QueryTriggerInteraction.Collide))
		{
			if (hit.collider.gameObject.layer == LayerManager.Track)
			{
				return false;
			}

			return true;
		}

		return false;
	}

	protected override void OnPressDelegate(GameObject go, bool state)
	{
		// Ignores all input while the window is not interactable or this screen is inactive, and
		// ignores new presses over UI; releases over UI still pass so a drag can end there.
		if (!m_uiWindow.IsInteractable || (UICamera.isOverUI && state) || !this.gameObject.activeInHierarchy)
		{
			return;
		}

		// A release either deletes the held object over the trash or lets the base class finish
		// its touch, and CancelAll runs in both cases.
		if (!state) //released
		{
			if (OnTrashReleased())
			{
				CancelAll();
			}
			else
			{
				base.OnPressDelegate(go, state);
				CancelAll();
			}
		}
		else
		{
			// A press goes to camera navigation only when no object was picked.
			if (!SelectObject())
			{
				base.OnPressDelegate(go, state);
			}
		}
	}

	protected override bool TestGroundTouch(out RaycastHit hit)
	{
		Ray ray = editCamera.camera.ScreenPointToRay(touch1.pos);
		return OnWheelsPhysics.Raycast(ray, out hit, float.PositiveInfinity, LayerManager.RaceableMask);
	}

	protected override void HandleMove()
	{
		// Navigation stops when not moving or when the touch delta is above the base class's
		// minimum.
		if (!isMoving || IsTouch1DeltaAboveMinimum)
		{
			TrackBuilderBehaviour.Instance.editCamera.SetNavDirection(Vector2.zero);
		}
		else
		{
			// With an object held (isLocked set by SelectObject), the move ends the object drag
			// instead of panning.
			if (isLocked)
			{
				StopMovingObject();
				return;
			}

			touch1LastValidDelta = touch1.totalDelta;
			var delta = touch1.totalDelta;
			// Pans along the reverse of the total drag direction.
			TrackBuilderBehaviour.Instance.editCamera.SetNavDirection(-delta.normalized);
		}
	}

	protected override void StopMoving()
	{
		base.StopMoving();
		isMoveObjectLocked = true;

		// Restarting the timer means repeated stops extend the lockout to MOVE_CD after the last
		// one.
		CancelInvoke(RemoveSelectionCoolDown);
		Invoke(RemoveSelectionCoolDown, MOVE_CD);
	}

	private void RemoveSelectionCoolDown()
	{
		isMoveObjectLocked = false;
	}

	private bool SelectObject()
	{
		if (isMoveObjectLocked)
		{
			return false;
		}

		RaycastHit hit;
		if (TestTouchObject(out hit))
		{
			touch1 = UICamera.currentTouch;
			isLocked = true;

			// The parent's ObjectBase is tried first, then the collider's own object.
			GameObject target = hit.collider.transform.parent.gameObject;
			selected = target.GetComponent<ObjectBase>();

			//special case for tires and specs
			if (!selected)
			{
				selected = hit.collider.transform.GetComponent<ObjectBase>();
			}

			if (!selected) { return false; }

			selected.OnSelected();

			// The starting pose is the fallback if no later position is valid.
			lastValidPos = selected.transform.position;
			lastValidNormal = selected.transform.up;

			keepPivot = true;

			m_scrollXAmountTarget = 1;//open editor

			return true;
		}

		return false;
	}

	private void StopMovingObject()
	{
		m_scrollXAmountTarget = 0;

		ShowInvalidIcon(false);

		if (selected != null)
		{
			// A new object that was never valid is destroyed. Otherwise OnStopMoving settles the
			// object at the last valid pose, and if that succeeds the track data is updated. A new
			// object that OnStopMoving refuses is also destroyed.
			if (isAdding && lastValidPos.Equals(Vector3.zero))
			{
				selected.OnDeselected();
				Destroy(selected.gameObject);
				Debug.LogWarning("NEW REMOVED!");
			}
			else if (selected.OnStopMoving(lastValidPos, lastValidNormal))
			{
				ObjectManager.UpdateObject(TrackBehaviour.instance, selected);
			}
			else if (isAdding)
			{
				selected.OnDeselected();
				Destroy(selected.gameObject);
				Debug.LogWarning("NEW REMOVED!");
			}
		}

		ShowObjectsLimitInUI();
		isLocked = false;
		selected = null;
		trashIcon.gameObject.SetActive(false);

		ScreenCommonEditor.instance.CloseMessage();
	}

	private void ShowObjectsLimitInUI()
	{
		ScreenCommonEditor.instance.SetLimitUsed(TrackBehaviour.instance.objects.Count, PlayerProfile.gameData.gameVars.trackMaxObjects);
	}

	private void ShowMessageLimitReached()
	{
		ScreenCommonEditor.instance.SetMessage("Assets limit reached!",true);
	}

	public void OnAddObjectButtonDragOut()
	{
		if (!m_uiWindow.IsInteractable) { return; }

		touch1 = UICamera.currentTouch;
		StartAddingNewObject();
	}

	public void OnAddObjectButtonRelease(TrackObjectListElement trackObject)
	{
		if (!m_uiWindow.IsInteractable) { return; }

		if (trackObject == null || trackObject.entity == null) { return; }

		if (trackObject.m_dragScrollView != null)
		{
			trackObject.m_dragScrollView.enabled = true;
		}
		StopAddingNewObject();
		currentTypeSelected = null;

		m_scrollXAmountTarget = 0;
	}


	public bool OnTrashReleased()
	{
		// Only deletes when the pointer is over the trash icon and an object is held.
		if (!IsHoveringTrash || selected == null)
		{
			return false;
		}

		selected.OnDeselected();

		// Moves the object to (1, -99, 1), well below the track, before removing it from the track
		// data.
		selected.transform.position = Vector3.one + (Vector3.up * -100);
		ObjectManager.RemoveObject(TrackBehaviour.instance, selected.GetComponent<ObjectBase>());
		// Cleared before StopMovingObject so that call skips its commit and discard branches.
		selected = null;
		StopMovingObject();
		Debug.Log("RemoveObject");
		return true;
	}

	public void OnDragStartObjectType(TrackObjectListElement trackObject)
	{
		if (trackObject == null || trackObject.entity == null) { return; }

		var vel = UICamera.currentTouch.delta;
		// Only a mostly horizontal, rightward drag starts a placement, leaving vertical drags to
		// the scroll view. A delta of (10, -3) passes; (5, 4) fails because |5 - 4| < 8; (-10, 0)
		// selects nothing.
		if (Mathf.Abs(vel.x) < Mathf.Abs(vel.y)) { return; }

		if (Mathf.Abs(vel.x - vel.y) < 8f && vel.y != 0)
		{
			return;
		}

		if (vel.x > 0)
		{
			currentTypeSelected = trackObject.entity;
			m_scrollXAmountTarget = 1;

			if (trackObject.m_dragScrollView != null)
			{
				// Stops the scroll view moving while this entry is dragged out;
				// OnAddObjectButtonRelease re-enables it.
				trackObject.m_dragScrollView.enabled = false;
			}

			trashIcon.gameObject.SetActive(true);
		}

	}

	private void StartAddingNewObject()
	{
		// Does nothing without a chosen type or while another object is held.
		if (currentTypeSelected == null || selected != null) { return; }

		isAdding = true;
		CreateNewObject();
	}

	private void StopAddingNewObject()
	{
		if (currentTypeSelected == null) { return; }
		StopMovingObject();
		isAdding = false;
	}

	private void UpdatePosition()
	{
		if(touch1 == null)//some bugged issue on some intent that the touch occurs and gets null
		{
			isAdding = false;
			StopMovingObject();
		}

		if (selected == null)
		{
			// While adding with no preview yet, because the last hit missed, creation is retried
			// each frame.
			if (isAdding)
			{
				CreateNewObject();
			}

			return;
		}

		if (keepPivot)
		{
			// Pixel offset between the touch and the object's screen position, subtracted from the
			// touch below.
			touchPivot = touch1.pos - (Vector2)camera.WorldToScreenPoint(selected.transform.position);
			keepPivot = false;
		}

		Vector3 pos;
		Vector3 normal;
		bool isGround;

		isValid = GetHitPosition(selected, touch1.pos - touchPivot, out pos, out normal, out isGround);

		// A zero position means the ray hit nothing, so the object is hidden until the touch finds
		// a surface again.
		if (pos.Equals(Vector3.zero))
		{
			selected.gameObject.SetActive(false);
		}
		else
		{
			selected.gameObject.SetActive(true);
			// Lifts the object along the surface normal, scaled per axis by TILE_DETAILED_OFF.
			selected.transform.position = pos + Vector3.Scale(normal, g_Globals.TILE_DETAILED_OFF);
			#region Checks
			//checks number of objects in this track
			bool spaceLeft = ObjectManager.HasSpaceInObjects(trackBuilder.track, false);
			if (!spaceLeft) { ShowMessageLimitReached(); }
			isValid &= spaceLeft;

			//checks collisions - this is on top for visual feedback on the grid
			if (isValid) { isValid &= selected.VerifyCollisions(false); }

			//angle checking
			isValid &= selected.SetRotation(normal, false);
			//checks ground
			if (isGround)
			{
				isValid &= selected.VerifyPositionInGround();
			}
			#endregion

			selected.UpdateSelected();

		}

		// Only a fully valid frame updates the fallback pose, so release uses the last good one.
		if (isValid)
		{
			lastValidPos = pos;
			lastValidNormal = normal;
		}

		ShowInvalidIcon(!isValid);

		selected.SetSelectedEffectValid(isValid);
	}

	private void CreateNewObject()
	{
		Vector3 pos;
		Vector3 normal;
		bool isGround;

		bool spaceLeft = ObjectManager.HasSpaceInObjects(trackBuilder.track, true);

		if (!spaceLeft || !GetHitPosition(currentTypeSelected, touch1.pos, out pos, out normal, out isGround))
		{
			if (!spaceLeft) { ShowMessageLimitReached(); }
			ShowInvalidIcon(true);
			return;
		}

		// Spawns the preview at the hit point, then clears the last valid pose to mark the object
		// as never valid.
		selected = ObjectFactory.CreateObjectPreview(pos, currentTypeSelected.id);
		trashIcon.gameObject.SetActive(true);
		selected.OnSelected();

		lastValidPos = Vector3.zero;
		lastValidNormal = Vector3.zero;
	}

	private bool GetHitPosition(ObjectBase trackObject, Vector3 pointer, out Vector3 pos, out Vector3 normal, out bool isGround)
	{
		// The ray starts screenOffset pixels above the pointer.
		pointer.y += screenOffset.y;
		Ray ray = camera.ScreenPointToRay(pointer);

		var hittings = from h in OnWheelsPhysics.RaycastAll(ray, 500, trackObject.GetPositionTestMask()) orderby h.distance select h;

		if (hittings == null || hittings.Count() == 0)
		{
			pos = Vector3.zero;
			normal = Vector3.up;

			isGround = false;
			return false;
		}

		// Hits are taken nearest first. Leading hits on RaceableObject colliders are passed over
		// but make the result invalid, and the first other hit is used; if every hit is a
		// RaceableObject, the nearest one is kept.
		var hit = hittings.ToArray()[0];
		bool validPosition = true;
		foreach (var item in hittings)
		{
			if (item.collider.gameObject.layer == LayerManager.RaceableObject)
			{
				validPosition = false;
			}
			else
			{
				hit = item;
				break;
			}
		}

		pos = hit.point;
		normal = hit.normal;
		isGround = hit.collider.tag == TagManager.Ground;

		// Ground hits must also lie inside the track occupation offset area.
		if (isGround)
		{
			if (!TrackOccupation.IsInOffset(hit.point))
			{
				return false;
			}
		}

		// The surface must face roughly the same way as the nearest centre-line point: a dot
		// product below 0.8, about 37 degrees between unit vectors, is rejected. pos and normal
		// are set even when the result is false.
		var wp = TrackBehaviour.instance.circuit.centerCircuit.ClosestPoint(hit.point);
		if (Vector3.Dot(wp.Up, normal) < .8f)
		{
			return false;
		}

		return validPosition;
	}
	#endregion UI

	private void ShowInvalidIcon(bool show = true)
	{
		if (show)
		{
			invalidIcon.gameObject.SetActive(true);
			Vector3 p = Vector3.zero;
			// Maps the touch from screen pixels to root UI units, with width equal to activeHeight
			// times aspect and the screen centre at 0. In a 1280x720 UI, a centred touch gives
			// (640, 360) minus half the size, which is (0, 0).
			int height = root.activeHeight;
			float width = height * UICamera.currentCamera.aspect;
			p.x = Mathf.Clamp01(touch1.pos.x / UICamera.currentCamera.pixelWidth) * width;
			p.y = Mathf.Clamp01((touch1.pos.y + screenOffset.y) / UICamera.currentCamera.pixelHeight) * height;
			invalidIcon.transform.localPosition = p - new Vector3(width, height) * 0.5f;

			// Divides by the parent's x scale so the icon still lands under the touch inside a
			// scaled parent.
			invalidIcon.transform.localPosition = invalidIcon.transform.localPosition * (1 / invalidIcon.transform.parent.localScale.x);
		}
		else
		{
			invalidIcon.gameObject.SetActive(false);
		}
	}

}
