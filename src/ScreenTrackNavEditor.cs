/*
 * Runs the navigation mode of the track editor. One finger steers the camera through
 * SetNavDirection instead of ground panning, and the mode selects either a skin list or a
 * screenshot control. If the screen is enabled before track occupation is generated, it hides the
 * editor camera and shows a loading modal, and Update polls until generation finishes, then shows
 * the track once. A screenshot hides the editor overlays, captures, flashes and asks for
 * confirmation before storing the bytes on the track entity.
 */
using UnityEngine;

public class ScreenTrackNavEditor : ScreenTrackEditorBase 												//Screen for TRACK NAVIGATION EDITOR
{
	internal static ScreenTrackNavEditor instance { get; private set; }
	
	[Header("Elements")]
	public UIGrid m_gridSkin;
	public Transform m_skinContainer;
	public Transform m_pictureContainer;
	public ScreenCapture m_screenCapture;
	
	bool isTrackLoaded;
	
	NavEditorMode m_mode;
	
	public override void InitScreen()
	{
		instance = this;
		
		CreateThemeOptions();
	}
	
	internal void SetupNavEditor(NavEditorMode mode)
	{
		NGUITools.SetActive (m_skinContainer.gameObject, mode == NavEditorMode.Theme);
		NGUITools.SetActive (m_pictureContainer.gameObject, mode == NavEditorMode.Picture);
		// Only the first call after a disable, when the mode is Null, pushes this screen; later
		// calls only switch the visible container.
		if(m_mode == NavEditorMode.Null){
			ScreenManager.NextScreen (typeof(ScreenTrackNavEditor));
		}
		
		m_mode = mode;
	}
	
	protected override void Update()
	{
		base.Update ();
		
		// Polling stops once the track has been shown.
		if(isTrackLoaded){
			return;
		}

		if (TrackOccupation.IsOccupationGenered) {
						ScreenLoadingModal.instance.HideLoadingModal(false);
						ShowTrackProps ();
				}
	}

	internal override void ScreenEnable()
	{
		GainTouchFocus (true);
		base.ScreenEnable ();
		if(TrackOccupation.IsOccupationGenered){
			ShowTrackProps ();
		}
		else{
			trackBuilder.editCamera.gameObject.SetActive(false);
			ScreenLoadingModal.instance.SetupScreenLoadingModal(0.5f, false);
			// Cleared so that Update keeps polling until occupation is generated.
			isTrackLoaded = false;
		}
		ScreenCommonEditor.instance.SetLimitUsed (0, 0);
		TrackBuilderGridManager.instance.Deactivate();

	}
	
	internal override void ScreenDisable()
	{
		base.ScreenDisable ();
		GainTouchFocus (false);
		m_mode = NavEditorMode.Null;
	}
	
	protected override void HandleMove()
	{
		// With no fresh motion the direction is zeroed, so the camera stops while the finger
		// rests. Otherwise only the direction of the total drag is used, reversed, so a drag to
		// the right steers left at the same speed whatever its length.
		if (!isMoving || IsTouch1DeltaAboveMinimum) {
			trackBuilder.editCamera.SetNavDirection (Vector2.zero);
			return;
		}
		touch1LastValidDelta = touch1.totalDelta;
		
		Vector2 delta = touch1.totalDelta;
		trackBuilder.editCamera.SetNavDirection(-delta.normalized);
	}
	
	private void ShowTrackProps()
	{
		trackBuilder.editCamera.gameObject.SetActive(true);
		ScreenCommonEditor.instance.EnableCameraNavigationMode (true, false);
		TrackLoader.ShowEverything();
		isTrackLoaded = true;
	}
	
	
	private void CreateThemeOptions()
	{
		foreach (Transform child in m_gridSkin.transform) {
			GameObject.Destroy(child.gameObject);
		}
		
		SkinData[] skinData = SkinManager.GetAllSkinData();
		for (int i = 0; i < skinData.Length; i++) {
			
			SkinData skin = skinData[i];
			// Editor-only skins are listed only inside the Unity editor. Names keep the full-array
			// index, so skipped skins leave gaps in the numbering.
			if (skin.editorOnly && !Application.isEditor) {
				continue;
			}
			Transform skinProp = NGUITools.AddChild(m_gridSkin.gameObject, PrefabManager.PrefabEntity.skinListElement).transform;
			skinProp.name = i.ToString("D2")+"_skinElement";
			skinProp.GetComponent<SkinListElement>().SetSkinList(skin);
		}
		
		m_gridSkin.Reposition();
		m_gridSkin.repositionNow = true;
	}

	internal void ChangeSkin(int skin)
	{
		SkinManager.ChangeTrackSkin (TrackBehaviour.instance, skin);
	}
	
	public void OnPressScreenshotMode()
	{
		if (!m_uiWindow.IsInteractable) {
			return;
		}
		NGUITools.SetActive (ScreenCommonEditor.instance.m_container.gameObject, false);
		NGUITools.SetActive (ScreenSwitchEditorMode.instance.m_container.gameObject, false);
		NGUITools.SetActive (m_pictureContainer.gameObject, false);

		// The overlays come back only inside the confirm callback, after the player answers, and
		// the bytes are stored only when op is true.
		m_screenCapture.SaveScreenshot ( delegate(byte[] bytes, Texture2D texture) {
			ScreenScreenshotFlash.instance.DoFlash(delegate() {
				ScreenScreenshotConfirm.instance.SetupScreenshotConfirm(texture, delegate(bool op) {
					if (op) {
						TrackBehaviour.instance.entity.SetScreenshot(bytes);
					}
					ScreenManager.CloseScreen(typeof(ScreenScreenshotConfirm));
					NGUITools.SetActive (ScreenCommonEditor.instance.m_container.gameObject, true);
					NGUITools.SetActive (ScreenSwitchEditorMode.instance.m_container.gameObject, true);
					NGUITools.SetActive (m_pictureContainer.gameObject, true);
				});
			});
		});
	}
}
