/*
 * Fills the information cells of the story map. In Start, a non-empty ender shows the end message
 * and the ground tiles of the world holding lastStoryLevelNum (16 levels per world). A non-empty
 * non-ender formats the begin message with the star total and its share of 16 * 24, so 96 stars
 * read 25%. Each label is then shown only for its kind of cell and hidden on empty cells.
 */
using UnityEngine;

public class TrackStoryInfoElement : GridElementBase
{
    public bool m_isEnder;
    public UILabel m_textLabel;
    public UILabel m_starsLabel;
    public UILabel m_progressLabel;

    [Header("Background")]
    public StoryModeGroundTile m_groundTile;

    void Start()
    {
        if (!m_isEmpty)
        {
            // Updates texts
            if (m_isEnder)
            {
                m_textLabel.text = Localization.Get("Map_End_Msg");
                int index = PlayerProfile.gameData.gameVars.lastStoryLevelNum / 16;
                m_groundTile.ApplyMaterials(index, index);
            }
            else
            {
                int curStars = PlayerProfile.gameData.storyMode.GetCurStars();
                int allStars = 16 * 24;
                m_starsLabel.text = string.Format(Localization.Get("Map_Begin_Msg"),
                    curStars, ((float)curStars / (float)allStars).ToString("0%"));
                m_progressLabel.text = string.Empty;
            }
        }

        if (m_textLabel != null)
        {
            NGUITools.SetActive(m_textLabel.gameObject, !m_isEmpty && m_isEnder);
        }
        if (m_starsLabel != null)
        {
            NGUITools.SetActive(m_starsLabel.gameObject, !m_isEmpty && !m_isEnder);
        }
        if (m_progressLabel != null)
        {
            NGUITools.SetActive(m_progressLabel.gameObject, !m_isEmpty && !m_isEnder);
        }
    }

    void SetupStoryInfoElement()
    {
    }

    void Update()
    {
    }

    public void OnPressButtonTrack()
    {
    }
}
