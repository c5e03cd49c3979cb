// Stand-in for the Unity engine's Touch: a plain value set by the start or a test through Input.SetTouches.
namespace UnityEngine
{
	public struct Touch
	{
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public TouchPhase phase { get; set; }
	}
}
