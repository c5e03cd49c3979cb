/*
 * RefreshTimers sets the end time only once, and GetRemainingSeconds calls it when needed, so
 * changing endsOn later never moves a countdown that has already started.
 */
using System;
using System.Collections.Generic;

[System.Serializable]
public class ChestsShop
{
    public int endsOn;
    private DateTime? readyOnDateTime;
    public List<ChestOffer> offers = new List<ChestOffer>();
    public ChestsShop() { }

    public void RefreshTimers()
    {
        if (!readyOnDateTime.HasValue)
            readyOnDateTime = DateTime.Now.AddSeconds(endsOn);
    }

    public int GetRemainingSeconds()
    {
        if (!readyOnDateTime.HasValue)
            RefreshTimers();
        var ts = readyOnDateTime.Value - DateTime.Now;
        // The cast truncates, so 2.9 seconds left reports 2; after the end, the span is negative
        // and is clamped to 0.
        return UnityEngine.Mathf.Max(0, (int)ts.TotalSeconds);
    }
}
