// Stand-in for the engine's RenderTexture: size, format and the active target; holds no pixels.
using System.Collections.Generic;

namespace UnityEngine
{
	public class RenderTexture : Texture
	{
		static readonly List<RenderTexture> s_temporaryPool = new List<RenderTexture>();
		bool isCreated;

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
		{
		}

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			m_width = width;
			m_height = height;
			this.depth = depth;
			this.format = format;
		}

		public static RenderTexture active { get; set; }

		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }

		/// <summary>
		/// In Unity this allocates the texture on the GPU. This stub allocates nothing: it only
		/// sets the flag and reports success.
		/// </summary>
		public bool Create()
		{
			isCreated = true;
			return true;
		}

		public void Release()
		{
			isCreated = false;
		}

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
		{
			for (int i = 0; i < s_temporaryPool.Count; i++)
			{
				RenderTexture rt = s_temporaryPool[i];
				if (rt.m_width == width && rt.m_height == height && rt.depth == depthBuffer && rt.format == format)
				{
					s_temporaryPool.RemoveAt(i);
					return rt;
				}
			}
			RenderTexture created = new RenderTexture(width, height, depthBuffer, format);
			created.Create();
			return created;
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (temp != null && !s_temporaryPool.Contains(temp))
			{
				s_temporaryPool.Add(temp);
			}
		}
	}
}
