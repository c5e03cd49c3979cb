/*
 * Name tag with a portrait for a kart, set up either from a PlayerInfo or for story mode. The
 * local player gets material 1, a higher depth and a larger scale; other karts get a random
 * material from index 2 on. While m_getFBPicture is set, LateUpdate polls the player's Facebook
 * user for a picture and stops once one is applied.
 */
using UnityEngine;

public class RacePlayerTag : MonoBehaviour
{
	public UISprite 	m_tagSprite;
	public UITexture 	m_portrait;
	public UITexture 	m_portraitNPC;

	public bool 		m_isPlayer;
	public Material[] 	m_materials;

	private PlayerInfo 	m_playerInfo;
	private bool		m_getFBPicture;
	
	public void SetupRacePlayerTag(PlayerInfo playerInfo)
	{
		m_playerInfo 				= playerInfo;
		// A null playerInfo counts as not the player; a token matching the saved profile marks the
		// local player.
		m_isPlayer 					= (playerInfo != null ? playerInfo.token == PlayerProfile.gameData.info.token : false);

		if(m_isPlayer)
		{
			m_tagSprite.material 		= m_materials[1];
		}
		else
		{
			// The integer Random.Range excludes its upper bound, so any index from 2 to the last
			// can be picked.
			m_tagSprite.material 		= m_materials[Random.Range(2, m_materials.Length)];
		}
		SetTagDepth(m_isPlayer ? 12 : 2);
		this.transform.localScale	= Vector3.one * (m_isPlayer ? 0.75f : 0.65f);

		//show only if player. if FB picture is not ready, we change it later
		m_portrait.gameObject.SetActive(m_isPlayer);
		if(m_portraitNPC != null) m_portraitNPC.gameObject.SetActive(!m_isPlayer);
		m_getFBPicture = true;
	}
	public void SetupStoryTag(bool isPlayer, string theme, bool race = false)
	{
		m_isPlayer 		= isPlayer;
		if(isPlayer)
		{
			m_tagSprite.material 	= m_materials[1];
			m_playerInfo			= PlayerProfile.gameData.info;
			m_getFBPicture			= true;
		}
		else
		{
			m_tagSprite.material 	= m_materials[Random.Range(2, m_materials.Length)];
			// The theme string must name a KartName value, or Enum.Parse throws.
			KartName karthName 		= (KartName)System.Enum.Parse(typeof(KartName), theme);

			const int tableCols 	= 8;
			const float uvGrid 		= 1.0f/tableCols;
			// Picks a cell in an 8-column atlas, rows counted from the top: value 10 gives column
			// 2, row 2, so the rect starts at u 0.25, v 0.75.
			int kartIndex 			= ((int)karthName) % tableCols;
			int kartRow 			= ((int)karthName) / tableCols + 1;
			m_portraitNPC.uvRect 	= new Rect(kartIndex * uvGrid, (1.0f - Mathf.Floor(kartRow) * uvGrid), uvGrid, uvGrid);
		}
		SetTagDepth(isPlayer ? 22 : 12);
		// Player: 0.75 in a race, 1.15 otherwise; others: 0.65 in a race, 1.0 otherwise.
		this.transform.localScale	= Vector3.one * (isPlayer ? (race ? 0.75f : 1.15f) : (race ? 0.65f : 1.0f));

		//show only portrait of player or only AI
		m_portrait.gameObject.SetActive(isPlayer);
		m_portraitNPC.gameObject.SetActive(!isPlayer);
	}

	private void LateUpdate()
	{
		if(m_getFBPicture && m_playerInfo != null)
		{
			ManagerFacebook.User user = null;
			if((user = m_playerInfo.GetFbUser()) != null)
			{
				Texture2D tex2d = user.GetPictureTex2D();
				// The flag clears only when a new texture is applied, so polling goes on each
				// frame until the picture loads.
				if(tex2d != null && tex2d != m_portrait.mainTexture)
				{
					m_getFBPicture = false;
					m_portrait.mainTexture = tex2d;
				}
			}
		}
	}
	public void SetTagDepth(int depth)
	{
		// The tag sprite sits one depth below the portraits so they draw over it.
		m_tagSprite.depth 		= depth - 1;
		m_portrait.depth 		= depth;
		if(m_portraitNPC != null) m_portraitNPC.depth = depth;
	}
}
