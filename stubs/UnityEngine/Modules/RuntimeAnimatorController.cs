// Stand-in for the engine's RuntimeAnimatorController: an asset handle that an Animator holds.
namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
	}
}
