/*
 * A grid cell for a friend entry, whose setup dims even rows.
 */
using UnityEngine;

public class FriendTabElement : GridElementBase {
	[Header("Elements:", order = 1)]
	public UILabel m_name;
	public UILabel m_position;
	public UILabel m_level;
	public UISprite m_background;
	public UITexture m_portrait;

	public UILabel m_bronzeCount;
	public UILabel m_silverCount;
	public UILabel m_goldCount;
	public UILabel m_platinumCount;

	public void SetupFriendTabElement(int index) {
		// This multiplies the current alpha, so an even index takes alpha 1 down to 0.5, and a
		// repeat call halves it again.
		m_background.alpha *= (index % 2) == 0 ? 0.5f : 1f;
	}
}
