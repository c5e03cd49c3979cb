/*
 * Collects gameplay, tutorial, economy and purchase events from across the game and forwards each
 * to GameAnalytics as design, progression, resource or business events, and also to Facebook app
 * events when the Facebook SDK reports it is initialized. One persistent instance, set up in
 * Awake, counts launches, adds up playtime in 30-second steps and keeps the first-launch date in
 * PlayerPrefs. The static loggers read its playtime or call EnhanceData, which dereference that
 * instance, so they need Awake to have run first. A typical logger checks the caller's dictionary
 * with CheckFields, builds a colon-separated event name, then passes the dictionary through
 * EnhanceData (sometimes also EnhanceDataWithPlayerInfo) to add session context before sending it
 * to Facebook. Per-level PlayerPrefs flags separate first attempts and first wins from repeat
 * plays.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Facebook.Unity;
using GameAnalyticsSDK;
using UnityEngine.UI;

public class ManagerAnalytics : MonoBehaviour
{
    /// <summary>
    /// Assigned only by the first Awake. Later copies of the component leave it pointing at the
    /// first one, which is kept across scene loads.
    /// </summary>
    public static ManagerAnalytics instance;

    #region PlayTimes
    /// <summary>
    /// Seconds of play over all launches, restored from PlayerPrefs in Awake and raised by 30 on
    /// each Timer tick, so it moves in 30-second steps. Many design events use it as their value.
    /// </summary>
    private int totalPlaytime;
    /// <summary>
    /// Starts at zero on every launch and grows in the same 30-second steps. EnhanceData reports it
    /// as TotalSessionTime.
    /// </summary>
    private int sessionPlaytime;
    /// <summary>
    /// Whole seconds since the last StartLevelTimer call, one per LevelTimer tick.
    /// </summary>
    private static int levelPlayTime;
    /// <summary>
    /// LevelTimer reads this after each tick. While it is true, the one-second chain schedules its
    /// next step.
    /// </summary>
    private static bool recordingLevelPlayTime;
    #endregion

    #region TimesMemory Variables
    private static int numberOfTriesThisSession;
    /// <summary>
    /// Reloaded from PlayerPrefs on each purchase before it is incremented, so the stored value,
    /// not this field, is the running total.
    /// </summary>
    private static int numberOfPurchases;
    /// <summary>
    /// Incremented once per launch in Awake. It is also appended to some event names; on the third
    /// launch, for example, they end in ":TotalSessions3".
    /// </summary>
    private static int totalSessions;
    #endregion

    #region Census Variables
    /// <summary>
    /// These per-launch counters are static, so only a restart clears them. Each rises when the
    /// matching level-start logger passes its field check, and EnhanceData reports all three.
    /// </summary>
    private static int raceHubPlaysThisSession;
    private static int storyPlaysThisSession;
    private static int cupPlaysThisSession;
    #endregion

    #region Parametrized dictionaries
    public Dictionary<string, object> levelData;
    #endregion

    /// <summary>
    /// Set by LogStoryLevelStarted. The exit, restart and out-of-lives loggers use it, so they
    /// describe the last story level that was started. Before any start it is 0, which
    /// GetWorldByLevel maps to "x" and the D3 format writes as "000".
    /// </summary>
    private static int storyCurLevel;

    /// <summary>
    /// Loaded from PlayerPrefs, or set to the current time on first launch, by SetStartDate.
    /// GetDaysPassed measures from this value.
    /// </summary>
    private static DateTime startDate;
    private static DateTime today;
    private static DateTime lastSessionDate;
    private static int recencyInDays;

    #region Event Methods

    /// <summary>
    /// ScreenStarted compares against this so that repeated calls with the same screen name are
    /// logged once until a different screen is reported.
    /// </summary>
    private static string m_lastScreenName = "";

    /// <summary>
    /// Returns false for a null dictionary, for the first required key that is missing (logging its
    /// name), or for any entry whose value is null. For example, {"Level":1} checked against
    /// {"Level","PlayerLevel"} fails on PlayerLevel. Callers return silently on false.
    /// </summary>
    public static bool CheckFields(Dictionary<string, object> data, string[] fields)
    {
        if (data == null)
        {
            return false;
        }

        foreach(var field in fields)
        {
            if (!data.ContainsKey(field))
            {
                Debug.LogError("Analytics missing parameter: " + field);
                return false;
            }
        }

        // Every entry is checked, not only the required ones, so an optional key with a null value
        // also blocks the event.
        foreach ( KeyValuePair<string, object> kvp in data )
        {
            if (kvp.Value == null)
            {
                Debug.LogError("Analytics invalid parameter: " + kvp.Key);
                return false;
            }
        }

        return true;
    }

    private void buildLevelDataExample()
    {
        levelData = new Dictionary<string, object>();
        levelData.Add("Level", 1);
        levelData.Add("Place", 1);
        levelData.Add("PlayerLevel", 1);
        levelData.Add("CurrentLives", 1);
        levelData.Add("SpecialCharacter", "Dodo");
        levelData.Add("PlayerRaceTime", 1);
        levelData.Add("AIDifficulty", 1);
        levelData.Add("1stPlaceTime", 1);
        levelData.Add("2ndPlaceTime", 1);
        levelData.Add("3rdPlaceTime", 1);
        levelData.Add("StarsGained", 1);
        levelData.Add("CarValue", 1);
        levelData.Add("CarSpeed", 1);
        levelData.Add("LifetimeCarPieces", 1);
        levelData.Add("LifetimeCarCommonPieces", 1);
        levelData.Add("LifetimeCarRarePieces", 1);
        levelData.Add("LifetimeCarEpicPieces", 1);
        levelData.Add("LifetimeTokensPieces", 1);
        levelData.Add("isBuyer", 1);
        levelData.Add("RFGroup", 1);
        levelData.Add("RFGroup", 1);
        levelData.Add("RFMGroup", 1);
    }

    /// <summary>
    /// Sends two design events, one with the launch count in the name and one without, both valued
    /// at total playtime. Facebook gets only the context EnhanceData builds, because null becomes a
    /// fresh dictionary.
    /// </summary>
    public static void LogFirstGameplayStep(TutorialControlState curStep)
    {
        GameAnalytics.NewDesignEvent("TutorialBySessions:1stGame:" + curStep.ToString() + ":TotalSessions" + totalSessions, (float)instance.totalPlaytime);
        GameAnalytics.NewDesignEvent("Tutorial:1stGame:" + curStep.ToString(), (float)instance.totalPlaytime);

        if (FB.IsInitialized)
        {
            FB.LogAppEvent("Tutorial1stGame_" + curStep.ToString(), parameters: EnhanceData(null));
        }
    }

    /// <summary>
    /// A colon is added to the step only when it is non-empty, so the name has no trailing
    /// separator. Event Start with step "2" gives "Tutorial:Start:2"; with no step it gives
    /// "Tutorial:Start". Facebook's TutorialStep carries the prefixed form.
    /// </summary>
    public static void LogTutorialEvent(TutorialSteps curEvent, string customStep = "", bool logJustOneTime = false)
    {
        if (customStep != string.Empty)
        {            
            customStep = ":" + customStep;
        }

        GameAnalytics.NewDesignEvent("Tutorial:" + curEvent.ToString() + customStep, (float)instance.totalPlaytime);
        GameAnalytics.NewDesignEvent("TutorialBySessions:" + curEvent.ToString()  + customStep + ":TotalSessions" + totalSessions, (float)instance.totalPlaytime);

        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("TutorialEvent", curEvent.ToString());
        param.Add("TutorialStep", customStep);

        if (FB.IsInitialized)
        {
            FB.LogAppEvent("TutorialEvent", parameters: EnhanceData(param));
        }
    }

    /// <summary>
    /// When logJustOneTime is set, a PlayerPrefs flag keyed by event plus the raw step lets the
    /// GameAnalytics events fire once per install. The Facebook event is sent on every call. On a
    /// repeat call that skips the block, TutorialStep keeps no colon prefix.
    /// </summary>
    public static void LogTutorialEvent(string customEvent, string customStep = "", bool logJustOneTime = false)
    {
        // Reduces to: either one-time mode is off, or the flag for this event and step has not
        // been set yet.
        if (logJustOneTime == false || (logJustOneTime == true && PlayerPrefs.GetInt(customEvent + customStep, 0) == 0))
        {
            // The flag is stored before the events are sent, under the step value as passed in,
            // before the colon is added.
            if(logJustOneTime)
                PlayerPrefs.SetInt(customEvent + customStep, 1);

            if (customStep != string.Empty)
            {
                customStep = ":" + customStep;
            }

            GameAnalytics.NewDesignEvent("Tutorial:" + customEvent + customStep, (float)instance.totalPlaytime);
            GameAnalytics.NewDesignEvent("TutorialBySessions:" + customEvent + customStep + ":TotalSessions" + totalSessions, (float)instance.totalPlaytime);
        }

        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("TutorialEvent", customEvent);
        param.Add("TutorialStep", customStep);

        if (FB.IsInitialized)
        {
            FB.LogAppEvent("TutorialEvent", parameters: EnhanceData(param));
        }
    }

    /// <summary>
    /// Level must turn into an int through ToString, or int.Parse throws FormatException after the
    /// counter has already risen. Until LogStoryLevelEnded marks the level completed, each attempt
    /// also counts as a first try. Level 5 is named "Story:&lt;world&gt;:StoryLevelStarted005".
    /// </summary>
    public static void LogStoryLevelStarted(Dictionary<string, object> data = null)
    {
        if (CheckFields(data, new string[] { "Level", "PlayerLevel" }) == false)
            return;

        storyPlaysThisSession++;

        storyCurLevel = int.Parse(data["Level"].ToString());

        if (PlayerPrefs.GetInt("StoryLevelCompleted" + data["Level"].ToString(), 0) == 0)
            LogStoryLevelStartedFirstTry(data);

        GameAnalytics.NewDesignEvent("Story:" + GetWorldByLevel(int.Parse(data["Level"].ToString())) + ":StoryLevelStarted" + int.Parse(data["Level"].ToString()).ToString("D3"), (float)instance.totalPlaytime);
        // EnhanceData adds its keys to the caller's own dictionary and returns that same instance,
        // so the caller sees the added context afterwards.
        data = EnhanceData(data);

        if (FB.IsInitialized)
        {
            FB.LogAppEvent("StoryLevelStarted", parameters: data);
        }
    }

    /// <summary>
    /// Also needs SpecialCharacter. If it is missing, only this progression Start is skipped; the
    /// caller keeps going. The world is the first progression level, "Level" plus the three-digit
    /// level number is the second, and PlayerLevel is the score. When called from
    /// LogStoryLevelStarted, it runs before that method adds context, so Facebook gets the
    /// dictionary without it.
    /// </summary>
    public static void LogStoryLevelStartedFirstTry(Dictionary<string, object> data)
    {
        if (CheckFields(data, new string[] { "Level", "PlayerLevel", "SpecialCharacter" }) == false)
            return;

        GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, GetWorldByLevel(int.Parse(data["Level"].ToString())), "Level" + int.Parse(data["Level"].ToString()).ToString("D3"), int.Parse(data["PlayerLevel"].ToString()));

        if (FB.IsInitialized)
        {
            FB.LogAppEvent("StoryLevelFirstStarted", parameters: data);
        }
    }

    /// <summary>
    /// Only before a level's first completion: Place above 0 logs a first completion and sets the
    /// completed flag, and Place 0 or below logs a failure. After that, only the design event below
    /// and the Facebook event are sent. The flag is written even when the stricter field check in
    /// LogStoryLevelCompletedFirstTime fails.
    /// </summary>
    public static void LogStoryLevelEnded(Dictionary<string, object> data = null)
    {
        if (CheckFields(data, new string[] { "Level", "Place", "PlayerLevel", "PlayerRaceTime" }) == false)
            return;

        if (PlayerPrefs.GetInt("StoryLevelCompleted" + data["Level"].ToString(), 0) == 0)
        {
            if (int.Parse(data["Place"].ToString()) > 0)
            {
                LogStoryLevelCompletedFirstTime(data);
                PlayerPrefs.SetInt("StoryLevelCompleted" + data["Level"].ToString(), 1);
            }
            else
            {
                LogStoryLevelFailed(data);
            }
        }

        // The value here is the finishing place, not a time.
        GameAnalytics.NewDesignEvent("Story:" + GetWorldByLevel(int.Parse(data["Level"].ToString())) + ":StoryLevelComplete:Level" + int.Parse(data["Level"].ToString()).ToString("D3"), int.Parse(data["Place"].ToString()));
        data = EnhanceData(data);

        if (FB.IsInitialized)
        {
            FB.LogAppEvent("StoryLevelCompleted", parameters: data);
        }
    }

    /// <summary>
    /// sec is the winning margin, and only when Place is 1: a race time of 60 against 2ndPlaceTime
    /// 63 gives 3. Any other place leaves it 0. Mathf.Abs makes the order of subtraction
    /// irrelevant. The progression Complete event scores the place.
    /// </summary>
    public static void LogStoryLevelCompletedFirstTime(Dictionary<string, object> data)
    {
        if (CheckFields(data, new string[] { "Level", "Place", "PlayerRaceTime", "2ndPlaceTime", "PlayerLevel", "AIDifficulty" }) == false)
            return;

        int sec = 0;

        if (int.Parse(data["Place"].ToString()) == 1)
        {
            if(data.ContainsKey("2ndPlaceTime"))
                sec = Mathf.Abs(int.Parse(data["2ndPlaceTime"].ToString()) - int.Parse(data["PlayerRaceTime"].ToString()));
        }

        GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, GetWorldByLevel(int.Parse(data["Level"].ToString())), "Level" + int.Parse(data["Level"].ToString()).ToString("D3"), int.Parse(data["Place"].ToString()));
        GameAnalytics.NewDesignEvent("Story:" + GetWorldByLevel(int.Parse(data["Level"].ToString())) + ":StoryFirstWin:Level" + int.Parse(data["Level"].ToString()).ToString("D3"), (float)sec);
        data = EnhanceData(data);

        if (FB.IsInitialized)
        {
            FB.LogAppEvent("StoryLevelFirstCompleted", parameters: data);
        }
    }

    /// <summary>
    /// sec is the gap to the winner. For example, 1stPlaceTime 58 and PlayerRaceTime 65 give 7,
    /// which becomes the progression Fail score instead of a place.
    /// </summary>
    public static void LogStoryLevelFailed(Dictionary<string, object> data)
    {
        if (CheckFields(data, new string[] { "1stPlaceTime", "PlayerRaceTime", "Level", "PlayerLevel", "AIDifficulty" }) == false)
            return;

        int sec = 0;

        if (data.ContainsKey("1stPlaceTime"))
        {
            sec = Mathf.Abs(int.Parse(data["1stPlaceTime"].ToString()) - int.Parse(data["PlayerRaceTime"].ToString()));
        }

        GameAnalytics.NewProgressionEvent(GAProgressionStatus.Fail, GetWorldByLevel(int.Parse(data["Level"].ToString())), "Level" + int.Parse(data["Level"].ToString()).ToString("D3"), sec);
        data = EnhanceData(data);

        if (FB.IsInitialized)
        {
            FB.LogAppEvent("StoryLevelFailed", parameters: data);
        }
    }

    /// <summary>
    /// Story sources build the name from storyCurLevel, not from data: level 20 gives
    /// "Story:&lt;world&gt;:LevelExit:Level020". Any other source gives "&lt;source&gt;:LevelExit".
    /// GameMode is added with Dictionary.Add, so a caller dictionary that already has that key
    /// throws ArgumentException.
    /// </summary>
    public static void LogLevelExitToMenu(Dictionary<string, object> data = null, string source = "GameOver")
    {
        string stageName = string.Empty;
        if (string.Equals(source, "Story") || string.Equals(source, "StoryBossFight"))
        {
            stageName = "Story:" + GetWorldByLevel(storyCurLevel) + ":LevelExit:Level" + storyCurLevel.ToString("D3");
        }
        else
        {
            stageName = source + ":LevelExit";
        }

        GameAnalytics.NewDesignEvent(stageName, (float)instance.totalPlaytime);
        data = EnhanceData(data);
        data.Add("GameMode", source);

        if (FB.IsInitialized)
        {
            FB.LogAppEvent("StoryLevelExit", parameters: data);
        }
    }

    /// <summary>
    /// Same naming rule as the exit logger. Every source reaches Facebook as StoryLevelRestart, and
    /// only the GameMode parameter tells them apart.
    /// </summary>
    public static void LogLevelRestart(Dictionary<string, object> data = null, string source = "GameOver")
    {
        string stageName = string.Empty;
        if (string.Equals(source, "Story") || string.Equals(source, "StoryBossFight"))
        {
            stageName = "Story:" + GetWorldByLevel(storyCurLevel) + ":LevelRestart:Level" + storyCurLevel.ToString("D3");
        }
        else
        {
            stageName = source + ":LevelRestart";
        }

        GameAnalytics.NewDesignEvent(stageName, (float)instance.totalPlaytime);
        data = EnhanceData(data);
        data.Add("GameMode", source);

        if (FB.IsInitialized)
        {
            FB.LogAppEvent("StoryLevelRestart", parameters: data);
        }
    }


    /// <summary>
    /// The level is formatted with two digits (7 gives "Level07"). Custom dimension 01 gets a
    /// bucket: single values for 1 to 4, five-wide ranges up to 49, then ten-wide ranges to 100, so
    /// 12 falls in the 10–14 bucket. Levels of 0 or less, or above 100, leave the dimension
    /// unchanged.
    /// </summary>
    public static void LogPlayerLevelUp(int level, int league, Dictionary<string, object> playerData = null)
    {
        GameAnalytics.NewDesignEvent("PlayerLevelUp:Level" + level.ToString("D2") + ":TotalSessions" + totalSessions, (float)instance.totalPlaytime);

        if (level == 1)
            GameAnalytics.SetCustomDimension01("PlayerLevel01");
        else
        if (level == 2)
            GameAnalytics.SetCustomDimension01("PlayerLevel02");
        else
        if (level == 3)
            GameAnalytics.SetCustomDimension01("PlayerLevel03");
        else
        if (level == 4)
            GameAnalytics.SetCustomDimension01("PlayerLevel04");
        else
        if (level >= 5 && level < 10)
            GameAnalytics.SetCustomDimension01("PlayerLevel05to09");
        else
        if (level >= 10 && level < 15)
            GameAnalytics.SetCustomDimension01("PlayerLeve10to14");
        else
        if (level >= 15 && level < 20)
            GameAnalytics.SetCustomDimension01("PlayerLevel15to19");
        else
        if (level >= 20 && level < 25)
            GameAnalytics.SetCustomDimension01("PlayerLevel20to24");
        else
        if (level >= 25 && level < 30)
            GameAnalytics.SetCustomDimension01("PlayerLevel25to29");
        else
        if (level >= 30 && level < 35)
            GameAnalytics.SetCustomDimension01("PlayerLevel30to34");
        else
        if (level >= 35 && level < 40)
            GameAnalytics.SetCustomDimension01("PlayerLevel35to39");
        else
        if (level >= 40 && level < 45)
            GameAnalytics.SetCustomDimension01("PlayerLevel40to44");
        else
        if (level >= 45 && level < 50)
            GameAnalytics.SetCustomDimension01("PlayerLevel45to49");
        else
        if (level >= 50 && level < 60)
            GameAnalytics.SetCustomDimension01("PlayerLevel50to59");
        else
        if (level >= 60 && level < 70)
            GameAnalytics.SetCustomDimension01("PlayerLevel60to69");
        else
        if (level >= 70 && level < 80)
            GameAnalytics.SetCustomDimension01("PlayerLevel70to79");
        else
        if (level >= 80 && level < 90)
            GameAnalytics.SetCustomDimension01("PlayerLevel80to89");
        else
        if (level >= 90 && level <= 100)
            GameAnalytics.SetCustomDimension01("PlayerLevel90to100");


        // EnhanceData does not add the three keys below, but Add still throws if the caller's
        // dictionary already has any of them. The explicit 0f is passed as Facebook's valueToSum.
        playerData = EnhanceData(playerData);
        playerData.Add("PlayerLevel", level);
        playerData.Add("PlayerLeague", league);
        playerData.Add("PlayerTokens", PlayerProfile.gameData.info.token);

        if (FB.IsInitialized)
        {
            FB.LogAppEvent("PlayerLevelUp", 0f, playerData);
        }
    }

    /// <summary>
    /// Sends one design event valued at player level and a second with the player level in its
    /// name, valued at total playtime. It then sets custom dimension 03 to "League" plus the league
    /// number.
    /// </summary>
    public static void LogPlayerLeagueUp(int leagueLvl, int playerLvl)
    {
        GameAnalytics.NewDesignEvent("PlayerLeagueUpv2:League" + leagueLvl, (float)playerLvl);
        GameAnalytics.NewDesignEvent("PlayerLeagueUp:League" + leagueLvl + ":PlayerLevel" + playerLvl, (float)instance.totalPlaytime);
        GameAnalytics.SetCustomDimension03("League" + leagueLvl);

        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("LeagueLevel", leagueLvl);
        param.Add("PlayerLevel", playerLvl);
        param = EnhanceData(param);
        
        if (FB.IsInitialized)
        {
            FB.LogAppEvent("LeagueLvlUp", parameters: param);
        }
    }

    /// <summary>
    /// The design name includes the cup type and theme, and the value is the parsed PlayerLeague.
    /// The Facebook name also includes the type, so type "X" gives "CupXLevelStarted".
    /// </summary>
    public static void LogCupLevelStarted(Dictionary<string, object> data = null)
    {
        if (CheckFields(data,new string[] { "CupType", "CupTheme", "TrackName", "PlayerLeague", "PlayerLevel" }) == false)
            return;

        cupPlaysThisSession++;
        GameAnalytics.NewDesignEvent("Cup" + data["CupType"].ToString() + "v2:LevelStarted:CupTheme" + data["CupTheme"].ToString() + ":TrackName", int.Parse(data["PlayerLeague"].ToString()) );
        data = EnhanceData(data);

        if (FB.IsInitialized)
        {
            FB.LogAppEvent("Cup" + data["CupType"].ToString() + "LevelStarted", parameters: data);
        }
    }

    /// <summary>
    /// Same naming as the cup start logger, but the value is the player's race time.
    /// </summary>
    public static void LogCupLevelEnded(Dictionary<string, object> data = null )
    {
        if (CheckFields(data, new string[] { "CupType", "CupTheme", "TrackName", "PlayerLeague", "PlayerLevel", "PlayerRaceTime" }) == false)
            return;

        GameAnalytics.NewDesignEvent("Cup" + data["CupType"].ToString() + "v2:LevelEnded:CupTheme" + data["CupTheme"].ToString() + ":TrackName", int.Parse(data["PlayerRaceTime"].ToString()));
        data = EnhanceData(data);

        if (FB.IsInitialized)
        {
            FB.LogAppEvent("Cup" + data["CupType"].ToString() + "LevelEnded", parameters: data);
        }
    }

    public static void LogCupAllTracksPlayed()
    {
    }

    /// <summary>
    /// Each parameter is written to the Unity log through DebugData before sending. The design
    /// event's value is PlayerLevel.
    /// </summary>
    public static void LogRaceHubLevelStarted(Dictionary<string, object> data = null)
    {
        if (CheckFields(data, new string[] { "TrackName", "PlayerLeague", "PlayerLevel" }) == false)
            return;

        raceHubPlaysThisSession++;

        instance.DebugData(data);

        GameAnalytics.NewDesignEvent("RaceHub:LevelStarted:TrackName" + data["TrackName"].ToString(),  int.Parse(data["PlayerLevel"].ToString()));
        data = EnhanceData(data);

        if (FB.IsInitialized)
        {
            FB.LogAppEvent("RaceHubLevelStarted" , parameters: data);
        }
    }

    /// <summary>
    /// The caller's dictionary goes to Facebook without EnhanceData, so this event carries none of
    /// the session-context keys.
    /// </summary>
    public static void LogRaceHubLevelEnded(Dictionary<string, object> data = null)
    {
        if (CheckFields(data, new string[] { "TrackName", "PlayerLeague", "PlayerLevel", "PlayerRaceTime" }) == false)
            return;

        GameAnalytics.NewDesignEvent("RaceHub:LevelEnded:TrackName" + data["TrackName"].ToString(), int.Parse(data["PlayerRaceTime"].ToString()));

        if (FB.IsInitialized)
        {
            FB.LogAppEvent("RaceHubLevelEnded" , parameters: data);
        }
    }

    /// <summary>
    /// true becomes "like" and false becomes "dislike". Level and league are added only when
    /// playerInfo is supplied. The Facebook name includes track and action, for example
    /// "RaceHubTrackRated" + track + ":like".
    /// </summary>
    public static void LogRaceHubLevelRated(string trackName, bool action = true, PlayerInfo playerInfo = null)
    {
        string actionS = (action == true) ? "like" : "dislike";

        GameAnalytics.NewDesignEvent("RaceHub:TrackRated:" + trackName + ":" + actionS, (float)instance.totalPlaytime);

        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("TrackName", trackName);
        param.Add("Rate", action);

        if (playerInfo != null)
            param.Add("PlayerLevel", playerInfo.level);

        if (playerInfo != null)
            param.Add("PlayerLeague", playerInfo.league);

        param = EnhanceData(param);
        
        if (FB.IsInitialized)
        {
            FB.LogAppEvent("RaceHubTrackRated" + trackName + ":" + actionS , 0f, param);
        }
    }

    /// <summary>
    /// Reads the level from PlayerProfile at call time and sends only a GameAnalytics design event.
    /// </summary>
    public static void LogTrackBuilderOpened()
    {
        GameAnalytics.NewDesignEvent("TrackBuilder:TrackOpened:PlayerLevel" + PlayerProfile.gameData.info.level,  (float)instance.totalPlaytime);
    }

    public static void LogTrackValidCreated()
    {
        GameAnalytics.NewDesignEvent("TrackBuilder:TrackCreated:PlayerLevel" + PlayerProfile.gameData.info.level, (float)instance.totalPlaytime);
    }

    /// <summary>
    /// Besides the design event, Facebook gets the session context plus profile level and league.
    /// </summary>
    public static void LogTrackPublished()
    {
        GameAnalytics.NewDesignEvent("TrackBuilder:TrackPublished:PlayerLevel" + PlayerProfile.gameData.info.level,  (float)instance.totalPlaytime);

        Dictionary<string, object> param = new Dictionary<string, object>();
        param = EnhanceData(param);
        param = EnhanceDataWithPlayerInfo(param);

        if (FB.IsInitialized)
        {
            FB.LogAppEvent("TrackBuilderTrackPublished" , 0, param);
        }
    }

    /// <summary>
    /// Records one incoming "&lt;rarity&gt;Piece". The item id joins chest rarity and car type, so
    /// the defaults give "ANone". The indexer assignments overwrite rather than throw.
    /// </summary>
    public static void LogPieceReceived(string rarity, PieceSourceType chestSource, string chestRarity = "A", string carType = "None" )
    {
        GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, rarity + "Piece", 1, chestSource.ToString(), chestRarity.ToString() + carType);
        Dictionary<string, object> param = new Dictionary<string, object>();
        param["Rarity"] = rarity + "Piece";
        param["ChestSource"] = chestSource.ToString();
        param["ChestType"] = chestRarity.ToString();
        param["ChestTheme"] = carType;
        param = EnhanceData(param);

        if (FB.IsInitialized)
        {
            FB.LogAppEvent("CarPieceReceived" , 0, param);
        }
    }

    /// <summary>
    /// Records quantity pieces leaving through the cauldron. The item id joins the target rarity
    /// and car name, and only GameAnalytics receives it.
    /// </summary>
    public static void LogPieceUsedAtCauldron(KartPartRarity myRarity, string targetPieceRarity = "", string targetPieceCarName = "",  int quantity = 1)
    {
        GameAnalytics.NewResourceEvent(GAResourceFlowType.Sink, myRarity.ToString() + "Piece", quantity,  PieceSourceType.CauldronUpgrade.ToString(), targetPieceRarity + targetPieceCarName);
    }

    /// <summary>
    /// One upgraded piece enters as a resource, with the car name as item id. Facebook also gets
    /// how many pieces were used and the piece's car, slot and level.
    /// </summary>
    public static void LogPieceUpgradedFromCauldron(KartPartRarity myRarity, KartPartStats kartPiece, int piecesQuantity)
    {
        GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, myRarity.ToString() + "Piece", 1, PieceSourceType.CauldronUpgrade.ToString(), kartPiece.car);
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("PieceRarity", myRarity.ToString());
        param.Add("NumberOfPiecesUsed", piecesQuantity);
        param.Add("PieceCar", kartPiece.car);
        param.Add("PieceSlot", kartPiece.part);
        param.Add("PieceLevel", kartPiece.level);

        param = EnhanceData(param);
        param = EnhanceDataWithPlayerInfo(param);

        if (FB.IsInitialized)
        {
            FB.LogAppEvent("CarPieceUpgraded", 0, param);
        }
    }

    /// <summary>
    /// Resource currency "TimedChest". itemType and itemId are reused as the ChestSource and
    /// ChestRarity parameters.
    /// </summary>
    public static void LogTimedChestReceived(string itemType, string itemId, int quantity, string chestTheme = "")
    {
        GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "TimedChest", quantity, itemType, itemId);
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("ChestSource", itemType);
        param.Add("ChestRarity", itemId);
        param.Add("ChestTheme", chestTheme);
        
        param = EnhanceData(param);
        param = EnhanceDataWithPlayerInfo(param);

        if (FB.IsInitialized)
        {
            FB.LogAppEvent("TimedChestReceived", 0, param);
        }
    }

    /// <summary>
    /// Same as the timed-chest logger, but under resource currency "InstantChest".
    /// </summary>
    public static void LogInstantChestReceived(string itemType, string itemId, int quantity, string chestTheme = "")
    {
        GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "InstantChest", quantity, itemType, itemId);
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("ChestSource", itemType);
        param.Add("ChestRarity", itemId);
        param.Add("ChestTheme", chestTheme);
        
        param = EnhanceData(param);
        param = EnhanceDataWithPlayerInfo(param);

        if (FB.IsInitialized)
        {
            FB.LogAppEvent("InstantChestReceived", 0 , parameters: param);
        }
    }

    public static void LogTimedChestOpened(Dictionary<string, object> data = null)
    {
    }

    /// <summary>
    /// Names the event from storyCurLevel, so it reports the last story level started.
    /// </summary>
    public static void LogOutOfLivesScreenDisplayed(Dictionary<string, object> data = null)
    {
        GameAnalytics.NewDesignEvent("OutOfLives:CurStoryLevel" + storyCurLevel.ToString("D3"));
    }

    public static void LogOutOfTicketsScreenDisplayed(Dictionary<string, object> data = null)
    {
        GameAnalytics.NewDesignEvent("OutOfTickets:PlayerLevel" + PlayerProfile.gameData.info.level.ToString("D2"));
    }

    /// <summary>
    /// The positive quantity is Facebook's valueToSum. The spend logger sends the negative, so
    /// summing TokensTransaction gives net tokens: receive 50 and spend 20 sum to 30.
    /// </summary>
    public static void LogTokensReceived(TokenSourceType itemType, string itemId,int quantity)
    {        
        GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "Token", quantity, itemType.ToString(), itemId);
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("TokenSource", itemType);
        param.Add("TokenPack", itemId);
        param.Add("Quantity", quantity);
        
        param = EnhanceData(param);
        param = EnhanceDataWithPlayerInfo(param);

        if (FB.IsInitialized)
        {
            FB.LogAppEvent("TokensTransaction" , quantity, param);
        }
    }

    /// <summary>
    /// Resource sink of quantity tokens. The enum is stored boxed in the parameters, not as its
    /// name.
    /// </summary>
    public static void LogTokensSpent(TokenSinkType itemType, int quantity, string itemId)
    {
        GameAnalytics.NewResourceEvent(GAResourceFlowType.Sink, "Token", quantity, itemType.ToString(), itemId);
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("TokenSinkType", itemType);
        param.Add("ItemType", itemId);
        param.Add("Quantity", quantity);
        
        param = EnhanceData(param);
        param = EnhanceDataWithPlayerInfo(param);

        if (FB.IsInitialized)
        {
            FB.LogAppEvent("TokensTransaction" , -quantity, param);
        }
    }

    /// <summary>
    /// quantity goes to GameAnalytics as the business amount. The purchase count is read,
    /// incremented, used to set the segment, then saved. Facebook's LogPurchase is sent with a
    /// fixed amount of 1.
    /// </summary>
    public static void LogIAPEvent(string currency, int quantity, string cartType = "TokensStore", string itemType = "Tokens" ,string itemId = "TokensPack1")
    {
        GameAnalytics.NewBusinessEvent(currency, quantity, itemType, itemId, cartType);
        
        numberOfPurchases = PlayerPrefs.GetInt("numberOfPurchases", 0);
        numberOfPurchases++;
        instance.UpdatePlayerSegementByPurchase(numberOfPurchases);
        PlayerPrefs.SetInt("numberOfPurchases", numberOfPurchases);

        Dictionary<string, object> param = new Dictionary<string, object>();
        param["itemId"] = itemId;
        param["ItemType"] = itemType;
        param["CartType"] = cartType;

        FB.LogPurchase( 1f, currency, EnhanceData(param));
    }

    /// <summary>
    /// Buckets by the static counter, which its caller has just set equal to nPurchases. Counts of
    /// 1, 2, and 3 or more give three values of custom dimension 02; 0 leaves it unchanged. Today's
    /// date is stored as a culture-formatted string.
    /// </summary>
    private void UpdatePlayerSegementByPurchase(int nPurchases, int ammount = 0)
    {
        if (numberOfPurchases == 1)
            GameAnalytics.SetCustomDimension02("OnePayement");
        if (numberOfPurchases == 2)
            GameAnalytics.SetCustomDimension02("TwoPayement");
        if (numberOfPurchases >= 3)
            GameAnalytics.SetCustomDimension02("ThreeOrMorePayments");

        PlayerPrefs.SetString("lastPaymentDate", System.DateTime.Today.ToString());
    }

    /// <summary>
    /// Forwards to the GoogleAnalytics instance only when the name differs from the previous one
    /// and that instance exists.
    /// </summary>
    public static void ScreenStarted(string screenName)
    {
        if (screenName != m_lastScreenName)
        {
            m_lastScreenName = screenName;

            if (GoogleAnalytics.instance != null)
            {
                GoogleAnalytics.instance.LogScreen(screenName);
            }
        }
    }

    public static void LogLikeUs(LikeState result)
    {
    }
    public static void LogRateUs(RateState result)
    {
    }

    public static void LogArcheryButtonPressed(string result)
    {
    }

    public static void LogFacebook(FacebookState result)
    {
    }

    /// <summary>
    /// Only writes the name to Console.Log; nothing is sent to any analytics service.
    /// </summary>
    private static void GaDesignEvent(string name, int value)
    {

        Console.Log("GA TEST : " + name);
    }

    private static void FirebaseEvent(string name, Dictionary<object, object> parameters)
    {
    }

    /// <summary>
    /// Copies each entry into an object-keyed dictionary. The values themselves are shared, not
    /// cloned, and a null argument throws in the foreach.
    /// </summary>
    private static Dictionary<object, object> ConvertParametersForFirebase(Dictionary<string, object> data)
    {
        Dictionary<object, object> newDictionary = new Dictionary<object, object>();

        foreach (KeyValuePair<string, object> kvp in data)
        {
            newDictionary.Add(kvp.Key, kvp.Value);
        }

        return newDictionary;
    }

    #endregion

    #region Unity Events

    /// <summary>
    /// GameAnalytics.Initialize runs on every copy, before the instance check. Only the first copy
    /// counts the launch, restores playtime, starts the timer and loads the start date. The launch
    /// count is saved at once: a stored 4 becomes 5 for this session.
    /// </summary>
    private void Awake()
    {
        GameAnalytics.Initialize();

        if (instance == null)
        {
            DontDestroyOnLoad(this.gameObject);
            Console.Log(":: INITIALIZING ANALYTICS MANAGER" );
            instance = this;

            totalSessions = PlayerPrefs.GetInt("totalSessions", 0);
            totalSessions++;
            PlayerPrefs.SetInt("totalSessions", totalSessions);

            Console.Log(" :: AN ::  Session No - " + totalSessions);

            totalPlaytime = PlayerPrefs.GetInt("totalPlaytime", 0);

            // The order does not matter, because the first timer tick comes 30 seconds later,
            // after SetStartDate has run.
            StartCoroutine(Timer());
            SetStartDate();
        }
    }

    /// <summary>
    /// Sets timeScale to 0 while the game is hidden and back to 1 when it is shown, overwriting any
    /// other time scale in use.
    /// </summary>
    private void OnHideUnity(bool isGameShown)
    {
        if (!isGameShown)
        {
            Time.timeScale = 0;
        }
        else
        {
            Time.timeScale = 1;
        }
    }

    private void Start()
    {
    }

    /// <summary>
    /// WaitForSeconds uses scaled time, so playtime stops while timeScale is 0. Each tick starts a
    /// new coroutine instead of looping. totalPlaytime is saved every tick, so up to 29 seconds
    /// since the last tick are never added.
    /// </summary>
    IEnumerator Timer()
    {
        yield return new WaitForSeconds(30);
        totalPlaytime+=30;
        sessionPlaytime+=30;

        PlayerPrefs.SetInt("totalPlaytime", totalPlaytime);
        PlayerPrefs.SetInt("sessionPlaytime", totalPlaytime);

        StartCoroutine(Timer());
    }


    #region PlaytimeTracking

    /// <summary>
    /// Resets the counter and starts the first link of the one-second chain by name. A second call
    /// before the first chain ends runs two chains, and the counter then rises twice per second.
    /// </summary>
    public static void StartLevelTimer()
    {
        recordingLevelPlayTime = true;
        levelPlayTime = 0;

        instance.StartCoroutine("LevelTimer");
    }

    /// <summary>
    /// The counter is raised before the flag is checked, so one more second is added after
    /// recording stops.
    /// </summary>
    IEnumerator LevelTimer()
    {
        yield return new WaitForSeconds(1);

        levelPlayTime++;

        if (recordingLevelPlayTime == true)
            StartCoroutine(LevelTimer());
    }

    #endregion

    #endregion



    #region GenericMethods
    /// <summary>
    /// Calls ToString on each value. It is safe to use after CheckFields, which has rejected null
    /// values.
    /// </summary>
    private void DebugData(Dictionary<string, object> data)
    {
        foreach (KeyValuePair<string, object> kvp in data)
        {
            Debug.Log(kvp.Key + " : " + kvp.Value.ToString());
        }
    }

    /// <summary>
    /// Adds seven context entries, only where the key is missing, so values the caller supplied
    /// win. A null argument gets a new dictionary; otherwise the caller's dictionary is changed and
    /// returned.
    /// </summary>
    private static Dictionary<string, object> EnhanceData(Dictionary<string, object> data, object param1 = null, object param2 = null)
    {
        if (data == null)
        {
            data = new Dictionary<string, object>();
        }

        if (!data.ContainsKey("TotalPlayTime"))
            data.Add("TotalPlayTime", instance.totalPlaytime);

        if (!data.ContainsKey("TotalSessionTime"))
            data.Add("TotalSessionTime", instance.sessionPlaytime);

        if (!data.ContainsKey("TotalDaysSinceStart"))
            data.Add("TotalDaysSinceStart", GetDaysPassed());

        if (!data.ContainsKey("TotalSessions"))
            data.Add("TotalSessions", totalSessions );
        if (!data.ContainsKey("SessionPlaysRaceHUB"))
            data.Add("SessionPlaysRaceHUB", raceHubPlaysThisSession );
        if (!data.ContainsKey("SessionPlaysStoryMode"))
            data.Add("SessionPlaysStoryMode", storyPlaysThisSession);
        if (!data.ContainsKey("SessionPlaysCups"))
            data.Add("SessionPlaysCups", cupPlaysThisSession );

        return data;
    }

    /// <summary>
    /// Fills PlayerLevel and PlayerLeague from the current profile when missing, and adds the token
    /// count under PlayerTokens. It changes and returns the dictionary it was given, or a new one
    /// for null.
    /// </summary>
    private static Dictionary<string, object> EnhanceDataWithPlayerInfo(Dictionary<string, object> data, object param1 = null, object param2 = null)
    {
        if (data == null)
        {
            data = new Dictionary<string, object>();
        }

        if (!data.ContainsKey("PlayerLevel"))
            data.Add("PlayerLevel", PlayerProfile.gameData.info.level);

        if (!data.ContainsKey("PlayerLeague"))
            data.Add("PlayerLeague", PlayerProfile.gameData.info.league);

        if (!data.ContainsKey("PlayersTokens"))
            data.Add("PlayerTokens", PlayerProfile.gameData.info.token);

        return data;
    }

    /// <summary>
    /// Maps "T1" to "T5" onto "A" to "E". Any other input, including null, gives "F".
    /// </summary>
    public static string ChestTypeNameConverter(string chestName)
    {
        if (chestName == "T1")
            return "A";

        if (chestName == "T2")
            return "B";

        if (chestName == "T3")
            return "C";

        if (chestName == "T4")
            return "D";

        if (chestName == "T5")
            return "E";

        return "F";
    }

    /// <summary>
    /// Maps world numbers 1–8 to the same names GetWorldByLevel returns; their letter prefixes keep
    /// them in world order when sorted. Anything else gives "x".
    /// </summary>
    public static string WorldLevelNameConverter(int level)
    {
        if (level == 1)
            return "aParallelPeaks";

        if (level == 2)
            return "bSnowMountains";

        if (level == 3)
            return "cSunnyFalls";

        if (level == 4)
            return "dGreenWoods";

        if (level == 5)
            return "eCogsCastle";

        if (level == 6)
            return "fMirageDesert";

        if (level == 7)
            return "gLavaChambers";

        if (level == 8)
            return "hShadowPit";

        return "x";

    }

    /// <summary>
    /// Takes a zero-based league: it adds one first, so 0 gives the first name and 7 the eighth.
    /// -1, or 8 and above, give "Z".
    /// </summary>
    public static string LeagueLevelNameConverter(int level)
    {
        level++;

        if (level == 1)
            return "aStarter";

        if (level == 2)
            return "bRookie";

        if (level == 3)
            return "cSemiPro";

        if (level == 4)
            return "dPro";

        if (level == 5)
            return "eExpert";

        if (level == 6)
            return "fMaster";

        if (level == 7)
            return "gChampion";

        if (level == 8)
            return "hLegend";

        return "Z";
    }

    #endregion

    #region GrowthDynamics
    /// <summary>
    /// First launch stores the current time as a culture-formatted string. Later launches read it
    /// back with Convert.ToDateTime, which also parses with the current culture.
    /// </summary>
    void SetStartDate()
    {
        if (PlayerPrefs.HasKey("DateInitialized"))
        {
            startDate = Convert.ToDateTime (PlayerPrefs.GetString ("DateInitialized"));
        }
        else
        {
            startDate = System.DateTime.Now;
            PlayerPrefs.SetString("DateInitialized", startDate.ToString ());
        }
    }

    void SetLastSessionDate()
    {
        lastSessionDate = System.DateTime.Now;
    }

    void SetAvgRecency()
    {
        today = System.DateTime.Now;

        TimeSpan logTimeDiff = today.Subtract(lastSessionDate);
        double result = logTimeDiff.TotalDays;
    }

    /// <summary>
    /// Whole days since the first launch, rounded by the "0" format: 2.6 days gives "3". It returns
    /// a string, so TotalDaysSinceStart is sent as text.
    /// </summary>
    public static string GetDaysPassed()
    {
        today = System.DateTime.Now;

        return today.Subtract(startDate).TotalDays.ToString("0");
    }

    #endregion
    #region Misc Encapsulated Methods
    /// <summary>
    /// Places 1 to 3 keep their own label, 7 gives "4to10", and 120 gives "51to100". Zero or
    /// negative places fall through to the empty string.
    /// </summary>
    public static string ConvertCupPlacesToGroups(int place)
    {
        string group = string.Empty;
        if(place == 1)
        {
            return "1";
        }
        else if(place == 2)
        {
            return "2";
        }
        else if(place == 3)
        {
            return "3";
        }
        else if(place >= 4 && place <= 10)
        {
            return "4to10";
        }
        else if(place >= 11 && place <= 50)
        {
            return "11to50";
        }
        else if(place >= 51)
        {
            return "51to100";
        }

        return group;
    }

    /// <summary>
    /// Each world covers 16 consecutive levels, so level 20 lies in the second world (17–32) and
    /// level 128 in the eighth. Levels outside 1–128 give "x".
    /// </summary>
    public static string GetWorldByLevel(int level)
    {
        if (level >= 1 && level <= 16) 
        {
            return "aParallelPeaks";
        }
        else if (level >= 17 && level <= 32)
        {
            return "bSnowMountains";
        }
        else if( level >= 33 && level <= 48)
        {
            return "cSunnyFalls";
        }
        else if (level >= 49 && level <= 64)
        {
            return "dGreenWoods";
        }
        else if (level >= 65 && level <= 80)
        {
            return "eCogsCastle";
        }
        else if (level >= 81 && level <= 96)
        {
            return "fMirageDesert";
        }
        else if (level >= 97 && level <= 112)
        {
            return "gLavaChambers";
        }
        else if (level >= 113 && level <= 128)
        {
            return "hShadowPit";
        }

        return "x";
    }
    #endregion

    public enum Event
    {
        SpendVirtualCurrency,
        EarnVirtualCurrency,
        EcommercePurchase,

        TutorialBegin,
        TutorialComplete,

        LevelUp,

        WatchAds,
        MatchBegin,
        MatchEnd,
        StageBegin,
        StageEnd,

        Facebook,
        LikeUs,
        Error,

        CardUsed
    }

    public enum Param
    {
        Currency,
        ItemName,
        ItemId,
        Price,
        Level,
        Score,
        Time
    }

    public enum CurrencyUseType
    {
        PackFreeBronze,
        PackBuySilver,
        PackBuyGolden,
        PackBuySuperGolden,
        PackBuyGiantGolden,
        OpenChest,
        StayInCup,
        IAP,
        Free,
        PlayMatch,
        EndMatch,
        WatchAds,
        ExchangeRepeatedCaps,
        UnlockCollectionItem,

    }

    public enum LikeState
    {
        Yes,
        No,
        Later
    }
    public enum RateState
    {
        Yes,
        No,
        Later
    }
    public enum FacebookState
    {
        Login,
        Logout
    }
}
