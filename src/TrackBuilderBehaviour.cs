/*
 * Runs an in-game track editor around a TrackBehaviour on the same object. StartBuilder selects a
 * part, builds boundary colliders and build cursors, and opens the road editor screen. UI calls
 * either build previews or set flags. Previews are chains of factory-made parts attached at the
 * selected connector (currentTarget), linked forward or, when isInverted, backward. FixedUpdate
 * consumes one flag per step to commit previews or remove the selected part. Each change then goes
 * through AfterRoadChanged, which saves, rebuilds segments, revalidates the track and recreates
 * the cursors.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class TrackBuilderBehaviour : KartMonoBehaviour
{
	/// <summary>
	/// Cached singleton: assigned in Awake, or looked up on first access through Instance.
	/// </summary>
	static TrackBuilderBehaviour instance;

	/// <summary>
	/// False from Awake until StartBuilder finishes, so callers can tell when the editor has a
	/// selection, limits and screen set up.
	/// </summary>
	internal static bool IsReady { get; private set; }

	public TrackEditorCamera editCamera;
	public GameObject Helpers;
	public GameObject trackBuilderPrefab;
	Transform previewContainer;
	Transform limits;
	/// <summary>
	/// Filled by CreateLimits; the box is centred on the Limits object and is a bit smaller than
	/// the wall layout.
	/// </summary>
	public Bounds limitsBounds;

	/// <summary>
	/// True when the active connector is a pivot, the start of a part. Previews are then created
	/// inverted and chained backward through PivotCont and the nexts/previous links are swapped.
	/// </summary>
	bool isInverted;
	internal List<TrackPart> previews;
	/// <summary>
	/// Connector on `current` where new previews attach; SelectTrackPart, OnCursorBuilderStarted
	/// and the connector overload set it.
	/// </summary>
	internal Transform currentTarget;

	List<TrackBuilderUI> trackBuilderUIs;

	TrackEntity trackEntity;



	internal static TrackBuilderBehaviour Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<TrackBuilderBehaviour>();
			}
			return instance;
		}
	}

	internal TrackPartWidth width { get; private set; }

	internal TrackPart current { get; private set; }

	internal TrackBehaviour track { get; private set; }

	

	/// <summary>
	/// Initialises the state that StartBuilder and the preview methods rely on. The edit camera
	/// stays hidden until OnRoadEditorEnabled, and width defaults to Medium until a selection reads
	/// the part's width.
	/// </summary>
	void Awake()
	{
		IsReady = false;

		instance = this;

		editCamera.gameObject.SetActive(false);

		width = TrackPartWidth.Medium;

		track = gameObject.GetComponent<TrackBehaviour>();
		
		previewContainer = new GameObject("Preview").transform;
		previewContainer.SetParent(this.transform);


		previews = new List<TrackPart>();

		trackBuilderUIs = new List<TrackBuilderUI>();
	}

	/// <summary>
	/// Needs Awake to have run first, because it reads `track`.
	/// </summary>
	internal void StartBuilder()
	{
		trackEntity = track.entity;

		// && binds tighter than ||. The first track part is used when there are no segments, or
		// when the first segment has no end and is not cyclic. Otherwise building resumes at that
		// segment's end.
		if (track.entity.contents.segments.Count == 0 
			|| track.entity.contents.segments[0].end == null
			&& !track.entity.contents.segments[0].isCyclic)
		{
			current = track.trackParts[0];
		}
		else
		{
			current = track.entity.contents.segments[0].end;
		}

		SelectTrackPart(current, true);

		CreateLimits();

		track.DisablePortals();

		ScreenManager.NextScreen(typeof (ScreenRoadEditor));

		// Set before the cursors are created, so it is already true while CreateBuildCursors runs.
		IsReady = true;

		CreateBuildCursors();
	}

	/// <summary>
	/// Pending-action flags set by UI calls. FixedUpdate handles at most one per step, in the order
	/// UI add, then plain add, then remove.
	/// </summary>
	bool hasPartsToAdd;
	bool hasPartToAddFromUI;
	bool removeTrackPart;

	void FixedUpdate()
	{
		if (hasPartToAddFromUI)
		{
			hasPartToAddFromUI = false;

			// The UI add is passed to Invoke with a 0.1 delay instead of running inside this step.
			// The plain-add path runs immediately.
			Invoke(AddTrackPartsFromUI, 0.1f);
		}
		else if (hasPartsToAdd)
		{
			hasPartsToAdd = false;

			AddTrackParts();
		}
		else if (removeTrackPart)
		{
			removeTrackPart = false;

			RemoveTrackPart();
		}
	}

	void OnDestroy()
	{
		if(editCamera != null)
			DestroyImmediate(editCamera.gameObject);
		if(Helpers != null)
			DestroyImmediate(Helpers);
	}

	/// <summary>
	/// Builds a single-part preview that is committed on a later step through AddTrackPartsFromUI.
	/// If it cannot be added, it stays on screen.
	/// </summary>
	internal void TrackPartButtonClicked(int trackId)
	{
		SetPreview(trackId);
		
		hasPartToAddFromUI = true;
	}

	internal void MarkReadyToAddTrackParts()
	{
		hasPartsToAdd = true;
	}

	/// <summary>
	/// Does not change `width` itself. The connector piece is previewed and committed, and the new
	/// width is picked up when the committed part is selected.
	/// </summary>
	internal void ChangeTrackWidth(TrackPartWidth width)
	{
		if (this.width == width)
		{
			return;
		}

		// Argument order follows build direction. Building forward asks for a connector from the
		// current width to the new one. Building backward asks from the new width to the current
		// one, because the part is appended behind.
		int connectorWidthId = isInverted 
			? TrackPartsFactory.GetWidthConnectorId(width, this.width) 
			: TrackPartsFactory.GetWidthConnectorId(this.width, width);
		
		// An id of 0 means the factory has no connector for this pair, so the request is ignored.
		if (connectorWidthId == 0)
		{
			return;
		}
		
		SetPreview(connectorWidthId);
		
		hasPartToAddFromUI = true;
	}

	internal void ClickRemoveTrackPart()
	{
		removeTrackPart = true;
	}

	internal void ResetNavigation()
	{
		Transform target = current.BuildPoint(null, isInverted);

		editCamera.CentralizeIn(target.position, target.forward, target.up, true);
	}

	#region Preview Methods

	/// <summary>
	/// Any earlier preview is destroyed first. Validation runs only when the part limit allows it;
	/// otherwise ValidateTrackPartLimit has already marked the part invalid.
	/// </summary>
	void SetPreview(int id)
	{
		ClearPreview();

		TrackPart preview = TrackPartsFactory.CreateTrackPart(id, new TransformContainer(currentTarget), isInverted);

		preview.SetForTrackEditMode();

		preview.transform.SetParent(previewContainer);

		previews.Add(preview);
			
		if(ValidateTrackPartLimit(preview))
			preview.ValidatePreview();

		editCamera.CentralizeIn(current.TargetCont.position);
	}

	/// <summary>
	/// Creates the parts in order, each placed at the previous part's exit. Passing i to the limit
	/// check counts the earlier previews too. Example: 48 parts, a limit of 50 and three ids give
	/// 49 and 50 (valid), then 51 (invalid).
	/// </summary>
	internal void SetPreviews(int[] ids)
	{
		ClearPreview();
		
		TransformContainer parentTarget = new TransformContainer(currentTarget);

		TrackPart previousPreview = null;

		for (int i = 0; i < ids.Length; i++)
		{
			TrackPart preview = TrackPartsFactory.CreateTrackPart(ids[i], parentTarget, isInverted);
			
			preview.name = string.Format("Preview{0}.{1}", i, preview.name);

			preview.SetForTrackEditMode();

			preview.transform.SetParent(previewContainer);

			if(ValidateTrackPartLimit(preview, i))
				preview.ValidatePreview();

			previews.Add(preview);

			// Forward chains continue from the part's TargetCont; inverted chains grow backward
			// from its PivotCont.
			parentTarget = isInverted ? preview.PivotCont : preview.TargetCont;

			if (isInverted)
			{
				preview.nexts[0] = previousPreview;

				if (previousPreview != null)
				{
					previousPreview.previous[0] = preview;
				}
			}
			else
			{
				preview.previous[0] = previousPreview;

				if (previousPreview != null)
				{
					previousPreview.nexts[0] = preview;
				}
			}
			previousPreview = preview;
		}
	}

	/// <summary>
	/// Turns a cursor position into a preview choice using whole grid tiles relative to
	/// currentTarget. A positive z means straights, curves or slopes ahead; otherwise it is a
	/// U-turn to the side.
	/// </summary>
	internal void SetPreviewForPosition(Vector3 targetPos, Vector3 cursorFoward, Vector3 previewDir)
	{
		Vector3 relativeTile = VectorExtensions.InGridNormalize(currentTarget.InverseTransformPoint(targetPos));

		if (relativeTile.z == 0 && relativeTile.x == 0)
		{
			ClearPreview();

			return;
		}
		
		// Inverte a peça e corrige o Z
		relativeTile.z += isInverted ? 1 : -1;

		if(isInverted)
			relativeTile.z *= -1;

		// The slope case needs a target at grid height 0, a preview direction with vertical
		// content and a cursor facing straight down.
		if (relativeTile.z > 0)
		{
			// verifica se o cursor de criação de peças está de fora da grid na transição entre 
			// a pista do chão e a da maquina voadora
			float dot = Vector3.Dot(cursorFoward, Vector3.down);
			Vector3 targetPosInGrid = VectorExtensions.InGridNormalize(targetPos);

			if (targetPosInGrid.y == 0 
				&& !MathUtils.AreEqual(previewDir.y, 0) 
				&& MathUtils.AreEqual(dot, 1.0f))
			{
				SetFloatingForwardPreview(relativeTile, targetPosInGrid, previewDir);
			}
			else
			{
			SetForwardPreview(relativeTile);
		}
		}
		else
		{
			if (relativeTile.x == 0)
			{
				ClearPreview();
			}
			else
			{
				SetBackwardPreview(relativeTile);
			}
		}
	}

	/// <summary>
	/// Only the forward tile count is used; the other two arguments are ignored.
	/// </summary>
	void SetFloatingForwardPreview(Vector3 relativeTile, Vector3 targetPosInGrid, Vector3 previewDir)
	{
		CreateStraightWithSlope((int)relativeTile.z);
	}

	/// <summary>
	/// The curve radius is the smaller of |x| and |z| after clamping to ±4, with x's sign. Example:
	/// x=3, z=5 gives curve 3, two straights before it and none after. x=-6, z=2 gives curve -2,
	/// none before it and four after, because the straight counts use the unclamped values.
	/// </summary>
	void SetForwardPreview(Vector3 relativeTile)
	{
		int xTiles = Mathf.RoundToInt(Mathf.Clamp(relativeTile.x, -4, 4));

		int zTiles = Mathf.RoundToInt(Mathf.Clamp(relativeTile.z, -4, 4));

		int curveOffset = Mathf.Abs(zTiles) > Mathf.Abs(xTiles) ? xTiles : (int)Mathf.Sign(xTiles) * Mathf.Abs(zTiles);

		if (curveOffset == 0)
		{
			CreateFullStraight((int)relativeTile.z);
		}
		else
		{
			CreateCurveWithStraight(curveOffset, (int)relativeTile.z - Mathf.Abs(curveOffset), (int)Mathf.Abs(relativeTile.x) - Mathf.Abs(curveOffset));
		}
	}

	/// <summary>
	/// Builds a U-turn from two same-direction quarter curves, whose radius grows with |x|.
	/// Example: x=6 gives radius 2, and since 6 is even and above 3 a straight goes between the
	/// curves. x=3 gives radius 1 with two curves. The sign of the id selects the turn side.
	/// </summary>
	void SetBackwardPreview(Vector3 relativeTile)
	{
		int backwardId = TrackPartsFactory.GetCommonPartIdByOffset(Vector3.zero, width);
	
		float absoluteOffset = Mathf.Abs(relativeTile.x);

		if (absoluteOffset < 5)
		{
			absoluteOffset = 1;
		}
		else if (absoluteOffset < 7)
		{
			absoluteOffset = 2;
		}
		else if (absoluteOffset < 9)
		{
			absoluteOffset = 3;
		}
		else
		{
			absoluteOffset = 4;
		}

		int curveId = (int)Mathf.Sign(relativeTile.x) *
		              TrackPartsFactory.GetCommonPartIdByOffset(new Vector3(absoluteOffset, 0, absoluteOffset), width, new Vector3(0, 90, 0));
		
		if (Mathf.Abs(relativeTile.x) > 10 || (MathUtils.IsPair((int)relativeTile.x) && Mathf.Abs(relativeTile.x) > 3))
		{
			SetPreviews(new[]
			{
				curveId,
				backwardId,
				curveId
			});
		}
		else
		{
			SetPreviews(new[]
			{
				curveId,
				curveId
			});
		}
	}

	/// <summary>
	/// A negative count is raised to one straight.
	/// </summary>
	void CreateFullStraight(int count)
	{
		if (count < 0)
			count = 1;

		int straightId = TrackPartsFactory.GetCommonPartIdByOffset(Vector3.zero, width);

		int[] ids = new int[count];

		for (int i = 0; i < count; i++)
		{
			ids[i] = straightId;
		}

		SetPreviews(ids);
	}

	/// <summary>
	/// Always at least two parts, with the slope last. Example: count 3 gives straight, straight,
	/// slope.
	/// </summary>
	void CreateStraightWithSlope(int count)
	{
		int slopeId = width == TrackPartWidth.Medium ? 7 : width == TrackPartWidth.Small ? 107 : 207;

		int straightId = TrackPartsFactory.GetCommonPartIdByOffset(Vector3.zero, width);

		if (count < 2)
			count = 2;

		int[] ids = new int[count];

		for (int i = 0; i < count-1; i++)
		{
			ids[i] = straightId;
		}

		ids[count-1] = slopeId;

		SetPreviews(ids);
	}

	/// <summary>
	/// Id layout is [straightCount straights, one curve, postStraightCount straights]; negative
	/// counts become zero. Example: (3, 2, 0) gives straight, straight, curve.
	/// </summary>
	void CreateCurveWithStraight(int offset, int straightCount, int postStraightCount)
	{
		int straightId = TrackPartsFactory.GetCommonPartIdByOffset(Vector3.zero, width);

		Vector3 curveDir = new Vector3(0, 90, 0);

		int curveId = (int)Mathf.Sign(offset) * 
			TrackPartsFactory.GetCommonPartIdByOffset(new Vector3(Mathf.Abs(offset), 0, Mathf.Abs(offset)), width, curveDir);

		if (postStraightCount < 0)
		{
			postStraightCount = 0;
		}

		if (straightCount < 0)
		{
			straightCount = 0;
		}

		int[] ids = new int[straightCount + 1 + postStraightCount];

		for (int i = 0; i < straightCount; i++)
		{
			ids[i] = straightId;
		}

		ids[straightCount] = curveId;

		for (int i = straightCount + 1; i < ids.Length; i++) 
		{
			ids[i] = straightId;
		}

		SetPreviews(ids);
	}

	#endregion


	/// <summary>
	/// Falls back to the first track part when nothing is selected, then forces a full reselect so
	/// the camera, grid and buttons are reset.
	/// </summary>
	void RestoreSelected()
	{
		if (current == null)
		{
			current = track.trackParts[0];
		}

		SelectTrackPart(current, true);
	}

	#region Limits Methods

	/// <summary>
	/// DestroyImmediate removes the objects at once, so a preview rebuilt in the same frame does
	/// not overlap the old one.
	/// </summary>
	internal void ClearPreview()
	{
		if (previews != null)
		{
			for (int i = 0; i < previews.Count; i++)
			{
				DestroyImmediate(previews[i].gameObject);
			}
		}

		previews.Clear();
	}

	internal void SetActivePreviews(bool active = true)
	{
		if (previews != null)
		{
			for (int i = 0; i < previews.Count; i++)
			{
				previews[i].gameObject.SetActive(active);
			}
		}
	}

	/// <summary>
	/// An empty preview list is rejected with an empty message. Otherwise the first part flagged as
	/// not addable supplies its collision message.
	/// </summary>
	private bool CanPreviewsBeAdded(out string message)
	{
		message = string.Empty;

		if (previews == null || previews.Count == 0)
		{
			return false;
		}

		for (int i = 0; i < previews.Count; i++)
		{
			if (!previews[i].canBeAdded)
			{
				message = previews[i].collisionMessage;

				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// targetIndex only confirms that currentTarget belongs to `current`. The first preview is then
	/// joined to `current`, and every preview is moved into the track's part list and segments
	/// container.
	/// </summary>
	void ApplyPreviews()
	{
		int targetIndex = isInverted ? current.GetPivotIndex(currentTarget) : current.GetTargetIndex(currentTarget);

		if (targetIndex == -1)
		{
			Debug.LogError("Target or Pivot not found!");

			return;
		}

		if (!TrackPartHelper.TryJoinParts(current, previews[0], true))
		{
			Debug.LogError("Preview could not be joined!");
		}

		foreach (TrackPart previewPart in previews)
		{
			track.trackParts.Add(previewPart);
			
			previewPart.transform.SetParent(track.segmentsContainer);
			
			previewPart.ApplyTrackPart();
		}

	}

	/// <summary>
	/// Uses thickness 5, half-extent 125 and height 65. Four walls at x=±125 and z=±125 plus a
	/// ceiling at y=65 enclose the build area, all on the TrackEditor layer.
	/// </summary>
	void CreateLimits()
	{
		limits = new GameObject("Limits").transform;
		limits.SetParent(this.transform);

		GameObject limitsPrefab = PrefabManager.PrefabEntity.Limit;

		Instantiate(limitsPrefab, limits);

		GameObject limitColliderPrefab = new GameObject("LimitCollider");
		
		limitColliderPrefab.AddComponent<BoxCollider>();

		limitColliderPrefab.layer = LayerManager.TrackEditor;

		float limitThickness = 5f;

		float limitSize = 25.0f * limitThickness;

		float limitHalf = limitSize * 1.0f;

		float limitHeight = 13 * limitThickness;

		limitColliderPrefab.transform.SetParent(limits);

		limitColliderPrefab.transform.position = new Vector3(limitSize, limitHeight * 0.5f, 0);

		limitColliderPrefab.transform.localScale = new Vector3(limitThickness, limitHeight, limitHalf*2f);

		// Each Instantiate copies the previous collider, BoxCollider and layer included, and only
		// its position and scale are then overwritten.
		limitColliderPrefab = Instantiate(limitColliderPrefab, limits);

		limitColliderPrefab.transform.position = new Vector3(-limitSize, limitHeight * 0.5f, 0);

		limitColliderPrefab.transform.localScale = new Vector3(limitThickness, limitHeight, limitHalf*2f);

		limitColliderPrefab = Instantiate(limitColliderPrefab, limits);

		limitColliderPrefab.transform.position = new Vector3(0, limitHeight * 0.5f, limitHalf);

		limitColliderPrefab.transform.localScale = new Vector3(limitSize*2f, limitHeight, limitThickness);

		limitColliderPrefab = Instantiate(limitColliderPrefab, limits);

		limitColliderPrefab.transform.position = new Vector3(0, limitHeight * 0.5f, -limitHalf);

		limitColliderPrefab.transform.localScale = new Vector3(limitSize * 2f, limitHeight, limitThickness);

		limitColliderPrefab = Instantiate(limitColliderPrefab, limits);

		limitColliderPrefab.transform.position = new Vector3(0, limitHeight, 0);

		limitColliderPrefab.transform.localScale = new Vector3(limitSize * 2f, limitThickness, limitHalf*2f);

		// Size is 1.8 times each measure: 225 x 117 x 225. It is centred on the Limits object, so
		// only the upper half of that height lies above it.
		limitsBounds = new Bounds(limits.position, new Vector3(limitSize*1.8f, limitHeight*1.8f, limitHalf*1.8f));
	}

	void ShowTrackLimits(bool show)
	{
		limits.gameObject.SetActive(show);
	}

	#endregion


	#region Build Cursors

	/// <summary>
	/// Makes the cursor's part and connector current, clears any preview and updates the grid and
	/// buttons. The camera is not moved.
	/// </summary>
	internal void OnCursorBuilderStarted(TrackPart part, Transform target, bool inverted, TrackPartWidth width)
	{
		if (current != null  && current.gameObject != null)
		{
			Deselect();
		}

		current = part;

		current.Selected(true);

		ClearPreview();

		currentTarget = target;

		isInverted = inverted;

		bool widthChanged = this.width != width;
		
		this.width = width;

		SetGrid(currentTarget);

		ScreenRoadEditor.instance.UpdateButtonsEnabled(current.isEdge, current.Entity.isStartline,false, widthChanged);
	}

	/// <summary>
	/// Changes the selection state only; the preview, grid, camera and buttons stay as they were.
	/// </summary>
	internal void SelectTrackPart(TrackPartConnector2 partConn)
	{
		if (current != null && current.gameObject != null)
		{
			Deselect();
		}

		current = partConn.part;

		currentTarget = partConn.connector;

		isInverted = partConn.isPivot;

		width = partConn.width;

		current.Selected(true);


	}

	/// <summary>
	/// Ignores null and preview parts, and re-selecting the current part unless `force` is set. The
	/// first open exit (target) is preferred over the first open entry (pivot).
	/// </summary>
	internal void SelectTrackPart(TrackPart part, bool force = false)
	{
		if (part == null || (part == current && !force) || part.isPreview)
		{
			return;
		}

		if (current != null && current.gameObject != null)
		{
			Deselect();
		}

		current = part;

		current.Selected(true);

		ClearPreview();

		for (int i = 0; i < current.nexts.Length; i++)
		{
			if (current.nexts[i] == null)
			{
				currentTarget = current.targets[i];

				editCamera.CentralizeIn(currentTarget.position, currentTarget.forward, currentTarget.up, true);

				isInverted = false;

				bool widthChanged = width != current.Entity.endWidth;

				width = current.Entity.endWidth;

				ScreenRoadEditor.instance.UpdateButtonsEnabled(true, current.Entity.isStartline, false, widthChanged);

				SetGrid(currentTarget);

				return;
			}
		}

		for (int i = 0; i < current.previous.Length; i++)
		{
			if (current.previous[i] == null)
			{
				currentTarget = current.pivots[i];

				editCamera.CentralizeIn(currentTarget.position, currentTarget.forward * -1, currentTarget.up, true);

				isInverted = true;

				bool widthChanged = width != current.Entity.width;

				width = current.Entity.width;

				ScreenRoadEditor.instance.UpdateButtonsEnabled(true, current.Entity.isStartline, false, widthChanged);

				SetGrid(currentTarget);

				return;
			}
		}

		// The part is fully connected, so currentTarget is left unchanged. The camera uses the
		// pivot when the target's up axis is vertical, and the target otherwise.
		Transform t;
		float dot = Vector3.Dot(current.target.up, Vector3.up);
		if (Mathf.Approximately(dot, 1) || Mathf.Approximately(dot, -1))
		{
			t = current.pivot;
		} else 
		{
			t = current.target;
		}

		editCamera.CentralizeIn(t.position, t.forward, t.up, true);

		ScreenRoadEditor.instance.UpdateButtonsEnabled(current.isEdge, current.Entity.isStartline, true);
		SetGrid(t);
	}

	/// <summary>
	/// The grid counts as horizontal when the connector's up axis is parallel to world up, and as
	/// elevated above height 0.5.
	/// </summary>
	void SetGrid(Transform target)
	{
		float dot = Vector3.Dot(target.up, Vector3.up);
		bool horizontal = Mathf.Approximately(dot, 1) || Mathf.Approximately(dot, -1);
		TrackBuilderGridManager.instance.SetGrid(target.position, target.up, target.position.y > 0.5f, horizontal);
	}

	void Deselect()
	{
		current.Selected(false);
	}

	/// <summary>
	/// Existing cursors are destroyed first, so repeated calls do not stack cursors on the same
	/// open ends.
	/// </summary>
	void CreateBuildCursors()
	{
		DestroyBuildCursors();

		TrackPart[] edges = TrackPartHelper.GetEdges(track.trackParts);

		foreach (TrackPart edge in edges)
		{
			trackBuilderUIs.AddRange(TrackBuilderUI.CreateBuilderUIsForTrackPart(edge));
		}
	}

	internal void DestroyBuildCursors()
	{
		foreach (TrackBuilderUI candidate in trackBuilderUIs)
		{
			// Destroy is deferred, but the list is cleared at once, so later calls never see these
			// cursors.
			Destroy(candidate.gameObject);
		}
		trackBuilderUIs.Clear();
	}

	#endregion


	#region Track Edition


	/// <summary>
	/// Counts the existing parts plus this preview and the `offset` previews ahead of it in the
	/// chain.
	/// </summary>
	bool ValidateTrackPartLimit(TrackPart part, int offset = 0)
	{
		if (track.trackParts.Count + 1 + offset > PlayerProfile.gameData.gameVars.trackMaxParts)
		{
			part.SetAsInvalidPreview("Limit of track parts reached!");

			return false;
		}

		return true;
	}

	/// <summary>
	/// If any preview fails, the message is shown and the previews are cleared, unless
	/// `clearPreview` is false or the debugger flag is set. On success the previews become track
	/// parts, so the list is emptied without destroying them.
	/// </summary>
	internal void AddTrackParts(bool clearPreview = true)
	{
		string message;

		if (!CanPreviewsBeAdded(out message))
		{
			ScreenCommonEditor.instance.SetMessage(message, true);

			if (clearPreview && !TrackBuildBehaviourDebugger.AvoidClearPreview)
			{
				ClearPreview();
			}

			return;
		}

		ApplyPreviews();

		TrackPart last = previews[previews.Count - 1];

		TrackPartHelper.ConnectEdges(track.trackParts);

		previews.Clear();
		
		// Selecting the last new part moves the build point to the far end of what was just added.
		SelectTrackPart(last, true);

		AfterRoadChanged(true);
	}

	internal void AddTrackPartsFromUI()
	{
		AddTrackParts(false);
	}


	/// <summary>
	/// The startline part is never removed. Neighbour links to the removed part are cleared first.
	/// The last linked neighbour found, checking nexts then previous, becomes the new selection.
	/// </summary>
	void RemoveTrackPart()
	{
		if (current == null || current.Entity.isStartline)
		{
			return;
		}

		if (current == null)
		{
			return;
		}

		TrackPart nextSelected = null;

		foreach (TrackPart part in current.nexts)
		{
			if (part == null)
			{
				continue;
			}

			nextSelected = part;

			for (int i = 0; i < part.previous.Length; i++)
			{
				if (part.previous[i] == current)
				{
					part.previous[i] = null;
				}
			}
		}

		foreach (TrackPart part in current.previous)
		{
			if (part == null)
			{
				continue;
			}

			nextSelected = part;
			
			for (int i = 0; i < part.nexts.Length; i++)
			{
				if (part.nexts[i] == current)
				{
					part.nexts[i] = null;
				}
			}
		}

		track.trackParts.Remove(current);

		DestroyImmediate(current.gameObject);

		if (nextSelected == null)
		{
			ScreenRoadEditor.instance.UpdateButtonsEnabled(false, true, true);
		}
		else
		{
			SelectTrackPart(nextSelected, true);
		}

		AfterRoadChanged();
	}

	/// <summary>
	/// Breadth-first search over nexts and previous collects the whole connected group of `pivot`.
	/// Each part is then replaced by its inverse id, or its own id if none is registered, placed at
	/// its last target and turned 180 degrees.
	/// </summary>
	internal TrackPart InvertTracksConnected(TrackPart pivot)
	{
		List<TrackPart> validated = new List<TrackPart>();
		List<TrackPart> pending = new List<TrackPart>();
		List<TrackPart> newParts = new List<TrackPart>();

		pending.Add(pivot);

		// Find all connected parts
		while (pending.Count != 0)
		{
			TrackPart current = pending[0];

			pending.RemoveAt(0);

			validated.Add(current);

			for (int i = 0; i < current.nexts.Length; i++)
			{
				if (current.nexts[i] != null
				    && !validated.Contains(current.nexts[i])
				    && !pending.Contains(current.nexts[i]))
				{
					pending.Add(current.nexts[i]);
				}
			}

			for (int i = 0; i < current.previous.Length; i++)
			{
				if (current.previous[i] != null
				    && !validated.Contains(current.previous[i])
				    && !pending.Contains(current.previous[i]))
				{
					pending.Add(current.previous[i]);
				}
			}
		}

		foreach (TrackPart part in validated)
		{
			int trackId = part.Entity.InverseId;

			if (!TrackPartsFactory.trackPartsData.ContainsKey(trackId))
			{
				trackId = part.Entity.id;
			}

			TrackPart[] previous = part.previous;
			TrackPart[] nexts = part.nexts;

			TrackBehaviour.instance.trackParts.Remove(part);

			TransformContainer parent = new TransformContainer(part.targets[part.targets.Length-1]);

			parent.rotation *= Quaternion.Euler(0, 180f, 0);
			
			TrackPart newPart = TrackPartsFactory.CreateTrackPart(trackId, parent, false, true);
			
			// The link arrays are swapped and slot 0 of each neighbour is pointed at the new part.
			// Because neighbours are patched as each part is replaced, later replacements relink
			// to earlier new parts. Bifurcations keep the factory's links.
			if (!newPart.Entity.isBifurcation)
			{
				newPart.nexts = previous;

				newPart.previous = nexts;

				if (newPart.nexts[0] != null)
				{
					if (newPart.nexts[0].nexts[0] == part)
					{
						newPart.nexts[0].nexts[0] = newPart;
					}
					else if (newPart.nexts[0].previous[0] == part)
					{
						newPart.nexts[0].previous[0] = newPart;
					}
				}

				if (newPart.previous[0] != null)
				{
					if (newPart.previous[0].nexts[0] == part)
					{
						newPart.previous[0].nexts[0] = newPart;
					}
					else if (newPart.previous[0].previous[0] == part)
					{
						newPart.previous[0].previous[0] = newPart;
					}
				}
			}


			newPart.ApplyTrackPart();
			
			newParts.Add(newPart);
			
			DestroyImmediate(part.gameObject);
			
			TrackBehaviour.instance.trackParts.Add(newPart);

		}

		foreach (TrackPart part in newParts)
		{
			TrackPartHelper.ClearNullReferences(part);
		}

		// The first validated part is `pivot`, so this returns its replacement.
		return newParts[0];
	}

	/// <summary>
	/// Segments must be rebuilt before VerifyTrackSituation, which reads them. Cursors are
	/// recreated after that to match the new open ends.
	/// </summary>
	void AfterRoadChanged(bool applyBatch = false)
	{
		if (applyBatch)
		{
			TrackLoader.ApplyBatch();
		}

		TrackSaver.AfterRoadChanged(track);

		trackEntity.contents.segments = TrackSegment.ConsolidateSegments(track.trackParts);

		ScreenRoadEditor.instance.UpdateTrackPartLimit();

		editCamera.needToResetNavCam = true;

		VerifyTrackSituation();

		CreateBuildCursors();

		ScreenRoadEditor.instance.UpdateLapContainer(track);

		// A PlayerPrefs key named after the track id makes the analytics event fire only the first
		// time that track becomes valid.
		if (track.InvalidType == TrackInvalidType.none 
		    && PlayerPrefs.GetInt(track.entity.id.ToString(), 0) == 0)
		{
			PlayerPrefs.SetInt(track.entity.id.ToString(), 1);

			ManagerAnalytics.LogTrackValidCreated();
		}
	}

	/// <summary>
	/// Lap count stays in 1..3. Example: 3 plus 1 remains 3.
	/// </summary>
	internal void ChangeLapNumber(int add)
	{
		track.entity.laps = Mathf.Clamp(track.entity.laps + add, 1, 3);
		
		StorageManager.SavePlayerTracks();
	}

	/// <summary>
	/// Checks run in order and stop at the first failure, leaving InvalidType as none only if all
	/// pass. Lap count is also adjusted: at least one lap when the track loops, 0 when it does not.
	/// </summary>
	void VerifyTrackSituation()
	{
		track.InvalidType = TrackInvalidType.none;

		if (track.trackParts.Count < PlayerProfile.gameData.gameVars.trackMinParts)
		{
			track.InvalidType = TrackInvalidType.fewTrackParts;

			return;
		}

		foreach (TrackPart part in track.trackParts)
		{
			foreach (TrackPart prev in part.previous)
			{
				if (prev == null && !part.Entity.isStartline)
				{
					track.InvalidType = TrackInvalidType.trackWithoutPrevious;

					return;
				}
			}
		}

		var segments = track.entity.contents.segments;

		// Segment 0 is the main line. The check just above guarantees at least trackMinParts
		// parts, which is what it relies on to exist.
		TrackSegment main = track.entity.contents.segments[0];

		if (main.isCyclic)
		{
			if (track.entity.contents.segments.Count > 1)
			{
				track.InvalidType = TrackInvalidType.isolatedSegmentFromMain;
			}
			else
			{
				if (track.entity.laps < 1)
				{
					track.entity.laps = 3;
				}
			}

			return;
		}

		// The main segment counts as looping when its si list is non-empty.
		bool hasCycle = main.si != null && main.si.Length > 0;

		if (segments[0].end.isEdge)
		{
			if (!HasMinimumDistanceFromMain(segments[0].end))
			{
				track.InvalidType = TrackInvalidType.endingIsTooSoon;
			
				return;
			}
		}

		
		// Every other segment must be non-cyclic and reach the main line through its inputs. On
		// looping tracks it must also reach it through its outputs. A dead end must be far enough
		// from the startline.
		for (int i = 1; i < segments.Count; i++)

		{
			if (segments[i].isCyclic)
			{
				track.InvalidType = TrackInvalidType.onlyMainCanBeCyclic;

				return;
			}

			
			if (!FindConnectionInToMainSegment(i, segments))
			{
				track.InvalidType = TrackInvalidType.isolatedSegmentFromMain;

				return;
			}

			if (hasCycle && !FindConnectionOutToMainSegment(i, segments))
			{
				track.InvalidType = TrackInvalidType.isolatedSegmentFromMain;

				return;
			}

			if (segments[i].end.isEdge)
			{
				if (!HasMinimumDistanceFromMain(segments[i].end))
				{
					track.InvalidType = TrackInvalidType.endingIsTooSoon;

					return;
				}
			}
		}

		if (hasCycle)
		{
			if (track.entity.laps < 1)
			{
				track.entity.laps = 3;
			}
		}
		else
		{
			track.entity.laps = 0;
		}
	}

	/// <summary>
	/// Walks si indices breadth first. Reaching 0, or any index not above fromId, counts as
	/// connected. A visited segment with no inputs fails at once. Example: segment 2 with si [3],
	/// and segment 3 with si [1], returns true.
	/// </summary>
	bool FindConnectionInToMainSegment(int fromId, List<TrackSegment> segments)
	{
		List<int> pendingSegments = new List<int>
		{
			fromId
		};
		
		List<int> validatedSegments = new List<int>();
		
		while (pendingSegments.Count > 0)
		{
			int s = pendingSegments[0];
			
			pendingSegments.RemoveAt(0);

			validatedSegments.Add(s);

			TrackSegment segment = segments[s];

			if (segment.si == null || segment.si.Length == 0)
			{
				return false;
			}

			for (int i = 0; i < segment.si.Length; i++)
			{
				if (segment.si[i] == 0)
				{
					return true;
				}
				
				if (segment.si[i] > fromId)
				{
					if (!validatedSegments.Contains(segment.si[i]))
					{
						pendingSegments.Add(segment.si[i]);
					}
				}
				else
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Same walk as FindConnectionInToMainSegment, over the so (output) indices.
	/// </summary>
	bool FindConnectionOutToMainSegment(int fromId, List<TrackSegment> segments)
	{
		List<int> pendingSegments = new List<int>
		{
			fromId
		};
		
		List<int> validatedSegments = new List<int>();
		
		while (pendingSegments.Count > 0)
		{
			int s = pendingSegments[0];
			
			pendingSegments.RemoveAt(0);

			validatedSegments.Add(s);

			TrackSegment segment = segments[s];

			if (segment.so == null || segment.so.Length == 0)
			{
				return false;
			}

			for (int i = 0; i < segment.so.Length; i++)
			{
				if (segment.so[i] == 0)
				{
					return true;
				}
				
				if (segment.so[i] > fromId)
				{
					if (!validatedSegments.Contains(segment.so[i]))
					{
						pendingSegments.Add(segment.so[i]);
					}
				}
				else
				{
					return true;
				}
			}
		}
		
		return false;
	}

	/// <summary>
	/// Walks backward from a dead end with a budget of trackMinParts-1 parts and fails if the
	/// startline is met within it. Example: with a minimum of 5, the startline one to four parts
	/// back returns false, while five back has budget 0 and is skipped.
	/// </summary>
	bool HasMinimumDistanceFromMain(TrackPart part)
	{
		List<TrackPart> validatedParts = new List<TrackPart>();

		List<TrackPart> pendingParts = new List<TrackPart>();

		List<int> distanceFromMain = new List<int>();

		for (int i = 0; i < part.previous.Length; i++)
		{
			if (part.previous[i] != null)
			{
				pendingParts.Add(part.previous[i]);

				distanceFromMain.Add(PlayerProfile.gameData.gameVars.trackMinParts - 1);
			}
		}

		while (pendingParts.Count != 0)
		{
			TrackPart currentPart = pendingParts[0];

			int currentDistance = distanceFromMain[0];

			validatedParts.Add(currentPart);

			pendingParts.RemoveAt(0);

			distanceFromMain.RemoveAt(0);

			if (currentDistance == 0)
			{
				continue;
			}

			if (currentPart.Entity.isStartline)
			{
				return false;
			}

			for (int i = 0; i < currentPart.previous.Length; i++)
			{
				// The Equals check stops the walk from expanding through the dead end itself if a
				// loop leads back to it.
				if (currentPart.previous[i] != null 
				    && !currentPart.Equals(part)
				    && !validatedParts.Contains(currentPart.previous[i]))
				{
					pendingParts.Add(currentPart.previous[i]);

					distanceFromMain.Add(currentDistance - 1);
				}
			}
		}

		return true;
	}
	#endregion


	#region Start and Stop Track Test

	/// <summary>
	/// Hides the edit camera and the grid, then hands the track to ObjectManager; StopTest only
	/// re-enables the camera.
	/// </summary>
	internal void StartTest()
	{
		Debug.Log("StartTest");

		editCamera.gameObject.SetActive(false);

		TrackBuilderGridManager.instance.Deactivate();

		ObjectManager.CreateObjects(track);
	}

	internal void StopTest()
	{
		editCamera.gameObject.SetActive(true);
	}

	/// <summary>
	/// Casts a ray from the mouse against the track mask and logs the hit in world, grid and
	/// detailed-grid form, along with the converted-back positions.
	/// </summary>
	void DebugPositionInGrid()
	{
		Camera cam = editCamera.camera;

		Ray ray = cam.ScreenPointToRay(Input.mousePosition);

		RaycastHit hit;

		if (!OnWheelsPhysics.Raycast(ray, out hit, Mathf.Infinity, LayerManager.TrackMask))
		{
			return;
		}

		Debug.Log("World position = " + hit.point);

		Debug.Log("Position = " + TrackOccupation.PositionInGrid(hit.point));

		Debug.Log("Position(Detailed) = " + TrackOccupation.PositionInDetailedGrid(hit.point));

		Debug.Log("Reconverted position = " + TrackOccupation.GridInWorldPosition(TrackOccupation.PositionInGrid(hit.point)));

		Debug.Log("Reconverted detailed position = " + TrackOccupation.DetailedGridInWorlPosition(TrackOccupation.PositionInDetailedGrid(hit.point)));

	}
	#endregion


	/// <summary>
	/// Background renderers are disabled so they do not block the edit view, and re-enabled in
	/// OnRoadEditorScreenDisabled.
	/// </summary>
	internal void OnRoadEditorEnabled()
	{
		editCamera.gameObject.SetActive(true);

		RestoreSelected();

		ShowTrackLimits(true);

		if (track.worldBackground != null)
		{
			Renderer[] renderers= track.worldBackground.GetComponentsInChildren<Renderer>();;

			foreach (Renderer rend in renderers)
			{
				rend.enabled = false;
			}
		}

		CreateBuildCursors();
	}

	/// <summary>
	/// Reverses OnRoadEditorEnabled and discards any uncommitted preview and the cursors.
	/// </summary>
	internal void OnRoadEditorScreenDisabled()
	{
		Deselect();

		ShowTrackLimits(false);

		if (track.worldBackground != null)
		{
			Renderer[] renderers = track.worldBackground.GetComponentsInChildren<Renderer>();

			foreach (Renderer rend in renderers)
			{
				rend.enabled = true;
			}
		}

		ClearPreview();

		DestroyBuildCursors();
	}
}
