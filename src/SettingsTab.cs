/*
 * A settings tab element that exposes its button and a background sprite whose alpha SetBGAlpha
 * sets directly.
 */
using UnityEngine;

public class SettingsTab : GridElementBase {
	[Header("Elements:", order = 1)]
	public ButtonBase m_buttonBase;
	public UISprite m_background;

	internal float m_bgAlpha = 0.1f;

	public void SetBGAlpha(float alpha){
		m_background.alpha = alpha;
	}

}
