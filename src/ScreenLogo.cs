/*
 * Opens and closes the logo screen through ScreenManager; InitScreen stores the instance for
 * static access.
 */
using UnityEngine;
using Code.GameModes;

public class ScreenLogo : ScreenBase
{
	static internal ScreenLogo instance
	{ get; private set; }

	public override void InitScreen ()
	{
		instance = this;
	}

	public void SetupLogo ()
	{
		ScreenManager.OpenScreen(typeof(ScreenLogo));
	}

	public void HideLogo ()
	{
		ScreenManager.CloseScreen(typeof(ScreenLogo));
	}
}
