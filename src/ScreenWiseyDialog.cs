/*
 * Shows one line of text at one of several preset positions, opening the screen through
 * ScreenManager only while its show counter is zero and closing it on hide.
 */
using UnityEngine;

public class ScreenWiseyDialog : ScreenBase 
{
	#region Enums

	public enum WideyPosition
	{
		Top = 0,
		Center,
		Bottom
	}

	#endregion

	#region Widget Variables

	[Header("Elements")]
	public UILabel m_textLabel;
	public UIWidget m_dialogContainer;
	public Transform[] m_posHelpers;

	#endregion

	#region Properties

	internal static ScreenWiseyDialog instance { get; private set; }

	#endregion

	#region Screen Methods

	public override void InitScreen()
	{
		instance = this;
	}

	public void SetupWiseyDialog(string text, WideyPosition pos)
	{
		m_textLabel.text = "[b]" + text;

		// The enum value indexes m_posHelpers (Top 0, Center 1, Bottom 2), so the array needs an
		// entry for every position used.
		m_dialogContainer.transform.localPosition = m_posHelpers[(int)pos].localPosition;

		if (m_uiWindow.m_currShowCounter == 0)
		{
            ScreenManager.OpenScreen(typeof(ScreenWiseyDialog));
		}
	}

	public void HideWiseyDialog()
	{
		if (m_uiWindow.m_currShowCounter > 0)
            ScreenManager.CloseScreen(typeof(ScreenWiseyDialog));
	}

	#endregion
}
