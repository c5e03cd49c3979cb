/*
 * Notification button whose click runs only the base handling, which plays the configured sound.
 */
using UnityEngine;

public class ButtonOffers : ButtonNotification {
	protected override void OnClick()
	{
		base.OnClick();
	}
}
