/*
 * Reuses the championship cell to show a trophy the player holds, choosing one of three layouts
 * from the trophy's context: story bosses, season flags with custom colors, or past cups. It
 * clears the cup and the timer, and its empty LateUpdate skips both the base frame update and the
 * countdown.
 */
using System;
using UnityEngine;

public class CoatTrophyElement : CoatChampionshipElement {
	internal void SetupTrophyCoat(TrophyRoom.Trophy trophy, OnCenterChampionshipCoat callbackCenter, OnPressChampionship callbackClick) {
		if (trophy == null) {
			Debug.LogError("TROPHY IS NULL!");
			return;
		}

		m_setScaleCenter = false;
		// setup callbacks
		onCenterCoat = callbackCenter;
		onClickCoat = callbackClick;

		// save trophy
		m_cup = null;

		// Setup timer as false
		m_timerEnable = false;

		// A context other than STORY, SEASON or CUP sets no coat values; only the glow is turned
		// off below.
		switch (trophy.context) {
			case "STORY":
				m_coat.championship = Coat.Championship.Trophy;
				m_coat.metal = Coat.Metal.Gold;
				m_coat.fabric = Coat.Fabric.NARROW;
				// The trophy name must match a Trophy value, ignoring case, or Enum.Parse throws.
				m_coat.trophy = (Coat.Trophy)Enum.Parse(typeof(Coat.Trophy), trophy.name, true);

				int i = 0;
				try {
					// The boss's index in the world list picks the world label. Index 0 gives
					// World01, a name missing from the list gives -1 and so World00, and an
					// exception falls back to World01.
					i = Array.IndexOf(PlayerProfile.gameData.storyMode.worldBosses, trophy.name);
				} catch (Exception) { i = 0; }
				m_coat.m_themeLabel.text = Localization.Get("General_Name_World" + (i + 1).ToString("D2"));
				// The setters skip unchanged values, so this reapplies metal, fabric and sprite on
				// a reused cell that already held them.
				m_coat.ApplyValues();

				// base scale
				m_coat.transform.localScale = Vector3.one;
				break;
			case "SEASON":
				// Season trophies use the flag sprite, take six HTML color strings as their metal
				// and fabric tritones, and are drawn 15% larger than the other layouts.
				m_coat.championship = Coat.Championship.Flag;
				// Color:
				Color metalDark;
				ColorUtility.TryParseHtmlString(trophy.metalDark, out metalDark);
				Color metalMedium;
				ColorUtility.TryParseHtmlString(trophy.metalMedium, out metalMedium);
				Color metalLight;
				ColorUtility.TryParseHtmlString(trophy.metalLight, out metalLight);
				Color fabricDark;
				ColorUtility.TryParseHtmlString(trophy.fabricDark, out fabricDark);
				Color fabricMedium;
				ColorUtility.TryParseHtmlString(trophy.fabricMedium, out fabricMedium);
				Color fabricLight;
				ColorUtility.TryParseHtmlString(trophy.fabricLight, out fabricLight);

				// Widgets whose material lacks any of _ColorDark, _ColorMedium or _ColorLight keep
				// their colors.
				m_coat.SetMaterialColorsOnCoat(metalDark, metalMedium, metalLight,
				                               fabricDark, fabricMedium, fabricLight);

				// Set labels
				m_coat.m_themeLabel.text = trophy.name;
				m_coat.m_contentLabel.text = Localization.Get("Trophy_YourPlace_Title") + "\n"
					+ string.Format(Localization.Get("Trophy_YourPlace_Value"), trophy.place, trophy.total);

				// scale a little
				m_coat.transform.localScale = Vector3.one * 1.15f;
				break;
			case "CUP":
				// This is the same mapping as a live cup, except that any type other than DAILY
				// becomes weekly and the trophy type never appears.
				m_coat.championship = (trophy.cupType == "DAILY" ? Coat.Championship.Daily : Coat.Championship.Weekly);
				Coat.Fabric theme = (Coat.Fabric)Enum.Parse(typeof(Coat.Fabric), trophy.cupTheme, true);
				Coat.Difficulty diff = (Coat.Difficulty)Enum.Parse(typeof(Coat.Difficulty), trophy.cupDiff, true);
				m_coat.metal = (diff == Coat.Difficulty.Easy ? Coat.Metal.Bronze :
				                (diff == Coat.Difficulty.Medium ? Coat.Metal.Silver : Coat.Metal.Gold));
				m_coat.fabric = theme;
				m_coat.difficulty = diff;

				m_coat.numTracks = 4;
				m_coat.m_themeLabel.text = trophy.name;
				m_coat.m_contentLabel.text = Localization.Get("Trophy_YourPlace_Title") + "\n"
					+ string.Format(Localization.Get("Trophy_YourPlace_Value"), trophy.place, trophy.total);
				m_coat.ApplyValues();

				// base scale
				m_coat.transform.localScale = Vector3.one;
				break;
		}

		// Disable timer
		NGUITools.SetActive(m_coat.m_glowFX.gameObject, false);
	}

	public override void LateUpdate() {

	}

	public override void UpdateData(object updateData) {
		// Only TrophyData payloads are handled.
		if (updateData is TrophyData) {
			TrophyData data = updateData as TrophyData;
			this.SetupTrophyCoat(data.trophy, data.callbackCenter, data.callbackClick);
		}
	}
}
