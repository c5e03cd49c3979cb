/*
 * Runs a story-mode race. When play starts it hands the track's AI karts to the difficulty
 * manager, numbers their physics components and starts a counter that advances once per physics
 * step, and each fixed step refreshes placements. Ending the race schedules ShowResults, which
 * fills in AI times, logs analytics, saves the ghost recording and sets up the results screen. The
 * results screen's callback fades out, destroys the karts and loads another scene. Levels are
 * reported as ScreenStory.SelectedLevelIndex plus one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

class StoryRaceController : GameModeBase
{
    /// <summary>
    /// Size of the AiRotation cycle; the counter runs 0, 1, 2, 3 and then back to 0.
    /// </summary>
    internal const int MAX_AI_ROTATION = 4;
    /// <summary>
    /// Static, so one value is shared by every instance and carries over between races; nothing
    /// here resets it.
    /// </summary>
    internal static int AiRotation
    {
        get;
        private set;
    }

    protected override void OnStartPlaying()
    {
        base.OnStartPlaying();

        KartBehaviourAI[] karts = TrackBehaviour.instance.GetComponentsInChildren<KartBehaviourAI>();
        AIDifficultyManager.instance.Init(karts);

        AIPhysics[] physics = TrackBehaviour.instance.GetComponentsInChildren<AIPhysics>();
        // Each AIPhysics under the track gets its index in GetComponentsInChildren order as its
        // rotation id, starting at 0.
        for (int i = 0; i < physics.Length; i++)
        {
            physics[i].myRotationId = i;
        }

        Debug.Log(" ON START PLAYING STORY MODE " + (ScreenStory.SelectedLevelIndex + 1));
        
        ManagerAnalytics.LogStoryLevelStarted(BuildLevelStartData("Story", ScreenStory.SelectedLevelIndex+1));

        // The coroutine loops with no exit, so it runs until this object is deactivated or
        // destroyed.
        StartCoroutine(LateFixedUpdate());
    }

    IEnumerator LateFixedUpdate()
    {
        while (true)
        {
            yield return new WaitForFixedUpdate();

            AiRotation++;
            if (AiRotation == MAX_AI_ROTATION)
            {
                AiRotation = 0;
            }
        }
    }

    public string[] currentPlacesNames;
    protected virtual void FixedUpdate()
    {
        // Read before this step's place update; TestingController reads it after.
        currentPlacesNames = PlacementsController.placements;
        if (GameModeBase.GameModeStatus == GameModeState.Playing)
        {
            PlacementsController.UpdateKartsPlaces(KartsPlaying);
        }
    }

    public override void EndRace(bool isPortal)
    {
        base.EndRace(isPortal);
        // Dropping any pending Invoke first means a repeated EndRace still leaves ShowResults
        // scheduled only once.
        CancelInvoke();
        Invoke(ShowResults, 5);
        ScreenManager.CloseScreen(typeof(ScreenRaceHUD));
    }

    internal void ShowResults()
    {
        KartBehaviour kart = KartBehaviour.instance;
        // Player time in seconds as recorded frames times the fixed step, e.g. 3000 frames at 0.02
        // gives 60.
        float totalTime = kart.kartPhysics.m_recorder.GetTotalFrames() * Time.fixedDeltaTime;
        List<RaceResults> results = ScreenResults.GetResults();
        // Starts at 1, so KartsPlaying[0] is skipped and kart i writes into results[i - 1]. A
        // finished kart gets its track time in whole milliseconds.
        for (int i = 1; i < KartsPlaying.Length; i++)
        {
            KartBehaviour k = KartsPlaying[i];
            KartBehaviourAI kAI = k as KartBehaviourAI;

            if (k.entity.hasFinished)
                results[i - 1].RaceTime = (int)(kAI.TrackTime * 1000f);
            else
            {
                // An unfinished kart gets an estimate of totalTime × (2 − (progress − random
                // 0.01..0.08)). With totalTime 60, progress 0.9 and a random 0.05 this gives 60 ×
                // 1.15 = 69 s, stored as 69000; lower progress yields a longer time.
                float value = totalTime * (2 - (k.entity.totalProgress - UnityEngine.Random.Range(0.01f, 0.08f)));
                results[i - 1].RaceTime = (int)(value * 1000f);
            }

        }
        
        // Falls back to 3 when the player kart or its entity is missing. totalTime is truncated to
        // whole seconds for the log.
        int place = 3;
        if (KartBehaviour.instance != null && KartBehaviour.instance.entity != null)
        {
            place = KartBehaviour.instance.entity.place;
        }
        ManagerAnalytics.LogStoryLevelEnded(BuildLevelEndData("Story", ScreenStory.SelectedLevelIndex+1, place,(int)totalTime, results));

        //Ghost
        if (kart)
        {
            //To create the raw ghost file
            if (kart.kartPhysics.m_recorder.isRecordingValid)
            {
                TrackBehaviour.instance.CommitKartStateRecord(kart, kart.kartPhysics.m_recorder);
            }

            // Each recorded frame counts as 20 ms here (×1000/50), so 3000 frames give 60000.
            // LeaveGame runs only when the results screen invokes the callback.
            ScreenResults.instance.SetupResults(kart.kartPhysics.m_recorder.GetTotalFrames() * 1000/50, delegate ()
            {
                LeaveGame();
            });
        }

        if (ScreenStory.SelectedLevelIndex == 0)
        {
            //Check if we are on the first level, then we close the tutorial
            ManagerTutorial.instance.CheckTutorialStep(TutorialSteps.StoryMap, true);
        }
    }

    internal void LeaveGame()
    {
        // After a 0.5 fade the callback disables the camera, destroys the parent GameObject of
        // each non-null kart and loads the scene at build index 2.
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

    /// <summary>
    /// Payload for the level-start event, built from mode, level and the player profile; a null
    /// stage NPC is reported as "None".
    /// </summary>
    private Dictionary<string, object> BuildLevelStartData(string mode = "", int level = 0, int place = 0, int playerTime = 0, List<RaceResults> raceResults = null)
    {
        Dictionary<string, object> information = new Dictionary<string, object>();

        information.Add("Mode", mode);
        information.Add("Level", level);

        information.Add("PlayerLevel", PlayerProfile.gameData.info.level);
        information.Add("LeagueLevel", PlayerProfile.gameData.info.league);

        string characterNoLevelTwoOnly = PlayerProfile.gameData.storyMode.GetStageNPC(ScreenStory.SelectedLevelIndex+1);

        information.Add("SpecialCharacter", characterNoLevelTwoOnly != null ? characterNoLevelTwoOnly : "None");
        information.Add("AIDifficulty", 2);

        return information;
    }

    /// <summary>
    /// Payload for the level-end event; here a null stage NPC becomes an empty string. Each key is
    /// added at most once, so Add never meets a duplicate.
    /// </summary>
    private Dictionary<string, object> BuildLevelEndData(string mode = "", int level = 0, int place = 0, int playerTime = 0, List<RaceResults> raceResults = null)
    {
        Dictionary<string, object> information = new Dictionary<string, object>();

        information.Add("Mode", mode);
        information.Add("Level", level);
        information.Add("Place", place);

        information.Add("PlayerLevel", PlayerProfile.gameData.info.level);
        information.Add("LeagueLevel", PlayerProfile.gameData.info.league);

        string characterNoLevelTwoOnly = PlayerProfile.gameData.storyMode.GetStageNPC(ScreenStory.SelectedLevelIndex + 1);
        information.Add("SpecialCharacter", characterNoLevelTwoOnly != null ? characterNoLevelTwoOnly : string.Empty);
        
        information.Add("AIDifficulty", 2 );

        information.Add("PlayerRaceTime", playerTime);

        // Only the first five results get keys, named by list position. Three results, for
        // example, give 1stPlaceTime, 2ndPlaceTime and 3rdPlacetime.
        if (raceResults != null)
        {
            int count = 0;
            foreach (RaceResults item in raceResults)
            {
                //Need to send all the other drivers' times to analytics
                //Because they can be chnaged all the time we need this information available as well.
                if (count == 0)
                    information.Add("1stPlaceTime", item.RaceTime);

                if (count == 1)
                    information.Add("2ndPlaceTime", item.RaceTime);

                if (count == 2)
                    information.Add("3rdPlacetime", item.RaceTime);

                if (count == 3)
                    information.Add("4thPlacetime", item.RaceTime);

                if (count == 4)
                    information.Add("5thPlacetime", item.RaceTime);

                count++;
            }
        }
        
        // Ensures the 2ndPlaceTime key is always present: with zero or one result it is sent as 0.
        if (!information.ContainsKey("2ndPlaceTime") )
             information.Add("2ndPlaceTime", 0);
        
        return information;
    }
}
