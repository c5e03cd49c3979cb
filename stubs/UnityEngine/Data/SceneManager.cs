// Stand-in for the engine's SceneManager: a load unloads what is not DontDestroyOnLoad and loads nothing (scenes are not written).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		private class PendingLoad
		{
			public int buildIndex;
			public string name;
			public LoadSceneMode mode;
			public AsyncOperation operation;
			public int requestFrame;
		}

		private static readonly List<PendingLoad> s_pending = new List<PendingLoad>();
		private static int s_nextHandle = 1;
		private static Scene s_active = new Scene(1, 0, "Scene0");
		private static bool s_listening;

		public static Scene GetActiveScene()
		{
			return s_active;
		}

		// As the engine, LoadScene takes effect on the next frame, not at once.
		public static void LoadScene(int sceneBuildIndex)
		{
			LoadScene(sceneBuildIndex, LoadSceneMode.Single);
		}

		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
		{
			Request(sceneBuildIndex, null, mode, null);
		}

		public static void LoadScene(string sceneName)
		{
			LoadScene(sceneName, LoadSceneMode.Single);
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			Request(-1, sceneName, mode, null);
		}

		// Completes on a later frame; progress stays 0.9 while allowSceneActivation is false.
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
		{
			return LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
		}

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
		{
			AsyncOperation operation = new AsyncOperation();
			Request(sceneBuildIndex, null, mode, operation);
			return operation;
		}

		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			return LoadSceneAsync(sceneName, LoadSceneMode.Single);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			AsyncOperation operation = new AsyncOperation();
			Request(-1, sceneName, mode, operation);
			return operation;
		}

		/// <summary>
		/// Queues any index or name as given, where Unity logs an error and loads nothing for a
		/// scene not in the build settings.
		/// </summary>
		private static void Request(int buildIndex, string name, LoadSceneMode mode, AsyncOperation operation)
		{
			PendingLoad load = new PendingLoad();
			load.buildIndex = buildIndex;
			load.name = name;
			load.mode = mode;
			load.operation = operation;
			load.requestFrame = Time.frameCount;
			s_pending.Add(load);
			if (!s_listening)
			{
				s_listening = true;
				EngineLoop.FrameStep += OnFrame;
			}
		}

		private static void OnFrame(float deltaTime)
		{
			int frame = Time.frameCount;
			foreach (PendingLoad load in s_pending.ToArray())
			{
				if (load.requestFrame > frame)
				{
					// The loop was reset since the request: drop it.
					s_pending.Remove(load);
					continue;
				}
				if (load.requestFrame == frame)
				{
					continue;
				}
				if (load.operation != null && !load.operation.allowSceneActivation)
				{
					load.operation.SetProgress(0.9f);
					continue;
				}
				s_pending.Remove(load);
				Activate(load);
			}
			if (s_pending.Count == 0)
			{
				s_listening = false;
				EngineLoop.FrameStep -= OnFrame;
			}
		}

		private static void Activate(PendingLoad load)
		{
			if (load.mode == LoadSceneMode.Single)
			{
				EngineLoop.UnloadScene();
			}
			string label = load.name ?? load.buildIndex.ToString();
			// Names the scene Scene plus the index, with index -1 for a load by name, where Unity
			// uses the real scene's name and build index.
			string name = load.name ?? "Scene" + load.buildIndex;
			s_nextHandle++;
			if (load.mode == LoadSceneMode.Single)
			{
				s_active = new Scene(s_nextHandle, load.buildIndex, name);
			}
			// Unity logs nothing on a scene load.
			Debug.Log("Loaded scene " + label);
			if (load.operation != null)
			{
				load.operation.Complete();
			}
		}
	}
}
