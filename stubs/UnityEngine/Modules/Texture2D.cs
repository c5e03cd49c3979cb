// Stand-in for the engine's Texture2D: pixels kept in memory; PNG/JPG/EXR written by ImageCodec, PNG read back.
using System;

namespace UnityEngine
{
	public class Texture2D : Texture
	{
		[Flags]
		public enum EXRFlags
		{
			None = 0,
			OutputAsFloat = 1,
			CompressZIP = 2,
			CompressRLE = 4,
			CompressPIZ = 8
		}

		Color[] m_pixels;
		byte[] m_imageBytes;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		/// <summary>
		/// The mipChain flag is ignored, so this stub keeps only the full-size pixel array, while
		/// Unity builds a chain of smaller mip levels when it is true.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			format = textureFormat;
			Allocate(width, height);
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain)
		{
		}

		public TextureFormat format { get; private set; }

		void Allocate(int w, int h)
		{
			m_width = Math.Max(0, w);
			m_height = Math.Max(0, h);
			m_pixels = new Color[m_width * m_height];
			if (!HasAlpha(format))
			{
				for (int i = 0; i < m_pixels.Length; i++)
				{
					m_pixels[i].a = 1f;
				}
			}
		}

		static bool HasAlpha(TextureFormat f)
		{
			return f != TextureFormat.RGB24 && f != TextureFormat.RGB565 && f != TextureFormat.DXT1;
		}

		Color Stored(Color c)
		{
			if (!HasAlpha(format))
			{
				c.a = 1f;
			}
			return c;
		}

		public Color GetPixel(int x, int y)
		{
			if (m_pixels.Length == 0)
			{
				return new Color(0f, 0f, 0f, 0f);
			}
			if (wrapMode == TextureWrapMode.Repeat)
			{
				x = ((x % m_width) + m_width) % m_width;
				y = ((y % m_height) + m_height) % m_height;
			}
			else
			{
				x = Mathf.Clamp(x, 0, m_width - 1);
				y = Mathf.Clamp(y, 0, m_height - 1);
			}
			return m_pixels[y * m_width + x];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < m_width && y < m_height)
			{
				m_pixels[y * m_width + x] = Stored(color);
			}
		}

		public Color[] GetPixels()
		{
			return (Color[])m_pixels.Clone();
		}

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			Color[] result = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
			{
				for (int i = 0; i < blockWidth; i++)
				{
					result[j * blockWidth + i] = m_pixels[(y + j) * m_width + x + i];
				}
			}
			return result;
		}

		public void SetPixels(Color[] colors)
		{
			if (colors == null || colors.Length < m_pixels.Length)
			{
				throw new ArgumentException("Texture2D.SetPixels: array size does not match the texture");
			}
			for (int i = 0; i < m_pixels.Length; i++)
			{
				m_pixels[i] = Stored(colors[i]);
			}
		}

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			for (int j = 0; j < blockHeight; j++)
			{
				for (int i = 0; i < blockWidth; i++)
				{
					SetPixel(x + i, y + j, colors[j * blockWidth + i]);
				}
			}
		}

		/// <summary>
		/// Unity's Apply uploads the pixel changes to the GPU, but here nothing is uploaded and
		/// reads already see each SetPixel at once, so these overloads do nothing.
		/// </summary>
		public void Apply()
		{
		}

		public void Apply(bool updateMipmaps)
		{
		}

		public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
		{
		}

		public bool Resize(int width, int height)
		{
			Allocate(width, height);
			return true;
		}

		public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
		{
			this.format = format;
			Allocate(width, height);
			return true;
		}

		// Nothing is ever drawn, so the screen or render texture reads as transparent black.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			int w = (int)source.width;
			int h = (int)source.height;
			for (int j = 0; j < h; j++)
			{
				for (int i = 0; i < w; i++)
				{
					SetPixel(destX + i, destY + j, new Color(0f, 0f, 0f, 0f));
				}
			}
		}

		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			ReadPixels(source, destX, destY);
		}

		// Reads a PNG fully; of a JPG only the size (pixels stay grey, the bytes are kept).
		public bool LoadImage(byte[] data)
		{
			return LoadImage(data, false);
		}

		public bool LoadImage(byte[] data, bool markNonReadable)
		{
			int w, h;
			Color[] pixels;
			bool alpha;
			if (ImageCodec.DecodePng(data, out w, out h, out pixels, out alpha))
			{
				format = alpha ? TextureFormat.RGBA32 : TextureFormat.RGB24;
				m_width = w;
				m_height = h;
				m_pixels = pixels;
				m_imageBytes = null;
				return true;
			}
			if (ImageCodec.ReadJpegSize(data, out w, out h))
			{
				format = TextureFormat.RGB24;
				Allocate(w, h);
				for (int i = 0; i < m_pixels.Length; i++)
				{
					m_pixels[i] = new Color(0.5f, 0.5f, 0.5f, 1f);
				}
				m_imageBytes = (byte[])data.Clone();
				return true;
			}
			return false;
		}

		public byte[] EncodeToPNG()
		{
			return ImageCodec.EncodePng(m_width, m_height, m_pixels, HasAlpha(format));
		}

		public byte[] EncodeToJPG()
		{
			return EncodeToJPG(75);
		}

		public byte[] EncodeToJPG(int quality)
		{
			// The quality argument is ignored here, unlike Unity, where it sets the JPG
			// compression from 1 to 100.
			return ImageCodec.EncodeJpeg(m_width, m_height, m_pixels);
		}

		public byte[] EncodeToEXR(EXRFlags flags)
		{
			// The flags are ignored here, while Unity uses them to pick float output and ZIP, RLE
			// or PIZ compression.
			return ImageCodec.EncodeExr(m_width, m_height, m_pixels);
		}

		public byte[] EncodeToEXR()
		{
			return EncodeToEXR(EXRFlags.None);
		}
	}
}
