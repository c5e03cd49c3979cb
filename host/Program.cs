// The start: does the engine's part of booting the game. It points the game at the server stand-in, creates the
// objects that the first scene holds (the preload screen and the persistent managers, with blank widgets in their
// fields) and runs the player loop, printing what Debug.Log prints. No game logic of its own.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Common.Cryptography;
using UnityEngine;

namespace Host
{
	public static class Program
	{
		private const float FrameTime = 1f / 30f;

		// --seconds N (default 20), --server URL (one already running; else one starts in this process), --data DIR.
		public static int Main(string[] args)
		{
			float seconds = 20f;
			string serverUrl = null;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--seconds" && i + 1 < args.Length)
				{
					seconds = float.Parse(args[++i], System.Globalization.CultureInfo.InvariantCulture);
				}
				else if (args[i] == "--server" && i + 1 < args.Length)
				{
					serverUrl = args[++i];
				}
				else if (args[i] == "--data" && i + 1 < args.Length)
				{
					Application.persistentDataPath = Path.GetFullPath(args[++i]);
				}
				else
				{
					System.Console.Error.WriteLine("usage: Host [--seconds N] [--server URL] [--data DIR]");
					return 2;
				}
			}
			Directory.CreateDirectory(Application.persistentDataPath);
			System.Console.WriteLine("Save data in " + Application.persistentDataPath);

			GameServer.Server server = null;
			if (serverUrl == null)
			{
				server = GameServer.Server.Start(0, Path.Combine(Application.persistentDataPath, "GameServer.json"));
				serverUrl = server.BaseUrl;
				System.Console.WriteLine("Server stand-in listening on " + serverUrl);
			}
			else if (!serverUrl.EndsWith("/"))
			{
				serverUrl += "/";
			}
			try
			{
				PointGameAtServer(serverUrl);
				CreateFirstScene();
				return RunLoop(seconds);
			}
			finally
			{
				PlayerPrefs.Save();
				if (server != null)
				{
					server.Stop();
				}
			}
		}

		// The settings the game reads its server from (never the hidden addresses in src/).
		private static void PointGameAtServer(string url)
		{
			string encrypted = AES.Encrypt(url, GetMasterServerAddress.m_masterServerAddressInfo, false);
			GetMasterServerAddress.m_masterServerURL = encrypted;
			PlayerPrefs.SetString("sba", encrypted);
		}

		// What the first scene holds: the preload screen, and the persistent managers under one MultiSingleton root.
		// Everything is made inactive, filled in, then activated, so Awake sees the fields set as a scene load would.
		private static void CreateFirstScene()
		{
			GameObject managers = NewObject("Managers", null);
			managers.AddComponent<MultiSingleton>();
			NewObject("GetMasterServerAddress", managers).AddComponent<GetMasterServerAddress>();
			GameObject network = NewObject("ManagerNetwork", managers);
			ClientPlayerProfile client = network.AddComponent<ClientPlayerProfile>();
			network.AddComponent<ManagerNetwork>().m_clientPlayerProfile = client;
			NewObject("ManagerSaveGame", managers).AddComponent<ManagerSaveGame>();
			NewObject("ManagerAnalytics", managers).AddComponent<ManagerAnalytics>();
			NewObject("ManagerFacebook", managers).AddComponent<ManagerFacebook>();
			NewObject("ManagerIAP", managers).AddComponent<ManagerIAP>();
			NewObject("ManagerSounds", managers).AddComponent<ManagerSounds>().m_soundFolders = new string[0];
			NewObject("ManagerMusic", managers).AddComponent<ManagerMusic>();
			NewObject("ManagerTime", managers).AddComponent<ManagerTime>();
			NewObject("ManagerTutorial", managers).AddComponent<ManagerTutorial>();
			// ScreenManager is internal to the game: the scene names it by type, so does the start.
			NewObject("ScreenManager", managers).AddComponent(typeof(ScreenPreload).Assembly.GetType("ScreenManager", true));

			GameObject preloadObject = NewObject("ScreenPreload", null);
			ScreenPreload preload = preloadObject.AddComponent<ScreenPreload>();
			preload.m_fader = NewObject("fader", preloadObject).AddComponent<UIWidget>();
			preload.m_version = NewObject("version", preloadObject).AddComponent<UILabel>();
			preload.m_widget = preload.m_fader;

			managers.SetActive(true);
			preloadObject.SetActive(true);
		}

		private static GameObject NewObject(string name, GameObject parent)
		{
			GameObject go = new GameObject(name);
			if (parent == null)
			{
				go.SetActive(false);
			}
			else
			{
				go.transform.SetParent(parent.transform, false);
			}
			return go;
		}

		// Steps the player loop at real-time pace until the time is up, Enter is pressed or the game quits.
		private static int RunLoop(float seconds)
		{
			bool enterPressed = false;
			if (!System.Console.IsInputRedirected)
			{
				System.Console.WriteLine("Running for " + seconds + " s (Enter to stop).");
				Thread reader = new Thread(() =>
				{
					System.Console.ReadLine();
					enterPressed = true;
				});
				reader.IsBackground = true;
				reader.Start();
			}
			else
			{
				System.Console.WriteLine("Running for " + seconds + " s.");
			}

			bool signedIn = false;
			Stopwatch clock = Stopwatch.StartNew();
			int frames = Math.Max(1, (int)Math.Ceiling(seconds / FrameTime));
			for (int frame = 1; frame <= frames && !enterPressed && !EngineLoop.quitRequested; frame++)
			{
				EngineLoop.Step(FrameTime);
				if (!signedIn && ManagerNetwork.m_isPlayerDataLoaded)
				{
					signedIn = true;
					System.Console.WriteLine("Signed in as player " + PlayerProfile.gameData.login.id
						+ " (\"" + PlayerProfile.gameData.info.gameName + "\") after " + Time.time.ToString("0.0") + " s");
				}
				int wait = (int)(frame * FrameTime * 1000f - clock.ElapsedMilliseconds);
				if (wait > 0)
				{
					Thread.Sleep(wait);
				}
			}

			System.Console.WriteLine("Stopped after " + Time.frameCount + " frames (" + Time.time.ToString("0.0") + " s)"
				+ (signedIn ? "" : "; the player was NOT signed in")
				+ (EngineLoop.lastException != null ? "; last exception: " + EngineLoop.lastException.GetType().Name : "") + ".");
			return signedIn && EngineLoop.lastException == null ? 0 : 1;
		}
	}
}
