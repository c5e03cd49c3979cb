/*
 * Rate button with a like flag and a glow sprite that SetGlowVis shows or hides.
 */
using UnityEngine;

public class ButtonRate : ButtonBase {

    public UISprite m_glow;
	public bool m_like;

	public void SetGlowVis(bool vis)
	{
        NGUITools.SetActive(m_glow.gameObject, vis);
	}
}
