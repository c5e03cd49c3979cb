// Stand-in for the engine's SkinnedMeshRenderer: keeps its mesh and bones; draws nothing.
namespace UnityEngine
{
	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
		public Transform[] bones { get; set; } = new Transform[0];
		public Transform rootBone { get; set; }

		internal override Mesh GetBoundsMesh()
		{
			return sharedMesh;
		}

		public void BakeMesh(Mesh mesh)
		{
			if (mesh != null && sharedMesh != null)
			{
				mesh.CopyFrom(sharedMesh);
			}
		}
	}
}
