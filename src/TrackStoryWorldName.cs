/*
 * Shows a world's title and boss picture. The name comes from a localization key with the 1-based
 * world number in two digits. The texture is loaded from a Resources path with the 0-based index
 * in four digits followed by the boss name.
 */
using UnityEngine;

public class TrackStoryWorldName : MonoBehaviour
{
    public UILabel m_label;
    public UITexture m_texture;

    public string text
    {
        get { return m_label.text; }
        set { m_label.text = value; }
    }

    public Texture texture
    {
        get { return m_texture.mainTexture; }
        set { m_texture.mainTexture = value; }
    }

    public void SetupStoryWorldName(int worldIndex)
    {
        text = Localization.Get("General_Name_World" + (worldIndex + 1).ToString("D2"));
        string bossPath = "StoryMode/Boss_" + worldIndex.ToString("D4") + "_"
            + PlayerProfile.gameData.storyMode.worldBosses[worldIndex];
        texture = Resources.Load(bossPath, typeof(Texture2D)) as Texture2D;
    }
}
