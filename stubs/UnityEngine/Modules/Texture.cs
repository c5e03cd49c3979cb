// Stand-in for the engine's Texture base: size and sampling settings only.
namespace UnityEngine
{
	public class Texture : Object
	{
		protected int m_width;
		protected int m_height;

		public virtual int width
		{
			get { return m_width; }
			set { m_width = value; }
		}

		public virtual int height
		{
			get { return m_height; }
			set { m_height = value; }
		}

		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
	}
}
