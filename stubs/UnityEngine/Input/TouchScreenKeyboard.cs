// Stand-in for the Unity engine's TouchScreenKeyboard: the game only keeps a field of this type; no keyboard is shown.
namespace UnityEngine
{
	public class TouchScreenKeyboard
	{
		public string text { get; set; } = "";

		public bool active { get; set; }
	}
}
