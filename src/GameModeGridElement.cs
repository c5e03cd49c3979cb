/*
 * Drives one entry of a horizontally scrolled game-mode menu. Setup hides the entry until its mode
 * is reachable and shows lock or new markers. Each CheckCenter call then restyles the entry by its
 * distance from the panel center: scale, sprite shape, flip, material blend and outline color all
 * follow one blend factor. When the entry settles at the center it hides its new label and reports
 * its mode through the callback stored by SetupGameModeElement.
 */
using UnityEngine;

public class GameModeGridElement : GridElementBase
{
	/// <summary>
	/// Null until SetupGameModeElement runs; CheckCenter skips the report while it is null.
	/// </summary>
	private CallbackOnCenterMode onCenterMode = null;

	[Header("Elements:", order = 1)]
	public UILabel m_modeNameLabel;
	public UILabel m_newLabel;
	public UISprite m_lockerSprite;
	public MenuGameMode m_gameMode = MenuGameMode.RaceHUB;
	public UISprite m_foreground;	
	public Material[] m_foregroundMaterial;
	public UISprite m_background;
	public Material[] m_backgroundMaterial;
	public UIWidget m_containerHeight;
	public Color[] m_textOutlineColor;
	
	//						 SELECTED			UNSELECTED
	public float[] m_containerHeightValues = new float[2]{ 204f, 			226f };
	/// <summary>
	/// Index 1 is used while the element is within 0.1 squared distance of the panel center, index
	/// 0 otherwise; the background copies the same name.
	/// </summary>
	public string[] m_spriteState = { "Chevron_172", "Parallelogon_212" };

	[Header("State (unselected, selected):", order = 2)]
	public float m_time = 1f;

	#region MONOBEHAVIOUR METHODS

	void Start()
	{
		// We have to instantiate the material to work with drag views
		m_foreground.material = new Material(m_foreground.material);
		m_background.material = new Material(m_background.material);

		// The localization key is the enum name with a prefix, e.g. MyTracks gives
		// GameMode_MyTracks.
		m_modeNameLabel.text = Localization.Get("GameMode_" + m_gameMode.ToString());
	}

	#endregion

	#region PUBLIC METHODS

	public void SetupGameModeElement(CallbackOnCenterMode callback)
	{
		// RaceHUB is always shown; any other mode stays inactive until the StoryMap tutorial step
		// is checked.
		NGUITools.SetActive(gameObject, (m_gameMode == MenuGameMode.RaceHUB ||
		                                (m_gameMode != MenuGameMode.RaceHUB && ManagerTutorial.instance.IsTutorialStepChecked(TutorialSteps.StoryMap))));	// Not unlocked yet

		onCenterMode = callback;

		UpdateGlyph();
	}

	#endregion

	#region PRIVATE METHODS

	/// <summary>
	/// Modes outside the three cases keep unlocked true and showGlyph false, so they show neither
	/// lock nor new label. The new label needs the screen to be both unlocked and flagged new.
	/// </summary>
	private void UpdateGlyph()
	{
		bool unlocked = true;
		bool showGlyph = false;
		switch(m_gameMode)
		{
			case MenuGameMode.RaceHUB:
			{
				unlocked = ManagerTutorial.instance.IsUnlockUIUnlocked(UnlockUI.ScreenRaceHUB);
				showGlyph = unlocked && ManagerTutorial.instance.IsUnlockUINew(UnlockUI.ScreenRaceHUB);
			}break;
			case MenuGameMode.MyTracks:
			{
				unlocked = ManagerTutorial.instance.IsUnlockUIUnlocked(UnlockUI.ScreenMyTracks);
				showGlyph = unlocked && ManagerTutorial.instance.IsUnlockUINew(UnlockUI.ScreenMyTracks);
			}break;
			case MenuGameMode.Championship:
			{
				unlocked = ManagerTutorial.instance.IsUnlockUIUnlocked(UnlockUI.ScreenChampionship);
				showGlyph = unlocked && ManagerTutorial.instance.IsUnlockUINew(UnlockUI.ScreenChampionship);
			}break;
		}
		
		NGUITools.SetActive(m_lockerSprite.gameObject, !unlocked);
		NGUITools.SetActive(m_newLabel.gameObject, showGlyph);
	}
	#endregion

	#region MASTER SCROLLER METHODS

	public override void CheckCenter()
	{
		if(m_masterContainer.panel != null)
		{
			// Any active touch or mouse input counts as dragging, so no restyling happens until
			// input is released.
			bool dragging = UICamera.CountInputSources() > 0;
			if(dragging)
			{
				return;
			}

			Vector3 borderLeft = m_masterContainer.panel.worldCorners[0];
			Vector3 panelCenter = 0.25f * (m_masterContainer.panel.worldCorners[0] + m_masterContainer.panel.worldCorners[1] +
											m_masterContainer.panel.worldCorners[2] + m_masterContainer.panel.worldCorners[3]);
			// Horizontal half-width of the panel; the zero case is skipped because disp divides by
			// it.
			float leftDist = Mathf.Abs(borderLeft.x - panelCenter.x);

			if(leftDist > 0f)
			{
				float minScale = 0.85f;
				float maxScale = 1f;
				float tweenCurve = 0.75f;

				Vector3 elementCenter = 0.25f * (m_masterContainer.worldCorners[0] + m_masterContainer.worldCorners[1] +
											m_masterContainer.worldCorners[2] + m_masterContainer.worldCorners[3]);
				float dist = (elementCenter - panelCenter).sqrMagnitude;

				// If the Element is on the center of the panel
				if(!dragging && !m_onCenter && dist < 0.01f)
				{
					NGUITools.SetActive(m_newLabel.gameObject, false);

					if(onCenterMode != null)
					{
						((CallbackOnCenterMode)onCenterMode)(m_gameMode);
					}
				}
				
				m_onCenter = (!dragging && dist < 0.01f);

				// disp is the horizontal offset as a fraction of the half-width, clamped to 0..1;
				// pow bends it with exponent 0.75.
				float disp = Mathf.Clamp(Mathf.Abs(elementCenter.x - panelCenter.x) / Mathf.Abs(borderLeft.x - panelCenter.x),0f,1f);
				
				float pow = Mathf.Pow(1f - disp, tweenCurve);

				// The blend factor stays 0 until pow passes 0.9 and then rises to 1, which happens
				// only when disp is under about 0.13. Example: pow 0.95 gives 0.5, so the scale is
				// 0.925.
				m_masterContainer.transform.localScale = Vector3.Lerp(new Vector3(minScale, minScale,1), new Vector3(maxScale, maxScale, 1), pow > 0.9f ? (pow - 0.9f) * 10 : 0);
				
				m_foreground.spriteName = dist < 0.1f ? m_spriteState[1] : m_spriteState[0];
				m_background.spriteName = m_foreground.spriteName;

				// Elements whose center lies right of world x = 0 are mirrored; the background
				// mirrors the foreground.
				m_foreground.flip = elementCenter.x > 0 ? UIBasicSprite.Flip.Horizontally : UIBasicSprite.Flip.Nothing;
				m_background.flip = m_foreground.flip;

				if(m_foreground.drawCall != null)
				{
					if(m_foreground.drawCall.dynamicMaterial != null)
					{
						m_foreground.drawCall.dynamicMaterial.Lerp(m_foregroundMaterial[0], m_foregroundMaterial[1], pow > 0.9f ? (pow - 0.9f) * 10 : 0);
					}
				}

				if(m_background.drawCall != null)
				{
					if(m_background.drawCall.dynamicMaterial != null)
					{
						m_background.drawCall.dynamicMaterial.Lerp(m_backgroundMaterial[0], m_backgroundMaterial[1], pow > 0.9f ? (pow - 0.9f) * 10 : 0);
					}
				}
				
				m_modeNameLabel.effectColor = Color.Lerp(m_textOutlineColor[0], m_textOutlineColor[1], pow > 0.9f ? (pow - 0.9f) * 10 : 0);

				// The haptic tick and sound play once as disp drops below 0.3 from the previous
				// call's value, and only for an element near world y = 0.
				if(disp < 0.3f && m_lastDist >= 0.3f)
				{
					if(Mathf.Abs(transform.position.y) < 0.3f)
					{
						g_Misc.HapticFeedback(HapticFeedbackType.Tiny);
						ManagerSounds.Play("Selected change");
					}
				}
				m_lastDist = disp;
			}
		}
	}

	#endregion
}
