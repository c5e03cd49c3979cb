/*
 * Notification button whose counter tracks, every frame, the garage's total count of new items.
 */
using UnityEngine;


public class ButtonGarage : ButtonNotification {
    void Update()
    {
        Count = PlayerProfile.gameData.garage.GetTotalNewItemsCount();
    }
}
