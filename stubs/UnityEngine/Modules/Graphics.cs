// Stand-in for the engine's Graphics and GL: render calls that draw nothing (the render target is still tracked).
namespace UnityEngine
{
	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest)
		{
		}

		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1)
		{
		}

		public static void SetRenderTarget(RenderTexture rt)
		{
			RenderTexture.active = rt;
		}

		public static void DrawTexture(Rect screenRect, Texture texture)
		{
		}
	}

	public static class GL
	{
		public static void LoadPixelMatrix(float left, float right, float bottom, float top)
		{
		}

		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
		{
		}
	}
}
