// Stand-in for the engine's UnityEngine.UI.Selectable: src/ only declares a field of this type.
namespace UnityEngine.UI
{
	public class Selectable : MonoBehaviour
	{
	}
}
