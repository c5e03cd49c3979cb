/*
 * Runs a race on a shared or cup track and reports it to analytics. When play starts it logs a
 * start event, using race-hub data when the track's cupId is 0 and cup data otherwise, and each
 * fixed step it refreshes placements. Ending the race schedules ShowResults, which saves the ghost
 * recording, opens the results screen and logs an end event. The results screen's callback fades
 * out, removes ghosts and karts, and loads another scene. Each Build method assembles a flat
 * key-value payload from the track entity, the player profile and, for end events, the race
 * outcome.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

class TimeTrialController : GameModeBase
{
    public string[] currentPlacesNames;
    protected override void OnStartPlaying()
    {
        base.OnStartPlaying();
        //Race Hub
        if (TrackBehaviour.instance.entity.cupId == 0)
        {
            // Reached only for cupId 0; every other value takes the cup branch.
            ManagerAnalytics.LogRaceHubLevelStarted(BuildRaceHubLevelStartData("RaceHub", TrackBehaviour.instance.entity));
        }
        else
        {
            ManagerAnalytics.LogCupLevelStarted(BuildCupLevelStartData("Cup", TrackBehaviour.instance.entity));
        }
    }

    void FixedUpdate()
    {
        // Refreshed every fixed step, even when the race is not in the Playing state.
        currentPlacesNames = PlacementsController.placements;
        if (GameModeBase.GameModeStatus == GameModeState.Playing)
        {
            PlacementsController.UpdateKartsPlaces(KartsPlaying);
        }
    }

    public override void EndRace(bool isPortal)
    {
        base.EndRace(isPortal);
        // Dropping any pending Invoke stops a second EndRace from scheduling ShowResults twice.
        CancelInvoke();
        Invoke(ShowResults, 5);
        ScreenManager.CloseScreen(typeof(ScreenRaceHUD));
    }

    internal void ShowResults()
    {
        KartBehaviour kart = KartBehaviour.instance;
        // Everything below, analytics included, is skipped when there is no player kart.
        if (kart)
        {
            //To create the raw ghost file
            if (kart.kartPhysics.m_recorder.isRecordingValid)
            {
                TrackBehaviour.instance.CommitKartStateRecord(kart, kart.kartPhysics.m_recorder);
            }

            // Each frame counts as 20 ms (×1000/50), so 2500 frames give 50000. The results screen
            // calls LeaveGame when it invokes this callback.
            ScreenResults.instance.SetupResults(kart.kartPhysics.m_recorder.GetTotalFrames() * 1000 / 50, delegate ()
            {
                LeaveGame();
            });

            // Place 3 and a time of 0 are used when the player's entity is missing. Otherwise the
            // time is frames × fixed step in seconds, truncated to an int when logged.
            int place = 3;
            float totalTime = 0;
            if (KartBehaviour.instance != null && KartBehaviour.instance.entity != null)
            {
                place = KartBehaviour.instance.entity.place;
                totalTime = kart.kartPhysics.m_recorder.GetTotalFrames() * Time.fixedDeltaTime;
            }

            List<RaceResults> results = ScreenResults.GetResults();

            //Race Hub
            if (TrackBehaviour.instance.entity.cupId == 0)
            {
                // The two branches differ in which payload builder runs and in the mode string
                // passed.
                ManagerAnalytics.LogRaceHubLevelEnded(BuildRaceHubLevelEndData("RaceHub", place, (int)totalTime, results, TrackBehaviour.instance.entity));
            }
            else
            {
                ManagerAnalytics.LogRaceHubLevelEnded(BuildCupLevelEndData("Cup", place, (int)totalTime, results, TrackBehaviour.instance.entity));
            }

        }

    }

    internal void LeaveGame()
    {
        // Fades out over 0.5, then tears down the race and loads the scene at build index 2 from
        // the fade callback.
        ScreenGameplayFade.instance.FadeOut(0.5f, delegate ()
        {
            StopTimeTrial();

            SceneManager.LoadScene(2);
        });
    }

    internal void StopTimeTrial()
    {
        OurAutoCam.Instance.gameObject.SetActive(false);

        // Ghost karts are removed through the track. The loop then destroys the parent GameObject
        // of each non-null racing kart, so each kart's whole hierarchy goes with it.
        TrackBehaviour.instance.DeleteGhostKarts();

        for (int i = 0; i < KartsPlaying.Length; i++)
        {
            if (KartsPlaying[i] != null)
            {
                GameObject.Destroy(KartsPlaying[i].transform.parent.gameObject);
            }
        }
    }

    /// <summary>
    /// Every key is written once with Add on a fresh dictionary. trackInfo must not be null, since
    /// its fields are read directly.
    /// </summary>
    private Dictionary<string, object> BuildRaceHubLevelStartData(string mode = "", TrackEntity trackInfo = null)
    {
        Dictionary<string, object> information = new Dictionary<string, object>();

        information.Add("Mode", mode);
        information.Add("TrackName", trackInfo.name);
        information.Add("TrackRating", trackInfo.GetRating());
        information.Add("TrackPlays", trackInfo.plays);
        information.Add("TrackMyPlays", trackInfo.yourPlays);
        information.Add("PlayerLevel", PlayerProfile.gameData.info.level);
        information.Add("PlayerLeague", PlayerProfile.gameData.info.league);
        return information;
    }

    private Dictionary<string, object> BuildCupLevelStartData(string mode = "", TrackEntity trackInfo = null)
    {

        Dictionary<string, object> information = new Dictionary<string, object>();

        // The cup is looked up in the season by the track's cupId; its theme and type are sent as
        // their ToString text.
        Cup cup = PlayerProfile.gameData.season.GetCupById(trackInfo.cupId);
        information.Add("Mode", mode);

        //Track info
        information.Add("TrackName", trackInfo.name);
        information.Add("TrackRating", trackInfo.GetRating());
        information.Add("TrackPlays", trackInfo.plays);
        information.Add("TrackMyPlays", trackInfo.yourPlays);

        //Player info
        information.Add("PlayerLevel", PlayerProfile.gameData.info.level);
        information.Add("PlayerLeague", PlayerProfile.gameData.info.league);

        //Cup info
        information.Add("CupTheme", cup.theme.ToString());
        information.Add("CupType", cup.type.ToString());
        information.Add("CupId", trackInfo.cupId);
        information.Add("TrackCupMyPlace", trackInfo.cupPlace);
        information.Add("TrackCupNPlayers", trackInfo.cupPlayers);
        return information;
    }

    private Dictionary<string, object> BuildRaceHubLevelEndData(string mode = "", int place = 0, int playerTime = 0, List<RaceResults> raceResults = null, TrackEntity trackInfo = null)
    {
        Dictionary<string, object> information = new Dictionary<string, object>();

        information.Add("Mode", mode);

        //Track info
        information.Add("TrackName", trackInfo.name);
        information.Add("TrackRating", trackInfo.GetRating());
        information.Add("TrackPlays", trackInfo.plays);
        information.Add("TrackMyPlays", trackInfo.yourPlays);

        //Player info
        information.Add("PlayerLevel", PlayerProfile.gameData.info.level);
        information.Add("PlayerLeague", PlayerProfile.gameData.info.league);

        information.Add("Place", place);

        information.Add("PlayerRaceTime", playerTime);

        // Only the first five results are keyed by position, and later entries are counted but not
        // sent. No placeholder is added when there are fewer than two.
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
        return information;
    }

    /// <summary>
    /// Same fields as the race-hub end payload, plus the cup id, theme and type and the track's
    /// cupPlace and cupPlayers values.
    /// </summary>
    private Dictionary<string, object> BuildCupLevelEndData(string mode = "", int place = 0, int playerTime = 0, List<RaceResults> raceResults = null, TrackEntity trackInfo = null)
    {
        Dictionary<string, object> information = new Dictionary<string, object>();
        Cup cup = PlayerProfile.gameData.season.GetCupById(trackInfo.cupId);
        information.Add("Mode", mode);

        //Track info
        information.Add("TrackName", trackInfo.name);
        information.Add("TrackRating", trackInfo.GetRating());
        information.Add("TrackPlays", trackInfo.plays);
        information.Add("TrackMyPlays", trackInfo.yourPlays);

        //Player info
        information.Add("PlayerLevel", PlayerProfile.gameData.info.level);
        information.Add("PlayerLeague", PlayerProfile.gameData.info.league);

        information.Add("Place", place);

        information.Add("PlayerRaceTime", playerTime);


        information.Add("CupId", trackInfo.cupId);
        information.Add("CupTheme", cup.theme.ToString());
        information.Add("CupType", cup.type.ToString());
        information.Add("TrackCupMyPlace", trackInfo.cupPlace);
        information.Add("TrackCupNPlayers", trackInfo.cupPlayers);

        // With null results no place-time keys are sent at all.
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
        
        return information;
    }
}
