/*
 * Builds a GameModeEntity for each game mode: each factory sets the mode type and an array of
 * KartPreload entries made by the private helpers at the bottom. Slot 0 holds the human player's
 * kart. Outside Timetrial, that slot becomes an AI driving the player's selected car at difficulty
 * 50 when AIDifficultyManager reports debug AI mode. The two story factories append one AI kart
 * per race result.
 */
using System.Collections.Generic;

class GameModePresets
{
	public static GameModeEntity Timetrial()
	{
		// Unlike the other presets, Timetrial ignores debug AI mode and always uses the local
		// player.
		KartPreload[] karts = new KartPreload[1] {
			LocalPlayerKart()
		};
		GameModeEntity gameMode;

		gameMode = new GameModeEntity();
		gameMode.type = GameModesEnum.TimeTrial;
		gameMode.karts = karts;

		return gameMode;
	}




	public static GameModeEntity Story( List<RaceResults> aiCars)
	{
		KartPreload[] karts;

		// There is one slot for the player plus one per AI result. With three results the array
		// has four entries, and AI i lands at index i + 1. An empty list leaves only the player.
		karts = new KartPreload[1 + aiCars.Count];
		if (AIDifficultyManager.IsDebugAIMode())
		{
			karts[0] = TestAIPlayerKart(50);
		}
		else
		{
			karts[0] = LocalPlayerKart();
		}

		for (int i = 0; i < aiCars.Count; i++)
		{
			KartStatsGhost kart;
			// Rebuilds this AI's kart stats from the string stored in its race result.
			StorageManager.GetGhostKartFromStr(aiCars[i].AIData.kart, true, out kart);


			karts[i + 1] = AIPlayerKart(kart, aiCars[i].AIData.diff);
		}

		GameModeEntity gameMode;

		gameMode = new GameModeEntity();
		gameMode.type = GameModesEnum.StoryRace;
		gameMode.karts = karts;

		return gameMode;
	}


	public static GameModeEntity Testing()
	{
		KartPreload[] karts;

		karts = new KartPreload[1] {
			AIDifficultyManager.IsDebugAIMode() ? TestAIPlayerKart(50) : LocalPlayerKart()
		};


		GameModeEntity gameMode;

		gameMode = new GameModeEntity();
		gameMode.type = GameModesEnum.Testing;
		gameMode.karts = karts;

		return gameMode;
	}


	public static GameModeEntity TestingRace()
	{
		KartPreload[] karts;

		karts = new KartPreload[1] {
			AIDifficultyManager.IsDebugAIMode() ? TestAIPlayerKart(50) : LocalPlayerKart()
		};


		GameModeEntity gameMode;

		gameMode = new GameModeEntity();
		gameMode.type = GameModesEnum.TestingRace;
		gameMode.karts = karts;

		return gameMode;
	}


	public static GameModeEntity Tutorial()
	{
		KartPreload[] karts = new KartPreload[1] {
			AIDifficultyManager.IsDebugAIMode() ? TestAIPlayerKart(50) : LocalPlayerKart()
		};
		GameModeEntity gameMode;

		gameMode = new GameModeEntity();
		gameMode.type = GameModesEnum.Tutorial;
		gameMode.karts = karts;

		return gameMode;
	}





	/// <summary>
	/// Builds the same kart list as Story. Only the mode type differs, and that type makes
	/// GameModeLoader pick a boss-fight controller.
	/// </summary>
	public static GameModeEntity StoryBoss(List<RaceResults> aiCars)
	{
		KartPreload[] karts = new KartPreload[1 + aiCars.Count];
		if (AIDifficultyManager.IsDebugAIMode())
		{
			karts[0] = TestAIPlayerKart(50);
		}
		else
		{
			karts[0] = LocalPlayerKart();
		}

		for (int i = 0; i < aiCars.Count; i++)
		{
			KartStatsGhost kart;
			StorageManager.GetGhostKartFromStr(aiCars[i].AIData.kart, true, out kart);


			karts[i + 1] = AIPlayerKart(kart, aiCars[i].AIData.diff);
		}

		GameModeEntity gameMode;

		gameMode = new GameModeEntity();
		gameMode.type = GameModesEnum.StoryBossFight;
		gameMode.karts = karts;

		return gameMode;
	}











	/// <summary>
	/// Reads the selected car from the player's garage, so player profile data must already be
	/// loaded when this runs.
	/// </summary>
	static KartPreload LocalPlayerKart()
	{
		return new KartPreload
		{
			Name = "LocalPlayer",
			KartBuildStats = PlayerProfile.gameData.garage.GetSelCar(),
			kartBehaviourType = KartBehaviourType.Player
		};
	}

	static KartPreload ClientPlayerKart(int number)
	{
		return new KartPreload
		{
			Name = $"ClientPlayer {number}",
			ConnectionId = number
		};
	}

	public static KartPreload GhostPlayerKart()
	{
		return new KartPreload
		{
			Name = $"GhostKart",
			kartBehaviourType = KartBehaviourType.Ghost
		};
	}


	/// <summary>
	/// Puts the player's own selected car under AI control at the given difficulty.
	/// </summary>
	static KartPreload TestAIPlayerKart(int diff)
	{
		return new KartPreload
		{
			Name = "AI_Player",
			KartBuildStats = PlayerProfile.gameData.garage.GetSelCar(),
			difficulty = diff,
			kartBehaviourType = KartBehaviourType.AI
		};
	}

	static KartPreload AIPlayerKart(KartStatsBase kartStats, int diff)
	{
		return new KartPreload
		{
			Name = "AI_Player",
			KartBuildStats = kartStats,
			difficulty = diff,
			kartBehaviourType = KartBehaviourType.AI
		};
	}
}
