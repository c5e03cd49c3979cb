using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// Story mode and cups from the server stand-in's content, edited in its data file as the person running it does:
// the stages and bosses, AI karts of stored results, the worlds' star prices, cups, season points and leagues.
public class StoryServerTests : GameTest
{
	private GameServer.Server server;

	private string DataFile
	{
		get { return Path.Combine(dataPath, "server.json"); }
	}

	[Fact]
	public void NewPlayerRacesTheFirstStageAgainstTheAuthorsKartAndItsStarsOpenTheNext()
	{
		WithServer(DataFile, () =>
		{
			List<int> ids = Publish(2);
			string kart = SendGhost(0, ids[0]);
			string author = PlayerProfile.gameData.info.token;
			Restart(content => content["storyStages"] = new JArray(ids));
			StartGame(true);

			Assert.Equal(1, PlayerProfile.gameData.gameVars.lastStoryLevelNum);
			Assert.Equal(ids, StoryMap().Select(t => t.id));
			List<RaceResults> ai = AiKarts(ids[0]);
			Assert.Equal(new[] { author, kart }, new[] { Assert.Single(ai).PlayerInfo.token, ai[0].AIData.kart });

			RaceScene race = new RaceScene(1, ai, GameModesEnum.StoryRace);
			Assert.True(race.RunUntil(() => GameModeBase.GameModeStatus == GameModeState.Playing, 6f));
			Assert.Equal(0.33, race.Ai(0).m_difficulty, 2);
			race.Finish(race.Player);
			MsgReturnSendRaceResults sent = null;
			Assert.Null(Answer((ok, error) => ManagerNetwork.instance.SendRaceResults(0, ids[0], race.Player.entity.place, null, r => { sent = r; ok(); }, error)));
			Assert.Equal(3, sent.StoryResult.StarsNow);
			Reload();
			Assert.True(PlayerProfile.gameData.storyMode.IsLevelUnlocked(1));
			Assert.False(PlayerProfile.gameData.storyMode.IsLevelUnlocked(2));
		});
	}

	[Fact]
	public void LastStageOfAWorldIsItsBossFightAgainstTheBossKart()
	{
		WithServer(DataFile, () =>
		{
			List<int> ids = Publish(16);
			Restart(content => content["storyStages"] = new JArray(ids));
			StartGame(false);

			Assert.Equal("PACO", PlayerProfile.gameData.storyMode.worldBosses[0]);
			List<RaceResults> ai = AiKarts(ids[15]);
			Assert.Equal("PACO", Assert.Single(ai).PlayerInfo.gameName);
			RaceScene race = new RaceScene(1, ai, GameModesEnum.StoryBossFight);
			Assert.True(race.RunUntil(() => GameModeBase.GameModeStatus == GameModeState.Playing, 6f));
			StoryBossController fight = (StoryBossController)race.mode;
			Assert.Same(race.Ai(0), fight.Boss);
			Assert.Equal(1f, fight.Boss.m_difficulty);
			race.Finish(fight.Boss);
			Assert.False(fight.IsBossBeaten);
		});
	}

	[Fact]
	public void WorldUnlockIsRefusedUntilThePlayersStarsReachItsPrice()
	{
		WithServer(null, () =>
		{
			Assert.Equal(16, PlayerProfile.gameData.storyMode.worldStars[1]);
			Assert.Equal("E08", Answer((ok, error) => ManagerNetwork.instance.UnlockWorld(2, () => ok(), error)));

			// six levels won with three stars each
			for (int track = 1; track <= 6; track++)
			{
				Assert.Null(Answer((ok, error) => ManagerNetwork.instance.SendRaceResults(0, track, 1, null, r => ok(), error)));
			}
			Assert.Null(Answer((ok, error) => ManagerNetwork.instance.UnlockWorld(2, () => ok(), error)));
			Reload();
			Assert.Equal(new List<int> { 1, 2 }, PlayerProfile.gameData.storyMode.unlockedWorlds);
		});
	}

	[Fact]
	public void CupRaceEarnsSeasonPointsWhenTheCupEndsThatRaiseTheLeagueAndRewardsAreCollectedOnce()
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
			Restart(content => content["season"]["cups"][0]["endsAt"] = 0);
			StartGame(false);
			EndedCup ended = PlayerProfile.gameData.season.GetFirstValidEndedCup();
			Assert.Equal(new[] { 1, 100, 10 }, new[] { ended.rewards.place, ended.rewards.seasonPoints, ended.rewards.tokens });
			Assert.Null(Answer((ok, error) => ManagerNetwork.instance.EndedCupDone(ended.id.ToString(), r => ok(), error)));
			Assert.Equal("E08", Answer((ok, error) => ManagerNetwork.instance.EndedCupDone(ended.id.ToString(), r => ok(), error)));
			Reload();
			Assert.Equal(1, PlayerProfile.gameData.season.LeagueUpAvail(0));
			MsgReturnSeasonLeagueUp up = null;
			Assert.Null(Answer((ok, error) => ManagerNetwork.instance.LeagueUp(r => { up = r; ok(); }, error)));
			Assert.Equal(new[] { 1, 10, 1 }, new[] { up.LeagueRewards.league, up.LeagueRewards.tokens, up.LeagueRewards.instantChests.Count });
			Assert.Equal("E10", Answer((ok, error) => ManagerNetwork.instance.LeagueUp(r => ok(), error)));

			Restart(content => content["season"]["endsAt"] = 0);
			StartGame(false);
			Assert.Empty(PlayerProfile.gameData.season.endedCups);
			Assert.Equal(new[] { 100, 1, 20 + 10 + 10 }, new[] { PlayerProfile.gameData.season.curPoints, PlayerProfile.gameData.info.league, PlayerProfile.gameData.pocket.tokens });
			EndedSeason season = PlayerProfile.gameData.season.GetFirstValidEndedSeason();
			Assert.Equal(10, season.rewards.tokens);
			Assert.Null(Answer((ok, error) => ManagerNetwork.instance.EndedSeasonDone(season.id.ToString(), r => ok(), error)));
			Assert.Equal("E08", Answer((ok, error) => ManagerNetwork.instance.EndedSeasonDone(season.id.ToString(), r => ok(), error)));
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

	private static void Reload()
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

	private static List<RaceResults> AiKarts(int trackId)
	{
		List<RaceResults> ai = null;
		Assert.Null(Answer((ok, error) => ManagerNetwork.instance.RetrieveRaceResults(0, trackId, RetrieveRaceResultsMode.AIData, (r, payload) => { ai = r; ok(); }, error)));
		return ai;
	}
}
