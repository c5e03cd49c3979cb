// Stand-in for the Google Analytics plug-in: a service that is always there; each screen view is written to the log.
using UnityEngine;

public class GoogleAnalytics
{
	public static GoogleAnalytics instance = new GoogleAnalytics();

	public void LogScreen(string title)
	{
		Debug.Log("GoogleAnalytics: screen " + title);
	}
}
