/*
 * Shows a player's picture framed by a league shield loaded from Resources by a four-digit number,
 * so league 7 loads UI/Shields/Shield_0007. The default picture, taken from the texture on the
 * first setup, is shared by all portraits. Each LateUpdate swaps in the player's Facebook picture
 * once it loads, or restores the default when no Facebook user is linked.
 */
using UnityEngine;
using Facebook.Unity;

public class UIPortrait : MonoBehaviour 
{
	static Texture m_defaultPicture = null;

	[Header("Elements")]
	public UITexture m_pictureTexture;
	public UITexture m_borderTexture;

	PlayerInfo m_playerInfo;
	public void SetupUIPortrait(PlayerInfo playerInfo)
	{
		if (m_defaultPicture == null)
			m_defaultPicture = m_pictureTexture.mainTexture;

		m_playerInfo = playerInfo;

		m_borderTexture.mainTexture = Resources.Load("UI/Shields/Shield_" + playerInfo.league.ToString("0000")) as Texture2D;
	}
	
	public void SetupUIPortrait(PlayerInfo playerInfo, int leagueLevel)
	{
		if (m_defaultPicture == null)
			m_defaultPicture = m_pictureTexture.mainTexture;

		m_playerInfo = playerInfo;

		m_borderTexture.mainTexture = Resources.Load("UI/Shields/Shield_" + leagueLevel.ToString("0000")) as Texture2D;
	}

	void LateUpdate() 
	{
		if (m_playerInfo != null)
		{
			ManagerFacebook.User fbUser;
			if ((fbUser = m_playerInfo.GetFbUser()) != null)
			{
				Texture2D tex = fbUser.GetPictureTex2D();
				if (tex != null && tex != m_pictureTexture.mainTexture)
					m_pictureTexture.mainTexture = tex;
			}
			else if (m_pictureTexture.mainTexture != m_defaultPicture)
				m_pictureTexture.mainTexture = m_defaultPicture;
		}
	}
}
