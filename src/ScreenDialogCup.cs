/*
 * Shows one cup's details in a dialog. SetupDialogCup builds a first-place trophy from the cup,
 * shows its name and remaining time, shows the first rank's rewards, and fills a scrollable list
 * with one element per rank. Tapping a place element calls OnCenterPlace, which replaces the shown
 * rewards with that rank's. Each time the screen is enabled, the places scroll returns to its
 * start.
 */
using UnityEngine;

public class ScreenDialogCup : ScreenBase
{
	#region Inspector properties

	[Header ("Elements")]
	public UILabel m_title;
	public UILabel m_time;
	public CoatTrophyElement m_trophy;

	[Header ("Rewards")]
	public UIGrid m_rewardsGrid;
	public Transform m_chestsContainer;
	public Transform m_tokensContainer;
	public Transform m_seasonPointsContainer;
	public UILabel m_chestsCountLabel;
	public UILabel m_tokensCountLabel;
	public UILabel m_seasonPointsCountLabel;

	[Header ("Places")]
	public UIScrollView m_placesScroll;
	public UIGrid m_placesGrid;

	#endregion
	
	#region Implementation of ScreenBase
	
	internal static ScreenDialogCup instance { get; private set; }
	
	public override void InitScreen()
	{
		instance = this;
	}
	
	internal override void ScreenEnable()
	{
		base.ScreenEnable();
		// The panel position and clip offset are set opposite each other, so with an offset of
		// zero the clipped view stays aligned while the list returns to its start.
		float p = 0;
		m_placesScroll.transform.localPosition = new Vector3(-p, m_placesScroll.transform.localPosition.y, 0);
		m_placesScroll.GetComponent<UIPanel>().clipOffset = new Vector2(p, 0);
	}
	#endregion

	public void SetupDialogCup(Cup cup)
	{
		// A null cup leaves the dialog unchanged and unopened.
		if (cup == null) {
			return;
		}
		TrophyRoom.Trophy trophy = new TrophyRoom.Trophy() { context = "CUP", cupDiff = cup.diff, cupTheme = cup.theme, 
			cupType = cup.type, name = cup.name, place = 1, total = 1 };
		m_trophy.SetupTrophyCoat(trophy, null, null);
	
		CupRewards rewards = PlayerProfile.gameData.season.GetCupRewards(cup);
		m_title.text = cup.name;
		m_time.text = Localization.Get("Season_EndsIn") + " " + g_Misc.GetRemainingTimeString(cup.GetRemainingSeconds());
		// Index 0 is read without a check, so the cup's reward ranks must hold at least one entry.
		UpdateCupRewards(rewards.ranks[0]);
		FillBadgesList(rewards);
		ScreenManager.OpenScreen(typeof(ScreenDialogCup));
	}

	private void FillBadgesList(CupRewards rewards)
	{
		// Destroy takes effect only at the end of the frame, so besides the immediate Reposition,
		// repositionNow requests another layout on a later update.
		foreach (Transform child in m_placesGrid.transform) {
			GameObject.Destroy(child.gameObject);
		}
		// Instantiate and initialize place items.
		for (int i = 0; i < rewards.ranks.Count;++i) {
			PlaceElementGrid child = NGUITools.AddChild(m_placesGrid.gameObject, PrefabManager.PrefabEntity.placeLeagueElement).GetComponent<PlaceElementGrid>();
			// Names are zero-padded so they sort in rank order; for example, index 3 becomes
			// "03_place".
			child.transform.name = i.ToString("D2")+"_place";
			child.SetupPlaceElement(rewards.ranks[i], this.OnCenterPlace);
		}
		m_placesGrid.Reposition();
		m_placesGrid.repositionNow = true;
	}
	
	private void UpdateCupRewards(CupRewards.Rank rank)
	{
		m_chestsCountLabel.text = rank.chestCount + "x";
		m_tokensCountLabel.text = rank.tokens + "x";
		m_seasonPointsCountLabel.text = rank.seasonPoints + "x";
		
		// A reward type with a zero count is hidden, and Reposition then lays out only the
		// remaining ones.
		m_chestsContainer.gameObject.SetActive(rank.chestCount > 0);
		m_tokensContainer.gameObject.SetActive(rank.tokens > 0);
		m_seasonPointsContainer.gameObject.SetActive(rank.seasonPoints > 0);
		
		m_rewardsGrid.Reposition ();
	}	
	
	public void OnCenterPlace(CupRewards.Rank rank)
	{
		// Taps are ignored while the window is not interactable.
		if (!m_uiWindow.IsInteractable) {
			return;
		}
		UpdateCupRewards(rank);
	}
	
	public void OnPressClose() 
	{
		if (!m_uiWindow.IsInteractable) {
			return;
		}
		ScreenManager.CloseScreen(typeof(ScreenDialogCup));
	}
}
