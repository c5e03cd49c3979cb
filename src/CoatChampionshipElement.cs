/*
 * Fills a horizontally scrolled grid cell with a cup's data and keeps it updated.
 * SetupChampionshipCoat, reached through UpdateData, maps the cup's theme, type and difficulty
 * strings onto the Coat's enums and labels. CheckCenter scales the cell by its distance from the
 * panel's center and reports when the cell arrives there. LateUpdate counts the cup's remaining
 * time down on the button label until it hits zero, then switches the cell to the collect state.
 */
using System;
using UnityEngine;

public class CoatChampionshipElement : GridElementBase {
	[Header("Elements")]
	public Coat m_coat;

	internal Cup m_cup = null;

	protected OnCenterChampionshipCoat onCenterCoat;
	protected OnPressChampionship onClickCoat;
	protected bool m_timerEnable = false;

	internal void SetupChampionshipCoat(Cup cup, OnCenterChampionshipCoat callbackCenter, OnPressChampionship callbackClick) {
		// setup callbacks
		onCenterCoat = callbackCenter;
		onClickCoat = callbackClick;

		// save cup
		m_cup = cup;

		// Setup validity of timer
		m_timerEnable = (cup.GetRemainingSeconds() > 0) ? true : false;

		// Setup coat widget and data
		var theme = (Coat.Fabric)Enum.Parse(typeof(Coat.Fabric), cup.theme, true);
		// A type of INSTANT maps to Trophy, DAILY maps to Daily, and any other string maps to
		// Weekly.
		var typeCoat = (cup.type == "INSTANT") ? Coat.Championship.Trophy :
			((cup.type == "DAILY") ? Coat.Championship.Daily : Coat.Championship.Weekly);
		// Theme and difficulty are parsed ignoring case, and Enum.Parse throws for a name that is
		// not in the enum.
		var diffCoat = (Coat.Difficulty)Enum.Parse(typeof(Coat.Difficulty), cup.diff, true);

		// coat
		m_coat.m_themeLabel.text = Localization.Get("CupTheme_" + cup.theme);
		// The button, showing either the timer or the collect text, exists only for non-trophy
		// cups.
		NGUITools.SetActive(m_coat.m_buttonContainer.gameObject, typeCoat != Coat.Championship.Trophy);
		if (typeCoat != Coat.Championship.Trophy)
			m_coat.m_buttonLabel.text = m_timerEnable ? g_Misc.GetRemainingTimeString(cup.GetRemainingSeconds())
				: Localization.Get("Rewards_Collect");

		// Four tracks lights three stars; see Coat.numTracks.
		m_coat.numTracks = 4;
		// Easy gets bronze, Medium gets silver, and Hard or Sponsored gets gold.
		m_coat.metal = (diffCoat == Coat.Difficulty.Easy ? Coat.Metal.Bronze :
		                (diffCoat == Coat.Difficulty.Medium ? Coat.Metal.Silver : Coat.Metal.Gold));
		m_coat.fabric = theme;
		m_coat.championship = typeCoat;
		m_coat.difficulty = diffCoat;
		// The glow is on only when the timer had already run out at setup.
		NGUITools.SetActive(m_coat.m_glowFX.gameObject, !m_timerEnable);

		cup.RefreshTimers();
	}

	public override void CheckCenter() {
		// Algorithm based on position. This Grid is Horizontal, calculates by X axis.
		if (m_masterContainer.panel != null) {
			// While any input source is active the cell is left untouched, so scaling and the
			// center callback wait until the drag ends.
			bool isDragging = UICamera.CountInputSources() > 0;
			if (isDragging)
				return;

			// Get left border
			var leftBorder = m_masterContainer.panel.worldCorners[0];

			// Get central position
			var centralPosition = 0.25f * (m_masterContainer.panel.worldCorners[0] + m_masterContainer.panel.worldCorners[1]
				+ m_masterContainer.panel.worldCorners[2] + m_masterContainer.panel.worldCorners[3]);

			// Get total width
			var totalWidthInv = Mathf.Abs(leftBorder.x - centralPosition.x);
			// This value is half the panel width, from its left edge to its center; when it is
			// zero the whole update is skipped, which avoids dividing by zero below.
			if (totalWidthInv > 0) {
				// Variables
				float scaleMin = 0.8f;
				// The scale runs from 0.8 to 1.15. The horizontal offset is divided by the half
				// width and clamped to 0..1, then (1 - factor)^0.75 above 0.9 is stretched to
				// 0..1. A factor of 0 gives 1.15, a factor of 0.1 gives about 0.884, and beyond
				// about 0.13 the scale stays at 0.8.
				float scaleMax = 1.15f;
				float fSpeed = 0.75f;

				// Get element position
				var elementPosition = 0.25f * (m_masterContainer.worldCorners[0] + m_masterContainer.worldCorners[1]
					+ m_masterContainer.worldCorners[2] + m_masterContainer.worldCorners[3]);

				// Calculate distance from center
				var distCenter = (elementPosition - centralPosition).sqrMagnitude;
				// A squared distance under 0.01, about 0.1 world units, counts as centered. The
				// callback fires only on the frame the cell enters that zone, because m_onCenter
				// stays true while the cell remains there.
				if (!isDragging && !m_onCenter && distCenter < 0.010000001f
				    && onCenterCoat != null)
					onCenterCoat(this);
				m_onCenter = !isDragging && distCenter < 0.010000001f;

				// Factor
				var factor = Mathf.Clamp(Mathf.Abs(elementPosition.x - centralPosition.x)
					/ Mathf.Abs(leftBorder.x - centralPosition.x), 0f, 1f);

				// Calculate position
				var finalCoord = Mathf.Pow(1f - factor, fSpeed);

				// Set scale
				m_masterContainer.transform.localScale = Vector3.Lerp(new Vector3(scaleMin, scaleMin, 1f),
				                                                      new Vector3(scaleMax, scaleMax, 1f),
				                                                      (finalCoord > 0.9f ? (finalCoord - 0.9f) * 10f : 0f));

				// Haptic feedback and the sound play once when the factor drops below 0.3 after
				// being at or above it on the previous check. This only happens for a cell whose
				// world y is within 0.3 of zero.
				if (factor < 0.3f && m_lastDist >= 0.3f) {
					if (Mathf.Abs(transform.position.y) < 0.3f) {
						g_Misc.HapticFeedback(HapticFeedbackType.Tiny);
						ManagerSounds.Play("Selected change");
					}
				}
				m_lastDist = factor;
			}
		}
	}

	public override void LateUpdate() {
		base.LateUpdate();
		SetTimerVisibility();
	}

	public void SetTimerVisibility() {
		// Nothing happens without a running timer or a cup. Once the count reaches zero, the glow
		// and collect text are set and m_timerEnable is cleared, so later frames return here.
		if (!m_timerEnable || this.m_cup == null)
			return;

		int remainingSeconds = m_cup.GetRemainingSeconds();

		var time = TimeSpan.FromSeconds(remainingSeconds);

		if (m_timerEnable && remainingSeconds <= 0f && Mathf.Approximately(remainingSeconds, 0)) {
			NGUITools.SetActive(m_coat.m_glowFX.gameObject, true);
			m_coat.m_buttonLabel.text = Localization.Get("Rewards_Collect");
			m_timerEnable = false;
			return;
		}

		// String
		m_coat.m_buttonLabel.text = g_Misc.GetRemainingTimeString(remainingSeconds);
	}

	public override void UpdateData(object updateData) {
		// Other payload types are ignored.
		if (updateData is ChampionshipData) {
			ChampionshipData data = updateData as ChampionshipData;
			this.SetupChampionshipCoat(data.cup, data.callbackCenter, data.callbackClick);
		}
	}

	public void OnPressButtonCoat() {
		// Presses are ignored while the championship screen's window is not interactable.
		if (!ScreenChampionship.instance.m_uiWindow.IsInteractable)
			return;

		if (onClickCoat != null)
			onClickCoat(this);
	}
}
