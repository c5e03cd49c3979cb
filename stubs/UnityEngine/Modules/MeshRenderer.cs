// Stand-in for the engine's MeshRenderer: a Renderer for the MeshFilter's mesh; draws nothing.
namespace UnityEngine
{
	public class MeshRenderer : Renderer
	{
	}
}
