/*
 * Runs the story map screen. When enabled, it may first unlock a new world locally and on the
 * server. It then builds or reuses the story track list and centres the scroll view on the
 * relevant level. InitScreen precomputes a fixed pattern of vertical offsets for level buttons in
 * a shared static array. Static fields carry state between visits, such as the cached tracks and
 * whether a level feedback should play. SetupMapPlayerTagAnim starts a player-tag trail that
 * Update advances each frame; when it finishes, input is unblocked and the feedback flag is
 * cleared. While no animation runs, Escape on Android or in the Windows editor returns to the
 * start screen, and a review prompt may be shown once per enable.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Here should have the pins and the tag "you". When opening this screens set the main focused running level (or story 1-1 default).
/// </summary>
public class ScreenStory : ScreenRaceHUBBase {

    #region Variables

    public static int SelectedLevelIndex = -1;
    public static string SelectedLevelBoss = string.Empty;
    public static bool NeedToPlayLevelFeedback = false;
    /// <summary>
    /// Set while the tag trail is pending or running. Update uses it to block the Escape shortcut
    /// and the review prompt.
    /// </summary>
    public static bool m_animEnabled = false;

    // Tracks visable in the scroll view
    public static List<TrackEntity> m_storyTracks = new List<TrackEntity>();

    public AnimationCurve m_curveMapTag;
    public Color[] m_worldColors;
    /// <summary>
    /// One offset per button slot, each -1, 0 or 1, filled by InitScreen.
    /// </summary>
    public static int[] m_heightButtonLevels;

    /// <summary>
    /// Raised on every ScreenEnable and cleared by the first Update with no animation pending, so
    /// the review check runs at most once per enable.
    /// </summary>
    private bool m_tryAskForReview = false;

    #endregion

    #region Screen Methods

    public static ScreenStory instance { get; private set; }

    public override void InitScreen()
    {
        instance = this;
        m_hubSystem.Init(TabTrackFilter.Story);

        m_heightButtonLevels = new int[128];
        // The fixed seed 66 gives the same sequence on every run, so the layout is the same each
        // session.
        System.Random rand = new System.Random(66);

        for(int i = 0; i < m_heightButtonLevels.Length; i++)
        {
            // The 128 slots form rows of 16. Slot 0 gets -1, the first slot of each later row gets
            // 1, and the second slot of a row copies the first. Every other slot gets a random
            // value that differs from the slot before it. Example: slots 16 and 17 are both 1, and
            // slot 18 is -1 or 0.
            bool isFirstInRow = i % 16 == 0;
            bool isSecondInRow = (i-1) % 16 == 0;
            if(i == 0)
            {
                //First level
                m_heightButtonLevels[i] = -1;
            }
            else if(isFirstInRow)
            {
                m_heightButtonLevels[i] = 1;
            }
            else if(isSecondInRow)
            {
                m_heightButtonLevels[i] = m_heightButtonLevels[i - 1];
            }
            else
            {
                int value = 0;
                do
                {
                    // The upper bound of Next is exclusive, so this draws -1, 0 or 1, and the loop
                    // redraws until the value differs from the previous slot.
                    value = rand.Next(-1, 2); //From [-1 to 1];
                } while (m_heightButtonLevels[i - 1] == value);

                m_heightButtonLevels[i] = value;
            }
        }
    }

    public void SetupStory()
    {
        ScreenManager.NextScreen(typeof(ScreenStory));
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        ScreenBackground.instance.SetupScreen(FlagTransition.BackgroundColors.Cyan);

        ScreenTopBar.instance.SetupTopBar(TopBarMode.AllButtons, TopBarState.Story, !NeedToPlayLevelFeedback);
        ScreenTopBar.instance.EnableButtonHome(false);
        ScreenGameModeBar.instance.SetupGameModeBar();
    }

    internal override void ScreenEnable()
    {
        //If the player completed his l-1 level, unlocked a new world check if he needed to unlock a new world and unlock it
        int levelsUnlocked = PlayerProfile.gameData.storyMode.GetTotalLevelsUnlocked();
        int worldsUnlocked = PlayerProfile.gameData.storyMode.GetTotalWorldsUnlocked();

        // More unlocked levels than 16 per unlocked world means the last world is done. Example:
        // 17 levels with 1 world calls the local unlock with 1 and the network unlock with 2.
        if(levelsUnlocked > ((16 * PlayerProfile.gameData.storyMode.GetTotalWorldsUnlocked())))
        {
            //Unlock a new world - Then load all tracks
            PlayerProfile.gameData.storyMode.UnlockWorld(worldsUnlocked);
            // A loading modal covers the request. Success and error both hide it and both build
            // the tracks; on error this happens only after the dialog closes.
            ScreenLoadingModal.instance.SetupScreenLoadingModal(0.5f, false);
            ManagerNetwork.instance.UnlockWorld(worldsUnlocked + 1, delegate 
            {
                CreateTracks(TabTrackFilter.Story);
                ScreenLoadingModal.instance.HideLoadingModal(false);
            }, delegate(string error)
            {
                ScreenLoadingModal.instance.HideLoadingModal(false);
                DialogGeneric.SetupDialogGenericStatic(DialogType.Information, string.Empty, "Conection Error! " + error, delegate(bool option)
                {
                    CreateTracks(TabTrackFilter.Story);
                });
            });
        }
        else
		{
            //Need to load all tracks
            CreateTracks(TabTrackFilter.Story);
        }
        
        m_tryAskForReview = true;
        
        base.ScreenEnable();
    }

    internal override void ScreenDisable()
    {
        base.ScreenDisable();
        
        // Releases the input blocker whenever the screen is left.
        ScreenBlockInput.instance.SetupBlockInput(false);
    }

    public override void CreateTracks(TabTrackFilter filter)
    {
        // Cleared here; it is set again only in the branch for returning from a track.
        m_animEnabled = false;
        // When the static list is empty, tracks are requested from the server; otherwise the
        // entries already in the list are handed to SetupStoryTracks.
        if (m_storyTracks.Count == 0)
        {
            m_hubSystem.GetTracksFromServer(filter, ManagerNetwork.TracksOrder.MostRecent, string.Empty, 
                OnPressTrackSelector, delegate(bool error, string errorCode) 
            {
                if (error)
                {
                    // On failure, closing the dialog removes the input blocker and no centring
                    // happens.
                    DialogGeneric.SetupDialogGenericStatic(DialogType.Information, string.Empty, "Conection Error! " + g_Misc.GetLastErrorMsg(), delegate(bool option)
                    {
                        ScreenBlockInput.instance.SetupBlockInput(false);
                    });
                }
                else
                {
                    Level lastLevel = PlayerProfile.gameData.storyMode.GetLastUnlockedLevel();
                    if (lastLevel != null)
                    {
                        m_hubSystem.m_endlessScrollview.CenterOnItem(lastLevel.index);
                    }
                }
            }, false);
        }
        else
        {
            m_hubSystem.SetupStoryTracks(m_storyTracks, false, OnPressTrackSelector);

            // When the last selected track has status 2, the view centres on that track's level,
            // or on the last unlocked level if it has none. The tag animation is then allowed if
            // feedback is pending.
            if (ManagerTrack.m_lastSelectedTrack != null && ManagerTrack.m_lastSelectedTrack.status == 2)
            {
                Level lastLevelPlayed = PlayerProfile.gameData.storyMode.GetLevel(ManagerTrack.m_lastSelectedTrack.id);
                if (lastLevelPlayed != null)
                {
                    m_hubSystem.m_endlessScrollview.CenterOnItem(lastLevelPlayed.index);
                }
                else
                {
                    lastLevelPlayed = PlayerProfile.gameData.storyMode.GetLastUnlockedLevel();
                    if (lastLevelPlayed != null)
                    {
                        m_hubSystem.m_endlessScrollview.CenterOnItem(lastLevelPlayed.index);
                    }
                }

                m_animEnabled = NeedToPlayLevelFeedback;
            }
            else
            {
                //Centralize last unlocked Level
                Level lastLevel = PlayerProfile.gameData.storyMode.GetLastUnlockedLevel();
                if (lastLevel != null)
                {
                    m_hubSystem.m_endlessScrollview.CenterOnItem(lastLevel.index);
                }
            }
        }
    }

    private void LateUpdate()
    {
    }

    /// <summary>
    /// Trail length in seconds; values below 0.01 are treated as 0.01 in the division.
    /// </summary>
    private float m_trailDuration = 1f;

    private void Update()
    {
        // Escape works only on Android or in the Windows editor, never while the tag trail is
        // pending, and never while a modal is open.
        if(!m_animEnabled 
            && (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor)
            )
		{
			if(Input.GetKeyDown(KeyCode.Escape)) 
			{	
				if(ScreenManager.IsModalOpen())
					return;
				
	            ScreenManager.NextScreen(typeof(ScreenStart));
			}
		}

        UpdateMapPlayerTagAnim();

        if(!m_animEnabled && m_tryAskForReview)
        {
            m_tryAskForReview = false;

            if(AskForReview.TestIfMustShowDialogNow())
            {
                DialogGeneric.SetupDialogGenericStatic(DialogType.Confirmation, string.Empty, Localization.Get("AskForReview_Message"), 
                    delegate(bool option) 
                {
                    if(option)
                    {
                        AskForReview.UserSelected_Yes();
                    }
                    else
                    {
                        AskForReview.UserSelected_RemindMeLaterEvent();
                    }
                });

            }
        }
    }

    #endregion

    #region Tag Animation

    private Vector3 m_startPos;
    private Vector3 m_tgtPos;

    private TrackStoryElement m_curElem;
    private TrackStoryElement m_nextElem;

    private float m_trailAmount = 0.0f;
    private float m_curveIntensity = 0.0f;
    private bool m_isTrailAnim = false;

    private void UpdateMapPlayerTagAnim()
    {
        if (!m_isTrailAnim)
            return;

        float deltaTime = Time.deltaTime;
        m_trailAmount += deltaTime;
        // Example: with duration 1 and 0.5 s elapsed, t is 0.5 before the curve reshapes it. The
        // sine term then bends the path sideways by up to a quarter of m_curveIntensity, and the
        // bend is zero when the curved t is 0 or 1.
        float t = Mathf.Min(m_trailAmount / Mathf.Max(m_trailDuration, 0.01f), 1f);
        t = m_curveMapTag.Evaluate(t);
        Vector3 trailPos = Vector3.Lerp(m_startPos, m_tgtPos, t);
        trailPos.x += Mathf.Sin(t * Mathf.PI) * m_curveIntensity * 0.25f;
        
        //For better depth sort
        m_curElem.m_playerTag.transform.position = trailPos;
        // Local z is pinned to -8 after the world position is set, so only x and y follow the
        // trail.
        m_curElem.m_playerTag.transform.localPosition = new Vector3(m_curElem.m_playerTag.transform.localPosition.x, m_curElem.m_playerTag.transform.localPosition.y, -8);

        // On arrival the next element's tag is shown and the current tag returns to its start. The
        // unlock feedback plays, and every flag and the input blocker are released, so Escape and
        // the review prompt work again.
        if (t >= 1f && m_isTrailAnim)
        {
            NGUITools.SetActive(m_curElem.m_playerTag.gameObject, false);
            NGUITools.SetActive(m_nextElem.m_playerTag.gameObject, true);
            m_nextElem.SetPlayerNPCTag(true, SelectedLevelIndex + 2); //This is because index is not sorted :P
            m_curElem.m_playerTag.transform.position = m_startPos;

            m_nextElem.PlayUnlockFeedback(PlayerProfile.gameData.storyMode.GetLastUnlockedLevel().index + 1);

            m_isTrailAnim = false;
            m_animEnabled = false;
            NeedToPlayLevelFeedback = false;
            ScreenBlockInput.instance.SetupBlockInput(false);
            ScreenTopBar.instance.SetBarMode(TopBarMode.AllButtons, TopBarState.Story, true);
        }
    }

    public void SetupMapPlayerTagAnim(int curIndex)
    {
        // Both items must be TrackStoryElements; if either lookup fails, no animation starts and
        // the flags stay as they were.
        m_curElem = m_hubSystem.m_endlessScrollview.GetItemAt(curIndex) as TrackStoryElement;
        m_nextElem = m_hubSystem.m_endlessScrollview.GetItemAt(curIndex + 1) as TrackStoryElement;
        
        if (m_curElem != null && m_nextElem != null)
        {
            // The start is re-projected to the viewport depth of the world origin, so the tag
            // stays on the same camera ray but at the origin's distance.
            Vector3 pos = UICamera.currentCamera.WorldToViewportPoint(m_curElem.m_playerTag.transform.position);
            pos.z = UICamera.currentCamera.WorldToViewportPoint(Vector3.zero).z;
            m_startPos = UICamera.currentCamera.ViewportToWorldPoint(pos);

            m_tgtPos = m_nextElem.m_playerTag.transform.position;

            m_curElem.m_playerTag.transform.position = m_startPos;
            NGUITools.SetActive(m_curElem.m_playerTag.gameObject, true);
            NGUITools.SetActive(m_nextElem.m_playerTag.gameObject, false);

            m_trailAmount = 0.0f;
            // Each trail gets a random bend strength between 0.5 and 1.
            m_curveIntensity = Random.Range(0.5f, 1f);
            m_isTrailAnim = true;
        }
    }

    #endregion

    public override void OnPressTrackSelector(TrackEntity entity)
    {
        // Track presses are ignored while this screen's window is not interactable.
        if (!instance.m_uiWindow.IsInteractable)
            return;

        base.OnPressTrackSelector(entity);
    }

}
