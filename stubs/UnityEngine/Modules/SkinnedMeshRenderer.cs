// Stand-in for the engine's SkinnedMeshRenderer: keeps its mesh and bones; draws nothing.
namespace UnityEngine
{
	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
		public Transform[] bones { get; set; } = new Transform[0];
		internal override Mesh GetBoundsMesh()
		{
			return sharedMesh;
		}
	}
}
