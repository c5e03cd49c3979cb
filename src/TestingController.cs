/*
 * Runs a test drive of a track from the editor. Starting the mode loads the track. If startRacing
 * is set the test begins at once; otherwise OnTrackIsLoaded enters the builder. TryStartTesting
 * only raises a flag, and FixedUpdate starts the run once TrackLoader reports the track loaded.
 * Ending the race schedules LeaveGame, which fades out and calls StopTesting to save the ghost,
 * remove the karts and return to building.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


class TestingController : GameModeBase
{
    /// <summary>
    /// Set by TryStartTesting and cleared by StartTesting before anything else, so the run starts
    /// on the first fixed step after loading, and only once.
    /// </summary>
    private bool isWaitingToStartTest;

    public TestingController()
    {
        ManagerMusic.m_songType = SongType.None;
    }

    internal bool startRacing { get; set; }

    public string[] currentPlacesNames;
    void FixedUpdate()
    {
        if (isWaitingToStartTest && TrackLoader.IsLoaded)
            StartTesting();

        if (GameModeBase.GameModeStatus == GameModeState.Playing)
        {
            PlacementsController.UpdateKartsPlaces(KartsPlaying);
            currentPlacesNames = PlacementsController.placements;
        }
    }

    protected override void OnStartGameMode()
    {
        Track = TrackBehaviour.instance;
        // On a failed load the error handler runs and the rest of this method is skipped.
        if (!TrackLoader.LoadTrack())
        {
            OnTrackLoadError();
            return;
        }

        if (OurAutoCam.Instance)
            OurAutoCam.Instance.gameObject.SetActive(false);

        if (startRacing)
        {
            TryStartTesting();
        }
    }
    
    protected override void OnTrackIsLoaded()
    {
        // With startRacing set the builder is not started here; StopTesting starts it instead.
        if (startRacing)
            return;

        Track.SetTrack();
        TrackBuilderBehaviour.Instance.StartBuilder();

        GameModeBase.GameModeStatus = GameModeState.Building;
    }
    
    
    internal void TryStartTesting()
    {
        ScreenManager.CloseScreen(typeof(ScreenCommonEditor));

        if (TrackLoader.NeedToReloadProps)
        {
            ScreenLoadingModal.instance.SetupScreenLoadingModal(0.5f);
        }

        isWaitingToStartTest = true;
    }

    private void StartTesting()
    {
        isWaitingToStartTest = false;

        TrackBuilderBehaviour.Instance.StartTest();
        Track.SetTrack();

        ScreenLoadingModal.instance.HideLoadingModal();
        ScreenManager.NextScreen(typeof(ScreenRaceHUD));
        OurAutoCam.Instance.gameObject.SetActive(true);

        SpawnKarts();

        OnStartStarting();
    }

    internal void StopTesting()
    {
        if (startRacing)
            TrackBuilderBehaviour.Instance.StartBuilder();

        GameModeBase.GameModeStatus = GameModeState.Building;

        TrackBuilderBehaviour.Instance.StopTest();
        ScreenGameplayFade.instance.FadeIn(0.0f);

        OurAutoCam.Instance.gameObject.SetActive(false);
        ManagerMusic.m_songType = SongType.None;

        //To create the raw ghost file
        KartBehaviour kart = KartBehaviour.instance;
        // Here the recording is saved only when the kart's lap count is past LapsTotal and the
        // recorder marks it valid.
        if (kart && kart.entity.lap > LapsTotal && kart.kartPhysics.m_recorder.isRecordingValid)
        {
            TrackBehaviour.instance.CommitKartStateRecord(kart, kart.kartPhysics.m_recorder);
        }

        TrackBehaviour.instance.DeleteGhostKarts();
        TrackBehaviour.instance.DisablePortals();

            for (int i = 0; i < KartsPlaying.Length; i++)
        {
            if (KartsPlaying[i] != null)
            {
                GameObject.Destroy(KartsPlaying[i].transform.parent.gameObject);
            }
        }

        // Checked before startRacing is reset below, so the editor screen reopens only when
        // startRacing was false for this run.
        if (!startRacing)
        {
            ScreenCommonEditor.instance.ReopenEditorScreen();
        }

        startRacing = false;
    }

    public override void EndRace(bool isPortal)
    {
        base.EndRace(isPortal);
        CancelInvoke();

        // Marks the game over at once, then leaves after 2.5.
        GameModeBase.GameModeStatus = GameModeState.Over;

        Invoke(LeaveGame, 2.5f);
        ScreenManager.CloseScreen(typeof(ScreenRaceHUD));
    }

    internal void LeaveGame()
    {
        //To create the raw ghost file
        KartBehaviour kart = KartBehaviour.instance;
        if (kart && kart.kartPhysics.m_recorder.isRecordingValid)
        {
            TrackBehaviour.instance.CommitKartStateRecord(kart, kart.kartPhysics.m_recorder);
        }

        ScreenGameplayFade.instance.FadeOut(0.5f, delegate ()
        {
            StopTesting();

            // Keeps the lowest time in milliseconds: 83.456 s gives 83456, which replaces a stored
            // 90000 but not 80000.
            int timeTrialMillisec = (int)(KartBehaviour.instance.kartPhysics.m_recorder.GetTotalTime() * 1000f);
            if (timeTrialMillisec < ScreenRaceHUD.m_recordTime)
            {
                ScreenRaceHUD.m_recordTime = timeTrialMillisec;
            }
        }, true);
    }

    internal override void RegisterNewKart(KartBehaviour kart)
    {
        base.RegisterNewKart(kart);
    }

}
