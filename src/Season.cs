/*
 * Holds a season's state: its end countdown, league lookup from points, cup lives that regenerate
 * over time, and checks for rewards not yet collected from ended cups and seasons. RefreshTimers
 * is the periodic driver: it pins the season end moment on first call, refreshes each cup and
 * advances lives regeneration by dt. ConsumeLives, RefillLives and the lives-bar getters share the
 * livesCount and livesRegenSeconds pair, with limits read from PlayerProfile's game variables.
 * Reward checks resolve instant-chest ids through PlayerProfile's slots, and league lookups scan
 * from the last league down, so they rely on minPoints rising with index.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class Season
{
    [Serializable]
    public class League
    {
        /// <summary>
        /// All League fields default to -1 until filled from data.
        /// </summary>
        public int minPoints = -1;
        public int xpPlus = -1;
        public int tokens = -1;
        public int thematic = -1;
        public string chestType = string.Empty;
        public int chestCount = -1;
    }
    
    public string id = string.Empty;

    public string name = string.Empty;

    public int count = -1;

    /// <summary>
    /// Seconds until the season ends, turned into an absolute moment by the first RefreshTimers
    /// call.
    /// </summary>
    public int endsOn = -1;

    public int curPoints = -1;

    public int allPoints = -1;

    public int xpPlus = -1;

    /// <summary>
    /// Time accumulated toward the next life, reset to 0 whenever lives are full.
    /// </summary>
    public double livesRegenSeconds;

    public int livesCount;

    public List<Cup> cups = new List<Cup>();

    public List<League> leagues = new List<League>();

    public List<CupRewards> cupRewards = new List<CupRewards>();

    public List<EndedCup> endedCups = new List<EndedCup>();

    public List<EndedSeason> endedSeasons = new List<EndedSeason>();

    private DateTime? readyOnDateTime = null;

    /// <summary>
    /// Cache for ConvertSeasonPointsToPlayerLeague: last input points and the league found for
    /// them.
    /// </summary>
    private int m_lastSeasonPointsToPlayerSeasonValue = -1;
    private int m_lastSeasonPointsToPlayerSeasonResult = -1;

    public void RefreshTimers(float dt)
    {
        if (!readyOnDateTime.HasValue)
            readyOnDateTime = DateTime.Now.AddSeconds(endsOn);
        
        foreach (Cup cup in cups)
            cup.RefreshTimers();

        // Lives only regenerate below the cap; at the cap the accumulator is held at 0.
        if (livesCount < PlayerProfile.gameData.gameVars.livesCupsMax)
        {
            livesRegenSeconds += dt;
            // Strictly greater: with a 600 s period, 1300 s gives two lives and leaves 100 s,
            // while exactly 600 s grants none yet.
            while (livesRegenSeconds > PlayerProfile.gameData.gameVars.livesCupsRegenSeconds)
            {
                livesRegenSeconds -= PlayerProfile.gameData.gameVars.livesCupsRegenSeconds;
                livesCount += 1;

                // Reaching the cap discards leftover time, so the next countdown starts fresh
                // after a life is spent.
                if (livesCount >= PlayerProfile.gameData.gameVars.livesCupsMax)
                {
                    livesCount = PlayerProfile.gameData.gameVars.livesCupsMax;
                    livesRegenSeconds = 0f;
                    break;
                }
            }
        }
        else
        {
            livesRegenSeconds = 0f;
        }
    }

    /// <summary>
    /// Returns false and changes nothing when no lives remain.
    /// </summary>
    public bool ConsumeLives()
    {
        // we have lives to consume
        if (livesCount > 0)
        {
            // we are full lives, remove to init the countdown
            if (livesCount >= PlayerProfile.gameData.gameVars.livesCupsMax)
            {
                livesCount = PlayerProfile.gameData.gameVars.livesCupsMax - 1;
                livesRegenSeconds = 0f;
            }
            // remove a live
            else
            {
                livesCount -= 1;
            }

            return true;
        }
        return false;
    }

    public float GetLivesBarFill()
    {
        if (livesCount < PlayerProfile.gameData.gameVars.livesCupsMax)
        {
            // Fraction of the current period done, e.g. 150 of 600 seconds gives 0.25.
            return Mathf.Min(1f, (float)(livesRegenSeconds / PlayerProfile.gameData.gameVars.livesCupsRegenSeconds));
        }
        return 1.0f;
    }

    public int GetLivesBarCountdownSeconds()
    {
        // Whole seconds left, e.g. 600 - 150.5 floors to 449; at full lives this is the whole
        // period because the accumulator is 0.
        return Mathf.Max(0, Mathf.FloorToInt((float)(PlayerProfile.gameData.gameVars.livesCupsRegenSeconds - livesRegenSeconds)));
    }

    public int GetRemainingSeconds()
    {
        // RefreshTimers(0f) pins the end moment without advancing lives.
        if (readyOnDateTime == null)
            RefreshTimers(0f);
        TimeSpan ts = readyOnDateTime.Value - DateTime.Now;
        return Mathf.Max(0, (int)ts.TotalSeconds);
    }
    
    public void RefillLives()
    {
        livesCount = PlayerProfile.gameData.gameVars.livesCupsMax;
        livesRegenSeconds = 0f;

        // Refilling clears the pending Tickets notification.
        PlayerProfile.ResetLocalNotification(PlayerProfile.LocalNotificationType.Tickets);
    }
    
    public List<Cup> GetOpenCups()
    {
        List<Cup> openCups = new List<global::Cup>();
        foreach (Cup cup in this.cups)
        {
            // A cup with endsOn of 0 or less counts as closed.
            if (cup.endsOn > 0)
                openCups.Add(cup);
        }
        return openCups;
    }
    
    public Cup GetCupById(int id)
    {
        foreach (Cup cup in this.cups)
        {
            if (cup.id == id)
                return cup;
        }
        
        return null;
    }
    
    public Cup GetCupByName(string name)
    {
        foreach (Cup cup in this.cups)
        {
            if (cup.name == name)
                return cup;
        }
        
        return null;
    }

    /// <summary>
    /// First entry matching both the cup's type and tracks, or null.
    /// </summary>
    public CupRewards GetCupRewards(Cup cup)
    {
        foreach (CupRewards cupRewards in this.cupRewards)
        {
            if (cupRewards.type == cup.type && cupRewards.tracks == cup.tracks)
                return cupRewards;
        }
        return null;
    }
    
    /// <summary>
    /// Ids with no matching instant chest in PlayerProfile's slots are dropped; order of the rest
    /// is kept.
    /// </summary>
    public List<Chest> GetValidInstantChests(List<string> chestsId)
    {
        List<Chest> validInstants = new List<global::Chest>();
        
        foreach (string chestId in chestsId)
        {
            Chest instantChest = PlayerProfile.gameData.slots.GetInstantChestById(chestId);
            if (instantChest != null)
                validInstants.Add(instantChest);
        }
        
        return validInstants;
    }
    
    public EndedCup GetFirstValidEndedCup()
    {
        foreach (EndedCup endedCup in this.endedCups)
        {
            if (this.HaveCupRewardsToCollect(endedCup))
                return endedCup;
        }
        return null;
    }
    
    public bool HaveCupRewardsToCollect()
    {
        foreach (EndedCup endedCup in this.endedCups)
        {
            if (this.HaveCupRewardsToCollect(endedCup))
                return true;
        }
        return false;
    }
    
    public bool HaveCupRewardsToCollect(EndedCup endedCup)
    {
        if (endedCup == null)
            return false;
        
        // Ids whose chests are no longer held in the slots are not counted as rewards.
        List<Chest> validIntans = this.GetValidInstantChests(endedCup.rewards.instantChests);
        
        // An ended cup with id 0 never has rewards; otherwise any season points, tokens, trophy or
        // held instant chest counts.
        return (endedCup.id != 0 && (endedCup.rewards.seasonPoints > 0 || endedCup.rewards.tokens > 0 || endedCup.rewards.trophies.Count > 0 || validIntans.Count > 0));
    }
    
    public bool HaveSeasonPointsToCollect(EndedCup endedCup)
    {
        if (endedCup == null)
            return false;
        
        List<Chest> validIntans	= this.GetValidInstantChests(endedCup.rewards.instantChests);
        
        // True only when season points are the sole reward, with no tokens, trophies or held
        // instant chests.
        return (endedCup.id != 0 && endedCup.rewards.seasonPoints > 0 && endedCup.rewards.tokens == 0 && endedCup.rewards.trophies.Count == 0 && validIntans.Count == 0);
    }
    
    public EndedSeason GetFirstValidEndedSeason()
    {
        foreach (EndedSeason endedSeason in this.endedSeasons)
        {
            if (this.HaveSeasonRewardsToCollect(endedSeason))
                return endedSeason;
        }
        return null;
    }
    
    public bool HaveSeasonRewardsToCollect()
    {
        foreach (EndedSeason endedSeason in this.endedSeasons)
        {
            if (this.HaveSeasonRewardsToCollect(endedSeason))
                return true;
        }
        return false;
    }
    
    public bool HaveSeasonRewardsToCollect(EndedSeason endedSeason)
    {
        if (endedSeason == null)
            return false;

        List<Chest> validIntans = this.GetValidInstantChests(endedSeason.rewards.instantChests);

        // Unlike the cup check, there is no id test and season points alone do not count.
        return (endedSeason.rewards.tokens > 0 || endedSeason.rewards.trophies.Count > 0 || validIntans.Count > 0);
    }

    /// <summary>
    /// How many leagues curPoints reaches above the given one, e.g. minPoints 0/100/250/500 and 300
    /// points from league 0 gives 2; 0 when already in the last league.
    /// </summary>
    public int LeagueUpAvail(int league)
    {
        return league < this.leagues.Count - 1 ? Mathf.Max(0,ConvertSeasonPointsToPlayerLeague(curPoints) - league) : 0;
    }

    /// <summary>
    /// Next league index, held at the last one.
    /// </summary>
    public int LeagueUp(int league)
    {
        return Mathf.Min(league + 1,this.leagues.Count - 1);
    }
    
    public int ConvertSeasonPointsToPlayerLeague(int seasonPoints)
    {
        // Only the most recent input is memoized; a repeat of it returns the stored league without
        // scanning.
        if (m_lastSeasonPointsToPlayerSeasonValue == seasonPoints) return m_lastSeasonPointsToPlayerSeasonResult;
        m_lastSeasonPointsToPlayerSeasonValue = seasonPoints;

        int res = 0;
        // Takes the highest league whose minPoints the points reach, e.g. 300 with 0/100/250/500
        // gives 2; 0 if none is reached.
        for (int i = this.leagues.Count - 1; i >= 0; i--)
        {
            if (seasonPoints >= this.leagues[i].minPoints)
            {
                res = i;
                break;
            }
        }
        m_lastSeasonPointsToPlayerSeasonResult = res;

        return res;
    }
    
    /// <summary>
    /// Already in the last league, this returns that league's own minimum.
    /// </summary>
    public int GetTotalPointsNextLeague(int league)
    {
        int nextLeague = Mathf.Min((league + 1), this.leagues.Count - 1);
        return this.leagues[nextLeague].minPoints;
    }
    
    /// <summary>
    /// Uses the raw point total against the next league's minimum, e.g. 300 toward 500 gives 0.6,
    /// capped at 1.
    /// </summary>
    public float GetAmountToNextPlayerLeagueUp(int league, int points)
    {
        int nextLeague = Mathf.Min((league + 1), this.leagues.Count - 1);
        return Mathf.Min(1f,(float)points/(float)this.leagues[nextLeague].minPoints);
    }
    
    public float GetAmountToNextPlayerLeagueUp(int league)
    {
        int nextLeague = Mathf.Min((league + 1), this.leagues.Count - 1);
        return Mathf.Min(1f,(float)this.curPoints/(float)this.leagues[nextLeague].minPoints);
    }

    /// <summary>
    /// Out-of-range league numbers are clamped to the first or last league.
    /// </summary>
    public int GetXPBoost(int league)
    {
        return this.leagues[Mathf.Clamp(league,0,this.leagues.Count-1)].xpPlus;
    }

    public League GetLeague(int league)
    {
        return this.leagues[Mathf.Clamp(league, 0, this.leagues.Count - 1)];
    }
}
