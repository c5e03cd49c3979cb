/*
 * Shows the details panel for one story stage: its title, earned stars, reward icons and the
 * portrait of the stage's NPC cut from a sprite sheet. It also starts loading the track data from
 * the server. The m_dataLoaded flag links the load callback, Update and OnPressPlayTrack: the play
 * button stays hidden, and presses are ignored, until the data has arrived. Playing checks lives
 * and full chest slots, then fetches AI race results before creating a story mode or boss mode,
 * and only after that takes a life.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScreenStoryTrackDetails : TrackDetailsBase
{
    public Transform m_starsContainer;
    public Transform[] m_stars;

    [Header("Rewards")]
    public UIGrid m_grid;
    public Transform m_rewardsContainer;
    public UITexture m_iconTexture;
    public Transform m_chestIconReward;
    public Transform m_chestTypeIconReward;
    public Transform m_xpIconReward;

    internal static ScreenStoryTrackDetails instance
    {
        get;
        private set;
    }

    public override void InitScreen()
    {
        instance = this;
    }

    public override void SetupTrackDetails(TrackEntity track)
    {
        base.SetupTrackDetails(track);

        // On stage 0, while the StoryMap tutorial step is unchecked, the highlight is hidden as
        // the panel opens. CloseDetails shows it again.
        if (ScreenStory.SelectedLevelIndex == 0 && !ManagerTutorial.instance.IsTutorialStepChecked(TutorialSteps.StoryMap))
        {
            ManagerTutorial.instance.HideHighlight();
        }

        // The skin index starts at 0 and is padded to two digits, so skin 0 uses the key
        // "General_Name_World01". The stage number below works the same way, so index 0 shows
        // "01".
        m_trackTitle.text = "[b]" + Localization.Get("General_Name_World" + (ManagerTrack.m_lastSelectedTrack.skin + 1).ToString("D2"));
        m_trackWorld.text = "[b]" + Localization.Get("General_Stage") + " " + (ScreenStory.SelectedLevelIndex + 1).ToString("D2");

        var level = PlayerProfile.gameData.storyMode.GetLevel(track.id);
        for (int starIndex = 0; starIndex < m_stars.Length; ++starIndex)
        {
            // Star i is lit only when i is less than the earned stars, so 2 stars lights the first
            // two. A stage never played has a null level and shows no stars.
            NGUITools.SetActive(m_stars[starIndex].gameObject, level != null && starIndex < level.stars);
        }

        // The XP reward icon shows until the stage has 3 stars.
        NGUITools.SetActive(m_xpIconReward.gameObject, (level == null || level.stars < 3));

        var chestTypeName = PlayerProfile.gameData.storyMode.GetStageNPC(ScreenStory.SelectedLevelIndex + 1);
        NGUITools.SetActive(m_chestTypeIconReward.gameObject, (chestTypeName != null && chestTypeName.Length > 0));
        if (chestTypeName != null && chestTypeName.Length > 0)
        {
            int npcTotalOnRow = 8;
            float uvSize = 1.0f / (float)npcTotalOnRow;
            // The NPC name is parsed into KartName, and that enum value is used as the cell index
            // in a sheet 8 cells wide.
            int npcIndex = (int)System.Enum.Parse(typeof(KartName), chestTypeName);

            // Index 10 gives column 2 and row 1 (integer division), so with a cell size of 0.125
            // the rect starts at x 0.25. Its y is 1 - (1 + 1) * 0.125 = 0.75, because the rows are
            // counted down from the top of the texture.
            m_iconTexture.uvRect = new Rect(
                (npcIndex % npcTotalOnRow) * uvSize,
                1.0f - ((Mathf.Floor(npcIndex / npcTotalOnRow) + 1.0f) * uvSize),
                uvSize, uvSize);
        }

        m_grid.Reposition();

        // Both values are reset before the request, so Update keeps the play button hidden until
        // the success callback sets m_dataLoaded.
        ScreenRaceHUD.m_recordTime = -1;
        m_dataLoaded = false;

        ManagerNetwork.instance.GetTrackData(track.id,
            (int tId, string tData) =>
            {
                m_dataLoaded = true;
            },
            (string error) =>
            {
                // When the load fails, closing the dialog closes the panel through CloseDetails.
                DialogGeneric.SetupDialogGenericStatic(DialogType.Information,
                    string.Empty,
                    "Conection Error! " + g_Misc.GetLastErrorMsg(),
                    (bool op) => CloseDetails());
            });
    }

    internal override void ScreenDisable()
    {
        base.ScreenDisable();
    }

    protected override void Update()
    {
        base.Update();
        // Keeps the play button and the loading indicator opposite to each other. Play shows only
        // when the data is loaded and no screenshot is pending. Otherwise the loading indicator
        // shows.
        if (!m_buttonPlay.gameObject.activeSelf && !m_getScreenshot && m_dataLoaded)
        {
            NGUITools.SetActive(m_buttonPlay.gameObject, true);
            NGUITools.SetActive(m_loading.gameObject, false);
        }
        else if (m_buttonPlay.gameObject.activeSelf)
        {
            if (m_getScreenshot || !m_dataLoaded)
            {
                NGUITools.SetActive(m_buttonPlay.gameObject, false);
                NGUITools.SetActive(m_loading.gameObject, true);
            }
        }
    }

    private void PlayTrack()
    {
        ScreenLoadingModal.instance.SetupScreenLoadingModal(0.5f);
        ManagerNetwork.instance.RetrieveRaceResults(0, m_trackSelected.id, RetrieveRaceResultsMode.AIData,
            (List<RaceResults> results, string payload) =>
            {
                // add ai payload
                PlayerProfile.gameData.lastPayload = payload;
                ScreenResults.SetupResults(results);

                ScreenLoadingModal.instance.HideLoadingModal();
                ManagerMusic.m_songType = SongType.None;

                // A non-empty boss name picks boss mode.
                if (ScreenStory.SelectedLevelBoss != string.Empty)
                    GameModeFactory.CreateStoryBossMode(m_trackSelected, results);
                else
                    GameModeFactory.CreateStoryMode(m_trackSelected, results);

                ScreenLoadingModal.instance.SetupScreenLoadingModal(3, m_texture.mainTexture);
                ScreenBackground.instance.SetupScreen(FlagTransition.BackgroundColors.Purple);
                // A life is used only after the results have been fetched and the mode created. A
                // network error costs nothing.
                PlayerProfile.gameData.storyMode.ConsumeLives();
            },
            (string error) =>
            {
                ScreenLoadingModal.instance.HideLoadingModal();
                DialogGeneric.SetupDialogGenericStatic(DialogType.Information,
                    string.Empty,
                    "Conection Error! " + g_Misc.GetLastErrorMsg(),
                    (bool op) =>
                    {
                    });
            });
    }


    public override void OnPressPlayTrack()
    {
        if (!instance.m_uiWindow.IsInteractable)
            return;

        if (!m_dataLoaded)
            return;

        // check out of lives
        if (PlayerProfile.gameData.storyMode.livesCount <= 0)
        {
            ManagerAnalytics.LogOutOfLivesScreenDisplayed();
            UIStoryContainer.RefillStoryLives();
            return;
        }

        // A boss stage the player has never played skips the full-slots warning. On a replayed
        // boss stage, the warning still applies.
        bool isBossLevel = ScreenStory.SelectedLevelBoss != string.Empty && !(m_trackSelected.yourPlays > 0);
        if (PlayerProfile.gameData.slots.IsSlotsFull() && !isBossLevel)
        {
            ScreenDialogFullSlots.instance.SetupDialogFullSlots(
                (bool op) =>
                {
                    // Confirming the dialog sends the player to the chests screen. Declining plays
                    // the track anyway.
                    if (op)
                    {
                        ManagerTrack.m_lastSelectedTrack = null;
                        ScreenManager.CloseScreen(typeof(ScreenStoryTrackDetails), true);
                        ScreenManager.NextScreen(typeof(ScreenMyChests));
                    }
                    else
                    {
                        PlayTrack();
                    }
                });
        }
        else
        {
            PlayTrack();
        }
    }

    public override void OnPressButtonClose()
    {
        if (!instance.m_uiWindow.IsInteractable)
            return;

        CloseDetails();
    }

    /// <summary>
    /// Also reached from the failure dialog in SetupTrackDetails. It restores the tutorial
    /// highlight on stage 0 and clears the selected track before closing.
    /// </summary>
    void CloseDetails()
    {
        if (ScreenStory.SelectedLevelIndex == 0 && !ManagerTutorial.instance.IsTutorialStepChecked(TutorialSteps.StoryMap))
        {
            ManagerTutorial.instance.ShowTutorialHighlight();
        }

        ManagerTrack.m_lastSelectedTrack = null;
        ScreenManager.CloseScreen(typeof(ScreenStoryTrackDetails), true);
    }
}
