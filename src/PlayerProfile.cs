/*
 * Keeps the player's save data in one static GameData and stores its login part in PlayerPrefs as
 * encrypted JSON with a hash check. LoadGame reads the "PL" entry through LoadFromPlayerPrefs,
 * which decrypts it and compares the stored hash before parsing. ApplySaveGame then either
 * installs the result or replaces gameData with a fresh instance, and the caller's callback learns
 * which happened. SaveGame and ResetSave go the other way through SaveToPlayerPrefs and
 * ObjectToString. Lives and tickets notifications are scheduled from gameData, with a PlayerPrefs
 * flag per type so an earlier one can be cancelled.
 */
using UnityEngine;
using Common.Cryptography;
using Utils.MiniJSON;

public static class PlayerProfile
{
	//-----------------------------------------------------------------------------
	// Types
	//-----------------------------------------------------------------------------

	public enum LocalNotificationType
	{
		/// <summary>
		/// Each value cast to int is the notification id, and its name builds the "ln_" flag key
		/// and the localization key of the message.
		/// </summary>
		Lives = 0,
		Tickets = 1,
	}

	//-----------------------------------------------------------------------------
	// Fields
	//-----------------------------------------------------------------------------

	private const string m_dp1 = "System.Collections.Generic";
	/// <summary>
	/// With the save key, these strings make the encryption password (p1) and hash suffix (p2):
	/// m_dp1 and m_dp2 for PlayerPrefs entries, m_dp3 and m_dp4 for the cloud string, so the two
	/// encodings of the same data differ.
	/// </summary>
	private const string m_dp2 = "Utils.MiniJSON";
	private const string m_dp3 = "UnityEngine.UI";
	private const string m_dp4 = "System.Runtime.Serialization";
	
	/// <summary>
	/// Replaced by a new instance, not cleared, when a load fails and on ResetSave.
	/// </summary>
	public static GameData gameData = new GameData();

	private static SaveGameLoaded callbackSaveGameLoaded = null;
	private static bool m_didLoginOnce = false;

	//-----------------------------------------------------------------------------
	// Public Methods
	//-----------------------------------------------------------------------------

	public static void LoadGame(SaveGameLoaded callbackSaveGameLoaded)
	{
		string chBase = "";
		string chKey = "PL";

		PlayerProfile.callbackSaveGameLoaded = callbackSaveGameLoaded;
		// Null when the stored hash does not match or parsing throws; ApplySaveGame also rejects a
		// login whose info is null.
		PlayerLogin sgLogin = LoadFromPlayerPrefs<PlayerLogin>(chBase + chKey, true);
		if(ApplySaveGame(sgLogin) == true)
		{
			// The first argument reports whether saved data was applied; the second is false on
			// both paths.
			PlayerProfile.callbackSaveGameLoaded(true, false);
			m_didLoginOnce = true;
		}
		else
		{
			sgLogin = null;
			PlayerProfile.callbackSaveGameLoaded(false, false);
			m_didLoginOnce = true;
		}
	}

	public static void SaveGame(bool cloudSave = true)
	{
		string chBase = "";
		string chKey = "PL";
		// Written as the two PlayerPrefs strings "PL_V" and "PL_M".
		SaveToPlayerPrefs<PlayerLogin>(gameData.login, chBase + chKey, true);
		if(cloudSave == true)
		{
			string chValue;
			string chMD5;
			ObjectToString<PlayerLogin>(gameData.login, out chValue, out chMD5, "<" + m_dp3 + ">" + chKey, chKey + "<" + m_dp4 + ">", true);
		}
	}

	//-----------------------------------------------------------------------------
	// Custom Methods
	//-----------------------------------------------------------------------------

	private static bool ApplySaveGame(PlayerLogin playerLogin)
	{
		// A login without info counts as no save, and gameData is rebuilt so nothing from earlier
		// state survives.
		if(playerLogin != null && playerLogin.info != null)
		{
			gameData.login = playerLogin;
			return true;
		}
		else
		{
			gameData = new GameData();
			return false;
		}
	}

	public static void ResetSave()
	{
		gameData = new GameData();
		// Writes the defaults at once so the next LoadGame cannot restore the old login.
		SaveGame(true);
	}

	// Notifications setup

	public static bool TestAlreadyDidNotification(LocalNotificationType type)
	{
		// The flag becomes 1 once SetLocalNotification schedules one; nothing here sets it back to
		// 0.
		return PlayerPrefs.GetInt("ln_" + type.ToString(), 0) == 1 ? true : false;
	}

	public static void ResetLocalNotification(LocalNotificationType type)
	{
		if(TestAlreadyDidNotification(type) == true)
		{
			DratalorLocalNotification.CancelNotification((int)type);
		}
	}

	public static void SetLocalNotification(LocalNotificationType type)
	{
		// Cancels any earlier notification of this type so at most one is pending per id.
		ResetLocalNotification(type);
		int seconds = 0;
		switch(type)
		{
			case LocalNotificationType.Lives:
			{
				// Seconds until lives are full: the running countdown for the next life plus one
				// regen period per further missing life. With max 5, count 2, countdown 120 and
				// regen 600: 120 + (5-2-1)*600 = 1320. Full lives give 0, which skips scheduling.
				seconds = gameData.storyMode.livesCount >= gameData.gameVars.livesStoryMax ? 0 : gameData.storyMode.GetLivesBarCountdownSeconds() + Mathf.Max(0, gameData.gameVars.livesStoryMax - gameData.storyMode.livesCount - 1) * gameData.gameVars.livesStoryRegenSeconds;
				break;
			}
			case LocalNotificationType.Tickets:
			{
				// Same sum for tickets, using the season counters with the cups maximum and regen
				// period.
				seconds = gameData.season.livesCount >= gameData.gameVars.livesCupsMax ? 0 : gameData.season.GetLivesBarCountdownSeconds() + Mathf.Max(0, gameData.gameVars.livesCupsMax - gameData.season.livesCount - 1) * gameData.gameVars.livesCupsRegenSeconds;
				break;
			}
		}
		if(seconds > 0)
		{
			// The delay is passed in milliseconds, hence the factor of 1000.
			DratalorLocalNotification.SendNotification((int)type, seconds * 1000, "Starlit On Wheels",
				Localization.Get("LocalNotification_Msg_" + type.ToString()), new Color32(64, 149, 255, 255), true, false, true, "app_icon", "boing");
			PlayerPrefs.SetInt("ln_" + type.ToString(), 1);
		}
	}

	// Save and Serialize

	public static void ObjectToString<T>(T obj, out string v, out string m, string p1, string p2, bool compress) where T : class
	{
		string value = JsonUtility.ToJson(obj);
		v = AES.Encrypt(value, p1, compress, 3);
		// The hash covers plaintext, p2 and ciphertext, so StringToObject can detect an edited
		// ciphertext only after decrypting it.
		m = MD5Wrapper.Md5Sum(value + p2 + v);
	}
	public static T StringToObject<T>(string v, string m, string p1, string p2, bool compress) where T : class
	{
		string _value = AES.Decrypt(v, p1, compress);

		try
		{
			// Only a matching hash lets the JSON be parsed; a mismatch or a parse exception gives
			// null.
			return m == MD5Wrapper.Md5Sum(_value + p2 + v) ? JsonUtility.FromJson<T>(_value) : null;
		}
		catch(System.Exception)
		{
			// Parse error or so
			return null;
		}
	}

	public static void SaveToPlayerPrefs<T>(T obj, string key, bool compress) where T : class
	{
		string v;
		string m;
		// The key feeds both password and hash suffix, so the same object stored under two keys
		// encodes differently.
		ObjectToString<T>(obj, out v, out m, "<" + m_dp1 + ">" + key, key + "<" + m_dp2 + ">", compress);
		PlayerPrefs.SetString(key + "_V", v);
		PlayerPrefs.SetString(key + "_M", m);
	}
	
	public static T LoadFromPlayerPrefs<T>(string key, bool compress) where T : class
	{
		// A missing entry reads as empty strings for both value and hash.
		return StringToObject<T>(PlayerPrefs.GetString(key + "_V", string.Empty), PlayerPrefs.GetString(key + "_M", string.Empty), "<" + m_dp1 + ">" + key, key + "<" + m_dp2 + ">", compress);
	}
}
