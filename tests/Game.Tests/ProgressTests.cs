/*
 * Drives StoryMode and Season either with the engine clock through ManagerTime or directly with
 * RefreshTimers. It then checks lives counts, countdowns, level and world unlocks, cup rewards and
 * leagues. Story lives top out at 5 with 60 s per life, and cup tickets at 3 with 30 s each; world
 * 1 is already in the unlocked list.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Story lives and cup tickets that come back over time, story levels that open one after another, and the
// rewards and leagues of the cups season.
public class ProgressTests : GameTest
{
	public ProgressTests()
	{
		PlayerProfile.gameData = new GameData();
		GameVars vars = PlayerProfile.gameData.gameVars;
		vars.livesStoryMax = 5;
		vars.livesStoryRegenSeconds = 60;
		vars.livesCupsMax = 3;
		vars.livesCupsRegenSeconds = 30;
		PlayerProfile.gameData.storyMode.unlockedWorlds.Add(1);
	}

	[Fact]
	public void SpentLifeAndTicketComeBackAfterTheirTimesOnTheGameClock()
	{
		StoryMode story = PlayerProfile.gameData.storyMode;
		Season season = PlayerProfile.gameData.season;
		story.livesCount = 5;
		season.livesCount = 3;
		// ManagerTime is what advances the timers as engine steps run.
		new GameObject("ManagerTime").AddComponent<ManagerTime>();

		Assert.True(story.ConsumeLives());
		Assert.True(season.ConsumeLives());
		// After 29 s neither the 30 s ticket nor the 60 s life is back, and the ticket has 1 s to
		// go.
		EngineLoop.Run(29f, 0.25f);
		Assert.Equal(new[] { 4, 2 }, new[] { story.livesCount, season.livesCount });
		Assert.Equal(1, season.GetLivesBarCountdownSeconds());

		// At 31 s the ticket is back and its bar is full; at 61 s the life is back too, and its
		// timer rests at 0.
		EngineLoop.Run(2f, 0.25f);
		Assert.Equal(new[] { 4, 3 }, new[] { story.livesCount, season.livesCount });
		Assert.Equal(1f, season.GetLivesBarFill());

		EngineLoop.Run(30f, 0.25f);
		Assert.Equal(5, story.livesCount);
		Assert.Equal(0, story.livesRegenSeconds);
	}

	[Fact]
	public void LivesStopAtTheMaximumAndSpendingAtFullRestartsTheCountdown()
	{
		StoryMode story = PlayerProfile.gameData.storyMode;
		story.livesCount = 1;
		story.livesRegenSeconds = 10;

		// 1000 s would bring back far more than the 4 missing lives, so the count caps at 5 and
		// the timer resets to 0.
		story.RefreshTimers(1000f);
		Assert.Equal(5, story.livesCount);
		Assert.Equal(0, story.livesRegenSeconds);

		story.livesRegenSeconds = 50;
		// Spending a life at full ignores the leftover 50 s and starts a fresh 60 s countdown.
		Assert.True(story.ConsumeLives());
		Assert.Equal(4, story.livesCount);
		Assert.Equal(60, story.GetLivesBarCountdownSeconds());

		story.RefreshTimers(45f);
		// Below the maximum, the running countdown carries on: 60 - 45 leaves 15.
		Assert.True(story.ConsumeLives());
		Assert.Equal(3, story.livesCount);
		Assert.Equal(15, story.GetLivesBarCountdownSeconds());

		story.livesCount = 0;
		Assert.False(story.ConsumeLives());
		Assert.Equal(0, story.livesCount);
	}

	[Fact]
	public void FinishingAStoryLevelOpensTheNextOne()
	{
		StoryMode story = PlayerProfile.gameData.storyMode;
		Assert.True(story.IsLevelUnlocked(0));
		Assert.False(story.IsLevelUnlocked(1));

		Assert.False(story.SaveLevel(500, 0));
		Assert.False(story.IsLevelUnlocked(1));

		Assert.True(story.SaveLevel(500, 2));
		Assert.True(story.IsLevelPlayed(0));
		Assert.True(story.IsLevelUnlocked(1));
		Assert.True(story.IsLevelUnlockNow(1));
		Assert.False(story.IsLevelUnlocked(2));

		// Level ids 500 and 501 are indexes 0 and 1, and the star total is 2 + 3 = 5.
		Assert.True(story.SaveLevel(501, 3));
		Assert.True(story.IsLevelUnlocked(2));
		Assert.Equal(5, story.GetCurStars());
		Assert.Equal(1, story.GetLevel(501).index);
	}

	[Fact]
	public void ReplayingALevelKeepsItsBestStars()
	{
		StoryMode story = PlayerProfile.gameData.storyMode;
		story.SaveLevel(500, 1);

		// An improvement keeps the old best in starsOld and sets starsAnim; a worse replay keeps 3
		// stars and clears the flag.
		Assert.True(story.SaveLevel(500, 3));
		Assert.Equal(3, story.GetLevel(500).stars);
		Assert.Equal(1, story.GetLevel(500).starsOld);
		Assert.True(story.GetLevel(500).starsAnim);

		Assert.True(story.SaveLevel(500, 2));
		Assert.Equal(3, story.GetLevel(500).stars);
		Assert.False(story.GetLevel(500).starsAnim);
		Assert.Equal(1, story.GetTotalLevelsUnlocked());
	}

	[Fact]
	public void NextWorldsLevelsStayLockedUntilThatWorldIsUnlocked()
	{
		StoryMode story = PlayerProfile.gameData.storyMode;
		// Levels 500 to 515 are saved with 3 stars each: index 15 opens, but index 16 waits for
		// the next world.
		for (int i = 0; i < 16; i++)
		{
			story.SaveLevel(500 + i, 3);
		}

		Assert.True(story.IsLevelUnlocked(15));
		Assert.False(story.IsLevelUnlocked(16));

		Assert.True(story.UnlockWorld(1));
		Assert.False(story.UnlockWorld(1));
		Assert.True(story.IsLevelUnlocked(16));
		Assert.False(story.IsLevelUnlocked(17));
		Assert.Equal(2, story.GetTotalWorldsUnlocked());
	}

	[Fact]
	public void CupRewardsFollowThePlayersPlaceBracket()
	{
		// The rank whose bracket holds the place decides: place 1 gives 50, place 3 gives 20,
		// place 40 gives 5 from the rank with maxPlace 0, and place 0 gives nothing. The 999-token
		// rank spanning 0 to 100 is never the one returned here.
		CupRewards rewards = new CupRewards { type = "Bronze", tracks = 3 };
		rewards.ranks.Add(new CupRewards.Rank { minPlace = 0, maxPlace = 100, tokens = 999 });
		rewards.ranks.Add(new CupRewards.Rank { minPlace = 1, maxPlace = 1, tokens = 50 });
		rewards.ranks.Add(new CupRewards.Rank { minPlace = 2, maxPlace = 3, tokens = 20 });
		rewards.ranks.Add(new CupRewards.Rank { minPlace = 4, maxPlace = 0, tokens = 5 });
		Season season = PlayerProfile.gameData.season;
		season.cupRewards.Add(new CupRewards { type = "Bronze", tracks = 5 });
		season.cupRewards.Add(rewards);

		// Both entries are Bronze; the one matching the cup's 3 tracks is returned.
		Assert.Same(rewards, season.GetCupRewards(new Cup { type = "Bronze", tracks = 3 }));
		Assert.Equal(50, rewards.GetPlayerRewards(1).tokens);
		Assert.Equal(20, rewards.GetPlayerRewards(3).tokens);
		Assert.Equal(5, rewards.GetPlayerRewards(40).tokens);
		Assert.Null(rewards.GetPlayerRewards(0));
	}

	[Fact]
	public void EndedCupHasRewardsOnlyWithSomethingThePlayerStillHas()
	{
		Season season = PlayerProfile.gameData.season;
		EndedCup cup = new EndedCup { id = 7 };
		cup.rewards.instantChests.Add("i1");
		season.endedCups.Add(new EndedCup());
		season.endedCups.Add(cup);

		// Cup 7 lists chest i1 and the other ended cup lists nothing, so while the player has no
		// i1, nothing counts as collectable.
		Assert.False(season.HaveCupRewardsToCollect());

		PlayerProfile.gameData.slots.AddInstantChests(new List<Chest> { new Chest { id = "i1", type = "T1" } });
		Assert.Same(cup, season.GetFirstValidEndedCup());

		cup.rewards.instantChests.Clear();
		cup.rewards.seasonPoints = 10;
		Assert.True(season.HaveSeasonPointsToCollect(cup));
	}

	[Fact]
	public void SeasonPointsRaiseTheLeagueButNotPastTheLast()
	{
		Season season = PlayerProfile.gameData.season;
		season.leagues = new List<Season.League>
		{
			new Season.League { minPoints = 0 }, new Season.League { minPoints = 100 }, new Season.League { minPoints = 300 }
		};

		// Leagues start at 0, 100 and 300 points: 150 points reach league 1, and 1000 points reach
		// league 2 but go no further.
		season.curPoints = 150;
		Assert.Equal(1, season.LeagueUpAvail(0));
		Assert.Equal(0, season.LeagueUpAvail(1));

		season.curPoints = 1000;
		Assert.Equal(2, season.LeagueUpAvail(0));
		Assert.Equal(0, season.LeagueUpAvail(2));
		Assert.Equal(2, season.LeagueUp(2));
		// At the last league, the next league's total is that league's own 300.
		Assert.Equal(300, season.GetTotalPointsNextLeague(2));
	}
}
