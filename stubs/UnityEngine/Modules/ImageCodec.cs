// Stand-in helper for the engine's image encoders: small own PNG writer/reader, a DC-only JPEG writer and an
// uncompressed EXR writer. Pixel rows are bottom-up as in the engine; files are top-down.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	internal static class ImageCodec
	{
		static uint[] s_crcTable;

		static byte ToByte(float v)
		{
			return (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f);
		}

		static uint Crc(byte[] data, int start, int length)
		{
			if (s_crcTable == null)
			{
				uint[] table = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++)
					{
						c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					}
					table[n] = c;
				}
				s_crcTable = table;
			}
			uint crc = 0xFFFFFFFFu;
			for (int i = start; i < start + length; i++)
			{
				crc = s_crcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
			}
			return crc ^ 0xFFFFFFFFu;
		}

		static void WriteBE(Stream s, uint v)
		{
			s.WriteByte((byte)(v >> 24));
			s.WriteByte((byte)(v >> 16));
			s.WriteByte((byte)(v >> 8));
			s.WriteByte((byte)v);
		}

		static uint ReadBE(byte[] d, int at)
		{
			return (uint)(d[at] << 24 | d[at + 1] << 16 | d[at + 2] << 8 | d[at + 3]);
		}

		static void WriteChunk(Stream s, string type, byte[] data)
		{
			byte[] body = new byte[4 + data.Length];
			Encoding.ASCII.GetBytes(type, 0, 4, body, 0);
			Buffer.BlockCopy(data, 0, body, 4, data.Length);
			WriteBE(s, (uint)data.Length);
			s.Write(body, 0, body.Length);
			WriteBE(s, Crc(body, 0, body.Length));
		}

		public static byte[] EncodePng(int width, int height, Color[] pixels, bool alpha)
		{
			int channels = alpha ? 4 : 3;
			MemoryStream raw = new MemoryStream();
			using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
			{
				byte[] row = new byte[1 + width * channels];
				for (int y = height - 1; y >= 0; y--)
				{
					int k = 1;
					for (int x = 0; x < width; x++)
					{
						Color c = pixels[y * width + x];
						row[k++] = ToByte(c.r);
						row[k++] = ToByte(c.g);
						row[k++] = ToByte(c.b);
						if (alpha)
						{
							row[k++] = ToByte(c.a);
						}
					}
					z.Write(row, 0, row.Length);
				}
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			MemoryStream header = new MemoryStream();
			WriteBE(header, (uint)width);
			WriteBE(header, (uint)height);
			header.Write(new byte[] { 8, (byte)(alpha ? 6 : 2), 0, 0, 0 }, 0, 5);
			WriteChunk(png, "IHDR", header.ToArray());
			WriteChunk(png, "IDAT", raw.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		// 8-bit, non-interlaced grey, grey+alpha, RGB and RGBA PNGs.
		public static bool DecodePng(byte[] data, out int width, out int height, out Color[] pixels, out bool alpha)
		{
			width = height = 0;
			pixels = null;
			alpha = false;
			if (data == null || data.Length < 33 || data[0] != 137 || data[1] != 80 || data[2] != 78 || data[3] != 71)
			{
				return false;
			}
			int colorType = 0;
			MemoryStream idat = new MemoryStream();
			int at = 8;
			while (at + 8 <= data.Length)
			{
				int length = (int)ReadBE(data, at);
				string type = Encoding.ASCII.GetString(data, at + 4, 4);
				int body = at + 8;
				if (length < 0 || body + length > data.Length)
				{
					return false;
				}
				if (type == "IHDR")
				{
					width = (int)ReadBE(data, body);
					height = (int)ReadBE(data, body + 4);
					colorType = data[body + 9];
					// Palette images and interlaced images make decoding fail here, where the
					// engine's image loading accepts them.
					if (data[body + 8] != 8 || data[body + 12] != 0 || (colorType != 0 && colorType != 2 && colorType != 4 && colorType != 6))
					{
						return false;
					}
				}
				else if (type == "IDAT")
				{
					idat.Write(data, body, length);
				}
				else if (type == "IEND")
				{
					break;
				}
				at = body + length + 4;
			}
			if (width <= 0 || height <= 0)
			{
				return false;
			}
			int channels = colorType == 0 ? 1 : colorType == 4 ? 2 : colorType == 2 ? 3 : 4;
			int stride = width * channels;
			byte[] raw = new byte[(stride + 1) * height];
			try
			{
				idat.Position = 0;
				using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress))
				{
					z.ReadExactly(raw, 0, raw.Length);
				}
			}
			catch (Exception)
			{
				return false;
			}
			byte[] prev = new byte[stride];
			byte[] cur = new byte[stride];
			pixels = new Color[width * height];
			alpha = colorType == 4 || colorType == 6;
			for (int y = 0; y < height; y++)
			{
				int filter = raw[y * (stride + 1)];
				Buffer.BlockCopy(raw, y * (stride + 1) + 1, cur, 0, stride);
				for (int i = 0; i < stride; i++)
				{
					int a = i >= channels ? cur[i - channels] : 0;
					int b = prev[i];
					int c = i >= channels ? prev[i - channels] : 0;
					int add;
					switch (filter)
					{
						case 1: add = a; break;
						case 2: add = b; break;
						case 3: add = (a + b) / 2; break;
						case 4:
							int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
							add = pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
							break;
						default: add = 0; break;
					}
					cur[i] = (byte)(cur[i] + add);
				}
				int row = height - 1 - y;
				for (int x = 0; x < width; x++)
				{
					int k = x * channels;
					Color col;
					if (channels <= 2)
					{
						float g = cur[k] / 255f;
						col = new Color(g, g, g, channels == 2 ? cur[k + 1] / 255f : 1f);
					}
					else
					{
						col = new Color(cur[k] / 255f, cur[k + 1] / 255f, cur[k + 2] / 255f, channels == 4 ? cur[k + 3] / 255f : 1f);
					}
					pixels[row * width + x] = col;
				}
				byte[] swap = prev;
				prev = cur;
				cur = swap;
			}
			return true;
		}

		// Width and height from a JPEG's frame header.
		public static bool ReadJpegSize(byte[] data, out int width, out int height)
		{
			width = height = 0;
			if (data == null || data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8)
			{
				return false;
			}
			int at = 2;
			while (at + 9 < data.Length)
			{
				if (data[at] != 0xFF)
				{
					return false;
				}
				int marker = data[at + 1];
				int length = data[at + 2] << 8 | data[at + 3];
				if (marker >= 0xC0 && marker <= 0xC2)
				{
					height = data[at + 5] << 8 | data[at + 6];
					width = data[at + 7] << 8 | data[at + 8];
					return width > 0 && height > 0;
				}
				at += 2 + length;
			}
			return false;
		}

		sealed class BitWriter
		{
			public readonly MemoryStream stream = new MemoryStream();
			int m_bits;
			int m_count;

			public void Write(int value, int count)
			{
				for (int i = count - 1; i >= 0; i--)
				{
					m_bits = (m_bits << 1) | ((value >> i) & 1);
					if (++m_count == 8)
					{
						Flush();
					}
				}
			}

			void Flush()
			{
				stream.WriteByte((byte)m_bits);
				if (m_bits == 0xFF)
				{
					stream.WriteByte(0);
				}
				m_bits = 0;
				m_count = 0;
			}

			public void Pad()
			{
				while (m_count != 0)
				{
					Write(1, 1);
				}
			}
		}

		static void WriteSegment(Stream s, int marker, byte[] body)
		{
			s.WriteByte(0xFF);
			s.WriteByte((byte)marker);
			s.WriteByte((byte)((body.Length + 2) >> 8));
			s.WriteByte((byte)(body.Length + 2));
			s.Write(body, 0, body.Length);
		}

		// A baseline YCbCr JPEG in which every 8x8 block keeps only its average colour.
		public static byte[] EncodeJpeg(int width, int height, Color[] pixels)
		{
			MemoryStream jpg = new MemoryStream();
			jpg.WriteByte(0xFF);
			jpg.WriteByte(0xD8);
			WriteSegment(jpg, 0xE0, new byte[] { (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0 });
			byte[] dqt = new byte[65];
			for (int i = 1; i < 65; i++)
			{
				dqt[i] = 1;
			}
			WriteSegment(jpg, 0xDB, dqt);
			WriteSegment(jpg, 0xC0, new byte[] { 8, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 3,
				1, 0x11, 0, 2, 0x11, 0, 3, 0x11, 0 });
			// DC table: categories 0..11, each a 4-bit code equal to the category. AC table: only end-of-block, code "0".
			byte[] dht = new byte[1 + 16 + 12 + 1 + 16 + 1];
			dht[0] = 0x00;
			dht[4] = 12;
			for (int i = 0; i < 12; i++)
			{
				dht[17 + i] = (byte)i;
			}
			dht[29] = 0x10;
			dht[30] = 1;
			dht[46] = 0x00;
			WriteSegment(jpg, 0xC4, dht);
			WriteSegment(jpg, 0xDA, new byte[] { 3, 1, 0x00, 2, 0x00, 3, 0x00, 0, 63, 0 });
			BitWriter bits = new BitWriter();
			int[] pred = new int[3];
			int bw = (width + 7) / 8, bh = (height + 7) / 8;
			for (int by = 0; by < bh; by++)
			{
				for (int bx = 0; bx < bw; bx++)
				{
					float[] sum = new float[3];
					for (int j = 0; j < 8; j++)
					{
						for (int i = 0; i < 8; i++)
						{
							int x = Math.Min(bx * 8 + i, width - 1);
							int y = height - 1 - Math.Min(by * 8 + j, height - 1);
							Color c = pixels[y * width + x];
							float r = ToByte(c.r), g = ToByte(c.g), b = ToByte(c.b);
							sum[0] += 0.299f * r + 0.587f * g + 0.114f * b;
							sum[1] += -0.168736f * r - 0.331264f * g + 0.5f * b + 128f;
							sum[2] += 0.5f * r - 0.418688f * g - 0.081312f * b + 128f;
						}
					}
					for (int k = 0; k < 3; k++)
					{
						int dc = (int)Math.Round((sum[k] / 64f - 128f) * 8f);
						int diff = dc - pred[k];
						pred[k] = dc;
						int magnitude = Math.Abs(diff);
						int category = 0;
						while (magnitude >> category != 0)
						{
							category++;
						}
						bits.Write(category, 4);
						if (category > 0)
						{
							bits.Write(diff >= 0 ? diff : diff + (1 << category) - 1, category);
						}
						bits.Write(0, 1);
					}
				}
			}
			bits.Pad();
			byte[] scan = bits.stream.ToArray();
			jpg.Write(scan, 0, scan.Length);
			jpg.WriteByte(0xFF);
			jpg.WriteByte(0xD9);
			return jpg.ToArray();
		}

		static void WriteAttribute(BinaryWriter w, string name, string type, byte[] value)
		{
			w.Write(Encoding.ASCII.GetBytes(name + "\0" + type + "\0"));
			w.Write(value.Length);
			w.Write(value);
		}

		// A single-part scanline OpenEXR with 32-bit float A, B, G, R channels, uncompressed.
		public static byte[] EncodeExr(int width, int height, Color[] pixels)
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter w = new BinaryWriter(ms);
			w.Write(20000630);
			w.Write(2);
			MemoryStream ch = new MemoryStream();
			BinaryWriter cw = new BinaryWriter(ch);
			foreach (string name in new[] { "A", "B", "G", "R" })
			{
				cw.Write(Encoding.ASCII.GetBytes(name + "\0"));
				cw.Write(2);
				cw.Write(0);
				cw.Write(1);
				cw.Write(1);
			}
			cw.Write((byte)0);
			WriteAttribute(w, "channels", "chlist", ch.ToArray());
			WriteAttribute(w, "compression", "compression", new byte[] { 0 });
			MemoryStream box = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(box);
			bw.Write(0);
			bw.Write(0);
			bw.Write(width - 1);
			bw.Write(height - 1);
			WriteAttribute(w, "dataWindow", "box2i", box.ToArray());
			WriteAttribute(w, "displayWindow", "box2i", box.ToArray());
			WriteAttribute(w, "lineOrder", "lineOrder", new byte[] { 0 });
			WriteAttribute(w, "pixelAspectRatio", "float", BitConverter.GetBytes(1f));
			WriteAttribute(w, "screenWindowCenter", "v2f", new byte[8]);
			WriteAttribute(w, "screenWindowWidth", "float", BitConverter.GetBytes(1f));
			w.Write((byte)0);
			int lineSize = width * 4 * 4;
			long first = ms.Position + 8L * height;
			for (int y = 0; y < height; y++)
			{
				w.Write(first + (long)y * (8 + lineSize));
			}
			for (int y = 0; y < height; y++)
			{
				w.Write(y);
				w.Write(lineSize);
				int row = height - 1 - y;
				for (int k = 0; k < 4; k++)
				{
					for (int x = 0; x < width; x++)
					{
						Color c = pixels[row * width + x];
						w.Write(k == 0 ? c.a : k == 1 ? c.b : k == 2 ? c.g : c.r);
					}
				}
			}
			w.Flush();
			return ms.ToArray();
		}
	}
}
