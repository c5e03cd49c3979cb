/*
 * Race hub screen built on ScreenRaceHUBBase. InitScreen registers three track tabs with the hub
 * system. ScreenEnable shows locked or unlocked content based on tutorial progress and requests
 * tracks only when the hub is already unlocked and was not just unlocked. The unlock button does
 * that first load instead. Every handler ignores input while the window is not interactable.
 */
using System.Collections.Generic;

public class ScreenRaceHUB : ScreenRaceHUBBase
{

    public override void InitScreen()
    {
        base.InitScreen();

        instance = this;
        
        // Tab ids 1, 2 and 5 are the values passed to OnPressTabHUBFilter when a tab is pressed.
        var tabs = new List<TabFilter>
        {
            new TabFilter(Localization.Get("RaceHub_NewTracks"), 1, OnPressTabHUBFilter),
            new TabFilter(Localization.Get("RaceHub_FeaturedTracks"), 2, OnPressTabHUBFilter),
            new TabFilter(Localization.Get("RaceHub_TrendingTracks"), 5, OnPressTabHUBFilter),
        };

        m_hubSystem.Init(tabs);
    }

    internal static ScreenRaceHUB instance { get; private set; }

    protected override void OnEnable()
    {
        base.OnEnable();

        ScreenBackground.instance.SetupScreen(FlagTransition.BackgroundColors.Green);
        ScreenTopBar.instance.SetupTopBar(TopBarMode.AllButtons, TopBarState.HUB, true);
        ScreenTopBar.instance.EnableButtonHome(false);

        ScreenGameModeBar.instance.SetupGameModeBar();
    }

    internal override void ScreenEnable()
    {
        var unlocked = ManagerTutorial.instance.IsUnlockUIUnlocked(UnlockUI.ScreenRaceHUB);
        var unlockedNow = ManagerTutorial.instance.IsUnlockUINew(UnlockUI.ScreenRaceHUB);
        SetupLockContent(unlocked, unlockedNow, ManagerTutorial.instance.GetRaceHUBUnlockLevel());

        // A hub unlocked just now keeps its locked content, and loads no tracks, until the player
        // presses the unlock button.
        if (unlocked && !unlockedNow)
        {
            CreateTracks(TabTrackFilter.Daily);
        }

        base.ScreenEnable();
    }

    public void SetupRaceHUB()
    {
        ScreenManager.NextScreen(typeof(ScreenRaceHUB));
    }

    public override void CreateTracks(TabTrackFilter filter)
    {
        // Tracks are requested from the server for the given filter, most recent first; tapping
        // one calls OnPressTrackSelector.
        m_hubSystem.GetTracksFromServer(filter, ManagerNetwork.TracksOrder.MostRecent, string.Empty, OnPressTrackSelector);
    }

    #region Events

    public override void OnPressTabHUBFilter(int filterId)
    {
        if (!instance.m_uiWindow.IsInteractable) return;

        base.OnPressTabHUBFilter(filterId);
    }

    public override void OnPressTrackSelector(TrackEntity entity)
    {
        if (!instance.m_uiWindow.IsInteractable) return;

        base.OnPressTrackSelector(entity);
    }

    /// <summary>
    /// Swaps the locked panel for the unlocked one, loads the Daily tracks, records the unlock with
    /// the tutorial manager and refreshes the game mode bar buttons.
    /// </summary>
    public override void OnPressButtonUnlockMode()
    {
        if (!instance.m_uiWindow.IsInteractable) return;

        NGUITools.SetActive(m_lockedContainer.gameObject, false);
        NGUITools.SetActive(m_unlockedContainer.gameObject, true);

        CreateTracks(TabTrackFilter.Daily);

        ManagerTutorial.instance.CheckUnlockUI(UnlockUI.ScreenRaceHUB, false);

        ScreenGameModeBar.instance.UpdateButtons();
    }

    public override void OnPressButtonBack()
    {
        if (!instance.m_uiWindow.IsInteractable) return;

        base.OnPressButtonBack();
    }

    public void OnPressButtonPublish()
    {
        if (!instance.m_uiWindow.IsInteractable) return;

        ScreenMyTrackSelector.instance.SetupMyTrackSelector();
    }

    #endregion
}
