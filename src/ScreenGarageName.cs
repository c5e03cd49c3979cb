/*
 * Shows a text-input dialog prefilled with a garage name. Save passes a non-empty entry to the
 * callback given to SetupGarageName and closes; Close only closes.
 */
using UnityEngine;

public class ScreenGarageName : ScreenBase
{
	[Header("Elements:", order = 1)]
	public UIInput					m_inputName;

	static internal ScreenGarageName	instance
	{ get; private set; }

	public delegate void OnGarageNameSave(string name);

	OnGarageNameSave	m_onSaveName;

	public override void InitScreen ()
	{
		base.InitScreen ();
		instance = this;
	}

	internal void SetupGarageName (string garageName, OnGarageNameSave callbackSave)
	{
		m_onSaveName 			= callbackSave;
		m_inputName.value 		= garageName;

		ScreenManager.OpenScreen(typeof(ScreenGarageName));
	}

	public void OnPressSave ()
	{
		if (instance.m_uiWindow.IsInteractable == false)
			return;

		// An empty entry leaves the dialog open and calls nothing.
		if (string.IsNullOrEmpty(m_inputName.value) == false)
		{
			if (m_onSaveName != null)
			{
				m_onSaveName(m_inputName.value);
			}

			OnPressClose();
		}
	}

	public void OnPressClose ()
	{
		if (instance.m_uiWindow.IsInteractable == false)
			return;

		ScreenManager.CloseScreen(typeof(ScreenGarageName));
	}
}
