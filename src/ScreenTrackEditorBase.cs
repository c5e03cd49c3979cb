/*
 * Turns one- and two-finger touches into control of the track editor camera. While the screen is
 * enabled it takes over NGUI's press callback, which assigns up to two touches. One finger pans
 * the camera by raycasting to the ground, and two fingers zoom, turn or rotate the camera
 * depending on how they move. Update drives these handlers each frame but skips any frame in which
 * a touch begins or ends. The builder and camera references are static and are filled by the first
 * Awake.
 */
using UnityEngine;

public class ScreenTrackEditorBase : ScreenMain 																							//Screen for Track EDITOR
{
	/// <summary>
	/// These references are shared by every instance and set once in Awake.
	/// </summary>
	protected static TrackBuilderBehaviour trackBuilder;																				//helper reference
	protected static TrackEditorCamera editCamera;																						//helper reference
	/// <summary>
	/// When set, presses are ignored, and active panning or two-finger mode stops on its next
	/// update.
	/// </summary>
	internal bool isLocked { get; set; }

	protected UICamera.MouseOrTouch touch1;																								//Touch 1
	protected UICamera.MouseOrTouch touch2;																								//Touch 2
	/// <summary>
	/// Holds each touch's total drag at the last accepted step; new motion is measured against it.
	/// </summary>
	protected Vector2 touch1LastValidDelta;
	protected Vector2 touch2LastValidDelta;
	protected Vector3 cameraPos;																										//camera posiiton in editor
	protected Vector3 newCameraPos;																										//new camera position on editor
	protected Vector3 point1;
	protected Vector3 point2;
	private Vector2 touch1PosStart;
	private Vector2 touch2PosStart;
	protected Vector3 movingStartPosition;																								//Starting point for movement
	/// <summary>
	/// Holds the finger-to-finger angle in degrees, saved when two-finger mode starts and used as
	/// the reference for turning.
	/// </summary>
	private float oldAngle;
	/// <summary>
	/// Sets the largest distance, in world units, that one pan step may put the camera from its
	/// target position.
	/// </summary>
	protected const float MAX_MOVE_DISTANCE = 20f;
	/// <summary>
	/// Drags under 8 pixels (64 squared) from the last accepted delta count as no movement.
	/// </summary>
	protected const float MIN_DELTA_SQR = 64;
	protected const float ROTATION_VERTICAL_DEAD_DELTA = 0;
	protected bool isMoving { get; set; }
	protected bool is2Touch { get; private set; }
	protected const float MIN_2FINGER_POS_DELTA = 1;
	protected GameObject groundAsMovingPivot;


	/// <summary>
	/// True while touch 1 has moved less than 8 pixels from its last accepted total delta, meaning
	/// there is too little new motion to act on; for example, a change of (6,6) gives 72 and counts
	/// as motion.
	/// </summary>
	protected bool IsTouch1DeltaAboveMinimum{ get { return (touch1LastValidDelta - touch1.totalDelta).sqrMagnitude < MIN_DELTA_SQR;} }
	protected bool IsTouch2DeltaAboveMinimum{ get { return (touch2LastValidDelta - touch2.totalDelta).sqrMagnitude < MIN_DELTA_SQR;} }

	protected virtual void Awake()
	{
		// The references are static, so only the first instance fills them.
		if (trackBuilder != null) {
			return;
		}
		trackBuilder = TrackBuilderBehaviour.Instance;
		editCamera = trackBuilder.editCamera;
	}

	internal override void ScreenEnable()
	{
		// Takes over UICamera.onPress, and disabling or destroying the screen sets it back to
		// null.
		GainTouchFocus (true);

		base.ScreenEnable ();
	}

	internal override void ScreenDisable()
	{
		GainTouchFocus (false);

		base.ScreenDisable ();
	}

	protected virtual void Update()
	{
		for (int i = 0; i < Input.touchCount; ++i) {
			// A touch beginning, cancelling or ending this frame skips all handling, so the
			// handlers never act while the set of fingers is changing.
			if (Input.touches[i].phase == TouchPhase.Began || Input.touches[i].phase == TouchPhase.Canceled || Input.touches[i].phase == TouchPhase.Ended)  {
			return;
			}
		}

		Handle2Touches ();
		HandleMove ();
		DebugRotation ();
	}

	private void OnDestroy()
	{
		GainTouchFocus (false);
	}

	internal void CancelAll()
	{
		touch1 = touch2 = null;
		isMoving = is2Touch = false;
	}

	protected void GainTouchFocus(bool option)
	{
		if (option) {
			UICamera.onPress = OnPressDelegate;
		}
		else {
			UICamera.onPress = null;
		}
	}

	protected virtual void OnPressDelegate(GameObject go, bool state)
	{
		// Presses are dropped while locked, not interactable or inactive, and a new press over UI
		// is dropped too. Releases over UI still pass, so a held touch can end.
		if (isLocked || !m_uiWindow.IsInteractable || ((UICamera.isOverUI && state) || !this.gameObject.activeInHierarchy)) {
			return;
		}
		UICamera.MouseOrTouch mot = UICamera.currentTouch;
		if (state == true && mot.isOverUI)  {
			return;
		}
		// A release goes to ManageReleasedTouch. A press fills touch1 first, then touch2, and any
		// third finger is ignored.
		if (state == false) {
			ManageReleasedTouch(UICamera.currentTouch);
		}
		else if(touch1 == null){
			touch1 = mot;
			touch1PosStart = mot.pos;
			StartMoving();
		}
		else if(touch2 == null){
			touch2 = mot;
			touch2PosStart = mot.pos;
			StartDouble();
		}
	}

	protected void ManageReleasedTouch(UICamera.MouseOrTouch touch)
	{
		if (touch1 != touch && touch2 != touch) {
			return;
		}
		// When touch1 is a FakeTouch and the second touch is lifted, all tracking is reset.
		if (touch1 is FakeTouch && touch2 == touch) {
			CancelAll();
			return;
		}
		is2Touch = false;
		// Lifting the first finger while a second is down promotes the second to touch1 and
		// resumes panning from it. Lifting the second finger also returns to panning.
		if (touch1 == touch) {
			if (touch2 == null) {
				StopMoving();
				touch1 = null;
			}
			else {
				touch1 = touch2;
				touch1LastValidDelta = touch2LastValidDelta;
				touch2 = null;
				StartMoving();
			}
		}
		else {
			touch2 = null;
			StartMoving();
		}
	}

	protected virtual bool TestGroundTouch(out RaycastHit hit)													//used for TRACK EDITOR
	{
		Ray ray = editCamera.camera.ScreenPointToRay(touch1.pos);
		// Only layers in MoveCameraMask count as ground for panning.
		return OnWheelsPhysics.Raycast(ray, out hit, Mathf.Infinity, LayerManager.MoveCameraMask);
	}

	protected virtual void StartMoving()
	{
		// Both positions start at the camera position, and HandleMove adds its offsets to
		// newCameraPos.
		cameraPos = newCameraPos = editCamera.transform.position;
		// Zoom stays locked while panning and is released when panning stops or two-finger mode
		// starts.
		editCamera.isZoomLocked = true;
		isMoving = true;
	}

	protected virtual void StopMoving()
	{
		editCamera.isZoomLocked = false;
		if (groundAsMovingPivot != null) {
			// With a pivot object set, grid colliders are reactivated when panning ends.
			TrackBuilderGridManager.instance.ActivateColliders();
		}
		isMoving = false;
	}

	private void StartDouble()
	{
		editCamera.isZoomLocked = false;
		isMoving = false;

		is2Touch = true;
		SaveRotation(touch1.pos, touch2.pos);
	}

	private void SaveRotation(Vector3 p1, Vector3 p2)
	{
		Vector3 dif = p1 - p2;
		// Multiplying by 57.29578 converts radians to degrees.
		oldAngle = Mathf.Atan2 (dif.y, dif.x) * 57.29578f;
	}

	private void Handle2Touches()
	{
		// Does nothing unless two-finger mode is on and at least one finger has moved 8 pixels or
		// more since its last accepted delta.
		if (!is2Touch || (IsTouch1DeltaAboveMinimum && IsTouch2DeltaAboveMinimum)) {
			return;
		}

		if (isLocked) {
			is2Touch = false;
			return;
		}

		Update2TouchMode(Time.deltaTime);
		// Each finger's reference advances only when that finger passes the threshold, so slow
		// motion builds up until it counts.
		touch1LastValidDelta = (touch1LastValidDelta - touch1.totalDelta).sqrMagnitude >= MIN_DELTA_SQR ? touch1.totalDelta : touch1LastValidDelta; 
		touch2LastValidDelta = (touch2LastValidDelta - touch2.totalDelta).sqrMagnitude >= MIN_DELTA_SQR ? touch2.totalDelta : touch2LastValidDelta; 
	}

	private void Update2TouchMode(float dt)
	{
		Vector2 diff1 = touch1PosStart - touch1.pos;
		Vector2 diff2 = touch2PosStart - touch2.pos;
		// A negative dot product of the per-frame deltas means opposite movement (twist or pinch),
		// and a positive one means same-direction movement (rotate); zero does nothing.
		float dotMove = Vector2.Dot(touch1.delta, touch2.delta);
		// touches have not moved enough to decide what we should do
		if (diff1.magnitude < MIN_2FINGER_POS_DELTA || diff2.magnitude < MIN_2FINGER_POS_DELTA) {
			return;
		}
		
		if (dotMove < 0) 
		{
			// A turn of 10 degrees or more takes priority over zoom, and zoom also waits while the
			// camera reports it is rotating.
			if (!HandlePitchRotation(touch1.pos, touch2.pos) && !editCamera.isRotating) {
				// if the two touched not too close, we use them for zoom
				HandleZoom();
			}
		}
		else if (dotMove > 0) 
		{
			HandleRotationBoth(touch1.delta.y, touch2.delta.y, touch1.delta.x, touch2.delta.x);
		}
	}

	private void HandleZoom()
	{
		Vector2 curDist = touch1.pos - touch2.pos;
		// The previous separation is rebuilt by removing this frame's delta from each position;
		// for example, fingers going from 100 to 120 pixels apart give distDelta 20, which raises
		// Zoom by 2.
		Vector2 prevDist = ((touch1.pos - touch1.delta) - (touch2.pos - touch2.delta));
		float distDelta = curDist.magnitude - prevDist.magnitude;

		editCamera.Zoom += distDelta*.1f;
	}

	private void HandleRotationBoth(float d1y, float d2y, float d1x, float d2x)
	{
		float deltaY = 0;
		float deltaX = 0;
		// Height is floored at 1 so the ratio is always defined.
		float aspRatio = ((float)Screen.width) / Mathf.Max((float)Screen.height, 1);

		// Each axis counts only when both fingers move the same way on it. The average is clamped
		// to ±1 vertically and to ±aspect ratio horizontally, for example ±1.78 on a 1920x1080
		// screen.
		if (Mathf.Sign(d1y) == Mathf.Sign(d2y)) {
			deltaY = Mathf.Clamp((d1y + d2y) * .5f, -1, 1);
		}
		if (Mathf.Sign(d1x) == Mathf.Sign(d2x)) {
			deltaX = Mathf.Clamp((d1x + d2x) * .5f, -1*aspRatio, 1*aspRatio);
		}
		editCamera.AddRotationInput(new Vector2(deltaX, deltaY));
	}

	private bool HandlePitchRotation (Vector3 p1, Vector3 p2) 
	{
		Vector3 dif = p1 - p2;
		float newAngle = Mathf.Atan2 (dif.y, dif.x) * 57.29578f;
		// Gives the signed shortest difference from oldAngle, which is not updated here, so input
		// keeps flowing while the fingers stay turned. For example, 30 degrees past the start
		// gives -30, which adds 36 × deltaTime each frame.
		float dif2f = Mathf.DeltaAngle (newAngle, oldAngle);
		// threshold to ignore rotation small rotations
		if (Mathf.Abs (dif2f) < 10f) {
			return false;
		}
		editCamera.AddRotationInput(new Vector2(-dif2f*Time.deltaTime*1.2f, 0));
		return true;
	}

	protected virtual void HandleMove()
	{
		// Pans only when touch 1 has moved at least 8 pixels past its last accepted delta.
		if (!isMoving || IsTouch1DeltaAboveMinimum) {
			return;
		}
		if (isLocked) {
			StopMoving();
			return;
		}
		touch1LastValidDelta = touch1.totalDelta;
		RaycastHit hit;
		
		Vector3 oldPosition = editCamera.transform.position;
		
		// The camera is placed at its target position only for the raycast, so the hit is measured
		// from where the camera is heading. Every exit path after this restores the real position.
		editCamera.transform.position = editCamera.tgtPosition;
		
		if( !TestGroundTouch(out hit) )
		{
			editCamera.transform.position =	oldPosition;
			return; 
		}

		// With a pivot set, hits on any other object are ignored.
		if (groundAsMovingPivot != null && !hit.collider.gameObject.Equals(groundAsMovingPivot)) {
			editCamera.transform.position =	oldPosition;
			return; 
		}

		// Adds the difference between movingStartPosition and the current hit to the accumulated
		// camera position.
		newCameraPos += movingStartPosition - hit.point;
		// For example, a step that would put newCameraPos 30 units from the target is cut back to
		// 20 along the same direction. Height is then kept between 0 and 125.
		if ((newCameraPos-editCamera.tgtPosition).magnitude > MAX_MOVE_DISTANCE) {
			newCameraPos = editCamera.tgtPosition + (newCameraPos-editCamera.tgtPosition).normalized * MAX_MOVE_DISTANCE;
		}
		newCameraPos.y = Mathf.Clamp(newCameraPos.y, 0f, 125f);
		editCamera.MoveTo(newCameraPos);

		editCamera.transform.position =	oldPosition;
	}
	protected void CentralizeCamera(bool moveGrid = true)
	{
		Ray ray = editCamera.camera.ScreenPointToRay(UICamera.currentTouch.pos);
		RaycastHit hit;

		// Casts a sphere of radius 1 under the current touch. Hits tagged Ground are ignored.
		// Other track hits center the camera along the nearest route segment's direction and, when
		// moveGrid is set, snap the grid to the hit, passing true only when the hit is above 0.5
		// in height.
		if (Physics.SphereCast(ray, 1f,  out hit, Mathf.Infinity, LayerManager.TrackMask)) {
			if (hit.collider.tag == TagManager.Ground) {
				return;
			}
			
			WaypointSegment segmentForCenter = TrackBehaviour.instance.circuit.centerCircuit.GetRoutePoint(hit.point);
			Vector3 direction = segmentForCenter.Direction;
			editCamera.CentralizeIn(hit.point, direction, hit.normal, true);
			
			if (moveGrid) {
				TrackBuilderGridManager.instance.SetGrid(hit.point.SnapToGrid(), 
				                                         hit.normal, hit.point.y > 0.5f, false);
			}

		}
	}
	
	private void OnGUI()
	{
		// Draws a debug overlay of both touches and the lock, interactable and over-UI states,
		// only in debug builds.
		if (!Debug.isDebugBuild) {
			return;
		}
		int sWidth = Screen.width;
		int sHeight = Screen.height;
		
		GUIStyle style = new GUIStyle();
		
		Rect rect = new Rect(sWidth * .5f, 0, sWidth, sHeight * 2 / 100);
		style.alignment = TextAnchor.UpperLeft;
		// Sizes scale with screen height: each line is 2% tall, and rows sit at 0%, 3% and 5%.
		style.fontSize = sHeight * 2 / 100;
		style.normal.textColor = new Color (0.0f, 0.0f, .5f, 1.0f);
		
		string text = (touch1==null)?"Touch1 is null":"Touch1 " + DebugTouch(touch1);
		GUI.Label(rect, text, style);
		rect = new Rect(sWidth * .5f, sHeight * 3 / 100, sWidth, sHeight * 2 / 100);
		text = (touch2==null)?"Touch2 is null":"Touch2 " + DebugTouch(touch2);
		GUI.Label(rect, text, style);
		rect = new Rect(sWidth * .5f, sHeight * 5 / 100, sWidth, sHeight * 2 / 100);
		text = "isLocked="+ isLocked + "/IsInteractable" + m_uiWindow.IsInteractable + "/isOverUI" + UICamera.isOverUI;
		GUI.Label(rect, text, style);
	}
	
	private string DebugTouch(UICamera.MouseOrTouch touch)
	{
		return "pos=" + touch.pos + ",delta=" + touch.delta + ",dragStarted=" + touch.dragStarted;
	}
	
	private Vector3 debugRotAux;
	private void DebugRotation()
	{
		if (!Input.GetKey(KeyCode.R) && !Input.GetKey(KeyCode.T)) {
			debugRotAux = Vector3.zero;
			return;
		}
		if (debugRotAux.Equals(Vector3.zero)) {
			debugRotAux = Input.mousePosition - Vector3.right*50;
			SaveRotation(debugRotAux, Input.mousePosition);
		}
		if (Input.GetKey(KeyCode.R)) {
			HandlePitchRotation(debugRotAux, Input.mousePosition);
		}
	}
}
