// Stand-in for the engine's SceneManagement.Scene: a handle on a loaded scene (scenes hold only what scripts made).
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		private readonly int m_handle;
		private readonly int m_buildIndex;
		private readonly string m_name;

		internal Scene(int handle, int buildIndex, string name)
		{
			m_handle = handle;
			m_buildIndex = buildIndex;
			m_name = name;
		}

		internal int handle
		{
			get { return m_handle; }
		}

		public int buildIndex
		{
			get { return m_handle == 0 ? -1 : m_buildIndex; }
		}

		public string name
		{
			get { return m_name ?? string.Empty; }
		}

		public bool isLoaded
		{
			get { return m_handle != 0 && m_handle == SceneManager.GetActiveScene().m_handle; }
		}

		public bool IsValid()
		{
			return m_handle != 0;
		}

		// The live root objects of this scene; DontDestroyOnLoad objects belong to another scene, as in the engine.
		public GameObject[] GetRootGameObjects()
		{
			List<GameObject> roots = new List<GameObject>();
			if (isLoaded)
			{
				foreach (GameObject go in EngineLoop.LiveGameObjects())
				{
					if ((object)go.transform.parent == null && !go.m_dontDestroyOnLoad)
					{
						roots.Add(go);
					}
				}
			}
			return roots.ToArray();
		}
	}
}
