using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// Story mode and cups from the server stand-in's content, edited in its data file as the person running it does:
// the stages, rivals and bosses, AI karts of stored results, stars and trophies, the worlds' star prices, lives refills,
// cups with their trophies and chests, season points and leagues.
public class StoryServerTests : GameTest
{
	private GameServer.Server server;

	private string DataFile
	{
		get { return Path.Combine(dataPath, "server.json"); }
	}

	[Fact]
	public void NewPlayerRacesTheFirstStageAgainstTheAuthorsKartItsStarsOpenTheNextWhereTheRivalWaitsAndTheReviewIsAsked()
	{
		WithServer(DataFile, () =>
		{
			List<int> ids = Publish(3);
			string kart = SendGhost(0, ids[0]);
			string author = PlayerProfile.gameData.info.token;
			Restart(content =>
			{
				content["storyStages"] = new JArray(ids[0], ids[1]);
				content["storyNPCs"] = JArray.Parse("[{ 'stage': 2, 'NPC': 'CarDragon' }]");
				content["askForReviewLevel"] = 1;
			});
			StartGame(true);
			Assert.False(AskForReview.TestIfMustShowDialogNow());

			Assert.Equal(1, PlayerProfile.gameData.gameVars.lastStoryLevelNum);
			Assert.Equal(ids.Take(2), StoryMap().Select(t => t.id));
			List<RaceResults> ai = AiKarts(ids[0]);
			Assert.Equal(new[] { author, kart }, new[] { Assert.Single(ai).PlayerInfo.token, ai[0].AIData.kart });

			RaceScene race = new RaceScene(1, ai, GameModesEnum.StoryRace);
			Assert.True(race.RunUntil(() => GameModeBase.GameModeStatus == GameModeState.Playing, 6f));
			Assert.Equal(0.33, race.Ai(0).m_difficulty, 2);
			race.Finish(race.Player);
			MsgReturnSendRaceResults sent = null;
			Assert.Null(Answer((ok, error) => ManagerNetwork.instance.SendRaceResults(0, ids[0], race.Player.entity.place, null, r => { sent = r; ok(); }, error)));
			Assert.Equal(3, sent.StoryResult.StarsNow);
			// a track that is no story stage earns no stars
			Assert.Null(Answer((ok, error) => ManagerNetwork.instance.SendRaceResults(0, ids[2], 1, null, r => { sent = r; ok(); }, error)));
			Assert.Null(sent.StoryResult);
			Reload();
			Assert.True(PlayerProfile.gameData.storyMode.IsLevelUnlocked(1));
			Assert.False(PlayerProfile.gameData.storyMode.IsLevelUnlocked(2));
			// the second stage unlocked opens the review prompt's gate
			Assert.True(AskForReview.TestIfMustShowDialogNow());
			Assert.Null(PlayerProfile.gameData.storyMode.GetLevel(ids[2]));

			// the map's second stage shows its rival's tag, with the portrait of its kart (CarDragon, the fifth)
			TrackStoryElement stage = StoryStage();
			stage.SetPlayerNPCTag(true, 2);
			Assert.True(stage.m_npcTag.gameObject.activeSelf);
			Assert.Equal(4 / 8f, stage.m_npcTag.m_portraitNPC.uvRect.x);
			stage.SetPlayerNPCTag(true, 1);
			Assert.False(stage.m_npcTag.gameObject.activeSelf);
		});
	}

	[Fact]
	public void StageDetailsOfATrackTheServerDoesNotHaveShowAnErrorThatClosesThemOnConfirm()
	{
		WithServer(DataFile, () =>
		{
			GameObject root = new GameObject("UI Root");
			root.AddComponent<UIRoot>();
			ChestServerTests.Background(root);
			ScreenStoryTrackDetails details = ChestServerTests.Shown<ScreenStoryTrackDetails>(root);
			details.m_stars = new Transform[0];
			ChestServerTests.Shown<DialogGeneric>(root);
			new GameObject("ScreenManager").AddComponent<ScreenManager>();
			new GameObject("ManagerTutorial").AddComponent<ManagerTutorial>();
			// the story map opens the stage's details as a modal; the server answers its track data with an error
			ManagerTrack.m_lastSelectedTrack = new TrackEntity { id = 999, status = (int)TrackStatus.Story };
			ScreenManager.OpenScreen(typeof(ScreenStoryTrackDetails), true);
			Assert.True(ServerTests.StepUntil(() => DialogGeneric.instance.m_uiWindow.IsInteractable));
			DialogGeneric.instance.OnClickConfirm();
			Assert.True(ServerTests.StepUntil(() => !details.gameObject.activeSelf));
			Assert.False(ScreenManager.IsModalOpen());
			Assert.Null(EngineLoop.lastException);
		});
	}

	[Fact]
	public void LastStageOfAWorldIsItsBossFightLostWithNoStarsAndWonForTheWorldsTrophy()
	{
		WithServer(DataFile, () =>
		{
			List<int> ids = Publish(16);
			Restart(content =>
			{
				content["storyStages"] = new JArray(ids);
				content["raceXp"] = 250;
			});
			StartGame(false);

			Assert.Equal("PACO", PlayerProfile.gameData.storyMode.worldBosses[0]);
			List<RaceResults> ai = AiKarts(ids[15]);
			Assert.Equal("PACO", Assert.Single(ai).PlayerInfo.gameName);
			RaceScene race = StoryRace(ids[15], ai);
			StoryBossController fight = (StoryBossController)race.mode;
			Assert.Same(race.Ai(0), fight.Boss);
			Assert.Equal(1f, fight.Boss.m_difficulty);
			// the boss over the line first: the fight is lost, and the results earn no stars
			race.Finish(fight.Boss);
			Assert.False(fight.IsBossBeaten);
			Assert.Equal(0, Results(race));
			Assert.Equal(250, ScreenLevelUp.m_earnedXP);
			Reload();
			Assert.Null(PlayerProfile.gameData.storyMode.GetLevel(ids[15]));

			// the player over the line first wins the fight and the world's trophy, for the trophy reward and the profile
			StartGame(false);
			race = StoryRace(ids[15], AiKarts(ids[15]));
			Assert.Equal(3, Results(race));
			TrophyRoom.Trophy trophy = ScreenRaceRewardsTrophy.m_newTrophy;
			Assert.Equal(new[] { "STORY", "PACO" }, new[] { trophy.context, trophy.name });
			Reload();
			Assert.Equal(trophy.id, Assert.Single(PlayerProfile.gameData.trophyRoom.trophies).id);
			Assert.Equal(3, PlayerProfile.gameData.storyMode.GetLevel(ids[15]).stars);
			Assert.Null(EngineLoop.lastException);
		});
	}

	[Fact]
	public void WorldUnlockIsRefusedUntilThePlayersStarsReachItsPrice()
	{
		WithServer(DataFile, () =>
		{
			List<int> ids = Publish(6);
			Restart(content => content["storyStages"] = new JArray(ids));
			StartGame(false);
			Assert.Equal(16, PlayerProfile.gameData.storyMode.worldStars[1]);
			Assert.Equal("E08", Answer((ok, error) => ManagerNetwork.instance.UnlockWorld(2, () => ok(), error)));

			// six levels won with three stars each
			foreach (int track in ids)
			{
				Assert.Null(Answer((ok, error) => ManagerNetwork.instance.SendRaceResults(0, track, 1, null, r => ok(), error)));
			}
			Assert.Null(Answer((ok, error) => ManagerNetwork.instance.UnlockWorld(2, () => ok(), error)));
			Reload();
			Assert.Equal(new List<int> { 1, 2 }, PlayerProfile.gameData.storyMode.unlockedWorlds);
		});
	}

	[Fact]
	public void CupRaceEarnsSeasonPointsTrophiesAndChestsWhenTheCupEndsThatRaiseTheLeagueAndRewardsAreCollectedOnce()
	{
		WithServer(DataFile, () =>
		{
			int track = Publish(1)[0];
			Restart(content => content["season"]["cups"][0]["tracks"] = new JArray(track));
			StartGame(false);
			Cup cup = Assert.Single(PlayerProfile.gameData.season.GetOpenCups());
			MsgReturnListTracks listed = null;
			Assert.Null(Answer((ok, error) => ManagerNetwork.instance.ListTracks(ManagerNetwork.TracksFilter.Championships, ManagerNetwork.TracksOrder.MostRecent, string.Empty, 1, 50, r => { listed = r; ok(); }, error)));
			Assert.Equal(new[] { track, cup.id }, new[] { Assert.Single(listed.tracks).id, listed.tracks[0].cupId });
			SendGhost(cup.id, track);

			// the cup and then the season end
			Restart(content =>
			{
				content["season"]["cups"][0]["endsAt"] = 0;
				content["season"]["cups"][0]["ranks"][0]["chestType"] = "T1";
				content["season"]["cups"][0]["ranks"][0]["chestCount"] = 1;
				content["season"]["leagues"][1]["chestCount"] = 0;
			});
			StartGame(false);
			EndedCup ended = PlayerProfile.gameData.season.GetFirstValidEndedCup();
			Assert.Equal(new[] { 1, 100, 10 }, new[] { ended.rewards.place, ended.rewards.seasonPoints, ended.rewards.tokens });
			// the end-of-cup dialog shows the cup's trophy, then the rewards screen its tokens, trophy and rank's chest
			Screens(true);
			ScreenDialogEndOfCup.instance.SetupDialogEndOfCup();
			Coat coat = ScreenDialogEndOfCup.instance.m_coat.m_coat;
			Assert.Equal(new object[] { "Cup 1", Coat.Championship.Weekly, Coat.Metal.Bronze }, new object[] { coat.m_themeLabel.text, coat.championship, coat.metal });
			Assert.Equal(new[] { "10 Tokens", "Cup 1", "Chest_Type_T1" }, RewardPages(3));
			// the chest screens hand back to the rewards once the chest is open: the cup is collected with its tokens
			ScreenSeasonRewards.instance.SetupSeasonRewardsFallback();
			Assert.True(ServerTests.StepUntil(() => PlayerProfile.gameData.pocket.tokens == 20 + 10));
			// and is no longer the cup the rewards screen shows
			Assert.Null(ScreenSeasonRewards.m_endedCup);
			Assert.Equal("E08", Answer((ok, error) => ManagerNetwork.instance.EndedCupDone(ended.id.ToString(), r => ok(), error)));
			Reload();
			Assert.Equal(20 + 10, PlayerProfile.gameData.pocket.tokens);
			Assert.Equal(1, PlayerProfile.gameData.season.LeagueUpAvail(0));
			// the league up's dialog, for a league of tokens and no chest, collects them on the rewards screen
			ScreenLeagueUp.instance.SendLevelToServer();
			Assert.True(ServerTests.StepUntil(() => ScreenDialogLeagueUp.instance.m_uiWindow.IsInteractable));
			ScreenDialogLeagueUp.instance.OnPressCollect();
			Assert.True(ServerTests.StepUntil(() => ScreenLeagueRewards.instance.m_uiWindow.IsInteractable));
			Assert.Equal(new object[] { "10 Tokens", 1, 30 + 10 }, new object[] { ScreenLeagueRewards.instance.m_rewardName.text, PlayerProfile.gameData.info.league, PlayerProfile.gameData.pocket.tokens });
			Assert.Equal("E10", Answer((ok, error) => ManagerNetwork.instance.LeagueUp(r => ok(), error)));

			Restart(content => content["season"]["endsAt"] = 0);
			StartGame(false);
			Assert.Empty(PlayerProfile.gameData.season.endedCups);
			Assert.Equal(new[] { 100, 1, 20 + 10 + 10 }, new[] { PlayerProfile.gameData.season.curPoints, PlayerProfile.gameData.info.league, PlayerProfile.gameData.pocket.tokens });
			EndedSeason season = PlayerProfile.gameData.season.GetFirstValidEndedSeason();
			Assert.Equal(10, season.rewards.tokens);
			// the end-of-season dialog shows the season's flag
			Screens(true);
			ScreenDialogEndOfSeason.instance.SetupDialogEndOfSeason();
			coat = ScreenDialogEndOfSeason.instance.m_coat.m_coat;
			Assert.Equal(new object[] { "Season 1", Coat.Championship.Flag }, new object[] { coat.m_themeLabel.text, coat.championship });
			// its tokens and trophy pages, continued past the last, collect it
			Assert.Equal(new[] { "10 Tokens", "Season 1" }, RewardPages(2));
			ScreenSeasonRewards.instance.OnPressContinue();
			Assert.True(ServerTests.StepUntil(() => PlayerProfile.gameData.pocket.tokens == 40 + 10));
			Assert.Null(EngineLoop.lastException);
			Reload();
			Assert.Equal(40 + 10, PlayerProfile.gameData.pocket.tokens);
			Assert.Equal("E08", Answer((ok, error) => ManagerNetwork.instance.EndedSeasonDone(season.id.ToString(), r => ok(), error)));
		});
	}

	[Fact]
	public void LivesRefillIsChargedItsPriceAndRefusedWithTooFewTokensAndANewVersionStopsTheStart()
	{
		WithServer(DataFile, () =>
		{
			Restart(content => content["livesSystem"]["refillLivesStory"] = 15);
			StartGame(false);
			Screens(true);
			Assert.True(PlayerProfile.gameData.storyMode.ConsumeLives());
			UIStoryContainer.RefillStoryLives();
			DialogGeneric.instance.OnClickConfirm();
			Assert.True(ServerTests.StepUntil(() => PlayerProfile.gameData.pocket.tokens == 20 - 15));
			Reload();
			Assert.Equal(new[] { 5, 5 }, new[] { PlayerProfile.gameData.pocket.tokens, PlayerProfile.gameData.storyMode.livesCount });
			Assert.Equal("E09", Answer((ok, error) => ManagerNetwork.instance.PlayerRefillLives(ManagerNetwork.RefillLivesMode.StoryMode, r => ok(), error)));

			Restart(content => content["latestGameVersion"] = "1.1");
			EngineLoop.Reset();
			Assert.False(ServerTests.StartGame(server));
			Assert.Equal(NetworkManagerState.DOWNLOAD_NEW_VERSION, ManagerNetwork.instance.GetState());
		});
	}

	// The test against a server started with that data file (or none), with a new player signed in; stopped at the end.
	private void WithServer(string dataFile, Action test)
	{
		server = GameServer.Server.Start(0, dataFile);
		try
		{
			StartGame(true);
			test();
		}
		finally
		{
			server.Stop();
		}
	}

	// The game started against the server as the first scene does: the saved player signs in, or a new one is made.
	private void StartGame(bool newPlayer)
	{
		EngineLoop.Reset();
		if (newPlayer)
		{
			PlayerPrefs.DeleteAll();
		}
		Assert.True(ServerTests.StartGame(server));
	}

	// The server stopped, the content of its data file edited as the person running it does, and started again.
	private void Restart(Action<JObject> edit)
	{
		server.Stop();
		JObject store = JObject.Parse(File.ReadAllText(DataFile));
		edit((JObject)store["content"]);
		File.WriteAllText(DataFile, store.ToString());
		server = GameServer.Server.Start(0, DataFile);
	}

	internal static void Reload()
	{
		ManagerNetwork.instance.GetPlayerData();
		Assert.True(ServerTests.StepUntil(() => ManagerNetwork.m_isPlayerDataLoaded));
	}

	// Steps the loop until a request sent through ManagerNetwork answers: its error code, or null when it answered OK.
	private static string Answer(Action<Action, PlayerProfileError> send)
	{
		bool done = false;
		string failed = null;
		send(() => done = true, e => failed = e);
		Assert.True(ServerTests.StepUntil(() => done || failed != null));
		return failed;
	}

	// New tracks published by the player; their server ids.
	private static List<int> Publish(int count)
	{
		List<int> ids = new List<int>();
		for (int i = 0; i < count; i++)
		{
			TrackEntity track = StorageManager.AddNewTrack();
			track.status = (int)TrackStatus.Published;
			Assert.Null(Answer((ok, error) => ManagerNetwork.instance.SaveTrack(track, id => { ids.Add(id); ok(); }, error)));
		}
		return ids;
	}

	// A race won with the player's selected kart, its ghost sent as the race's end sends it; the kart sent.
	private static string SendGhost(int cupId, int trackId)
	{
		string kart = StorageManager.GetGhostKartStr(new KartStatsGhost(PlayerProfile.gameData.garage.GetSelCar()), true);
		GhostRecord ghost = new GhostRecord("ghost", "frames", kart, PlayerProfile.gameData.info, 3000);
		Assert.Null(Answer((ok, error) => ManagerNetwork.instance.SendRaceResults(cupId, trackId, 1, ghost, r => ok(), error)));
		return kart;
	}

	// The story map's stages, as ScreenStory has its hub list them.
	private static List<TrackEntity> StoryMap()
	{
		TrackHUBSystem hub = new GameObject("Hub").AddComponent<TrackHUBSystem>();
		hub.m_scrollview = new GameObject("Scroll").AddComponent<UIScrollView>();
		hub.m_grid = new GameObject("Grid").AddComponent<UIGrid>();
		hub.m_loadingContainer = new GameObject("Loading").transform;
		hub.m_endlessScrollview = new GameObject("Levels").AddComponent<EndlessScrollView>();
		hub.Init(TabTrackFilter.Story);
		ScreenStory.m_storyTracks.Clear();
		bool done = false;
		hub.GetTracksFromServer(TabTrackFilter.Story, ManagerNetwork.TracksOrder.MostRecent, string.Empty, null, (failed, code) => done = !failed);
		Assert.True(ServerTests.StepUntil(() => done));
		return ScreenStory.m_storyTracks;
	}

	// The stage raced as the story map starts it, against its AI karts, with the results screens up.
	private static RaceScene StoryRace(int trackId, List<RaceResults> ai)
	{
		TrackEntity stage = StoryMap().Find(t => t.id == trackId);
		Screens(false);
		PlacementsController.Clear();
		ScreenManager.SetStartScreen(null); // the screen a race's results go on to opens in the menu, not in a race
		ManagerTrack.m_lastSelectedTrack = stage;
		RaceScene race = new RaceScene(1, ai, GameModesEnum.StoryBossFight, stage);
		Assert.True(race.RunUntil(() => GameModeBase.GameModeStatus == GameModeState.Playing, 6f));
		return race;
	}

	// The player over the line; the stars the results screen shows once the server has answered the results it sent.
	private static int Results(RaceScene race)
	{
		race.Finish(race.Player);
		Assert.True(race.RunUntil(() => ScreenResults.instance.m_state != ResultsState.Null, 6f));
		Assert.True(ServerTests.StepUntil(() => ScreenResults.instance.m_state == ResultsState.TapToContinue));
		return ScreenResults.instance.m_starsStory.Count(s => s.gameObject.activeSelf);
	}

	// The screens of these jobs under the UI root with blank widgets (the manager made with them, or by the race),
	// and the chest model the rewards screen loads.
	private static void Screens(bool manager)
	{
		GameObject root = new GameObject("UI Root");
		root.AddComponent<UIRoot>();
		Transform star = new GameObject("Star").transform;
		Screen<ScreenResults>(root).m_starsStory = new[] { star, UnityEngine.Object.Instantiate(star), UnityEngine.Object.Instantiate(star) };
		Screen<ScreenLevelUp>(root);
		Screen<ScreenLoadingModal>(root);
		Screen<DialogGeneric>(root);
		Screen<ScreenLeagueUp>(root);
		Screen<ScreenGameModeBar>(root);
		ChestServerTests.Shown<ScreenLeagueRewards>(root);
		ScreenDialogLeagueUp leagueUp = ChestServerTests.Shown<ScreenDialogLeagueUp>(root);
		TrackScene.Blank(leagueUp.m_uiPortrait);
		ChestServerTests.Background(root);
		foreach (ScreenBase screen in new ScreenBase[] { Screen<ScreenDialogEndOfCup>(root), Screen<ScreenDialogEndOfSeason>(root), leagueUp, ChestServerTests.Shown<ScreenSeasonRewards>(root) })
		{
			BlankCoat(screen is ScreenSeasonRewards ? ((ScreenSeasonRewards)screen).m_trophy : ((ScreenDialogEndOfBase)screen).m_coat);
		}
		new GameObject("ManagerTutorial").AddComponent<ManagerTutorial>();
		new GameObject("ManagerAnalytics").AddComponent<ManagerAnalytics>();
		if (manager)
		{
			new GameObject("ScreenManager").AddComponent<ScreenManager>();
		}
		ChestServerTests.ChestModel();
	}

	// The rewards screen opened as an end dialog's collect opens it, each page's reward read and continued to the next.
	private static List<string> RewardPages(int count)
	{
		ScreenSeasonRewards screen = ScreenSeasonRewards.instance;
		EngineLoop.Step(0.02f); // the screen manager started
		ScreenManager.NextScreen(typeof(ScreenSeasonRewards));
		List<string> pages = new List<string>();
		for (int i = 0; i < count; i++)
		{
			Assert.True(ServerTests.StepUntil(() => screen.m_uiWindow.IsInteractable));
			pages.Add(screen.m_rewardName.text);
			if (i < count - 1)
			{
				screen.OnPressContinue();
				Assert.True(ServerTests.StepUntil(() => !screen.m_uiWindow.IsInteractable));
			}
		}
		return pages;
	}

	private static T Screen<T>(GameObject root) where T : ScreenBase
	{
		return TrackScene.Blank(RaceScene.Screen<T>(root));
	}

	// A trophy coat with blank widgets: no materials to apply, the sprites and textures it picks from.
	private static void BlankCoat(CoatTrophyElement element)
	{
		Coat coat = TrackScene.Blank(TrackScene.Blank(element).m_coat);
		coat.m_metalWidgets = coat.m_fabricWidgets = coat.m_coatExclusives = coat.m_trophyExclusives = new UIWidget[0];
		coat.m_championshipSprites = new string[5];
		coat.m_trophyTextures = new Texture[9];
		coat.m_numTracksStars = new[] { coat.transform, coat.transform, coat.transform };
	}

	// A stage of the story map with blank widgets, its player and rival tags at their three places.
	private static TrackStoryElement StoryStage()
	{
		GameObject go = new GameObject("Stage");
		go.SetActive(false);
		TrackStoryElement stage = TrackScene.Blank(go.AddComponent<TrackStoryElement>());
		stage.m_tagHelpers = new[] { go.transform, go.transform, go.transform };
		TrackScene.Blank(stage.m_playerTag).m_materials = TrackScene.Blank(stage.m_npcTag).m_materials = new Material[3];
		return stage;
	}

	private static List<RaceResults> AiKarts(int trackId)
	{
		List<RaceResults> ai = null;
		Assert.Null(Answer((ok, error) => ManagerNetwork.instance.RetrieveRaceResults(0, trackId, RetrieveRaceResultsMode.AIData, (r, payload) => { ai = r; ok(); }, error)));
		return ai;
	}
}
