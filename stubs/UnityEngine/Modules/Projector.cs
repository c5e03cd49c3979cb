// Stand-in for the engine's Projector: keeps its material and frustum settings; projects nothing.
namespace UnityEngine
{
	public sealed class Projector : Behaviour
	{
		public Material material { get; set; }
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 10f;
		public float nearClipPlane { get; set; } = 0.1f;
		public float farClipPlane { get; set; } = 100f;
		public float fieldOfView { get; set; } = 60f;
		public float aspectRatio { get; set; } = 1f;
		public int ignoreLayers { get; set; }
	}
}
