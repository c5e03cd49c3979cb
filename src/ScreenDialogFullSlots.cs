/*
 * Asks the player what to do when the car slots are full and reports the choice through a one-shot
 * callback. Manage passes true, Race passes false, and Close invokes nothing. Each handler clears
 * the stored callback before closing, so a later open needs a fresh callback.
 */
using UnityEngine;

public class ScreenDialogFullSlots : ScreenBase 																	//Full cars slot dialog screen
{
	public delegate void OnButtonClicked(bool yes);
	private OnButtonClicked m_onButtonClicked;
	
	#region Implementation of ScreenBase
	
	public static ScreenDialogFullSlots instance { get; private set; }

	public override void InitScreen()
	{
		instance = this;
	}
	
	#endregion
	
	public void SetupDialogFullSlots(OnButtonClicked callbackClick)
	{
		m_onButtonClicked = callbackClick;
		ScreenManager.OpenScreen(typeof(ScreenDialogFullSlots), true);
	}
	
	public void OnClickManage()
	{
		if (!m_uiWindow.IsInteractable) {
			return;
		}
		if(m_onButtonClicked != null)
		{
			m_onButtonClicked(true);
		}
		// The callback is cleared so it cannot fire twice for one opening of the dialog.
		m_onButtonClicked = null;
		ScreenManager.CloseScreen(typeof(ScreenDialogFullSlots), true);
	}
	
	public void OnClickRace()
	{
		if (!m_uiWindow.IsInteractable) {
			return;
		}

		if(m_onButtonClicked != null)
		{
			m_onButtonClicked(false);
		}
		m_onButtonClicked = null;
		ScreenManager.CloseScreen(typeof(ScreenDialogFullSlots), true);
	}
	
	public void OnClickClose()
	{
		if (!m_uiWindow.IsInteractable) {
			return;
		}

		m_onButtonClicked = null;
		ScreenManager.CloseScreen(typeof(ScreenDialogFullSlots), true);
	}
}
