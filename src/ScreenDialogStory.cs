/*
 * Shows a dialog for a story world. If the level passed in is the player's last story level, the
 * locked layout shows. Any other level shows star progress toward the world's star requirement. An
 * unlock button appears only when the element is collectable and the stars meet the requirement;
 * pressing it runs the caller's optional callback and then closes.
 */
using UnityEngine;

public class ScreenDialogStory : ScreenBase
{
	[Header("Elements")]
	public Transform			m_lockedContainer;
	public Transform			m_unlockedContainer;
	public UILabel				m_title;
	public UILabel				m_descTop;
	public UILabel				m_descCenter;
	public UILabel				m_descBottom;
	public ButtonBase			m_buttonUnlock;
	public UILabel				m_barLabel;
	public UISprite				m_barFill;

	static internal ScreenDialogStory	instance
	{ get; private set; }

	OnPressUnlockWorld	onUnlockWorld;

	public override void InitScreen ()
	{
		instance = this;
	}

	public void SetupDialogStory (int levelIndex, int worldIndex, StoryElementState state, OnPressUnlockWorld callbackUnlock = null)
	{
		onUnlockWorld = callbackUnlock;

		bool bIsCurLevel = PlayerProfile.gameData.gameVars.lastStoryLevelNum == levelIndex;

		NGUITools.SetActive(m_lockedContainer.gameObject, bIsCurLevel);
		NGUITools.SetActive(m_unlockedContainer.gameObject, !bIsCurLevel);

		if (!bIsCurLevel)
		{
			// Stars are capped at the world requirement for the label and the button check, so 45
			// stars against 30 shows "30/30".
			int curtStars = Mathf.Min(PlayerProfile.gameData.storyMode.GetCurStars(), PlayerProfile.gameData.storyMode.worldStars[worldIndex]);
			NGUITools.SetActive(m_buttonUnlock.gameObject, state == StoryElementState.Collectable && curtStars == PlayerProfile.gameData.storyMode.worldStars[worldIndex]);
			// The bottom hint naming the required stars only shows while the requirement is unmet.
			NGUITools.SetActive(m_descBottom.gameObject, curtStars < PlayerProfile.gameData.storyMode.worldStars[worldIndex]);
			m_barLabel.text = curtStars + "/" + PlayerProfile.gameData.storyMode.worldStars[worldIndex];
			// The fill uses the uncapped star count; 15 of 30 stars gives 0.5.
			m_barFill.fillAmount = (float)PlayerProfile.gameData.storyMode.GetCurStars() / (float)PlayerProfile.gameData.storyMode.worldStars[worldIndex];
			m_descBottom.text = string.Format(Localization.Get("StoryDialog_LockedDescBottom"), PlayerProfile.gameData.storyMode.worldStars[worldIndex]);
		}

		// World name keys are one-based and two-digit, so worldIndex 0 looks up
		// "General_Name_World01".
		m_title.text = Localization.Get("General_Name_World" + (worldIndex + 1).ToString("D2"));

		ScreenManager.OpenScreen(typeof(ScreenDialogStory));
	}

	public void OnPressUnlock ()
	{
		if (m_uiWindow.IsInteractable == false)
			return;

		if (onUnlockWorld != null)
		{
			onUnlockWorld();
		}

		OnPressClose();
	}

	public void OnPressClose ()
	{
		if (m_uiWindow.IsInteractable == false)
			return;

		ScreenManager.CloseScreen(typeof(ScreenDialogStory));
	}
}
