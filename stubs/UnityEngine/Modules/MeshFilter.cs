// Stand-in for the engine's MeshFilter: holds the mesh; .mesh makes this filter's own copy on first read.
namespace UnityEngine
{
	public sealed class MeshFilter : Component
	{
		Mesh m_mesh;

		public Mesh sharedMesh
		{
			get { return m_mesh; }
			set { m_mesh = value; }
		}

		public Mesh mesh
		{
			get
			{
				if (m_mesh == null)
				{
					m_mesh = new Mesh();
					m_mesh.instanceOwner = this;
				}
				else if (m_mesh.instanceOwner != this)
				{
					Mesh copy = new Mesh();
					copy.CopyFrom(m_mesh);
					copy.name = m_mesh.name + " Instance";
					copy.instanceOwner = this;
					m_mesh = copy;
				}
				return m_mesh;
			}
			set { m_mesh = value; }
		}
	}
}
