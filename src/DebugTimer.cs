/*
 * Times a block of code: the constructor starts a stopwatch, and Dispose stops it and logs the
 * name with the elapsed time.
 */
using UnityEngine;
using System;

class DebugTimer : IDisposable
{
    System.Diagnostics.Stopwatch stopWatch;
    string timeName;

    public DebugTimer(string name)
    {
        timeName = name;
        stopWatch = new System.Diagnostics.Stopwatch();
        stopWatch.Start();
    }

    public void Dispose()
    {
        stopWatch.Stop();
        TimeSpan ts = stopWatch.Elapsed;
        // Dividing milliseconds by 10 gives hundredths, so 1234 ms prints as 00:00:01.23.
        string elapsedTime = String.Format("{0:00}:{1:00}:{2:00}.{3:00}", ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds / 10);
        Debug.Log(String.Format("{0} ended in {1}", timeName, elapsedTime));
    }
}
