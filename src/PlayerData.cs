/*
 * Serializable data for tuning values, the player's account and progress, store products, story
 * levels, cups and seasons. Most methods read their limits from PlayerProfile.gameData.gameVars,
 * so that must be loaded before XP, levels or lives are computed. PlayerInfo turns XP into levels
 * with a step cost that grows by xpGP up to xpFactorLevel and then becomes xpFactorCurve divided
 * by the level. StoryMode keeps played levels in play order by index and unlocked worlds as index
 * plus one, and both decide which level can be entered.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

[Serializable]
public class GameVars
{
	public int livesStoryRegenSeconds, livesStoryMax;
	public int livesCupsRegenSeconds, livesCupsMax;

	public string latestGameVersion = "1.0";

	public int playerNameMinLen = 1, playerNameMaxLen = 64;
	
    public int trackNameMinLen = 1, trackNameMaxLen = 64;
	
	public int searchTextMaxLen						= 64;

	public int trackNumSkins = 2;
	
	public int trackListMaxResults = 50;
	public int trackListFilterModes = 3;
	
	public int trackRatingMaxStars = 5;
	public double trackFeaturedMinRate = 4.5;
	
	public int trackScreenshotWidth = 512, trackScreenshotHeight = 288;
	public int trackMinParts = 9, trackMaxParts = 100, trackMaxObjects = 100;
	public int trackMaxLaps=3;

	public int xpMinValue = 1000;
	public double xpGP = 1.059;
	public double xpFactorCurve = 30000;
	public int xpFactorLevel = 50;
	public int maxPlayerLevel = 9999; 

	public int lastStoryLevelNum = 999;
	
	public double ghostErrorMin = 0.001, ghostErrorMax = 1;
	
	public int numChestSlots = 4;

	public int levelsPerWorld = 16;

    public int askForReviewLevel = -1;
    
    public string thumbDir = "";
    
	public string youTubeHelpEditorURL = "";

    public bool AskForDownloadNewVersion()
    {
	    try
	    {
		    Double currentVer = Convert.ToDouble("1.0");
		    Double latestVer = Convert.ToDouble(latestGameVersion);
		    return latestVer > currentVer;
	    }
	    catch (Exception)
	    {
		    return false;
	    }	
	    
    }
	
}

[Serializable]
public class PlayerInfo
{
	public int gameImage, gameColor;
	public int xp, level, league;
	public string token = "", fbId = "", gameName = "";

	public PlayerInfo()
	{
	}
	public PlayerInfo(string fbId, string gameName, int gameImage, int gameColor)
	{
		this.fbId = fbId;
		this.gameName = gameName;
		this.gameImage = gameImage;
		this.gameColor = gameColor;
	}
	public PlayerInfo(string token, string fbId, string gameName, int gameImage, int gameColor, int xp, int level, int league)
	{
		this.token = token;
		this.fbId = fbId;
		this.gameName = gameName;
		this.gameImage = gameImage;
		this.gameColor = gameColor;
		this.xp = xp;
		this.level = level;
		this.league = league;
	}

	/// <summary>
	/// Counts the levels the XP covers beyond the stored level, 0 at the cap or when XP is behind;
	/// LevelUp then raises the stored level one step at a time, never past maxPlayerLevel.
	/// </summary>
	public int LevelUpsAvail()
	{
		if (level >= PlayerProfile.gameData.gameVars.maxPlayerLevel) return 0;
		int lvl = Mathf.Max (0, ConvertXPToPlayerLevel(xp) - level);
		return lvl;
	}
	
	public void LevelUp()
	{
		level = Mathf.Min (level + 1, PlayerProfile.gameData.gameVars.maxPlayerLevel);
	}
	
	int	m_lastXPToPlayerLevelValue = -1,m_lastXPToPlayerLevelResult = -1;

	/// <summary>
	/// Progress from 0 to 1 between this level's threshold and the next, 1 at the cap. With
	/// xpMinValue 1000 and xpGP 1.059, level 2 spans 1000 to 2059, so 1500 XP gives 500 / 1059,
	/// about 0.47.
	/// </summary>
	public float GetAmountToNextPlayerLevelUp(int level, int xp)
	{
		float value = 1;

		if (level < PlayerProfile.gameData.gameVars.maxPlayerLevel)
		{
			int min = ConvertPlayerLevelToXP(level);
			int max = ConvertPlayerLevelToXP(level + 1);
			value = Mathf.Clamp((xp - min)/(float)(max - min), 0, 1);
		}

		return value;
	}

	public float GetAmountToNextPlayerLevelUp()
	{
		return GetAmountToNextPlayerLevelUp(this.level, this.xp);
	}

	/// <summary>
	/// Total XP to reach a level: 0 below level 2, xpMinValue for level 2, then one step cost added
	/// per level above it, multiplied by xpGP while i is below xpFactorLevel and xpFactorCurve / i
	/// after. Levels above the cap count as the cap.
	/// </summary>
	public int ConvertPlayerLevelToXP(int playerLevel)
	{
		if (playerLevel < 2)
			return 0;

		if (playerLevel > PlayerProfile.gameData.gameVars.maxPlayerLevel)
			playerLevel = PlayerProfile.gameData.gameVars.maxPlayerLevel;

		
		float xp1 = PlayerProfile.gameData.gameVars.xpMinValue;
		float xp = xp1;
		for (int i=2; i<playerLevel; i++)
		{
			if (i < PlayerProfile.gameData.gameVars.xpFactorLevel)
				xp1 *= (float)PlayerProfile.gameData.gameVars.xpGP;
			else
				xp1 = (float)PlayerProfile.gameData.gameVars.xpFactorCurve / i;

			xp += xp1;
		}
		return Mathf.RoundToInt(xp);
	}
	
	public int ConvertXPToPlayerLevel(int xp)
	{
        // A repeat call with the same XP returns the cached level; -1 in both cache fields marks
        // it empty.
        if (m_lastXPToPlayerLevelValue == xp) return m_lastXPToPlayerLevelResult;
		m_lastXPToPlayerLevelValue = xp;

		float cxp = xp;
		float xpCost = PlayerProfile.gameData.gameVars.xpMinValue;

		int level = 1;
		// The comparison is strict, so with xpMinValue 1000 exactly 1000 XP is still level 1 and
		// 1001 XP is level 2.
		while(cxp > xpCost)
		{
			cxp -= xpCost;
			if (level < PlayerProfile.gameData.gameVars.xpFactorLevel)
				xpCost *= (float)PlayerProfile.gameData.gameVars.xpGP;
			else
				xpCost = (float)PlayerProfile.gameData.gameVars.xpFactorCurve / level;

			level++;

			// The walk stops on reaching maxPlayerLevel, so large XP totals end there.
			if (level == PlayerProfile.gameData.gameVars.maxPlayerLevel) break;
		}
		
		m_lastXPToPlayerLevelResult = level;

        return level;
	}

	ManagerFacebook.User m_fbUser = null;

	public bool  IsPlayerNameDefault()
	{
		// A name shorter than playerNameMinLen, or the placeholder "_new_player_", counts as not
		// yet chosen.
		return gameName.Length < PlayerProfile.gameData.gameVars.playerNameMinLen 
		    || gameName == "_new_player_";
	}

	/// <summary>
	/// One User object is kept and its id and name refreshed on each call; null is returned while
	/// fbId is empty.
	/// </summary>
	public ManagerFacebook.User GetFbUser()
	{
		if (m_fbUser != null)
		{
			m_fbUser.m_fbId = fbId;
			m_fbUser.m_name = gameName;
		}
		else
		{
			m_fbUser = new ManagerFacebook.User(fbId, gameName);
		}

		return m_fbUser.m_fbId.Length > 0 ? m_fbUser : null;
	}
}

[Serializable]
public class PlayerLogin
{
	public string id = "";
	public string passcode = "";
	public PlayerInfo info = new PlayerInfo();

	public PlayerLogin()
	{
	}

	public PlayerLogin(string id, string passcode, PlayerInfo info)
	{
		this.id = id;
		this.passcode = passcode;
		this.info = info;
	}
	
	public bool IsValid()
	{
		return id.Length > 0 && passcode.Length > 0;
	}

	/// <summary>
	/// Both logins need an id and passcode, so two empty logins are not equal.
	/// </summary>
	public bool IsEqual(PlayerLogin other)
	{
		return IsValid() && other.IsValid() &&
			id == other.id &&
			passcode == other.passcode;
	}
	
	public void Reset()
	{
		id = "";
		passcode = "";
		info = new PlayerInfo();
	}
}
	
[Serializable]
public class Products
{
	public PackOfTokens[] packsOfTokens = new PackOfTokens[] {};
	public PackOfTickets[] packsOfTickets = new PackOfTickets[] {};
	
	[Serializable]
	public class LivesSystem
	{
		public int refillLivesStory, refillLivesOnlineCups;
	}
	public LivesSystem livesSystem = new LivesSystem();
	
	public Products ()
	{
		for (int i = 0; i < packsOfTokens.Length; i++)
		{
			packsOfTokens[i] = new PackOfTokens();
		}
	}

	public PackOfTokens GetPackOfTokens(string id)
	{
		foreach(PackOfTokens pack in packsOfTokens)
		{
			if (pack.id == id)
				return pack;
		}
		return null;
	}
}

[Serializable]
public class Level
{
	public int trackId, stars, index;
	public bool starsAnim;
	public int starsOld;

	public Level(int trackId, int stars, int index)
	{
		this.trackId = trackId;
		this.stars = stars;
		this.index = index;
	}
}
	
[Serializable]
public class StoryMode
{
	public double livesRegenSeconds = 0;
	public int livesCount = 0;
	public List<Level> levels = new List<Level>();
    public List<int> unlockedWorlds = new List<int>();
	public int[] worldStars = new int[] {};
	public string[] worldBosses = new string[] {};
	
	[Serializable]
	public class StoryNPC
	{
		public int stage;
		public string NPC;
	}
	
	public List<StoryNPC> storyNPCs = new List<StoryNPC>();
    public List<int> levelsToUnlockNow = new List<int>();

	/// <summary>
	/// Time is added only below livesStoryMax; each full regen period gives a life and carries the
	/// rest over. With a period of 600, 550 stored and dt 700, the timer goes 1250, 650, 50 and two
	/// lives are added; reaching the maximum clears the timer.
	/// </summary>
	public void RefreshTimers(float dt)
	{
		if (livesCount < PlayerProfile.gameData.gameVars.livesStoryMax)
		{
			livesRegenSeconds += dt;
			while (livesRegenSeconds > PlayerProfile.gameData.gameVars.livesStoryRegenSeconds)
			{
				livesRegenSeconds -= PlayerProfile.gameData.gameVars.livesStoryRegenSeconds;
				livesCount++;
				if (livesCount >= PlayerProfile.gameData.gameVars.livesStoryMax) 
				{
					livesCount = PlayerProfile.gameData.gameVars.livesStoryMax;
					livesRegenSeconds = 0;
					break;
				}
			}
		}
		else
		{
			livesRegenSeconds = 0;
		}
	}

	/// <summary>
	/// Spending from a full count restarts the timer at 0, so the next life comes one whole period
	/// after this use; returns false with no lives.
	/// </summary>
	public bool ConsumeLives()
	{
		if (livesCount > 0)
		{
			if (livesCount >= PlayerProfile.gameData.gameVars.livesStoryMax)
			{
				livesCount = PlayerProfile.gameData.gameVars.livesStoryMax - 1;
				livesRegenSeconds = 0;
			}
			else
			{
				livesCount--;	
			}
			return true;
		}
		return false;
	}

	public float GetLivesBarFill()
	{
		if (livesCount < PlayerProfile.gameData.gameVars.livesStoryMax)
		{
			return Mathf.Min (1, (float)(livesRegenSeconds / PlayerProfile.gameData.gameVars.livesStoryRegenSeconds));
		}
		return 1;
	}

	public int GetLivesBarCountdownSeconds()
	{
		return Mathf.Max (0, Mathf.FloorToInt((float)(PlayerProfile.gameData.gameVars.livesStoryRegenSeconds - livesRegenSeconds)));
	}
	
	public void RefillLives()
	{
		livesCount = PlayerProfile.gameData.gameVars.livesStoryMax;
		livesRegenSeconds = 0;
		PlayerProfile.ResetLocalNotification(PlayerProfile.LocalNotificationType.Lives);
	}

    /// <summary>
    /// Indices of 128 or more are ignored, the bound IsLevelUnlocked also uses; an index can be
    /// added twice, and Remove drops only one copy.
    /// </summary>
    public void AddLevelToUnlockNow(int lvlIndex)
    {
        if (lvlIndex >= 128) {
            return;
        }
        levelsToUnlockNow.Add(lvlIndex);
        
    }
    
    public bool IsLevelUnlockNow(int lvlIndex)
    {
        return levelsToUnlockNow.Contains(lvlIndex);
    }
    
    public void RemoveLevelToUnlockNow(int lvlIndex)
    {
        levelsToUnlockNow.Remove(lvlIndex);
    }

	public int GetCurStars()
	{
		int stars = 0;
		for (int i=0; i<levels.Count; i++)
		{
			stars += levels[i].stars;
		}
		return stars;
	}
	
	public string GetStageNPC(int stageNum)
	{
		foreach(StoryNPC npc in storyNPCs)
		{
			if (npc.stage == stageNum)
			{
				return npc.NPC;
			}
		}
		return null;
	}

    /// <summary>
    /// Worlds are stored as index plus one, so world 0 is entry 1; returns false when already
    /// unlocked.
    /// </summary>
    public bool UnlockWorld(int worldIndex)
    {
        if (IsWorldUnlocked(worldIndex))
            return false;
        
        unlockedWorlds.Add(worldIndex+1); 
        return true;
    }

	/// <summary>
	/// Fewer than one star returns false. An existing level keeps its best count, saving the old
	/// one and flagging the animation only when beaten, and then it returns true, since stars were
	/// just raised to at least the new value.
	/// </summary>
	public bool SaveLevel(int trackId, int stars)
	{
		if (stars < 1) return false;
		
		Level level = GetLevel(trackId);
		if (level != null)
		{
			level.starsAnim = level.stars < stars;
			ScreenStory.NeedToPlayLevelFeedback = level.stars < stars;
			
			if (level.stars < stars)
			{
				level.starsOld = level.stars;
				level.stars = stars;
            }
			return level.stars >= stars;
		}
		else
		{
			// One above the last entry's index, so list order is play order; the first level saved
			// gets 0, and its successor is queued to unlock.
			int index = levels.Count > 0 ? levels[levels.Count - 1].index + 1 : 0;
			Level newLevel = new Level(trackId, stars, index);
			newLevel.starsAnim = stars > 0;
			ScreenStory.NeedToPlayLevelFeedback = stars > 0;
			levels.Add(newLevel);
            AddLevelToUnlockNow(index + 1);
		}
		return true;
	}
	
	public Level GetLevel(int trackId)
	{
		foreach(Level level in levels)
		{
			if (level.trackId == trackId)
				return level;
		}
		return null;
	}

	public Level GetLastUnlockedLevel()
	{
		if (levels.Count > 0)
		{
			return levels[levels.Count - 1];
		}
		return null;
	}

	public int GetTotalLevelsUnlocked()
	{
		return levels.Count; 
	}
	
	public int GetTotalWorldsUnlocked()
	{
		return unlockedWorlds.Count; 
	}

    public bool IsWorldUnlocked(int worldIndex)
    {
	    return unlockedWorlds.Contains(worldIndex+1);
    }

	/// <summary>
	/// Valid indices run 0 to 127 with 16 levels per world, so level 37 is in world 2, stored as 3.
	/// In an unlocked world a level is open when at or below the last played index, or right after
	/// it; with nothing saved the last index reads 0, so level 0 is open and level 1 is not.
	/// </summary>
	public bool IsLevelUnlocked(int levelIndex)
	{
		if (levelIndex >= 128) return false;
		
		if (levelIndex < 0) return false;
	    
        // Check whether the world this level belongs to is opened
        int worldIndex = levelIndex / 16;
        if (IsWorldUnlocked(worldIndex) == false) 
	    {
		    return false;
	    }
        
      
        // Check lastLevelPlayer
    	int lastPlayedIndex = levels.Count > 0  ? levels[levels.Count - 1].index : 0;
        return lastPlayedIndex >= levelIndex || 
            (levels.Count > 0 && lastPlayedIndex == levelIndex - 1); // Next level to be played is unlock
	    
	}
	
	/// <summary>
	/// True when the last played index is at least levelIndex; false while no level is saved.
	/// </summary>
	public bool IsLevelPlayed(int levelIndex)
	{
		int nextIndex = levelIndex + 1;
		return levels.Count > 0 && levels[levels.Count - 1].index + 1 >= nextIndex;
	}
}

[Serializable]
public class Cup
{
	public int id, tracks;
	
	[Serializable]
	public class Results
	{
		public int id, players, place;
	}
	
	public string name = "", type = "", theme = "", diff = "";
	public int endsOn = -1;
	public string chestTheme = "";
	
	System.Nullable<DateTime> readyOnDateTime = null;
	
	/// <summary>
	/// The deadline is fixed on the first call as now plus endsOn seconds, so the countdown runs
	/// from then; the result is clamped at 0, so endsOn -1 reads as ended.
	/// </summary>
	public void RefreshTimers()
	{
		if (readyOnDateTime == null)
		{
			readyOnDateTime = DateTime.Now.AddSeconds(endsOn);
		}
	}

	public int GetRemainingSeconds()
	{
		if (readyOnDateTime == null) RefreshTimers();
		TimeSpan timeSpan = readyOnDateTime.Value - DateTime.Now;
		return Mathf.Max (0, (int)timeSpan.TotalSeconds);
	}
}
	
[Serializable]
public class EndedCup
{
	public int id;

	public string name = "", type = "", theme = "", diff = "";
	
	[Serializable]
	public class Rewards
	{
		public int place, total;
		public int seasonPoints;
		public int tokens;
		public List<string> instantChests = new List<string>();
		public List<string> trophies = new List<string>();
	}
	public Rewards rewards = new Rewards();
}
	
[Serializable]
public class CupRewards
{
	[Serializable]
	public class Rank
	{
		public int minPlace, maxPlace, seasonPoints, tokens, thematic;
		public string chestType;
		public int chestCount;

		/// <summary>
		/// A minPlace of 0 or less matches nothing; a maxPlace below minPlace leaves the range
		/// open, so minPlace 11 with maxPlace 0 covers 11th place and every place after it.
		/// </summary>
		public bool IsInRange(int playerRank)
		{
			if (minPlace <= 0) return false;
			
			if (maxPlace >= minPlace)
			{
            	return (playerRank >= minPlace && playerRank <= maxPlace);
 			}
			return playerRank >= minPlace;
		}
	}

	public List<Rank> ranks = new List<Rank>();
	public int tracks;
	public string type = "";
	
	/// <summary>
	/// The first rank in list order that matches wins, so overlapping ranges resolve by order; null
	/// when none matches.
	/// </summary>
	public Rank GetPlayerRewards(int playerRank)
	{
		foreach (Rank rank in ranks)
		{
			if (rank.IsInRange(playerRank))
			{
				return rank;
			}
		}
		
		return null;
	}
}

[Serializable]
public class EndedSeason
{
	public int id, count;
	
	public string name = "";
	
	[Serializable]
	public class Rewards
	{
		public int place, total, tokens;
		public int league;
		public List<string> instantChests = new List<string>();
		public List<string> trophies = new List<string>();
	}
	public Rewards rewards = new Rewards();
}
