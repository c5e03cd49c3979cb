// Stand-in for the engine's Shader: a named handle; Find answers one shared object per name.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_byName = new Dictionary<string, Shader>();
		static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();

		public static Shader Find(string name)
		{
			if (name == null)
			{
				return null;
			}
			Shader shader;
			// Any name yields a shader here, made on its first request and shared afterwards,
			// whereas Unity's Shader.Find returns null when no shader of that name exists.
			if (!s_byName.TryGetValue(name, out shader) || shader == null)
			{
				shader = new Shader();
				shader.name = name;
				s_byName[name] = shader;
			}
			return shader;
		}

		public static int PropertyToID(string name)
		{
			lock (s_ids)
			{
				int id;
				if (!s_ids.TryGetValue(name, out id))
				{
					id = s_ids.Count + 1;
					s_ids[name] = id;
				}
				return id;
			}
		}

		public bool isSupported
		{
			get { return true; }
		}
	}
}
