/*
 * Drives the track editor camera through a rig: the root, a height child and a pivot grandchild,
 * with the camera found among the children looking at the pivot from the zoom distance. In free
 * mode, input builds up rotation targets that are applied each physics step, and the root eases
 * toward tgtPosition. In navigation mode, a Trackable places the root on the track and the height
 * child lifts it. Centering and rotation resets animate toward stored targets: FixedUpdate turns
 * toward them, and LateUpdate snaps once within one degree. Track parts between the camera and the
 * track point can be culled.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TrackEditorCamera : KartMonoBehaviour
{
	/// <summary>
	/// Shared by all instances; while true, CentralizeIn keeps the rig's up at world up instead of
	/// the part normal.
	/// </summary>
	public static bool IsLocked = true;
	const float ROTATION_DEFAULT = 40f;
	/// <summary>
	/// speed of user rotatiton
	/// </summary>
	public float rotationSpeed = 30;
	/// <summary>
	/// speed to get track parallel dinamic rotation correction
	/// </summary>
	public float resetSpeed;
	public float maxAngleDot = 0.95f;
	public float minAngleDot = 0;
	public float zoomMin;
	public float zoomMax;
	public float navigationZoomMin;
	public float navigationZoomMax;
	internal bool isZoomLocked;
	public AnimationCurve lerpXTimeCurve;
	public float centeringMaxTime = .5f;
	Transform height;
	Transform pivot;
	bool isCentering;
	bool enableRotCorrections = false;
	internal bool IsTrackNavigation { get; private set; }
	float centeringStartTime;
	Vector3 center;
	Vector3 startPositionInCentering;
	/// <summary>
	/// Target of the free-mode position lerp. Centering sets it to the centre when it ends, so the
	/// lerp does not pull the rig back.
	/// </summary>
	public Vector3 tgtPosition = Vector3.zero;
	bool isResetingRotationPivot;
	bool isResetingRotation;
	Quaternion rotationTargetPivot;
	Quaternion rotationTarget;
	float tgtRotXInputAngle;
	float tgtRotYInputAngle;
	internal bool isRotating = false;
	internal bool needToResetNavCam = false;
	Trackable trackable = null;
	float cameraHeightTarget = 8.5f;
	float cameraHeight = 0;
	internal bool EnableRoadCulling { 
		set {
			roadCullingEnabled = value;
			if(!value){
				TrackPartInCullingClear();
			}
		} 
	}
	int lastNavDir = 0;
	bool roadCullingEnabled = false;
	List<Collider> colliderGoPartCulling = new List<Collider>();
	internal Camera camera { get; private set; }
	void Awake()
	{
		height = transform.GetChild(0);
		pivot = height.GetChild(0);
		camera = GetComponentInChildren<Camera>();

		rotationTargetPivot = pivot.localRotation;
		rotationTarget = transform.rotation;
		// Starts 30 units back along the camera's local z; the setter clamps it to the free-mode
		// range.
		Zoom = -30f;
	}
	void Update()
	{
		if (Input.GetAxis("Mouse ScrollWheel") != 0f)
		{
			// Scroll adds scroll times frame time times 1000, so 0.1 at 0.016 s adds 1.6 units
			// before clamping.
			Zoom += Input.GetAxis("Mouse ScrollWheel") * Time.deltaTime * 1000f;
		}
	}
	float zoomAvoidClipping;
	float zoom;
	void LateUpdate()
	{
		CameraUtils.UpdateSkyboxWorldBackgroundPosition(transform.position);
		// Centering runs before LookAt so the camera aims at the pivot's new position in the same
		// frame.
		Centering();
		camera.transform.LookAt(pivot.transform.position, transform.up);
		UpdateResetingRotation(false);
		if (enableRotCorrections)
			CorrectRotation();
		ApplyZoom();
	}
	void FixedUpdate()
	{
		if (IsTrackNavigation)
			TrackNavigationFixedUpdate();
		else
		{
			UpdateRotation(Time.fixedDeltaTime);
			transform.position = Vector3.Lerp(transform.position, tgtPosition, Time.fixedDeltaTime * 6);
		}
		UpdateResetingRotation();
	}
	void OnDisable()
	{
		TrackPartInCullingClear();
	}
	internal float Zoom
	{
		get
		{
			return zoom;
		}
		set
		{
			if (isZoomLocked)
				return;
			// Mathf.Clamp takes the lower bound first, so zoomMax and navigationZoomMax are the
			// more negative limits, the farthest from the pivot.
			zoom = IsTrackNavigation ? Mathf.Clamp(value, navigationZoomMax, navigationZoomMin) : Mathf.Clamp(value, zoomMax, zoomMin);
		}
	}
	internal void AddRotationInput(Vector2 input)
	{
		// Input is dropped while a reset or centering animation runs.
		if (isResetingRotation || isCentering)
			return;
		//limit vertical rot input
		float dot = Vector3.Dot(pivot.transform.forward, transform.up);
		float angle = Mathf.Acos(dot) * Mathf.Rad2Deg;
		// Vertical input is added only while the angle in degrees between pivot forward and root
		// up is strictly between minAngleDot and maxAngleDot; horizontal input is not limited.
		if (angle < maxAngleDot && angle > minAngleDot)
			tgtRotYInputAngle -= input.y;
		tgtRotXInputAngle += input.x;
	}
	internal void RotatePivot(Vector3 axis, float angle)
	{
		// Rotates the pivot in world space, then undoes the same rotation if that angle leaves the
		// open range, so a step that passes a limit is dropped whole.
		pivot.Rotate(axis, angle, Space.World);
		// limit vertical rot
		float dot = Vector3.Dot(pivot.transform.forward, transform.up);
		float newAngle = Mathf.Acos(dot) * Mathf.Rad2Deg;
		if (newAngle >= maxAngleDot || newAngle <= minAngleDot)
			pivot.Rotate(axis, -angle, Space.World);
	}
	internal void UpdateRotationPitch(float angle)
	{
		RotatePivot(camera.transform.up, angle);
	}
	internal void UpdateRotation(float dt)
	{
		// Pending input turns the pivot by input times dt times 12 degrees and then decays by dt
		// times 8. With dt 0.02 and 10 pending, it turns 2.4 degrees and 8.4 remains. isRotating
		// stays true until both axes are 0.1 or below.
		RotatePivot(camera.transform.up, tgtRotXInputAngle * dt * 12);
		RotatePivot(camera.transform.right, tgtRotYInputAngle * dt * 12);
		tgtRotXInputAngle = Mathf.Lerp(tgtRotXInputAngle, 0, dt * 8);
		tgtRotYInputAngle = Mathf.Lerp(tgtRotYInputAngle, 0, dt * 8);
		if (Mathf.Abs(tgtRotXInputAngle) > .1f || Mathf.Abs(tgtRotYInputAngle) > .1f)
			isRotating = true;
		else
			isRotating = false;
	}
	internal void MoveTo(Vector3 position)
	{
		if (isResetingRotation || isCentering)
			return;
		var p = NomalizeCameraPosition(position);
		tgtPosition = GetPositionInEditorBounds(p);
	}
	Vector3 GetPositionInEditorBounds(Vector3 position)
	{
		var p = position;
		//limits cratered
		if (TrackBuilderBehaviour.Instance)
		{
			var bound = TrackBuilderBehaviour.Instance.limitsBounds;
			// Each axis is clamped on its own to limitsBounds; with no builder instance the
			// position passes through unchanged.
			for (int i = 0; i < 3; i++)
			{
				if (position[i] > bound.max[i])
					p[i] = bound.max[i];
				else if (position[i] < bound.min[i])
					p[i] = bound.min[i];
			}
		}
		return p;
	}
	Vector3 NomalizeCameraPosition(Vector3 pos, Vector3? pNormal = null)
	{
		Vector3 normal = pNormal == null ? transform.up : pNormal.Value;
		// A normal within about 18 degrees of world up allows a height down to 0; a steeper normal
		// keeps the position at least 5 units up.
		if (Vector3.Dot(normal, Vector3.up) > 0.95f)
		{
			pos.y = Mathf.Max(pos.y, 0);
		}
		else
		{
			pos.y = Mathf.Max(pos.y, 5);
		}
		return pos;
	}
	internal void FocusInSelected(Vector3 position)
	{
		isCentering = true;
		centeringStartTime = Time.time;
		center = position;
		startPositionInCentering = transform.position;
	}
	internal void CentralizeIn(Vector3 position)
	{
		position = NomalizeCameraPosition(position);
		Instantiate(PrefabManager.PrefabEntity.cameraEditorCenterEffect, position, Quaternion.identity);
		FocusInSelected(position);
	}
	internal void CentralizeIn(Vector3 position, Vector3 forward, Vector3 normal, bool showVisualEffect = true)
	{
		// When locked, up becomes world up. A part whose normal is nearly vertical keeps the
		// current pivot direction; otherwise the pivot faces against the part normal.
		if (IsLocked)
		{
			Vector3 tmp2 = normal;
			normal = Vector3.up;
			if (Mathf.Abs(Vector3.Dot(normal, tmp2)) > 0.95f)
				forward = Vector3.zero;
			else
				forward = -tmp2;
		}
		position = NomalizeCameraPosition(position, normal);
		if (showVisualEffect)
		{
			Instantiate(PrefabManager.PrefabEntity.cameraEditorCenterEffect, position, Quaternion.identity);
		}
		position += (normal * 2); //offset
		// Setting transform.up yields the target rotation, and restoring the old rotation lets
		// UpdateResetingRotation turn toward it gradually.
		var camRot = transform.rotation;
		transform.up = normal;
		rotationTarget = transform.rotation;
		transform.rotation = camRot;
		isResetingRotation = true;
		if (!forward.Equals(Vector3.zero))
		{
			// A temporary transform in the target rotation converts forward into that frame. The
			// pivot target looks along it, tilted down by ROTATION_DEFAULT degrees.
			var trans = new GameObject("temp").transform;
			trans.transform.rotation = rotationTarget;
			rotationTargetPivot = Quaternion.LookRotation(trans.InverseTransformDirection(forward)) *
									Quaternion.Euler(ROTATION_DEFAULT, 0, 0);
			isResetingRotationPivot = true;
			Destroy(trans.gameObject);
		}
		FocusInSelected(position);
	}
	internal void ForceReset()
	{
		FocusInSelected(center);
		isResetingRotationPivot = isResetingRotation = true;
	}
	void UpdateResetingRotation(bool isFixedUpdate = true)
	{
		if (!isResetingRotationPivot && !isResetingRotation)
			return;
		if (isFixedUpdate)
		{
			// In fixed steps, both rotations turn at most resetSpeed degrees per second. Only the
			// LateUpdate call clears the flags, snapping once the remaining angle is under one
			// degree.
			var dT = resetSpeed *
			Time.fixedDeltaTime;
			if (isResetingRotationPivot)
			{
				pivot.localRotation = Quaternion.RotateTowards(pivot.localRotation,
															rotationTargetPivot,
																		dT);
			}
			if (isResetingRotation)
			{
				transform.rotation = Quaternion.RotateTowards(transform.rotation,
																rotationTarget,
																				dT);
			}
			return;
		}
		if (isResetingRotationPivot && Quaternion.Angle(pivot.localRotation, rotationTargetPivot) < 1)
		{
			pivot.localRotation = rotationTargetPivot;
			isResetingRotationPivot = false;
		}
		if (isResetingRotation && Quaternion.Angle(transform.rotation, rotationTarget) < 1)
		{
			transform.rotation = rotationTarget;
			isResetingRotation = false;
		}
	}
	void CorrectRotation()
	{
		//dynamic rotation correction
		var dotCam = Vector3.Dot(camera.transform.forward, transform.up);
		var cameraRight = camera.transform.right;
		// Nudges pitch at resetSpeed degrees per second when the dot of camera forward and root up
		// passes thresholds built from maxAngleDot and minAngleDot with a 0.025 margin.
		if (dotCam < -(maxAngleDot + .025f))
			RotatePivot(cameraRight, -1 * resetSpeed * Time.deltaTime);
		else if (dotCam > -(minAngleDot - .025f))
			RotatePivot(cameraRight, resetSpeed * Time.deltaTime);
	}
	void Centering()
	{
		if (!isCentering)
			return;
		// t runs from 0 to 1 over centeringMaxTime and is shaped by lerpXTimeCurve; with 0.5 s
		// total and 0.25 s elapsed, t is 0.5.
		var t = Mathf.Clamp01((Time.time - centeringStartTime) / centeringMaxTime);
		transform.position = Vector3.Lerp(startPositionInCentering, center, lerpXTimeCurve.Evaluate(t));
		var tgtLocalY = IsTrackNavigation ? Vector3.up * cameraHeightTarget : Vector3.zero;
		height.localPosition = Vector3.Lerp(height.localPosition, tgtLocalY, Time.fixedDeltaTime * 6);
		// On completion the root, tgtPosition and height are set exactly, leaving no offset for
		// the free-mode lerp.
		if (t >= 1)
		{
			isCentering = false;
			transform.position = center;
			tgtPosition = center;
			height.localPosition = tgtLocalY;
		}
	}
	void ApplyZoom()
	{
		if (isZoomLocked)
			return;
		var maxV3 = IsTrackNavigation
			? Mathf.Clamp(zoom, navigationZoomMax, navigationZoomMin)
			: Mathf.Clamp(zoom, zoomMax, zoomMin);
		// The camera moves at most 3 units per frame along local z toward the clamped zoom.
		camera.transform.localPosition = Vector3.MoveTowards(camera.transform.localPosition,
									new Vector3(0.0f, 0.0f, maxV3 + zoomAvoidClipping), 3f);
	}
	internal void EnableCameraNavigationMode(bool enable)
	{
		if (enable)
		{
			IsTrackNavigation = true;
			var startUpInCene = Vector3.up;
			if (trackable == null)
				trackable = gameObject.AddComponent<Trackable>();
			var trackPart = TrackBuilderBehaviour.Instance.current;
			// A selected part is centred on and its rotation becomes the target. Clearing the
			// segment makes the next navigation step call ResetPosition. The Equals(null) check
			// catches destroyed Unity objects.
			if (trackPart != null && !trackPart.Equals(null))
			{
				trackable.m_currWaypointSegment = null;
				FocusInSelected(trackPart.transform.position);
				rotationTarget = trackPart.transform.rotation;
			}
			else
			{
				// With nothing selected, the trackable is reset and the rig centres on its point
				// and takes its rotation.
				trackable.ResetPosition(null, .01f);
				startUpInCene = trackable.PointRotation * Vector3.up;
				FocusInSelected(trackable.m_currPosition);
				rotationTarget = trackable.PointRotation;
			}
			rotationTargetPivot = Quaternion.Euler(ROTATION_DEFAULT, 0, 0);
			isResetingRotationPivot = true;
			isResetingRotation = true;
		}
		else
		{
			IsTrackNavigation = false;
			bool isResetRot = true;
			// On leaving navigation, culled parts are restored. Then the previous segment's part
			// is selected or, failing that, the part hit by a downward ray. The rig turns back to
			// the defaults only when neither is found.
			TrackPartInCullingClear();
			if (trackable.m_currWaypointSegment != null && trackable.m_currWaypointSegment.previous != null && trackable.m_currWaypointSegment.previous.trackPart != null)
			{
				isResetRot = false;
				TrackBuilderBehaviour.Instance.SelectTrackPart(trackable.m_currWaypointSegment.previous.trackPart, false);
			}
			else
			{
				RaycastHit hitInfo;
				if (OnWheelsPhysics.Raycast(transform.position, -transform.up, out hitInfo, Mathf.Infinity, LayerManager.TrackMask, QueryTriggerInteraction.Ignore))
				{
					TrackPart trackPart = hitInfo.collider.GetComponentInParent<TrackPart>();
					if (trackPart)
					{
						isResetRot = false;
						TrackBuilderBehaviour.Instance.SelectTrackPart(trackPart, false);
					}
				}
			}

			if (isResetRot)
			{
				rotationTargetPivot = Quaternion.Euler(ROTATION_DEFAULT, 0, 0);
				isResetingRotationPivot = true;
				rotationTarget = trackable.PointRotation;
				isResetingRotation = true;
			}
		}
	}
	internal void SetNavDirection(Vector2 input)
	{
		if (trackable)
			trackable.MoveWithTouchDelta(input, false);
	}
	void TrackNavigationFixedUpdate()
	{
		TrackNavigationCentering();
		if (roadCullingEnabled)
			CullingTracksParts();

	}
	void TrackNavigationCentering()
	{
		if (isCentering)
			return;
		// Height approaches its target at 15 units per second and snaps within 0.25, moving 0.3
		// per step at 0.02 s.
		if (Mathf.Abs(cameraHeight - cameraHeightTarget) > 0.25f)
		{
			cameraHeight = Mathf.MoveTowards(cameraHeight, cameraHeightTarget, 15f * Time.fixedDeltaTime);
			if (Mathf.Abs(cameraHeight - cameraHeightTarget) < 0.25f)
				cameraHeight = cameraHeightTarget;
		}
		UpdateRotation(Time.fixedDeltaTime);
		// Until the trackable has a segment it is reset each step and the rig stays put; after
		// that, the root follows its point and rotation exactly.
		if (trackable.m_currWaypointSegment == null)
		{
			trackable.ResetPosition(null, .01f);
		}
		else
		{
			transform.rotation = trackable.PointRotation;
			transform.position = trackable.m_currPosition;
			height.localPosition = Vector3.up * cameraHeight;
		}
	}
	void CullingTracksParts()
	{
		var trackPosition = trackable.m_currPosition;
		// The cast starts 0.2 units behind the camera with radius 1 and stops 2 units short of the
		// track point; a point 10 units away gives an 8 unit cast.
		var camDir = camera.transform.position + camera.transform.forward * -.2f;
		var dist = Vector3.Distance(trackPosition, camDir) - 2; //remove 2 for a margin
		var dir = (trackPosition - camDir).normalized;
		RaycastHit[] hits = Physics.SphereCastAll(camDir, .5f * 2, dir, dist, LayerManager.CullingTracksMask);
		// Parts culled last step are restored first, so only this step's hits stay culled.
		TrackPartInCullingClear();
		if (hits.Length == 0)
			return;
		// Each culled part receives the parts of the previous and next segments; an entry stays
		// null when that neighbour is missing.
		TrackPart[] idx = new TrackPart[2];
		if (trackable.m_currWaypointSegment != null)
		{
			if (trackable.m_currWaypointSegment.previous != null)
				idx[0] = trackable.m_currWaypointSegment.previous.trackPart;
			if (trackable.m_currWaypointSegment.next != null)
				idx[1] = trackable.m_currWaypointSegment.next.trackPart;
		}
		colliderGoPartCulling = new List<Collider>();
		foreach (var hit in hits)
		{
			TrackPart tmp = hit.collider.GetComponentInParent<TrackPart>();
			if (tmp == null || tmp.Equals(null))
				continue;
			tmp.Culling(true, idx);
			colliderGoPartCulling.Add(hit.collider);
		}
	}
	void TrackPartInCullingClear()
	{
		foreach (var col in colliderGoPartCulling)
		{
			// Colliders or parts destroyed since culling are skipped.
			if (col == null || col.Equals(null))
				continue;
			var tmp = col.GetComponentInParent<TrackPart>();
			if (tmp == null || tmp.Equals(null))
				continue;
			tmp.Culling(false, null);
		}
		colliderGoPartCulling.Clear();
	}
	internal void SetTrackNavigationHeight(float percent, bool snap = false)
	{
		// Maps percent onto a height from 2.5 to 15, so 0.5 gives 8.75; Lerp clamps percent
		// outside 0 to 1. Without snap, TrackNavigationCentering eases the height to the new
		// target.
		cameraHeightTarget = Mathf.Lerp(2.5f, 15, percent);
		if (snap)
			cameraHeight = cameraHeightTarget;
	}
}
