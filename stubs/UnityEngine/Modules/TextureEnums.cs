// Stand-in for the engine's texture enums (TextureFormat, RenderTextureFormat, FilterMode, TextureWrapMode).
namespace UnityEngine
{
	/// <summary>
	/// Holds only some of the engine's texture formats.
	/// </summary>
	public enum TextureFormat
	{
		Alpha8 = 1,
		ARGB4444 = 2,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
		RGB565 = 7,
		DXT1 = 10,
		DXT5 = 12,
		RGBAHalf = 17,
		RGBAFloat = 20
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		Depth = 1,
		ARGBHalf = 2,
		Default = 7,
		DefaultHDR = 9,
		ARGBFloat = 11
	}

	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
		Trilinear = 2
	}

	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1,
		Mirror = 2,
		MirrorOnce = 3
	}
}
