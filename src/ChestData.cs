/*
 * Tracks a chest's countdown: RefreshTimers pins an absolute ready moment once, at now plus
 * readyOn seconds, and GetRemainingSeconds pins it lazily if needed. ChestOffer adds offer fields
 * to a Chest.
 */
using System;
using UnityEngine;

[Serializable]
public class Chest
{
    public string id = String.Empty;
    public string type = String.Empty;
    public string theme = String.Empty;

    public int tokens;

    /// <summary>
    /// Seconds until ready, counted from the moment RefreshTimers first runs.
    /// </summary>
    public int readyOn;
    private DateTime? readyOnDateTime = null;
        
    public void RefreshTimers()
    {
        // Only the first call sets the moment, so later calls never restart the countdown.
        if (!readyOnDateTime.HasValue)
            readyOnDateTime = DateTime.Now.AddSeconds(readyOn);
    }

    public int GetRemainingSeconds()
    {
        if (readyOnDateTime == null)
            RefreshTimers();
        TimeSpan ts = readyOnDateTime.Value - DateTime.Now;
        // Past-due chests report 0, not a negative count.
        return Mathf.Max(0, (int)ts.TotalSeconds);
    }
    
    public string GetLocalizedName()
    {
        // A theme of "*" or empty leaves out the second, theme-name line.
        return Localization.Get("Chest_Type_" + this.type, true) + (this.theme == "*" || this.theme.Length == 0 ? string.Empty : "\n" + Localization.Get("Car_Name_" + this.theme, true));
    }
}

[Serializable]
public class ChestOffer : Chest
{
    public int carParts;
    public int rareMin;
    public int epicMin;
    public int undeadMin;
}
