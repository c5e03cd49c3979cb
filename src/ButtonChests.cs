/*
 * Notification button whose counter shows, every frame, how many chest slots the player's slot
 * data reports as ready.
 */
using UnityEngine;

public class ButtonChests : ButtonNotification
{
	void Update () {
		Count = PlayerProfile.gameData.slots.GetReadySlotChests();
	}
}
