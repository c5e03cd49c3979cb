// Stand-in for the engine's LineRenderer: keeps its points and widths; draws nothing.
namespace UnityEngine
{
	public sealed class LineRenderer : Renderer
	{
		Vector3[] m_positions = new Vector3[2];

		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public void SetPosition(int index, Vector3 position)
		{
			m_positions[index] = position;
		}

		public void SetPositions(Vector3[] positions)
		{
			int n = System.Math.Min(positions.Length, m_positions.Length);
			System.Array.Copy(positions, m_positions, n);
		}
	}
}
