/*
 * Shows a newly earned trophy from the static m_newTrophy. SetupRaceRewardsTrophies sets the modal
 * flag, fills the content, and then opens the screen either as an overlay or as the next screen.
 * Continue closes the overlay. Otherwise it moves on to the chest reward when
 * ScreenRaceRewardsChest.m_newChest is set, and goes home when it is not.
 */
using UnityEngine;

public class ScreenRaceRewardsTrophy : ScreenRaceRewardsBase
{
	// Singleton
	public static ScreenRaceRewardsTrophy instance { get; private set; }

	public CoatTrophyElement m_trophy;
	public UILabel m_nameLabel;
	public static TrophyRoom.Trophy m_newTrophy;


	// Awake ---------------------------
	public override void InitScreen()
	{
		base.InitScreen();

		instance = this;
	}

	internal override void ScreenEnable()
	{
		base.ScreenEnable();

		ShowTrophy();

		m_containerTween.enabled = true;
		m_containerTween.PlayForward();
	}

	internal override void ScreenDisable()
	{
		base.ScreenDisable();

		m_newTrophy = null;
	}

	// Populate ---------------------------
	public void SetupRaceRewardsTrophies(bool isModal = false)
	{
		m_isModal = isModal;
		// Fills the content before the screen opens. ScreenEnable fills it again when the screen
		// is enabled.
		ShowTrophy();

		if (m_isModal)
		{
			ScreenManager.OpenScreen(typeof(ScreenRaceRewardsTrophy), true);
		}
		else
		{
			ScreenManager.NextScreen(typeof(ScreenRaceRewardsTrophy));
		}
	}

	void ShowTrophy()
	{
		m_title.text = "[b]" + Localization.Get("GameOver_Congratulations");
		// The label visibility is set here as well as in the base OnEnable, so it matches
		// m_isModal even if this runs first.
		NGUITools.SetActive(m_tapToContinueLabel.gameObject, !m_isModal);
		NGUITools.SetActive(m_tapToContinueModalLabel.gameObject, m_isModal);

		// With no trophy, only the title and labels change, and the previous coat and name stay on
		// screen.
		if (m_newTrophy != null)
		{
			m_trophy.SetupTrophyCoat(m_newTrophy, null, null);
			m_nameLabel.text = m_newTrophy.name;
		}
	}

	// Events ---------------------------
	public override void OnPressContinue()
	{
		if (m_uiWindow.IsInteractable == false) return;

		if (m_isModal)
		{
			ScreenManager.CloseScreen(typeof(ScreenRaceRewardsTrophy), true);
		}
		else
		{
			if (ScreenRaceRewardsChest.m_newChest != null)
			{
				ScreenManager.NextScreen(typeof(ScreenRaceRewardsChest));
			}
			else
			{
				ScreenGameModeBar.instance.BackToHome();
			}
		}

		m_newTrophy = null;
	}
}
