// Stand-in for the engine's SpriteRenderer: keeps colour and flips; draws nothing.
namespace UnityEngine
{
	public sealed class SpriteRenderer : Renderer
	{
		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
	}
}
