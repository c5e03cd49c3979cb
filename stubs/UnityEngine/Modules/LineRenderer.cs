// Stand-in for the engine's LineRenderer: keeps its points and widths; draws nothing.
namespace UnityEngine
{
	public sealed class LineRenderer : Renderer
	{
		Vector3[] m_positions = new Vector3[2];

		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;
		public bool useWorldSpace { get; set; } = true;

		public int positionCount
		{
			get { return m_positions.Length; }
			set { System.Array.Resize(ref m_positions, System.Math.Max(0, value)); }
		}

		public void SetPosition(int index, Vector3 position)
		{
			m_positions[index] = position;
		}

		public Vector3 GetPosition(int index)
		{
			return m_positions[index];
		}

		public void SetPositions(Vector3[] positions)
		{
			int n = System.Math.Min(positions.Length, m_positions.Length);
			System.Array.Copy(positions, m_positions, n);
		}

		public int GetPositions(Vector3[] positions)
		{
			int n = System.Math.Min(positions.Length, m_positions.Length);
			System.Array.Copy(m_positions, positions, n);
			return n;
		}
	}
}
