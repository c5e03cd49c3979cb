/*
 * Plays a camera-style flash over the screen. The sprite's alpha follows an animation curve over
 * m_flashTime seconds. Then the finish callback runs and, half a second later, the sprite is
 * hidden and the screen closes.
 */
using UnityEngine;

public class ScreenScreenshotFlash : ScreenBase
{
	public delegate void OnFisnishFlash();
	private OnFisnishFlash onFinishFlash;
	
	internal static ScreenScreenshotFlash instance { get; private set; }

	public UISprite m_flashSprite;
	public AnimationCurve m_flashCurve;

	private bool m_flashAnimActive;
	private float m_flashAmount;
	private float m_flashTime = 1.0f;
	
	/// <summary>
	/// Negative means no close is pending. LateUpdate counts it down from 0.5 after the flash ends.
	/// </summary>
	private float m_closeTime = -1.0f;

	public override void InitScreen()
	{
		instance = this;

		NGUITools.SetActive(m_flashSprite.gameObject, false);
	}

	internal override void ScreenEnable()
	{
		base.ScreenEnable();

		m_flashSprite.alpha = 1.0f;
		m_flashAmount = 0.0f;
	}

	internal void DoFlash(OnFisnishFlash callback = null)
	{
		onFinishFlash = callback;

		ScreenManager.OpenScreen(typeof(ScreenScreenshotFlash));
		
		m_flashSprite.alpha = 1.0f;
		NGUITools.SetActive(m_flashSprite.gameObject, true);
		m_flashAnimActive = true;

		ManagerSounds.Play("Editor screenshot capture");

	}

	private void LateUpdate()
	{
		float dTime = Time.deltaTime;
		
		if(m_flashAnimActive)
		{
			// The elapsed time is capped at 1, so with m_flashTime at 1.0 progress reaches exactly
			// 1 and the curve is sampled from 0 to 1.
			m_flashAmount = Mathf.Min(1.0f, m_flashAmount + dTime);
			float atPercent = (m_flashAmount / m_flashTime);
			m_flashSprite.alpha = m_flashCurve.Evaluate(atPercent);

			// The flash end runs once, because m_flashAnimActive is cleared before the callback
			// and the close timer starts.
			if(atPercent >= 1.0f)
			{
				m_flashAnimActive = false;
				if(onFinishFlash != null)
				{
					onFinishFlash();
				}
				m_closeTime = 0.5f;
			}
		}
		
		if(m_closeTime >= 0.0f)
		{
			m_closeTime -= dTime;
			if(m_closeTime < 0.0f)
			{
				NGUITools.SetActive(m_flashSprite.gameObject, false);
				ScreenManager.CloseScreen(typeof(ScreenScreenshotFlash));
			}
		}
	}
}
