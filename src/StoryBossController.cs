/*
 * The story race at the end of a world, against that world's boss: the first AI kart of the race.
 * It runs as a story race (the AI karts kept near the player, results and ghost sent at the end),
 * with one difference: the boss is always in first mode, and the player wins only by finishing
 * ahead of the boss.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

abstract class StoryBossController : GameModeBase
{
	internal KartBehaviourAI Boss { get; private set; }

	/// <summary>
	/// True while the boss has not crossed the line.
	/// </summary>
	internal bool IsBossBeaten
	{
		get { return Boss == null || Boss.entity == null || !Boss.entity.hasFinished; }
	}

	protected override void OnStartPlaying()
	{
		base.OnStartPlaying();

		List<KartBehaviourAI> aiKarts = new List<KartBehaviourAI>();
		for (int i = 0; i < KartsPlaying.Length; i++)
		{
			KartBehaviourAI ai = KartsPlaying[i] as KartBehaviourAI;
			if (ai != null && ai != KartBehaviour.instance)
			{
				aiKarts.Add(ai);
			}
		}

		Boss = aiKarts.Count > 0 ? aiKarts[0] : null;
		AIDifficultyManager.instance.Init(aiKarts.ToArray());
		if (Boss != null)
		{
			Boss.ToggleAlwaysFirstMode(true);
		}

		AIPhysics[] physics = TrackBehaviour.instance.GetComponentsInChildren<AIPhysics>();
		for (int i = 0; i < physics.Length; i++)
		{
			physics[i].myRotationId = StoryRaceController.AiRotation;
		}

		ManagerAnalytics.LogStoryLevelStarted(BuildLevelData(0, 0, null));
	}

	protected virtual void FixedUpdate()
	{
		if (GameModeStatus == GameModeState.Playing)
		{
			PlacementsController.UpdateKartsPlaces(KartsPlaying);
		}
	}

	/// <summary>
	/// As a kart finishing any race, but the player's result is a win only ahead of the boss.
	/// </summary>
	protected override void KartFinished(KartBehaviour kart)
	{
		Debug.Log("Kart Finished " + kart.name);

		bool isPlayer = kart.behaviourType == KartBehaviourType.Player;
		int result = isPlayer ? (IsBossBeaten ? 1 : -1) : 0;

		// A lost fight's place is 0, as ShowResults reckons it: the results send the kart's place, and 0 earns no stars.
		if (result < 0)
			kart.entity.SetPlace(0);

		if (GameModeStatus != GameModeState.Over)
			kart.entity.hasFinished = true;

		kart.RaceOver(result);
	}

	public override void EndRace(bool isPortal)
	{
		base.EndRace(isPortal);
		Invoke(ShowResults, 5);
		ScreenManager.CloseScreen(typeof(ScreenRaceHUD));
	}

	internal void ShowResults()
	{
		KartBehaviour kart = KartBehaviour.instance;
		float totalTime = kart != null ? kart.kartPhysics.m_recorder.GetTotalFrames() * Time.fixedDeltaTime : 0f;

		List<RaceResults> results = ScreenResults.GetResults();
		if (results != null)
		{
			int r = 0;
			for (int i = 0; i < KartsPlaying.Length && r < results.Count; i++)
			{
				KartBehaviourAI ai = KartsPlaying[i] as KartBehaviourAI;
				if (ai == null || ai == kart)
					continue;

				if (ai.entity.hasFinished)
					results[r].RaceTime = (int)(ai.TrackTime * 1000f);
				else
					results[r].RaceTime = (int)(totalTime * (2 - (ai.entity.totalProgress - Random.Range(0.01f, 0.08f))) * 1000f);
				r++;
			}
		}

		int place = 0;
		if (kart != null && kart.entity != null && IsBossBeaten)
			place = kart.entity.place;

		ManagerAnalytics.LogStoryLevelEnded(BuildLevelData(place, (int)totalTime, results));

		if (kart)
		{
			if (kart.kartPhysics.m_recorder.isRecordingValid)
			{
				TrackBehaviour.instance.CommitKartStateRecord(kart, kart.kartPhysics.m_recorder);
			}

			ScreenResults.instance.SetupResults(kart.kartPhysics.m_recorder.GetTotalFrames() * 1000 / 50, delegate ()
			{
				LeaveGame();
			});
		}
	}

	internal void LeaveGame()
	{
		ScreenGameplayFade.instance.FadeOut(0.5f, delegate ()
		{
			OurAutoCam.Instance.gameObject.SetActive(false);
			for (int i = 0; i < KartsPlaying.Length; i++)
			{
				if (KartsPlaying[i] != null)
				{
					GameObject.Destroy(KartsPlaying[i].transform.parent.gameObject);
				}
			}

			SceneManager.LoadScene(2);
		});
	}

	private Dictionary<string, object> BuildLevelData(int place, int playerTime, List<RaceResults> raceResults)
	{
		int level = ScreenStory.SelectedLevelIndex + 1;
		Dictionary<string, object> information = new Dictionary<string, object>();

		information.Add("Mode", "StoryBossFight");
		information.Add("Level", level);
		information.Add("Place", place);
		information.Add("PlayerLevel", PlayerProfile.gameData.info.level);
		information.Add("LeagueLevel", PlayerProfile.gameData.info.league);
		information.Add("SpecialCharacter", ScreenStory.SelectedLevelBoss);
		information.Add("AIDifficulty", 2);
		information.Add("PlayerRaceTime", playerTime);

		string[] keys = { "1stPlaceTime", "2ndPlaceTime", "3rdPlacetime", "4thPlacetime", "5thPlacetime" };
		if (raceResults != null)
		{
			for (int i = 0; i < raceResults.Count && i < keys.Length; i++)
				information.Add(keys[i], raceResults[i].RaceTime);
		}
		if (!information.ContainsKey("1stPlaceTime"))
			information.Add("1stPlaceTime", 0);
		if (!information.ContainsKey("2ndPlaceTime"))
			information.Add("2ndPlaceTime", 0);

		return information;
	}
}
