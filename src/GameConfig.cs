/*
 * Holds the player's sound, music, chat, haptic, language, control-mode and input-orientation
 * settings, kept in step with PlayerPrefs under keys prefixed "GameData_". The constructor reads
 * every stored value and falls back to a default when a key is absent. It then settles the
 * language: a stored index is re-applied through SetLanguageIndex, and a missing one (read as -1)
 * is matched against the system language. Each setter updates its field and writes the new value
 * to PlayerPrefs at once, with booleans stored as 0 or 1.
 */
using UnityEngine;
using System;

[Serializable]
public class GameConfig
{
	public bool soundState = true;

	public bool chatState = true;

	public bool hapticState = true;

	public bool musicState = true;

	public bool iOSReplayKit;

	public int language;

	public int controlMode;

	public int inputOrientation;

	public GameConfig()
	{
		this.soundState = (PlayerPrefs.GetInt("GameData_soundState", 1) != 0);
		this.musicState = (PlayerPrefs.GetInt("GameData_musicState", 1) != 0);
		this.chatState = (PlayerPrefs.GetInt("GameData_chatState", 1) != 0);
		this.hapticState = (PlayerPrefs.GetInt("GameData_hapticState", 1) != 0);
		this.language = PlayerPrefs.GetInt("GameData_language", -1);
		this.controlMode = PlayerPrefs.GetInt("GameData_controlMode", 1);
		this.inputOrientation = PlayerPrefs.GetInt("GameData_inputOrientation", 0);
		// A negative index means no language was ever stored. Only the first two entries of
		// g_Globals.m_availableLanguages are tried, matching when the lowercased system language
		// name contains the lowercased entry; if none match, index 0 is used.
		if (this.language < 0)
		{
			bool languageFound = false;
			int languageCount = Mathf.Min(2, g_Globals.m_availableLanguages.Length);
			for (int i = 0; i < languageCount; i++)
			{
				string systemLanguage = Application.systemLanguage.ToString().ToLower();
				if (systemLanguage.Contains(g_Globals.m_availableLanguages[i].ToLower()))
				{
					Console.Log("Language set (system): " + g_Globals.m_availableLanguages[i]);
					this.SetLanguageIndex(i);
					languageFound = true;
					break;
				}
			}
			if (!languageFound)
			{
				Console.Log("Language set (default): " + g_Globals.m_availableLanguages[0]);
				this.SetLanguageIndex(0);
			}
		}
		else
		{
			// Re-applying the stored index clamps it to the selectable range and also pushes the
			// language to Localization.
			this.SetLanguageIndex(this.language);
		}
	}

	public bool IsSoundOn()
	{
		return this.soundState;
	}

	public bool IsChatOn()
	{
		return this.chatState;
	}

	public bool IsHapticOn()
	{
		return this.hapticState;
	}

	public bool IsMusicOn()
	{
		return this.musicState;
	}

	public void SetSoundState(bool state)
	{
		this.soundState = state;
		PlayerPrefs.SetInt("GameData_soundState", (!state) ? 0 : 1);
	}

	public void SetChatState(bool state)
	{
		this.chatState = state;
		PlayerPrefs.SetInt("GameData_chatState", (!state) ? 0 : 1);
	}

	public void SetHapticState(bool state)
	{
		this.hapticState = state;
		PlayerPrefs.SetInt("GameData_hapticState", (!state) ? 0 : 1);
	}

	public void SetMusicState(bool state)
	{
		this.musicState = state;
		PlayerPrefs.SetInt("GameData_musicState", (!state) ? 0 : 1);
	}

	public int GetLanguageIndex()
	{
		// Clamps to 0 through min(2, count) - 1, so at most two languages are selectable. With
		// three available languages the range is 0..1, and a stored 5 reads back as 1.
		return Mathf.Clamp(this.language, 0, Mathf.Min(2, g_Globals.m_availableLanguages.Length) - 1);
	}

	public void SetLanguageIndex(int i)
	{
		this.language = Mathf.Clamp(i, 0, Mathf.Min(2, g_Globals.m_availableLanguages.Length) - 1);
		// Localization gets the lowercased name, and the clamped index, not the requested one, is
		// persisted.
		Localization.language = g_Globals.m_availableLanguages[this.language].ToLower();
		PlayerPrefs.SetInt("GameData_language", this.language);
	}

	public string GetLanguageName()
	{
		return g_Globals.m_availableLanguages[this.GetLanguageIndex()];
	}

	public InputMode GetControlMode()
	{
		// The stored int is cast without a check, so a value that matches no enum member comes
		// back as a bare number.
		return (InputMode)this.controlMode;
	}

	public void SetControlMode(InputMode mode)
	{
		this.controlMode = (int)mode;
		PlayerPrefs.SetInt("GameData_controlMode", this.controlMode);
	}

	public InputOrientation GetInputOrientation()
	{
		return (InputOrientation)this.inputOrientation;
	}

	public void SetInputOrientation(InputOrientation orientation)
	{
		this.inputOrientation = (int)orientation;
		PlayerPrefs.SetInt("GameData_inputOrientation", this.inputOrientation);
	}
}
