/*
 * Builds and animates one cell of the story-mode map: either a track level, or a collect gate at
 * the first level of a still-locked world that spends stars to unlock that world. UpdateData hands
 * a Stage record to SetupStoryTrackElement, which reads the player's story progress and picks a
 * StoryElementState. It then lays out roads, stamps, ground tiles, tags and stars, and paints
 * materials through ChangeButtonColor. When a level has pending star gains, SetupStars blocks
 * input and LateUpdate grows the new stars one after another. Afterwards it marks the level
 * completed and either hands control to ScreenStory's tag animation or releases input. Each world
 * spans 16 levels, so levelIndex / 16 gives the world.
 */
using System;
using UnityEngine;

public class TrackStoryElement : GridElementBase
{
    /// <summary>
    /// Per-star pop-in state: delay counts down before growth starts, then time counts down from
    /// totTime while the scale follows m_scaleCurveIn.
    /// </summary>
    [System.Serializable]
    public class StoryStarAnim
    {
        public Transform trans = null;
        public float totTime = 0.2f;
        internal float delay;
        internal bool isAnimating;
        internal float time = 0.2f;
    }

    internal StoryElementType m_type;
    internal StoryElementState m_state;

    [SerializeField, Header("Stars Anim")]
    private AnimationCurve
        m_scaleCurveIn = new AnimationCurve(new Keyframe[]
        {
            new Keyframe(0, 0),
            new Keyframe(1, 1)
        });

    [Header("Elements")]
    public Transform m_position;
    public Transform m_collectContainer;
    public ButtonBase m_buttonUnlock;
    public UILabel m_starsLabel;
    public UISprite m_starsFill;
    public ParticleSystem m_collectedParticles;
    public Transform m_unlockContainer;
    public StoryStarAnim[] m_starsAnims;
    public Transform[] m_starsDocks;
    public UISprite m_checkSprite;
    public UILabel m_levelLabel;
    public ParticleSystem m_unlockParticles;
    public ParticleSystem m_completedParticles;
    public Transform m_lockContainer;
    private bool m_animStars;

    [Header("Materials")]
    public UISprite m_foreground;
    public UISprite m_background;
    public Material[] m_materialLocked;
    public Material[] m_materialUnlocked;
    public Material[] m_materialCompleted;
    public Material[] m_materialCollectable;
    public Material[] m_materialCollected;

    [Header("Background")]
    public StoryModeGroundTile m_groundTile;
    public Transform m_worldNameContainer;

    [Header("Roads")]
    public Transform[] m_topRoads;
    public Transform[] m_centerRoads;
    public Transform[] m_bottomRoads;

    [Header("Stamps")]
    public UISprite[] m_topStamps = null;
    public UISprite[] m_midStamps = null;
    public UISprite[] m_botStamps = null;
    public Color[] m_stampColors = null;

    [Header("Tags")]
    public RacePlayerTag m_playerTag;
    public RacePlayerTag m_npcTag;
    public Transform[] m_tagHelpers;

    private int m_levelIndex;
    private int m_worldIndex;
    /// <summary>
    /// Vertical distance for one height step: a height of 1 puts the button at y = 416, and -1 puts
    /// it at y = -416.
    /// </summary>
    private float m_helperHeight = 416f;
    /// <summary>
    /// Probability that the single candidate stamp in a row is actually shown.
    /// </summary>
    public float m_stampChance = 0.5f;
    /// <summary>
    /// Each shown stamp gets a random alpha between x and y.
    /// </summary>
    public Vector2 m_stampAlphas = new Vector2(0.5f, 0.75f);
    private OnPressTrack m_onPressTrack;
    private Level m_level;
    private TrackEntity m_track;
    /// <summary>
    /// True when this level is the latest unlocked one and the next level is waiting for its unlock
    /// feedback; LateUpdate then hands off to ScreenStory once the stars finish.
    /// </summary>
    private bool m_isNextLevelUnlockNow;

    /// <summary>
    /// Shows at most one stamp per row. A random index from 0 to 2 is the only candidate, and it
    /// stays hidden on the last level of a world, on the row at this level's own height, or when a
    /// random draw exceeds m_stampChance. A shown stamp gets a random horizontal flip and the
    /// world's stamp color with a random alpha. The world argument only chooses the color; the
    /// sprite name uses m_worldIndex.
    /// </summary>
    void SetStampsUp(int currentHeight, int neighborHeight, UISprite[] sprites,
        Color[] colors, Vector2 alphas, int world, int height, bool isLast)
    {
        int toShowOff = UnityEngine.Random.Range(0, 3);
        for (int i = 0; i < sprites.Length; i++)
        {
            if (isLast || i != toShowOff || currentHeight == height)
            {
                NGUITools.SetActive(sprites[i].gameObject, false);
                continue;
            }

            if (UnityEngine.Random.value > m_stampChance)
            {
                NGUITools.SetActive(sprites[i].gameObject, false);
                continue;
            }

            NGUITools.SetActive(sprites[i].gameObject, true);
            sprites[i].flip = UnityEngine.Random.value < 0.5f ? UIBasicSprite.Flip.Horizontally : UIBasicSprite.Flip.Nothing;
            if (world < colors.Length)
            {
                Color curColor = colors[world];
                sprites[i].color = new Color(curColor.r, curColor.g, curColor.b,
                    Mathf.Lerp(alphas.x, alphas.y, UnityEngine.Random.value));
            }
            // A char plus a string concatenates, so world 3 with a draw of 2 gives the sprite name
            // W03_02.
            sprites[i].spriteName = 'W' + m_worldIndex.ToString("00") + "_" + UnityEngine.Random.Range(1, 4).ToString("00");
        }
    }

    
    /// <summary>
    /// Positions the player and rival tags for the 1-based stage stageNum. Both tags start at the
    /// middle helper, and they split to helpers 0 and 2 only when the player tag and a non-empty
    /// NPC name are both present. A null or empty NPC name hides the rival tag.
    /// </summary>
    internal void SetPlayerNPCTag(bool isPlayer, int stageNum)
    {
        string stageNPC = PlayerProfile.gameData.storyMode.GetStageNPC(stageNum);

        // Update both tags in case they are in different positions
        m_playerTag.transform.localPosition = m_tagHelpers[1].localPosition;
        m_npcTag.transform.localPosition = m_tagHelpers[1].localPosition;

        // Player tag
        if (isPlayer)
        {
            m_playerTag.SetupStoryTag(true, string.Empty, false);
        }

        // NPC tag
        if (stageNPC != null && stageNPC.Length > 0)
        {
            m_npcTag.SetupStoryTag(false, stageNPC, false);
            if (isPlayer)
            {
                // Upgrade players tag position if there is npc too
                m_playerTag.transform.localPosition = m_tagHelpers[0].localPosition;
                m_npcTag.transform.localPosition = m_tagHelpers[2].localPosition;
            }
        }

        // Activate tags
        m_playerTag.gameObject.SetActive(isPlayer);
        m_npcTag.gameObject.SetActive(stageNPC != null && stageNPC.Length > 0);
    }

    /// <summary>
    /// Main setup for a track cell. It runs again from LateUpdate and after a world unlock, so it
    /// first clears any world name left by an earlier setup. A stage start whose world is still
    /// locked becomes a collect gate, and a null track becomes a plain locked cell. Otherwise the
    /// state follows progress: unlocked with no saved record gives UnlockedNew, three or more stars
    /// with no pending star animation gives Completed, and any other unlocked level gives Unlocked.
    /// </summary>
    void SetupStoryTrackElement(TrackEntity track, int levelIndex,
        OnPressTrack callback = null)
    {
        // Reset stage border
        if (m_worldNameContainer.childCount > 0)
        {
            NGUITools.SetActive(m_worldNameContainer.gameObject, false);
            Destroy(m_worldNameContainer.GetChild(0).gameObject);
        }

        m_type = StoryElementType.Track;
        m_onPressTrack = callback;
        m_track = track;
        m_levelIndex = levelIndex;
        m_worldIndex = levelIndex / 16;
        m_levelLabel.text = string.Empty + (m_levelIndex + 1);

        m_playerTag.gameObject.SetActive(false);
        m_npcTag.gameObject.SetActive(false);

        // Get heights
        int myHeight = ScreenStory.m_heightButtonLevels[m_levelIndex];
        float myPos = myHeight * m_helperHeight;
        m_position.transform.localPosition = new Vector3(0, myPos, 0);
        int nextHeight = ScreenStory.m_heightButtonLevels[Mathf.Min(m_levelIndex + 1,
            ScreenStory.m_heightButtonLevels.Length - 1)];

        // Setup roads
        NGUITools.SetActive(m_topRoads[0].gameObject, myHeight == 1 && nextHeight == 1);
        NGUITools.SetActive(m_topRoads[1].gameObject, myHeight == 1 && nextHeight == 0);
        NGUITools.SetActive(m_topRoads[2].gameObject, myHeight == 1 && nextHeight == -1);

        NGUITools.SetActive(m_centerRoads[0].gameObject, myHeight == 0 && nextHeight == 1);
        NGUITools.SetActive(m_centerRoads[1].gameObject, myHeight == 0 && nextHeight == 0);
        NGUITools.SetActive(m_centerRoads[2].gameObject, myHeight == 0 && nextHeight == -1);

        NGUITools.SetActive(m_bottomRoads[0].gameObject, myHeight == -1 && nextHeight == 1);
        NGUITools.SetActive(m_bottomRoads[1].gameObject, myHeight == -1 && nextHeight == 0);
        NGUITools.SetActive(m_bottomRoads[2].gameObject, myHeight == -1 && nextHeight == -1);

        // Setup stamps
        bool lastOfWorld = ((levelIndex + 1) % 16) == 0;
        SetStampsUp(myHeight, nextHeight, m_topStamps, m_stampColors, m_stampAlphas,
            m_worldIndex, 1, lastOfWorld);
        SetStampsUp(myHeight, nextHeight, m_midStamps, m_stampColors, m_stampAlphas,
            m_worldIndex, 0, lastOfWorld);
        SetStampsUp(myHeight, nextHeight, m_botStamps, m_stampColors, m_stampAlphas,
            m_worldIndex, -1, lastOfWorld);

        // Setup background tiles
        m_groundTile.ApplyMaterials(m_worldIndex, m_worldIndex + (lastOfWorld ? 1 : 0));
        NGUITools.SetActive(m_groundTile.m_panelNormal.gameObject, !lastOfWorld);
        NGUITools.SetActive(m_groundTile.m_panelFrontierTop.gameObject, lastOfWorld && myHeight == 1);
        NGUITools.SetActive(m_groundTile.m_panelFrontierMid.gameObject, lastOfWorld && myHeight == 0);
        NGUITools.SetActive(m_groundTile.m_panelFrontierBot.gameObject, lastOfWorld && myHeight == -1);

        // World name and world special
        bool isStageStart = (levelIndex % 16) == 0;
        if (isStageStart)
        {
            Transform textObj = NGUITools.AddChild(m_worldNameContainer.gameObject,
                        PrefabManager.PrefabEntity.worldNameElement).transform;
            textObj.localPosition = new Vector3(0, myHeight == 0 ? 180 + 136f : myHeight > 0 ? -350 : 96, 0);
            textObj.GetComponent<TrackStoryWorldName>().SetupStoryWorldName(m_worldIndex);
            NGUITools.SetActive(m_worldNameContainer.gameObject, true);

            // World end?
            if (!PlayerProfile.gameData.storyMode.IsWorldUnlocked(m_worldIndex))
            {
                SetupStoryTrackElement(m_worldIndex);
                return;
            }
        }

        // Invalid level?
        if (track == null)
        {
            NGUITools.SetActive(m_lockContainer.gameObject, true);
            NGUITools.SetActive(m_collectContainer.gameObject, false);
            NGUITools.SetActive(m_unlockContainer.gameObject, false);
            NGUITools.SetActive(m_playerTag.gameObject, false);
            m_state = StoryElementState.Locked;
            ChangeButtonColor(false);
            return;
        }

        // Valid level... Levels setup
        m_level = track != null ? PlayerProfile.gameData.storyMode.GetLevel(track.id) : null;
        bool isUnlocked = PlayerProfile.gameData.storyMode.IsLevelUnlocked(levelIndex);
        bool isCompleted = m_level != null ? m_level.stars >= 3 : false;
        bool animStars = m_level != null ? m_level.starsAnim : false;

        // Track element state
        bool isCorrectNow = isUnlocked && m_level == null;
        // Marks a newly reachable level still waiting for PlayUnlockFeedback; until that runs, the
        // level keeps the locked materials.
        bool isLevelUnlockedNow = isCorrectNow && PlayerProfile.gameData.storyMode.IsLevelUnlockNow(levelIndex);
        // Requires a saved record, that this level is the last unlocked one, that the next level
        // is flagged for unlock now, and that index + 1 is below 128.
        m_isNextLevelUnlockNow = m_level != null ? (!isLevelUnlockedNow &&
            PlayerProfile.gameData.storyMode.GetLastUnlockedLevel().index == m_level.index &&
            PlayerProfile.gameData.storyMode.IsLevelUnlockNow(levelIndex + 1) &&
            m_level.index + 1 < 128) : false;

        if (isUnlocked)
        {
            if (isCorrectNow)
            {
                m_state = StoryElementState.UnlockedNew;
            }
            else if (isCompleted && !m_level.starsAnim)
            {
                m_state = StoryElementState.Completed;
            }
            else
            {
                m_state = StoryElementState.Unlocked;
            }
        }
        else
        {
            m_state = StoryElementState.Locked;
        }

        // Update player tag position
        SetPlayerNPCTag((m_state == StoryElementState.UnlockedNew && !isLevelUnlockedNow) ||
            m_isNextLevelUnlockNow, m_levelIndex + 1);

        NGUITools.SetActive(m_collectContainer.gameObject, false);
        NGUITools.SetActive(m_lockContainer.gameObject, m_state == StoryElementState.Locked);
        NGUITools.SetActive(m_unlockContainer.gameObject, m_state != StoryElementState.Locked);
        NGUITools.SetActive(m_checkSprite.gameObject, false);
        SetupStars(animStars);
        ChangeButtonColor(isLevelUnlockedNow);

        // Map tutorial
        if (isStageStart && !ManagerTutorial.instance.IsTutorialStepChecked(TutorialSteps.StoryMap))
        {
            ManagerTutorial.instance.ShowTutorialHighlight(m_position,
                            Vector3.one * 2.5f, true, Vector3.zero,
                            new Vector3(0.0f, 0.08f, 0.0f), Localization.Get("Tutorial_StoryMap"),
                            ScreenWiseyDialog.WideyPosition.Center);
        }
    }

    /// <summary>
    /// Collect gate for worldIndex. It is Collectable only when the last unlocked level is the one
    /// just before this cell and the current star total reaches worldStars[worldIndex]; otherwise
    /// it is shown as Collected. With 30 stars against 40 required, the label reads 30/40 and the
    /// fill is 0.75. With 50 stars, the label caps at 40/40 while the fill is computed as 1.25.
    /// </summary>
    void SetupStoryTrackElement(int worldIndex)
    {
        m_type = StoryElementType.Collect;
        m_worldIndex = worldIndex;
        m_levelLabel.text = string.Empty + (m_levelIndex + 1);

        Level lastLevel = PlayerProfile.gameData.storyMode.GetLastUnlockedLevel();
        if (lastLevel != null && lastLevel.index == (m_levelIndex - 1) &&
            PlayerProfile.gameData.storyMode.GetCurStars() >=
            PlayerProfile.gameData.storyMode.worldStars[worldIndex])
        {
            m_state = StoryElementState.Collectable;
        }
        else
        {
            m_state = StoryElementState.Collected;
        }

        // Set state
        NGUITools.SetActive(m_collectContainer.gameObject, true);
        NGUITools.SetActive(m_unlockContainer.gameObject, false);
        NGUITools.SetActive(m_lockContainer.gameObject, false);
        NGUITools.SetActive(m_buttonUnlock.gameObject, m_state == StoryElementState.Collectable);

        // Update player tag position
        SetPlayerNPCTag(m_state == StoryElementState.Collectable, m_levelIndex + 1);

        // Stars
        m_starsLabel.text = "" + Mathf.Min(PlayerProfile.gameData.storyMode.GetCurStars(),
            PlayerProfile.gameData.storyMode.worldStars[worldIndex]) + "/" +
                PlayerProfile.gameData.storyMode.worldStars[worldIndex];
        m_starsFill.fillAmount = (float)PlayerProfile.gameData.storyMode.GetCurStars() /
            PlayerProfile.gameData.storyMode.worldStars[worldIndex];

        ChangeButtonColor(false);
    }

    /// <summary>
    /// Uses index 0 of the array for m_state on the foreground and index 1 on the background, so
    /// every material array needs two entries. UnlockedNew keeps the locked look while
    /// isLevelUnlockedNow is true; PlayUnlockFeedback calls again with false to switch to the
    /// unlocked look.
    /// </summary>
    private void ChangeButtonColor(bool isLevelUnlockedNow)
    {
        switch (m_state)
        {
            case StoryElementState.Locked:
                m_foreground.material = m_materialLocked[0];
                m_background.material = m_materialLocked[1];
                break;

            case StoryElementState.UnlockedNew:
                m_foreground.material = isLevelUnlockedNow ? m_materialLocked[0] : m_materialUnlocked[0];
                m_background.material = isLevelUnlockedNow ? m_materialLocked[1] : m_materialUnlocked[1];
                break;

            case StoryElementState.Completed:
                m_foreground.material = m_materialCompleted[0];
                m_background.material = m_materialCompleted[1];
                break;

            case StoryElementState.Unlocked:
                m_foreground.material = m_materialUnlocked[0];
                m_background.material = m_materialUnlocked[1];
                break;

            case StoryElementState.Collected:
                m_foreground.material = m_materialCollected[0];
                m_background.material = m_materialCollected[1];
                break;

            case StoryElementState.Collectable:
                m_foreground.material = m_materialCollectable[0];
                m_background.material = m_materialCollectable[1];
                break;
        }
    }

    /// <summary>
    /// Shows the docks whenever the level has a record and fills the first m_level.stars of them.
    /// When anim is set, stars from index starsOld upward start at scale zero, with delays 0.5 s
    /// apart. For example, starsOld 1 and stars 3 give delays of 0.5 and 1.0 for stars 1 and 2.
    /// Input stays blocked until LateUpdate ends the animation.
    /// </summary>
    private void SetupStars(bool anim)
    {
        // Reset stars
        for (int i = 0; i < m_starsAnims.Length; i++)
        {
            NGUITools.SetActive(m_starsDocks[i].gameObject, m_level != null);
            NGUITools.SetActive(m_starsAnims[i].trans.gameObject, m_level != null ?
                i < m_level.stars : false);

            // Prepare anim
            if (anim && m_level != null && i > (m_level.starsOld - 1))
            {
                m_starsAnims[i].trans.localScale = Vector3.zero;
                m_starsAnims[i].time = m_starsAnims[i].totTime;
                m_starsAnims[i].delay = (i + 1 - m_level.starsOld) * 0.5f;
                m_starsAnims[i].isAnimating = i < m_level.stars;
            }
        }

        if (anim)
        {
            ScreenBlockInput.instance.SetupBlockInput(true);
        }
        m_animStars = anim;
    }

    /// <summary>
    /// Advances one star by dt and returns true while the star is waiting or growing. The scale is
    /// the curve at 1 - time/totTime, rising from the curve's start, and growth stops once time
    /// drops to 0.01 or below.
    /// </summary>
    bool AnimStar(StoryStarAnim s, float dt)
    {
        if (!s.isAnimating)
        {
            return false;
        }

        s.delay -= dt;
        if (s.delay > 0)
        {
            return true;
        }

        s.time -= dt;
        s.isAnimating = s.time > 0.01f;
        float scale = s.isAnimating ? Mathf.Min(m_scaleCurveIn.Evaluate(1.0f - s.time / s.totTime), 1.0f) : 1.0f;
        s.trans.localScale = new Vector3(scale, scale, scale);
        return true;
    }

    void Update()
    {
    }

    /// <summary>
    /// Star animation runs only while this cell has one pending and the map has animations enabled.
    /// </summary>
    public override void LateUpdate()
    {
        // Anim stars
        if (m_animStars && ScreenStory.m_animEnabled)
        {
            // Check for correct track first
            if (m_track.id != ManagerTrack.m_lastSelectedTrack.id)
            {
                m_animStars = false;
                m_level.starsAnim = false;
                SetupStoryTrackElement(m_track, m_levelIndex, m_onPressTrack);
                return;
            }

            // Counts stars still active; the animation ends on the first frame in which none are.
            int animatingNow = 0;
            for (int i = 0; i < m_starsAnims.Length; i++)
            {
                if (AnimStar(m_starsAnims[i], Time.deltaTime))
                {
                    animatingNow++;
                }
            }
            m_animStars = animatingNow > 0;

            // Finished with animation?
            if (!m_animStars && m_level != null)
            {
                // Set state to completed
                if (m_level.stars >= 3)
                {
                    m_state = StoryElementState.Completed;
                    m_completedParticles.Play();
                    ChangeButtonColor(false);
                }

                if (m_isNextLevelUnlockNow)
                {
                    ScreenStory.instance.SetupMapPlayerTagAnim(m_level.index);
                }
                else
                {
                    ScreenStory.m_animEnabled = false;
                    ScreenBlockInput.instance.SetupBlockInput(false);
                }
                m_level.starsAnim = false;
            }
        }
    }

    /// <summary>
    /// Only Stage records are handled; any other data or type is ignored.
    /// </summary>
    public override void UpdateData(System.Object updateData)
    {
        if (updateData is TrackStoryData)
        {
            TrackStoryData d = updateData as TrackStoryData;
            switch (d.type)
            {
                case StoryElementType.Track:
                    SetupStoryTrackElement(d.track, d.levelIndex, d.callback);
                    break;
            }
        }
    }

    /// <summary>
    /// Clears the unlock-now flag for the level so later setups treat it normally, then repaints;
    /// with m_state still UnlockedNew, this switches to the unlocked materials.
    /// </summary>
    public void PlayUnlockFeedback(int levelIndex)
    {
        PlayerProfile.gameData.storyMode.RemoveLevelToUnlockNow(levelIndex);
        m_unlockParticles.Play();
        ChangeButtonColor(false);
    }

    /// <summary>
    /// Opens the story dialog for this gate, passing OnPressButtonUnlock as the callback for the
    /// unlock action.
    /// </summary>
    public void OnPressButtonCollect()
    {
        ScreenDialogStory.instance.SetupDialogStory(m_levelIndex, m_worldIndex, m_state,
            OnPressButtonUnlock);
    }

    /// <summary>
    /// Locked cells have no track and ignore the press. The last level of a world (index % 16 ==
    /// 15) passes that world's boss name, and other levels pass an empty string.
    /// </summary>
    public void OnPressButtonTrack()
    {
        if (m_track == null)
        {
            return;
        }

        ScreenStory.SelectedLevelIndex = m_levelIndex;
        ScreenStory.SelectedLevelBoss = ((m_levelIndex + 1) % 16 == 0) ? PlayerProfile
            .gameData.storyMode.worldBosses[m_worldIndex] : string.Empty;
        if (m_onPressTrack != null)
        {
            m_onPressTrack(m_track);
        }
    }

    /// <summary>
    /// Unlocks the world in the local profile first, then calls the network with m_worldIndex + 1.
    /// Only on success is the cell rebuilt; because the world now counts as unlocked, it becomes a
    /// track cell. On error, only the modal is hidden, and the local unlock stays.
    /// </summary>
    public void OnPressButtonUnlock()
    {
        PlayerProfile.gameData.storyMode.UnlockWorld(m_worldIndex);
        ScreenLoadingModal.instance.SetupScreenLoadingModal(0.5f, false);
        ManagerNetwork.instance.UnlockWorld(m_worldIndex + 1, () =>
        {
            m_collectedParticles.Play();
            SetupStoryTrackElement(m_track, m_levelIndex, m_onPressTrack);
            ScreenLoadingModal.instance.HideLoadingModal(false);
        }
        , (string error) =>
        {
            ScreenLoadingModal.instance.HideLoadingModal(false);
        });
    }
}
