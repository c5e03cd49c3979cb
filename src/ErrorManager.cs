/*
 * Checks for a track still recorded as loaded. If one is found, it reports a CrashOnLoad error for
 * that track through the network manager, when one exists, then logs the crash and clears the
 * record.
 */
using UnityEngine;

internal static class ErrorManager
{
	internal static void VerifyCrashOnLoadingTrack()
	{
		MsgReturnGetTrackData loadedTrack = StorageManager.GetLoadedTrack();
		if (loadedTrack == null)
		{
			return;
		}
		if ((UnityEngine.Object)ManagerNetwork.instance != (UnityEngine.Object)null)
		{
			ManagerNetwork.instance.ReportTrackError(0, loadedTrack.TrackId, "CrashOnLoad", ((MsgReturnReportTrackError result) => {
			}), delegate
			{
			});
		}
		UnityEngine.Debug.LogError("There was a crash on loading");
		// Clearing the record makes the next call return early instead of reporting the same track
		// again.
		StorageManager.ClearLoadedTrack();
	}
}
