/*
 * Shows a browsable list of tracks in an endless scroll view. The tracks come from a local list,
 * from story tracks, or page by page from the server. GetTracksFromServer with addTracks false
 * requests page 1. Its callback sets the total, the page count and the tracks left, then builds
 * the scroll through SetupTrackHUBServer or SetupStoryTracks. When the scroll nears its end,
 * OnNearEndCallback requests the next page with addTracks true: AddTracksToLoad appends empty
 * placeholder entries and fills them when that page arrives. The sort and search handlers store
 * m_curOrder and m_curTextSearch, which every later page request reuses.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gets hasError false with an empty string when the first-page request succeeds, and true with the
/// error text when it fails.
/// </summary>
public delegate void OnFinishedFirstCall(bool hasError, string error);

public class TrackHUBSystem : MonoBehaviour {
    [Header("Elements:")]
    public TabSystem m_tabSystem;
    public UIGrid m_grid;
    public UIScrollView m_scrollview;
    public UIWidget m_tableScaleHelper;
    public ButtonBase m_createTrackButton;

    public Transform m_sortButtonsContainer;
    public ButtonSortTrack[] m_sortButtons;

    public Transform m_textFieldContainer;
    public UILabel m_sortLabel;
    public UIInput m_inputTrackName;

    public EndlessScrollView m_endlessScrollview;
    public Transform m_loadingContainer;

    /// <summary>
    /// Tracks per page: 14 for server tabs. For Story, GetTracksFromServer resets it to the last
    /// story level number plus one, so every story track fits on one page.
    /// </summary>
    internal int TOTAL_TRACKS_PAGE = 14;
    /// <summary>
    /// LateUpdate counts this down once per frame and disables the table scale helper once it drops
    /// below zero; Init resets it to 5.
    /// </summary>
    int m_adjustScaleFrame = 5;
    Vector3 m_scrollStartPos;

    /// <summary>
    /// Used only when there is no tab system; with one, the current tab id takes its place in every
    /// request.
    /// </summary>
    TabTrackFilter m_curFilter = TabTrackFilter.Null;
    string m_curTextSearch = string.Empty;

    internal int m_curPage;
    internal int m_totalPages = 1;
    internal int m_totalTracks = 1;
    /// <summary>
    /// Server tracks not yet requested. AddTracksToLoad subtracts a page's count before its
    /// request, and a failed request adds it back.
    /// </summary>
    internal int m_tracksLeft;

    OnPressNextButton m_onNextPage;
    OnPressPrevButton m_onPrevPage;
    OnPressTrack m_onPressTrack;

    /// <summary>
    /// Registers OnNearEndCallback with the endless scroll. It must run before any paging, since
    /// that callback drives every next-page request. It also stores the scroll start position that
    /// ResetGridScroll restores.
    /// </summary>
    public void Init(TabTrackFilter filter) {
        m_scrollStartPos = m_scrollview.transform.localPosition;
        m_adjustScaleFrame = 5;
        m_endlessScrollview.InitEndlessScroll(OnNearEndCallback);
        m_curFilter = filter;
    }

    public void Init(List<TabFilter> tabs) {
        Init(TabTrackFilter.Null);
        if (m_tabSystem != null) {
            m_tabSystem.SetupTabSystem(tabs);
        }
    }

    /// <summary>
    /// Shows a local list without sorting or search. Entries are added from the last track to the
    /// first, so tracks A, B, C appear as C, B, A, all tagged as page 1.
    /// </summary>
    public void SetupTrackHUBLocal(List<TrackEntity> tracks, TabTrackFilter tabFilter, OnPressTrack callback = null) {
        NGUITools.SetActive(m_loadingContainer.gameObject, false);
        NGUITools.SetActive(m_sortButtonsContainer.gameObject, false);
        NGUITools.SetActive(m_textFieldContainer.gameObject, false);
        NGUITools.SetActive(m_createTrackButton.gameObject, true);

        if (m_tabSystem != null) {
            m_tabSystem.SetupTab((int)tabFilter);
        }

        m_endlessScrollview.BuildScroll(tracks.Count);
        for (int i = tracks.Count - 1; i >= 0; i--) {
            TrackHUBData tData = new TrackHUBData(tracks[i], 1, tabFilter, callback);
            m_endlessScrollview.m_itemDatas.Add(tData);
        }
        m_endlessScrollview.RefreshLoopScrollView();
    }

    public void SetupTrackHUBServer(List<TrackEntity> tracks, int pageNum, TabTrackFilter tabFilter, OnPressTrack callbackTrack) {
        m_onPressTrack = callbackTrack;

        // Only the first page rebuilds the scroll, sized to m_totalTracks. That value must already
        // hold the server total, which the first-page callback in GetTracksFromServer sets before
        // calling here.
        if (pageNum == 1) {
            m_endlessScrollview.BuildScroll(m_totalTracks);
        }

        if (m_tabSystem != null) {
            // Moving to a different tab clears the search text, so the old query is not carried
            // into the new tab's later requests.
            if (m_tabSystem.m_curTabId != (int)tabFilter) {
                OnPressClearText();
            }

            m_tabSystem.SetupTab((int)tabFilter);
        }

        for (int i = 0; i < tracks.Count; i++) {
            TrackHUBData tData = new TrackHUBData(tracks[i], pageNum, tabFilter, callbackTrack);
            m_endlessScrollview.m_itemDatas.Add(tData);
        }
        m_endlessScrollview.RefreshLoopScrollView();
    }

    public void SetupStoryTracks(List<TrackEntity> tracks, bool populateList, OnPressTrack callbackTrack) {
        m_onPressTrack = callbackTrack;

        // Each story entry keeps its list index i. When populateList is true, the track is also
        // appended to ScreenStory.m_storyTracks.
        m_endlessScrollview.BuildScroll(tracks.Count);
        for (int i = 0; i < tracks.Count; ++i) {
            TrackStoryData tData = new TrackStoryData(i < tracks.Count ? tracks[i] : null, i, 1, callbackTrack);
            m_endlessScrollview.m_itemDatas.Add(tData);

            if (populateList && i < tracks.Count) {
                ScreenStory.m_storyTracks.Add(tracks[i]);
            }
        }
        m_endlessScrollview.RefreshLoopScrollView();
    }

    /// <summary>
    /// Published, Favorite and Private all map to MyTracks. Any value not listed, such as Null,
    /// falls back to DailyTracks.
    /// </summary>
    ManagerNetwork.TracksFilter ConvertTracksFilter(TabTrackFilter tabFilter) {
        switch (tabFilter) {
            case TabTrackFilter.Published:
                return ManagerNetwork.TracksFilter.MyTracks;
            case TabTrackFilter.Daily:
                return ManagerNetwork.TracksFilter.DailyTracks;
            case TabTrackFilter.Featured:
                return ManagerNetwork.TracksFilter.FeaturedTracks;
            case TabTrackFilter.Story:
                return ManagerNetwork.TracksFilter.StoryMode;
            case TabTrackFilter.Favorite:
                return ManagerNetwork.TracksFilter.MyTracks;
            case TabTrackFilter.Trending:
                return ManagerNetwork.TracksFilter.TrendingTracks;
            case TabTrackFilter.Private:
                return ManagerNetwork.TracksFilter.MyTracks;
        }
        return ManagerNetwork.TracksFilter.DailyTracks;
    }

    /// <summary>
    /// Advances m_curPage and lowers m_tracksLeft before any reply arrives. It then appends
    /// numTracks placeholders with a null track, tagged with the new page, so the scroll can show
    /// them at once.
    /// </summary>
    void AddTracksToLoad(int numTracks, TabTrackFilter tabFilter, OnPressTrack callbackTrack) {
        ManagerNetwork.TracksFilter filter = ConvertTracksFilter(tabFilter);
        m_curPage++;
        m_tracksLeft -= numTracks;
        if (tabFilter == TabTrackFilter.Story) {
            for (int i = 0; i < numTracks; i++) {
                TrackStoryData tData = new TrackStoryData(null, i, m_curPage, callbackTrack);
                m_endlessScrollview.m_itemDatas.Add(tData);
            }
        }
        else {
            for (int i = 0; i < numTracks; i++) {
                TrackHUBData tData = new TrackHUBData(null, m_curPage, tabFilter, callbackTrack);
                m_endlessScrollview.m_itemDatas.Add(tData);
            }
        }
        m_endlessScrollview.RefreshLoopScrollView();

        // STORY MODE = INTERNAL TRACKS
        if (m_curFilter == TabTrackFilter.Story) {
            return;
        }

        ManagerNetwork.instance.ListTracks(
            filter,
            m_curOrder,
            m_curTextSearch,
            m_curPage,
            TOTAL_TRACKS_PAGE,
            delegate (MsgReturnListTracks result) {

                // Each returned track goes into the first entry that still has no track and whose
                // filter matches the current tab, or m_curFilter without a tab system.
                // Placeholders therefore fill in list order.
                m_curPage = result.page;
                for (int i = 0; i < result.tracks.Count; i++) {
                    for (int j = 0; j < m_endlessScrollview.m_itemDatas.Count; j++) {
                        TrackHUBData tData = m_endlessScrollview.m_itemDatas[j] as TrackHUBData;

                        if (tData.track != null) {
                            continue;
                        }

                        if (m_tabSystem != null) {
                            if (tData.pageFilter == (TabTrackFilter)m_tabSystem.m_curTabId) {
                                tData.track = result.tracks[i];
                                break;
                            }
                        }
                        else if (tData.pageFilter == m_curFilter) {
                            tData.track = result.tracks[i];
                            break;
                        }
                    }
                }
            }, delegate (string error) {
                // Scans backward and removes up to numTracks trailing entries that still have no
                // track. It then undoes the page and tracks-left changes, so the next near-end
                // call asks for the same page again.
                int removed = 0;
                for (int j = m_endlessScrollview.m_itemDatas.Count - 1; j >= 0 && removed < numTracks; j--) {
                    TrackHUBData tData = m_endlessScrollview.m_itemDatas[j] as TrackHUBData;
                    if (tData != null && tData.track == null) {
                        m_endlessScrollview.m_itemDatas.RemoveAt(j);
                        removed++;
                    }
                }
                m_curPage--;
                m_tracksLeft += numTracks;
                m_endlessScrollview.RefreshLoopScrollView();
            }
        );
    }

    public void GetTracksFromServer(TabTrackFilter tabFilter, ManagerNetwork.TracksOrder sortMode, string textSearch,
        OnPressTrack callbackTrack, OnFinishedFirstCall callbackFinish = null, bool addTracks = false) {

        // Example: with lastStoryLevelNum 4, a story page holds 5 tracks.
        TOTAL_TRACKS_PAGE = tabFilter == TabTrackFilter.Story ? (PlayerProfile.gameData.gameVars.lastStoryLevelNum + 1) : 14;
        ManagerNetwork.TracksFilter filter = ConvertTracksFilter(tabFilter);

        // STORY MODE = INTERNAL TRACKS
        if (tabFilter != TabTrackFilter.Story) {
            // The Published tab hides sorting and search and shows the create button; other server
            // tabs do the reverse. SortTracks gets false so it only updates the buttons, label and
            // order, without starting a second fetch.
            NGUITools.SetActive(m_sortButtonsContainer.gameObject, tabFilter != TabTrackFilter.Published);
            NGUITools.SetActive(m_textFieldContainer.gameObject, tabFilter != TabTrackFilter.Published);
            NGUITools.SetActive(m_createTrackButton.gameObject, tabFilter == TabTrackFilter.Published);
            SortTracks(sortMode, false);
        }

        if (addTracks) {
            // Example: with 20 tracks left and 14 per page, 14 placeholders are added now and the
            // remaining 6 on the next call.
            int nTracks = Mathf.Min(TOTAL_TRACKS_PAGE, m_tracksLeft);
            if (nTracks > 0) {
                AddTracksToLoad(nTracks, tabFilter, callbackTrack);
            }
        }
        // We're going to page, clean list and call first page
        else if (m_tabSystem != null || m_endlessScrollview.m_itemDatas.Count == 0) {
            m_curPage = 1;

            NGUITools.SetActive(m_loadingContainer.gameObject, true);
            NGUITools.SetActive(m_grid.gameObject, false);

            ManagerNetwork.instance.ListTracks(
                filter,
                sortMode,
                textSearch,
                m_curPage,
                TOTAL_TRACKS_PAGE,
                delegate (MsgReturnListTracks result) {
                    m_curPage = result.page;
                    // For Story, the total equals the page size, so m_totalPages comes out as 1.
                    if (m_curFilter == TabTrackFilter.Story) {
                        m_totalTracks = TOTAL_TRACKS_PAGE;
                    }
                    else {
                        m_totalTracks = result.total;
                    }
                    // Example: a total of 30 with 14 per page gives 3 pages. If the first reply
                    // holds 14 tracks, 16 are left.
                    m_totalPages = Mathf.CeilToInt((float)m_totalTracks / (float)TOTAL_TRACKS_PAGE);
                    m_tracksLeft = Mathf.Max(0, m_totalTracks - result.count);
                    m_endlessScrollview.m_totalItemsData = m_totalTracks;
                    if (m_curFilter == TabTrackFilter.Story) {
                        SetupStoryTracks(result.tracks, true, callbackTrack);
                    }
                    else {
                        SetupTrackHUBServer(result.tracks, 1, tabFilter, callbackTrack);
                    }

                    NGUITools.SetActive(m_loadingContainer.gameObject, false);
                    NGUITools.SetActive(m_grid.gameObject, true);

                    if (callbackFinish != null) {
                        callbackFinish(false, string.Empty);
                    }
                }, delegate (string error) {
                    NGUITools.SetActive(m_loadingContainer.gameObject, false);
                    NGUITools.SetActive(m_grid.gameObject, true);

                    if (callbackFinish != null) {
                        callbackFinish(true, error);
                    }
                }
            );
        }
    }

    /// <summary>
    /// The count passed in, divided by the page size plus one, gives the page the scroll has
    /// reached. Example: 28 / 14 + 1 = 3. A fetch starts only when that page is past m_curPage and
    /// not past m_totalPages.
    /// </summary>
    void OnNearEndCallback(int totalTracks) {
        if (m_curPage == m_totalPages) {
            return;
        }
        int aux = (totalTracks / TOTAL_TRACKS_PAGE) + 1;
        if (aux > m_curPage) {
            if (aux > m_totalPages) {
                return;
            }
            GetTracksFromServer(
                m_tabSystem != null ? (TabTrackFilter)m_tabSystem.m_curTabId : m_curFilter,
                m_curOrder,
                m_curTextSearch,
                m_onPressTrack,
                null,
                true);
        }
    }

    void LateUpdate() {
        // Leaves the scale helper active for the first few frames after Init, then disables it
        // once.
        if (m_adjustScaleFrame >= 0) {
            m_adjustScaleFrame--;
            if (m_adjustScaleFrame < 0 && m_tableScaleHelper != null) {
                m_tableScaleHelper.enabled = false;
            }
        }
    }


    /// <summary>
    /// Destroys the grid's child objects and puts the scroll panel back at its stored start
    /// position with zero clip offset. It also points any SpringPanel at that start height so it
    /// does not pull the view away.
    /// </summary>
    void ResetGridScroll() {
        // Reset Scroll Parameters to make it work correctly on the next search
        foreach (Transform child in m_grid.transform)
            GameObject.Destroy(child.gameObject);
        m_scrollview.transform.localPosition = m_scrollStartPos;
        m_scrollview.GetComponent<UIPanel>().clipOffset = new Vector2(0.0f, 0.0f);
        SpringPanel scrollpanel = m_scrollview.GetComponent<SpringPanel>();

        if (scrollpanel != null)
            scrollpanel.target = new Vector2(0, m_scrollStartPos.y);
    }

    ManagerNetwork.TracksOrder m_curOrder;
    /// <summary>
    /// Disables the button of the chosen order and enables all others. The label is built from the
    /// SortBy_Title format and the SortBy_ key for that order.
    /// </summary>
    void SortTracks(ManagerNetwork.TracksOrder sort, bool getFromServer = true) {

        foreach (ButtonSortTrack bt in m_sortButtons) {
            bt.m_button.isEnabled = (bt.m_sort != sort);
        }

        m_sortLabel.text = string.Format(Localization.Get("SortBy_Title"), Localization.Get("SortBy_" + sort.ToString()));
        m_curOrder = sort;

        if (getFromServer) {
            GetTracksFromServer(
                m_tabSystem != null ? (TabTrackFilter)m_tabSystem.m_curTabId : m_curFilter,
                m_curOrder,
                m_curTextSearch,
                m_onPressTrack,
                null,
                false);
        }
    }

    public void OnPressSortButton(ButtonSortTrack bt) {
        SortTracks(bt.m_sort);
    }

    /// <summary>
    /// The search text is stored in every case, but on the Private tab no request is sent.
    /// </summary>
    public void OnPressFindTrack() {

        m_curTextSearch = m_inputTrackName.value;
        TabTrackFilter f = (m_tabSystem != null ? (TabTrackFilter)m_tabSystem.m_curTabId : m_curFilter);

        if (f == TabTrackFilter.Private) {
        }
        else {
            GetTracksFromServer(f, m_curOrder, m_curTextSearch, m_onPressTrack, null, false);
        }
    }

    /// <summary>
    /// Clears only the input and the stored query; no new request is made.
    /// </summary>
    public void OnPressClearText() {
        m_inputTrackName.value = string.Empty;
        m_curTextSearch = string.Empty;
    }
}
