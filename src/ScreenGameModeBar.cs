/*
 * Runs the main-menu mode bar, which switches between the Campaign, Championship, RaceHUB and
 * MyTracks screens. Buttons report centering through OnCenterChange. A pending target in the
 * static m_tgtMode is re-centered every LateUpdate until UICenterOnChild finishes.
 * OnCenterFinished then applies it through OnChangeMode, which sets slide directions and sets up
 * that mode's screen. Enabling the bar also opens at most one pending reward dialog: cup rewards
 * first, then season rewards, then an instant chest.
 */
using UnityEngine;

public class ScreenGameModeBar : ScreenBase
{
	const float						FADE_BOUNDS = 3000;

	[Header("Elements:", order = 1)]
	public UIGrid					m_grid;
	public UICenterOnChild			m_gridCenter;
	public GameModeGridElement[]	m_buttonModes;

	static public ScreenGameModeBar	instance
	{ get; private set; }

	/// <summary>
	/// Static, so the mode stored by OnDisable is still set when the bar is enabled again;
	/// LateUpdate then re-centers on it.
	/// </summary>
	static MenuGameMode				m_tgtMode 	= MenuGameMode.Null;
	MenuGameMode					m_curMode	= MenuGameMode.Null;

	public override void InitScreen ()
	{
		instance = this;
		m_gridCenter.onFinished += OnCenterFinished;
	}
	
	public void SetupGameModeBar ()
	{
		if (m_uiWindow.IsVisible() == false)
		{
			ScreenManager.OpenScreen(typeof(ScreenGameModeBar));
			ManagerAnalytics.ScreenStarted("MainMenu");
		}
	}

	public void CloseGameModeBar ()
	{
		if (m_uiWindow.IsVisible() == true)
		{
			ScreenManager.CloseScreen(typeof(ScreenGameModeBar));
		}
	}

	public void UpdateButtons ()
	{
		for(int n = 0; n < m_buttonModes.Length; ++n)
		{
			m_buttonModes[n].SetupGameModeElement(OnCenterChange);
		}
	}

	void Update ()
	{
	}

	void LateUpdate ()
	{
		if (m_tgtMode != MenuGameMode.Null)
		{
			// The enum value is used as an array index, so m_buttonModes must be ordered to match
			// MenuGameMode values.
			m_gridCenter.CenterOn(m_buttonModes[(int)m_tgtMode].transform);
		}
	}

	internal override void ScreenEnable ()
	{
		ManagerMusic.m_songType = SongType.MainMenu;

		UpdateButtons();

		base.ScreenEnable();

		// The branches are exclusive: with cup rewards pending, season rewards and chests wait for
		// a later enable.
		if (PlayerProfile.gameData.season.HaveCupRewardsToCollect() == true)
		{
			if (ScreenDialogEndOfCup.instance.IsVisible() == false)
			{
				ScreenDialogEndOfCup.instance.SetupDialogEndOfCup();
			}
		}
		else
		if (PlayerProfile.gameData.season.HaveSeasonRewardsToCollect())
		{
			if (ScreenDialogEndOfSeason.instance.IsVisible() == false)
			{
				ScreenDialogEndOfSeason.instance.SetupDialogEndOfSeason();
			}
		}
		else
		if (PlayerProfile.gameData.slots.GetTotalInstantChests() > 0)
		{
			// No chest dialog opens while either chest screen is already showing.
			if (ScreenRaceRewardsChest.instance.IsVisible() == false && ScreenOpenChest.instance.IsVisible() == false)
			{ 
				Chest c1 = PlayerProfile.gameData.slots.GetFirstInstantChest();
				if (c1 != null)
				{
					ScreenRaceRewardsChest.m_newChest = c1;
					ScreenRaceRewardsChest.instance.SetupRaceRewardsChestModal();
				}
			}
		}
	}

	void OnDisable ()
	{
		m_tgtMode = m_curMode;
	}

	void OnCenterFinished ()
	{
		// Applying and clearing the target here is what stops LateUpdate from re-centering each
		// frame.
		if (m_tgtMode != MenuGameMode.Null)
		{
			OnChangeMode(m_tgtMode);
			m_tgtMode = MenuGameMode.Null;
		}
	}

	void OnCenterChange (MenuGameMode mode)
	{
		if (m_curMode != mode)
		{
			// On the very first centering no mode exists yet, so the mode is only recorded as the
			// target and applied once centering finishes.
			if (m_tgtMode == MenuGameMode.Null && m_curMode == MenuGameMode.Null)
			{
				m_tgtMode = mode;
				return;
			}
			else
			if (m_tgtMode != MenuGameMode.Null)
			{
				// While a target is pending, other centering reports are ignored until it is
				// applied.
				return;
			}

			OnChangeMode(mode);
		}
	}

	void OnChangeMode (MenuGameMode mode)
	{
		MenuGameMode oldMode = m_curMode;
		m_curMode = mode;
		// The modes act as a left-to-right row: Campaign, Championship, RaceHUB, MyTracks. The
		// incoming screen fades in from +FADE_BOUNDS when moving right and from -FADE_BOUNDS when
		// moving left; outgoing screens fade out to the opposite side. With no previous mode,
		// positions are left as they are.
		switch (mode)
		{
			case MenuGameMode.Campaign:
				if (oldMode != MenuGameMode.Null)
				{
					ScreenStory.instance.m_uiWindow.m_fadeIn.m_position.x = -FADE_BOUNDS;
					ScreenMyTrackSelector.instance.m_uiWindow.m_fadeOut.m_position.x = FADE_BOUNDS;
					ScreenRaceHUB.instance.m_uiWindow.m_fadeOut.m_position.x = FADE_BOUNDS;
					ScreenChampionship.instance.m_uiWindow.m_fadeOut.m_position.x = FADE_BOUNDS;
				}

				ScreenStory.instance.SetupStory();
				break;
			case MenuGameMode.Championship:
				if (oldMode != MenuGameMode.Null)
				{
					if (oldMode == MenuGameMode.Campaign)
					{
						ScreenChampionship.instance.m_uiWindow.m_fadeIn.m_position.x = FADE_BOUNDS;
						ScreenStory.instance.m_uiWindow.m_fadeOut.m_position.x = -FADE_BOUNDS;
					}
					else
					{
						ScreenChampionship.instance.m_uiWindow.m_fadeIn.m_position.x = -FADE_BOUNDS;
						ScreenMyTrackSelector.instance.m_uiWindow.m_fadeOut.m_position.x = FADE_BOUNDS;
						ScreenRaceHUB.instance.m_uiWindow.m_fadeOut.m_position.x = FADE_BOUNDS;
					}
				}
				ScreenChampionship.instance.SetupChampionship();
				break;
			case MenuGameMode.RaceHUB:
				if (oldMode != MenuGameMode.Null)
				{
					if (oldMode == MenuGameMode.Campaign || oldMode == MenuGameMode.Championship)
					{
						ScreenRaceHUB.instance.m_uiWindow.m_fadeIn.m_position.x = FADE_BOUNDS;
						ScreenChampionship.instance.m_uiWindow.m_fadeOut.m_position.x = -FADE_BOUNDS;
						ScreenStory.instance.m_uiWindow.m_fadeOut.m_position.x = -FADE_BOUNDS;
					}
					else
					{
						ScreenRaceHUB.instance.m_uiWindow.m_fadeIn.m_position.x = -FADE_BOUNDS;
						ScreenMyTrackSelector.instance.m_uiWindow.m_fadeOut.m_position.x = FADE_BOUNDS;
					}
				}
				ScreenRaceHUB.instance.SetupRaceHUB();
				break;
			case MenuGameMode.MyTracks:
				if (oldMode != MenuGameMode.Null)
				{
					ScreenMyTrackSelector.instance.m_uiWindow.m_fadeIn.m_position.x = FADE_BOUNDS;
					ScreenStory.instance.m_uiWindow.m_fadeOut.m_position.x = -FADE_BOUNDS;
					ScreenChampionship.instance.m_uiWindow.m_fadeOut.m_position.x = -FADE_BOUNDS;
					ScreenRaceHUB.instance.m_uiWindow.m_fadeOut.m_position.x = -FADE_BOUNDS;
				}	
				ScreenMyTrackSelector.instance.SetupMyTrackSelector();
				break;
		}
	}

	public bool BackToHome ()
	{
		// Applies a pending target at once and returns true; with nothing pending it returns
		// false. The target is not cleared here.
		if (m_tgtMode != MenuGameMode.Null)
		{
			OnChangeMode(m_tgtMode);
			return true;
		}
		return false;
	}
}
