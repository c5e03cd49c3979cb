/*
 * Runs the scenery editing screen. Four sliders set the floater, nature, building and mineral
 * amounts, which are stored as whole percentages on the track's scenery data. Generate and
 * new-seed requests rebuild the sceneries and mark them dirty for saving. If the track is not
 * loaded when the screen is enabled, the edit camera is hidden behind a loading modal, and Update
 * polls until TrackOccupation reports that occupation is generated, then loads the sceneries.
 * While ResourceUtils reports unloading, the seed button and sliders are disabled and drag-out and
 * generate requests are ignored. Dragging on the view steers the edit camera in a direction rather
 * than by the drag distance.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tells OnValueChange which slider fired, so it writes the matching scenery field.
/// </summary>
public enum ScenaryCategory
{
	Floater, Nature, Building, Mineral
}
public class ScreenSceneryEditor : ScreenTrackEditorBase
{
	/// <summary>
	/// Null until LoadSceneries runs. It holds the track entity's own scenery object, so slider
	/// edits write straight into the track.
	/// </summary>
	private TrackSceneryData data;

    [Header("Scenery Editor")]
    public GameObject containerTransforms;
	public UISlider sliderFloater, sliderNature, sliderBuilding, sliderMineral;
	public GameObject sliderModal;
	public UIButton seedButton;
	internal static ScreenSceneryEditor instance { get; private set; }

	/// <summary>
	/// Stops Update from loading again once the sceneries have been shown.
	/// </summary>
	bool isSceneriesLoaded = false;

	public override void InitScreen ()
	{
		base.InitScreen ();
		instance = this;
	}

	protected void Start()
	{
		// Each slider's handler passes its own category, so one method handles all four.
		EventDelegate.Add (sliderFloater.onChange, () => OnValueChange (ScenaryCategory.Floater));
		EventDelegate.Add (sliderNature.onChange, () => OnValueChange (ScenaryCategory.Nature));
		EventDelegate.Add (sliderBuilding.onChange, () => OnValueChange (ScenaryCategory.Building));
		EventDelegate.Add (sliderMineral.onChange, () => OnValueChange (ScenaryCategory.Mineral));
	}

	/// <summary>
	/// Set when loading starts; Update logs the seconds elapsed until occupation is ready.
	/// </summary>
	float timer;
	protected override void Update() 
	{ 
		base.Update ();

		if( !isSceneriesLoaded && TrackOccupation.IsOccupationGenered)
		{
			Debug.Log("Result: " + (Time.time - timer) );
			ScreenLoadingModal.instance.HideLoadingModal( false ) ;
			LoadSceneries();
		}

		// Checked every frame, so the controls re-enable as soon as unloading ends.
		seedButton.isEnabled = !ResourceUtils.IsUnloading;

		sliderFloater.enabled = !ResourceUtils.IsUnloading;
		sliderNature.enabled = !ResourceUtils.IsUnloading;
		sliderBuilding.enabled = !ResourceUtils.IsUnloading;
		sliderMineral.enabled = !ResourceUtils.IsUnloading;
	}

	internal override void ScreenEnable ()
	{
		GainTouchFocus( true );
		base.ScreenEnable ();
		if (ScreenCommonEditor.instance == null || !ScreenCommonEditor.instance.gameObject.activeInHierarchy) 
		{
			ScreenManager.OpenScreen (typeof(ScreenCommonEditor), false);
		}
		TrackBuilderGridManager.instance.Deactivate();

		// A loaded track shows its sceneries at once; otherwise loading is deferred to Update.
		if (TrackLoader.IsLoaded) 
		{
			LoadSceneries();
		} 
		else 
		{
			timer = Time.time;
			trackBuilder.editCamera.gameObject.SetActive(false);
			ScreenLoadingModal.instance.SetupScreenLoadingModal( 0.5f, false );
			isSceneriesLoaded = false;
		}
	}

	internal override void ScreenDisable ()
	{
		GainTouchFocus( false );
		base.ScreenDisable ();
	}

	protected override void HandleMove()
	{
		// The nav direction is zeroed when not moving or when IsTouch1DeltaAboveMinimum is true.
		// Otherwise the negated, normalized total drag sets it; for example, a totalDelta of
		// (30,40) gives (-0.6,-0.8), so the drag length does not affect the speed.
		if (!isMoving || IsTouch1DeltaAboveMinimum) 
		{
			trackBuilder.editCamera.SetNavDirection( Vector2.zero ); 
			return ;
		}
		
		touch1LastValidDelta = touch1.totalDelta;

		Vector2 delta = touch1.totalDelta;
		trackBuilder.editCamera.SetNavDirection( -delta.normalized ); 
	}

	public void OnFloaterDragOut()
	{
		if( ResourceUtils.IsUnloading ) return ;
		sliderFloater.gameObject.SetActive( true );
		// Hands the current touch's drag to the slider thumb, so the same gesture keeps moving the
		// slider.
		UICamera.currentTouch.dragged = sliderFloater.thumb.gameObject;
	}
	public void OnNatureDragOut()
	{
		if( ResourceUtils.IsUnloading ) return ;
		sliderNature.gameObject.SetActive( true );
		UICamera.currentTouch.dragged = sliderNature.thumb.gameObject;
	}
	public void OnBuildingDragOut()
	{
		if( ResourceUtils.IsUnloading ) return ;
		sliderBuilding.gameObject.SetActive( true );
		UICamera.currentTouch.dragged = sliderBuilding.thumb.gameObject;
	}
	public void OnMineralDragOut()
	{
		if( ResourceUtils.IsUnloading ) return ;
		sliderMineral.gameObject.SetActive( true );
		UICamera.currentTouch.dragged = sliderMineral.thumb.gameObject;
	}
	public void OnGenerateScenery()
	{
		if( !ResourceUtils.IsUnloading ) 	
			Generate();
	}

	public void OnNewSeedClicked()
	{
		if (!m_uiWindow.IsInteractable) return ;

		// The new seed is stored on the scenery data before regenerating.
		data.s = SceneryManager.GenerateNewSeed();
		Generate();
	}
	
	/// <summary>
	/// Ignored until LoadSceneries has set data. Slider values from 0 to 1 are scaled and rounded
	/// to whole percents; for example, 0.456 becomes 46.
	/// </summary>
	private void OnValueChange(ScenaryCategory category)
	{
		if (data == null) return;

		switch (category) 
		{
			case ScenaryCategory.Floater:
				data.f = Mathf.RoundToInt(sliderFloater.value * 100);
				break;
			case ScenaryCategory.Building:
				data.b = Mathf.RoundToInt(sliderBuilding.value * 100);
				break;
			case ScenaryCategory.Nature:
				data.n = Mathf.RoundToInt(sliderNature.value * 100);
				break;
			case ScenaryCategory.Mineral:
				data.m = Mathf.RoundToInt(sliderMineral.value * 100);
				break;
		}
	}

	private void LoadSceneries()
	{
		ScreenCommonEditor.instance.EnableCameraNavigationMode (true, true);

		trackBuilder.editCamera.gameObject.SetActive(true);
		// Sets the common editor's used and limit display to zero.
		ScreenCommonEditor.instance.SetLimitUsed (0, 0);

		TrackLoader.ShowSceneries ();

		data = trackBuilder.track.entity.contents.scenery;

		// Converts the stored percentages back to the slider range; for example, 46 becomes 0.46.
		sliderFloater.value = data.f * 0.01f;
		sliderBuilding.value = data.b * 0.01f;
		sliderNature.value = data.n * 0.01f;
		sliderMineral.value = data.m * 0.01f;

		isSceneriesLoaded = true;
	}

	private void Generate()
	{
		// Rebuilds the sceneries on the current track and flags them so TrackSaver knows they
		// changed.
		SceneryManager.CreateSceneries(TrackBehaviour.instance);
		TrackSaver.IsSceneryDirty = true;
	}
}
