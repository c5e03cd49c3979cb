// Stand-in for the Facebook SDK's FB: initialises, is never logged in, a log-in answers cancelled, graph/share/invite calls answer an error, app events go to the log.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
	public static class FB
	{
		const string NotLoggedIn = "Facebook is not available: not logged in.";

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return false; }
		}

		/// <summary>
		/// Calls onInitComplete before returning, with IsInitialized already set; onHideUnity and
		/// authResponse go unused, though the SDK calls onHideUnity as its web dialogs hide or show
		/// the game.
		/// </summary>
		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
			if (onInitComplete != null)
			{
				onInitComplete();
			}
		}

		/// <summary>
		/// Empty here; the SDK logs an app-activation event.
		/// </summary>
		public static void ActivateApp()
		{
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			if (callback != null)
			{
				callback(new StandInResult(true, null));
			}
		}

		public static void LogOut()
		{
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			if (callback != null)
			{
				callback(new StandInResult(false, NotLoggedIn));
			}
		}

		public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
		{
			if (callback != null)
			{
				callback(new StandInResult(false, NotLoggedIn));
			}
		}

		public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
		{
			Debug.Log("FB.LogAppEvent: " + logEvent + (valueToSum.HasValue ? " value=" + valueToSum.Value : string.Empty) + Describe(parameters));
		}

		public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
		{
			Debug.Log("FB.LogPurchase: " + logPurchase + " " + currency + Describe(parameters));
		}

		static string Describe(Dictionary<string, object> parameters)
		{
			if (parameters == null || parameters.Count == 0)
			{
				return string.Empty;
			}
			return " {" + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)) + "}";
		}

		public static class Mobile
		{
			public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
			{
				if (callback != null)
				{
					callback(new StandInResult(false, NotLoggedIn));
				}
			}
		}
	}
}
