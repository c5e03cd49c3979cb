/*
 * Button that plays its click sound and then asks the settings screen instance to set itself up.
 */
using UnityEngine;

public class ButtonSettings : ButtonBase
{
	protected override void OnClick()
	{
		base.OnClick();
        ScreenSettings.instance.SetupSettings();
	}
}
