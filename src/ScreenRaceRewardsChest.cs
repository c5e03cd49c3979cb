/*
 * Shows a newly earned chest. Callers set the static m_newChest and m_newChestSlotTarget before
 * the screen opens. ScreenEnable builds the chest model and labels and starts the grow tween.
 * OnPressContinue hands the chest on to ScreenMyChests and then clears both statics, which
 * ScreenDisable also clears.
 */
using UnityEngine;

public class ScreenRaceRewardsChest : ScreenRaceRewardsBase
{
	// Singleton
	public static ScreenRaceRewardsChest instance { get; private set; }

	public UIChest m_uiChest;
	public UILabel m_nameLabel;
	public UILabel m_levelLabel;
	public GameObject m_uiChestRotation;

	public static Chest m_newChest;
	/// <summary>
	/// Slot index passed to ScreenMyChests.SetupMyChests. It is -1 after a reset.
	/// </summary>
	public static int m_newChestSlotTarget;

	// Awake ---------------------------
	public override void InitScreen()
	{
		base.InitScreen();

		instance = this;
	}

	internal override void ScreenEnable()
	{
		base.ScreenEnable();

		SetupRaceRewardsChest();

		m_containerTween.enabled = true;
		m_containerTween.PlayForward();
	}

	internal override void ScreenDisable()
	{
		base.ScreenDisable();

		m_newChest = null;
		m_newChestSlotTarget = -1;
		m_isModal = false;
	}

	// Modal
	internal void SetupRaceRewardsChestModal()
	{
		// The modal flag must be set before OpenScreen, because the base OnEnable reads it to pick
		// the modal layout.
		m_isModal = true;
		ScreenManager.OpenScreen(typeof(ScreenRaceRewardsChest), true);
	}

	// Populate -----------------------------

	private bool SetupRaceRewardsChest()
	{
		if (m_newChest != null)
		{
			// readyOn above zero means the title says "Chest" and the label says "tap to
			// continue". Zero or below means "InstantChest" and "tap to open".
			m_title.text = "[b]" + Localization.Get("Rewards_" + (m_newChest.readyOn > 0 ? "Chest" : "InstantChest"));
			m_tapToContinueLabel.text = Localization.Get(m_newChest.readyOn > 0 ? "General_TapToContinue" : "Chests_TapToOpen");
			m_tapToContinueModalLabel.text = Localization.Get(m_newChest.readyOn > 0 ? "General_TapToContinue" : "Chests_TapToOpen");

			// Earlier chest models are destroyed so that only one model sits under the rotation
			// node.
			foreach (Transform child in m_uiChestRotation.transform)
			{
				Destroy(child.gameObject);
			}
			
			string chestType = m_newChest != null ? m_newChest.type : "T1";
			string chestTheme = m_newChest != null ? m_newChest.theme : string.Empty;

			GameObject chestPrefab = Resources.Load("Chests/" + chestType + "/Chest") as GameObject;
			
			// With no prefab, the labels are already set but no model is added and the name label
			// is not updated.
			if (!chestPrefab)
				return false;
			
			m_uiChest = NGUITools.AddChild(m_uiChestRotation, chestPrefab).GetComponent<UIChest>();
			g_Misc.SetLayer(m_uiChest.transform, LayerManager.UI_Orthographic);
			m_uiChest.ChangeTheme(m_newChest.theme);

			m_nameLabel.text = m_newChest.GetLocalizedName();
			
			return true;
		}

		return false;
	}

	// Events ---------------------------
	public override void OnPressContinue()
	{
		if (m_uiWindow.IsInteractable == false) return;

		// While the ChestsOpen tutorial step is unchecked, continue always goes home, whatever
		// chest is pending.
		if (!ManagerTutorial.instance.IsTutorialStepChecked(TutorialSteps.ChestsOpen))
		{
			ScreenGameModeBar.instance.BackToHome();
		}
		else if (m_newChest == null)
		{
			Debug.LogError("NEW CHEST IS NULL!");
			ScreenGameModeBar.instance.BackToHome();
		}
		else 
		{
			// readyOn of exactly 0 opens the chest right away. Any other value passes it to the
			// chest slots with the target index.
			if (m_newChest.readyOn == 0)
			{
				ScreenMyChests.OpenInstantChest(m_newChest);
			}
			else
			{
				ScreenMyChests.instance.SetupMyChests(m_newChest, m_newChestSlotTarget);
			}
		}

		// Cleared on every press so the same chest cannot be handed on twice.
		m_newChest = null;
		m_newChestSlotTarget = -1;

		// Only the modal version closes itself. In non-modal mode the screens called above take
		// over navigation.
		if (m_isModal) ScreenManager.CloseScreen(typeof(ScreenRaceRewardsChest), true);
	}

}
