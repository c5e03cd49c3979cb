/*
 * Runs the in-race pause menu. SetupPause refreshes the music and sound toggles from the saved
 * config, opens the screen and clears the time-scale flag. LateUpdate writes that flag to
 * Time.timeScale every frame, so time stays stopped until close, forfeit or restart sets it again.
 * Enabling the screen pauses music and sounds. Disabling it resumes them unless the tutorial
 * controls screen is still showing.
 */
using UnityEngine;

public class ScreenPause : ScreenBase
{
	public static ScreenPause instance { get; private set; }
	
	[Header("Elements:", order = 1)]
	public ButtonBase m_musicButton;
	public ButtonBase m_soundButton;
	public ButtonBase m_quitButton;

	/// <summary>
	/// LateUpdate maps true to a time scale of 1 and false to 0 on every frame.
	/// </summary>
	private bool m_timeScaleStatus = true;

	public override void InitScreen()
	{
		instance = this;

		m_blockerWidget.onButtonClick += OnPressClose;
	}
	
	internal override void ScreenEnable()
	{
		base.ScreenEnable();

		ManagerMusic.IsGamePaused = true;
		ManagerSounds.IsGamePaused = true;
	}

	internal override void ScreenDisable()
	{
		base.ScreenDisable();

		// The tutorial controls screen keeps audio paused after this menu closes.
		if(!ScreenTutorialControls.instance.IsVisible())
		{
			ManagerMusic.IsGamePaused = false;
			ManagerSounds.IsGamePaused = false;
		}
	}

	internal void SetupPause()
	{
		// A positive show counter means the window is already open, so repeated calls neither
		// reopen it nor stop time again.
		if(instance.m_uiWindow.m_currShowCounter > 0) return;

		SetSoundButton(PlayerProfile.gameData.config.IsSoundOn());
		SetMusicButton(PlayerProfile.gameData.config.IsMusicOn());

		m_quitButton.m_button.isEnabled = (GameModeBase.GameModeSelected != GameModesEnum.Tutorial || GameModeBase.GameModeSelected == null);
		
		ScreenManager.OpenScreen(typeof(ScreenPause));
		StopTimeScale();
	}
	
	private void SetMusicButton(bool state)
	{
		// The sprite follows the passed state while the label reads the saved config. Callers save
		// first, so both agree.
		m_musicButton.m_border.spriteName = state ? "RoundSwitch_On" : "SwitchRound_Off";
		m_musicButton.SetLabel(Localization.Get(PlayerProfile.gameData.config.IsMusicOn() ? "General_on" : "General_off"));
		NGUITools.SetActive(m_musicButton.m_side.gameObject, state);
	}
	
	private void SetSoundButton(bool state)
	{
		m_soundButton.m_border.spriteName = state ? "RoundSwitch_On" : "SwitchRound_Off";
		m_soundButton.SetLabel(Localization.Get(PlayerProfile.gameData.config.IsSoundOn() ? "General_on" : "General_off"));
		NGUITools.SetActive(m_soundButton.m_side.gameObject, state);
	}

	public void OnPressMusic()
	{
		if(!instance.m_uiWindow.IsInteractable) return;
		
		// Flips the stored setting, then redraws the toggle from the new value.
		bool switchState = !PlayerProfile.gameData.config.IsMusicOn();
		
		PlayerProfile.gameData.config.SetMusicState(switchState);
		SetMusicButton(switchState);
	}

	public void OnPressSound()
	{
		if(!instance.m_uiWindow.IsInteractable) return;
		
		bool switchState = !PlayerProfile.gameData.config.IsSoundOn();
		
		PlayerProfile.gameData.config.SetSoundState(switchState);
		SetSoundButton(switchState);
	}

	public void OnPressForfeit()
	{
		if(!instance.m_uiWindow.IsInteractable) return;
		
		// Time is restarted before closing so the HUD's stop and the following scene run at normal
		// speed.
		StartTimeScale();
		ScreenRaceHUD.instance.OnStopTestClicked();
		ScreenManager.CloseScreen(typeof(ScreenPause));

		string levelType = string.Empty;
		// Maps the selected mode to an analytics level type. Modes not listed leave it empty and
		// nothing is logged.
		if(GameModeBase.GameModeSelected != null)
		{
			switch(GameModeBase.GameModeSelected)
			{
				case GameModesEnum.StoryBossFight:
					levelType = "StoryBossFight";
					break;
				
				case GameModesEnum.StoryRace:
					levelType = "Story";
					break;
				
				case GameModesEnum.TimeTrial:
					// A time trial whose track has a cup id above 0 counts as "Cup"; any other
					// time trial counts as "RaceHUB".
					levelType = (TrackBehaviour.instance.entity.cupId > 0) ? "Cup" : "RaceHUB";
					break;

				case GameModesEnum.Tutorial:
					levelType = "Tutorial";
					break;
			}
		}

		if(!string.IsNullOrEmpty(levelType))
		{
			ManagerAnalytics.LogLevelExitToMenu(null, levelType);
		}
	}
	
	public void OnPressRestart()
	{
		if(!instance.m_uiWindow.IsInteractable) return;
		
		string levelType = string.Empty;
		if(GameModeBase.GameModeSelected != null)
		{
			switch(GameModeBase.GameModeSelected)
			{
				case GameModesEnum.StoryBossFight:
					levelType = "StoryBossFight";
					break;
				
				case GameModesEnum.StoryRace:
					levelType = "Story";
					break;

				case GameModesEnum.TimeTrial:
					// The same mapping as in OnPressForfeit, except that a missing track entity
					// also falls back to "RaceHUB".
					levelType = (TrackBehaviour.instance.entity != null && TrackBehaviour.instance.entity.cupId > 0) ? "Cup" : "RaceHUB";
					break;

				case GameModesEnum.Tutorial:
					levelType = "Tutorial";
					break;
			}
		}

		if(!string.IsNullOrEmpty(levelType))
		{
			ManagerAnalytics.LogLevelRestart(null, levelType);
		}

		// Rebuilds the game mode for the current track before the loading modal is shown and time
		// resumes.
		GameModeFactory.RecreateMode(TrackBehaviour.instance.entity, GameModeLoader.GameModeSetting.type);

		ScreenLoadingModal.instance.SetupScreenLoadingModal(3, null);
		
		StartTimeScale();
		ScreenManager.CloseScreen(typeof(ScreenPause));
	}

	public void OnPressClose()
	{
		if(!instance.m_uiWindow.IsInteractable) return;

		// The tutorial controls screen keeps time stopped even after the pause menu closes.
		if(!ScreenTutorialControls.instance.IsVisible())
		{
			StartTimeScale();
		}
		
		ScreenManager.CloseScreen(typeof(ScreenPause));
	}

	void StopTimeScale()
	{
		m_timeScaleStatus = false;
	}

	void StartTimeScale()
	{
		m_timeScaleStatus = true;
	}

	void LateUpdate()
	{
		Time.timeScale = m_timeScaleStatus ? 1.0f : 0.0f;
	}
}
