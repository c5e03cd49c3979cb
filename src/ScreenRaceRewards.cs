/*
 * Sets the static instance property to this screen when the screen is initialised.
 */
using UnityEngine;

public class ScreenRaceRewards : ScreenBase
{
	// Singleton
	public static ScreenRaceRewards instance { get; private set; }

	// Awake ---------------------------
	public override void InitScreen()
	{
		instance = this;
	}
}
