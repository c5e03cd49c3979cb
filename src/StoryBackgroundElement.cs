/*
 * A grid element for a story world backdrop. UpdateData accepts only StoryBackgroundData and
 * ignores other payloads, then applies the world's color, title, and ground and background
 * materials.
 */
using UnityEngine;

public class StoryBackgroundElement : GridElementBase
{
	[Header("Elements:", order = 1)]
	public UISprite m_background;
	public UITexture m_background_tex;
	public UILabel m_worldTitle;
	public Transform m_meshGroundCapContainer;
	public MeshRenderer m_meshGround;
	public MeshRenderer m_meshBackground;

	private void SetupStoryBackground(StoryBackgroundData data)
	{
		// worldNum is one-based: world 1 uses color index 0 and resource folder World00, while the
		// title key keeps the one-based number, as in General_Name_World01.
		m_background.color = ScreenStory.instance.m_worldColors[data.worldNum - 1];
		m_worldTitle.text = Localization.Get("General_Name_World" + data.worldNum.ToString("D2"));
		string text = "Worlds/World" + (data.worldNum - 1).ToString("D2") + "/TracksMaterials/TrackTile_Story";
		Material mat_ground = Resources.Load(text, typeof(Material)) as Material;
		text = "Worlds/World" + (data.worldNum - 1).ToString("D2") + "/GroundTile/GroundTile_Story";
		Material mat_background = Resources.Load(text, typeof(Material)) as Material;
		m_meshGround.material = mat_ground;
		m_meshBackground.material = mat_background;
		NGUITools.SetActive(m_meshGround.gameObject, false);

		// The ground cap container is shown only for the first world.
		NGUITools.SetActive(m_meshGroundCapContainer.gameObject, data.worldNum==1);
	}

	public override void UpdateData(object updateData)
	{
		if (updateData is StoryBackgroundData)
		{
			StoryBackgroundData data = updateData as StoryBackgroundData;
			SetupStoryBackground(data);
		}
	}
}
