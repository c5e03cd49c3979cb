/*
 * Fills a profile card from a PlayerInfo with the name, level, XP progress inside the current
 * level, season tier and league progress, then passes the info on to the portrait.
 */
using System;
using UnityEngine;

public class PlayerProfileCard : GridElementBase
{
	[Header("Elements:", order = 1)]
	public UILabel m_nameLabel;
	public UILabel m_levelLabel;
	public UILabel m_xpAmountLabel;
	public UISprite m_xpBarFill;

	public UILabel m_seasonTierLabel;
	public UISprite m_seasonBarFill;
	public UIPortrait m_uiPortrait;

	public void SetupPlayerProfileCard(PlayerInfo info)
	{
		m_nameLabel.text = info.gameName;
		m_levelLabel.text = Localization.Get("General_Level") + " " + info.level;

		int a = PlayerProfile.gameData.info.ConvertPlayerLevelToXP(info.level);
		int b = PlayerProfile.gameData.info.ConvertPlayerLevelToXP(info.level + 1);

		// XP is shown relative to the current level's threshold, clamped at zero, over the span to
		// the next level; thresholds of 1000 and 1500 with xp 1200 show "200 / 500".
		m_xpAmountLabel.text = string.Format("{0} / {1}", g_Misc.PointsToString(Math.Max(0, info.xp - a)), g_Misc.PointsToString(b - a));
		m_xpBarFill.fillAmount = info.GetAmountToNextPlayerLevelUp();

		// league is zero-based, so league 0 looks up the key Season_Tier_01.
		m_seasonTierLabel.text = "[b]" + Localization.Get("Season_Tier_" + (info.league + 1).ToString("D2"));
		m_seasonBarFill.fillAmount = PlayerProfile.gameData.season.GetAmountToNextPlayerLeagueUp(info.league);

		m_uiPortrait.SetupUIPortrait(info);
	}
}
