/*
 * Shows the player's level, league and portrait. OnEnable snaps the animated values to the current
 * profile data and sets the league label's localization key and the league bar. LateUpdate then
 * eases the level bar fill toward the profile's level-up progress and rewrites the level label
 * every frame.
 */
using UnityEngine;

public class ButtonPlayerProfile : ButtonBase
{
	public UILabel m_levelLabel;
	public UILabel m_leagueLabel;
	
	public UIPortrait m_uiPortrait;
	
	public UISprite m_levelBarFill;
	public UISprite m_leagueBarFill;

    /// <summary>
    /// Displayed values that trail the profile data; snapping them in OnEnable stops the bar from
    /// easing in from the value it had before the object was re-enabled.
    /// </summary>
    float m_xpValue = 0;
	float m_fillValue = 0;

    void OnEnable()
    {
        m_xpValue = PlayerProfile.gameData.info.xp;
		m_fillValue = PlayerProfile.gameData.info.GetAmountToNextPlayerLevelUp();

		// A UILocalize is added when missing, so that the key set below drives the league label's
		// text.
		UILocalize localize = m_leagueLabel.GetComponent<UILocalize>();
		if(localize == null)
		{
			localize = m_leagueLabel.gameObject.AddComponent<UILocalize>();
		}
		// League is zero-based and the key uses two digits: league 0 gives Season_Tier_01 and
		// league 9 gives Season_Tier_10.
		localize.key = "Season_Tier_" + (PlayerProfile.gameData.info.league +1).ToString("D2");
		m_leagueBarFill.fillAmount = PlayerProfile.gameData.season.GetAmountToNextPlayerLeagueUp(PlayerProfile.gameData.info.league);

		m_uiPortrait.SetupUIPortrait(PlayerProfile.gameData.info);
    }

	void LateUpdate()
	{
		float dt = ManagerTime.GetRealTime();
		float xpObjective =  PlayerProfile.gameData.info.xp;
		float fillObjective = PlayerProfile.gameData.info.GetAmountToNextPlayerLevelUp();

		// Both values ease toward their targets through g_Misc.InterpolPoints, and the step is
		// skipped once a value equals its target.
		if(m_xpValue != xpObjective)
		{
			m_xpValue = g_Misc.InterpolPoints(m_xpValue, xpObjective, 8.0f, dt, 1.0f);
		}

		if(m_fillValue != fillObjective)
		{
			m_fillValue = g_Misc.InterpolPoints(m_fillValue, fillObjective, 8.0f, dt, 1.0f);
		}

        m_levelLabel.text = Localization.Get("General_Level") + " " + PlayerProfile.gameData.info.level.ToString();
		m_levelBarFill.fillAmount = m_fillValue;
	}
}
