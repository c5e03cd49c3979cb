// Stand-in for the engine's immediate-mode GUI (GUI, GUIStyle): keeps values, draws nothing.
namespace UnityEngine
{
	public static class GUI
	{
		public static void Label(Rect position, string text)
		{
		}

		public static void Label(Rect position, string text, GUIStyle style)
		{
		}
	}

	public class GUIStyle
	{
		public int fontSize { get; set; }
		public TextAnchor alignment { get; set; }
		public GUIStyleState normal { get; set; } = new GUIStyleState();
	}

	public class GUIStyleState
	{
		public Color textColor { get; set; } = Color.black;
	}
}
