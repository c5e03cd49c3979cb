// Stand-in for the engine's Material: keeps its shader, name and every property set on it; draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		Shader m_shader;
		int m_renderQueue = -1;
		Dictionary<int, Color> m_colors = new Dictionary<int, Color>();
		Dictionary<int, float> m_floats = new Dictionary<int, float>();
		Dictionary<int, Vector4> m_vectors = new Dictionary<int, Vector4>();
		Dictionary<int, Texture> m_textures = new Dictionary<int, Texture>();
		Dictionary<int, Vector2> m_offsets = new Dictionary<int, Vector2>();
		Dictionary<int, Vector2> m_scales = new Dictionary<int, Vector2>();

		// The renderer whose .material made this copy (so a cloned renderer makes its own copy).
		internal Renderer instanceOwner;

		static readonly int s_color = Shader.PropertyToID("_Color");
		static readonly int s_mainTex = Shader.PropertyToID("_MainTex");

		public Material(Shader shader)
		{
			m_shader = shader;
			name = shader != null ? shader.name : "";
			m_colors[s_color] = Color.white;
		}

		// With no source (an asset that Resources does not ship here) the copy is a blank material.
		public Material(Material source)
		{
			if ((object)source == null)
			{
				m_colors[s_color] = Color.white;
				return;
			}
			name = source.name;
			m_shader = source.m_shader;
			m_renderQueue = source.m_renderQueue;
			CopyPropertiesFromMaterial(source);
		}

		public Shader shader
		{
			get { return m_shader; }
			set { m_shader = value; }
		}

		public int renderQueue
		{
			// With no queue set, this stub reports Geometry (2000), unlike Unity, which returns
			// the render queue of the material's shader.
			get { return m_renderQueue >= 0 ? m_renderQueue : (int)Rendering.RenderQueue.Geometry; }
			set { m_renderQueue = value; }
		}

		public Color color
		{
			get { return GetColor(s_color); }
			set { SetColor(s_color, value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture(s_mainTex); }
			set { SetTexture(s_mainTex, value); }
		}

		public bool HasProperty(string name)
		{
			return HasProperty(Shader.PropertyToID(name));
		}

		public bool HasProperty(int nameID)
		{
			// Unlike Unity, which answers from the properties the shader declares, this stub
			// ignores the shader. _Color and _MainTex always count here, as does any name once a
			// colour, float, vector or texture has been set on it. A texture offset or scale set
			// alone does not count.
			return nameID == s_color || nameID == s_mainTex || m_colors.ContainsKey(nameID) || m_floats.ContainsKey(nameID)
				|| m_vectors.ContainsKey(nameID) || m_textures.ContainsKey(nameID);
		}

		public Color GetColor(string name)
		{
			return GetColor(Shader.PropertyToID(name));
		}

		public void SetColor(string name, Color value)
		{
			SetColor(Shader.PropertyToID(name), value);
		}

		public float GetFloat(string name)
		{
			return GetFloat(Shader.PropertyToID(name));
		}

		public void SetFloat(string name, float value)
		{
			SetFloat(Shader.PropertyToID(name), value);
		}

		public int GetInt(string name)
		{
			return GetInt(Shader.PropertyToID(name));
		}

		public void SetInt(string name, int value)
		{
			SetInt(Shader.PropertyToID(name), value);
		}

		public Vector4 GetVector(string name)
		{
			return GetVector(Shader.PropertyToID(name));
		}

		public void SetVector(string name, Vector4 value)
		{
			SetVector(Shader.PropertyToID(name), value);
		}

		public Texture GetTexture(string name)
		{
			return GetTexture(Shader.PropertyToID(name));
		}

		public void SetTexture(string name, Texture value)
		{
			SetTexture(Shader.PropertyToID(name), value);
		}

		public Vector2 GetTextureOffset(string name)
		{
			return GetTextureOffset(Shader.PropertyToID(name));
		}

		public void SetTextureOffset(string name, Vector2 value)
		{
			SetTextureOffset(Shader.PropertyToID(name), value);
		}

		public Vector2 GetTextureScale(string name)
		{
			return GetTextureScale(Shader.PropertyToID(name));
		}

		public void SetTextureScale(string name, Vector2 value)
		{
			SetTextureScale(Shader.PropertyToID(name), value);
		}

		public Color GetColor(int nameID)
		{
			Color c;
			if (m_colors.TryGetValue(nameID, out c))
			{
				return c;
			}
			Vector4 v;
			return m_vectors.TryGetValue(nameID, out v) ? new Color(v.x, v.y, v.z, v.w) : new Color(0f, 0f, 0f, 0f);
		}

		public void SetColor(int nameID, Color value)
		{
			m_vectors.Remove(nameID);
			m_colors[nameID] = value;
		}

		public float GetFloat(int nameID)
		{
			float f;
			return m_floats.TryGetValue(nameID, out f) ? f : 0f;
		}

		public void SetFloat(int nameID, float value)
		{
			m_floats[nameID] = value;
		}

		public int GetInt(int nameID)
		{
			return (int)GetFloat(nameID);
		}

		public void SetInt(int nameID, int value)
		{
			SetFloat(nameID, value);
		}

		public Vector4 GetVector(int nameID)
		{
			Vector4 v;
			if (m_vectors.TryGetValue(nameID, out v))
			{
				return v;
			}
			Color c;
			return m_colors.TryGetValue(nameID, out c) ? new Vector4(c.r, c.g, c.b, c.a) : new Vector4(0f, 0f, 0f, 0f);
		}

		public void SetVector(int nameID, Vector4 value)
		{
			m_colors.Remove(nameID);
			m_vectors[nameID] = value;
		}

		public Texture GetTexture(int nameID)
		{
			Texture t;
			return m_textures.TryGetValue(nameID, out t) ? t : null;
		}

		public void SetTexture(int nameID, Texture value)
		{
			m_textures[nameID] = value;
		}

		public Vector2 GetTextureOffset(int nameID)
		{
			Vector2 v;
			return m_offsets.TryGetValue(nameID, out v) ? v : new Vector2(0f, 0f);
		}

		public void SetTextureOffset(int nameID, Vector2 value)
		{
			m_offsets[nameID] = value;
		}

		public Vector2 GetTextureScale(int nameID)
		{
			Vector2 v;
			return m_scales.TryGetValue(nameID, out v) ? v : new Vector2(1f, 1f);
		}

		public void SetTextureScale(int nameID, Vector2 value)
		{
			m_scales[nameID] = value;
		}

		// Shader tags are not kept; the render type follows the render queue as the engine's shaders set them.
		public string GetTag(string tag, bool searchFallbacks, string defaultValue = "")
		{
			if (tag == "RenderType")
			{
				return renderQueue > (int)Rendering.RenderQueue.GeometryLast ? "Transparent" : "Opaque";
			}
			return defaultValue;
		}

		// Colours and floats of both materials, interpolated by t.
		public void Lerp(Material start, Material end, float t)
		{
			foreach (int id in Keys(start.m_colors, end.m_colors))
			{
				m_colors[id] = Color.Lerp(start.GetColor(id), end.GetColor(id), t);
			}
			foreach (int id in Keys(start.m_floats, end.m_floats))
			{
				m_floats[id] = Mathf.Lerp(start.GetFloat(id), end.GetFloat(id), t);
			}
		}

		static HashSet<int> Keys<T>(Dictionary<int, T> a, Dictionary<int, T> b)
		{
			HashSet<int> keys = new HashSet<int>(a.Keys);
			keys.UnionWith(b.Keys);
			return keys;
		}

		public void CopyPropertiesFromMaterial(Material mat)
		{
			m_colors = new Dictionary<int, Color>(mat.m_colors);
			m_floats = new Dictionary<int, float>(mat.m_floats);
			m_vectors = new Dictionary<int, Vector4>(mat.m_vectors);
			m_textures = new Dictionary<int, Texture>(mat.m_textures);
			m_offsets = new Dictionary<int, Vector2>(mat.m_offsets);
			m_scales = new Dictionary<int, Vector2>(mat.m_scales);
		}
	}
}
