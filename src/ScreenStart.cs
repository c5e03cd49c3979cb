/*
 * Start screen that polls the player-data load each frame, using a static state that survives new
 * instances of the screen. On the first launch it shows the loading panel and then waits for a
 * tap. Later visits show the loading modal and continue on their own. Update also shows a dialog
 * when a new version is needed or the load fails. InitGame sends the player to the tutorial,
 * level-up, league-up or the game mode bar.
 */
using UnityEngine;

public class ScreenStart : ScreenMain
{
	private enum StartState
	{
		FirstLoading,
		Loading,
		ReadyTapToStart,
		ReadyAuto,
		DownloadNewVersion,			
		Exiting
	}

	// NGUI - Elements

	public LogoStart m_logoAnim;
	public Transform m_loadingContainer;
	public Transform m_startContainer;

	public ButtonSettings m_settingsButton;

	// Private member 

	private int m_ignoreFrame = -1;
	private bool m_showError = false;
	/// <summary>
	/// Static, so it is FirstLoading only the first time the screen is created. Later Awakes switch
	/// it to Loading.
	/// </summary>
	private static StartState m_state = StartState.FirstLoading;

	// MonoBehaviour ---------------------------
	public override void InitScreen()
	{
		if (m_blockerWidget != null)
		{
			m_blockerWidget.onButtonClick += OnPressStart;
		}

		if (m_state == StartState.FirstLoading)
		{
			ManagerAnalytics.ScreenStarted("Start");
		}
	}

	void Awake()
	{
		Localization.language = PlayerProfile.gameData.config.GetLanguageName();

		// Setup
		m_loadingContainer.gameObject.SetActive(m_state == StartState.FirstLoading);
		m_startContainer.gameObject.SetActive(false);
		m_settingsButton.gameObject.SetActive(false);

		// Only later visits use the loading modal. The first visit shows m_loadingContainer
		// instead.
		if (m_state != StartState.FirstLoading)
			ScreenLoadingModal.instance.SetupScreenLoadingModal(0.5f, false);

		if (m_state != StartState.FirstLoading)
		{
			m_state = StartState.Loading;
		}

		m_ignoreFrame = 5;
	}

	protected void OnDisable()
	{
		// In the auto-start path, the loading modal is hidden when the screen goes away.
		if (m_state == StartState.ReadyAuto)
		{
			ScreenLoadingModal.instance.HideLoadingModal(false);
		}
	}

	internal override void ScreenEnable()
	{
		base.ScreenEnable();
		ScreenBackground.instance.SetupScreen(FlagTransition.BackgroundColors.Blue);
	}

	internal override void ScreenDisable()
	{
		m_logoAnim.Stop();

		base.ScreenDisable();
		ScreenBackground.instance.HideBackground();
	}

	// Private ---------------------------
	// Called when data from the server is loaded and will start the game!
	private void InitGame()
	{
		// Until the Controls tutorial step is checked, the tutorial track and mode are set up
		// before anything else is considered.
		if (!ManagerTutorial.instance.IsTutorialStepChecked(TutorialSteps.Controls))
		{
			// Setup tutorial track and game mode
			ManagerTrack.m_lastSelectedTrack = StorageManager.GetTutorialTrack();
			
			GameModeFactory.CreateTutorialMode(ManagerTrack.m_lastSelectedTrack);

			// Load scene
			ScreenLoadingModal.instance.SetupScreenLoadingModal(3, null);
		}
		else if (PlayerProfile.gameData.info.LevelUpsAvail() > 0)
		{
			ScreenLevelUp.instance.SetupEarnedXP(0);
			ScreenManager.NextScreen(typeof(ScreenLevelUp));
		}
		else if (PlayerProfile.gameData.season.LeagueUpAvail(PlayerProfile.gameData.info.league) > 0)
		{
			ScreenLeagueUp.instance.SetupEarnedXP(0);
			ScreenManager.NextScreen(typeof(ScreenLeagueUp));
		}
		else
		{
			ScreenGameModeBar.instance.SetupGameModeBar();
		}
	}

	// Update is called once per frame
	void Update()
	{
		m_ignoreFrame--;
		if (m_ignoreFrame >= 0)
			return;

		// Moves on only once data has loaded without error, and only from one of the two loading
		// states.
		if (ManagerNetwork.m_isPlayerDataLoaded && !ManagerNetwork.m_isPlayerDataError &&
			(m_state == StartState.FirstLoading || m_state == StartState.Loading))
		{
			ErrorManager.VerifyCrashOnLoadingTrack();

			ManagerTutorial.instance.UpdateTutorials();

			if (m_state == StartState.FirstLoading)
			{
				// If it is first Loading then it shows the screen (without the modal loading)
				// wait for user input (tap) to proceed

				m_loadingContainer.gameObject.SetActive(false);
				m_startContainer.gameObject.SetActive(true);
				m_state = StartState.ReadyTapToStart;
			}
			else
			{
				// The state becomes ReadyAuto before InitGame, so a later Update does not start
				// the game again.
				m_state = StartState.ReadyAuto;
				InitGame();
				ScreenLoadingModal.instance.HideLoadingModal(false);
			}
		}
		else if (!m_showError && ManagerNetwork.instance.GetState() == NetworkManagerState.DOWNLOAD_NEW_VERSION)
		{
			// m_showError stops the dialog from being created again every frame until the player
			// dismisses it.
			m_showError = true;
			ScreenLoadingModal.instance.HideLoadingModal(false);
			m_loadingContainer.gameObject.SetActive(false);
						
			DialogGeneric.SetupDialogGenericStatic(DialogType.Information, string.Empty, Localization.Get("NewVersionDownload_Message"),
				delegate(bool obj) 
			    {
					AskForReview.GoToStorePage(false);
					// After the store page is opened, 300 frames are skipped before polling again.
					m_ignoreFrame = 300;
					m_showError = false;
				}
			);
		}
		else if (!m_showError && !ManagerNetwork.m_isPlayerDataLoaded && ManagerNetwork.m_isPlayerDataError)
		{

			m_showError = true;
			ScreenLoadingModal.instance.HideLoadingModal(false);

			DialogGeneric.SetupDialogGenericStatic(DialogType.Information, string.Empty, "Conection Error! " + g_Misc.GetLastErrorMsg(),
				delegate(bool op)
				{
					// Dismissing the error dialog asks for the player data again and waits five
					// frames.
					ManagerNetwork.instance.GetPlayerData(saveGame: true);
					m_ignoreFrame = 5;
					m_showError = false;
				}
			);
		}
	}

	public void OnPressStart()
	{
		if (m_uiWindow.IsInteractable == false) return;

		// Only the tap-to-start state reacts. Switching to Exiting makes a second tap do nothing.
		if (m_state == StartState.ReadyTapToStart)
		{
			m_state = StartState.Exiting;
			ManagerSounds.Play("Button appear");
			InitGame();
		}
	}
}
