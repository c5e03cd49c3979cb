// Stand-in for the engine's TextAsset: the text or bytes of a file shipped under Resources/.
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		private readonly byte[] m_bytes;

		public TextAsset()
			: this(string.Empty)
		{
		}

		public TextAsset(string text)
		{
			m_bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
		}

		internal TextAsset(byte[] bytes, string name)
		{
			m_bytes = bytes;
			this.name = name;
		}

		public byte[] bytes
		{
			// Hands out its own array, where Unity returns a fresh copy each read.
			get { return m_bytes; }
		}

		public string text
		{
			get
			{
				if (m_bytes.Length >= 3 && m_bytes[0] == 0xEF && m_bytes[1] == 0xBB && m_bytes[2] == 0xBF)
				{
					return Encoding.UTF8.GetString(m_bytes, 3, m_bytes.Length - 3);
				}
				return Encoding.UTF8.GetString(m_bytes);
			}
		}

		public override string ToString()
		{
			return text;
		}
	}
}
