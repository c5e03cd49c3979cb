/*
 * Shows the player's season in a dialog: season name, time left, current league tier, points,
 * portrait, XP boost and the rewards of one league. Awake builds one badge per league.
 * SetupDialogSeason fills the labels and opens the screen. ScreenEnable scrolls the badge strip to
 * the player's league. Centering a badge calls OnCenterBadge with that badge's league, which swaps
 * the rewards shown.
 */
using UnityEngine;

public class ScreenDialogSeason : ScreenBase
{
	[Header("Elements")]
	public UILabel						m_title;
	public UILabel						m_time;
	public UILabel						m_xpBoost;
	public UILabel						m_leagueLabel;
	public UILabel						m_totalStars;
	public UIPortrait					m_uiPortrait;
	
	[Header("Rewards")]
	public UIGrid						m_rewardsGrid;
	public Transform					m_chestsContainer;
	public Transform					m_tokensContainer;
	public Transform					m_xpBoostContainer;
	public UILabel						m_chestsCountLabel;
	public UILabel						m_tokensCountLabel;
	public UILabel						m_xpBoostCountLabel;
	
	[Header("Badges")]
	public UIScrollView					m_badgesScroll;
	public UIGrid						m_badgesGrid;
	
	static internal ScreenDialogSeason instance
	{ get; private set; }

	public override void InitScreen ()
	{
		instance = this;
	}

	void Awake ()
	{
		FillBadgesList();
	}

	internal override void ScreenEnable ()
	{
		base.ScreenEnable ();

		// The offset is the league index times the cell width, so league 2 with 200-pixel cells
		// gives 400. Moving the scroll view left and the panel clip right by the same amount keeps
		// the visible window on that badge.
		float elementPosX = PlayerProfile.gameData.info.league * m_badgesGrid.cellWidth;
		m_badgesScroll.transform.localPosition = new Vector3(-elementPosX, m_badgesScroll.transform.localPosition.y, 0);
		m_badgesScroll.GetComponent<UIPanel>().clipOffset = new Vector2(elementPosX, 0);
	}

	public void SetupDialogSeason ()
	{
		m_title.text			= PlayerProfile.gameData.season.name;
		m_time.text				= Localization.Get("Season_EndsIn") + " " + g_Misc.GetRemainingTimeString(PlayerProfile.gameData.season.GetRemainingSeconds());
		// Tier keys are one-based and two-digit, so league 0 looks up "Season_Tier_01".
		m_leagueLabel.text		= "[b]" + Localization.Get("Season_Tier_" + (PlayerProfile.gameData.info.league + 1).ToString("D2"));
		// Points are zero-padded to six digits, so 1234 shows as "001234".
		m_totalStars.text		= PlayerProfile.gameData.season.curPoints.ToString("000000");
		m_uiPortrait.SetupUIPortrait(PlayerProfile.gameData.info);
		
		int xpBoost				= PlayerProfile.gameData.season.GetXPBoost(PlayerProfile.gameData.info.league);
		m_xpBoost.text			= string.Format(Localization.Get("General_XPBoost"), xpBoost) + "x";
		
		// A multiplier of 1 means no boost, so the label only shows for 2x and up.
		NGUITools.SetActive(m_xpBoost.gameObject, xpBoost > 1);

		UpdateLeagueRewards(PlayerProfile.gameData.info.league);

		ScreenManager.OpenScreen(typeof(ScreenDialogSeason));
	}
	
	
	void FillBadgesList	()
	{
		foreach (Transform tr in m_badgesGrid.transform)
		{
			Destroy (tr.gameObject);
		}
		
		// The loop index is passed as the league number, so badge order matches the leagues list
		// and the i * cellWidth scroll offset in ScreenEnable.
		for (int i = 0; i < PlayerProfile.gameData.season.leagues.Count; ++i)
		{
			BadgeElementGrid newElement = NGUITools.AddChild(m_badgesGrid.gameObject, PrefabManager.PrefabEntity.badgeLeagueElement).GetComponent<BadgeElementGrid>();
			newElement.transform.name = i.ToString("D2") + "_badge";
			newElement.SetupBadgeElement(PlayerProfile.gameData.info, i, PlayerProfile.gameData.season.leagues[i], OnCenterBadge);
		}

		m_badgesGrid.Reposition();
		m_badgesGrid.repositionNow = true;
	}

	void UpdateLeagueRewards (int league)
	{
		Season.League leagueInfo = PlayerProfile.gameData.season.GetLeague(league);
		m_chestsCountLabel.text = leagueInfo.chestCount + "x";
		m_tokensCountLabel.text = leagueInfo.tokens + "x";
		m_xpBoostCountLabel.text = "+" + leagueInfo.xpPlus + "%";

		m_chestsContainer.gameObject.SetActive(leagueInfo.chestCount > 0);
		m_tokensContainer.gameObject.SetActive(leagueInfo.tokens > 0);
		m_xpBoostContainer.gameObject.SetActive(leagueInfo.xpPlus > 0);
		m_rewardsGrid.Reposition();
	}

	public void OnCenterBadge (int league)
	{
		// Centering callbacks that arrive while the window is not interactable are ignored, so the
		// rewards keep showing the last league.
		if (m_uiWindow.IsInteractable == false)
			return;

		UpdateLeagueRewards(league);
	}

	public void OnPressClose ()
	{
		if (m_uiWindow.IsInteractable == false)
			return;

		ScreenManager.CloseScreen(typeof(ScreenDialogSeason));
	}
}
