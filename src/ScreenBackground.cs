/*
 * Shows the shared background screen. InitScreen records the instance and initialises the flag
 * transition. SetupScreen hides the three solid backgrounds, starts the flag animation for the
 * chosen color and opens the screen. HideBackground closes it.
 */
using UnityEngine;

public class ScreenBackground : ScreenBase
{
	#region Inspector properties

	[Header ("Elements:", order = 1)]
	public Transform m_blueBG;
	public Transform m_greenBG;
	public Transform m_whiteBG;
	public FlagTransition m_flagTransition;

	#endregion

	#region Implementation of ScreenBase

	internal static ScreenBackground instance { get; private set; }

	public override void InitScreen()
	{
		instance = this;

		if (m_flagTransition != null) {
			m_flagTransition.Init ();
		}
	}

	#endregion

	public void SetupScreen(FlagTransition.BackgroundColors color)
	{
		NGUITools.SetActive (m_blueBG.gameObject, false);
		NGUITools.SetActive (m_greenBG.gameObject, false);
		NGUITools.SetActive (m_whiteBG.gameObject, false);
	
		// The flag transition is optional, and when it is not assigned the color argument has no
		// visible effect.
		if (m_flagTransition != null) {
			m_flagTransition.Animate (color);
		}
		ScreenManager.OpenScreen(typeof(ScreenBackground));
	}

	public void HideBackground()
	{
		ScreenManager.CloseScreen (typeof(ScreenBackground));
	}
}
