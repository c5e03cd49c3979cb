// Stand-in for the engine's Application: paths, platform, language and the player's switches.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		static string s_persistentDataPath;

		// GAME_DATA_PATH if set, else the user's local application data folder + "KartGame"; tests may set it.
		public static string persistentDataPath
		{
			get
			{
				if (s_persistentDataPath == null)
				{
					string fromEnvironment = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
					s_persistentDataPath = !string.IsNullOrEmpty(fromEnvironment)
						? fromEnvironment
						: Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "KartGame");
				}
				return s_persistentDataPath;
			}
			set { s_persistentDataPath = value; }
		}

		/// <summary>
		/// This is the running program's folder here; in a Unity player it is the game's data
		/// folder.
		/// </summary>
		public static string dataPath
		{
			get { return AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar); }
		}

		public static string streamingAssetsPath
		{
			get { return Path.Combine(dataPath, "StreamingAssets"); }
		}

		/// <summary>
		/// The platform is settable here and taken from the host system, and so are isEditor and
		/// systemLanguage (English until set); in Unity all three are read-only and come from the
		/// running player.
		/// </summary>
		public static RuntimePlatform platform { get; set; } = DefaultPlatform();

		static RuntimePlatform DefaultPlatform()
		{
			if (OperatingSystem.IsWindows())
			{
				return RuntimePlatform.WindowsPlayer;
			}
			if (OperatingSystem.IsMacOS())
			{
				return RuntimePlatform.OSXPlayer;
			}
			return RuntimePlatform.LinuxPlayer;
		}

		public static bool isEditor { get; set; }

		public static bool isPlaying
		{
			get { return true; }
		}

		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

		public static int targetFrameRate { get; set; } = -1;

		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

		/// <summary>
		/// This only logs the address here; Unity hands it to the system to open.
		/// </summary>
		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
		}

		// Sends OnApplicationQuit to the scripts and sets EngineLoop.quitRequested for the start program.
		public static void Quit()
		{
			if (EngineLoop.quitRequested)
			{
				return;
			}
			EngineLoop.quitRequested = true;
			EngineLoop.SendToAll("OnApplicationQuit", null);
		}
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		LinuxEditor = 16
	}

	public enum ThreadPriority
	{
		Low = 0,
		BelowNormal = 1,
		Normal = 2,
		High = 4
	}

	public enum SystemLanguage
	{
		Afrikaans,
		Arabic,
		Basque,
		Belarusian,
		Bulgarian,
		Catalan,
		Chinese,
		Czech,
		Danish,
		Dutch,
		English,
		Estonian,
		Faroese,
		Finnish,
		French,
		German,
		Greek,
		Hebrew,
		Hungarian,
		Icelandic,
		Indonesian,
		Italian,
		Japanese,
		Korean,
		Latvian,
		Lithuanian,
		Norwegian,
		Polish,
		Portuguese,
		Romanian,
		Russian,
		SerboCroatian,
		Slovak,
		Slovenian,
		Spanish,
		Swedish,
		Thai,
		Turkish,
		Ukrainian,
		Vietnamese,
		ChineseSimplified,
		ChineseTraditional,
		Unknown
	}
}
