/*
 * Fetches the game server's base URL from a master server on the first frame and keeps it in
 * m_serverBaseURL. The master URL and the reply are both encrypted text, decrypted with a fixed
 * password and no decompression. A good reply is saved in PlayerPrefs under "sba". On an error, a
 * bad reply or a time-out, the saved reply, or m_defaultBaseURL when none is saved, is decrypted
 * instead. Requests wait in a static pool keyed by id, where Update counts down each time-out,
 * fires the error callback and drops the entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Common.Cryptography;
using UnityEngine;

public class GetMasterServerAddress : MonoBehaviour
{
	public delegate void WebReqErrorCallBack(int id);

	public static GetMasterServerAddress m_instance = null;

	/// <summary>
	/// Base64 ciphertext, decrypted when the request is built.
	/// </summary>
	public static string m_masterServerURL = "itY/pudQiWjS9CguTk/Ba0WSZd+97W92Jd+SCNccBVoc2mkMcVbFiYB9SrRr9dq4Ov+nlb+YCDDrgV23heSukQ==";

	public static string m_defaultBaseURL = "FFJy+hwTAxi9R0vNAplvcEGoPFYN+k2vUB5jeELyM/D5Alryy0qK/AGXiWcLPumRkT9qj/oA1TevOQcoFpdqhA==";

	public static string m_serverBaseURL = string.Empty;

	/// <summary>
	/// Serves as the AES password for the master URL and the replies.
	/// </summary>
	public const string m_masterServerAddressInfo = "System.Linq";

	private const float m_webRequestTimeOutSeconds = 10f;

	private bool m_firstUpdate = true;

	private static Dictionary<int, WebReq> m_webReqPool = new Dictionary<int, WebReq>();

	public void Awake()
	{
		// A second instance destroys itself at once, so the persistent first instance keeps its
		// role.
		if ((bool)m_instance)
		{
			UnityEngine.Object.DestroyImmediate(base.gameObject);
			return;
		}
		UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
		m_instance = this;
	}

	private void Start()
	{
	}

	private void OnDestroy()
	{
		if (m_instance == this)
		{
			m_instance = null;
		}
	}

	private void Update()
	{
		float deltaTime = UnityEngine.Time.deltaTime;
		// The request waits for the first Update so that m_instance, set in Awake, exists to start
		// the coroutine.
		if (m_firstUpdate)
		{
			m_firstUpdate = false;
			GetAddressFromMasterServer();
		}
		// The countdown uses scaled frame time, so the 10-second limit stretches or stops with
		// Time.timeScale.
		UpdateWebReqPool(deltaTime);
	}

	public static void GetAddressFromMasterServer()
	{
		m_instance.StartCoroutine(RequestAddressFromMasterServer());
	}

	public static void FallbackGetAddressFromMasterServer()
	{
		// Uses the last good reply stored under "sba", or the built-in default when nothing is
		// stored.
		SetAddressFromMasterServer(UnityEngine.PlayerPrefs.GetString("sba", m_defaultBaseURL));
	}

	public static bool SetAddressFromMasterServer(string data)
	{
		try
		{
			m_serverBaseURL = AES.Decrypt(data, m_masterServerAddressInfo, false);
			// AES.Decrypt answers null or empty, not an exception, for a reply that isn't an address
			if (string.IsNullOrEmpty(m_serverBaseURL))
			{
				m_serverBaseURL = string.Empty;
				return false;
			}
			// Only a reply that decrypts to a non-empty address is cached, so a bad reply never
			// replaces the last good one.
			UnityEngine.PlayerPrefs.SetString("sba", data);
			return true;
		}
		catch (Exception)
		{
			m_serverBaseURL = string.Empty;
			return false;
		}
	}

	public static void CallbackRequestAddressFromMasterServerError(int id)
	{
		UnityEngine.Debug.LogError("AddressFromMasterServer Time-out");
		FallbackGetAddressFromMasterServer();
	}

	private static IEnumerator RequestAddressFromMasterServer()
	{
		yield return null;
		// The result is the decrypted master URL followed by "ms.php?&GV=1.0&GP=Android", with
		// version and platform escaped.
		string url = AES.Decrypt(m_masterServerURL, m_masterServerAddressInfo, false) + "ms.php?&GV=" + UnityEngine.WWW.EscapeURL("1.0") + "&GP=" + UnityEngine.WWW.EscapeURL("Android");
		WWW www = new WWW(url);
		int webReqId = NewWebReq(www, CallbackRequestAddressFromMasterServerError);
		yield return www;
		// A missing entry means UpdateWebReqPool timed the request out and already ran its error
		// callback.
		if (GetWebReq(webReqId) == null)
		{
			UnityEngine.Debug.LogError("AddressFromMasterServer E00: Time-out");
			FallbackGetAddressFromMasterServer();
			yield break;
		}
		DelWebReq(webReqId);
		// Both a null and an empty error string count as success.
		if (www.error != string.Empty && www.error != null)
		{
			UnityEngine.Debug.LogError("AddressFromMasterServer E01: " + www.error);
			FallbackGetAddressFromMasterServer();
		}
		else if (!SetAddressFromMasterServer(www.text))
		{
			UnityEngine.Debug.LogError("AddressFromMasterServer E02: " + www.error);
			FallbackGetAddressFromMasterServer();
		}
	}

	private static int NewWebReq(WWW req, WebReqErrorCallBack errorCallback)
	{
		// The lock guards the static pool shared with GetWebReq, DelWebReq and UpdateWebReqPool.
		lock (m_webReqPool)
		{
			WebReq webReq = new WebReq(req, 10f, errorCallback);
			m_webReqPool[webReq.m_id] = webReq;
			return webReq.m_id;
		}
	}

	private static WebReq GetWebReq(int id)
	{
		lock (m_webReqPool)
		{
			WebReq value;
			if (m_webReqPool.TryGetValue(id, out value))
			{
				return value;
			}
			return null;
		}
	}

	private static void DelWebReq(int id)
	{
		lock (m_webReqPool)
		{
			m_webReqPool.Remove(id);
		}
	}

	/// <summary>
	/// Expired ids are collected and removed after the loop, since removing from a Dictionary
	/// during enumeration throws. A request with 0.3 s left and dt 0.5 drops to -0.2, fires its
	/// callback and is removed.
	/// </summary>
	private static void UpdateWebReqPool(float dt)
	{
		List<int> list = new List<int>();
		lock (m_webReqPool)
		{
			foreach (KeyValuePair<int, WebReq> item in m_webReqPool)
			{
				item.Value.m_timeOut -= dt;
				if (item.Value.m_timeOut <= 0f)
				{
					if (item.Value.m_errorCallback != null)
					{
						item.Value.m_errorCallback(item.Value.m_id);
					}
					list.Add(item.Key);
				}
			}
			foreach (int item2 in list)
			{
				m_webReqPool.Remove(item2);
			}
		}
	}

	private class WebReq
	{
		/// <summary>
		/// Ids count up from 0, one for each WebReq constructed.
		/// </summary>
		private static int g_webReqPoolIdCounter = 0;

		public int m_id;

		public WWW m_req;

		public float m_timeOut;

		public WebReqErrorCallBack m_errorCallback;

		public WebReq(WWW req, float seconds, WebReqErrorCallBack errorCallback)
		{
			m_id = g_webReqPoolIdCounter;
			m_req = req;
			m_timeOut = seconds;
			m_errorCallback = errorCallback;
			g_webReqPoolIdCounter++;
		}
	}
}
