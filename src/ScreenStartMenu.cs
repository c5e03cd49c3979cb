using UnityEngine;

public class ScreenStartMenu : ScreenMain
{
	// Singleton
	internal static ScreenStartMenu instance { get; private set; }

	// Awake ---------------------------
	void Awake()
	{
		instance = this;
	}
	
	internal override void ScreenEnable()
	{
		ManagerMusic.m_songType = SongType.MainMenu;
		base.ScreenEnable();

		if (PlayerProfile.gameData.info.LevelUpsAvail() > 0)
		{
			ScreenManager.NextScreen(typeof(ScreenLevelUp));
			return;
		}
	}

	internal override void ScreenDisable()
	{
		base.ScreenDisable();
		ScreenBackground.instance.HideBackground();
		ScreenLogo.instance.HideLogo();
		ScreenTopBar.instance.HideBar();
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		ScreenBackground.instance.SetupScreen(FlagTransition.BackgroundColors.Cyan);
		ScreenLogo.instance.SetupLogo();
		ScreenTopBar.instance.SetupTopBar(TopBarMode.AllButtons, TopBarState.HUB, true);
	}

	// Events ---------------------------
	// Also used by main world map
	public void OnPressDialogHelp()
	{
		// Check if can open screen
		if (instance.m_uiWindow.IsInteractable == false) return;
		DialogGeneric.SetupDialogGenericStatic(DialogType.Information, Localization.Get("Settings_Item_HelpAndSupport"), "O Fulano é lindo!", null);
	}
	
	// Also used by main world map
	public void OnPressMyTrackSelector()
	{
		// Check if can open screen
		if (instance.m_uiWindow.IsInteractable == false) return;
		ScreenMyTrackSelector.instance.SetupMyTrackSelector();
	}

	// Also used by main world map
	public void OnPressRaceHUB()
	{
		// Check if can open screen
		if (instance.m_uiWindow.IsInteractable == false) return;

		ScreenRaceHUB.instance.SetupRaceHUB();
	}

	// Also used by main world map
	public void OnPressPlayerProfile()
	{
		// Check if can open screen
		if (instance.m_uiWindow.IsInteractable == false) return;
		ScreenPlayerProfile.instance.SetupPlayerProfile();
	}

	// Also used by main world map
	public void OnPressGarage()
	{
		// Check if can open screen
		if (instance.m_uiWindow.IsInteractable == false) return;

		ScreenManager.NextScreen(typeof(ScreenGarage));
	}

	public void OnPressPlayerFriends()
	{
		// Check if can open screen
		if (instance.m_uiWindow.IsInteractable == false) return;
	}
}
