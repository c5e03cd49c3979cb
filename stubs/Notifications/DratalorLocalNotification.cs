// Stand-in for the local-notification plug-in: a device service, here it only writes each request to the log.
using UnityEngine;

public static class DratalorLocalNotification
{
	public static void SendNotification(int id, long delayMs, string title, string message, Color32 bgColor,
		bool sound = true, bool vibrate = true, bool lights = true, string bigIcon = "", string soundName = null)
	{
		Debug.Log("LocalNotification: schedule #" + id + " in " + delayMs + " ms: " + title + " - " + message);
	}

	public static void CancelNotification(int id)
	{
		Debug.Log("LocalNotification: cancel #" + id);
	}
}
