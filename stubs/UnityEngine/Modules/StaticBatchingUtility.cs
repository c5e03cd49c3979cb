// Stand-in for the engine's StaticBatchingUtility: batching is a drawing matter, so Combine does nothing.
namespace UnityEngine
{
	public static class StaticBatchingUtility
	{
		public static void Combine(GameObject[] gos, GameObject staticBatchRoot)
		{
		}
	}
}
