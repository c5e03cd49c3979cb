/*
 * Button that plays its click sound and then asks the pause screen instance to set up the pause.
 */
using UnityEngine;

public class ButtonPause : ButtonBase
{
	protected override void OnClick()
	{
		base.OnClick();
        ScreenPause.instance.SetupPause();
	}
}
