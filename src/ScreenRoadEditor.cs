/*
 * Drives the road-editing screen of the track editor: it selects track parts or triggers build
 * handles by raycasting taps into the road editor layers, fills a scrollable grid with parts for
 * the chosen category, and shows lap controls for circuit tracks. InitScreen must run first,
 * because it registers the click handler and records the scroll view's start position and clip
 * offset, which every grid refresh restores. Enabling the screen opens the common editor if it is
 * not active, shows only the road and resets the category to Common. Disabling it notifies the
 * track builder and reloads props when TrackLoader asks for it. _buttonsEnabled, set through
 * UpdateButtonsEnabled, gates the category buttons and the part buttons in both grids.
 */
using UnityEngine;
using System;

public class ScreenRoadEditor : ScreenTrackEditorBase 
{
	/// <summary>
	/// Indexes 0, 1 and 2 match the Common, Special and Height categories, and each is disabled
	/// while its own category is shown. Index 3 is hidden when the selection is a start line.
	/// </summary>
	public UIButton[] buttons;
	public GameObject autocompleteModal;
    [Header("Elements")]
	public UISprite m_background;
	[Header("Grids")]
	public UIScrollView m_scrollView;
	public UIGrid m_gridPartsOther;
	public UIGrid m_gridPartsWidth;
	public UILabel m_partTypeLabel;
    [Header("Laps")]
    public Transform lapsContainer;
    public UIButton lessLapsButton;
    public UIButton moreLapsButton;
	public UILabel lapsLabel;
	public UILabel numberLapsLabel;
	/// <summary>
	/// Assigned in InitScreen, so it stays null until the screen has been initialised.
	/// </summary>
	internal static ScreenRoadEditor instance { get; private set; }

	/// <summary>
	/// Common shows the width grid as it is; Height and Special rebuild m_gridPartsOther from the
	/// factory.
	/// </summary>
	TrackPartType _buttonTypeSel = TrackPartType.Common;
	/// <summary>
	/// False when the current selection is not an edge or its options are locked; it disables the
	/// category buttons and every part button.
	/// </summary>
	bool _buttonsEnabled = true;
	/// <summary>
	/// Captured once in InitScreen and restored on every grid refresh, so each new part list starts
	/// at the top.
	/// </summary>
	private Vector3 m_scrollStartPos;
	private Vector2 m_scrollStartOffset;

	public override void InitScreen()
	{
		base.InitScreen();

        instance = this;
		
		// UICamera.onClick is a static event that fires for the whole UI, so OnClickDelegate
		// checks itself that this screen is active and interactable.
		UICamera.onClick += OnClickDelegate;

		m_scrollStartPos = m_scrollView.transform.localPosition;
		m_scrollStartOffset = m_scrollView.GetComponent<UIPanel>().clipOffset;
	}
	
	internal override void ScreenEnable()
	{
		base.ScreenEnable();

		ScreenCommonEditor.instance.EnableCameraNavigationMode (false, true);

		if (ScreenCommonEditor.instance == null || !ScreenCommonEditor.instance.gameObject.activeInHierarchy) 
		{
			ScreenManager.OpenScreen (typeof(ScreenCommonEditor), false);
		}

		trackBuilder.OnRoadEditorEnabled ();
		TrackLoader.ShowOnlyRoad ();

		UpdateTrackPartLimit();
        UpdateLapContainer(trackBuilder.track);

		// Every enable starts on the Common category, whatever was shown before.
		ChangeTrackPartsCategory (TrackPartType.Common);
	}

	internal override void ScreenDisable()
	{
		base.ScreenDisable();

		trackBuilder.OnRoadEditorScreenDisabled ();

		// Props are reloaded only when TrackLoader reports that they need it.
		if (TrackLoader.NeedToReloadProps)
			TrackLoader.ReloadTrackAfterChange (trackBuilder.track);
	}

	/// <summary>
	/// Ignores clicks over UI, while the window is not interactable, or while the screen is
	/// inactive. Otherwise it casts a ray from the edit camera through the touch position against
	/// the road editor mask, and selects the TrackPart that owns the collider it hits.
	/// </summary>
	private void OnClickDelegate(GameObject go)
	{
		if (!m_uiWindow.IsInteractable || UICamera.isOverUI || !gameObject.activeInHierarchy)
			return;
		
		Camera camera = trackBuilder.editCamera.camera;
		Ray ray = camera.ScreenPointToRay (UICamera.currentTouch.pos);
		
		RaycastHit hitInfo;
		if (!OnWheelsPhysics.Raycast(ray, out hitInfo, Mathf.Infinity, LayerManager.RoadEditorMask ))
			return;
		
		// The search includes parent objects, so colliders on child objects still resolve to their
		// part.
		TrackPart trackPart = hitInfo.collider.gameObject.GetComponentInParent<TrackPart> ();
		if (trackPart != null) 
		{
			OnTrackPartSelected (trackPart);
			return ;
		}
	}

	protected override void OnPressDelegate(GameObject go, bool state) 
	{
		// Releases go to ManageReleasedTouch before any interactability check, so they are handled
		// even over UI or while the window is locked.
		if (!state) {
			ManageReleasedTouch (UICamera.currentTouch);
			return;
		}
		
		if ( !m_uiWindow.IsInteractable || UICamera.isOverUI || !gameObject.activeInHierarchy)
			return;

		if (state) 
		{
			Camera camera = trackBuilder.editCamera.camera;
			Ray ray = camera.ScreenPointToRay (UICamera.currentTouch.pos);
			
			RaycastHit hitInfo;
			if (OnWheelsPhysics.Raycast(ray, out hitInfo, Mathf.Infinity, LayerManager.RoadEditorMask )) 
			{
				TrackBuilderUI trackBuilderUI = hitInfo.collider.gameObject.GetComponentInParent<TrackBuilderUI> ();
				
				if (trackBuilderUI != null) 
				{
					// A press on a build handle triggers its button and returns without calling
					// the base handler.
					trackBuilderUI.OnBuildButtonClicked ();
					return ;
				}
			}
		}

		// Presses that hit no build handle fall through to the base handler.
		base.OnPressDelegate(go, state);
	}

	/// <summary>
	/// Moving starts only when TestGroundTouch hits something. The hit point is stored as point1
	/// and as movingStartPosition before base.StartMoving runs.
	/// </summary>
	protected override void StartMoving () 
	{
		RaycastHit hitInfo;
		if (!TestGroundTouch (out hitInfo))	
			return ;

		// Cleared first so that a pivot from an earlier drag does not carry over.
		groundAsMovingPivot = null;
		// When the double grid is shown and the hit object is on the Karts layer, that object
		// becomes the moving pivot and the grid manager disables the other colliders.
		if (TrackBuilderGridManager.instance.IsShowingDoubleGrid && hitInfo.collider.gameObject.layer == LayerManager.Karts)
		{
			groundAsMovingPivot = hitInfo.collider.gameObject;
			TrackBuilderGridManager.instance.DisableOtherGoCollider( groundAsMovingPivot ) ;
		}

		point1 = hitInfo.point;
		
		movingStartPosition = hitInfo.point;

		base.StartMoving ();
	}


	private void OnTrackPartSelected(TrackPart trackPart)
	{
		if (m_uiWindow.IsInteractable)
			trackBuilder.SelectTrackPart(trackPart, false);
	}
	
	public void OnChangeTrackWidthClicked()
	{
		if (!m_uiWindow.IsInteractable) return;

		ChangeTrackPartsCategory (TrackPartType.Common);
	}
	
	public void OnChangeTrackHeightClicked()
	{
		if (!m_uiWindow.IsInteractable) return;
		
		ChangeTrackPartsCategory (TrackPartType.Height);
	}
	
	public void OnChooseSpecialTrackClicked()
	{
		if (!m_uiWindow.IsInteractable) return;

		ChangeTrackPartsCategory (TrackPartType.Special);
	}
	
	public void OnRemoveTrackPartClicked()
	{
		if (!m_uiWindow.IsInteractable) return;

		trackBuilder.ClickRemoveTrackPart ();
	}

	internal void ChangeTrackPartsCategory(TrackPartType type)
	{
		_buttonTypeSel = type;

		UpdateGridElements ();
	}

	/// <summary>
	/// Height and Special load the parts for the current width. Common leaves trackParts null,
	/// which shows the width grid and skips the rebuild. The method does nothing when the scroll
	/// view or its panel is missing.
	/// </summary>
	private void UpdateGridElements()
	{
		if (m_scrollView == null || m_scrollView.panel == null) return;

		TrackPartInfoEntity[] trackParts = null;
		if (_buttonTypeSel == TrackPartType.Height) 
		{
			trackParts = TrackPartsFactory.HeightPartsOfWidht (trackBuilder.width);
		} 
		else if (_buttonTypeSel == TrackPartType.Special) 
		{
			trackParts = TrackPartsFactory.SpecialPartsOfWidht (trackBuilder.width);
		}

		m_scrollView.transform.localPosition = m_scrollStartPos;
		m_scrollView.panel.clipOffset = m_scrollStartOffset;

		// The SpringPanel target is reset as well; otherwise a running spring would keep pulling
		// the panel toward its old offset.
		SpringPanel sp = m_scrollView.GetComponent<SpringPanel>();
		if (sp != null) sp.target = new Vector2(m_scrollStartPos.x, m_scrollStartPos.y);

		NGUITools.SetActive (m_gridPartsWidth.gameObject, trackParts == null);
		NGUITools.SetActive (m_gridPartsOther.gameObject, trackParts != null);

		buttons [0].isEnabled = _buttonsEnabled && _buttonTypeSel != TrackPartType.Common;
		buttons [1].isEnabled = _buttonsEnabled && _buttonTypeSel != TrackPartType.Special;
		buttons [2].isEnabled = _buttonsEnabled && _buttonTypeSel != TrackPartType.Height;

        UpdateButtonsOptionsEnabled();

		// Common uses the width key; the other categories append the enum name, for example Height
		// gives "Editor_Road_Type_Height".
		m_partTypeLabel.text = _buttonTypeSel == TrackPartType.Common
			? Localization.Get("Editor_Road_Type_Width")
			: Localization.Get("Editor_Road_Type_" + _buttonTypeSel.ToString());

		if (trackParts == null) return ;

        // Clears the previous category's elements before adding the new ones.
        foreach (Transform t in m_gridPartsOther.transform)
        {
            GameObject.Destroy(t.gameObject);
        }

		for (int i = 0; i < trackParts.Length; i++) 
		{
			TrackPartInfoEntity trackPart = trackParts[i];
			// Start-line parts get no button, but i still counts them, so names can skip numbers.
			// For example, if part 0 is a start line, the first element is named "01_roadElement".
			if (trackPart.isStartline) continue;
			
			Transform _trackpart = NGUITools.AddChild (m_gridPartsOther.gameObject,
			                                           PrefabManager.PrefabEntity.roadPartElement).transform;
			_trackpart.name = i.ToString ("D2") + "_roadElement";

            RoadPartElement roadPElement = _trackpart.GetComponent<RoadPartElement>();
            roadPElement.SetupRoadPartElement(trackPart);

            // trackPart is declared inside the loop, so each lambda captures its own part. Set
            // replaces any earlier handler on the button.
            EventDelegate.Set(roadPElement.m_button.onClick, () => OnTrackPartClicked(trackPart));
			roadPElement.m_button.isEnabled = _buttonsEnabled;
		}

		m_gridPartsOther.Reposition ();
		// Besides the immediate Reposition, this requests another layout pass on the grid's next
		// update.
		m_gridPartsOther.repositionNow = true;
	}

	/// <summary>
	/// Only the part's id is passed on to the track builder.
	/// </summary>
	private void OnTrackPartClicked(TrackPartInfoEntity trackPart)
	{
		trackBuilder.TrackPartButtonClicked(trackPart.id);
	}

    /// <summary>
    /// The lap count changes first, then the container is redrawn from the updated track.
    /// </summary>
    public void OnLessLapsClicked()
    {
		trackBuilder.ChangeLapNumber(-1);

        UpdateLapContainer(trackBuilder.track);
    }

    public void OnMoreLapsClicked()
    {
		trackBuilder.ChangeLapNumber(1);

        UpdateLapContainer(trackBuilder.track);
    }

	public void OnTrackPartModalClicked()
	{
		if (!m_uiWindow.IsInteractable) return ;
	}

	public void OnChangeToNarrowestClicked()
	{
		if (!m_uiWindow.IsInteractable) return ;

		trackBuilder.ChangeTrackWidth(TrackPartWidth.Narrowest);
	}

	public void OnChangeToMediumClicked()
	{
		if (!m_uiWindow.IsInteractable) return ;

		trackBuilder.ChangeTrackWidth(TrackPartWidth.Medium);
	}

	public void OnChangeToNarrowClicked()
	{
		if (!m_uiWindow.IsInteractable) return ;

		trackBuilder.ChangeTrackWidth(TrackPartWidth.Narrow);
	}

	internal void UpdateTrackPartLimit()
	{
		// Shows the number of parts used against the maximum from the game variables.
		ScreenCommonEditor.instance.SetLimitUsed (trackBuilder.track.trackParts.Count, PlayerProfile.gameData.gameVars.trackMaxParts);
	}

    /// <summary>
    /// Non-circuit tracks hide every lap control and show "0". On a circuit, "less" is shown only
    /// above 1 lap and "more" only below 3. For example, 1 lap shows only "more" with the singular
    /// label, and 3 laps shows only "less" with the plural label.
    /// </summary>
    internal void UpdateLapContainer(TrackBehaviour track)
    {
        lapsContainer.gameObject.SetActive(track.IsCircuit);

        if (!track.IsCircuit)
        {
            lessLapsButton.gameObject.SetActive(false);
            moreLapsButton.gameObject.SetActive(false);
            lapsLabel.gameObject.SetActive(false);
            numberLapsLabel.text = "0";
            return;
        }

        int laps = track.entity.laps;
        lessLapsButton.gameObject.SetActive(laps > 1);
        moreLapsButton.gameObject.SetActive(laps < 3);
        lapsLabel.gameObject.SetActive(true);
        lapsLabel.text = Localization.Get(laps > 1 ? "General_Lap_Plural" : "General_Lap_Singular");
        numberLapsLabel.text = laps.ToString();
    }

	/// <summary>
	/// Buttons are enabled only for an edge whose options are not locked. With updateGrid the whole
	/// grid is rebuilt, which also resets the part buttons. Without it, the part buttons are
	/// updated only when the enabled state has actually changed.
	/// </summary>
	internal void UpdateButtonsEnabled(bool isEdge, bool isStartLine, bool lockOptions, bool updateGrid = false) 
	{ 
		bool oldButtonsEnabled = _buttonsEnabled;
		_buttonsEnabled = isEdge && !lockOptions;

		buttons [0].isEnabled = _buttonsEnabled && _buttonTypeSel != TrackPartType.Common;
		buttons [1].isEnabled = _buttonsEnabled && _buttonTypeSel != TrackPartType.Special;
		buttons [2].isEnabled = _buttonsEnabled && _buttonTypeSel != TrackPartType.Height;

        NGUITools.SetActive(buttons[3].gameObject, !isStartLine);

		if (updateGrid) 
		{
			UpdateGridElements();
			return;
		}

		if (oldButtonsEnabled != _buttonsEnabled)
		{
			UpdateButtonsOptionsEnabled();
		}
	}

	/// <summary>
	/// Applies _buttonsEnabled to every element in both grids; children without a RoadPartElement
	/// are skipped.
	/// </summary>
	private void UpdateButtonsOptionsEnabled()
	{
		foreach (Transform t in m_gridPartsWidth.transform)
		{
			RoadPartElement rpe = t.GetComponent<RoadPartElement>();
			if(rpe != null)
				rpe.m_button.isEnabled = _buttonsEnabled;
		}
		foreach (Transform t in m_gridPartsOther.transform)
		{
			RoadPartElement rpe = t.GetComponent<RoadPartElement>();
			if(rpe != null)
				rpe.m_button.isEnabled = _buttonsEnabled;
		}
	}
}
