/*
 * Shows a captured screenshot and reports through one callback whether the player chose to set it
 * (true) or discard it (false).
 */
using UnityEngine;

public class ScreenScreenshotConfirm : ScreenBase
{
	public delegate void OnClickScreenshotConfirm(bool op);
	/// <summary>
	/// Optional. With no callback, both buttons do nothing.
	/// </summary>
	private OnClickScreenshotConfirm onClickConfirm;
	
	internal static ScreenScreenshotConfirm instance { get; private set; }

	public UITexture m_uiTexture;

	public override void InitScreen()
	{
		instance = this;
	}

	internal void SetupScreenshotConfirm(Texture2D texture, OnClickScreenshotConfirm callback = null)
	{
		onClickConfirm = callback;

		ScreenManager.OpenScreen(typeof(ScreenScreenshotConfirm));
		m_uiTexture.mainTexture = texture;
	}

	public void OnPressSetButton()
	{
		if(!m_uiWindow.IsInteractable) return;
		
		if(onClickConfirm != null)
		{
			onClickConfirm(true);
		}
	}

	public void OnPressDiscardButton()
	{
		if(!m_uiWindow.IsInteractable) return;
		
		if(onClickConfirm != null)
		{
			onClickConfirm(false);
		}
	}
}
