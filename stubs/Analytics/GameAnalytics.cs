// Stand-in for the GameAnalytics SDK: a service, here each event is written to the log.
using UnityEngine;

namespace GameAnalyticsSDK
{
	public enum GAProgressionStatus
	{
		Undefined = 0,
		Start = 1,
		Complete = 2,
		Fail = 3,
	}

	public enum GAResourceFlowType
	{
		Undefined = 0,
		Source = 1,
		Sink = 2,
	}

	/// <summary>
	/// Unlike the real SDK, which sends events to the GameAnalytics service, every method here only
	/// writes a log line, and Initialize sets nothing up.
	/// </summary>
	public static class GameAnalytics
	{
		public static void Initialize()
		{
			Debug.Log("GameAnalytics: Initialize");
		}

		public static void NewDesignEvent(string eventName)
		{
			Debug.Log("GameAnalytics: design " + eventName);
		}

		public static void NewDesignEvent(string eventName, float eventValue)
		{
			Debug.Log("GameAnalytics: design " + eventName + " = " + eventValue);
		}

		public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02, int score)
		{
			Debug.Log("GameAnalytics: progression " + progressionStatus + " " + progression01 + ":" + progression02 + " score " + score);
		}

		public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
		{
			Debug.Log("GameAnalytics: resource " + flowType + " " + amount + " " + currency + " (" + itemType + ", " + itemId + ")");
		}

		public static void NewBusinessEvent(string currency, int amount, string itemType, string itemId, string cartType)
		{
			Debug.Log("GameAnalytics: business " + amount + " " + currency + " (" + itemType + ", " + itemId + ", " + cartType + ")");
		}

		public static void SetCustomDimension01(string customDimension)
		{
			Debug.Log("GameAnalytics: dimension01 = " + customDimension);
		}

		public static void SetCustomDimension02(string customDimension)
		{
			Debug.Log("GameAnalytics: dimension02 = " + customDimension);
		}

		public static void SetCustomDimension03(string customDimension)
		{
			Debug.Log("GameAnalytics: dimension03 = " + customDimension);
		}
	}
}
