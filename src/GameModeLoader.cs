/// <summary>
/// Picks a game-mode setting, attaches the matching controller component to this GameObject, starts
/// it, and then removes itself. Update waits until ManagerNetwork reports that player data is
/// loaded, then calls LoadGameMode once. LoadGameMode fills the shared static GameModeSetting only
/// while it is null. Load then switches on that setting's type to choose the controller.
/// </summary>
class GameModeLoader : KartMonoBehaviour
{
	public GameModePresetsType GameModePreset = GameModePresetsType.Timetrial;
	public GameModeEntity GameModeEditor = null;

	/// <summary>
	/// Because this is static, a setting assigned before this loader runs is kept and used instead
	/// of the inspector preset.
	/// </summary>
	internal static GameModeEntity GameModeSetting = null;

	bool m_needLoadGame = true;

	void Start()
	{
	}

	void Update()
	{
		if (ManagerNetwork.m_isPlayerDataLoaded)
		{
			if (m_needLoadGame)
			{
				m_needLoadGame = false;
				LoadGameMode();
			}
		}
	}



	public GameModeBase LoadGameMode()
	{
		if (GameModeSetting == null)
		{
			// Only the Editor preset uses the inspector entity. Every other preset, including the
			// default Timetrial, falls back to the Testing preset.
			switch (GameModePreset)
			{
			case GameModePresetsType.Editor:
				GameModeSetting = GameModeEditor;
				break;

			default:
				GameModeSetting = GameModePresets.Testing();
				break;
			}

		}

		return Load();
	}

	GameModeBase Load()
	{
		GameModeBase gameModeControllerGO;


		switch (GameModeSetting.type)
		{
		case GameModesEnum.TimeTrial:
			gameModeControllerGO = gameObject.AddComponent<TimeTrialController>();
			break;

		case GameModesEnum.Testing:
			gameModeControllerGO = gameObject.AddComponent<TestingController>();
			break;
		case GameModesEnum.StoryRace:
			gameModeControllerGO = gameObject.AddComponent<StoryRaceController>();
			break;
		case GameModesEnum.TestingRace:
			gameModeControllerGO = gameObject.AddComponent<TestingController>();
			(gameModeControllerGO as TestingController).startRacing = true;
			break;
		case GameModesEnum.Tutorial:
			gameModeControllerGO = gameObject.AddComponent<TutorialController>();
			break;
		case GameModesEnum.StoryBossFight:
			// The selected boss name picks the world-specific fight, and any unknown name falls
			// back to BossFightW1.
			switch (ScreenStory.SelectedLevelBoss)
			{
			case "PACO":
				gameModeControllerGO = gameObject.AddComponent<BossFightW1>();
				break;
			case "MUU":
				gameModeControllerGO = gameObject.AddComponent<BossFightW2>();
				break;
			case "BABA":
				gameModeControllerGO = gameObject.AddComponent<BossFightW3>();
				break;
			case "PEOPEO":
				gameModeControllerGO = gameObject.AddComponent<BossFightW4>();
				break;
			default:
				gameModeControllerGO = gameObject.AddComponent<BossFightW1>();
				break;
			}
			break;

		default:
			gameModeControllerGO = gameObject.AddComponent<TimeTrialController>();
			break;
		}

		gameModeControllerGO.StartGameMode();


		// Only this loader component is removed, so the controller added above stays on the
		// GameObject.
		Destroy(this);

		return gameModeControllerGO;
	}
}
