/*
 * Base race hub screen that holds the lock and unlock panel for a game mode and sends a tapped
 * track to a track details screen. InitScreen wires the unlock button to OnPressButtonUnlockMode.
 * SetupLockContent sets the containers, tweens, particle and message from three inputs. The filter
 * tab calls CreateTracks. CreateTracks and OnPressButtonUnlockMode are empty here and are left to
 * subclasses.
 */
using UnityEngine;

public class ScreenRaceHUBBase : ScreenMain
{
	[Header("Elements:")]
	public TrackHUBSystem m_hubSystem;

	[Header("Unlocked:")]
	public Transform m_unlockedContainer;

	[Header("Locked:")]
	public Transform m_lockedContainer;
	public UIButton m_unlockButton;
	public UILabel m_lockedMsgLabel;

	[Header("Unlock Me Please!")]
	public ParticleSystem m_unlockMeParticle;
	public UITweener[] m_unlockMeTweens;

	// Functions ---------------------------
	public override void InitScreen()
	{
		base.InitScreen();

		if (m_unlockButton != null)
		{
			EventDelegate.Set(m_unlockButton.onClick, delegate()
			{
				OnPressButtonUnlockMode();
			});
		}
	}

	internal override void ScreenDisable()
	{
		base.ScreenDisable();

		ScreenBackground.instance.HideBackground();
		ScreenTopBar.instance.EnableButtonHome(true);
		ScreenTopBar.instance.HideBar();
		ScreenGameModeBar.instance.CloseGameModeBar();
	}

	public void SetupLockContent(bool isEnable, bool isNew, int levelToUnlock)
	{
		// Taps reach OnPressButtonUnlockMode only while the mode is newly unlockable, because the
		// button's collider is on only when isNew is true.
		m_unlockButton.GetComponent<Collider>().enabled = isNew;
		// Cases: (isEnable false, any isNew) shows the locked panel. (true, true) also shows the
		// locked panel, with the tap-to-unlock text. (true, false) shows only the unlocked panel.
		NGUITools.SetActive(m_lockedContainer.gameObject, (isEnable == false || isNew));
		NGUITools.SetActive(m_unlockedContainer.gameObject, (isEnable == true && isNew == false));

		foreach (UITweener tween in m_unlockMeTweens)
		{
			if (isNew == true)
			{
				tween.enabled = true;
				tween.PlayForward();
			}
			else
			{
				// The tween is reset before it is disabled, so it starts again from its first pose
				// the next time isNew is true.
				tween.ResetToBeginning();
				tween.enabled = false;
			}
		}

		m_unlockMeParticle.gameObject.SetActive(isNew);
		if (isNew == true)
		{
			m_unlockMeParticle.Play();
		}
		else
		{
			m_unlockMeParticle.Stop();
		}

		// When the mode is enabled and not new, the label is left as it was, since the locked
		// panel holding it is hidden.
		if (isEnable == false)
		{
			// The localized text is a format string, and the required level fills its first
			// placeholder.
			m_lockedMsgLabel.text = string.Format(Localization.Get("GameMode_Locked_Msg"), levelToUnlock);
		}
		else if (isNew == true)
		{
			m_lockedMsgLabel.text = Localization.Get("General_TapToUnlock");
		}
	}

	// Events ---------------------------
	public virtual void OnPressTrackSelector(TrackEntity entity)
	{
		// Check if can open screen
		if (m_uiWindow.IsInteractable == false) return;

		// The chosen track goes into the shared static before any details screen is opened.
		ManagerTrack.m_lastSelectedTrack = entity;

		// A story track opens the story details screen only when the current screen is
		// ScreenStory. In every other case the hub details screen opens. Each opens only while its
		// window's show counter is zero.
		if (entity.status == (int)TrackStatus.Story)
		{
			if (ScreenManager.instance.current is ScreenStory)
			{
				if (ScreenStoryTrackDetails.instance.m_uiWindow.m_currShowCounter == 0)
				{
					ScreenManager.OpenScreen(typeof(ScreenStoryTrackDetails), true);
				}
			}
			else
			{
				if (ScreenHUBTrackDetails.instance.m_uiWindow.m_currShowCounter == 0)
				{
					ScreenManager.OpenScreen(typeof(ScreenHUBTrackDetails), true);
				}
			}
		}
		else
		{
			if (ScreenHUBTrackDetails.instance.m_uiWindow.m_currShowCounter == 0)
			{
				ScreenManager.OpenScreen(typeof(ScreenHUBTrackDetails), true);
			}
		}
	}

	public virtual void CreateTracks(TabTrackFilter filter)
	{
		// BASE
	}

	public virtual void OnPressTabHUBFilter(int filterId)
	{
		// filterId is cast straight to TabTrackFilter, so the values set on the tab buttons must
		// match the enum's values.
		CreateTracks((TabTrackFilter)filterId);
	}

	public virtual void OnPressButtonUnlockMode()
	{
		// BASE
	}

	public virtual void OnPressButtonBack()
	{
		Debug.Log("RACE HUB back was pressed! ???");
	}
}
