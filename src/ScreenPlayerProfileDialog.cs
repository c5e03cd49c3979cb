using UnityEngine;
using System.Collections.Generic;

public class ScreenPlayerProfileDialog : ScreenBase
{
    #region VARS    
    [Header("Elements:", order = 1)]
    public TrackHUBSystem m_hubSystem;

    /// <summary>
    /// The tab system to filter the trophies display;
    /// </summary>
    public TabSystem m_tabSystem;

    /// <summary>
    /// Container of the profile
    /// </summary>
    [Header("Profile:", order = 1)]
    public Transform m_profileContainer;
    
    /// <summary>
    /// Container to the track HUB
    /// </summary>
    [Header("Tracks:", order = 1)]
    public Transform m_tracksContainer;

    /// <summary>
    /// Container om achievements
    /// </summary>
    [Header("Achievements:", order = 1)]
    public Transform m_achievementsContainer;

    /// <summary>
    /// Achievements scroll
    /// </summary>
    public EndlessScrollView m_achievementsScroll;

    /// <summary>
    /// Achievements grid
    /// </summary>
    public UIGrid m_achievementsGrid;

    /// <summary>
    /// Container of cars
    /// </summary>
    [Header("Cars:", order = 1)]
    public Transform m_carsContainer;

    /// <summary>
    /// Reference to the car viewer for this profile
    /// </summary>
    public UICarViewer m_carViewer;

    /// <summary>
    /// Container of Trophies
    /// </summary>
    [Header("Trophies:", order = 1)]
    public Transform m_trophiesContainer;

    /// <summary>
    /// Container to show when the player has no cups
    /// </summary>
    public Transform m_containerNoCups;

    /// <summary>
    /// The endless coast
    /// </summary>
    public EndlessScrollView m_endlessCoats;

    /// <summary>
    /// The scroll for cup panel in the track details
    /// </summary>
    public UIScrollView m_scrollCoats;

    /// <summary>
    /// The grid for the endless coasts.
    /// </summary>
    public UIGrid m_gridCoats;

    /// <summary>
    /// The start pos for the coat list.
    /// </summary>
    Vector3 m_coatsStartPos;

    /// <summary>
    /// target pos for the coat list.
    /// </summary>
    Vector3 m_coatsTgtPos;
    
    Achievement[] m_achievements;
    #endregion

    #region SINGLETON
    internal static ScreenPlayerProfileDialog instance
    {
        get;
        private set;
    }
    #endregion

    #region CALLS
    public override void InitScreen()
    {
        instance = this;

        //setup tabs
        List<TabFilter> list = new List<TabFilter>()
        {
            new TabFilter(Localization.Get("Profile_Tab_Achievements"), (int)TabProfileFilter.Achievements, OnPressTabFilter),
            new TabFilter(Localization.Get("Profile_Tab_Trophies"), (int)TabProfileFilter.Trophies, OnPressTabFilter),
            new TabFilter(Localization.Get("Profile_Tab_Cars"), (int)TabProfileFilter.Cars, OnPressTabFilter)
        };

        m_tabSystem.SetupTabSystem(list);

        //temp achievement list data
        int count = Random.Range(80, 150);
        m_achievements = new Achievement[count];
        for(int i = 0; i < count; i++)
        {
            //0 - locked, 1 - unlocked, 2 - collected
            m_achievements[i] = new Achievement(i, Random.Range(0, 3), "Achievement " + (i + 1));
        }

        m_carViewer.Init();

        m_blockerWidget.onButtonClick += OnPressClose;
    }

    public void SetupPlayerProfile()
    {
        //por default, abre aba Achievements
        ChangeContent(TabProfileFilter.Achievements);

        ScreenManager.OpenScreen(typeof(ScreenPlayerProfileDialog), false);
    }

    public void SetupPlayerProfile(PlayerInfo info)
    {
    }

    internal override void ScreenEnable()
    {
        base.ScreenEnable();
    }

    #endregion

    #region SETUP
    /// <summary>
    /// Analyzes the tab pressed and sets the filter state for the tab container
    /// </summary>
    private void ChangeContent(TabProfileFilter filter)
    {
        switch (filter)
        {
            case TabProfileFilter.Profile:
                SetupProfile();
                break;
            case TabProfileFilter.Achievements:
                SetupAchievements();
                break;
            case TabProfileFilter.Trophies:
                SetupTrophies();
                break;
            case TabProfileFilter.Cars:
                SetupCars();
                break;
            case TabProfileFilter.Tracks:
                SetupTracks();
                break;
        }

        NGUITools.SetActive(m_profileContainer.gameObject, (filter == TabProfileFilter.Profile));
        NGUITools.SetActive(m_achievementsContainer.gameObject, (filter == TabProfileFilter.Achievements));
        NGUITools.SetActive(m_trophiesContainer.gameObject, (filter == TabProfileFilter.Trophies));
        NGUITools.SetActive(m_carsContainer.gameObject, (filter == TabProfileFilter.Cars)); 
        NGUITools.SetActive(m_tracksContainer.gameObject, (filter == TabProfileFilter.Tracks));

        m_tabSystem.SetupTab((int)filter);
    }
    /// <summary>
    /// Profile Card
    /// </summary>
    void SetupProfile()
    {
    }

    /// <summary>
    /// Achievements list
    /// </summary>
    void SetupAchievements()
    {
        if (m_achievementsScroll.m_itemDatas.Count > 0) return;

        // Build scroll
        m_achievementsScroll.BuildScroll(m_achievements.Length);

        //enviar os dados para o scroll view
        for (int i = 0; i < m_achievements.Length; i++)
            m_achievementsScroll.m_itemDatas.Add(m_achievements[i]);

        m_achievementsScroll.RefreshLoopScrollView();        
    }

    /// <summary>
    /// Trophies view
    /// </summary>
    void SetupTrophies()
    {
        int trophieCount = PlayerProfile.gameData.trophyRoom.trophies.Count;

        NGUITools.SetActive(m_containerNoCups.gameObject, (trophieCount == 0));

        // Build scroll
        m_endlessCoats.BuildScroll(trophieCount);

        //enviar os dados para o scroll view
        for (int i = 0; i < trophieCount; i++)
        {
            TrophyData trophieData = new TrophyData(PlayerProfile.gameData.trophyRoom.trophies[i], null, null);
                      
            m_endlessCoats.m_itemDatas.Add(trophieData);
        }

        m_endlessCoats.RefreshLoopScrollView();
    }

    /// <summary>
    /// Cars view
    /// </summary>
    void SetupCars()
    {
        m_carViewer.SetupCarViewer();
    }

    /// <summary>
    /// Track hub
    /// </summary>
    void SetupTracks()
    {
        List<TrackEntity> list = new List<TrackEntity>();

        //getting the 'NEW' first
        list.AddRange(StorageManager.FindTracksByStatus((int)TabTrackFilter.New));

        //getting the 'Finished' second
        list.AddRange(StorageManager.FindTracksByStatus((int)TabTrackFilter.Finished));

        m_hubSystem.SetupTrackHUBLocal(list, TabTrackFilter.Private, OnPressTrackSelector);

        //create track is not avaiable for this
        NGUITools.SetActive(m_hubSystem.m_createTrackButton.gameObject, false);
    }
    #endregion

    #region ACTIONS
    /// <summary>
    /// the selector for the button into the track
    /// </summary>
    void OnPressTrackSelector(TrackEntity entity)
    {
        if (!instance.m_uiWindow.IsInteractable) return;

        //stores the selected track for future uses
        ManagerTrack.m_lastSelectedTrack = entity;

        //call track details
        ScreenManager.OpenScreen(typeof(ScreenHUBTrackDetails), true);
    }

    /// <summary>
    /// On selected the options to list records
    /// </summary>
    void OnPressTabFilter(int tabId)
    {
        if (!instance.m_uiWindow.IsInteractable) return;

        //changes the container based on the selected option
        ChangeContent((TabProfileFilter)tabId);
    }
    #endregion

    #region BUTTONS
    public void OnPressClose()
    {
        if (!m_uiWindow.IsInteractable) return;

        ScreenManager.CloseScreen(typeof(ScreenPlayerProfileDialog), false);
    }
    #endregion
}
